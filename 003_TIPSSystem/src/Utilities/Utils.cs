using System.Net.NetworkInformation;

namespace TIPSSystem.Utilities
{
    public class Utils
    {
        public static string FormatVersion(uint version)
        {
            string fullVersion = string.Format("{0}", version);

            // the major, minor and revision are combined into one
            // parse and give the proper format
            if (fullVersion.Length == 7)
            {
                fullVersion = string.Format("v{0}.{1}.{2}",
                    fullVersion.Substring(0, 3),
                    fullVersion.Substring(3, 1),
                    fullVersion.Substring(4));
            }

            return fullVersion;
        }
    }
}
