/*
 * Wraps a USB board command, an id plus a detail string held in UsbData, and converts it to and
 * from XML bytes. ToStream serializes with the default namespaces, then strips the declaration and
 * the xsi/xsd namespace attributes by text replacement. FromStream parses the bytes back and
 * returns null on malformed input.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using log4net;

namespace Bravorio.Communication.Common
{
    public class UsbBoardCommand
    {
        /// <summary>
        /// Removed only where the declaration is followed by exactly \r\n.
        /// </summary>
        private const string cXmlHeaderPart1 = "<?xml version=\"1.0\"?>\r\n";

        /// <summary>
        /// The serializer writes these attributes on the &lt;UsbData&gt; root because ToStream
        /// passes no namespace map; removing them leaves a bare &lt;UsbData&gt; tag.
        /// </summary>
        private const string cXmlHeaderPart2 =
            " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"";

        private UsbData mData;

        /// <summary>
        /// Logs the raw text and returns null when Deserialize throws InvalidOperationException for
        /// bytes that are not a UsbData document.
        /// </summary>
        public static UsbBoardCommand FromStream(byte[] stream)
        {
            UsbData data = null;

            var serializer = new XmlSerializer(typeof (UsbData));
            var memStream = new MemoryStream(stream);

            try
            {
                data = (UsbData)serializer.Deserialize(memStream);
            }
            catch (InvalidOperationException)
            {
                if (sLog.IsErrorEnabled)
                {
                    sLog.ErrorFormat("Invalid command stream received: '{0}'", Encoding.ASCII.GetString(stream));
                }
            }

            return data != null ? new UsbBoardCommand(data) : null;
        }

        public UsbBoardCommand(string id, string detail)
        {
            mData = new UsbData();
            mData.mId = id;
            mData.mDetail = detail;
        }

        /// <summary>
        /// Keeps the given instance rather than a copy, so the caller and this command share the
        /// same UsbData.
        /// </summary>
        public UsbBoardCommand(UsbData usbData)
        {
            mData = usbData;
        }

        public byte[] ToStream()
        {
            var serializer = new XmlSerializer(typeof (UsbData));
            var memStream = new MemoryStream();

            serializer.Serialize(memStream, mData);

            // Remove xml Version and schema info
            return Encoding.ASCII.GetBytes(RemoveXmlHeader(memStream));
        }

        private string RemoveXmlHeader(MemoryStream memStream)
        {
            string s = Encoding.ASCII.GetString(memStream.ToArray());
            s = s.Replace(cXmlHeaderPart1, "");
            s = s.Replace(cXmlHeaderPart2, "");

            return s;
        }

        public string CommandId
        {
            get
            {
                if (mData == null)
                {
                    return string.Empty;
                }

                return mData.mId;
            }
        }

        public string Detail
        {
            get
            {
                if (mData == null)
                {
                    return string.Empty;
                }

                return mData.mDetail;
            }
        }

        #region Logging

        private static readonly ILog sLog = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }

    /// <summary>
    /// The fields mId and mDetail serialize as elements of those names.
    /// </summary>
    [XmlRoot(ElementName = "UsbData", Namespace = "",
        DataType = "UsbDataType")]
    public sealed class UsbData
    {
        public string mId;
        public string mDetail;
    }
}
