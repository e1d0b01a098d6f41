namespace Jalvador.SharedLibrary
{
    using System.ComponentModel;

    /// <summary>
    /// Tools are, for instance, Calibrator plots, Velocity collector etc
    /// </summary>
    public interface ITool : INotifyPropertyChanged, IReadOnly
    {
        string Name { get; }
        /// <summary>
        /// Called when the tool becomes visible for real.
        /// Normally instantiate tool view and cleanup Hibernating object.
        /// </summary>
        void WakeUp();

        /// <summary>
        /// Prepares for goind hibernated.
        /// </summary>
        void Hibernate();

        /// <summary>
        /// Is tool in hibernated state
        /// </summary>
        bool IsHibernated { get; }

        IToolFactory Factory { get; }
        IMainWindow MainWindow { get; }

        IController Controller { get; }

        /// <summary>
        /// The actual control instantiated with toolFactory.CreateInstance()
        /// </summary>
        IToolControl Control { get; }

        /// <summary>
        /// Connection state needed for the tool to work.
        /// </summary>
        ConnectionState RequiredState { get; }
        /// <summary>
        /// ToolLayout settings for last location and size
        /// </summary>
        ToolPositionSettings LastPosition { get; }

        /// <summary>
        /// Serializes the state of the control to the last settings
        /// </summary>
        void Serialize();

        /// <summary>
        /// Restores the last state of the control from the local settings
        /// </summary>
        void Deserialize();

        string Title
        {
            get; set;
        }

        void ResetLastPosition();

        /// <summary>
        /// Generic extension point; what data and the result mean depends on the tool.
        /// </summary>
        object ExecuteAction(object data);
    }
}
