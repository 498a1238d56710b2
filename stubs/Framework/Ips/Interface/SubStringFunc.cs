// Stand-in for the maker's framework (Ips.Interface), which cannot be had: written from its callers.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Ips.Variables;

namespace Ips.Interface
{
    /// <summary>
    /// A SubString formula "SubString(source, start, length)": length characters of the source
    /// variable's value from position start (the first character is 1).
    /// </summary>
    public class SubStringFunc
    {
        private static readonly Regex s_formula = new Regex(@"^\s*\w*\s*\(\s*(.+?)\s*,\s*(\d+)\s*,\s*(\d+)\s*\)\s*$");

        private string m_srcVariable;
        private int m_start;
        private int m_length;

        public SubStringFunc(string formula)
        {
            Match match = s_formula.Match(formula);
            if (!match.Success)
            {
                throw new FormatException("Invalid SubString formula: " + formula);
            }
            m_srcVariable = match.Groups[1].Value;
            m_start = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            m_length = int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Name of the variable the text is taken from.
        /// </summary>
        public string SrcVariable
        {
            get { return m_srcVariable; }
        }

        /// <summary>
        /// The part of source's value on job start; shorter when the value ends first.
        /// </summary>
        public string Run(IVariable source)
        {
            string text = Convert.ToString(source.ValueOnJobStart, CultureInfo.InvariantCulture) ?? string.Empty;
            int start = Math.Min(Math.Max(m_start - 1, 0), text.Length);
            return text.Substring(start, Math.Min(m_length, text.Length - start));
        }
    }
}
