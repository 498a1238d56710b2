// Stand-in for the maker's framework (Tsg.Utilities), which cannot be had: written from its callers.
using System.Collections.Generic;

namespace Tsg.Utilities
{
    /// <summary>
    /// Gathers the errors found while validating.
    /// </summary>
    public class CallContext
    {
        private List<string> m_errors = new List<string>();

        public void AddError(string message)
        {
            m_errors.Add(message);
        }

        /// <summary>
        /// True while no error has been added.
        /// </summary>
        public bool Valid
        {
            get { return m_errors.Count == 0; }
        }
    }
}
