using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex
{
    /// <summary>
    /// user32-Aufrufe, mit denen der ElridexHandler das ELRIDEX-Fenster findet und ihm Nachrichten schickt.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern UInt32 RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(IntPtr hWnd, UInt32 msg, int wParam, IntPtr lParam);

        internal delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern bool EnumDesktopWindows(IntPtr hDesktop, EnumWindowsProc lpfn, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
    }

    /// <summary>
    /// Liefert die Titel der Fenster des aktuellen Desktops.
    /// </summary>
    internal static class EnumDesktopWindows
    {
        public static List<string> GetDesktopWindowsCaptions()
        {
            List<string> captions = new List<string>();
            NativeMethods.EnumDesktopWindows(IntPtr.Zero, (hWnd, lParam) =>
            {
                StringBuilder text = new StringBuilder(256);
                if (NativeMethods.GetWindowText(hWnd, text, text.Capacity) > 0)
                    captions.Add(text.ToString());
                return true;
            }, IntPtr.Zero);
            return captions;
        }
    }
}
