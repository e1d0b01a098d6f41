namespace Jalvador.SharedLibrary
{
    using Jalvador.CommunicationsLibrary;
    using System.Collections.Generic;

    /// <summary>
    /// Extension methods to ProgramType_t properties and capabilities
    /// </summary>
    public static class ProgramTypeExtensions
    {
        #region Public methods

        /// <summary>
        /// Checks if a program type is an executable type which should appear in the explorer tree and may be opened and/or executed
        /// </summary>
        /// <param name="type">The type which may be checked for being editable</param>
        /// <returns>True if the type is editable, false otherwise</returns>
        public static bool IsExecutableType(this ProgramType_t type)
        {
            // Every flag check maps the type through TypeToIndex first, so out-of-range enum
            // values read the Error_Type entry and report false.
            return s_ProgramTypeFlags[TypeToIndex(type)].HasFlag(ProgramTypeFlag.Executable);
        }

        /// <summary>
        /// Checks if a program type is an runnable type which should appear in the explorer tree and may be executed
        /// </summary>
        /// <param name="type">The type which may be checked for being runnable</param>
        /// <returns>True if the type is runnable, false otherwise</returns>
        public static bool IsRunnableType(this ProgramType_t type)
        {
            return s_ProgramTypeFlags[TypeToIndex(type)].HasFlag(ProgramTypeFlag.Runnable);
        }
        
        /// <summary>
        /// Checks if a program type is an runnable type which can autorun
        /// </summary>
        /// <param name="type">The type which may be checked for being autorunnable</param>
        /// <returns>True if the type is autorunnable, false otherwise</returns>
        public static bool IsAutoRunnableType(this ProgramType_t type)
        {
            return s_ProgramTypeFlags[TypeToIndex(type)].HasFlag(ProgramTypeFlag.CanAutorun);
        }

        /// <summary>
        /// Checks if a program type is an editable type which should appear in the explorer tree and may be opened for editing
        /// </summary>
        /// <param name="type">The type which may be checked for being editable</param>
        /// <returns>True if the type is editable, false otherwise</returns>
        public static bool IsEditableType(this ProgramType_t type)
        {
            return s_ProgramTypeFlags[TypeToIndex(type)].HasFlag(ProgramTypeFlag.Editable);
        }

        /// <summary>
        /// Checks if a program type is an encrypted type
        /// </summary>
        /// <param name="type">The type which may be checked for being encrypted</param>
        /// <returns>True if the type is encrypted, false otherwise</returns>
        public static bool IsEncrypted(this ProgramType_t type)
        {
            return s_ProgramTypeFlags[TypeToIndex(type)].HasFlag(ProgramTypeFlag.Encrypted);
        }

        /// <summary>
        /// Checks if a program type is one of the supported Jalvador program types
        /// </summary>
        /// <param name="type">The type which may be checked for being supported</param>
        /// <returns>True if the type is supported, false otherwise</returns>
        public static bool IsSupportedType(this ProgramType_t type)
        {
            return s_ProgramTypeFlags[TypeToIndex(type)].HasFlag(ProgramTypeFlag.Supported);
        }

        /// <summary>
        /// Checks if a program type is supported as a Jalvador project item
        /// </summary>
        /// <param name="type">The type which may be checked for support</param>
        /// <returns>True if the type is supported as a project item, false otherwise</returns>
        public static bool IsProjectItemType(this ProgramType_t type)
        {
            return s_ProgramTypeFlags[TypeToIndex(type)].HasFlag(ProgramTypeFlag.Project);
        }

        /// <summary>
        /// Checks if a program type is supported as a Jalvador Robot item
        /// </summary>
        /// <param name="type">The type which may be checked for support</param>
        /// <returns>True if the type is supported as a robot item, false otherwise</returns>
        public static bool IsRobotType(this ProgramType_t type)
        {
            return s_ProgramTypeFlags[TypeToIndex(type)].HasFlag(ProgramTypeFlag.Robot);
        }

        /// <summary>
        /// Checks if a program type is a Jalvador internal type which should never appear in the explorer tree
        /// </summary>
        /// <param name="type">The type which may be checked being internal</param>
        /// <returns>True if the type is internal, false otherwise</returns>
        public static bool IsHiddenType(this ProgramType_t type)
        {
            return s_ProgramTypeFlags[TypeToIndex(type)].HasFlag(ProgramTypeFlag.Hidden);
        }

        /// <summary>
        /// Checks if a program type is a text-based Type
        /// </summary>
        /// <param name="type">The type check</param>
        /// <returns>True if the type is text-based, false otherwise</returns>
        public static bool IsTextType(this ProgramType_t type)
        {
            return s_ProgramTypeFlags[TypeToIndex(type)].HasFlag(ProgramTypeFlag.TextContent);
        }

        /// <summary>
        /// Checks if a program type is a Basic Type
        /// </summary>
        /// <param name="type">The type check</param>
        /// <returns>True if the type is Basic-based, false otherwise</returns>
        public static bool IsBasicType(this ProgramType_t type)
        {
            return s_ProgramTypeFlags[TypeToIndex(type)].HasFlag(ProgramTypeFlag.Basic);
        }

        /// <summary>
        /// Checks if a program type is a Library Type
        /// </summary>
        /// <param name="type">The type check</param>
        /// <returns>True if the type is a library, false otherwise</returns>
        public static bool IsLibraryType(this ProgramType_t type)
        {
            return s_ProgramTypeFlags[TypeToIndex(type)].HasFlag(ProgramTypeFlag.Library);
        }

        /// <summary>
        /// Checks if a program is a GUI program
        /// </summary>
        /// <param name="type">The type which may be checked for being an GUI program</param>
        /// <returns>True if the program is a GUI program, false otherwise</returns>
        public static bool IsHMIType(this ProgramType_t type)
        {
            return type == ProgramType_t.Hmi_File || type == ProgramType_t.Hmi_Lib;
        }

        /// <summary>
        /// Index the flags by converting any unknown type to Error_Type
        /// </summary>
        static int TypeToIndex(ProgramType_t type)
        {
            // Any value below zero or above Error_Type is folded onto Error_Type. This means
            // s_ProgramTypeFlags must hold one entry per enum value up to and including
            // Error_Type, in enum order.
            return (int)type < 0 || (int)type > (int)ProgramType_t.Error_Type ? (int)ProgramType_t.Error_Type : (int)type;
        }

        /// <summary>
        /// Searches the list in order and returns the first extension listed for the type. For
        /// Project_File that is ".project", not ".mpv3prj" or ".prj". A type with no entry gives an
        /// empty string.
        /// </summary>
        public static string GetFileExtension(this ProgramType_t programType)

        {
            foreach (KeyValuePair<ProgramType_t, string> pair in _fileExtensionMap)
            {
                if (pair.Key == programType)
                    return pair.Value;
            }

            return string.Empty;
        }

        public static bool IsSupportedFileExtension(this string fileExtension)
        {
            if (string.IsNullOrEmpty(fileExtension))
                return false;

            // The map holds lower-case extensions with a leading dot, so the input must include
            // the dot. Only the letter case is normalised here.
            string extensionToLower = fileExtension.ToLower();
            foreach (KeyValuePair<ProgramType_t, string> pair in _fileExtensionMap)
            {
                if (pair.Value == extensionToLower)
                    return true;
            }

            return false;
        }

        public static ProgramType_t GetProgramTypeFromExtension(this string fileExtension)
        {
            if (string.IsNullOrEmpty(fileExtension))
                return ProgramType_t.Error_Type;

            // ".txt" and ".tmp" are each listed for two types, and the first match wins. ".txt"
            // therefore resolves to Macro_File, never Robot_Program, and ".tmp" resolves to
            // Temp_File, never Core_File.
            string extensionToLower = fileExtension.ToLower();
            foreach (KeyValuePair<ProgramType_t, string> pair in _fileExtensionMap)
            {
                if (pair.Value == extensionToLower)
                    return pair.Key;
            }

            // Null, empty and unknown extensions all give Error_Type, the same value TypeToIndex
            // uses for out-of-range types.
            return ProgramType_t.Error_Type;
        }

        #endregion

        #region Flag tables
        /// <summary>
        /// Combinations of flags, indexed by their ProgramType_t enum value and used by the extension methods.
        /// </summary>
        static ProgramTypeFlag[] s_ProgramTypeFlags =
        {
                ProgramTypeFlag.Editable | ProgramTypeFlag.Project | ProgramTypeFlag.CanAutorun | ProgramTypeFlag.Basic,
                ProgramTypeFlag.Encrypted | ProgramTypeFlag.Project | ProgramTypeFlag.CanAutorun | ProgramTypeFlag.Basic,
                ProgramTypeFlag.TextContent,
                ProgramTypeFlag.Editable | ProgramTypeFlag.Project,
                ProgramTypeFlag.Project | ProgramTypeFlag.CanAutorun,
                0,
                ProgramTypeFlag.TextContent,
                ProgramTypeFlag.Hidden,
                ProgramTypeFlag.Supported,
                ProgramTypeFlag.Editable | ProgramTypeFlag.Project | ProgramTypeFlag.Runnable | ProgramTypeFlag.Basic,
                ProgramTypeFlag.Project | ProgramTypeFlag.Library,
                ProgramTypeFlag.Project,
                ProgramTypeFlag.Executable | ProgramTypeFlag.Editable | ProgramTypeFlag.Project | ProgramTypeFlag.Basic | ProgramTypeFlag.Library,
                ProgramTypeFlag.Executable | ProgramTypeFlag.Encrypted | ProgramTypeFlag.Project | ProgramTypeFlag.Basic | ProgramTypeFlag.Library,
                ProgramTypeFlag.Project | ProgramTypeFlag.Library,
                ProgramTypeFlag.TextContent,
                ProgramTypeFlag.Editable | ProgramTypeFlag.Project | ProgramTypeFlag.Runnable | ProgramTypeFlag.Robot | ProgramTypeFlag.Basic,
                ProgramTypeFlag.Editable | ProgramTypeFlag.Project | ProgramTypeFlag.Runnable | ProgramTypeFlag.Robot | ProgramTypeFlag.Basic,
                ProgramTypeFlag.TextContent,
                ProgramTypeFlag.Executable | ProgramTypeFlag.Editable | ProgramTypeFlag.Project | ProgramTypeFlag.Robot | ProgramTypeFlag.Basic | ProgramTypeFlag.Library,
                ProgramTypeFlag.Executable | ProgramTypeFlag.Editable | ProgramTypeFlag.Project | ProgramTypeFlag.Robot | ProgramTypeFlag.Basic | ProgramTypeFlag.Library,
                ProgramTypeFlag.Project,
                ProgramTypeFlag.Project,
                ProgramTypeFlag.Executable | ProgramTypeFlag.Editable | ProgramTypeFlag.Project | ProgramTypeFlag.Basic | ProgramTypeFlag.Library,
                ProgramTypeFlag.Executable | ProgramTypeFlag.Encrypted | ProgramTypeFlag.Project | ProgramTypeFlag.Basic | ProgramTypeFlag.Library,
                ProgramTypeFlag.Encrypted | ProgramTypeFlag.Project | ProgramTypeFlag.CanAutorun,
                0                                                                                                                        // Error_Type
        };
        #endregion

        #region Types - private

        /// <summary>
        /// Project, Runnable and CanAutorun are not single bits, and HasFlag needs every bit of the
        /// tested value to be set. Project (17) also carries Supported (1), so every Project entry
        /// reports IsSupportedType true. Runnable (34) carries Executable (2). CanAutorun (98)
        /// carries all of Runnable's bits, so CanAutorun entries also report IsRunnableType and
        /// IsExecutableType true.
        /// </summary>
        [System.Flags]
        enum ProgramTypeFlag : ushort
        {
            Supported = 0x0001,
            Executable = 0x0002,
            Editable = 0x0004,
            Encrypted = 0x0008,
            Project = 17,
            Runnable = 34,
            CanAutorun = 98,
            Hidden = 0x0080,
            TextContent = 0x0100,
            Robot = 0x0200,
            Basic = 0x0400,
            Library = 0x0800,
        }
        #endregion
        #region Constants

        /// <summary>
        /// Order matters: GetFileExtension and GetProgramTypeFromExtension both return the first
        /// match. Values must stay lower case with a leading dot, because lookups lower-case their
        /// input before comparing.
        /// </summary>
        private static List<KeyValuePair<ProgramType_t, string>> _fileExtensionMap = new List<KeyValuePair<ProgramType_t, string>>
        {
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Basic, ".bas"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Encrypted_Basic_Binary, ".enc"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Encrypted_Basic_Lib, ".ebl"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Gcode, ".gcode"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Macro_File, ".txt"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.IEC_File, ".iec"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Config_File, ".fifo"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Temp_File, ".tmp"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Project_File, ".project"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Project_File, ".mpv3prj"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Project_File, ".prj"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Compiled_Basic_Binary, ".bin"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Variable_Map, ".mcc"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.IEC_Library, ".ieclib"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.IEC_Library, ".iel"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Hmi_File, ".hmi"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Basic_Lib, ".bal"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Hmi_Lib, ".hmilib"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Core_File, ".tmp"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Robot_Basic, ".rob"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Robot_Script, ".rbs"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Robot_Program, ".txt"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Robot_Lib, ".roblib"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Robot_Script_Lib, ".rbslib"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Recipe_File, ".recp"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Alarm_File, ".alrm"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.RtLib, ".rtblib"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Encrypted_Rt_Lib, ".ertblib"),
            new KeyValuePair<ProgramType_t, string>(ProgramType_t.Encrypted_Iec_File, ".eiec"),
        };
        #endregion
    }
} // namespace Jalvador.SharedLibrary
