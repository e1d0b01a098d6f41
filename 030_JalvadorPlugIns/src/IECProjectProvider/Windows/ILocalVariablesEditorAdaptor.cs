/*
 * Adapts a local variables editor to a common command set. Each editing action (cut, copy, paste,
 * undo, redo, delete, insert) pairs with a Can query, alongside mode toggling, a modified flag and
 * saving.
 */
using System;



namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    internal interface ILocalVariablesEditorAdaptor : IDisposable
    {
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
        bool IsModified { get; }
        void SaveContents();
    }
}
