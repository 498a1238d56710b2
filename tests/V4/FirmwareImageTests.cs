using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using V4Communications;
using Xunit;

namespace Tests.V4
{
    /// <summary>
    /// V3: a firmware image read from an S-record file.
    /// </summary>
    public class FirmwareImageTests
    {
        /// <summary>
        /// One S3 record: count, 4 address bytes, data, and the checksum that makes all bytes sum to 0xFF.
        /// </summary>
        public static string S3(uint address, params byte[] data)
        {
            byte[] body = new byte[] { (byte)(data.Length + 5), (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address }.Concat(data).ToArray();
            byte checksum = (byte)(0xFF - body.Sum(b => b));
            return "S3" + string.Concat(body.Concat(new[] { checksum }).Select(b => b.ToString("X2"))) + "\r\n";
        }

        public static string WriteImage(string folder, uint version, string platform, params string[] records)
        {
            string path = Path.Combine(folder, "Imager_B" + version + "_APP.srec");
            File.WriteAllText(path, "S0" + platform + "\r\n" + string.Concat(records) + "S70500001000EA\r\n", Encoding.ASCII);
            return path;
        }

        [Fact]
        public void LoadsVersionAddressLengthChecksumAndPlatform()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string path = WriteImage(folder, 9100001, "V7PLATFORM",
                S3(0x1000, 1, 2, 3, 4, 5, 6, 7, 8),
                S3(0x100A, 9));

            FirmwareImage image = new FirmwareImage();
            image.LoadImageInfo(path);
            Assert.Equal(9100001u, image.Version);
            Assert.Equal(JetEngineHardwareType.V7Hardware, Imager.GetHardwareType(image.Version));
            Assert.True(image.LoadImageData());
            Assert.Equal("V7PLATFORM", image.PlateFormName);
            Assert.Equal(0x1000u, image.BaseAddress);
            // The gap at 0x1008 is zero-filled and the length rounded up to whole words.
            Assert.Equal(12u, image.RecordLen);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 0, 0, 9, 0 }, image.ImageData.Take(12).ToArray());
            Assert.Equal(0x01020304u + 0x05060708u + 0x00000900u, image.Checksum);

            // A record whose checksum is wrong, a record below the current address, and an
            // unreadable file all fail the load.
            string bad = S3(0x1000, 1, 2, 3, 4);
            bad = bad.Substring(0, bad.Length - 4) + "00\r\n";
            foreach (string file in new[]
            {
                WriteImage(folder, 1, "P", bad),
                WriteImage(folder, 2, "P", S3(0x1004, 1, 2, 3, 4), S3(0x1000, 5)),
                Path.Combine(folder, "Missing_B3_APP.srec")
            })
            {
                FirmwareImage failed = new FirmwareImage();
                failed.LoadImageInfo(file);
                Assert.False(failed.LoadImageData());
                Assert.False(failed.ImageReady);
            }

            // A file cut short inside a record fails the load too, and leaves the image free: once
            // whole, it loads from another thread, as a second print controller would load it.
            string cut = WriteImage(folder, 4, "P", S3(0x1000, 1, 2, 3, 4));
            FirmwareImage shared = new FirmwareImage();
            shared.LoadImageInfo(cut);
            File.WriteAllText(cut, File.ReadAllText(cut).Substring(0, 12));
            Assert.False(shared.LoadImageData());
            Assert.Null(shared.ImageData);
            WriteImage(folder, 4, "P", S3(0x1000, 1, 2, 3, 4));
            bool loaded = false;
            Thread other = new Thread(() => loaded = shared.LoadImageData());
            other.Start();
            other.Join();
            Assert.True(loaded);
            Directory.Delete(folder, true);
        }
    }
}
