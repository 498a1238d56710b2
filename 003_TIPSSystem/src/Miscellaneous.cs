/*
 * Small shared helpers. One moves an unreadable file aside under a time-stamped name after telling
 * the user, and the other finds the Form that contains a control.
 */
using System;
using Tsg.Utilities;
using TSGCompact.UI.CE;

namespace TIPSSystem
{
    public static class Miscellaneous
    {
        /// <summary>
        /// Try to back up a bad file.
        /// </summary>
        public static void TryToSaveInvalidFile(string fileName, Exception ex, string logEntity)
        {
            try
            {
                string newFileName = string.Format("{0}_{1}",
                    DateTime.Now.ToString("MMddyyyyHHmm"), System.IO.Path.GetFileName(fileName));
                string userMsg = string.Format(Properties.Resources.XmlFileLoadError, fileName, newFileName);

                Logger.AddLog(LogType.Warning, logEntity, ex.Message);
                CustomMessageBox.Show(userMsg);

                // Rename the bad file.
                newFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fileName), newFileName);
                System.IO.File.Copy(fileName, newFileName);
                System.IO.File.Delete(fileName);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Returns parent form.
        /// </summary>
        public static System.Windows.Forms.Form GetParentForm(System.Windows.Forms.Control parent)
        {
            System.Windows.Forms.Form parentForm = parent as System.Windows.Forms.Form;
            if (parentForm != null)
            {
                return parentForm;
            }
            else
            {
                if (parent != null)
                {
                    return GetParentForm(parent.Parent);
                }
            }

            return null;
        }
    }
}
