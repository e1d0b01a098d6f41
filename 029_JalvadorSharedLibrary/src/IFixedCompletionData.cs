using ICSharpCode.AvalonEdit.CodeCompletion;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interface for implementation fake completion data elements
    /// </summary>
    public interface IFixedCompletionData : ICompletionData
    {
        /// <summary>
        /// Gets whether the item is a fixed item
        /// </summary>
        bool IsFixed { get;}

        /// <summary>
        /// Gets the minimum number of matching charachters between current input to be shown
        /// </summary>
        int? MinMatchQuality { get; }
    }
}
