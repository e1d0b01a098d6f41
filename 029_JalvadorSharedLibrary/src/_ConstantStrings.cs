/// <summary>
/// A holding space for commonly reused constant strings within the JalvadorShredLibrary project
/// </summary>
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Common names given to project attached objects that get passed on the Citrus FlickEvent_NewScript_ParseText event
    /// </summary>
    public static class KnownProjectAttachedObjectNames
    {
        /// <summary>
        /// The value is a lookup key, not a display name, so changing it breaks every consumer that
        /// fetches the manager by this string.
        /// </summary>
        public const string MINOLIN_LIBRARY_MANAGER = "MinoLinLibraryManager_Name";
    }

    /// <summary>
    /// Common names given to ToolAction strings that get passed on the global ToolActionIn command.
    /// </summary>
    public static class KnownToolActions 
    {
        /// <summary>
        /// Compared as an exact string by receivers of ToolActionIn, so the spelling must match on
        /// both sides.
        /// </summary>
        public const string EnableAfterModal = "EnableAfterModal";
    }

    /// <summary>
    /// A defined list of known tool names in the current runtime
    /// </summary>
    public static class KnownToolNames
    {
        /// <summary>
        /// Each value identifies a tool window, so all values must stay distinct; renaming one
        /// orphans anything keyed by the old name.
        /// </summary>
        public const string KnownToolName_ToolBox = "tool_ToolBoxControl";
        public const string KnownToolName_Breakpoints = "tool_BreakpointsControl";
        public const string KnownToolName_Output = "tool_OutputWindow";
        public const string KnownToolName_Watch1 = "tool_WatchVariablesControl";
        /// <summary>
        /// The first watch window has no numeric suffix; later ones are numbered from 2.
        /// </summary>
        public const string KnownToolName_Watch2 = "tool_WatchVariablesControl_2";
        public const string KnownToolName_Watch3 = "tool_WatchVariablesControl_3";
        public const string KnownToolName_Watch4 = "tool_WatchVariablesControl_4";
        public const string KnownToolName_3DVisualization = "tool_Visualization3DToolControl";
    }
}
