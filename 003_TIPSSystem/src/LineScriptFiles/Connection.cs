/*
 * Maps a provider name to a new, unopened connection. The SQL Server name gives a SqlConnection,
 * and the OLE DB name loads OleDbConnection by reflection from the assembly that holds
 * DbConnection. Any other name, or an OLE DB type not found there, gives null.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace TIPSSystem.LineScriptFiles
{
    /// <summary>
    /// Creates IDbConnection based on provider name.
    /// </summary>
    public class Connection
    {
        public static IDbConnection CreateConnection(string providerName)
        {
            if (providerName == "System.Data.SqlClient")
            {
                return new System.Data.SqlClient.SqlConnection();
            }
            else if (providerName == "System.Data.OleDb")
            {
                System.Reflection.Assembly assem = typeof(System.Data.Common.DbConnection).Assembly;
                Type oledbConnnectionType = assem.GetType("System.Data.OleDb.OleDbConnection");
                if (oledbConnnectionType != null)
                {
                    object oledbConnection = Activator.CreateInstance(oledbConnnectionType);
                    return oledbConnection as System.Data.Common.DbConnection;
                }
            }
            return null;
        }
    }
}
