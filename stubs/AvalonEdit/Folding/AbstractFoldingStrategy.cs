// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Folding): base of folding strategies.
using System.Collections.Generic;

using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Folding
{
    public abstract class AbstractFoldingStrategy
    {
        /// <summary>Computes the foldings of the document and gives them to the manager.</summary>
        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            int firstErrorOffset;
            IEnumerable<NewFolding> foldings = CreateNewFoldings(document, out firstErrorOffset);
            manager.UpdateFoldings(foldings, firstErrorOffset);
        }

        /// <summary>The foldings of the document, ordered by start offset; firstErrorOffset is -1 when all text was read.</summary>
        public abstract IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset);
    }
}
