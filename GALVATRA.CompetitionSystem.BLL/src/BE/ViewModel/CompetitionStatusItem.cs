/*
 * Pairs a CompetitionStatusType value with a name string.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class CompetitionStatusItem
    {
        public Enum.CompetitionStatusType Status { get; set; }

        public string Name { get; set; }
    }
}
