/*
 * Flattens a competition for display and transport with nation, discipline and status fields. It
 * adds read-only helpers that carry System.Text.Json's JsonIgnore attribute, so they are left out
 * of that serializer's output.
 */
using GALVATRA.CompetitionSystem.BLL.Extension;
using GALVATRA.ShotAnalyzer.Core.Extensions;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class CompetitionModel
    {
        public long Id { get; set; }

        public long OwnerId { get; set; }

        public int NationId { get; set; }

        public string NationIso { get; set; }

        public string NationIso2 { get; set; }

        public string NationName { get; set; }

        public string Name { get; set; }

        public string Target { get; set; }

        public byte DisciplineId { get; set; }

        public string DisciplineText { get; set; }

        public int CountOfShots { get; set; }

        public int MaxCountOfShooters { get; set; }

        public int CurrentCountOfShooters { get; set; }

        public string Status { get; set; }

        public byte StatusId { get; set; }

        public DateTimeOffset StartDate { get; set; }

        /// <summary>
        /// 3 is CompetitionStatusType.Finished, so updates are allowed for every other StatusId,
        /// including 0 or values outside the enum.
        /// </summary>
        [JsonIgnore]
        public bool AllowUpdate
        {
            get
            {
                return StatusId != 3;
            }
        }


        public DateTimeOffset EndDate { get; set; }

        /// <summary>
        /// Formatted by the AsLocalTimeText extension from the stored offset value.
        /// </summary>
        [JsonIgnore]
        public string StartDateText
        {
            get
            {
                return StartDate.AsLocalTimeText();
            }
        }

        /// <summary>
        /// Same formatting as StartDateText, applied to EndDate.
        /// </summary>
        [JsonIgnore]
        public string EndDateText
        {
            get
            {
                return EndDate.AsLocalTimeText();
            }
        }

        public DateTimeOffset Created { get; set; }

        /// <summary>
        /// Kept as a plain int rather than the CompetitionType enum, so it is not checked against
        /// its members.
        /// </summary>
        public int CompetitionType { get; set; } // 1 Public, 2 private

        /// <summary>
        /// Formats the name followed by the nation ISO code in parentheses, using the Invariant
        /// extension on the format string. An empty NationIso still leaves the empty parentheses.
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
    }
}
