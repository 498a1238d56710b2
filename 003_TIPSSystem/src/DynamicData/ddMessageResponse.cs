/*
 * Holds one pending request and its response; the sending thread and the reader thread share it
 * under its own lock, and the reader fills ResponseData when an incoming ID matches.
 */
namespace TIPSSystem.DynamicData
{
    internal class ddMessageResponse
    {
        public bool Waiting { get; set; }
        public IddCommand SentMessage { get; set; }
        public IddCommand ResponseData { get; set; }
        public byte ResponseMessageID { get; set; }

        public ddMessageResponse()
        {
            this.Waiting = false;
            this.SentMessage = null;
            this.ResponseData = null;
            this.ResponseMessageID = 0;
        }
    }
}
