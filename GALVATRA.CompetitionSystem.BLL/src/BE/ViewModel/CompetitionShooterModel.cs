/*
 * Describes one shooter's entry in a competition for display, with nation, online state,
 * placement, finish flag and the shot list.
 */
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class CompetitionShooterModel
    {
        public long CompetitionShooterId { get; set; }

        public long CompetitionId { get; set; }

        public long UserId { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        public string NationIso { get; set; }

        public string NationIso2 { get; set; }

        public string NationName { get; set; }
        
        public bool IsOnline { get; set; }

        public int Placement { get; set; }

        public bool HasFinished { get; set; }

        /// <summary>
        /// Excluded from System.Text.Json output and built the same way as
        /// CompetitionModel.DisplayName, from Name and NationIso.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                return "{0} ({1})".Invariant(
                    Name,
                    NationIso
                    );
            }
        }

        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<ShotModel> Shots { get; set; }
    }
}
