/*
 * Reuses the Access config's OLE DB command and adapter for an Excel workbook named in the
 * excelConnection section. Only the file path is read, so Password keeps its unset value.
 */
using Tsg.Utilities;

namespace TIPSSystem.LineScriptFiles
{
    public class ExcelConnectionConfig : AccessConnectionConfig
    {
        public override void Load(Serializer serializer)
        {
            this.ProviderName = "System.Data.OleDb";
            bool sectionFound = false;
            if (serializer.IsSectionExists("excelConnection"))
            {
                sectionFound = true;
            }

            if (sectionFound)
            {
                serializer.BeginSection("excelConnection");
            }

            Database = serializer.Read("database", "");

            if (sectionFound)
            {
                serializer.EndSection(); // excelConnection
            }
        }

        public override string ConnectionString
        {
            get
            {
                // HDR=Yes makes the first sheet row the column names, so a job template column can
                // be found by name.
                return string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=\"Excel 8.0;HDR=Yes;IMEX=1\"", Database);
            }
        }
    }
}
