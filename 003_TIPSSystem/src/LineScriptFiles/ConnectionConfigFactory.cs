/*
 * Picks and loads a line script's connection settings from whichever connection section the
 * serializer shows at its current level.
 */
using System;
using Tsg.Utilities;

namespace TIPSSystem.LineScriptFiles
{
    public class ConnectionConfigFactory
    {
        /// <summary>
        /// Sections are tested in the order SQL, Access, Excel, so the first one present wins if a
        /// script has several. Returns null when none is present or the type cannot be created.
        /// Otherwise Load runs on the same serializer, and the config enters its own section.
        /// </summary>
        public static IConnectionConfig GetConfig(Serializer serializer)
        {
            IConnectionConfig conConfig = null;
            if (serializer.IsSectionExists("sqlConnection"))
            {
                conConfig = new SqlConnectionConfig();
            }
            else if (serializer.IsSectionExists("accessConnection"))
            {
                conConfig = CreateIfExists(NewMdbConnectionConfig);
            }
            else if (serializer.IsSectionExists("excelConnection"))
            {
                conConfig = CreateIfExists(NewExcelConnectionConfig);
            }

            if (conConfig == null)
            {
                return conConfig;
            }

            conConfig.Load(serializer);
            return conConfig;
        }

        /// <summary>
        /// Reflection type, this way the .dll doesn't have to support mdb connections.
        /// </summary>
        private const string NewMdbConnectionConfig = "TIPSSystem.LineScriptFiles.AccessConnectionConfig";

        /// <summary>
        /// Reflection type, this way the .dll doesn't have to support excel connections.
        /// </summary>
        private const string NewExcelConnectionConfig = "TIPSSystem.LineScriptFiles.ExcelConnectionConfig";

        /// <summary>
        /// A type name without an assembly part is looked up in the calling assembly and mscorlib.
        /// A type that isn't found, or one that doesn't implement IConnectionConfig, gives null.
        /// </summary>
        private static IConnectionConfig CreateIfExists(string typeName)
        {
            Type newType = Type.GetType(typeName);
            if (newType != null)
            {
                object newObject = Activator.CreateInstance(newType);
                return newObject as IConnectionConfig;
            }
            return null;
        }

        public static bool Support(string typeName)
        {
            return Type.GetType(typeName) != null;
        }
    }
}
