/*
 * Declares a disposable editing surface with cut, copy, paste, undo and redo, each paired with a
 * Can property, plus save with cancellable events, quick find, and access to its view and main
 * window.
 */
namespace Jalvador.SharedLibrary
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    public interface IViewManipulator : IQuickFindTarget, IDisposable
    {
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
        bool IsModified { get; }
        bool CanSave { get; }
        void SaveContents(CancelEventArgs e);
        event EventHandler<CancelEventArgs> SavingContents;
        event EventHandler ContentsSaved;

        FrameworkElement View { get; set; }
        IMainWindow MainWindow { get; set; }
        object GetContents();
    }
}
