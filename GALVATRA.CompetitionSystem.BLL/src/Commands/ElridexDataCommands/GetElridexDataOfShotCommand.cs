/*
 * Returns the stored trace data of one shot for the "GetElridexDataOfShot" queue command. It reads
 * the required ShotId, loads the record through ShooterService.GetElridexData, converts it, and
 * replies with its JSON and full type name.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.CompetitionSystem.BLL.Commands.ElridexDataCommands
{
    public class GetElridexDataOfShotCommand : BaseCommand
    {
        public GetElridexDataOfShotCommand() : base(new QueueCommand("GetElridexDataOfShot"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("ShotId"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("ShotId"));
            }

            var shotId = (long)Parameters["ShotId"];

            // Here the whole record goes through Convert, instead of having its Data string parsed
            // into points as the shooter queries do.
            var data = Convert(ShooterService.GetElridexData(shotId));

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
