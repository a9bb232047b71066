using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GALVATRA.ShotAnalyzer.BLL.Registration
{
    /// <summary>
    /// Öffnet eine neue Mail im Standard-Mailprogramm (Simple MAPI, MAPI32.DLL) mit Empfänger,
    /// Betreff und Text; der Benutzer schickt sie selbst ab.
    /// Ohne Mailprogramm (oder ohne MAPI32.DLL) wirft SendMailPopup, die Aufrufer werten das als Fehlschlag.
    /// </summary>
    public class MAPI
    {
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;
        private const int MAPI_TO = 1;
        private const int MAPI_USER_ABORT = 1;

        private readonly List<MapiRecipDesc> m_recipients = new List<MapiRecipDesc>();

        public void AddRecipientTo(string email)
        {
            m_recipients.Add(new MapiRecipDesc() { recipClass = MAPI_TO, name = email });
        }

        public int SendMailPopup(string strTo, string strSubject, string strBody)
        {
            if (!m_recipients.Exists(r => r.name == strTo))
            {
                AddRecipientTo(strTo);
            }

            int size = Marshal.SizeOf(typeof(MapiRecipDesc));
            IntPtr recips = Marshal.AllocHGlobal(size * m_recipients.Count);
            try
            {
                for (int i = 0; i < m_recipients.Count; i++)
                {
                    Marshal.StructureToPtr(m_recipients[i], new IntPtr(recips.ToInt64() + i * size), false);
                }

                MapiMessage msg = new MapiMessage() { subject = strSubject, noteText = strBody, recipCount = m_recipients.Count, recips = recips };
                int error = MAPISendMail(IntPtr.Zero, IntPtr.Zero, msg, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                if (error > MAPI_USER_ABORT)
                {
                    throw new InvalidOperationException("MAPISendMail: " + error);
                }
                return error;
            }
            finally
            {
                for (int i = 0; i < m_recipients.Count; i++)
                {
                    Marshal.DestroyStructure(new IntPtr(recips.ToInt64() + i * size), typeof(MapiRecipDesc));
                }
                Marshal.FreeHGlobal(recips);
            }
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr sess, IntPtr hwnd, MapiMessage message, int flg, int rsv);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }
    }
}
