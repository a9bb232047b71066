/*
 * Directed friendship from UserId to FriendUserId. Each side has its own mapped User navigation.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE
{
    public class Friend
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public long FriendUserId { get; set; }
        public System.DateTimeOffset Created { get; set; }
        public virtual User FriendUser { get; set; }
        public virtual User User { get; set; }
    }
}
