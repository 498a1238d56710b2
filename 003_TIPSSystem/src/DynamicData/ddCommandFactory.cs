/*
 * Turns raw bytes received on a dynamic-data connection into command objects and holds the
 * protocol's port settings and exception types. ReadBytes looks at the first byte: 0x02 starts a
 * binary command whose second byte picks a class through Create, which then reads itself, while a
 * printable byte starts a plain-text page that runs up to and including a form feed. It returns
 * how many bytes were used, so the caller can drop them and parse again. ddConfig maps each of two
 * four-port ranges onto line indexes 0 to 3.
 */
using System.IO;
using System;
using Tsg.IO;
using System.Diagnostics;
using System.Collections.Generic;
using TIPSSystem.Configuration;

namespace TIPSSystem.DynamicData
{
    // This class implements a factory to create data collection command objects.
    public static class ddCommandFactory
    {
        // Create a specific command object.
        public static IddCommand Create(byte cmdType)
        {
            IddCommand result;
            // Each known id yields a new instance; an id with no case throws
            // ddUnknownCommandException carrying that byte.
            switch ((ddCommand)cmdType)
            {
                case ddCommand.Command_Acknowledge: result = new CommandAcknowledge(); break;
                case ddCommand.KeepAlive: result = new ddKeepAliveCmd(); break;
                case ddCommand.Get_System_Status: result = new GetSystemStatus(); break;
                case ddCommand.Clear_Print_System: result = new ClearPrintSystem(); break;
                case ddCommand.Data_Acknowledge: result = new DataAcknowledge(); break;
                case ddCommand.Execute_Purge: result = new ExecutePurge(); break;
                case ddCommand.Imager_Error: result = new ImagerError(); break;
                case ddCommand.Imager_Warning: result = new ImagerWarning(); break;
                case ddCommand.Page_Printed: result = new PagePrinted(); break;
                case ddCommand.StartJob: result = new StartJob(); break;
                case ddCommand.StopJob: result = new StopJob(); break;
                case ddCommand.System_Not_Ready: result = new SystemNotReady(); break;
                case ddCommand.System_Ready: result = new SystemReady(); break;
                case ddCommand.Purge_Cycle_Completed: result = new PurgeCycleCompleted(); break;
                case ddCommand.Initialize_Static_Record_Data: result = new InitializeStaticRecordData(); break;
                case ddCommand.PrintDynamicData: result = new PrintDynamicData(); break;
                default: throw new ddUnknownCommandException(cmdType);
            }
            return result;
        }
        public static Int32 ReadBytes(byte[] data, out IddCommand cmd)
        {
            // An empty array throws IndexOutOfRangeException here, before any format check.
            byte firstByte = data[0];
            cmd = null;
            if (firstByte == 0x02)
            {
                byte cmdId = data[1];
                // The stream covers the whole array from the 0x02 marker on, so the command's Read
                // starts at the marker byte.
                using (var strm = new MemoryStream(data))
                {
                    TsgBinaryReader reader = new TsgBinaryReader(strm, true);
                    Int32 commandSize = 0;
                    try
                    {
                        cmd = Create(cmdId);
                        cmd.Read(reader);
                        // Bytes consumed equal the array length minus what the reader left; for
                        // example, a 20-byte array with 5 bytes left gives 15.
                        commandSize = data.Length - (Int32)reader.BytesRemaining;
                    }
                    catch (ddUnknownCommandException) { throw; }
                    catch (ddIncompleteCommandException) { throw; }
                    catch (Exception exc)
                    {
                        Trace.WriteLine(String.Format("ddCommandFactory.ReadBytes Exception: {0}", exc.Message));
                        throw new ddException("Failed to read", exc);
                    }
                    reader.Close();
                    return commandSize;
                }
            }
            else if (data[0] >= 0x20)
            {
                // Is data page print command ??
                int index = 0;
                List<byte> records = new List<byte>();
                // Bytes at 0x20 or above, including all bytes from 0x80 up, are page text; so are
                // LF, CR and form feed, but only after the first byte.
                while (index < data.Length && (data[index] >= 0x20 || data[index] == '\n' || data[index] == '\r' || data[index] == '\f'))
                {
                    records.Add(data[index]);
                    // The form feed is kept in the record and ends the page; for "AB\fCD" the
                    // record is "AB\f" and 3 is returned, leaving "CD" for the next call.
                    if (data[index++] == '\f')
                        break;
                }
                // With no form feed, every byte up to the end or up to the first other control
                // byte becomes one page; this branch never reports an incomplete command.
                cmd = new PrintDynamicData(records.ToArray());
                return records.Count;
            }
            else throw new ddInvalidFormatException(data);
        }
    }

    public class ddConfig : IddConfig
    {
        public const int DD_PORT2 = 5136;
        public const int DD_PORT = 5120;
        public const int KEEP_ALIVE_PERIOD_IN_MSEC = 5000;
        public Int32 PortBinary { get; set; }
        public Int32 PortAscii { get; set; }
        public Int32 KeepAliveTimeout { get; set; }

        /// <summary>
        /// Accepts 5120 to 5123 and 5136 to 5139: for example, 5122 gives 2, 5137 gives 1, and 5124
        /// throws.
        /// </summary>
        public static int LineIndex(int portNumber)
        {
            if ((portNumber < DD_PORT || portNumber >= DD_PORT + 4)
                &&  (portNumber < DD_PORT2 || portNumber >= DD_PORT2 + 4))
                throw new InvalidOperationException("Invalid port number dor Dynamic Data protocol: " + portNumber);
            
            if (portNumber >= DD_PORT && portNumber < DD_PORT + 4)
                return portNumber - DD_PORT;
            else
                return portNumber - DD_PORT2;
        }

        public ddConfig()
        {
            SetDefault();
        }
        public ddConfig(TipsConfig tipsConfig)
        {
            SetDefault();
            // Only the keep-alive period comes from the system configuration; both ports keep
            // their defaults.
            KeepAliveTimeout = tipsConfig.SimpleIpsKeepAlivePeriod;
        }
        private void SetDefault()
        {
            this.PortBinary = ddConfig.DD_PORT;
            this.PortAscii = ddConfig.DD_PORT2;
            this.KeepAliveTimeout = KEEP_ALIVE_PERIOD_IN_MSEC;
        }
    }
    #region exceptions
    public class ddException : Exception
    {
        public ddException() { }
        public ddException(string message, Exception innerException) : base(message, innerException) { }
        public ddException(string message)
            : base(message)
        {
        }
    }
    public class ddInvalidFormatException : ddException
    {
        public Byte[] Data { get; private set; }
        public ddInvalidFormatException(byte[] data)
            : base("Invalid command format")
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (var d in data)
                sb.AppendFormat(" {0:x}", d);
            // The bytes are written as unpadded hex into Source; for example, bytes 0x01 and 0x1F
            // give " 1 1f".
            Source = sb.ToString();
        }
    }
    public class ddUnknownCommandException : ddException
    {
        public Byte CommandID { get; private set; }
        public ddUnknownCommandException(byte data)
            : base("Unknown command " + data)
        {
            CommandID = data;
        }
    }
    public class ddIncompleteCommandException : ddException
    {
        public byte CommandID { get; private set; }
        public ddIncompleteCommandException(byte id)
            : base("Incomplete command " + id)
        {
            CommandID = id;
        }
    }
    #endregion
}
