using System;
using System.Xml;
using Tsg.IO;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// SendLoadRunJob command (SIMPLE IPS command 20); nothing in the code gives it a body.
    /// </summary>
    [Serializable]
    public class SendLoadRunJobCmd : BaseCmd
    {
        public SendLoadRunJobCmd()
            : base(SimpleIpsCommand.SendLoadRunJob)
        {
        }

        public SendLoadRunJobCmd(Guid guid)
            : base(SimpleIpsCommand.SendLoadRunJob, guid)
        {
        }

        public override void OnWrite(TsgBinaryWriter writer) {}

        public override void OnRead(TsgBinaryReader reader) {}

        public override void OnWrite(XmlWriter writer) {}

        public override void OnRead(XmlElement cmdElement) {}
    }
}
