/*
 * Competition row mapped by the EF Core context, with navigations to its status, type, owner,
 * country, shooters and Elo entries. The constructor starts both collections as empty HashSets, so
 * a new competition can be filled before it is saved. The JSON-ignored properties turn stored
 * codes into display text. The discipline and status bytes become enum names, and the country
 * navigation becomes ISO codes or a name, with fallbacks when no country is loaded.
 */
using GALVATRA.CompetitionSystem.BLL.BE.Enum;
using GALVATRA.ShotAnalyzer.BE.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class Competition
    {
        public Competition()
        {
            CompetitionShooters = new HashSet<CompetitionShooter>();
            EloNumberCompetitions = new HashSet<EloNumberCompetition>();
        }

        public long Id { get; set; }
        public byte CompetitionTypeId { get; set; }
        public string Name { get; set; }
        public DateTimeOffset StartDate { get; set; }
        public DateTimeOffset EndDate { get; set; }
        public byte Discipline { get; set; }
        public byte CountOfShots { get; set; }
        public int MaxCountOfShooters { get; set; }
        /// <summary>
        /// The context maps this as the foreign key of the User navigation, because the name does
        /// not match that navigation.
        /// </summary>
        public long OwnerUserId { get; set; }
        public byte CompetitionStatusId { get; set; }
        public DateTimeOffset Created { get; set; }
        public DateTimeOffset Modified { get; set; }
        public string IdHash { get; set; }
        public Nullable<int> CountryId { get; set; }
        public bool IsDeleted { get; set; }
        public Nullable<DateTimeOffset> DeletedOn { get; set; }
        public string DeletedBy { get; set; }
        public bool EloCalculationFinished { get; set; }
        public virtual CompetitionStatus CompetitionStatus { get; set; }
        public virtual CompetitionType CompetitionType { get; set; }
        public virtual User User { get; set; }
        public virtual ICollection<CompetitionShooter> CompetitionShooters { get; set; }
        public virtual Country Country { get; set; }
        public virtual ICollection<EloNumberCompetition> EloNumberCompetitions { get; set; }

        [JsonIgnore]
        public string DisciplineAsText
        {
            get
            {
                // Enum.TryParse accepts any numeric string the enum's type can hold, even one with
                // no member. An undefined byte such as 42 therefore comes back as "42", and
                // "Unknown" appears only when parsing fails.
                if (!System.Enum.TryParse(this.Discipline.ToString(), out DisciplineEnums type))
                {
                    return "Unknown";
                }
                return type.ToString();
            }
        }
        [JsonIgnore]
        public string CompetitionStatusAsText
        {
            get
            {
                if (!System.Enum.TryParse(this.CompetitionStatusId.ToString(), out CompetitionStatusType type))
                {
                    return "Unknown";
                }
                return type.ToString();
            }
        }

        [JsonIgnore]
        public string NationIso
        {
            get
            {
                // Country is null when CountryId is null or the navigation was not loaded, and
                // both cases show "-".
                return this.Country == null ? "-" 
                    : this.Country.Iso3;
            }
        }

        [JsonIgnore]
        public string NationIso2
        {
            get
            {
                return this.Country == null ? "-"
                    : this.Country.Iso;
            }
        }

        [JsonIgnore]
        public string NationName
        {
            get
            {
                // Unlike the ISO codes, the name falls back to an empty string rather than "-".
                return this.Country == null ? string.Empty
                    : this.Country.NiceName;
            }
        }
    }
}
