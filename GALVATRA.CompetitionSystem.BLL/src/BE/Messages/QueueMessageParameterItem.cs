/*
 * Names one serialized object passed as a queue message parameter.
 */
using System;
namespace GALVATRA.CompetitionSystem.BLL.BE.Messages
{
    public class QueueMessageParameterItem
    {
        public string Name { get; set; }

        public QueueMessageObject Object { get; set; }
    }
}
