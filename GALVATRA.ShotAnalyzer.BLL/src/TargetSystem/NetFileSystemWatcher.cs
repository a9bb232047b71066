using System;
using System.IO;
using System.Threading;

namespace GALVATRA.ShotAnalyzer.BLL.TargetSystem
{
    /// <summary>
    /// FileSystemWatcher für Verzeichnisse im Netz: bricht die Verbindung zur Freigabe ab (Error)
    /// oder ist das Verzeichnis weg, wird alle span geprüft und der Watcher neu gestartet, sobald
    /// das Verzeichnis wieder erreichbar ist.
    /// </summary>
    public class NetFileSystemWatcher : FileSystemWatcher
    {
        private readonly Timer mTimer;
        private volatile bool mLost;

        public NetFileSystemWatcher(TimeSpan span, string path, string filter)
            : base(path, filter)
        {
            Error += (sender, e) => mLost = true;
            mTimer = new Timer(CheckPath, null, span, span);
        }

        private void CheckPath(object state)
        {
            if (!Directory.Exists(Path))
            {
                mLost = true;
                return;
            }

            if (mLost)
            {
                mLost = false;
                EnableRaisingEvents = false;
                EnableRaisingEvents = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                mTimer.Dispose();

            base.Dispose(disposing);
        }
    }
}
