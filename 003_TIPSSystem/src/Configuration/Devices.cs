/*
 * Keeps a configuration's devices in two structures that are updated together: an ArrayList for
 * insertion order, enumeration and scans by name or type, and a Hashtable keyed by Guid for direct
 * lookup. Add and Remove update both, and every query only reads one of them. Type filters accept
 * the given type or any class derived from it, except GetDevices with exactMatch, which requires
 * the exact runtime type.
 */
using System;
using System.Collections;

namespace TIPSSystem.Configuration
{
    public class Devices : System.Collections.IEnumerable
    {
        /// <summary>
        /// Insertion order; used by enumeration and every scan.
        /// </summary>
        private ArrayList m_list;
        /// <summary>
        /// Guid to Device; used by Remove and the Guid-based Find overloads.
        /// </summary>
        private Hashtable m_map;
        private SystemConfiguration m_systemConfiguration;

        public Devices(SystemConfiguration systemConfiguration)
        {
            m_systemConfiguration = systemConfiguration;
            m_list = new ArrayList();
            m_map = new Hashtable();
        }

        public int Count
        {
            get
            {
                return m_list.Count;
            }
        }

        /// <summary>
        /// The Guid is read once as the key, so it must be final before Add. A Guid already in the
        /// map makes Hashtable.Add throw ArgumentException.
        /// </summary>
        public void Add(Device device)
        {
            m_list.Add(device);
            m_map.Add(device.Guid, device);
        }

        public void Remove(Guid guid)
        {
            // The Hashtable indexer returns null for a missing key, so an unknown Guid is ignored.
            Device device = (Device)m_map[guid];
            if (device != null)
            {
                m_list.Remove(device);
                m_map.Remove(guid);
            }
        }

        /// <summary>
        /// Enumerates in insertion order. Adding or removing devices during enumeration makes the
        /// ArrayList enumerator throw InvalidOperationException.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        public Device Find(Guid guid)
        {
            Device device = (Device)m_map[guid];
            return (device);
        }

        public Device Find(Guid guid, Type type)
        {
            Device device = (Device)m_map[guid];
            Device foundDevice = null;

            if (device != null)
            {
                // An interface type never matches, because neither IsSubclassOf nor type equality
                // looks at implemented interfaces.
                if (device.GetType().IsSubclassOf(type) || device.GetType() == type)
                {
                    foundDevice = device;
                }
            }
            return (foundDevice);
        }

        public Device Find(string name, Type type)
        {
            Device foundDevice = null;

            foreach (Device device in m_list)
            {
                if (device.GetType().IsSubclassOf(type) || device.GetType() == type)
                {
                    // String.Compare with ignoreCase false is case-sensitive and culture-aware.
                    // The first match in insertion order wins.
                    if (String.Compare(device.Name, name, false) == 0)
                    {
                        foundDevice = device;
                        break;
                    }
                }
            }
            return (foundDevice);
        }

        /// <summary>
        /// Gets the number of specified devices.
        /// </summary>
        public int GetDeviceCount(Type type)
        {
            int count = 0;

            foreach (Device device in m_list)
            {
                if (device.GetType().IsSubclassOf(type) || device.GetType() == type)
                {
                    count++;
                }
            }
            return (count);
        }

        public ArrayList GetDevices(Type type, bool exactMatch)
        {
            ArrayList devices = new ArrayList();

            foreach (Device device in m_list)
            {
                if (exactMatch)
                {
                    if (device.GetType() == type)
                    {
                        devices.Add(device);
                    }
                }
                else
                {
                    if (device.GetType().IsSubclassOf(type) || device.GetType() == type)
                    {
                        devices.Add(device);
                    }
                }
            }

            return (devices);
        }

        /// <summary>
        /// Scans every device and returns matches in insertion order, or an empty list if none
        /// match.
        /// </summary>
        public ArrayList GetChildDevices(Guid parentId)
        {
            ArrayList devices = new ArrayList();

            foreach (Device device in m_list)
            {
                if (device.ParentId == parentId)
                {
                    devices.Add(device);
                }
            }

            return (devices);
        }
    }
}
