/*
 * Holds the SQL text and its ordered parameters read from a line script's query element.
 * LineScript formats SqlCommand with the parameter values in this order.
 */
using System.Collections;
using System.Collections.Generic;
using Tsg.Utilities;


namespace TIPSSystem.LineScriptFiles
{
    public class Query : ISerializer
    {
        private string m_name;
        private string m_sqlCommand;
        private List<QueryParameter> m_parameters;

        public string Name { get { return m_name; } }
        public string SqlCommand { get { return m_sqlCommand; } }
        /// <summary>
        /// Each call builds a new array over the same QueryParameter objects, so setting Value on
        /// an element changes what the next execution uses.
        /// </summary>
        public QueryParameter[] Parameters { get { return m_parameters.ToArray(); } }
        

        public Query()
        {
            Init();
        }

        private void Init()
        {
            m_name = "";
            m_sqlCommand = "";
            m_parameters = new List<QueryParameter>();
        }

        public void Save(Serializer serializer)
        {
        }

        public void Load(Serializer serializer)
        {
            m_name = serializer.Read("name", "");
            m_sqlCommand = serializer.Read("sqlCommand", "");

            // Cleared before reading so a reload doesn't append to the earlier parameters.
            m_parameters.Clear();
            ArrayList parametersArray = serializer.ReadCollection("parameters", "parameter", typeof(QueryParameter));
            foreach (QueryParameter qp in parametersArray)
            {
                m_parameters.Add(qp);
            }
        }
    } // Query.
}
