/*
 * Handles GetInterfaceVersion by replying with InterfaceVersion.Version wrapped in an
 * InterfaceVersionModel. It reads no parameters.
 */
using System;
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using Newtonsoft.Json;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.CompetitionSystem.BLL.GlobalSettings;

namespace GALVATRA.CompetitionSystem.BLL.Commands.UserCommands
{
    public class GetInterfaceVersionCommand : BaseCommand
    {

        public GetInterfaceVersionCommand() : base(new QueueCommand("GetInterfaceVersion"))
        {

        }

        internal override QueueMessageObject ExecuteExtend()
        {
            InterfaceVersionModel model = new InterfaceVersionModel { Version = InterfaceVersion.Version };
            // Type carries the model's full type name, so the receiver knows which type to
            // deserialise Json into.
            return new QueueMessageObject
            {
                Json = model.ToJson(),
                Type = model.GetType().FullName
            };
        }
    }
}
