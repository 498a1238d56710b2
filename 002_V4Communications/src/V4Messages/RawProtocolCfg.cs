namespace V4Communications.V4Messages
{
    /// <summary>
    /// A protocol slot that passes bytes through; it has only the shared fields.
    /// </summary>
    public class RawProtocolCfg : ProtocolCfg
    {
        public RawProtocolCfg()
        {
            type = V4ProtocolEnum.Raw;
        }
    }
}
