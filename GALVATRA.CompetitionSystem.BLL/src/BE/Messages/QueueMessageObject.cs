/*
 * Pairs a JSON string with a type name string for queue payloads.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE.Messages
{
    public class QueueMessageObject
    {
        public string Json { get; set; }

        public string Type { get; set; }
    }
}
