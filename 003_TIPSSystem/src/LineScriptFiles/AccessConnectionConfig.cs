/*
 * Describes an OLE DB connection to an Access database file, read from a script's accessConnection
 * section. It supplies the matching connection string, command and data adapter that LineScript
 * uses to run its query. Load must run before ConnectionString is useful, because Database and
 * Password start unset. A static helper also cuts the OLE wrapper off an image stored in a
 * database column, so only the picture bytes remain.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;
using Tsg.Utilities;

namespace TIPSSystem.LineScriptFiles
{
    public class AccessConnectionConfig : ConnectionConfigBase, IConnectionConfig, ISerializer
    {
        public AccessConnectionConfig()
        {
        }

        public string Database { get; set; }
        public string Password { get; set; }

        public void Save(Serializer serializer)
        {
            throw new NotImplementedException("No writer yet.");
        }

        /// <summary>
        /// Sets ProviderName so Connection.CreateConnection builds an OLE DB connection. If the
        /// accessConnection section is missing, the keys are read at the serializer's current level
        /// instead, and a missing key gives an empty string.
        /// </summary>
        public virtual void Load(Serializer serializer)
        {
            this.ProviderName = "System.Data.OleDb";
            bool sectionFound = false;
            if (serializer.IsSectionExists("accessConnection"))
            {
                sectionFound = true;
            }

            if (sectionFound)
            {
                serializer.BeginSection("accessConnection");
            }

            Database = serializer.Read("database", "");
            Password = serializer.Read("password", "");

            if (sectionFound)
            {
                serializer.EndSection(); // accessConnection
            }
        }

        public virtual string ConnectionString
        {
            get
            {
                // Database becomes the file path and Password the database password of the Jet 4.0
                // provider.
                return string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Jet OLEDB:Database Password={1}",
                    Database, Password);
            }
        }

        public override string ToString()
        {
            return string.Format("Database= {0}", Database);
        }

        #region IConnectionConfig Members

        public IDbCommand GetCommand()
        {
            return new OleDbCommand();
        }

        public IDbDataAdapter GetAdapter()
        {
            return new OleDbDataAdapter();
        }

        #endregion

        /// <summary>
        /// Finds the first known image signature within the first 300 bytes and returns a copy of
        /// everything from that offset on. Null input gives an empty array, and no signature
        /// throws. Signatures are tried in a fixed order, so a bitmap marker anywhere in range wins
        /// over a JPEG marker that comes earlier. Example: a PNG signature at offset 78 of a
        /// 1000-byte value yields a 922-byte array.
        /// </summary>
        public static byte[] GetImageFromOleObject(byte[] dbbytes)
        {
            if (dbbytes == null)
            {
                return new byte[0];
            }

            byte[] retvalue;

            // One character for each byte, so that an index found is the byte offset.
            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(28591);
            string temp = encoding.GetString(dbbytes);

            // Search first 300 characters
            string searchString = temp.Substring(0, Math.Min(300, temp.Length));
            int HeaderSize;

            // Search first 300 characters for 'BM' which indicates the start of a bitmap
            if (searchString.IndexOf("BM") != -1)
            {
                HeaderSize = searchString.IndexOf("BM");
            }
            else if (searchString.IndexOf("\xFF\xD8\xFF") != -1)
            {
                HeaderSize = searchString.IndexOf("\xFF\xD8\xFF"); // Indicates the start of a jpeg file
            }
            else if (searchString.IndexOf("\x89\x50\x4E\x47\xD\xA\x1A\xA") != -1)
            {
                HeaderSize = searchString.IndexOf("\x89\x50\x4E\x47\xD\xA\x1A\xA"); // Indicates the start of a png file
            }
            else if (searchString.IndexOf("GIF8") != -1)
            {
                HeaderSize = searchString.IndexOf("GIF8"); // Indicates the start of a gif file
            }
            else if (searchString.IndexOf("II*\0") != -1)
            {
                HeaderSize = searchString.IndexOf("II*\0"); // Indicates the start of a TIFF file (Intel Format)
            }
            else
                throw new Exception("Unable to determine header size for the OLE Object");



            if (HeaderSize == -1)
                throw new Exception("Unable to determine header size for the OLE Object");


            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                ms.Write(dbbytes, HeaderSize, dbbytes.Length - HeaderSize);
                retvalue = ms.ToArray();
                ms.Close();
            }

            return retvalue;
        }
    }
}
