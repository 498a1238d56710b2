using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ImagerStandIn;
using V4Communications;
using Xunit;

namespace Tests.V4
{
    /// <summary>
    /// V3: a FirmwareImage from an S-record file, uploaded by V4FirmwareLoader.
    /// </summary>
    [Collection("ImagerStandIn")]
    public class FirmwareTests
    {
        /// <summary>
        /// An S1 line: count, 16-bit address, data, and the checksum that makes the sum 0xFF.
        /// </summary>
        internal static string S1(int address, byte[] data)
        {
            // The count byte covers two address bytes, the data and the checksum, hence +3. More
            // than 252 data bytes would overflow it.
            byte[] record = new byte[] { (byte)(data.Length + 3), (byte)(address >> 8), (byte)address }.Concat(data).ToArray();
            // The cast keeps the low 8 bits, even when the sum exceeds 0xFF. For S1(0x1010,
            // {1..6}): 9 + 0x10 + 0x10 + 21 = 0x3E, giving checksum 0xC1.
            byte checksum = (byte)(0xFF - record.Sum(b => b));
            return "S1" + string.Concat(record.Concat(new[] { checksum }).Select(b => b.ToString("X2"))) + "\n";
        }

        private static FirmwareImage WriteImage(string folder, uint version)
        {
            // The version appears only in the file name, so the Version check below shows it is
            // read from there.
            string file = Path.Combine(folder, string.Format("X_B{0}_APP.srec", version));
            // Two data records at contiguous addresses: 16 bytes at 0x1000, then 6 at 0x1010. In
            // the S9 terminator, count 3 with address 0000 gives checksum 0xFF - 3 = 0xFC.
            File.WriteAllText(file, "S0V5Hardware\n" + S1(0x1000, Encoding.ASCII.GetBytes("IMAGER FIRMWARE ")) +
                S1(0x1010, new byte[] { 1, 2, 3, 4, 5, 6 }) + "S9030000FC\n");
            FirmwareImage image = new FirmwareImage();
            image.LoadImageInfo(file);
            Assert.True(image.LoadImageData());
            Assert.Equal(version, image.Version);
            return image;
        }

        private static V4FirmwareLoader.FirmwareUpdateDoneEvent Upload(FirmwareImage image)
        {
            // The loader and its log are disposed only after the done event has been taken.
            using (V4FirmwareLoader loader = new V4FirmwareLoader(image))
            using (var done = new EventLog<V4FirmwareLoader.FirmwareUpdateDoneEvent>(loader.Id))
            {
                loader.BeginFirmwareUpdate(IPAddress.Loopback);
                return done.Next();
            }
        }

        [Fact]
        public void UploadedImageComesBackInPowerUp()
        {
            // A fixed folder; CreateDirectory does nothing if it exists, and WriteAllText
            // overwrites the file on each run.
            string folder = Path.Combine(Path.GetTempPath(), "FirmwareTests");
            Directory.CreateDirectory(folder);
            using (PrintEngine engine = new PrintEngine(13, 5060526))
            {
                engine.Start();
                Imager imager = new Imager("V3", 13);
                using (var powerUp = new EventLog<Imager.PowerUpEvent>(imager.Id))
                using (var disconnected = new EventLog<Imager.DisconnectedEvent>(imager.Id))
                {
                    Assert.True(imager.Connect("127.0.0.1", true));
                    Assert.Equal(5060526u, powerUp.Next().PowerUpMsg.FirmwareRevision);

                    // The version differs from the engine's 5060526, so the later power-up check
                    // passes only if the upload took effect.
                    V4FirmwareLoader.FirmwareUpdateDoneEvent done = Upload(WriteImage(folder, 5070100));
                    Assert.False(done.ErrorOccurred, done.ErrorMessage);
                    // The engine restarts with the new image: the link drops, and the next
                    // connection reports the new version.
                    disconnected.Next();
                    imager.Disconnect();
                    Assert.True(imager.Connect("127.0.0.1", true));
                    Assert.Equal(5070100u, powerUp.Next().PowerUpMsg.FirmwareRevision);
                }
                imager.Disconnect();
            }
        }
    }
}
