/*
 * Lazily created singleton whose ClientId is a random GUID made once, on first access to Instance,
 * and unchanged for the rest of the process.
 */
using System;

namespace GALVATRA.CompetitionSystem.BLL.Util
{
    public class GloblaCompetitionSystemSettings
    {
        GloblaCompetitionSystemSettings()
        {
            ClientId = Guid.NewGuid();
        }

        static GloblaCompetitionSystemSettings mInstance;

        public static GloblaCompetitionSystemSettings Instance => mInstance ?? (mInstance = new GloblaCompetitionSystemSettings());

        public Guid ClientId { get; private set; }
    }
}
