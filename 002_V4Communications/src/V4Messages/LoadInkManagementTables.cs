namespace V4Communications.V4Messages
{
    /// <summary>
    /// LOAD_INK_MANAGEMENT_TABLES (172) body.
    /// </summary>
    public class LoadInkManagementTables : RawRecord
    {
    }
}
