using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading;
using Tests.V4;
using TIPSSystem.Configuration;
using TIPSSystem.DynamicData;
using Tsg.Messaging;
using Xunit;

namespace Tests.Controller
{
    /// <summary>
    /// T7: dynamic data over a COM port. Mono cannot open a pty here, so each test puts a stream in
    /// memory under the client's SerialPort, raises the port's DataReceived event with received
    /// bytes and reads back the bytes the client writes to the port.
    /// </summary>
    public class ComPortTests : IDisposable
    {
        private readonly string m_folder;

        public ComPortTests()
        {
            m_folder = Path.Combine(Path.GetTempPath(), "ComPortTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void ReceivedFramesAreAckedAndPublishedToTheProcessor()
        {
            // Line 1 names a port that does not exist, so opening it fails and is only logged.
            OemSettings.CreateInstance(m_folder);
            LineConfig line = new LineConfig { LineNumber = 1 };
            line.SerialConfig.PortName = Path.Combine(m_folder, "ttyDD1");
            Assert.Null(ComPortManager.Current);
            ComPortManager.CreateInstance(new List<LineConfig> { line });
            try
            {
                // As LineController.Startup does when the line starts.
                EventManager.FireEvent(Guid.Empty, new ComPortConfigurationChangedEvent(1));
                ControllerFixture.WaitFor(() => ComPortManager.Current[1] != null, "line 1's client");
                ComPortClient client = ComPortManager.Current[1];
                Assert.Same(client, ComPortManager.Current[line.SerialConfig.PortName]);
                Assert.Equal(0, client.LineIndex);
                Assert.Equal(line.SerialConfig.PortName, client.Port.PortName);
                Assert.False(client.IsConnected());

                PortStream port = PortStream.PutUnder(client);
                using (EventLog<ddEvent> events = new EventLog<ddEvent>(Guid.Empty))
                {
                    // A command and a keep-alive in one read: the command is acked with its ID.
                    Assert.Equal(Hex("02 20 12 03"), port.Reply(client, Hex("02 12 03 02 30 03")));
                    // A command split across two reads, then a page of data split across two reads.
                    Assert.Empty(port.Reply(client, Hex("02 15 4A 31")));
                    Assert.Equal(Hex("02 20 15 03"), port.Reply(client, Hex("03 41 42")));
                    Assert.Equal(Hex("02 25 03"), port.Reply(client, Hex("43 0D 0A 0C")));
                    // An unknown command is answered with ImagerError 2 (illegal command); the next frame is read afresh.
                    Assert.Equal(Hex("02 21 32 03"), port.Reply(client, Hex("02 99 03")));
                    Assert.Equal(Hex("02 20 12 03"), port.Reply(client, Hex("02 12 03")));

                    // Sent replies have no source; received commands name the port.
                    ddEvent[] seen = Enumerable.Range(0, 10).Select(i => events.Next(e => e.Proxy == client)).ToArray();
                    Assert.Equal(new[]
                        {
                            "out Command_Acknowledge", "in Get_System_Status", "in KeepAlive",
                            "out Command_Acknowledge", "in StartJob",
                            "out Data_Acknowledge", "in PrintDynamicData",
                            "out Imager_Error", "out Command_Acknowledge", "in Get_System_Status"
                        },
                        seen.Select(e => (e.Message.Source == null ? "out " : "in ") + e.Message.Name));

                    // DynamicDataProcessor.OnDDEvent queues the IToDirector ones; the line is Proxy.LineIndex.
                    ddEvent[] queued = seen.Where(e => e.Message is IToDirector).ToArray();
                    Assert.Equal(4, queued.Length);
                    Assert.All(queued, e => Assert.Equal(line.SerialConfig.PortName, e.Message.Source));
                    Assert.Equal("J1", ((StartJob)queued[1].Message).JobName);
                    Assert.Equal("ABC\r\n\f", Encoding.ASCII.GetString(((PrintDynamicData)queued[2].Message).Data));
                }
            }
            finally
            {
                ComPortManager.Shutdown();
            }
        }

        /// <summary>
        /// A client of line 1 (index 0) on a port in the folder that does not exist, so it starts closed.
        /// </summary>
        internal static ComPortClient ClientOfLine1(string folder)
        {
            return new ComPortClient(0, new ComPortConfig
            {
                PortName = Path.Combine(folder, "ttyDD1"),
                BaudRate = 115200,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One
            });
        }

        [Fact]
        public void WriterHoldsTheNextMessageUntilTheAckArrives()
        {
            ComPortClient client = ClientOfLine1(m_folder);
            try
            {
                // A message queued while the port is closed is not sent, and holds no later one back.
                client.SendMessage(new StopJob());
                Thread.Sleep(500);
                PortStream port = PortStream.PutUnder(client);
                client.SendMessage(new GetSystemStatus());
                client.SendMessage(new PrintDynamicData(Encoding.ASCII.GetBytes("AB\f")));
                client.SendMessage(new ddKeepAliveCmd());

                // A command waits for a command ack, a page for a data ack; acks get no reply.
                Assert.Equal(Hex("02 12 03"), port.Take(3));
                Thread.Sleep(300);
                Assert.Empty(port.Written());
                port.Receive(client, Hex("02 20 12 03"));
                Assert.Equal(Hex("41 42 0C"), port.Take(3));
                Thread.Sleep(300);
                Assert.Empty(port.Written());
                port.Receive(client, Hex("02 25 03"));
                Assert.Equal(Hex("02 30 03"), port.Take(3));
            }
            finally
            {
                client.Disconnect();
            }
        }

        private static byte[] Hex(string bytes)
        {
            return bytes.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();
        }

        /// <summary>
        /// The stream under an open SerialPort, in memory. Mono's SerialPort keeps the stream that
        /// Open makes in its private field "stream", behind "is_open"; the test sets both.
        /// </summary>
        private class PortStream : RealProxy
        {
            private readonly Queue<byte> m_toRead = new Queue<byte>();
            private readonly BlockingCollection<byte> m_written = new BlockingCollection<byte>();

            private PortStream()
                : base(typeof(SerialPort).Assembly.GetType("System.IO.Ports.ISerialStream", true))
            {
            }

            public static PortStream PutUnder(ComPortClient client)
            {
                PortStream stream = new PortStream();
                typeof(SerialPort).GetField("stream", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(client.Port, stream.GetTransparentProxy());
                typeof(SerialPort).GetField("is_open", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(client.Port, true);
                return stream;
            }

            /// <summary>
            /// Raises the port's DataReceived event with the bytes, as the port would.
            /// </summary>
            public void Receive(ComPortClient client, byte[] bytes)
            {
                foreach (byte b in bytes)
                {
                    m_toRead.Enqueue(b);
                }
                typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerialDataReceivedEventArgs) }, null)
                    .Invoke(client.Port, new object[] { null });
            }

            /// <summary>
            /// Receive, then the bytes the client wrote meanwhile (its replies).
            /// </summary>
            public byte[] Reply(ComPortClient client, byte[] bytes)
            {
                Receive(client, bytes);
                return Written();
            }

            /// <summary>
            /// The bytes written and not yet taken.
            /// </summary>
            public byte[] Written()
            {
                List<byte> written = new List<byte>();
                byte next;
                while (m_written.TryTake(out next))
                {
                    written.Add(next);
                }
                return written.ToArray();
            }

            /// <summary>
            /// The next count bytes written, waiting up to 5 s for each.
            /// </summary>
            public byte[] Take(int count)
            {
                byte[] taken = new byte[count];
                for (int i = 0; i < count; i++)
                {
                    Assert.True(m_written.TryTake(out taken[i], 5000), "Nothing written within 5 s");
                }
                return taken;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                object result = null;
                switch (call.MethodName)
                {
                    case "get_BytesToRead":
                        result = m_toRead.Count;
                        break;
                    case "Read":
                        int read = 0;
                        while ((read < (int)args[2]) && (m_toRead.Count > 0))
                        {
                            ((byte[])args[0])[(int)args[1] + read++] = m_toRead.Dequeue();
                        }
                        result = read;
                        break;
                    case "Write":
                        for (int i = 0; i < (int)args[2]; i++)
                        {
                            m_written.Add(((byte[])args[0])[(int)args[1] + i]);
                        }
                        break;
                }
                // Timeouts, signals and Close have nothing to do in memory.
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                if ((result == null) && type.IsValueType && (type != typeof(void)))
                {
                    result = Activator.CreateInstance(type);
                }
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
        }
    }
}
