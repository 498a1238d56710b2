/*
 * Keeps the in-memory list of users and stores it in a users file. Lookups compare names with an
 * exact, case-sensitive string match and return the first match. Load replaces the list only after
 * the whole file has been read. Save writes one "user" section per entry inside a "users" section,
 * which is the layout Load's ReadCollection expects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tsg.Utilities;
using System.Xml;
using System.IO;
using TSGCompact.UI.CE;

namespace TIPSSystem.Configuration
{
    public class UserManager
    {
        List<UserConfig> m_users;

        public List<UserConfig> Users
        {
            get { return m_users; }
        }

        public UserManager()
        {
            m_users = new List<UserConfig>();
        }

        /// <summary>
        /// Duplicate names are not rejected. Find and RemoveUser act only on the first match, so a
        /// later duplicate is hidden; call Exists first.
        /// </summary>
        public void AddUser(string username, string password, PermissionLevel permissionLevel)
        {
            UserConfig user = new UserConfig(username, password, permissionLevel);
            m_users.Add(user);
        }

        public bool RemoveUser(string username)
        {
            UserConfig config = Find(username);
            // When no user matches, Find returns null, and Remove(null) returns false without
            // changing the list.
            return m_users.Remove(config);
        }

        public void UpdateUser(string oldUsername, string newUsename, string password, PermissionLevel level)
        {
            // An unknown old name makes Find return null, and the next line throws
            // NullReferenceException. The new name is not checked against existing users.
            UserConfig config = Find(oldUsername);
            config.UserName = newUsename;
            config.Password = password;
            config.PermissionLevel = level;
        }

        /// <summary>
        /// A linear scan with ordinal equality that stops at the first match and returns null when
        /// none is found.
        /// </summary>
        public UserConfig Find(string username)
        {
            UserConfig foundUser = null;
            foreach (UserConfig user in m_users)
            {
                if (user.UserName == username)
                {
                    foundUser = user;
                    break;
                }
            }
            return foundUser;
        }

        /// <summary>
        /// Gives the same answer as Find(username) != null.
        /// </summary>
        public bool Exists(string username)
        {
            bool exists = false;
            foreach (UserConfig user in m_users)
            {
                if (user.UserName == username)
                {
                    exists = true;
                    break;
                }
            }
            return exists;
        }

        #region Load & Save

        public void Load(string usersFilePath)
        {
            try
            {
                Serializer serializer = new Serializer(usersFilePath, "tips.ui.users", false);
                ArrayList usersList = serializer.ReadCollection("users", "user", typeof(UserConfig));
                // Cleared only after ReadCollection succeeds, so a file that fails to parse leaves
                // the current users in place.
                m_users.Clear();
                foreach (UserConfig user in usersList)
                {
                    m_users.Add(user);
                }
            }
            catch (XmlException xmlex)
            {
                // Only XML errors are caught here; other exceptions pass to the caller, unlike in
                // Save.
                Miscellaneous.TryToSaveInvalidFile(usersFilePath, xmlex, "Users");
            }
        }

        public void Save(string usersFilePath)
        {
            try
            {
                // The folder is created first so the serializer has somewhere to write the file.
                string folderPath = Path.GetDirectoryName(usersFilePath);
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);

                Serializer serializer = new Serializer(usersFilePath, "tips.ui.users");
                
                serializer.BeginSection("users");
                foreach (UserConfig user in m_users)
                {
                    // Each user opens and closes its own "user" section inside the "users"
                    // section.
                    user.Save(serializer);
                }
                serializer.EndSection();

                serializer.Save();
            }
            catch (Exception ex)
            {
                // Failures are shown in a message box and are not rethrown.
                CustomMessageBox.Show(String.Format(Properties.Resources.UsersSaveError, ex.Message));
            }
        }

        #endregion
    }
}
