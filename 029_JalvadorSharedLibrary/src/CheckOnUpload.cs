namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Chooses how a project is checked against the controller on upload.
    /// </summary>
    public enum CheckOnUpload
    {
        None,                       // Don't do anything                        MP 4.3 & 4.4
        /// <summary>
        /// This is the value the inline note marks as the default.
        /// </summary>
        CheckCRCAndSyncFromController, // Check CRC and warn                       Default - MP5
        CheckCRCAndDiscard,         // Check CRC and discard changes in project
        // the native program types' and the package loader's choices; nothing gives their numbers
        AutoUpload,                     // this build's own value
        DoNotAutoUploadButAskForUpload, // this build's own value
        LoadEncrypted,                  // this build's own value
        /// <summary>Another name the project side uses for None.</summary>
        DoNothing = None,
        /// <summary>The IEC plug-in's name for the default check.</summary>
        UploadCheck = CheckCRCAndSyncFromController
    }
}
