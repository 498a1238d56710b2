using System.Text;

namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// One page of dynamic data. It is sent as the bare page, text ending in a form feed (12),
    /// which ddCommandFactory.ReadBytes reads as a page; a 02 F0, data, 03 frame is read too.
    /// </summary>
    public class PrintDynamicData : ddBaseCmd, IToDirector
    {
        public byte[] Data { get; set; }

        public PrintDynamicData()
            : base(ddCommand.PrintDynamicData)
        {
        }

        public PrintDynamicData(byte[] data)
            : this()
        {
            Data = data;
        }

        protected override byte[] Payload
        {
            get { return Data ?? new byte[0]; }
            set { Data = value; }
        }

        public override byte[] BuildMessage()
        {
            return Payload;
        }

        public override string ToString()
        {
            return Encoding.Default.GetString(Payload);
        }
    }
}
