/*
 * A named value from a script's scriptVariables collection. LineScript keys its dictionary on
 * Name, so each name may appear only once in a script, and Value can be changed after loading.
 */
using Tsg.Utilities;

namespace TIPSSystem.LineScriptFiles
{
    public class ScriptVariable : ISerializer
    {
        private string m_name;
        private string m_value;
        
        public string Name { get { return m_name; } }
        public string Value { get { return m_value; } set { m_value = value; } }

        public ScriptVariable()
        {
            Init();
        }

        private void Init()
        {
            m_name = "";
            m_value = "";
        }

        public void Save(Serializer serializer)
        {
        }

        public void Load(Serializer serializer)
        {
            m_name = serializer.Read("name", "");
            m_value = serializer.Read("value", "");
        }
    } // ScriptVariable.
}
