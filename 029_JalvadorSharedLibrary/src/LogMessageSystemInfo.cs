using System;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Contains System Information stored with the log
  /// </summary>
  [Flags]
  public enum LogMessageSystemInfo
  {
    /// <summary>
    /// Bit flags choosing which sections of system information are stored with a log. Combine
    /// values with bitwise OR.
    /// </summary>
    None                    = 0,
    ConnectionInfo          = 1,
    DisplayInfo             = 2,
    GraphicsCard            = 4,
    LoadedModules           = 8,
    PluginInfo              = 16,
    ProcessInfo             = 32,
    SkinInfo                = 64,
    EnvironmentVariables    = 128,
    CPUInfo                 = 256,
    MemoryInfo              = 512,
    /// <summary>
    /// The highest bit in use is 1024. A new flag should take the next power of two, 2048.
    /// </summary>
    RegionInfo              = 1024,
    SystemStack             = 2048,
    /// <summary>
    /// A rule of the program's own data was broken: no system information is stored.
    /// </summary>
    BusinessLogic           = None,
    /// <summary>
    /// Every section; AllNonSensitive leaves out the environment variables, which may hold
    /// private data.
    /// </summary>
    All                     = 2047,
    AllNonSensitive         = All & ~EnvironmentVariables,
    /// <summary>
    /// The IEC plug-in's names for storing no system information.
    /// </summary>
    Default                 = None,
    ERROR                   = None,
    /// <summary>
    /// The IEC plug-in's names: every section for an error anywhere in the program, none when
    /// the failing part is not known.
    /// </summary>
    EntireApplication       = All,
    ApplicationUnknown      = None
  }
}
