/*
 * Shows a command's message bytes in a read-only dialog, either as a hex dump or as indented XML.
 * A constructor captures the bytes and the format. On Load a background worker builds the text off
 * the UI thread. The completion handler then fills the text box in two steps, so the window can
 * paint before long text is added. Cancel during formatting only sets a flag, DoWork reports it
 * when it finishes, and the form then closes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TIPSSystem.SimpleIps;
using TIPSSystem.SimpleIps.MessageClasses;
using TIPSSystem.DynamicData;

namespace SimpleIPS
{
    public partial class TextCommandViewForm : Form
    {
        ProtocolFormat _format;
        byte[] _contents;

        public TextCommandViewForm(ISimpleIpsCommand command, ProtocolFormat format)
        {
            // Any format other than Binary or Xml leaves _contents null. DoWork then sets no
            // result, and the dialog opens empty.
            if (format == ProtocolFormat.Binary)
                _contents = command.BuildMessage();
            else if (format == ProtocolFormat.Xml)
                _contents = BaseCmd.SerializeToBytes(command);

            _format = format;
            InitializeComponent();
            if (_format == ProtocolFormat.Binary)
                txtCmdView.Font = new System.Drawing.Font("courier new", 9);
        }

        public TextCommandViewForm(IddCommand command, string actualContents)
        {
            // Given text goes through Utils.TextToBytes and so gains a trailing byte 12. Null or
            // empty text falls back to the command's own message, and the view is always a hex
            // dump.
            if (!String.IsNullOrEmpty(actualContents))
                _contents = Utils.TextToBytes(actualContents);
            else
                _contents = command.BuildMessage();

            _format = ProtocolFormat.Binary;
            InitializeComponent();
            if (_format == ProtocolFormat.Binary)
                txtCmdView.Font = new System.Drawing.Font("courier new", 9);
        }

        private void TextCommandViewForm_Load(object sender, EventArgs e)
        {
            this.Text = "Loading...";
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

            backgroundWorker1.RunWorkerAsync();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            if (_format == ProtocolFormat.Binary)
                e.Result = FormatBinaryContents();
            else if (_format == ProtocolFormat.Xml)
                e.Result = FormatXmlContents();
            e.Cancel = backgroundWorker1.CancellationPending;
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Cursor = System.Windows.Forms.Cursors.Default;
            // DoWork reports a Cancel requested while it formatted, and the form is closed.
            if (e.Cancelled)
            {
                this.Close();
            }
            else
            {
                // Result is read only here because reading it after a cancelled run throws. A
                // missing result shows as empty text.
                StringBuilder sb = e.Result as StringBuilder ?? new StringBuilder();

                // With 10000 characters, 4000 are shown first, DoEvents lets the window repaint,
                // and the other 6000 follow.
                int loadFirst = Math.Min(sb.Length, 4000);
                this.txtCmdView.AppendText(sb.ToString(0, loadFirst));
                this.txtCmdView.Visible = true;

                Application.DoEvents();

                this.txtCmdView.AppendText(sb.ToString(loadFirst, sb.Length - loadFirst));

                // Moves the caret to the start, so the view opens at the top rather than where
                // AppendText left it.
                this.txtCmdView.Select(0, 0);
                this.txtCmdView.ScrollToCaret();

                this.Text = "Command Text View";
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Esc also lands here through the form's CancelButton. While the worker runs, the form
            // closes only once it completes.
            if (this.backgroundWorker1.IsBusy)
                this.backgroundWorker1.CancelAsync();
            else
                this.Close();
        }

        /// <summary>
        /// Decodes the bytes as code page 1252 and reprints the document indented, without an XML
        /// declaration. Text that does not parse is shown as it is.
        /// </summary>
        StringBuilder FormatXmlContents()
        {
            string xml = Encoding.GetEncoding(1252).GetString(_contents);
            StringBuilder sb = new StringBuilder();

            try
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(xml);

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                settings.Indent = true;

                using (XmlWriter writer = XmlWriter.Create(sb, settings))
                {
                    document.WriteTo(writer);
                }
                return sb;
            }
            catch (XmlException)
            {
                return new StringBuilder(xml);
            }            
        }

        /// <summary>
        /// Each row holds 16 bytes: a six-digit hex offset, the bytes in lower-case hex with an
        /// extra space after the eighth, then the characters. A short last row is padded so its
        /// character column lines up. With 5 bytes the last byteNumber is 4, giving 11 * 3 = 33
        /// spaces plus one for the gap after byte 7 that was never written.
        /// </summary>
        StringBuilder FormatBinaryContents()
        {
            StringBuilder result = new StringBuilder();
            StringBuilder rowChars = new StringBuilder();

            for (int i = 0; i < _contents.Length; i++)
            {
                int byteNumber = i % 16;
                if (byteNumber == 0)
                {
                    rowChars = new StringBuilder();
                    result.Append((i).ToString("X6") + ":   ");
                }

                result.AppendFormat(
                    "{0:x2}{1}",
                    _contents[i],
                    byteNumber == 7 ? "  " : " ");

                rowChars.AppendFormat(
                    "{0}{1}",
                    this.Filter(_contents[i]),
                    byteNumber == 7 ? " " : "");

                if (byteNumber == 15)
                {
                    result.AppendFormat(
                        "       {0}{1}",
                        rowChars.ToString(),
                        System.Environment.NewLine);
                }
                else if (i == _contents.Length - 1)
                {
                    result.Append(new string(' ', (15 - byteNumber) * 3));
                    if (15 - byteNumber > 8)
                        result.Append(" ");

                    result.AppendFormat(
                        "       {0}{1}",
                        rowChars.ToString(),
                        System.Environment.NewLine);
                }
            }

            return result;
        }

        private char Filter(byte c)
        {
            // Bytes below 0x20 show as a small square so each row stays on one line. Other bytes
            // become the char with the same code.
            if (c < 0x20)
                return '▪';
            else
                return (char)c;
        }
    }
}
