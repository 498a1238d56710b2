/*
 * Acknowledges a command by its ID: the payload is that single raw ID byte, which ddBaseCmd frames
 * with 02 and 03 when sending and hands back through the setter when reading.
 */
namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Acknowledges a command sent to the director: 02 20, the acknowledged ID, 03.
    /// </summary>
    public class CommandAcknowledge : ddBaseCmd
    {
        public byte AcknowledgedMessageID { get; private set; }

        public CommandAcknowledge()
            : base(ddCommand.Command_Acknowledge)
        {
        }

        public CommandAcknowledge(byte messageId)
            : this()
        {
            AcknowledgedMessageID = messageId;
        }

        protected override byte[] Payload
        {
            get { return new byte[] { AcknowledgedMessageID }; }
            // Only the first byte is kept, and an empty payload throws at value[0].
            set { AcknowledgedMessageID = value[0]; }
        }
    }
}
