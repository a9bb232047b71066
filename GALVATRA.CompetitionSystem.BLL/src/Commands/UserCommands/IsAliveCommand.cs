/*
 * Records a keep-alive for a user through UserService.IsAlive, but only when the queued message is
 * recent; either way the command reports success.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.Commands;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.CompetitionSystem.BLL.Commands.UserCommands
{
    public class IsAliveCommand : BaseCommand
    {
        public IsAliveCommand() : base(new QueueCommand("IsAlive"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("UserId")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("UserId"));

            var userId = (long)Parameters["UserId"];
            // A message created more than 12000 ms before it is handled is answered with success
            // but never applied: one created 13 seconds earlier is skipped, one created 5 seconds
            // earlier calls IsAlive.
            if (DateTimeOffset.Now.ToUniversalTime().Subtract(Message.Created).TotalMilliseconds > 12000) return CreateSuccessBooleanMessageObject(true);

            UserService.IsAlive(userId);
            return CreateSuccessBooleanMessageObject(true);
        }
    }
}
