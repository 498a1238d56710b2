// Stand-in for the maker's framework (Tsg.Utilities), which cannot be had: written from its callers.
using System;
using System.IO;

namespace Tsg.Utilities
{
    /// <summary>
    /// Helpers of the framework.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// The user's documents folder (the temp folder when there is none), ending with a
        /// separator so that callers can append names.
        /// </summary>
        public static string GetUserStorageFolder()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.GetTempPath();
            }
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            return folder;
        }
    }
}
