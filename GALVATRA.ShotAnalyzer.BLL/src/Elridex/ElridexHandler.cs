/*
 * Registers four named window messages, finds the server window and announces this program's main
 * window to it, then withdraws that announcement on disposal. ElridexMsg keeps the message ids in
 * static fields, so every instance sees the same ids, and they stay 0 until
 * registerElridexMessages has run. Both Register_Elridex overloads call it before sending
 * anything. A registration sends the register id with the mode as wParam and the main window
 * handle as lParam: mode 3 registers and mode 0 unregisters. GetPoint turns a packed lParam into
 * two coordinates.
 */
using System;
using GALVATRA.ShotAnalyzer.BE;


namespace GALVATRA.ShotAnalyzer.BLL.Elridex
{
    /// <summary>
    /// Holds the registered window message ids used to exchange messages with the ELRIDEX window.
    /// </summary>
    public class ElridexMsg
    {
        /// <summary>
        /// Values run from 1 to 5; Reasonpoint and Reasonstop are aliases with the values 1 and 4,
        /// so they compare equal to StartAiming and StopAiming.
        /// </summary>
        public enum SignalReason : ushort
        {
            StartAiming = 1,
            StartInterval = 2,
            StopInterval = 3,
            StopAiming = 4,
            StopSession = 5,
            // Namen, unter denen das Hauptfenster Start und Ende des Zielens liest
            Reasonpoint = StartAiming,
            Reasonstop = StopAiming
        }

        private static UInt32 msgPoint;
        private static UInt32 msgRegister;
        private static UInt32 msgShot;
        private static UInt32 msgState;

        public UInt32 State
        {
            get { return msgState; }
        }

        public UInt32 Register
        {
            get { return msgRegister; }
        }

        public UInt32 Point
        {
            get { return msgPoint; }
        }

        public UInt32 Shot
        {
            get { return msgShot; }
        }

        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so both
        /// sides agree on the ids without exchanging them.
        /// </summary>
        public void registerElridexMessages()
        {
            msgRegister = NativeMethods.RegisterWindowMessage("ELRIDEX:REGISTER");
            msgState = NativeMethods.RegisterWindowMessage("ELRIDEX:STATE");
            msgPoint = NativeMethods.RegisterWindowMessage("ELRIDEX:POINT");
            msgShot = NativeMethods.RegisterWindowMessage("ELRIDEX:SHOT");
        }

        /// <summary>
        /// Returns Zero when mode is 0 or less, when no window matches the class and title, or when
        /// the window answers the register message with zero; otherwise returns the found window
        /// handle.
        /// </summary>
        public IntPtr register(IntPtr hwnd, string wndClass, string wndTitle, int mode)
        {
            IntPtr hwndServer = IntPtr.Zero;

            if (mode > 0)
            {
                hwndServer = NativeMethods.FindWindow(wndClass, wndTitle);

                if (hwndServer != IntPtr.Zero)
                {
                    IntPtr ok = NativeMethods.SendMessage(hwndServer, msgRegister, mode, hwnd);

                    if (ok == IntPtr.Zero)
                    {
                        return IntPtr.Zero;
                    }
                }
            }

            return hwndServer;
        }

        /// <summary>
        /// When mode is 0 or less, or the handle is zero, nothing is sent and elridexHwd is returned
        /// as given.
        /// </summary>
        public IntPtr registerElridex(IntPtr hwnd, IntPtr elridexHwd, int mode)
        {
            if (mode > 0 && elridexHwd != IntPtr.Zero)
            {
                // A zero reply counts as refusal, so the caller gets Zero and not the handle it
                // passed.
                IntPtr ok = NativeMethods.SendMessage(elridexHwd, msgRegister, mode, hwnd);

                if (ok == IntPtr.Zero)
                {
                    return IntPtr.Zero;
                }
            }

            return elridexHwd;
        }

        /// <summary>
        /// Sends the register id with mode 0; nothing is sent when the own handle is zero.
        /// </summary>
        public void unregister(IntPtr hwnd, IntPtr hwndServer)
        {
            if (hwnd != IntPtr.Zero)
                NativeMethods.SendMessage(hwndServer, msgRegister, 0, hwnd);
        }

    }

    public class ElridexHandler : IDisposable
    {
        private IntPtr hwndServer;
        public ElridexMsg ElridexMsg { get; set; }
        private IntPtr hwndMainWindow;

        public ElridexHandler(IntPtr handle)
        {
            hwndMainWindow = handle;
        }

        /// <summary>
        /// The cast to Int16 keeps the sign, so a low word of 0xFF38 becomes -200, not 65336.
        /// </summary>
        private static Int16 LowWord(UInt32 value)
        {
            return (Int16)(value & 0xffff);
        }

        private static Int16 HighWord(UInt32 value)
        {
            return (Int16)(value >> 16);
        }

        /// <summary>
        /// x comes from the low 16 bits and y from the high 16 bits, each divided by 20; lParam
        /// 0x00C8FF38 gives {-10.0, 10.0}.
        /// </summary>
        public double[] GetPoint(IntPtr lParam)
        {
            return new double[] { LowWord((uint)lParam) / 20.0, HighWord((uint)lParam) / 20.0 };
        }

        public IntPtr Register_Elridex()
        {
            if (ElridexMsg == null)
                ElridexMsg = new ElridexMsg();

            ElridexMsg.registerElridexMessages();

            // First tries a window of the fixed class with any title, because FindWindow ignores a
            // null title.
            hwndServer = ElridexMsg.register(hwndMainWindow, "SCATTPRO_SDI_FRAME", null, 3);
            if (hwndServer == IntPtr.Zero)
            {
                var captions = EnumDesktopWindows.GetDesktopWindowsCaptions();

                foreach (var caption in captions)
                {
                    // Only the first caption that contains either text is tried; if that window
                    // refuses, the loop has already ended and Zero is returned.
                    if (caption.IndexOf("ELRIDEX Professional") != -1 || caption.IndexOf("ELRIDEX Basic") != -1)
                    {
                        hwndServer = ElridexMsg.register(hwndMainWindow, null, caption, 3);
                        break;
                    }
                }

                if (hwndServer == IntPtr.Zero)
                {
                    return IntPtr.Zero;
                }
            }
            return hwndServer;
        }

        /// <summary>
        /// Skips the window search and sends directly to the handle stored in item; true means that
        /// window accepted mode 3.
        /// </summary>
        public bool Register_Elridex(ElridexUsingItem item)
        {
            if (ElridexMsg == null)
                ElridexMsg = new ElridexMsg();

            ElridexMsg.registerElridexMessages();

            hwndServer = ElridexMsg.registerElridex(hwndMainWindow, (IntPtr)item.MainWindowHandle, 3);

            return hwndServer != IntPtr.Zero;
        }

        private void unregister()
        {
            if (hwndServer != IntPtr.Zero)
            {
                ElridexMsg.unregister(hwndMainWindow, hwndServer);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// hwndServer only becomes non-zero in Register_Elridex, after ElridexMsg has been created,
        /// so unregister has its message ids when it runs here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                unregister();
            }
        }
    }
}
