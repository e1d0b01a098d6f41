namespace Jalvador.SharedLibrary
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Notifies the application of available updates to a specific component.
    /// </summary>
    public interface IUpdateComponent : INotifyPropertyChanged
    {
        /// <summary>
        /// Call to check for available updates to the component.
        /// </summary>
        /// <param name="force">
        /// Set to true to force refreshing the update information from the remote server even if a cached value recently exists.
        /// </param>
        void CheckForUpdates(bool force);

        /// <summary>
        /// Update the component to a newer version when an update is available.
        /// </summary>
        /// <param name="parent">
        /// The owner of the UI elements displayed during the update process.
        /// Normally, this should be the main window of the application.
        /// </param>
        void Update(Window parent);

        /// <summary>
        /// Returns a friendly display name of the component.
        /// </summary>
        string UpdateDisplayName
        {
            get;
        }

        /// <summary>
        /// Returns a human-readable text that briefly describes the component.
        /// </summary>
        string UpdateDescription
        {
            get;
        }

        /// <summary>
        /// Downloads the update without triggering the update flow.
        /// </summary>
        /// <param name="title">Title to be displayed during the download process.</param>
        /// <param name="parent">
        /// The owner of the UI elements displayed during the update process.
        /// Normally, this should be the main window of the application.
        /// </param>
        void Download(string title, Window parent);

        /// <summary>
        /// Returns a friendly display name of the component.
        /// </summary>
        string DownloadDisplayName
        {
            get;
        }

        /// <summary>
        /// Returns a human-readable text that briefly describes the component.
        /// </summary>
        string DownloadDescription
        {
            get;
        }

        /// <summary>
        /// Opens the compatible downloads page of website where compatible distribution of 
        /// the component can be found.
        /// </summary>
        void OpenDownloadPage();

        /// <summary>
        /// Informs the update agent that  a user did not update the component, so that future notifications can be muted.
        /// </summary>
        void IgnoreUpdate();

        /// <summary>
        /// Returns a resource key that can be used to retrieve an element that represents the component.
        /// </summary>
        ResourceKey IconKey
        {
            get;
        }

        /// <summary>
        /// Returns a friendly display name of the component.
        /// </summary>
        string DisplayName
        {
            get;
        }

        /// <summary>
        /// Returns a human-readable text that briefly describes the component.
        /// </summary>
        string Description
        {
            get;
        }

        /// <summary>
        /// Returns the textual representation of the current version of the component.
        /// </summary>
        string Version
        {
            get;
        }

        /// <summary>
        /// Returns the last available version of the component.
        /// </summary>
        string AvailableVersion
        {
            get;
        }

        /// <summary>
        /// Returns a user friendly textual description of the update agent's activity.
        /// </summary>
        string Status
        {
            get;
        }

        /// <summary>
        /// Checks whether the component update agent is currently checking for updates.
        /// </summary>
        bool IsCheckingForUpdates
        {
            get;
        }

        /// <summary>
        /// Checks whether the component update agent is currently experiencing any error.
        /// </summary>
        bool UpdateError
        {
            get;
        }

        /// <summary>
        /// Returns the error message occurred when the component update agent
        /// is experiencing an error.
        /// </summary>
        string UpdateErrorMessage
        {
            get;
        }

        /// <summary>
        /// Checks whether the component requires an update.
        /// </summary>
        bool NeedsUpdate
        {
            get;
        }

        /// <summary>
        /// Checks whether updates to the component should be silently ignored.
        /// </summary>
        bool UpdateIgnored
        {
            get;
        }

        /// <summary>
        /// Check whether automatic checking for updates is enabled.
        /// </summary>
        bool AutoCheckForUpdates
        {
            get;
        }

        /// <summary>
        /// Gets the release notes of the component.
        /// </summary>
        UIElement ReleaseNotes
        {
            get;
        }
    }
}
