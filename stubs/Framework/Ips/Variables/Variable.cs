// Stand-in for the maker's framework (Ips.Variables), which cannot be had: written from its callers.
using System;
using Ips.Interface.Enums;
using Tsg.Utilities;

namespace Ips.Variables
{
    /// <summary>
    /// A job variable as the job variables file holds it. Keys: name, type, global,
    /// staticFieldNumber, usedInJob, editableOnJobStart, prompt, minValue, maxValue, defaultValue
    /// (base64 image bytes for a Bitmap). The compiled default and the value on job start begin
    /// as the default value.
    /// </summary>
    public class Variable : IVariable, ISerializer
    {
        private string m_name;
        private VariableType m_type;
        private VariableScope m_global;
        private int m_staticFieldNumber;
        private bool m_usedInJob;
        private bool m_editableOnJobStart;
        private string m_prompt;
        private object m_minValue;
        private object m_maxValue;
        private object m_defaultValue;
        private object m_compiledDefaultValue;
        private object m_valueOnJobStart;

        public Variable()
        {
            m_name = string.Empty;
            m_prompt = string.Empty;
            m_defaultValue = string.Empty;
            m_compiledDefaultValue = string.Empty;
            m_valueOnJobStart = string.Empty;
        }

        /// <summary>
        /// Copies every setting of variable.
        /// </summary>
        protected Variable(Variable variable)
        {
            m_name = variable.m_name;
            m_type = variable.m_type;
            m_global = variable.m_global;
            m_staticFieldNumber = variable.m_staticFieldNumber;
            m_usedInJob = variable.m_usedInJob;
            m_editableOnJobStart = variable.m_editableOnJobStart;
            m_prompt = variable.m_prompt;
            m_minValue = variable.m_minValue;
            m_maxValue = variable.m_maxValue;
            m_defaultValue = variable.m_defaultValue;
            m_compiledDefaultValue = variable.m_compiledDefaultValue;
            m_valueOnJobStart = variable.m_valueOnJobStart;
        }

        public string Name
        {
            get { return m_name; }
        }

        public VariableType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public VariableScope Global
        {
            get { return m_global; }
        }

        public int StaticFieldNumber
        {
            get { return m_staticFieldNumber; }
        }

        public bool UsedInJob
        {
            get { return m_usedInJob; }
            set { m_usedInJob = value; }
        }

        public bool EditableOnJobStart
        {
            get { return m_editableOnJobStart; }
            set { m_editableOnJobStart = value; }
        }

        public string Prompt
        {
            get { return m_prompt; }
            set { m_prompt = value; }
        }

        public object MinValue
        {
            get { return m_minValue; }
            set { m_minValue = value; }
        }

        public object MaxValue
        {
            get { return m_maxValue; }
            set { m_maxValue = value; }
        }

        public object DefaultValue
        {
            get { return m_defaultValue; }
            set { m_defaultValue = value; }
        }

        public object CompiledDefaultValue
        {
            get { return m_compiledDefaultValue; }
            set { m_compiledDefaultValue = value; }
        }

        public object ValueOnJobStart
        {
            get { return m_valueOnJobStart; }
            set { m_valueOnJobStart = value; }
        }

        public void Load(Serializer serializer)
        {
            m_name = serializer.Read("name", "");
            m_type = (VariableType)serializer.Read("type", VariableType.Text, typeof(VariableType));
            m_global = (VariableScope)serializer.Read("global", VariableScope.Job, typeof(VariableScope));
            m_staticFieldNumber = serializer.Read("staticFieldNumber", 0);
            m_usedInJob = serializer.Read("usedInJob", false);
            m_editableOnJobStart = serializer.Read("editableOnJobStart", false);
            m_prompt = serializer.Read("prompt", "");
            m_minValue = serializer.Read("minValue", "");
            m_maxValue = serializer.Read("maxValue", "");
            string defaultValue = serializer.Read("defaultValue", "");
            m_defaultValue = m_type == VariableType.Bitmap ? (object)Convert.FromBase64String(defaultValue) : defaultValue;
            m_compiledDefaultValue = m_defaultValue;
            m_valueOnJobStart = m_defaultValue;
        }

        public void Save(Serializer serializer)
        {
            serializer.Write("name", m_name);
            serializer.Write("type", m_type.ToString());
            serializer.Write("global", m_global.ToString());
            serializer.Write("staticFieldNumber", m_staticFieldNumber);
            serializer.Write("usedInJob", m_usedInJob);
            serializer.Write("editableOnJobStart", m_editableOnJobStart);
            serializer.Write("prompt", m_prompt);
            serializer.Write("minValue", Convert.ToString(m_minValue, System.Globalization.CultureInfo.InvariantCulture));
            serializer.Write("maxValue", Convert.ToString(m_maxValue, System.Globalization.CultureInfo.InvariantCulture));
            byte[] bytes = m_defaultValue as byte[];
            serializer.Write("defaultValue", bytes != null ? Convert.ToBase64String(bytes) : Convert.ToString(m_defaultValue, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
