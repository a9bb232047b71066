/*
 * Builds and reads QueueMessage payloads. Parameters and result objects travel as a pair of .NET
 * full type name and JSON text, and the receiver rebuilds them with Type.GetType and Json.NET.
 * Deliveries are decoded from UTF-16, the same encoding the workers and RpcClient use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using Newtonsoft.Json;
using RabbitMQ.Client.Events;

namespace GALVATRA.CompetitionSystem.BLL.RabbitMQ
{
    public static class MessageHelper
    {
        public static QueueMessage Create(string command)
        {
            return new QueueMessage { Command = new QueueCommand(command) };
        }

        public static QueueMessage GetMessage(this BasicDeliverEventArgs basicDeliverEventArgs)
        {
            var body = basicDeliverEventArgs.Body.ToArray();
            try
            {
                // Returns null when the body is not valid JSON for a QueueMessage, so callers must
                // check for null.
                return JsonConvert.DeserializeObject<QueueMessage>(Encoding.Unicode.GetString(body));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void AddParameter(this QueueMessage message, string name, object paramterObject)
        {
            var queueMessageParameterItem = new QueueMessageParameterItem
            {
                Name = name.Trim(),
                Object = new QueueMessageObject
                {
                    Type = paramterObject.GetType().FullName,
                    Json = JsonConvert.SerializeObject(paramterObject)
                }
            };

            // Parameters must already be a list on the message; this method adds to it but does
            // not create it.
            message.Parameters.Add(queueMessageParameterItem);
        }

        public static object GetResultObject(this QueueMessage message)
        {
            if (message.MessageObject == null)
            {
                return null;
            }

            // Uses the same lookup from type name plus JSON as the parameters, so the stored full
            // name must resolve on this side.
            return JsonConvert.DeserializeObject(message.MessageObject.Json, Type.GetType(message.MessageObject.Type));
        }

        public static Dictionary<string, object> GetParameters(this QueueMessage message)
        {
            var dict = new Dictionary<string, object>();

            // Missing or empty parameters give an empty dictionary, never null.
            if (message.Parameters == null || message.Parameters.Count == 0)
            {
                return dict;
            }

            foreach (var item in message.Parameters)
            {
                var targetObject = JsonConvert.DeserializeObject(item.Object.Json, Type.GetType(item.Object.Type));

                // Dictionary.Add throws on a duplicate key, so two parameters with the same
                // trimmed name make this method fail.
                dict.Add(item.Name, targetObject);
            }

            return dict;
        }
    }
}
