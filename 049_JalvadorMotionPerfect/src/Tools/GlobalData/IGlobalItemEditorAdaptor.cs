using System;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// Responsible for providing functionality for the various global data editors.
    /// The implementors of this interface will differ depending on the underlying
    /// data type (global data types, variables or tags).
    /// </summary>
    /// <remarks>
    /// This is making quite powerful and generic, which I'm sure will come back to bite us,
    /// but, for now, will work.
    /// Note that this acts as the ILatestActiveDescendant - we need to have all the different
    /// adaptors registered as descendants, then update the currently active one when the user
    /// changes modes.
    /// </remarks>
    internal interface IGlobalItemEditorAdaptor : IQuickFindTarget, IDisposable, INavigator<IGlobalItem>
    {
        /// <summary>
        /// Switches the editor view and returns whether it changed.
        /// </summary>
        bool ToggleMode();

        bool CanCut { get; }
        void Cut();

        bool CanCopy { get; }
        void Copy();

        bool CanPaste { get; }
        void Paste();

        bool CanUndo { get; }
        void Undo();

        bool CanRedo { get; }
        void Redo();

        /// <summary>
        /// Each Can property gates the action that follows it.
        /// </summary>
        bool CanSave { get; }

        bool CanAdd { get; }
        void Add(object sender);

        bool CanDelete { get; }
        void Delete(object sender);

        bool CanImportGlobalItems { get; }
        void ImportGlobalItems(object sender);
        /// <summary>
        /// Export has no Can flag.
        /// </summary>
        void ExportGlobalItems(object sender);

        bool IsModified { get; }

        /// <summary>
        /// Writes the edited items; IsModified reports unsaved changes.
        /// </summary>
        void SaveContents();
    }
}
