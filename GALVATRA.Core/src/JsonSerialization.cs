/*
 * Converts between JSON text and objects with DataContractJsonSerializer, building the serializer
 * for the requested type when reading and for the value's runtime type when writing. Reading turns
 * the string into bytes (UTF-8 unless an encoding is given) and deserializes them from a memory
 * stream. Writing serializes into a memory stream and decodes those bytes as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;


namespace GALVATRA.Core
{
    public sealed class JsonSerialization
    {

        public static T ToObject<T>(string json, Encoding encoding = null ) where T : class, new()
        {
            // The `as T` cast yields null rather than throwing if the deserialized result is not a
            // T.
            return ToObject(json, typeof(T), encoding) as T;
        }

        public static object ToObject(string json, Type type, Encoding encoding = null)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentException("json null or empty", "json");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type", "type=null");
            }
            if (type == typeof(object))
            {
                throw new ArgumentException("Can not serialize an object of type object.", "type");
            }

            // The chosen encoding only turns the string into bytes; the serializer then reads the
            // stream those bytes fill.
            var enc = encoding ?? Encoding.UTF8;
			var bytes = enc.GetBytes(json);

            using (var ms = new MemoryStream(bytes))
            {
                var ser = new DataContractJsonSerializer(type);
                var result = ser.ReadObject(ms);

                return result;
            }
        }

        public static string ToJson(object toSerialize, List<Type> knownTypes = null)
        {
            if (toSerialize == null)
            {
                throw new ArgumentNullException("toSerialize", "toSerialize=null");
            }
            if (toSerialize.GetType() == typeof(object))
            {
                throw new ArgumentException("Can not serialize an object of type object.", "toSerialize");
            }

            using (var stream = new MemoryStream())
            {
                // The serializer is built from the runtime type, so a derived instance is written
                // with its own members.
                var ser = new DataContractJsonSerializer(toSerialize.GetType());
                ser.WriteObject(stream, toSerialize);
                stream.Seek(0, SeekOrigin.Begin);

                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

    }
}
