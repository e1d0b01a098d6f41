/*
 * Enumerates function identifiers, split at the value 100 into built-in and local-only groups.
 */
namespace Jalvador.HMI.Support
{
    enum LocalFunc
    {
        /// <summary>
        /// Unknown is 0, the enum default; the built-ins follow as 1 (STR) through 13 (ABS).
        /// </summary>
        Unknown,

        // STS built-in functions
        STR,
        VAL,
        LEN,
        CHR,
        ASC,
        INT,
        MID,
        LEFT,
        RIGHT,
        UCASE,
        LCASE,
        INSTR,
        ABS,

        /// <summary>
        /// Later members count up by one from this value, so a comparison against it separates the
        /// two groups.
        /// </summary>
        _LOCAL_ONLY_ = 100, // marks the border between STS built-in functions above and local-only functions below

        /// <summary>
        /// This member is 101; the last one, lcTime, is 128.
        /// </summary>
        lcUrpEnumProjects,
        lcUrpLoadProject,
        lcUrpSaveProject,
        lcUrpDeleteProject,
        lcUrpEnumPrograms,
        lcUrpLoadProgram,
        lcUrpSaveProgram,
        lcUrpDeleteProgram,
        lcEnumFolders,
        lcCreateFolder,
        lcDeleteFolder,
        lcEnumFiles,
        lcLoadFile,
        lcSaveFile,
        lcDeleteFile,
        lcFileReadText,
        lcFileWriteText,
        lcDisplayConnect,
        lcDisplayOptions,
        lcHijack,
        lcPages,

        lcStrElementCount,
        lcStrElement,
        lcHasProperty,
        lcHasFunction,
        lcHasType,
        lcDate,
        lcTime
    }
}
