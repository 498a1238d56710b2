namespace TIPSSystem.Utilities
{
    /// <summary>
    /// A record was added to a line's production log.
    /// </summary>
    public class ProductionRecoredAddedEvent
    {
        public ProductionRecord Record { get; private set; }

        public ProductionRecoredAddedEvent(ProductionRecord record)
        {
            Record = record;
        }
    }

    /// <summary>
    /// A record was added to a line's operations log.
    /// </summary>
    public class OperationsRecoredAddedEvent
    {
        public OperationsRecord Record { get; private set; }

        public OperationsRecoredAddedEvent(OperationsRecord record)
        {
            Record = record;
        }
    }
}
