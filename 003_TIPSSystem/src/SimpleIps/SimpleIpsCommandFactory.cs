using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

namespace TIPSSystem.SimpleIps
{
    public static class SimpleIpsCommandFactory
    {
        public static ISimpleIpsCommand Create(SimpleIpsCommand cmdType)
        {
            Guid guid = Guid.NewGuid();
            return Create(cmdType, guid);
        }

        /// <summary>
        /// Creates a new command given a specific Guid
        /// </summary>
        public static ISimpleIpsCommand Create(SimpleIpsCommand cmdType, Guid guid)
        {
            ISimpleIpsCommand command;

            switch (cmdType)
            {
                case SimpleIpsCommand.LineStatus:
                    command = new LineStatusCmd(guid);
                    break;

                case SimpleIpsCommand.LineStatusResponse:
                    command = new LineStatusResponseCmd(guid);
                    break;

                case SimpleIpsCommand.Result:
                    command = new ResultCmd(guid);
                    break;

                case SimpleIpsCommand.RunJob:
                    command = new RunJobCmd(guid);
                    break;

                case SimpleIpsCommand.SendLoadRunJob:
                    command = new SendLoadRunJobCmd(guid);
                    break;

                case SimpleIpsCommand.LoadRunJob:
                    command = new LoadRunJobCmd(guid);
                    break;

                case SimpleIpsCommand.StopJob:
                    command = new StopJobCmd(guid);
                    break;

                case SimpleIpsCommand.Ack:
                    command = new AckCmd(guid);
                    break;

                case SimpleIpsCommand.KeepAlive:
                    command = new KeepAliveCmd(guid);
                    break;

                case SimpleIpsCommand.DirConfig:
                    command = new DirConfigCmd(guid);
                    break;

                case SimpleIpsCommand.LoadRunXMLJob:
                    command = new LoadRunXMLJobCmd(guid);
                    break;

                default:
                    // Every enum value that has a command class must have a case here, or creation
                    // throws.
                    throw new ArgumentException("DorriDex Exception: Unknown message type");
            }
            return command;
        }

        /// <summary>
        /// Reads an XML string and generates a command. It also returns the position where the deserialization ended.
        /// </summary>
        /// <param name="xmlstring">XML string</param>
        /// <param name="cmd">out parameter that will contain the new command.</param>
        public static int ReadXmlString(string xmlstring, out ISimpleIpsCommand cmd)
        {
            // A parser context is needed because XmlTextReader reads the string as an element
            // fragment rather than a full document.
            NameTable nt = new NameTable();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
            XmlParserContext context = new XmlParserContext(null, nsmgr, null, XmlSpace.None);

            // A first pass reads only the root name to choose which command type to create.
            using (XmlTextReader sreader = new XmlTextReader(xmlstring, XmlNodeType.Element, context))
            {
                sreader.MoveToContent();
                string name = sreader.Name;
                cmd = CreateBlank(name);
            }

            // The serializer result is discarded; only its construction for this type happens.
            new XmlSerializer(cmd.GetType());

            using (XmlTextReader reader = new XmlTextReader(xmlstring, XmlNodeType.Element, context))
            {
                reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
                cmd.ReadXml(reader);
                // Still interactive means data follows the first command, so the returned offset
                // tells the caller where the next command starts.
                if (reader.ReadState == ReadState.Interactive)
                {
                    // The position reported needs some fixing.
                    // We adjust the position by 2 since the beginning is reported as position 2.
                    return reader.LinePosition - 2;
                }
                else
                {
                    // Deserialization consumed all of the data.
                    return xmlstring.Length;
                }
            }
        }

        /// <summary>
        /// Reads the XML string contained in a byte array and  generates a command. 
        /// It also returns the position where the deserialization ended.
        /// </summary>
        /// <param name="data">Byte array</param>
        /// <param name="cmd">out parameter that will contain the new command.</param>
        public static int ReadXmlBytes(byte[] data, int start, out ISimpleIpsCommand cmd)
        {
            // Convert the byte stream into an XML string
            string xmlstr = Encoding.GetEncoding(1252).GetString(data, start, data.Length - start);

            // Decodes everything from start to the end of the array, so trailing bytes are parsed
            // too and the returned offset is in characters from start.
            return ReadXmlString(xmlstr, out cmd);
        }


        /// <summary>
        /// Creates a command based on its name
        /// </summary>
        private static ISimpleIpsCommand CreateBlank(string commandName)
        {
            // Element names must match the command names exactly, case included.
            Type t;

            // Make sure you add all the command types here.
            switch (commandName)
            {
                case "LineStatus":
                    t = typeof(LineStatusCmd);
                    break;

                case "LineStatusResponse":
                    t = typeof(LineStatusResponseCmd);
                    break;

                case "Result":
                    t = typeof(ResultCmd);
                    break;

                case "RunJob":
                    t = typeof(RunJobCmd);
                    break;

                case "SendLoadRunJob":
                    t = typeof(SendLoadRunJobCmd);
                    break;

                case "LoadRunJob":
                    t = typeof(LoadRunJobCmd);
                    break;

                case "StopJob":
                    t = typeof(StopJobCmd);
                    break;

                case "Ack":
                    t = typeof(AckCmd);
                    break;

                case "KeepAlive":
                    t = typeof(KeepAliveCmd);
                    break;

                case "DirConfig":
                    t = typeof(DirConfigCmd);
                    break;

                case "LoadRunXMLJob":
                    t = typeof(LoadRunXMLJobCmd);
                    break;

                default:
                    throw new ArgumentException("DorriDex Exception: Unknown SimpleIps message type: " + commandName);
            }

              // Every command type needs a constructor taking a Guid; the new command gets a fresh
              // Guid rather than one from the message.
              ConstructorInfo ci = t.GetConstructor(new Type[] { typeof(Guid) });
                if (ci != null)
                    {
                         return (ISimpleIpsCommand)ci.Invoke(new object[] { Guid.NewGuid() });
                    }

                        throw new ArgumentException("DorriDex Exception: Given command type is missing a constuctor: " +
                                t.ToString());
                   
           
        }
    }
}
