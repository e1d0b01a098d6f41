namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Exception for case when the project cannot be synchronized
    /// with the controller because the project item type
    /// is not supported by the controller
    /// </summary>
    public class ProjectItemNotSupportedByControllerException : ProjectItemUnsupportedTypeException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="itemName">Project item name</param>
        /// <param name="itemType">Project item type</param>
        public ProjectItemNotSupportedByControllerException( string itemName, string itemType )
            : base( itemName, itemType, Properties.Localizable.StrControllerDoesNotSupportItem_0_of_type_1 )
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
