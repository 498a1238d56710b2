/*
 * Holds one user record with a name, a password and a permission level, and stores it through the
 * serializer. Save wraps its three keys in its own "user" section, while Load reads the keys
 * without opening a section. Load therefore relies on the caller to position it, as UserManager's
 * ReadCollection("users", "user", …) does.
 */
using Tsg.Utilities;

namespace TIPSSystem.Configuration
{
    public class UserConfig : ISerializer
    {
        private string m_userName;
        /// <summary>
        /// Kept and written to the file exactly as given.
        /// </summary>
        private string m_password;
        private PermissionLevel m_permissionLevel;

        public string UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }
        
        public string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        public PermissionLevel PermissionLevel
        {
            get { return m_permissionLevel; }
            set { m_permissionLevel = value; }
        }

        /// <summary>
        /// These defaults match the fallbacks Load uses for missing keys.
        /// </summary>
        public UserConfig()
        {
            m_userName = "";
            m_password = "";
            m_permissionLevel = PermissionLevel.Operator;
        }
        public UserConfig(string username, string password, PermissionLevel permissionLevel)
        {
            m_userName = username;
            m_password = password;
            m_permissionLevel = permissionLevel;
        }

        #region ISerializer Members

        public void Save(Serializer serializer)
        {
            serializer.BeginSection("user");
            serializer.Write("userName", m_userName);
            serializer.Write("password", m_password);
            // The level is stored by name and parsed back with typeof(PermissionLevel) in Load.
            serializer.Write("permissionLevel", m_permissionLevel.ToString());
            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            m_userName = serializer.Read("userName", "");
            m_password = serializer.Read("password", "");
            m_permissionLevel = (PermissionLevel)serializer.Read("permissionLevel", PermissionLevel.Operator, typeof(PermissionLevel));
        }
        #endregion
    }
}
