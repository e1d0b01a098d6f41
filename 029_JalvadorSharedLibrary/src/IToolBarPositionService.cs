namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Positions are saved per container Key, so a new window with the same key gets the old layout
    /// back.
    /// </summary>
    public interface IToolBarPositionService
    {
        /// <summary>
        /// Stores the toolbar's position given a key that identifies a main window.
        /// </summary>
        /// <param name="toolBar">Main console containing multiple tool bars to be handled.</param>
        void StoreToolBarPosition(IToolBarContainer toolBar);

        /// <summary>
        /// Retrieves the toolbar's last known position using the main window key,
        /// </summary>
        /// <param name="toolBar">Main console containing multiple tool bars to be handled.</param>
        void RestoreToolBarPosition(IToolBarContainer toolBar);
    }
}
