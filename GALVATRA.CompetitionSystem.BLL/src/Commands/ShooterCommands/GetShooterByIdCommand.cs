/*
 * Answers the "GetShooterById" queue command with one competition shooter. It unboxes the required
 * CompetitionShooterId, loads the shooter through ShooterService.GetById, converts it, and returns
 * the view model as JSON with its full type name.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.CompetitionSystem.BLL.Commands.ShooterCommands
{
    public class GetShooterByIdCommand : BaseCommand
    {
        public GetShooterByIdCommand() : base(new QueueCommand("GetShooterById"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("CompetitionShooterId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("CompetitionShooterId"));
            }

            // The value under CompetitionShooterId must be a boxed long, and it is passed to
            // GetById unchanged.
            var shooterId = (long)Parameters["CompetitionShooterId"];

            var data = Convert(ShooterService.GetById(shooterId));

            var json = data.ToJson();

            var qmo = new QueueMessageObject
            {
                Json = json,
                Type = data.GetType().FullName
            };

            return qmo;
        }
    }
}
