// Stand-in for the maker's framework (Ips.Variables), which cannot be had: written from its callers.
namespace Ips.Variables
{
    /// <summary>
    /// A SubString variable bound to the variable it takes its text from.
    /// </summary>
    public class SubStringVariable : Variable
    {
        private IVariable m_srcVariable;

        public SubStringVariable(Variable variable, IVariable srcVariable)
            : base(variable)
        {
            m_srcVariable = srcVariable;
        }

        public IVariable SrcVariable
        {
            get { return m_srcVariable; }
        }
    }
}
