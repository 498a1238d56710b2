/*
 * Loads a line script file that names a database connection, job template settings, script
 * variables and one parameterized query, then runs that query to fill a DataSet. Load must succeed
 * first, since both the connection config and the query come from it. ExecuteScript opens a
 * connection, formats the query text with the parameter values, fills the DataSet through the
 * provider's adapter and then disposes the connection. GetJobTemplateName either returns a fixed
 * template name from the script or reads one from the first row of the query's result. Failures
 * are shown in a message box, logged and sent as a SqlPushEvent rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data;
using Tsg.Utilities;
using TSGCompact.UI.CE;
using System.Data.OleDb;
using System.Data.SqlClient;
using Tsg.Messaging;
using TIPSSystem.Utilities;

namespace TIPSSystem.LineScriptFiles
{
    /// <summary>
    /// Handles chopper line scripts.
    /// </summary>
    public class LineScript : ISerializer
    {
        private string m_scriptName;
        private string m_jobTemplateName;
        private string m_jobTemplateFieldName;
        private bool m_autoStartPrint;
        private Dictionary<string, ScriptVariable> m_scriptVariables;
        private Query m_query;
        /// <summary>
        /// Opened by Connect for one ExecuteScript call and disposed at its end. The field keeps
        /// the disposed object afterwards.
        /// </summary>
        private IDbConnection m_connection = null;
        /// <summary>
        /// Passed to each command. Init sets it to null, so commands run without a transaction.
        /// </summary>
        private SqlTransaction m_transaction = null;

        public IConnectionConfig ConnectionConfig { get; private set; }
        public string ScriptName { get { return m_scriptName; } }
        public string JobTemplateName { get { return m_jobTemplateName; } }
        public string JobTemplateFieldName { get { return m_jobTemplateFieldName; } }
        public bool AutoStartPrint { get { return m_autoStartPrint; } }
        public Dictionary<string, ScriptVariable> ScriptVariables { get { return m_scriptVariables; } }
        public Query Query { get { return m_query; } }


        /// <summary>
        /// Default constructor.
        /// </summary>
        public LineScript()
        {
            Init();
        }

        /// <summary>
        /// Initialize member variables.
        /// </summary>
        private void Init()
        {
            m_scriptName = "";
            m_jobTemplateName = "";
            m_jobTemplateFieldName = "";
            m_autoStartPrint = false;
            m_query = new Query();
            m_scriptVariables = new Dictionary<string, ScriptVariable>();
            m_connection = null;
            m_transaction = null;
        }

        /// <summary>
        /// Returns false, after a message box and a log entry, when the file is missing or when any
        /// exception escapes while reading it, such as one from a duplicate script variable name.
        /// The serializer is opened on the root element lineScript.
        /// </summary>
        public bool Load(string scriptFilePath)
        {
            bool success = false;
            if (File.Exists(scriptFilePath))
            {
                try
                {
                    Serializer s = new Serializer(scriptFilePath, "lineScript", false);
                    this.Load(s);
                    success = true;
                }
                catch (Exception ex)
                {
                    CustomMessageBox.Show(ex.Message);
                    Logger.AddLog(ex, "LineScript", "Exception loading line script file {0}", scriptFilePath);
                }
            }
            else
            {
                string msg = string.Format("Script file {0} does not exists", scriptFilePath);
                CustomMessageBox.Show(msg);
                Logger.AddLog(LogType.Error, "LineScript", msg);
            }
            return success;
        }

        public void Save(Serializer serializer)
        {
        }

        public void Load(Serializer serializer)
        {
            m_scriptName = serializer.Read("scriptName", "");

            // The factory probes connection sections at the root level, so they must sit directly
            // under lineScript. With none present, ConnectionConfig is null and a later Connect
            // fails.
            ConnectionConfig = ConnectionConfigFactory.GetConfig(serializer);

            // The job section is optional. Without it, the template settings keep their previous
            // values.
            if (serializer.IsSectionExists("job"))
            {
                serializer.BeginSection("job");
                m_jobTemplateName = serializer.Read("jobTemplateName", "");
                m_jobTemplateFieldName = serializer.Read("jobTemplateFieldName", "");
                m_autoStartPrint = serializer.Read("autoStartPrint", false);
                serializer.EndSection();
            }

            ArrayList scriptVariables = serializer.ReadCollection("scriptVariables", "scriptVariable", typeof(ScriptVariable));
            // Cleared first so a reload replaces the variables. Add throws on a repeated name.
            m_scriptVariables.Clear();
            foreach (ScriptVariable sv in scriptVariables)
            {
                m_scriptVariables.Add(sv.Name, sv);
            }

            serializer.ReadObject("query", m_query);
        }


        /// <summary>
        /// Connect to database and execute script.
        /// </summary>
        public bool ExecuteScript(out DataSet ds)
        {
            ds = null;

            bool success = Connect();

            if (success)
            {
                // Execute query.
                success = ExecuteQuery(out ds);
            }

            // The data set is filled, so the connection of this call is released.
            if (m_connection != null)
            {
                // Runs even when Connect failed after creating the connection, so a connection
                // that failed to open is released too.
                m_connection.Dispose();
            }

            return success;
        }

        private bool Connect()
        {
            bool success = false;

            try
            {
                // An unknown provider name gives a null connection, and a missing config gives a
                // null ConnectionConfig. Both throw here and end in the catch with a false result.
                m_connection = Connection.CreateConnection(ConnectionConfig.ProviderName);
                m_connection.ConnectionString = ConnectionConfig.ConnectionString;
                m_connection.Open();
                success = true;
            }
            catch (Exception ex)
            {
                string error = string.Format("Unable to connect to database. Connection: {0}, Exception: {1}", 
                    ConnectionConfig, ex.Message);
                CustomMessageBox.Show(error);
                Logger.AddLog(LogType.Error, "LineScript", error);
                Tsg.Messaging.EventManager.FireEvent(Guid.Empty, new SqlPushEvent { Text = error });
            }

            return success;
        }

        /// <summary>
        /// Builds the final SQL by putting parameter values into SqlCommand's positional
        /// placeholders: {0} takes the first parameter, {1} the second. Single quotes are doubled
        /// first. With SqlCommand "SELECT * FROM Jobs WHERE Code = '{0}'" and value A'B, the text
        /// becomes ...Code = 'A''B'. A null value leaves its placeholder empty, and a placeholder
        /// past the parameter count throws a FormatException, which is caught below.
        /// </summary>
        private bool ExecuteQuery(out DataSet ds)
        {
            ds = null;

            string[] parameters = new string[m_query.Parameters.Length];
            for (int i = 0; i < parameters.Length; ++i)
            {
                string value = m_query.Parameters[i].Value;
                parameters[i] = value == null ? null : value.Replace("'", "''");
            }

            bool success = false;
            try
            {
                // Literal braces in the stored SQL must be written doubled, since the whole
                // command passes through string.Format.
                string query = string.Format(m_query.SqlCommand, parameters);
                success = Query_ExecuteDataSet(query, out ds);
            }
            catch (Exception ex)
            {
                string error = string.Format("Error executing query: {0}, Exception: {1}", m_query.SqlCommand, ex.Message);
                CustomMessageBox.Show(error);
                Logger.AddLog(LogType.Error, "LineScript", error);
                Tsg.Messaging.EventManager.FireEvent(Guid.Empty, new SqlPushEvent { Text = error });
            }

            return success;
        }

        private bool Query_ExecuteDataSet(string query, out DataSet ds)
        {
            bool success = false;
            // The command and adapter come from the config, so they belong to the same provider as
            // m_connection.
            IDbCommand sqlCommand = ConnectionConfig.GetCommand();
            IDbDataAdapter data = ConnectionConfig.GetAdapter();
            ds = new DataSet();

            try
            {
                // Create a command.
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.CommandTimeout = 100;
                sqlCommand.CommandText = query;
                sqlCommand.Connection = m_connection as System.Data.Common.DbConnection;
                sqlCommand.Transaction = m_transaction;

                data.SelectCommand = sqlCommand;
                // The connection is already open from Connect, so Fill leaves it open. A query
                // that returns several result sets gives several tables.
                data.Fill(ds);

                LogDatabaseTransaction(query, ds);

                success = true;
            }
            catch (Exception ex)
            {
                string error = string.Format("Error executing query: {0}, Exception: {1}", query, ex.Message);
                CustomMessageBox.Show(error);
                Logger.AddLog(LogType.Error, "LineScript", error);
                Tsg.Messaging.EventManager.FireEvent(Guid.Empty, new SqlPushEvent { Text = error });
            }
            finally
            {
                // Disposed whether or not Fill succeeded. The filled DataSet stays usable without
                // them.
                sqlCommand.Dispose();
                if (data is IDisposable)
                {
                    (data as IDisposable).Dispose();
                }
            }

            return success;
        }

        /// <summary>
        /// Sends the executed text as an event, then logs the connection's ToString, which leaves
        /// out passwords. It also logs the table count and, for the first table only, its size and
        /// first-row values, with database nulls written as NULL.
        /// </summary>
        private void LogDatabaseTransaction(string query, DataSet ds)
        {
            Tsg.Messaging.EventManager.FireEvent(Guid.Empty, new SqlPushEvent { Text = "Executed SQL query: " + query });
            Logger.AddLog(LogType.TestTrack, "LineScript", ConnectionConfig.ToString());
            Logger.AddLog(LogType.TestTrack, "LineScript", "Query= {0}, TableCount= {1}", query, ds.Tables.Count);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                Logger.AddLog(LogType.TestTrack, "LineScript", "Tablename= {0}, ColumnCount= {1}, RowCount= {2}", dt.TableName,
                    dt.Columns.Count, dt.Rows.Count);
                if (dt.Columns.Count > 0 && dt.Rows.Count > 0)
                {
                    List<string> columns = new List<string>();
                    List<string> colValues = new List<string>();

                    foreach (DataColumn dc in dt.Columns)
                    {
                        columns.Add(dc.ColumnName);
                        if (dt.Rows[0][dc] == null || dt.Rows[0][dc] == DBNull.Value)
                        {
                            colValues.Add("NULL");
                        }
                        else
                        {
                            colValues.Add(dt.Rows[0][dc].ToString());
                        }
                    }
                    Logger.AddLog(LogType.TestTrack, "LineScript", "Columns: {0}", string.Join(", ", columns.ToArray()));
                    Logger.AddLog(LogType.TestTrack, "LineScript", "RowValue: {0}", string.Join(", ", colValues.ToArray()));
                }
            }
        }

        /// <summary>
        /// A non-empty jobTemplateName from the script wins without touching the database.
        /// Otherwise, if jobTemplateFieldName is set, the script's query runs and the value of that
        /// column in the first row of the first table is returned. An empty string comes back when
        /// neither is set, or when the query fails, returns no rows or lacks the column.
        /// </summary>
        public string GetJobTemplateName()
        {
            string jobTemplateName = "";
            if (m_jobTemplateName.Length > 0)
            {
                jobTemplateName = m_jobTemplateName;
                Tsg.Messaging.EventManager.FireEvent(Guid.Empty, new SqlPushEvent { Text = "Script: Job template = " + jobTemplateName });
            }
            else
            {
                DataSet ds;
                if (m_jobTemplateFieldName.Length > 0 && this.ExecuteScript(out ds))
                {
                    if (ds.Tables.Count > 0)
                    {
                        DataTable dt = ds.Tables[0];
                        if (dt.Rows.Count > 0 && dt.Columns.Contains(m_jobTemplateFieldName))
                        {
                            DataColumn dc = dt.Columns[m_jobTemplateFieldName];
                            jobTemplateName = dt.Rows[0][dc].ToString();
                            Tsg.Messaging.EventManager.FireEvent(Guid.Empty, new SqlPushEvent { Text = "SQL: Job template = " + jobTemplateName });
                        }
                    }
                }
            }
            return jobTemplateName;
        }
    } // LineScript.
}
