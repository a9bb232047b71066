using System;
using System.Xml.Serialization;

namespace GALVATRA.ShotAnalyzer.Core
{
    /// <summary>
    /// The one place the XML files (configuration, game settings, high scores) get their serializer.
    /// </summary>
    public static class Serializer
    {
        public static XmlSerializer CreateDefaultXmlSerializer(Type type)
        {
            return new XmlSerializer(type);
        }
    }
}
