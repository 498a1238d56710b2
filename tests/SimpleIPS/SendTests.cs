using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SimpleIPS;
using Tests.Controller;
using Tests.V4;
using TIPSSystem.SimpleIps;
using Tsg.Messaging;
using Xunit;

namespace Tests.SimpleIPS
{
    /// <summary>
    /// S2: SimpleIPS's link, AsciiProtocolWrapper, to the controller that the Controller
    /// collection's fixture started (TCP 4865), sending as the main form's Send does.
    /// </summary>
    [Collection("Controller")]
    public class SendTests
    {
        public SendTests(ControllerFixture fixture)
        {
        }

        /// <summary>
        /// Takes the proxy's events until each expected command has come.
        /// </summary>
        private static void ExpectReceived(EventLog<SimpleIpsEvent> events, IIpsProxy proxy, params Predicate<ISimpleIpsCommand>[] expected)
        {
            // Every predicate an arriving command matches is removed, so the order of arrival does
            // not matter.
            List<Predicate<ISimpleIpsCommand>> wanted = expected.ToList();
            while (wanted.Count > 0)
            {
                // Events from other proxies, and ones matching no remaining predicate, are
                // skipped.
                ISimpleIpsCommand cmd = events.Next(e => e.Proxy == proxy && wanted.Exists(w => w(e.Message))).Message;
                wanted.RemoveAll(w => w(cmd));
            }
        }

        private static Predicate<ISimpleIpsCommand> Ack(string name)
        {
            return c => c is AckCmd && ((AckCmd)c).AcknowledgedName == name;
        }

        [Fact]
        public void S2_SendGetsAckAndReplyOrUnableToConnect()
        {
            string file = Path.Combine(Path.GetTempPath(), "SendTests_" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<DirConfig><VerticalResolution>600_DPI</VerticalResolution></DirConfig>");
            // Binding to port 0 and stopping at once leaves a port with no listener.
            TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int closedPort = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();

            IIpsProxy proxy = null;
            try
            {
                // No controller on the port: the link is not taken as made, and the screen is told.
                using (EventLog<LogMessageToGUIEvent> messages = new EventLog<LogMessageToGUIEvent>(Guid.Empty))
                {
                    // CreateInstance replaces the current wrapper, so the lookup below uses the
                    // closed port.
                    AsciiProtocolWrapper.CreateInstance(new SimpleIpsConfig { PortAscii = closedPort });
                    Assert.False(AsciiProtocolWrapper.Current["127.0.0.1"].IsConnected());
                    messages.Next(m => m.Source == "AsciiProtocol" && m.Message.StartsWith("Unable to connect to 127.0.0.1"));
                }

                // This config keeps the default port, which reaches the fixture's controller.
                AsciiProtocolWrapper.CreateInstance(new SimpleIpsConfig { DataPushTimeoutInSeconds = 2 });
                proxy = AsciiProtocolWrapper.Current["127.0.0.1"];
                Assert.True(proxy.IsConnected());
                // The wrapper hands out one proxy per host, not a new link per lookup.
                Assert.Same(proxy, AsciiProtocolWrapper.Current["127.0.0.1"]);
                using (EventLog<SimpleIpsEvent> events = new EventLog<SimpleIpsEvent>(Guid.Empty))
                {
                    // Free XML as text, then from a .xml file.
                    FreeXmlCmd free = new FreeXmlCmd { XmlCommand = "<LineStatus></LineStatus>" };
                    proxy.SendMessage(null, free);
                    ExpectReceived(events, proxy, Ack("LineStatus"), c => c is LineStatusResponseCmd && ((LineStatusResponseCmd)c).TipsStatus.Lines.Count > 0);

                    // With a file path as XmlCommand, the command sent is the XML read from that
                    // file.
                    free.XmlCommand = file;
                    proxy.SendMessage(null, free);
                    ExpectReceived(events, proxy, Ack("DirConfig"), c => c is ResultCmd && ((ResultCmd)c).Success && ((ResultCmd)c).Text == "DirConfig");
                }
            }
            finally
            {
                if (proxy != null)
                {
                    ((SimpleIpsSocket)proxy).Dispose();
                }
                File.Delete(file);
            }
        }
    }
}
