/*
 * Defines the keep-alive command as a BaseCmd whose four body readers and writers, binary and XML,
 * all do nothing, so only what BaseCmd itself handles is sent or read for it.
 */
using System;
using System.Xml;
using Tsg.IO;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Keep-alive sent on an idle connection; it has no body.
    /// </summary>
    [Serializable]
    public class KeepAliveCmd : BaseCmd
    {
        public KeepAliveCmd()
            : base(SimpleIpsCommand.KeepAlive)
        {
        }

        public KeepAliveCmd(Guid guid)
            : base(SimpleIpsCommand.KeepAlive, guid)
        {
        }

        public override void OnWrite(TsgBinaryWriter writer) {}

        public override void OnRead(TsgBinaryReader reader) {}

        public override void OnWrite(XmlWriter writer) {}

        public override void OnRead(XmlElement cmdElement) {}
    }
}
