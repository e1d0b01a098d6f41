namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Values that a diagnostics display can read and refresh.
    /// </summary>
    public interface IPerformanceTracker
    {
        /// <summary>
        ///     Enables or disables tracking of performance values. This option defaults
        ///     to disabled.
        /// </summary>
        bool IsEnabled { get; set; }

        string DisplayName { get; }

        /// <summary>
        ///     The units to be used for the Minimum, Maximum, Average, and Last
        ///     properties.
        /// </summary>
        string Units { get; }

        double Minimum { get; }
        double Maximum { get; }
        double Average { get; }
        double Last { get; }

        /// <summary>
        /// Raises the NotifyPropertyChanged event to all bound properties
        /// currently tracked by this object. This raises the change notification 
        /// on every display frame.
        /// </summary>
        void RaiseUpdate();
    }
}
