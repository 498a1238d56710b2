/*
 * Holds the SQL Server settings from a script's sqlConnection section and supplies the connection
 * string, command and adapter that LineScript uses. ProviderName is set so
 * Connection.CreateConnection builds a SqlConnection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Tsg.Utilities;
using TSGCompact.UI.CE;

namespace TIPSSystem.LineScriptFiles
{
    /// <summary>
    /// Sql connection configuration.
    /// </summary>
    public class SqlConnectionConfig : ConnectionConfigBase, IConnectionConfig, ISerializer
    {
        public SqlConnectionConfig()
        {
        }

        public string Server { get; set; }
        public string Database { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public void Save(Serializer serializer)
        {
            throw new NotImplementedException("No writer yet.");
        }

        /// <summary>
        /// Reads inside sqlConnection when that section exists, otherwise at the serializer's
        /// current level. Each missing key becomes an empty string.
        /// </summary>
        public void Load(Serializer serializer)
        {
            this.ProviderName = "System.Data.SqlClient";
            bool sectionFound = false;
            if (serializer.IsSectionExists("sqlConnection"))
            {
                sectionFound = true;
            }
            if (sectionFound)
            {
                serializer.BeginSection("sqlConnection");
            }
            Server = serializer.Read("server", "");
            Database = serializer.Read("database", "");
            UserName = serializer.Read("username", "");
            Password = serializer.Read("password", "");
            if (sectionFound)
            {
                serializer.EndSection(); // sqlConnection
            }
        }

        public string ConnectionString
        {
            get
            {
                // Uses a SQL Server login with the given user name and password rather than
                // Windows authentication.
                return string.Format("Server={0};Database={1};User ID={2};Password={3};Trusted_Connection=False;", Server, Database, UserName, Password);
            }
        }

        public override string ToString()
        {
            // Leaves out the user name and password, since this text goes into logs and into the
            // connection error message.
            return string.Format("Server= {0}, Database= {1}", Server, Database);
        }

        #region IConnectionConfig Members

        /// <summary>
        /// Matches the SqlConnection built from ProviderName, so the command can be attached to
        /// that connection.
        /// </summary>
        public IDbCommand GetCommand()
        {
            return new SqlCommand();
        }

        public IDbDataAdapter GetAdapter()
        {
            return new SqlDataAdapter();
        }

        #endregion
    }
}
