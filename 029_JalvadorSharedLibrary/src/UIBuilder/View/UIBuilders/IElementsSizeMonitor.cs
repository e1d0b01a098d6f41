namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    using System;
    using System.Windows;

    /// <summary>
    /// Size monitor allows monitor the same sizes on all Shapes.
    /// </summary>
    public interface IElementsSizeMonitor : IDisposable
    {
        /// <summary>
        /// Adds framework element to size monitoring.
        /// </summary>
        /// <param name="groupMonitorsKey">Monitors group key.</param>
        /// <param name="group">Monitors group identifier.</param>
        /// <param name="monitoringType">Sizes monitoring type.</param>
        /// <param name="element">Element to monitor.</param>
        void AddToMonitoring(object groupMonitorsKey, string group, SizeMonitorType monitoringType, FrameworkElement element);

        /// <summary>
        /// Enables size notifications for group monitors.
        /// </summary>
        /// <param name="groupMonitorsKey">Monitors group key.</param>
        void EnableNotifications(object groupMonitorsKey);

        /// <summary>
        /// Forces size refresh for group monitors.
        /// </summary>
        /// <param name="groupMonitorsKey">Monitors group key.</param>
        void ForceRefresh(object groupMonitorsKey);

        /// <summary>
        /// Forces size refresh for all monitors.
        /// </summary>
        void ForceRefresh();

        /// <summary>
        /// Gets a value indicating whether the monitor has any monitors.
        /// </summary>
        bool HasMonitors { get; }

        /// <summary>
        /// Clears monitors for the specified group key.
        /// </summary>
        /// <param name="groupMonitorsKey">Monitors group key.</param>
        void ClearMonitors(object groupMonitorsKey);
    }
}
