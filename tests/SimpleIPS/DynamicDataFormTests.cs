using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CYRERIO.Controls.UI;
using SimpleIPS;
using Tests.Controller;
using TIPSSystem.Configuration;
using TIPSSystem.DynamicData;
using Tsg.Messaging;
using Xunit;

namespace Tests.SimpleIPS
{
    /// <summary>
    /// S4: the tool's dynamic-data tabs, against the controller that the collection's
    /// ControllerFixture started (line 1 Idle, its port 5136).
    /// </summary>
    [Collection("Controller")]
    public class DynamicDataFormTests
    {
        private const int TIMEOUT = 10000;

        private static Thread s_pump;

        private readonly List<ddEvent> m_events = new List<ddEvent>();

        public DynamicDataFormTests(ControllerFixture fixture)
        {
        }

        private static IEnumerable<T> FindAll<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T)
                    yield return (T)c;
                foreach (T found in FindAll<T>(c))
                    yield return found;
            }
        }

        /// <summary>
        /// Pumps the window's messages until the condition holds.
        /// </summary>
        private static void Pump(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < TIMEOUT, "Timed out waiting for " + what);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Runs open, which shows a modal dialog T; a timer hands the dialog to act until act
        /// returns true (done with it), or closes it after the timeout.
        /// </summary>
        private static void WithDialog<T>(Action open, Func<T, bool> act) where T : Form
        {
            bool done = false;
            Stopwatch watch = Stopwatch.StartNew();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    T dialog = Application.OpenForms.OfType<T>().FirstOrDefault();
                    if (dialog == null || done)
                        return;
                    done = act(dialog);
                    if (!done && watch.ElapsedMilliseconds > TIMEOUT)
                        dialog.Close();
                };
                timer.Start();
                open();
            }
            Assert.True(done, typeof(T).Name + " was not shown or not ready");
        }

        /// <summary>
        /// Mono's WindowsFormsSynchronizationContext posts every completion (a BackgroundWorker's,
        /// as in TextCommandViewForm) to one control, made on the first thread that made a window.
        /// Once that test's thread stops pumping, windows made later on other threads wait for
        /// ever; so the control is made anew, once, on a thread that pumps for the rest of the run.
        /// </summary>
        private static void PostToAPumpingThread()
        {
            lock (typeof(DynamicDataFormTests))
            {
                if (s_pump != null)
                    return;
                FieldInfo field = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
                ManualResetEvent ready = new ManualResetEvent(false);
                s_pump = new Thread(delegate()
                {
                    Control control = new Control();
                    control.CreateControl();
                    field.SetValue(null, control);
                    ready.Set();
                    Application.Run();
                });
                s_pump.IsBackground = true;
                s_pump.Start();
                Assert.True(ready.WaitOne(TIMEOUT), "The pumping thread did not start");
            }
        }

        private bool Seen(Func<ddEvent, bool> match)
        {
            lock (m_events)
            {
                return m_events.Any(match);
            }
        }

        [Fact]
        public void S4_PageEnteredViewedAndSentToLine1()
        {
            TipsConfig config = TIPSSystem.Hardware.TipsController.Current.Configuration;
            bool hideErrors = config.HideDDErrors;
            ddSocket socket = null;
            PostToAPumpingThread();
            EventManager.Subscribe(Guid.Empty, typeof(ddEvent), this, e => { lock (m_events) m_events.Add((ddEvent)e); });
            using (MainForm form = new MainForm())
            {
                try
                {
                    form.Show();
                    TabControl tabs = FindAll<TabControl>(form).Single();
                    ToolStrip ddBar = FindAll<ToolStrip>(form).Single(s => s.Items.Cast<ToolStripItem>().Any(i => i.Text == "Data"));
                    Func<string, ToolStripItem> button = text => ddBar.Items.Cast<ToolStripItem>().Single(i => i.Text == text);
                    LoadingCircleToolStripMenuItem busy = FindAll<ToolStrip>(form).SelectMany(s => s.Items.OfType<LoadingCircleToolStripMenuItem>()).Single();
                    ListBox log = FindAll<ListBox>(form).Single();

                    // The PrintDynamicData tab: a page entered in DynamicDataForm, which ends it
                    // with a form feed.
                    SDDTabPage page = tabs.TabPages.OfType<SDDTabPage>().Single(p => p.DDCommand is PrintDynamicData);
                    tabs.SelectedTab = page;
                    WithDialog<DynamicDataForm>(() => button("Data").PerformClick(), dialog =>
                    {
                        dialog.Controls.Find("textBox1", true)[0].Text = "REC 42;ABC";
                        ((Button)dialog.AcceptButton).PerformClick();
                        return true;
                    });
                    byte[] data = ((PrintDynamicData)page.DDCommand).Data;
                    Assert.Equal("REC 42;ABC\f", Encoding.ASCII.GetString(data));

                    // View: the page's bytes.
                    string dump = null;
                    WithDialog<TextCommandViewForm>(() => button("View").PerformClick(), view =>
                    {
                        if (view.Text != "Command Text View")
                            return false;
                        dump = FindAll<TextBox>(view).First().Text;
                        view.Close();
                        return true;
                    });
                    Assert.StartsWith("000000:   52 45 43 20 34 32 3b 41  42 43 0c ", dump);

                    // Send: the page reaches line 1's port and is acked; the line is Idle, so it
                    // is refused with 1019. The controller runs in this process and hears the
                    // tool's socket report the page it sent as well: it refuses that one too,
                    // through the tool's socket, so errors are hidden until then.
                    config.HideDDErrors = true;
                    button("Send").PerformClick();
                    Pump(() => (socket = (ddSocket)typeof(MainForm).GetField("_ddSocket", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)) != null, "the tool's socket");
                    ddSocket client = socket;
                    Pump(() => Seen(e => e.Proxy != client && e.Message.Source != null && e.Message is PrintDynamicData
                        && ((PrintDynamicData)e.Message).Data.SequenceEqual(data)), "the page at the controller");
                    Pump(() => Seen(e => e.Proxy == client && e.Message.Source != null && e.Message is DataAcknowledge), "the DataAck");
                    Pump(() => Seen(e => e.Proxy == client && e.Message.Source != null && e.Message is ImagerError
                        && ((ImagerError)e.Message).ErrorCode == 1019), "ImagerError 1019");
                    Pump(() => Seen(e => e.Proxy == client && e.Message.Source == null && e.Message is ImagerError), "the refusal of the echo");
                    config.HideDDErrors = hideErrors;
                    Pump(() => log.Items.Cast<string>().Any(s => s.Contains("Data_Acknowledge")), "the DataAck listed");
                    Pump(() => !busy.LoadingCircleControl.Active, "the send done");

                    // The manual tab: hex text, here GetSystemStatus.
                    SDDTabPage manual = tabs.TabPages.OfType<SDDTabPage>().Single(p => p.DDCommand is ManualCommand);
                    ((ManualCommand)manual.DDCommand).BinData = "02 12 03";
                    tabs.SelectedTab = manual;
                    button("Send").PerformClick();
                    Pump(() => Seen(e => e.Proxy == client && e.Message.Source != null && e.Message is CommandAcknowledge
                        && ((CommandAcknowledge)e.Message).AcknowledgedMessageID == (byte)ddCommand.Get_System_Status), "the command ack");
                    Pump(() => log.Items.Cast<string>().Any(s => s.Contains("System_Not_Ready")), "System_Not_Ready listed");
                    Assert.True(Seen(e => e.Proxy == client && e.Message.Source != null && e.Message is SystemNotReady));
                }
                finally
                {
                    // Closed, never disposed: the controller may still answer through it.
                    if (socket != null)
                        socket.Disconnect();
                    config.HideDDErrors = hideErrors;
                    EventManager.UnSubscribeAll(this);
                    form.Close();
                }
            }
        }
    }
}
