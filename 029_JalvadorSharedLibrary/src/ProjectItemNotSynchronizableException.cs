using Jalvador.SharedLibrary.Properties;
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Project item not synchronizable exception
    /// </summary>
    public class ProjectItemNotSynchronizableException : ProjectItemUnsupportedTypeException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="itemName">Project item name</param>
        /// <param name="itemType">Project item type</param>
        public ProjectItemNotSynchronizableException( string itemName, string itemType )
            : base( itemName, itemType, Localizable.StrProgram_0_of_type_1_NotSynchronizable )
        {
        }

        //────────────────────────────────────────────────────────────────────────────────
        /// <summary>
        /// Returns false, such project item could never be loaded
        /// </summary>
        public override bool CanBeLoaded
        {
            // Always false, so callers treat the item as permanently unloadable.
            get { return false; } 
        }
    }
}
