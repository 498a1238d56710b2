/*
 * One query parameter: a prompt text and a value that starts as the script's defaultValue and can
 * be replaced through Value before the query runs. LineScript uses it by position.
 */
using Tsg.Utilities;

namespace TIPSSystem.LineScriptFiles
{
    public class QueryParameter : ISerializer
    {
        private string m_prompt;
        private string m_value;

        public string Prompt { get { return m_prompt; } }
        public string Value { get { return m_value; } set { m_value = value; } }

        public QueryParameter()
        {
            Init();
        }

        private void Init()
        {
            m_prompt = "";
            m_value = "";
        }

        public void Save(Serializer serializer)
        {
        }

        public void Load(Serializer serializer)
        {
            m_prompt = serializer.Read("prompt", "");
            m_value = serializer.Read("defaultValue", "");
        }
    } // QueryParameter.
}
