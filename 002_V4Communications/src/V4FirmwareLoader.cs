// Firmware upload protocol (TCP, big-endian, one upload per connection):
//   The loader connects to the imager's firmware port, FIRMWARE_PORT = 10003 (next to the command,
//   event and status ports 10000-10002), on the address it is given, and sends
//     u32      base address  (FirmwareImage.BaseAddress)
//     u32      data length   (FirmwareImage.RecordLen)
//     u32      checksum      (FirmwareImage.Checksum: sum of the data as big-endian 32-bit words)
//     u32      version       (FirmwareImage.Version, the FirmwareRevision the new image reports)
//     byte[64] platform name (FirmwareImage.PlateFormName, ASCII, padded with 0)
//     data length bytes of FirmwareImage.ImageData
//   The imager checks length, checksum and platform, then answers with one status byte:
//     0 = written, 1 = length wrong, 2 = checksum wrong, 3 = wrong platform, other = write failed.
//   Then it closes the connection and restarts with the new image.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Tsg.IO;
using Tsg.Messaging;

namespace V4Communications
{
    /// <summary>
    /// Sends a firmware image to one imager on a background thread and reports the outcome as a
    /// FirmwareUpdateDoneEvent fired with Id as source.
    /// </summary>
    public class V4FirmwareLoader : IDisposable
    {
        public class FirmwareUpdateDoneEvent
        {
            public bool ErrorOccurred { get; private set; }
            public string ErrorMessage { get; private set; }

            public FirmwareUpdateDoneEvent(bool errorOccurred, string errorMessage)
            {
                ErrorOccurred = errorOccurred;
                ErrorMessage = errorMessage;
            }
        }

        private const int FIRMWARE_PORT = 10003;
        /// <summary>
        /// Time the imager may take to check and write the image before it answers.
        /// </summary>
        private const int REPLY_TIMEOUT = 60000;

        private static readonly string[] STATUS_MESSAGES = new string[] {
            "", "Image length rejected by the imager", "Image checksum rejected by the imager", "Image is for another platform" };

        private Guid m_id;
        private FirmwareImage m_image;
        private TcpClient m_client;

        public Guid Id
        {
            get { return m_id; }
        }

        public V4FirmwareLoader(FirmwareImage image)
        {
            m_id = Guid.NewGuid();
            m_image = image;
        }

        public void BeginFirmwareUpdate(IPAddress address)
        {
            Thread thread = new Thread(delegate() { Update(address); });
            thread.IsBackground = true;
            thread.Name = "V4FirmwareLoader";
            thread.Start();
        }

        private void Update(IPAddress address)
        {
            string error = null;
            try
            {
                MemoryStream header = new MemoryStream();
                TsgBinaryWriter writer = new TsgBinaryWriter(header, true);
                writer.Write(m_image.BaseAddress);
                writer.Write(m_image.RecordLen);
                writer.Write(m_image.Checksum);
                writer.Write(m_image.Version);
                writer.WriteAsciiFixedLength(m_image.PlateFormName, Defines.NameLen, '\0', true);
                writer.Close();

                m_client = new TcpClient();
                m_client.ReceiveTimeout = REPLY_TIMEOUT;
                m_client.Connect(address, FIRMWARE_PORT);
                NetworkStream stream = m_client.GetStream();
                byte[] headerArray = header.ToArray();
                stream.Write(headerArray, 0, headerArray.Length);
                stream.Write(m_image.ImageData, 0, (int)m_image.RecordLen);

                int status = stream.ReadByte();
                if (status < 0)
                {
                    error = "The imager closed the connection without an answer";
                }
                else if (status > 0)
                {
                    error = status < STATUS_MESSAGES.Length ? STATUS_MESSAGES[status] : string.Format("The imager failed to write the image ({0})", status);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                Dispose();
            }
            EventManager.FireEvent(m_id, new FirmwareUpdateDoneEvent(error != null, error));
        }

        public void Dispose()
        {
            TcpClient client = m_client;
            m_client = null;
            if (client != null)
            {
                client.Close();
            }
        }
    }
}
