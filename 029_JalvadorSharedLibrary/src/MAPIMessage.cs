using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A mail message handed to the user's mail program through Simple MAPI (MAPISendMail), which
    /// shows it for the user to address and send. A failure throws with the MAPI error text.
    /// </summary>
    public class MAPIMessage
    {
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;
        private const int MAPI_TO = 1;

        private readonly List<string> _attachments = new List<string>();
        private readonly List<string> _recipientsTo = new List<string>();

        public string Subject { get; set; }

        public string Body { get; set; }

        public void AddAttachment(string fileName)
        {
            _attachments.Add(fileName);
        }

        public void AddRecepientTO(string address)
        {
            _recipientsTo.Add(address);
        }

        public void Send()
        {
            int fileDescSize = Marshal.SizeOf(typeof(MapiFileDesc));
            IntPtr files = _attachments.Count > 0 ? Marshal.AllocHGlobal(fileDescSize * _attachments.Count) : IntPtr.Zero;
            int recipDescSize = Marshal.SizeOf(typeof(MapiRecipDesc));
            IntPtr recips = _recipientsTo.Count > 0 ? Marshal.AllocHGlobal(recipDescSize * _recipientsTo.Count) : IntPtr.Zero;
            try
            {
                for (int i = 0; i < _recipientsTo.Count; i++)
                {
                    var desc = new MapiRecipDesc { recipClass = MAPI_TO, name = _recipientsTo[i], address = "SMTP:" + _recipientsTo[i] };
                    Marshal.StructureToPtr(desc, recips + i * recipDescSize, false);
                }

                for (int i = 0; i < _attachments.Count; i++)
                {
                    var desc = new MapiFileDesc { position = -1, path = _attachments[i], name = Path.GetFileName(_attachments[i]) };
                    Marshal.StructureToPtr(desc, files + i * fileDescSize, false);
                }

                var message = new MapiMessageData
                {
                    subject = Subject,
                    noteText = Body,
                    recipCount = _recipientsTo.Count,
                    recips = recips,
                    fileCount = _attachments.Count,
                    files = files
                };

                int error = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                // 0 is success and 1 the user closing the mail without sending it.
                if (error > 1)
                {
                    string text = Properties.MAPIErrors.ResourceManager.GetString("MAPIError" + error) ?? error.ToString();
                    throw new ApplicationException(string.Format(Properties.MAPIErrors.StrFormatMAPIError, text));
                }
            }
            finally
            {
                for (int i = 0; i < _attachments.Count; i++)
                {
                    Marshal.DestroyStructure(files + i * fileDescSize, typeof(MapiFileDesc));
                }

                if (files != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(files);
                }

                for (int i = 0; i < _recipientsTo.Count; i++)
                {
                    Marshal.DestroyStructure(recips + i * recipDescSize, typeof(MapiRecipDesc));
                }

                if (recips != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(recips);
                }
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessageData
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
        private struct MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessageData message, int flags, int reserved);
    }
}
