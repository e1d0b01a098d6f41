using System;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Asynchronous version of the folding strategy interface
    /// </summary>
    public interface IFoldingStrategyAsync
    {
        /// <summary>
        /// Computes foldings in the background and calls endUpdateHandler with the manager when
        /// finished; the handler may run on another thread.
        /// </summary>
        void BeginUpdateFoldings(FoldingManager manager, IDocument document, Action<FoldingManager> endUpdateHandler);
    }
}
