/*
 * Returns every country from the database as JSON, with AUT, CHE, DEU, ITA and USA placed first in
 * Iso3 order, followed by all other countries, also in Iso3 order.
 */
using GALVATRA.CompetitionSystem.BLL.BE;
using GALVATRA.CompetitionSystem.BLL.BE.Messages;
using GALVATRA.CompetitionSystem.BLL.BE.ViewModel;
using GALVATRA.CompetitionSystem.BLL.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using GALVATRA.CompetitionSystem.BLL.Commands;

namespace GALVATRA.CompetitionSystem.BLL.Commands.UserCommands
{
    public class GetCountriesCommand : BaseCommand
    {
        public GetCountriesCommand() : base(new QueueCommand("GetCountries"))
        {
        }

        internal override QueueMessageObject ExecuteExtend()
        {
            using (var context = new CompetitionSystemContext())
            {
                // With lazy loading off, touching a navigation property during Convert does not
                // start another query.
                context.Configuration.LazyLoadingEnabled = false;
                var results = context.Countries.Select(Convert).ToList();
                if (results == null) throw new Exception("Couldn't find any countries in the database.");

                var specialCountryIsoCodes = new List<string>() {"AUT", "CHE", "DEU", "ITA", "USA"};
                // The list is split into two sorted passes and then joined; countries BEL, DEU,
                // FRA and USA come out as DEU, USA, BEL, FRA.
                var countries = results.Where(n => specialCountryIsoCodes.All(m => m != n.Iso3)).OrderBy(n => n.Iso3).ToList();
                var specialCountries = results.Where(n => specialCountryIsoCodes.Any(m => m == n.Iso3)).OrderBy(n => n.Iso3).ToList();
                specialCountries.AddRange(countries);
                return new QueueMessageObject() { Json = specialCountries.ToJson(), Type = specialCountries.GetType().FullName};
            }
        }
    }
}
