namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Sent when every printer of the line has printed a page (02 27 03).
    /// </summary>
    public class PagePrinted : ddBaseCmd
    {
        public PagePrinted()
            : base(ddCommand.Page_Printed)
        {
        }
    }
}
