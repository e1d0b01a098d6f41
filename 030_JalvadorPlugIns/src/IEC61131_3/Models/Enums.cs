/*
 * Enums for program unit kinds, access mode, languages, online state, member kinds, breakpoint
 * events and folder item kinds, plus one integer constant per language.
 */
namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public enum POUType
    {
        Main,
        SubProgram,
        UDFB,
        Action,
        /// <summary>The views' name for a main program.</summary>
        Program = Main
    }

    public enum Mode
    {
        Read,
        Write,
        ReadWrite
    }
    public enum POULanguage
    {
        ST,
        LD,
        FBD,
        SFC,
        IL,
        FFLD
    }

    /// <summary>
    /// Holds one constant for each POULanguage member. Only ST has the value 1; all the others are
    /// 0.
    /// </summary>
    static class POULanguage_CodeBaseLine
    {
        internal const int ST = 1;
        internal const int LD = 0;
        internal const int FBD = 0;
        internal const int SFC = 0;
        internal const int IL = 0;
        internal const int FFLD = 0;
    }

    /// <summary>
    /// Values are numbered from 0 in declaration order, so inserting or reordering members changes
    /// any stored or compared number.
    /// </summary>
    public enum OState
    {
        Disconnected,
        Connecting,
        NoApp,
        CommErr,
        Unknown,
        Run,
        OtherApp,
        BadVersion,
        Stop,
        Step,
        NoProject
    }

    public enum DetailedTypeInfoChild
    {
        Input,
        Output,
        Private,
        Public,
        Bit,
        INOUT,
        /// <summary>The views' names: an input parameter, a block's local (private) member.</summary>
        IN = Input,
        Local = Private
    }
    public enum BreakpointEvent
    {
        Add,
        Remove,
        Enable,
        Hit
    }

    public enum VirtualFolderItemType
    {
        Root,
        GlobaDefine,
        Variables,
        Item,
        UserFolder,
        FolderSubPrograms,
        FolderUDFBs,
        FolderDataTypes,
        FolderRecipes,
        FolderSpyLists,
        /// <summary>A plain folder that holds items of any kind (this build's own).</summary>
        Folder,
    }
}
