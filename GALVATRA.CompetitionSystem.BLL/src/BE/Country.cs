/*
 * Country lookup row referenced by competitions and users. Iso is read as the two-letter code
 * (NationIso2) and Iso3 as the three-letter one (NationIso). NiceName is the display name.
 */
using System;
using System.Collections.Generic;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class Country
    {
        public Country()
        {
            Competitions = new HashSet<Competition>();
            Users = new HashSet<User>();
        }

        public int Id { get; set; }
        public string Iso { get; set; }
        public string Name { get; set; }
        public string NiceName { get; set; }
        public string Iso3 { get; set; }
        public Nullable<int> NumCode { get; set; }
        public int PhoneCode { get; set; }

        public virtual ICollection<Competition> Competitions { get; set; }
        public virtual ICollection<User> Users { get; set; }
    }
}
