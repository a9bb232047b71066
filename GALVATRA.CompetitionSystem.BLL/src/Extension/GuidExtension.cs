/*
 * Renders a Guid as 32 lowercase hex digits with no hyphens or braces ("N" format).
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.Extension
{
    public static class GuidExtension
    {
        public static string ToHex(this Guid id)
        {
            return id.ToString("N");
        }
    }
}
