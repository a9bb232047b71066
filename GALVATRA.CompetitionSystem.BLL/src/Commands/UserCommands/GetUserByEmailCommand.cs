/*
 * Looks up a user through UserService.GetByEmail with the Email parameter and returns the
 * converted user as JSON, tagged with its full type name so the receiver can deserialize it.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Commands;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.CompetitionSystem.BLL.Commands.UserCommands
{
    public class GetUserByEmailCommand : BaseCommand
    {
        public GetUserByEmailCommand() : base(new QueueCommand("GetUserByEmail"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            // Email is the only required parameter, and the lookup does not start without it.
            if (!Parameters.ContainsKey("Email")) throw new ArgumentNullException("Missing parameter '{0}'".Invariant("Email"));

            var email = (string)Parameters["Email"];
            var result = Convert(UserService.GetByEmail(email));
            return new QueueMessageObject() { Json = result.ToJson(), Type = result.GetType().FullName };
        }
    }
}
