namespace V4Communications.V4Messages
{
    /// <summary>
    /// A print job record (STORE_PRINT_JOB 114, or inline in START_PRINT 86).
    /// </summary>
    public class JobRecord : RawRecord
    {
    }
}
