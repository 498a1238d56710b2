/*
 * Serializable database connection settings that also supply ADO.NET command and data adapter
 * objects.
 */
using Tsg.Utilities;
using System.Data;

namespace TIPSSystem.LineScriptFiles
{
    public interface IConnectionConfig : ISerializer
    {
        string ProviderName { get; }

        string ConnectionString { get; }

        IDbCommand GetCommand();

        IDbDataAdapter GetAdapter();
    }
}
