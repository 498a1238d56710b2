/*
 * Opens the SimpleIPS tool's windows and checks what they show. MainForm must offer the command
 * picker, a property grid and its tab pages. TextCommandViewForm must render one RunJob command as
 * a hex dump, as indented XML, or as empty text for an unknown format. Find searches controls
 * depth-first. ShowText pumps the message loop until a view form has its final title, then reads
 * the view's text box.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SimpleIPS;
using TIPSSystem.SimpleIps;
using Xunit;

namespace Tests.SimpleIPS
{
    /// <summary>
    /// S1 and S3: the tool's windows, under Xvfb.
    /// </summary>
    [Collection("SimpleIPS")]
    public class FormTests
    {
        /// <summary>
        /// Depth-first: a child is checked before its own children, and the first match in Controls
        /// order wins; null if none matches.
        /// </summary>
        private static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                T found = c as T ?? Find<T>(c);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static string ShowText(Form form)
        {
            form.Show();
            DateTime end = DateTime.Now.AddSeconds(10);
            // DoEvents pumps the message queue until the title reads "Command Text View" or 10
            // seconds pass; the assertion below fails in the second case.
            while (form.Text != "Command Text View" && DateTime.Now < end)
                Application.DoEvents();
            Assert.Equal("Command Text View", form.Text);
            string text = Find<TextBox>(form).Text;
            form.Close();
            return text;
        }

        [Fact]
        public void S1_MainFormShowsCommandPickerAndOneTabPerDDCommand()
        {
            // The protocol wrapper instance is created with a default config before MainForm is
            // built.
            AsciiProtocolWrapper.CreateInstance(new SimpleIpsConfig());
            using (MainForm form = new MainForm())
            {
                form.Show();
                Application.DoEvents();
                // Takes the first combo box on a ToolStrip that is a direct child of the form.
                ToolStripComboBox picker = form.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<ToolStrip>())
                    .SelectMany(s => s.Items.OfType<ToolStripComboBox>()).First();
                Assert.Equal(new[] { "LineStatus", "RunJob", "LoadRunJob", "StopJob", "DirConfig", "LoadRunXMLJob" },
                    picker.Items.OfType<BaseCmd>().Select(c => c.Name).ToArray());
                // Free XML is the last entry in the picker.
                Assert.IsType<FreeXmlCmd>(picker.Items[picker.Items.Count - 1]);
                // The property grid starts on LineStatus, the first entry.
                Assert.IsType<LineStatusCmd>(Find<PropertyGrid>(form).SelectedObject);

                TabControl tabs = Find<TabControl>(form);
                Assert.Equal(8, tabs.TabPages.Count);
                Assert.All(tabs.TabPages.Cast<TabPage>(), p => Assert.IsType<SDDTabPage>(p));
                form.Close();
            }
        }

        [Fact]
        public void S3_ViewShowsHexDumpAndIndentedXml()
        {
            // A fixed GUID makes the hex dump's bytes predictable.
            RunJobCmd cmd = new RunJobCmd(new Guid("00112233-4455-6677-8899-aabbccddeeff"));
            cmd.LineNumber = 1;
            cmd.JobName = "Demo";

            string[] rows = ShowText(new TextCommandViewForm(cmd, ProtocolFormat.Binary))
                .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // 86 bytes: [2][id][GUID][line][64-byte name] in rows of 16, the last one padded so
            // that its characters line up with the full rows.
            Assert.Equal(6, rows.Length);
            // The GUID's first three fields appear byte-reversed, as Guid.ToByteArray lays them
            // out. Non-printing bytes such as 02, 11 and 00 show as ▪ in the text column.
            Assert.Equal("000000:   02 " + ((int)SimpleIpsCommand.RunJob).ToString("x2") + " 33 22 11 00 55 44  77 66 88 99 aa bb cc dd        ▪▪3\"▪▪UD wf\u0088\u0099\u00aa\u00bb\u00cc\u00dd", rows[0]);
            // The GUID's last two bytes come first, then the line number as four little-endian
            // bytes, then the name's ASCII bytes followed by zero padding.
            Assert.StartsWith("000010:   ee ff 01 00 00 00 44 65  6d 6f 00 ", rows[1]);
            Assert.StartsWith("000050:   00 00 00 00 00 00", rows[5]);
            Assert.Equal(rows[0].IndexOf("       ▪", StringComparison.Ordinal), rows[5].IndexOf("       ▪", StringComparison.Ordinal));

            string xml = ShowText(new TextCommandViewForm(cmd, ProtocolFormat.Xml));
            Assert.Equal("<RunJob>" + Environment.NewLine + "  <LineNumber>1</LineNumber>" + Environment.NewLine
                + "  <JobName>Demo</JobName>" + Environment.NewLine + "</RunJob>", xml);

            // A format that is neither builds no text, and the view opens empty.
            Assert.Equal("", ShowText(new TextCommandViewForm(cmd, (ProtocolFormat)2)));
        }
    }
}
