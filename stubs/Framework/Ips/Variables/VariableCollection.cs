// Stand-in for the maker's framework (Ips.Variables), which cannot be had: written from its callers.
using System.Collections;
using Tsg.Utilities;

namespace Ips.Variables
{
    /// <summary>
    /// The variables of a job, read from the "variables" collection ("variable" items) of a job
    /// variables file.
    /// </summary>
    public class VariableCollection : IEnumerable
    {
        private ArrayList m_variables = new ArrayList();

        public void Load(Serializer serializer)
        {
            m_variables = serializer.ReadCollection("variables", "variable", typeof(Variable));
        }

        /// <summary>
        /// The variable of that name, or null.
        /// </summary>
        public IVariable Find(string name)
        {
            foreach (Variable variable in m_variables)
            {
                if (variable.Name == name)
                {
                    return variable;
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return m_variables.GetEnumerator();
        }
    }
}
