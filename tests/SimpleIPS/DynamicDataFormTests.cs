using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using SimpleIPS;
using Tests.Controller;
using Tests.V4;
using TIPSSystem.Configuration;
using TIPSSystem.DynamicData;
using TIPSSystem.Hardware;
using Xunit;

namespace Tests.SimpleIPS
{
    /// <summary>
    /// S4: a page entered in the tool's DynamicDataForm, sent through ddSocket to line 1's port of
    /// the running controller, as the main form's Data and Send do.
    /// </summary>
    [Collection("Controller")]
    public class DynamicDataFormTests
    {
        public DynamicDataFormTests(ControllerFixture fixture)
        {
        }

        [Fact]
        public void S4_PageFromDynamicDataFormGetsDataAck()
        {
            byte[] data;
            using (DynamicDataForm form = new DynamicDataForm())
            {
                form.Show();
                form.Controls.Find("textBox1", true)[0].Text = "REC 42;ABC";
                ((Button)form.Controls.Find("btnOk", true)[0]).PerformClick();
                data = form.GetData();
            }
            Assert.Equal("REC 42;ABC\f", Encoding.ASCII.GetString(data));

            PrintDynamicData page = new PrintDynamicData();
            page.Data = data;
            // Line 1 is Idle: the page is refused (1019) after its DataAck. The controller runs in
            // this process and also hears the socket report the page it sent, and refuses that one
            // through the socket. So the socket stays open until both refusals are out, and they
            // are kept off the line's error records meanwhile.
            TipsConfig config = TipsController.Current.Configuration;
            bool hideErrors = config.HideDDErrors;
            using (EventLog<ddEvent> received = new EventLog<ddEvent>(Guid.Empty))
            using (EventLog<ddEvent> sent = new EventLog<ddEvent>(Guid.Empty))
            using (ddSocket socket = new ddSocket("127.0.0.1", 0, new ddConfig()))
            {
                config.HideDDErrors = true;
                try
                {
                    Assert.True(socket.Connect());
                    IddCommand reply;
                    Assert.True(socket.SendMessageAndGetResponse(page, 10000, ddCommand.Data_Acknowledge, out reply));
                    Assert.IsType<DataAcknowledge>(reply);
                    received.Next(e => e.Proxy == socket && e.Message.Source != null && e.Message is ImagerError);
                    sent.Next(e => e.Proxy == socket && e.Message.Source == null && e.Message is ImagerError);

                    // A reply that never comes (a keep-alive is not answered) is given up after the caller's timeout.
                    Stopwatch watch = Stopwatch.StartNew();
                    Assert.False(socket.SendMessageAndGetResponse(new ddKeepAliveCmd(), 1000, ddCommand.System_Ready, out reply));
                    Assert.InRange(watch.ElapsedMilliseconds, 900, 5000);
                }
                finally
                {
                    config.HideDDErrors = hideErrors;
                }
            }
        }

        [Fact]
        public void S4_ManualBytesThatAreNotHexAreRefused()
        {
            byte[] bytes;
            Assert.False(ManualCommand.TryConvert("02 zz 03", out bytes));
        }
    }
}
