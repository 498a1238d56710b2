/*
 * Holds the outcome of a command as a success flag, error type, numeric code and text, and writes
 * those four fields in the same order in both binary and XML. The binary form stores ErrorType as
 * its Int32 value and the XML form as its enum name.
 */
using System;
using System.Xml;
using Tsg.IO;
using TIPSSystem.Utilities;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Result of a command: success, error type, TIPS error or warning code and a text.
    /// </summary>
    [Serializable]
    public class ResultCmd : BaseCmd, IFromDirector
    {
        public bool Success { get; set; }
        public ErrorType ErrorType { get; set; }
        public int Code { get; set; }
        public string Text { get; set; }

        public ResultCmd()
            : this(Guid.NewGuid())
        {
        }

        public ResultCmd(Guid guid)
            : base(SimpleIpsCommand.Result, guid)
        {
            // A blank result reports failure with Unknown, code 0 and empty text, because Success
            // defaults to false.
            this.ErrorType = ErrorType.Unknown;
            this.Text = "";
        }

        /// <summary>
        /// Unlike the other two constructors, this one passes no guid to BaseCmd.
        /// </summary>
        public ResultCmd(bool success, ErrorType errorType, int code, string text)
            : base(SimpleIpsCommand.Result)
        {
            this.Success = success;
            this.ErrorType = errorType;
            this.Code = code;
            this.Text = text;
        }

        public override void OnWrite(TsgBinaryWriter writer)
        {
            writer.Write(this.Success);
            writer.Write((int)this.ErrorType);
            writer.Write(this.Code);
            writer.Write(this.Text);
        }

        public override void OnRead(TsgBinaryReader reader)
        {
            this.Success = reader.ReadBoolean();
            // Any Int32 is cast without a range check, so an unknown number yields an ErrorType
            // value that is not a named member.
            this.ErrorType = (ErrorType)reader.ReadInt32();
            this.Code = reader.ReadInt32();
            this.Text = reader.ReadString();
        }

        public override void OnWrite(XmlWriter writer)
        {
            writer.WriteElementString("Success", this.Success.ToString());
            writer.WriteElementString("ErrorType", this.ErrorType.ToString());
            writer.WriteElementString("Code", this.Code.ToString());
            writer.WriteElementString("Text", this.Text);
        }

        public override void OnRead(XmlElement cmdElement)
        {
            this.Success = Convert.ToBoolean(cmdElement["Success"].InnerText);
            // Enum.Parse expects the member name that OnWrite produced and is case-sensitive here;
            // it also accepts a number in the text.
            this.ErrorType = (ErrorType)Enum.Parse(typeof(ErrorType), cmdElement["ErrorType"].InnerText);
            this.Code = Convert.ToInt32(cmdElement["Code"].InnerText);
            this.Text = cmdElement["Text"].InnerText;
        }
    }
}
