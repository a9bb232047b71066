/*
 * Entry of one user in one competition, holding placement, finish flag, total, shot count and
 * inner tens, with navigations to its shots and uploads. JSON-ignored properties read the
 * shooter's nickname and country through the User navigation and give fallbacks when it is
 * missing. Series groups the loaded shots into per-series sums.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class CompetitionShooter
    {
        public CompetitionShooter()
        {
            Shots = new HashSet<Shot>();
            FileUploads = new HashSet<FileUpload>();
        }

        public long Id { get; set; }
        public long UserId { get; set; }
        public long CompetitionId { get; set; }
        public DateTimeOffset Created { get; set; }
        public int Placement { get; set; }
        public bool HasFinished { get; set; }
        public double Total { get; set; }
        public int CountOfShots { get; set; }
        public int TotalInnerTens { get; set; }
        public virtual Competition Competition { get; set; }
        public virtual User User { get; set; }
        public virtual ICollection<Shot> Shots { get; set; }
        public virtual ICollection<FileUpload> FileUploads { get; set; }
        public bool JoinWithCredit { get; set; }
        public bool JoinWithSubscription { get; set; }

        [JsonIgnore]
        public string Name
        {
            get
            {
                // "Unknown" appears when User was not loaded.
                return this.User == null ? "Unknown"
                    : this.User.Nickname;
            }
        }

        [JsonIgnore]
        public string NationIso
        {
            get
            {
                // Checks two levels: with no User or no Country the result is "-".
                return this.User != null ?
                (this.User.Country == null ? "-"
                    : this.User.Country.Iso3) : "-";
            }
        }

        [JsonIgnore]
        public string NationIso2
        {
            get
            {
                return this.User != null ?
                (this.User.Country == null ? "-"
                    : this.User.Country.Iso) : "-";
            }
        }

        [JsonIgnore]
        public string NationName
        {
            get
            {
                return this.User != null ?
                (this.User.Country == null ? string.Empty
                    : this.User.Country.NiceName) : string.Empty;
            }
        }

        /// <summary>
        /// The context ignores this property, so it is never stored and has to be filled in memory.
        /// </summary>
        [JsonIgnore]
        public double AverageOfShot { get; set; }

        /// <summary>
        /// Key = Serie
        /// Value = Ringanzahl
        /// </summary>
        public Dictionary<int, double> Series(int maxSeriesCount)
        {
            // Builds a key for every series from 1 to maxSeriesCount, so a series without shots
            // maps to 0, and zero or a negative count gives an empty dictionary. Only shots with
            // IsMatch set are summed. Each sum is rounded to one decimal, with midpoints going to
            // even. For example, match shots of 10.4 and 9.8 in series 1 give {1: 20.2}.
            Dictionary<int, double> dictionary = new Dictionary<int, double>();

            for (int i = 1; i <= maxSeriesCount; ++i)
            {
                double result = Math.Round(Shots.Where(n => n.Serie == i && n.IsMatch).Sum(n => n.Value), 1);
                dictionary.Add(i, result);
            }

            return dictionary;
        }
    }
}
