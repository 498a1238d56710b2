/*
 * Holds the provider name that each derived config sets in its Load and that
 * Connection.CreateConnection uses to choose the connection type.
 */
using System.Data.SqlClient;
using System.Data.OleDb;
using Tsg.Utilities;

namespace TIPSSystem.LineScriptFiles
{
    public abstract class ConnectionConfigBase
    {
        public string ProviderName { get; protected set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected ConnectionConfigBase()
        {
        }
    }
}
