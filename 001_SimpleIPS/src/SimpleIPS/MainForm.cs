using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CYRERIO.Controls.UI;
using Tsg.Messaging;
using TIPSSystem.DynamicData;
using TIPSSystem.SimpleIps;

namespace SimpleIPS
{
    /// <summary>
    /// The tool's window. Left: a Simple IPS command, picked and edited in a grid, viewed or sent
    /// to the controller's address (TCP 4865). Right: one tab per dynamic-data command, its data
    /// entered, viewed or sent to the chosen line's port (5136 + line index). Below: the traffic
    /// and log messages.
    /// </summary>
    public class MainForm : Form
    {
        private static readonly SimpleIpsCommand[] IpsCommands =
        {
            SimpleIpsCommand.LineStatus, SimpleIpsCommand.RunJob, SimpleIpsCommand.LoadRunJob,
            SimpleIpsCommand.StopJob, SimpleIpsCommand.DirConfig, SimpleIpsCommand.LoadRunXMLJob
        };

        private static readonly ddCommand[] DDCommands =
        {
            ddCommand.Get_System_Status, ddCommand.Execute_Purge, ddCommand.Clear_Print_System,
            ddCommand.Initialize_Static_Record_Data, ddCommand.StartJob, ddCommand.StopJob,
            ddCommand.PrintDynamicData
        };

        private readonly ToolStripTextBox _address = new ToolStripTextBox();
        private readonly ToolStripComboBox _line = new ToolStripComboBox();
        private readonly LoadingCircleToolStripMenuItem _busy = new LoadingCircleToolStripMenuItem();
        private readonly ToolStripComboBox _commands = new ToolStripComboBox();
        private readonly PropertyGrid _grid = new PropertyGrid();
        private readonly TabControl _ddTabs = new TabControl();
        private readonly ListBox _log = new ListBox();

        private ddSocket _ddSocket;
        private string _ddAddress;

        public MainForm()
        {
            Text = "SimpleIPS";
            ClientSize = new Size(900, 600);

            _address.Text = "127.0.0.1";
            _address.AutoSize = false;
            _address.Width = 120;
            _line.DropDownStyle = ComboBoxStyle.DropDownList;
            _line.Items.AddRange(new object[] { 1, 2, 3, 4 });
            _line.SelectedIndex = 0;
            _busy.Alignment = ToolStripItemAlignment.Right;
            ToolStrip bar = new ToolStrip();
            bar.Items.AddRange(new ToolStripItem[]
            {
                new ToolStripLabel("Controller"), _address, new ToolStripLabel("Line"), _line, _busy
            });

            foreach (SimpleIpsCommand id in IpsCommands)
                _commands.Items.Add(SimpleIpsCommandFactory.Create(id));
            FreeXmlCmd freeXml = new FreeXmlCmd();
            freeXml.XmlCommand = "<LineStatus></LineStatus>";
            _commands.Items.Add(freeXml);
            _commands.DropDownStyle = ComboBoxStyle.DropDownList;
            _commands.ComboBox.DisplayMember = "Name";
            _commands.SelectedIndexChanged += delegate { _grid.SelectedObject = _commands.SelectedItem; };
            _commands.SelectedIndex = 0;
            ToolStrip ipsBar = new ToolStrip();
            ipsBar.Items.AddRange(new ToolStripItem[]
            {
                _commands,
                new ToolStripButton("Send", null, delegate { SendCommand(); }),
                new ToolStripButton("View XML", null, delegate { ViewCommand(ProtocolFormat.Xml); }),
                new ToolStripButton("View Binary", null, delegate { ViewCommand(ProtocolFormat.Binary); })
            });
            _grid.Dock = DockStyle.Fill;

            foreach (ddCommand id in DDCommands)
                AddDDTab(ddCommandFactory.Create((byte)id));
            AddDDTab(new ManualCommand());
            ToolStrip ddBar = new ToolStrip();
            ddBar.Items.AddRange(new ToolStripItem[]
            {
                new ToolStripButton("Data", null, delegate { EditData(); }),
                new ToolStripButton("View", null, delegate { ViewDDCommand(); }),
                new ToolStripButton("Send", null, delegate { SendDDCommand(); })
            });
            _ddTabs.Dock = DockStyle.Fill;

            TableLayoutPanel table = new TableLayoutPanel();
            table.Dock = DockStyle.Fill;
            table.ColumnCount = 2;
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            table.Controls.Add(ipsBar, 0, 0);
            table.Controls.Add(_grid, 0, 1);
            table.Controls.Add(ddBar, 1, 0);
            table.Controls.Add(_ddTabs, 1, 1);

            _log.Dock = DockStyle.Bottom;
            _log.Height = 180;
            _log.HorizontalScrollbar = true;
            // Fill first: docking lays out the last added control first.
            Controls.AddRange(new Control[] { table, _log, bar });

            EventManager.Subscribe(Guid.Empty, typeof(SimpleIpsEvent), this, OnSimpleIpsEvent);
            EventManager.Subscribe(Guid.Empty, typeof(ddEvent), this, OnDDEvent);
            EventManager.Subscribe(Guid.Empty, typeof(LogMessageToGUIEvent), this, OnLogMessage);
            FormClosed += delegate { EventManager.UnSubscribeAll(this); };
        }

