/*
 * Converts a routing table between XML bytes and objects: the constructor deserializes a byte
 * array into RoutingTableData, and ToXml or ToStream serializes it back. The root element is
 * NewDataSet, holding Device entries whose fields map to DeviceType, DeviceName, DeviceSubnet and
 * DeviceNode elements.
 */
using System.IO;
using System.Xml.Serialization;
using log4net;
using System.Text;

namespace Bravorio.Communication.Common
{
    public class ConfigCommand
    {
        private RoutingTableData mRoutingTableData;


        /// <summary>
        /// Malformed input makes Deserialize throw, and nothing here catches it, so the exception
        /// reaches the caller instead of leaving an empty table.
        /// </summary>
        public ConfigCommand(byte[] stream)
        {
            var serializer = new XmlSerializer(typeof (RoutingTableData));
            var memStream = new MemoryStream(stream);

            mRoutingTableData = (RoutingTableData) serializer.Deserialize(memStream);
        }


        public string ToXml()
        {
            var serializer = new XmlSerializer(typeof (RoutingTableData));
            var memStream = new MemoryStream();

            serializer.Serialize(memStream, mRoutingTableData);

            // The bytes are decoded as ASCII, so any non-ASCII character comes back as '?'.
            return Encoding.ASCII.GetString(memStream.ToArray());
        }

        public byte[] ToStream()
        {
            var serializer = new XmlSerializer(typeof (RoutingTableData));
            var memStream = new MemoryStream();

            serializer.Serialize(memStream, mRoutingTableData);

            return memStream.ToArray();
        }
    }

    [XmlRoot(Namespace = "", ElementName = "NewDataSet", IsNullable = false, DataType = "RoutingTableData")]
    public sealed class RoutingTableData
    {
        /// <summary>
        /// With no XmlArray attribute, this serializes as a deviceList element that wraps one
        /// Device element per entry.
        /// </summary>
        public Device[] deviceList;
    }

    public sealed class Device
    {
        [XmlElement(ElementName = "DeviceType", IsNullable = false)]
        public string mType;

        [XmlElement(ElementName = "DeviceName", IsNullable = false)]
        public string mName;

        [XmlElement(ElementName = "DeviceSubnet", IsNullable = false)]
        public string mSubnet;

        [XmlElement(ElementName = "DeviceNode", IsNullable = false)]
        public string mNode;
    }
}
