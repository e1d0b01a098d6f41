/*
 * Defines the internal contract for a local-variables editor: editing, save and reference-search
 * operations each paired with a Can query property, plus instance data, a mode toggle, runtime
 * value refresh, selecting a variable by name and a bindings display switch, with disposal.
 */
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    internal interface ILocalVariablesEditorAdaptor : IDisposable
    {
        InstanceInfo InstanceData { get; set; }

        /// <summary>
        /// Toggles the editor mode
        /// </summary>
        /// <returns>True if the mode changed, false if not</returns>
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

        bool CanDelete { get; }

        void Delete();


        bool CanInsert { get; }

        void Insert();

        bool CanSave { get; }

        bool IsModified { get; }

        /// <summary>
        /// Unlike the item view's SaveContents, this takes no cancel argument.
        /// </summary>
        void SaveContents();

        bool CanFindAllReferences { get; }

        void FindAllReferences();

        void UpdateRuntimeValues(IToolValueConverter currentValuePresenter, bool forceNotifyRuntimeValueChanged);

        bool Select(string variable);

        bool CanShowBindings { get; }

        bool ShowBindings { get; set; }
    }
}
