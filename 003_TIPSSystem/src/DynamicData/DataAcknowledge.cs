namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Acknowledges a page of dynamic data (02 25 03).
    /// </summary>
    public class DataAcknowledge : ddBaseCmd
    {
        public DataAcknowledge()
            : base(ddCommand.Data_Acknowledge)
        {
        }
    }
}
