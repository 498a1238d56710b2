namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// One print head's part of a remote XML job: the job text is saved as JE{JetEngineNumber}.xml.
    /// </summary>
    public class XMLJobRecord
    {
        public string JobName { get; set; }
        public int JetEngineNumber { get; set; }
        public int VericalDPI { get; set; }
        public int HorizontalDPI { get; set; }
        public string JobRecordText { get; set; }
    }
}
