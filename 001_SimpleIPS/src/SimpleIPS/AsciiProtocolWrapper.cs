/*
 * Keeps one process-wide cache of socket connections to IPS endpoints, keyed by IP address string,
 * and hands them out as IIpsProxy objects. CreateInstance must run before Current or the indexer
 * are used, because both go through the static instance. Every lookup passes through
 * GetConnection, which reuses a live socket, replaces a dropped one and reports failed connects to
 * the GUI log.
 */
using System;
using System.Collections.Generic;
using System.Net;
using TIPSSystem.SimpleIps;
using Tsg.Messaging;
using Ips.Interface;

namespace SimpleIPS
{
    public class AsciiProtocolWrapper
    {
        private static AsciiProtocolWrapper _instance;
        private readonly ISimpleIpsConfig _config;
        Dictionary<string, SimpleIpsSocket> _connections;

        public static AsciiProtocolWrapper Current { get { return _instance; } }

        public IIpsProxy this[string ipAddress]
        {
            get { return _instance.GetConnection(ipAddress); }
        }

        public static void CreateInstance(ISimpleIpsConfig config)
        {
            _instance = new AsciiProtocolWrapper(config);
        }

        private AsciiProtocolWrapper(ISimpleIpsConfig config)
        {
            _config = config;
            _connections = new Dictionary<string, SimpleIpsSocket>();
        }

        ~AsciiProtocolWrapper()
        {
            foreach (SimpleIpsSocket ips in _connections.Values)
                ips.Dispose();
        }

        /// <summary>
        /// Returns a socket on every call, even when connecting fails. An unconnected socket is
        /// returned but not cached, so the next call tries again. A cached socket that reports
        /// itself disconnected is removed first, so the later Add never meets a duplicate key.
        /// </summary>
        private SimpleIpsSocket GetConnection(string ipAddress)
        {
            SimpleIpsSocket ips = null;
            bool needToConnect = true;
            if (_connections.TryGetValue(ipAddress, out ips))
            {
                needToConnect = !ips.IsConnected();
                if (needToConnect)
                    _connections.Remove(ipAddress);
            }

            if (needToConnect)
            {
                ips = new SimpleIpsSocket(ipAddress, _config);
                ips.Connect();
                if (ips.IsConnected())
                    _connections.Add(ipAddress, ips);
                else
                {
                    string logString = string.Format("Unable to connect to {0}. Please make sure that Socket Server is running on UI", ipAddress);
                    EventManager.FireEvent(Guid.Empty, new LogMessageToGUIEvent(Enums.GUILogType.Error, "AsciiProtocol", logString));
                }

            }

            return ips;
        }

        /// <summary>
        /// Checking is not passive: it goes through GetConnection, so it may open a new socket or
        /// log an error when the endpoint is down.
        /// </summary>
        internal bool IsConnected(System.Net.IPAddress ipAddress)
        {
            bool connected = false;
            SimpleIpsSocket ips = GetConnection(ipAddress.ToString());
            if (ips != null)
                connected = ips.IsConnected();
            return connected;
        }
    }
}
