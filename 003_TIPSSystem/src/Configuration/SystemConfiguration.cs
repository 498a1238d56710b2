/*
 * Owns the collection of configured devices and moves it to and from an XML file under a
 * "configuration" root. Load adds every device from the file first. Only then does it call
 * BuildDependencies on each one, so devices can refer to one another regardless of their order in
 * the file. Load and Save report failures to the user rather than throwing, and Load also returns
 * false. RemoveDevice can walk down the parent–child links to remove a whole subtree.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

using Tsg.Utilities;
using TSGCompact.UI.CE;

#endregion

namespace TIPSSystem.Configuration
{
    public class SystemConfiguration
    {
        Devices m_devices;
        [Browsable(false)]
        public Devices Devices
        {
            get { return m_devices; }
        }
      
        #region Constructor

        public SystemConfiguration()
        {
            // The collection is given this configuration as its owner.
            m_devices = new Devices(this);
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Every device is validated even after one fails, so all problems collect in the context
        /// before Valid is read.
        /// </summary>
        public bool Validate(CallContext context)
        {
            foreach (Device device in m_devices)
            {
                device.Validate(context);
            }

            return context.Valid;
        }

        // Modifies the configuration. Returns true if success.
        public bool Load(String fileName)
        {
            try
            {
                Serializer serializer = new Serializer(fileName, "configuration", false);
                ArrayList arrDevices = serializer.ReadCollection("devices", "device", null);
              
                // Devices are added to what the collection already holds; nothing is cleared
                // first.
                foreach (Device device in arrDevices)
                {
                    m_devices.Add(device);
                }

                foreach (Device device in m_devices)
                {
                    device.BuildDependencies(this);
                }

                return true;
            }
            catch (XmlException xmlex)
            {
                // XML parse errors are passed to TryToSaveInvalidFile under the "LineConfig"
                // label. Other errors are shown in a message box. In both cases devices added
                // before the failure stay in the collection.
                Miscellaneous.TryToSaveInvalidFile(fileName, xmlex, "LineConfig");
                return false;
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(String.Format(Properties.Resources.ConfigurationLoadError, ex.Message));
                return false;
            }
        }

        public void Save(String fileName)
        {
            try
            {
                Serializer serializer = new Serializer(fileName, "configuration");
                serializer.WriteCollection(
                    "devices", //collectionName, 
                    "device", //itemName, 
                    m_devices.GetEnumerator());
                serializer.Save();
            }
            catch (Exception ex)
            {
                // Save failures are only shown to the user; the caller is not told.
                CustomMessageBox.Show(String.Format(Properties.Resources.ConfigurationSaveError, ex.Message));
            }
        }

        public void RemoveDevice(Device device, bool removeChildDevices)
        {
            // The parent is removed first, then its children are looked up by the parent's Guid,
            // so that lookup must not need the parent to be present.
            m_devices.Remove(device.Guid);

            if (removeChildDevices)
            {
                ArrayList childDevices = m_devices.GetChildDevices(device.Guid);
                foreach (Device childDevice in childDevices)
                {
                    // Recurses depth-first, so grandchildren are removed along with their own
                    // parents.
                    RemoveDevice(childDevice, removeChildDevices);
                }
            }
        }
        #endregion
    }
}
