namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Static record data for every printer of the line: 02 13, the data, 03.
    /// </summary>
    public class InitializeStaticRecordData : ddBaseCmd, IToDirector
    {
        public byte[] Data { get; set; }

        public InitializeStaticRecordData()
            : base(ddCommand.Initialize_Static_Record_Data)
        {
        }

        protected override byte[] Payload
        {
            get { return Data ?? new byte[0]; }
            set { Data = value; }
        }
    }
}
