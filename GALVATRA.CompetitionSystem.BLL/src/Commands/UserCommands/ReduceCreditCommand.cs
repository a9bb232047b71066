/*
 * Handles ReduceCredit. It requires a UserId, calls UserService.ReduceCredit and returns its bool
 * as the payload, so a refused reduction arrives as a success reply with false rather than as an
 * error.
 */
using System;
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using Newtonsoft.Json;
using GALVATRA.CompetitionSystem.BLL.Extension;

namespace GALVATRA.CompetitionSystem.BLL.Commands.UserCommands
{
    public class ReduceCreditCommand : BaseCommand
    {

        public ReduceCreditCommand() : base(new QueueCommand("ReduceCredit"))
        {

        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("UserId"))
            {
                throw new ArgumentNullException(StringExtension.Invariant("Missing parameter '{0}'", "UserId"));
            }
            // Unboxing cast: the parameter must be boxed as long, or InvalidCastException becomes
            // an error reply.
            var userId = (long)Parameters["UserId"];

            bool success = this.UserService.ReduceCredit(userId);

            return CreateSuccessBooleanMessageObject(success);
        }

    }
}
