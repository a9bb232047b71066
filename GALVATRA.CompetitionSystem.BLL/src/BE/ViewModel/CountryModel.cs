/*
 * Describes a country with two ISO codes, a name and an image string.
 */
using GALVATRA.ShotAnalyzer.Core.Extensions;
using Newtonsoft.Json;

namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class CountryModel
    {
        public int Id { get; set; }

        public string Iso { get; set; }

        public string Iso3 { get; set; }

        public string Name { get; set; }

        public string Image { get; set; }

        /// <summary>
        /// This JsonIgnore is Newtonsoft's, unlike the System.Text.Json attribute used in
        /// CompetitionModel.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                return "{0}".Invariant(
                    Name
                    );
            }
        }

        /// <summary>
        /// Returns Name, so string conversion shows the same text as DisplayName.
        /// </summary>
        public override string ToString() => Name;
    }
}
