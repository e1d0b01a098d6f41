namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// factory to create tool class on toolOpen called in MainWindow.toolOpen()
    /// entries in toolOpen should be covered by factory:
    /// 
    ///  - System state (enabled / motion control sampled / disabled)
    ///  - Master active yes/no
    ///  - pgm run yes/no
    ///  - connected
    ///  - motion control provider
    ///  
    ///  non system state is JalvadorPC internal
    /// </summary>
    public interface IToolFactory : IFactoryBase, IFunctionalityProvider
    {
        /// <summary>
        /// One factory can serve several tools by name, so the other members also take toolName.
        /// </summary>
        bool IsSupported(string toolName);

        bool IsDriveTool
        {
            get;
        }

        bool CanOpenOnLayoutRestore
        {
            get;
        }

        bool CanOpen
        {
            get;
        }

        bool CanClose
        {
            get;
        }

        /// <summary>
        /// Check IsSupported and CanOpen first.
        /// </summary>
        IToolControl CreateInstance(string toolName);

        /// <summary>
        /// Gets ConnectionState required to open typeof(IToolControl) so
        /// see if we can setup a default tool layout right after creation of the tool
        /// and connecting to the controller
        /// </summary>
        ConnectionState GetRequiredState(string toolName);

        /// <summary>
        /// Returns the default window size for a tool as a copy
        /// </summary>
        ToolPositionSettings GetDefaultPositionCopy(string toolName);

        bool IsInstalled
        {
            get;
        }

        /// <summary>
        /// Install and Uninstall switch IsInstalled.
        /// </summary>
        void Install();
        void Uninstall();
    }
}
