/*
 * Carries a single integer interface version number.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.BE.ViewModel
{
    public class InterfaceVersionModel
    {
        public int Version { get; set; }
    }
}
