/*
 * Wraps one routed command (destination, source, command type, parameter, send type, sub-segment)
 * in an RcData object and moves it to and from XML. ToXml and ToStream serialize RcData without
 * namespace attributes and strip the declaration, so each command is plain text from <RcData> to
 * </RcData>. On receipt, CommandsFromStream cuts a byte buffer into those frames and keeps any
 * trailing partial one for the next read. FromStream then turns each frame back into a
 * RemoteCommand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using System.Reflection;
using System.Text;

namespace Bravorio.Communication.Common
{
    public class RemoteCommand
    {
        #region Constant (private)

        // The serializer ends the declaration with Environment.NewLine: "\r\n" on Windows, "\n" under
        // Mono on Linux, where a fixed "\r\n" left the header in and CommandsFromStream found nothing.
        private static readonly string cXmlHeaderPart1 = "<?xml version=\"1.0\"?>" + Environment.NewLine;

        private const string cXmlHeaderPart2 =
            " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"";

        /// <summary>
        /// Every serialized command ends with this tag, and CommandsFromStream splits incoming text
        /// at each occurrence.
        /// </summary>
        private const string cCommandEndTag = "</RcData>";
        /// <summary>
        /// A frame is accepted only if it starts with this exact text, so the root element must
        /// carry no attributes.
        /// </summary>
        private const string cCommandBeginTag = "<RcData>";

        #endregion

        /// <summary>
        /// Values passed as commandType and stored in mCmd.
        /// </summary>
        public class CommandType
        {
            public const string cRCICommand = "RCICommand";
            public const string cBinary = "Binary";
            public const string cLonBinary = "LonBinary";
            public const string cRoutingTable = "RoutingTable";
            public const string cConfig = "Config";
            public const string cLonCommand = "LonCommand";
            public const string cRequestClientInfo = "RequestClientInfo";
            public const string cAnswerClientInfo = "AnswerClientInfo";
            public const string cConnectionRejected = "ConnectionRejectedClientNameInUse";
            public const string cConnectionAccepted = "ConnectionAccepted";
            public const string cGetConnectedDevices = "GetConnectedDevices";
            public const string cGetConnectedDevicesAnswer = "GetConnectedDevicesAnswer";
            public const string cLicenseInfo = "LicenseInfo";
            public const string cUsbBoardCommand = "USBBoardCommand";
        }

        /// <summary>
        /// Values passed as sendType and stored in mSnT; cSingleNode is the constructors' default.
        /// </summary>
        public class SendTypes
        {
            public const string cSingleNode = "SingleNode";
            public const string cBroadCast = "BroadCast";
            public const string cLocal = "Local";
            public const string cAllNonRoutetTraffic = "AllNonRoutetTraffic";
        }

        public class RemoteCommands
        {
            public const string cResetConnections = "ResetConnections";
        }

        private RcData mData;


        /// <summary>
        /// When the bytes are not a valid RcData document, this logs the raw text as ASCII at error
        /// level and returns null instead of throwing.
        /// </summary>
        public static RemoteCommand FromStream(byte[] stream)
        {
            RcData data = null;
            XmlSerializer serializer = new XmlSerializer(typeof (RcData));
            MemoryStream memStream = new MemoryStream(stream);

            try
            {
                data = (RcData)serializer.Deserialize(memStream);
            }
            catch (InvalidOperationException)
            {
                if (sLog.IsErrorEnabled)
                {
                    sLog.ErrorFormat("Invalid command stream received: '{0}'", Encoding.ASCII.GetString(stream));
                }
            }

            return data != null ? new RemoteCommand(data) : null;
        }

        /// <summary>
        /// Splits buffered text into complete frames. Example: for
        /// '&lt;RcData&gt;A&lt;/RcData&gt;xx&lt;/RcData&gt;&lt;RcData&gt;B', the first pass yields
        /// '&lt;RcData&gt;A&lt;/RcData&gt;'. The second pass gets 'xx&lt;/RcData&gt;', which lacks
        /// the begin tag, so it is logged and dropped. The loop then stops with '&lt;RcData&gt;B'
        /// returned in incomplete, for the caller to prepend to the next read. An empty buffer
        /// gives no commands and an empty incomplete array.
        /// </summary>
        public static byte[][] CommandsFromStream(byte[] stream, out byte[] incomplete)
        {
            var cmdList = new List<byte[]>();
            var dataString = Encoding.ASCII.GetString(stream);

            while (dataString.Contains(cCommandEndTag))
            {
                // Takes everything up to and including the first end tag; the Remove below drops
                // the same span, so each pass consumes exactly one frame.
                var cmdString = dataString.Substring(0, dataString.IndexOf(cCommandEndTag) + cCommandEndTag.Length);

                if (cmdString.StartsWith(cCommandBeginTag))
                {
                    cmdList.Add(Encoding.ASCII.GetBytes(cmdString));
                }
                else if (sLog.IsErrorEnabled)
                {
                    sLog.ErrorFormat("Incomplete data packet received: '{0}'", cmdString);
                }

                dataString =
                    dataString.Remove(0, dataString.IndexOf(cCommandEndTag) + cCommandEndTag.Length);
            }

            incomplete = Encoding.ASCII.GetBytes(dataString);

            return cmdList.ToArray();
        }

        /// <summary>
        /// Builds a local LonBinary command with an empty source from a fixed byte template,
        /// patching the subnet into index 8 and 0x80 + node into index 9. The byte casts keep only
        /// the low 8 bits, so subnet 260 becomes 4 and node 5 becomes 0x85.
        /// </summary>
        public static RemoteCommand GetLonInterfaceConfigurationCommand(string destination, ushort subnet, ushort node)
        {
            byte[] parameter = {
                                   0x63, 0x01, 0x55, 0, 0, 0, 0, 0, 0, 0, 0x01, 0xFF,
                                   0xFF, 0xFF, 0xFF, 0xFF, 0xFF
                               };
            parameter[0x08] = (byte) subnet;
            parameter[0x09] = (byte) (0x80 + node);

            return new RemoteCommand(destination, string.Empty, CommandType.cLonBinary,
                                     parameter, SendTypes.cLocal, "");
        }

        /// <summary>
        /// Copies the fields of data into a new RcData through the string constructor, so later
        /// changes to this command leave data untouched; a null data throws NullReferenceException.
        /// </summary>
        public RemoteCommand(RcData data)
            : this(data.mDst, data.mSrc, data.mCmd, data.mPrm, data.mSnT, data.mSbS)
        {
        }


        /// <summary>
        /// Every constructor ends here, so mData is always non-null after construction.
        /// </summary>
        public RemoteCommand(string destination, string source, string commandType, string parameter,
                             string sendType = SendTypes.cSingleNode, string subSegment = "")
        {
            mData = new RcData();
            mData.mDst = destination;
            mData.mSrc = source;
            mData.mCmd = commandType;
            mData.mPrm = parameter;
            mData.mSnT = sendType;
            mData.mSbS = subSegment;
        }

        /// <summary>
        /// The bytes become upper-case hex pairs separated by spaces, e.g. {0x63, 0x01} gives '63
        /// 01'; a null array makes BitConverter throw ArgumentNullException.
        /// </summary>
        public RemoteCommand(string destination, string source, string commandType, byte[] parameter,
                             string sendType = SendTypes.cSingleNode, string subSegment = "")
            : this(destination, source, commandType, BitConverter.ToString(parameter).Replace("-", " "), sendType,
                   subSegment)
        {
        }

        public string LogicalDestination
        {
            get
            {
                if (mData == null)
                {
                    return string.Empty;
                }

                return mData.mDst;
            }
            set { mData.mDst = value; }
        }

        public string LogicalSource
        {
            get
            {
                if (mData == null)
                {
                    return string.Empty;
                }

                return mData.mSrc;
            }
            set { mData.mSrc = value; }
        }

        public string Command
        {
            get
            {
                if (mData == null)
                {
                    return string.Empty;
                }

                return mData.mCmd;
            }
        }

        public string Parameter
        {
            get
            {
                if (mData == null)
                {
                    return string.Empty;
                }

                return mData.mPrm;
            }
        }

        public string SendType
        {
            get
            {
                if (mData == null)
                {
                    return string.Empty;
                }

                return mData.mSnT;
            }
        }

        public string SubSegment
        {
            get
            {
                if (mData == null)
                {
                    return string.Empty;
                }

                return mData.mSbS;
            }
            set { mData.mSbS = value; }
        }


        /// <summary>
        /// Overwrites source and destination together and leaves the other fields as they were.
        /// </summary>
        public void ChangeRoutingInfo(string source, string destination)
        {
            if (mData != null)
            {
                mData.mSrc = source;
                mData.mDst = destination;
            }
        }

        public string ToXml()
        {
            XmlSerializer serializer = new XmlSerializer(typeof (RcData));
            MemoryStream memStream = new MemoryStream();
            // An empty namespace map stops the serializer from adding xmlns:xsi and xmlns:xsd to
            // <RcData>, which would make CommandsFromStream reject the frame at its begin-tag
            // check.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] {XmlQualifiedName.Empty});

            serializer.Serialize(memStream, mData, ns);

            return RemoveXmlHeader(memStream);
        }

        /// <summary>
        /// Produces the same text as ToXml, encoded as ASCII bytes.
        /// </summary>
        public byte[] ToStream()
        {
            XmlSerializer serializer = new XmlSerializer(typeof (RcData));
            MemoryStream memStream = new MemoryStream();
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] {XmlQualifiedName.Empty});

            serializer.Serialize(memStream, mData, ns);

            // Remove xml Version and schema info
            return Encoding.ASCII.GetBytes(RemoveXmlHeader(memStream));
        }

        /// <summary>
        /// Only the declaration is removed; if the output does not contain cXmlHeaderPart1 exactly,
        /// the text comes back with the declaration still in it.
        /// </summary>
        private string RemoveXmlHeader(MemoryStream memStream)
        {
            string s = Encoding.ASCII.GetString(memStream.ToArray());
            s = s.Replace(cXmlHeaderPart1, string.Empty);

            return s;
        }

        #region Logging

        /// <summary>
        /// Static logger named after RemoteCommand, used by FromStream and CommandsFromStream.
        /// </summary>
        private static readonly ILog sLog = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }

    /// <summary>
    /// The field names are the XML element names, written in declaration order.
    /// </summary>
    [XmlRoot(Namespace = "", IsNullable = false, DataType = "RemoteCommand", ElementName = "RcData")]
    public sealed class RcData
    {
        public string mDst;
        public string mSrc;
        public string mCmd;
        public string mSnT;
        public string mSbS;
        public string mPrm;
    }
}
