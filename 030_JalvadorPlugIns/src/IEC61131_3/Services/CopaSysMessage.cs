// The window messages and notification codes that the IEC engine's project database (DBSrv, see
// stubs/DBSrv) sends to the message window of each connected client. The values are this build's
// own: they only tell the notifications apart.
namespace Jalvador.PlugIns.IEC61131_3.Services
{
    /// <summary>
    /// Messages of the project database: EV_PRGSRV_NOTIFICATION carries one of the notification
    /// codes below in wParam and the ID of the object concerned in lParam.
    /// </summary>
    public static class CopaSysMessage
    {
        /// <summary>
        /// Window messages (this build's own values, above WM_USER)
        /// </summary>
        public enum EventsCode : uint
        {
            EV_PRGSRV_NOTIFICATION = 0x0630,
        }

        /// <summary>
        /// Changes of programs, variables, types and groups
        /// </summary>
        public enum ProgramSrvNotificationCode : uint
        {
            PRGSRV_PROGADDED = 1,
            PRGSRV_DELPROG,
            PRGSRV_PROGRENAMED,
            PRGSRV_DIDENDMOVING,
            PRGSRV_DIDVARCHANGE,
            PRGSRV_DIDCHANGE,
            PRGSRV_VAREND,
            PRGSRV_VARMOVED,
            PRGSRV_VARADDED,
            PRGSRV_VARNAME,
            PRGSRV_VARREMOVED,
            PRGSRV_VARCHANGE,
            PRGSRV_VARBEGIN,
            PRGSRV_TYPEADDED,
            PRGSRV_TYPEREMOVED,
            PRGSRV_TYPENAME,
            PRGSRV_TYPECHANGE,
            PRGSRV_GRPADDED,
            PRGSRV_GRPREMOVED,
            PRGSRV_GRPRENAMED,
            PRGSRV_GRPCHANGE,
            PRGSRV_GRPMOVED,
            PRGSRV_REQLIB,
        }

        /// <summary>
        /// Changes of the files of the project folder
        /// </summary>
        public enum FileSrvNotificationCode : uint
        {
            PRGSRV_FILEADDED = 0x40,
            PRGSRV_FILEREMOVED,
            PRGSRV_FILENAME,
            PRGSRV_FILECHANGE,
        }

        /// <summary>
        /// Changes of the comment language and of extended properties
        /// </summary>
        public enum XmlPropertiesSrvCode : uint
        {
            PRGSRV_LANGUAGECHANGE = 0x80,
            PRGSRV_PROPCHANGE,
        }
    }
}
