using System;
using System.Runtime.InteropServices;

namespace GALVATRA.ShotAnalyzer.Core
{
    /// <summary>
    /// Reads and switches the Windows screen saver, so it stays off while the program runs
    /// (user32 SystemParametersInfo).
    /// </summary>
    public static class ScreenSaver
    {
        private const int SPI_GETSCREENSAVEACTIVE = 0x0010;
        private const int SPI_SETSCREENSAVEACTIVE = 0x0011;
        private const int SPIF_SENDWININICHANGE = 0x0002;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(int uAction, int uParam, ref int lpvParam, int flags);

        public static bool GetScreenSaverActive()
        {
            int active = 0;
            SystemParametersInfo(SPI_GETSCREENSAVEACTIVE, 0, ref active, 0);
            return active != 0;
        }

        /// <param name="active">1 switches the screen saver on, 0 off.</param>
        public static void SetScreenSaverActive(int active)
        {
            int nullVar = 0;
            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, active, ref nullVar, SPIF_SENDWININICHANGE);
        }
    }
}
