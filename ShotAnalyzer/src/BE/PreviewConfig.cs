/*
 * Holds the serializable on/off switch for the preview, with a version that new objects set to the
 * current one; ExtendProperties changes nothing.
 */
using System;

namespace ShotAnalyzer.BE
{
    [Serializable]
    public class PreviewConfig
    {
        public static int Version100 = 100;
        public static int ActualVersion = 100;

        public PreviewConfig()
        {
            Version = PreviewConfig.ActualVersion;
            IsActive = false;
        }

        public int Version { get; set; }

        public bool IsActive { get; set; }

        public void ExtendProperties()
        {
        }
    }
}
