/*
 * Describes one queue message as an envelope: creation time, client and message ids, an outcome, a
 * command, an optional exception, a serialized payload and named serialized parameters.
 */
using GALVATRA.CompetitionSystem.BLL.Util;
using System;
using System.Collections.Generic;
namespace GALVATRA.CompetitionSystem.BLL.BE.Messages
{
    public class QueueMessage
    {
        /// <summary>
        /// Each new message is stamped with the current UTC time, the ClientId from the global
        /// settings singleton, a fresh GUID string and Success. Parameters starts as an empty list
        /// rather than null.
        /// </summary>
        public QueueMessage()
        {
            Created = DateTime.Now.ToUniversalTime();
            ClientId = GloblaCompetitionSystemSettings.Instance.ClientId;
            MessageId = Guid.NewGuid().ToString();
            MessageType = Enum.MessageTypes.Success;
            Parameters = new List<QueueMessageParameterItem>();
        }

        public DateTimeOffset Created { get; set; }

        public Guid ClientId { get; set; }

        public string MessageId { get; set; }


        public Enum.MessageTypes MessageType { get; set; }

        public QueueCommand Command { get; set; }

        public Exception Exception { get; set; }

        public QueueMessageObject MessageObject { get; set; }

        public List<QueueMessageParameterItem> Parameters { get; set; }


    }

}
