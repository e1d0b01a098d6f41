// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Folding): the foldings of a document. The list is real
// (kept sorted, merged on update, following the document); nothing is drawn. Only Install/Uninstall touch WPF.
using System;
using System.Collections.Generic;
using System.Linq;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class FoldingManager
    {
        readonly TextDocument document;
        readonly List<FoldingSection> foldings = new List<FoldingSection>();

        internal FoldingManager(TextDocument document)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            this.document = document;
        }

        internal TextDocument Document { get { return document; } }

        /// <summary>All foldings, ordered by start offset.</summary>
        public IEnumerable<FoldingSection> AllFoldings
        {
            get { return foldings.OrderBy(f => f.StartOffset).ToList(); }
        }

        public void Clear()
        {
            foldings.Clear();
        }

        /// <summary>
        /// Makes the foldings those given (ordered by start offset). A folding that already exists with the same
        /// ends keeps its folded state; new ones start unfolded. Foldings at or after
        /// firstErrorOffset (when not negative) are kept as they are, since the text there could not be parsed.
        /// </summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            if (newFoldings == null)
                throw new ArgumentNullException("newFoldings");
            if (firstErrorOffset < 0)
                firstErrorOffset = int.MaxValue;
            var old = foldings.Where(f => f.StartOffset < firstErrorOffset).ToList();
            var kept = new List<FoldingSection>();
            int lastStart = -1;
            foreach (NewFolding nf in newFoldings)
            {
                if (nf.StartOffset < lastStart)
                    throw new ArgumentException("newFoldings must be sorted by start offset");
                lastStart = nf.StartOffset;
                if (nf.StartOffset >= firstErrorOffset)
                    break;
                if (nf.StartOffset >= nf.EndOffset || nf.EndOffset > document.TextLength)
                    continue;
                FoldingSection existing = old.FirstOrDefault(f => f.StartOffset == nf.StartOffset && f.EndOffset == nf.EndOffset);
                if (existing != null)
                {
                    old.Remove(existing);
                    kept.Add(existing);
                }
                else
                {
                    kept.Add(new FoldingSection(this, nf.StartOffset, nf.EndOffset));
                }
            }
            foldings.RemoveAll(f => f.StartOffset < firstErrorOffset);
            foldings.AddRange(kept);
        }

        #region installation on a text area
        /// <summary>Creates a manager for the text area's document and adds a folding margin to it.</summary>
        public static FoldingManager Install(TextArea textArea)
        {
            return FoldingInstallation.Install(textArea);
        }

        public static void Uninstall(FoldingManager manager)
        {
            FoldingInstallation.Uninstall(manager);
        }
        #endregion
    }

    /// <summary>Which manager is installed on which text area, with its margin.</summary>
    static class FoldingInstallation
    {
        sealed class Entry
        {
            public TextArea TextArea;
            public FoldingMargin Margin;
        }

        static readonly Dictionary<FoldingManager, Entry> installed = new Dictionary<FoldingManager, Entry>();

        public static FoldingManager Install(TextArea textArea)
        {
            if (textArea == null)
                throw new ArgumentNullException("textArea");
            if (textArea.Document == null)
                throw new ArgumentException("The text area has no document.");
            var manager = new FoldingManager(textArea.Document);
            var margin = new FoldingMargin { FoldingManager = manager };
            textArea.LeftMargins.Add(margin);
            lock (installed)
                installed[manager] = new Entry { TextArea = textArea, Margin = margin };
            return manager;
        }

        public static void Uninstall(FoldingManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");
            Entry entry;
            lock (installed)
            {
                if (!installed.TryGetValue(manager, out entry))
                    return;
                installed.Remove(manager);
            }
            entry.TextArea.LeftMargins.Remove(entry.Margin);
            manager.Clear();
        }
    }
}
