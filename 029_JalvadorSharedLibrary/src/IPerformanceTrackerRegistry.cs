namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Contract matching the static registry's registration methods.
    /// </summary>
    public interface IPerformanceTrackerRegistry
    {
        /// <summary>
        ///     Registers a tracker for updates on thread scheduling times.
        /// </summary>
        void Register(IPerformanceTracker tracker);

        void Unregister(IPerformanceTracker tracker);
    }
}
