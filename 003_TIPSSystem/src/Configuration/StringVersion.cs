/*
 * Parses a dotted version string into one byte per segment and compares versions by those bytes.
 * Equality requires the same number of segments with equal values. Ordering compares segment by
 * segment from the left, and when one version is a prefix of the other the shorter one is smaller.
 * ToString returns the trimmed text as given, so two equal versions can print differently.
 */
#region Using

using System;
using System.Diagnostics;

#endregion

namespace TIPSSystem.Configuration
{
    public class StringVersion : IEquatable<StringVersion>
    {
        /// <summary>
        /// Each segment must parse as a byte (0–255). Byte.Parse throws OverflowException for a
        /// segment such as 300, and FormatException for non-digits or an empty segment, as in
        /// "1..2".
        /// </summary>
        public byte[] Tokens { get; private set; }
        string _version;

        public byte this[int index]
        {
            get
            {
                // An out-of-range index fails the assertion, and the array access that follows
                // then throws.
                Trace.Assert(index >= 0 && index < NumberOfTokens);
                return Tokens[index];
            }
        }

        public int NumberOfTokens
        {
            get
            {
                if (Tokens != null)
                {
                    return Tokens.Length;
                }

                return 0;
            }
        }

        public StringVersion(string version)
        {
            Parse(version);
        }

        #region Methods: Public

        public void Parse(string version)
        {
            // A null argument throws from Trim. An empty string splits into one empty part, which
            // Byte.Parse rejects. For example, " 1.2.10 " becomes tokens {1, 2, 10}.
            _version = version.Trim();
            String[] strParts = _version.Split('.');
            if (strParts.Length > 0)
            {
                Tokens = new byte[strParts.Length];
                for (int i = 0; i < strParts.Length; i++)
                {
                    Tokens[i] = Byte.Parse(strParts[i]);
                }
            }
            else
            {
                throw new FormatException("Invalid version format");
            }
        }

        /// <summary>
        /// Catches every exception, including null input and bad segments, and reports it only as
        /// false with a null result.
        /// </summary>
        public static bool TryParse(string version, out StringVersion stringVersion)
        {
            try
            {
                stringVersion = new StringVersion(version);
                return true;
            }
            catch (Exception)
            {
                stringVersion = null;
                return false;
            }
        }

        #endregion Methods: Public

        #region IEquatable<Version> Members

        /// <summary>
        /// Both operands must be non-null. Equal versions return false. Otherwise the first
        /// differing segment decides, and if one runs out first the shorter is smaller: 1.2 &lt;
        /// 1.10 because 2 &lt; 10, and 1.2 &lt; 1.2.0 because the left side ends first.
        /// </summary>
        public static bool operator <(StringVersion v1, StringVersion v2)
        {
            Trace.Assert(v1 != null && v2 != null);
            if (v1 == v2) return false;
            for (int i = 0; i < Math.Max(v1.NumberOfTokens, v2.NumberOfTokens); ++i)
            {
                if (i < v1.NumberOfTokens && i < v2.NumberOfTokens)
                {
                    if (v1[i] < v2[i]) return true;
                    if (v1[i] > v2[i]) return false;
                }
                else
                {
                    if (i >= v1.NumberOfTokens) return true;
                    return false;
                }
            }
            return true;
        }

        public static bool operator >(StringVersion v1, StringVersion v2)
        {
            return v2 < v1;
        }

        public static bool operator ==(StringVersion v1, StringVersion v2)
        {
            // Null-safe: two nulls are equal, and a null against a non-null is not equal.
            return Object.ReferenceEquals(v1, null) ? Object.ReferenceEquals(v2, null) : v1.Equals(v2);
        }

        public static bool operator !=(StringVersion v1, StringVersion v2)
        {
            return !(v1 == v2);
        }

        /// <summary>
        /// Goes through operator &lt;, so a null operand fails its assertion.
        /// </summary>
        public static bool operator <=(StringVersion v1, StringVersion v2)
        {
            return v1 < v2 || v1 == v2;
        }

        public static bool operator >=(StringVersion v1, StringVersion v2)
        {
            return v1 > v2 || v1 == v2;
        }

        public override bool Equals(object right)
        {
            if (Object.ReferenceEquals(right, null)) return false;
            if (Object.ReferenceEquals(this, right)) return true;

            // An exact type check, so a subclass instance never equals a StringVersion.
            if (this.GetType() != right.GetType())
                return false;

            return Equals(right as StringVersion);
        }

        public override int GetHashCode()
        {
            // Built from the tokens rather than the text, so "1.02" and "1.2" are equal and hash
            // alike even though ToString differs.
            return String.Join(".", Tokens).GetHashCode();
        }

        public override string ToString()
        {
            return _version;
        }

        #endregion

        #region IEquatable<Version> Members

        public bool Equals(StringVersion right)
        {
            if (Object.ReferenceEquals(right, null)) return false;
            if (Object.ReferenceEquals(this, right)) return true;

            // A different number of segments means not equal, so 1.2 and 1.2.0 differ.
            if (NumberOfTokens != right.NumberOfTokens)
                return false;
            for (int i = 0; i < NumberOfTokens; ++i)
            {
                if (this[i] != right[i]) return false;
            }
            return true;
        }

        #endregion
    }
}
