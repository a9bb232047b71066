/*
 * Queue command "CreateCompetition" that needs a CompetitionModel. It creates the competition
 * through CompetitionService and returns the created competition, converted back into a model, as
 * JSON.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;

namespace GALVATRA.CompetitionSystem.BLL.Commands.CompetitionCommands
{
    public class CreateCompetitionCommand : BaseCommand
    {
        public CreateCompetitionCommand()
        : base(new QueueCommand("CreateCompetition"))
        {

        }
        internal override QueueMessageObject ExecuteExtend()
        {
            if (!Parameters.ContainsKey("Competition"))
            {
                throw new ArgumentNullException("Missing parameter '{0}'".Invariant("Competition"));
            }

            // The value must be a CompetitionModel, or the cast throws InvalidCastException.
            var competition = (CompetitionModel)Parameters["Competition"];

            // The returned model comes from the created entity rather than the input, so values
            // set by the service are included.
            competition = Convert(CompetitionService.Create(competition));

            return new QueueMessageObject { Json = competition.ToJson(), Type = competition.GetType().FullName };
        }
    }
}