        private ISimpleIpsCommand Command
        {
            get { return (ISimpleIpsCommand)_commands.SelectedItem; }
        }

        private IDDCommandTabPage DDPage
        {
            get { return (IDDCommandTabPage)_ddTabs.SelectedTab; }
        }

        /// <summary>
        /// Commands with a Data property get their data from the DynamicDataForm.
        /// </summary>
        private void AddDDTab(IddCommand cmd)
        {
            SDDTabPage page = new SDDTabPage(cmd);
            page.DataBuilderEnabled = cmd.GetType().GetProperty("Data") != null;
            _ddTabs.TabPages.Add(page);
        }

        private void SendCommand()
        {
            ISimpleIpsCommand cmd = Command;
            string address = _address.Text;
            RunBusy(delegate
            {
                // An address where no controller answers is logged by AsciiProtocolWrapper.
                IIpsProxy proxy = AsciiProtocolWrapper.Current[address];
                if (proxy.IsConnected())
                    proxy.SendMessage(null, cmd);
            });
        }

        private void ViewCommand(ProtocolFormat format)
        {
            using (TextCommandViewForm form = new TextCommandViewForm(Command, format))
            {
                form.ShowDialog(this);
            }
        }

        private void EditData()
        {
            IDDCommandTabPage page = DDPage;
            if (!page.DataBuilderEnabled)
                return;

            PropertyInfo data = page.DDCommand.GetType().GetProperty("Data");
            using (DynamicDataForm form = new DynamicDataForm())
            {
                form.UseAdvancedOptions = false;
                form.SetData((byte[])data.GetValue(page.DDCommand, null));
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    data.SetValue(page.DDCommand, form.GetData(), null);
                    _ddTabs.SelectedTab.Invalidate();
                }
            }
        }

        private void ViewDDCommand()
        {
            using (TextCommandViewForm form = new TextCommandViewForm(DDPage.DDCommand, null))
            {
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Keeps one connection, made anew when the address or line changes or the link dropped.
        /// </summary>
        private void SendDDCommand()
        {
            IddCommand cmd = DDPage.DDCommand;
            string address = _address.Text;
            int lineIndex = _line.SelectedIndex;
            RunBusy(delegate
            {
                if (_ddSocket == null || !_ddSocket.IsConnected() || _ddSocket.LineIndex != lineIndex || _ddAddress != address)
                {
                    if (_ddSocket != null)
                        _ddSocket.Dispose();
                    _ddSocket = new ddSocket(address, lineIndex, new ddConfig());
                    _ddAddress = address;
                }

                if (_ddSocket.Connect())
                    _ddSocket.SendMessage(cmd);
                else
                    Log(string.Format("Unable to connect to {0}:{1}", address, ddConfig.DD_PORT2 + lineIndex));
            });
        }

        /// <summary>
        /// Runs the work off the window's thread, one at a time, the circle turning meanwhile.
        /// </summary>
        private void RunBusy(ThreadStart work)
        {
            if (_busy.LoadingCircleControl.Active)
                return;

            _busy.LoadingCircleControl.Active = true;
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    Log(ex.Message);
                }
                BeginInvoke((MethodInvoker)delegate { _busy.LoadingCircleControl.Active = false; });
            });
        }

        /// <summary>
        /// Lists each command sent or received; keep-alives and their acks, which an idle link
        /// exchanges every few seconds, are left out.
        /// </summary>
        private void OnSimpleIpsEvent(object eventData)
        {
            ISimpleIpsCommand cmd = ((SimpleIpsEvent)eventData).Message;
            AckCmd ack = cmd as AckCmd;
            if (cmd is KeepAliveCmd || (ack != null && ack.AcknowledgedName == SimpleIpsCommand.KeepAlive.ToString()))
                return;
            Log(BaseCmd.SerializeToString(cmd));
        }

        private void OnDDEvent(object eventData)
        {
            IddCommand cmd = ((ddEvent)eventData).Message;
            if (cmd.MessageID != (byte)ddCommand.KeepAlive)
                Log(cmd.Name + ":" + cmd.ToByteString());
        }

        private void OnLogMessage(object eventData)
        {
            LogMessageToGUIEvent ev = (LogMessageToGUIEvent)eventData;
            Log(string.Format("{0} {1}: {2}", ev.LogType, ev.Source, ev.Message));
        }

        /// <summary>
        /// Callable from any thread.
        /// </summary>
        private void Log(string text)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff ") + text;
            BeginInvoke((MethodInvoker)delegate { _log.TopIndex = _log.Items.Add(line); });
        }
    }
}
