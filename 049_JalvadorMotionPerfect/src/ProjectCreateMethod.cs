namespace Jalvador.MotionPerfect
{
    // Act on startup
    public enum ProjectCreateMethod
    {
        /// <summary>
        /// These values are acted on at startup; NewProject is fixed at 0.
        /// </summary>
        NewProject = 0,     // Create a new standard project
        NewProjectFromController, // Create a new standard project based on settings in connected controller
        CreateFromController,   // Create the project files from the connected controller
        LoadOntoController,     // Load this project onto the applicable connected controller
        SyncExisting,       // Connect and synchronize
    }
}
