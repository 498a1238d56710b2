/*
 * Keeps one process-wide manager of ComPortClient connections, keyed by line number.
 * CreateInstance builds it once from line configurations, and the instance subscribes to
 * connection and configuration-changed events through EventManager. Clients are created only when
 * a ComPortConfigurationChangedEvent arrives for a configured line with a non-empty port name, and
 * each new client replaces any earlier client for that line. Shutdown disconnects every client,
 * unsubscribes and clears the instance, so CreateInstance can build a new one.
 */
using System;
using System.Collections.Generic;
using Tsg.Messaging;
using Tsg.Utilities;

namespace TIPSSystem.DynamicData
{
    public class ComPortManager
    {
        #region Private variables

        /// <summary>
        /// Null until CreateInstance runs and again after Shutdown; Current returns it as is.
        /// </summary>
        private static ComPortManager _instance;

        private List<Configuration.LineConfig> _config;

        /// <summary>
        /// Keyed by LineNumber, while each client's LineIndex is LineNumber minus one.
        /// </summary>
        private Dictionary<int, ComPortClient> _connections;

        #endregion

        #region Public properties

        /// <summary>
        /// Only the first call takes effect; later calls are ignored until Shutdown clears the
        /// instance.
        /// </summary>
        public static void CreateInstance(List<Configuration.LineConfig> lineConfigs)
        {
            if (_instance == null)
            {
                _instance = new ComPortManager(lineConfigs);
            }
        }

        /// <summary>
        /// Create an instance of this singleton using a single COM port config.
        /// Used by gravity printers.
        /// </summary>
        /// <param name="comConfig"></param>
        public static void CreateInstance(ComPortConfig comConfig)
        {
            if (_instance == null)
            {
                _instance = new ComPortManager(comConfig);
            }
        }

        /// <summary>
        /// Get instance of the current COM port manager
        /// </summary>
        /// <returns></returns>
        public static ComPortManager Current
        {
            get { return _instance; }
        }

        #endregion

        #region Public indexing methods

        public ComPortClient this[int lineNumber]
        {
            get
            {
                // Looks up through the singleton rather than this instance; an unknown line gives
                // null.
                return _instance.GetConnection(lineNumber);
            }
        }


        public ComPortClient this[string portName]
        {
            get
            {
                // Look for the serial port config with a matching com port name
                Configuration.LineConfig config = _config.Find(
                    c => c.SerialConfig.PortName == portName);

                // The first line whose port name matches is used, and its client is looked up by
                // line number. Null therefore comes back both for an unknown name and for a line
                // that has no client yet.
                if (config != null)
                {
                    return this[(config.LineNumber)];
                }
                return null;
            }
        }

        #endregion

        #region Constructor and Start/Stop

        /// <summary>
        /// Builds no connections itself; clients appear only as configuration-changed events
        /// arrive.
        /// </summary>
        private ComPortManager(List<Configuration.LineConfig> lineConfigs)
        {
            _config = lineConfigs;
            _connections = new Dictionary<int, ComPortClient>();

            // Register ourselves so that we can process connection events.
            EventManager.Register(this);
            EventManager.Subscribe(Guid.Empty, typeof(ComPortClientConnectionEvent), this, OnClientConnectionChanged);
            EventManager.Subscribe(Guid.Empty, typeof(ComPortConfigurationChangedEvent), this, OnConfigurationChanged);

        }

        /// <summary>
        /// Used to construct an instance of this singleton using a single COM port config.
        /// Used by gravity printers.
        /// </summary>
        /// <param name="comConfig"></param>
        private ComPortManager(ComPortConfig comConfig)
        {
            // One LineConfig wrapping the given port is the whole configuration, so a later
            // configuration-changed event carrying that line's number creates its client.
            _config = new List<Configuration.LineConfig>();

            // Use a dummy line of config
            Configuration.LineConfig lineConfig = new Configuration.LineConfig();
            lineConfig.SerialConfig = comConfig;
            _config.Add(lineConfig);

            _connections = new Dictionary<int, ComPortClient>();

            // Register ourselves so that we can process connection events.
            EventManager.Register(this);
            EventManager.Subscribe(Guid.Empty, typeof(ComPortClientConnectionEvent), this, OnClientConnectionChanged);
            EventManager.Subscribe(Guid.Empty, typeof(ComPortConfigurationChangedEvent), this, OnConfigurationChanged);
        }

        #endregion

        #region Private methods

        private ComPortClient GetConnection(int lineNumber)
        {
            ComPortClient client = null;
            _connections.TryGetValue(lineNumber, out client);

            return client;
        }


        /// <summary>
        /// Determines whether the client of the given line is connected
        /// </summary>
        internal bool IsConnected(int lineNumber)
        {
            bool connected = false;

            ComPortClient client = GetConnection(lineNumber);
            if (client != null)
            {
                connected = client.IsConnected();
            }

            return connected;
        }


        /// <summary>
        /// Only logs the change; the connection dictionary is left as it is.
        /// </summary>
        private void OnClientConnectionChanged(object eventData)
        {
            ComPortClientConnectionEvent ccEvent = (ComPortClientConnectionEvent)eventData;
            if (ccEvent.Connecting == true)
            {
                Logger.AddLog(LogType.Debug, "ComPortManager", "Serial client connected. Port:{0}",
                    ((ccEvent.Client.Port != null) ? ccEvent.Client.Port.PortName : "Unknown"));
            }
            else
            {
                Logger.AddLog(LogType.Debug, "ComPortManager", "Serial client disconnected. Port:{0}",
                    ((ccEvent.Client.Port != null) ? ccEvent.Client.Port.PortName : "Unknown"));
            }
        }

        /// <summary>
        /// Rebuilds one line. An existing client is disconnected only while its port is open, and
        /// then a new client is built from the stored LineConfig and replaces it in _connections.
        /// If the line is not configured or its port name is empty, no client is made and any old
        /// entry stays.
        /// </summary>
        internal void OnConfigurationChanged(object eventData)
        {
            ComPortConfigurationChangedEvent info = eventData as ComPortConfigurationChangedEvent;
            ComPortClient client = GetConnection(info.LineNumber);

            // kill existing connection
            if ((client != null) && (client.IsConnected() == true))
            {
                client.Disconnect();
            }

            // create new connection
            Configuration.LineConfig lineConfig = _config.Find(config => config.LineNumber == info.LineNumber);
            if ((lineConfig != null) && (!string.IsNullOrEmpty(lineConfig.SerialConfig.PortName)))
            {
                client = new ComPortClient(lineConfig.LineNumber - 1, lineConfig.SerialConfig);
                _connections[lineConfig.LineNumber] = client;
            }
        }


        #endregion
        #region Shutdown
        /// <summary>
        /// Relies on CreateInstance having run, since it uses Current directly.
        /// </summary>
        public static void Shutdown()
        {
            Logger.AddLog(LogType.Info, "ComPortManager", "Shutdown started.");

            ComPortManager manager = ComPortManager.Current;
            manager.Stop();

            ComPortManager._instance = null;

            Logger.AddLog(LogType.Info, "ComPortManager", "Shutdown done.");
        }

        /// <summary>
        /// Disconnects every client before clearing, then drops the subscriptions the constructor
        /// made.
        /// </summary>
        private void Stop()
        {
            // Close each client's connection and clear the collection
            foreach (ComPortClient client in _connections.Values)
            {
                client.Disconnect();
            }
            _connections.Clear();

            // Clean-up
            EventManager.UnSubscribeAll(this);
            EventManager.Unregister(this);
        }

        #endregion
    }
}
