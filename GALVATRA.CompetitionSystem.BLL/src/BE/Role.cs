/*
 * Names a role and holds the users assigned to it; the constructor starts Users as an empty set.
 */
using System;
using System.Collections.Generic;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class Role
    {
        public Role()
        {
            Users = new HashSet<User>();
        }
        public int Id { get; set; }

        public String Name { get; set; }

        public virtual ICollection<User> Users { get; set; }
    }
}
