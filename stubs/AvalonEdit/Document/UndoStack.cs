// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Document): the undo/redo history of a document.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ICSharpCode.AvalonEdit.Document
{
    public interface IUndoableOperation
    {
        void Undo();
        void Redo();
    }

    public sealed class UndoStack : INotifyPropertyChanged
    {
        sealed class Group : IUndoableOperation
        {
            internal readonly List<IUndoableOperation> Operations = new List<IUndoableOperation>();

            public void Undo()
            {
                for (int i = Operations.Count - 1; i >= 0; i--)
                    Operations[i].Undo();
            }

            public void Redo()
            {
                foreach (IUndoableOperation op in Operations)
                    op.Redo();
            }
        }

        readonly List<IUndoableOperation> undo = new List<IUndoableOperation>();
        readonly List<IUndoableOperation> redo = new List<IUndoableOperation>();
        Group openGroup;
        int groupDepth;
        // operations the open group took over from the last undo entry (StartContinuedUndoGroup): 0 or 1
        int continuedCount;
        bool originalBeforeContinue;
        bool acceptChanges = true;
        // number of operations on the undo list when the document was last marked as the original file;
        // -1 when that state cannot be reached any more
        int originalPosition;

        public event PropertyChangedEventHandler PropertyChanged;

        internal UndoStack()
        {
        }

        internal bool CanUndo { get { return undo.Count > 0; } }
        internal bool CanRedo { get { return redo.Count > 0; } }
        /// <summary>False while an undo or redo runs: the changes it makes are not recorded.</summary>
        public bool AcceptChanges { get { return acceptChanges; } }
        internal bool IsOriginalFile { get { return originalPosition == undo.Count; } }

        /// <summary>The descriptor given when the outermost open (or last) undo group was started.</summary>
        public object LastGroupDescriptor { get; private set; }

        public void StartUndoGroup()
        {
            StartUndoGroup(null);
        }

        /// <summary>Starts a group: the changes until the matching EndUndoGroup are undone as one.</summary>
        public void StartUndoGroup(object groupDescriptor)
        {
            if (groupDepth == 0)
            {
                openGroup = new Group();
                continuedCount = 0;
                LastGroupDescriptor = groupDescriptor;
            }
            groupDepth++;
        }

        /// <summary>Starts a group that continues the last undo entry: its changes are undone together with it.</summary>
        public void StartContinuedUndoGroup(object groupDescriptor)
        {
            if (groupDepth == 0)
            {
                openGroup = new Group();
                continuedCount = 0;
                if (undo.Count > 0 && redo.Count == 0)
                {
                    originalBeforeContinue = IsOriginalFile;
                    openGroup.Operations.Add(undo[undo.Count - 1]);
                    undo.RemoveAt(undo.Count - 1);
                    continuedCount = 1;
                }
                if (groupDescriptor != null)
                    LastGroupDescriptor = groupDescriptor;
            }
            groupDepth++;
        }

        public void EndUndoGroup()
        {
            if (groupDepth == 0)
                throw new InvalidOperationException("There is no open undo group.");
            if (--groupDepth == 0)
            {
                Group g = openGroup;
                openGroup = null;
                if (g.Operations.Count == continuedCount)
                {
                    // nothing was added: the continued entry goes back as it was
                    if (continuedCount > 0)
                        undo.Add(g.Operations[0]);
                }
                else if (continuedCount > 0)
                {
                    undo.Add(g);
                    if (originalPosition == undo.Count)
                        originalPosition = -1;   // the last entry now leads to another text
                    Notify(true, false, originalBeforeContinue);
                }
                else if (g.Operations.Count == 1)
                    PushFinished(g.Operations[0]);
                else
                    PushFinished(g);
                continuedCount = 0;
            }
        }

        public void Push(IUndoableOperation operation)
        {
            if (operation == null)
                throw new ArgumentNullException("operation");
            if (!acceptChanges)
                return;
            if (groupDepth > 0)
                openGroup.Operations.Add(operation);
            else
                PushFinished(operation);
        }

        void PushFinished(IUndoableOperation operation)
        {
            bool couldUndo = CanUndo, couldRedo = CanRedo, wasOriginal = IsOriginalFile;
            if (originalPosition > undo.Count)
                originalPosition = -1;
            undo.Add(operation);
            redo.Clear();
            Notify(couldUndo, couldRedo, wasOriginal);
        }

        public void Undo()
        {
            if (groupDepth > 0)
                throw new InvalidOperationException("Cannot undo while an undo group is open.");
            if (!CanUndo)
                return;
            bool couldUndo = CanUndo, couldRedo = CanRedo, wasOriginal = IsOriginalFile;
            IUndoableOperation op = undo[undo.Count - 1];
            undo.RemoveAt(undo.Count - 1);
            Run(op.Undo);
            redo.Add(op);
            Notify(couldUndo, couldRedo, wasOriginal);
        }

        internal void Redo()
        {
            if (groupDepth > 0)
                throw new InvalidOperationException("Cannot redo while an undo group is open.");
            if (!CanRedo)
                return;
            bool couldUndo = CanUndo, couldRedo = CanRedo, wasOriginal = IsOriginalFile;
            IUndoableOperation op = redo[redo.Count - 1];
            redo.RemoveAt(redo.Count - 1);
            Run(op.Redo);
            undo.Add(op);
            Notify(couldUndo, couldRedo, wasOriginal);
        }

        void Run(Action action)
        {
            acceptChanges = false;
            try
            {
                action();
            }
            finally
            {
                acceptChanges = true;
            }
        }

        public void ClearAll()
        {
            bool couldUndo = CanUndo, couldRedo = CanRedo, wasOriginal = IsOriginalFile;
            undo.Clear();
            redo.Clear();
            if (originalPosition != 0)
                originalPosition = -1;
            openGroup = groupDepth > 0 ? new Group() : null;
            continuedCount = 0;
            Notify(couldUndo, couldRedo, wasOriginal);
        }

        internal void MarkAsOriginalFile()
        {
            bool wasOriginal = IsOriginalFile;
            originalPosition = undo.Count;
            Notify(CanUndo, CanRedo, wasOriginal);
        }

        void Notify(bool couldUndo, bool couldRedo, bool wasOriginal)
        {
            if (couldUndo != CanUndo)
                OnPropertyChanged("CanUndo");
            if (couldRedo != CanRedo)
                OnPropertyChanged("CanRedo");
            if (wasOriginal != IsOriginalFile)
                OnPropertyChanged("IsOriginalFile");
        }

        void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
