// Stand-in for the maker's framework (TSGCompact.UI.CE), which cannot be had: written from its callers.
using System.Windows.Forms;
using Tsg.Utilities;

namespace TSGCompact.UI.CE
{
    /// <summary>
    /// Message box of a headless controller: the text goes to the Logger and no dialog is shown.
    /// The answer is that of the default button.
    /// </summary>
    public static class CustomMessageBox
    {
        public static DialogResult Show(string text)
        {
            return Show(text, string.Empty);
        }

        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            Logger.AddLog(LogType.Warning, "CustomMessageBox", !string.IsNullOrEmpty(caption) ? caption + ": " + text : text);

            DialogResult[] answers;
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    answers = new DialogResult[] { DialogResult.OK, DialogResult.Cancel };
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                    answers = new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                    break;
                case MessageBoxButtons.YesNoCancel:
                    answers = new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                    break;
                case MessageBoxButtons.YesNo:
                    answers = new DialogResult[] { DialogResult.Yes, DialogResult.No };
                    break;
                case MessageBoxButtons.RetryCancel:
                    answers = new DialogResult[] { DialogResult.Retry, DialogResult.Cancel };
                    break;
                default:
                    answers = new DialogResult[] { DialogResult.OK };
                    break;
            }
            // Button1, Button2 and Button3 are 0, 0x100 and 0x200.
            int index = (int)defaultButton >> 8;
            return answers[index < answers.Length ? index : 0];
        }
    }
}
