using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Context that holds data related to encryption logic
    /// </summary>
    public interface IEncryptionContext : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets minimal length of encryption key, 0 if key not needed
        /// </summary>
        int MinPasswordLength { get; }

        /// <summary>
        /// Gets a collection containing information about each file
        /// </summary>
        IEnumerable<ProgramEntry> Entries { get; }

        /// <summary>
        /// Gets main window
        /// </summary>
        IMainWindow MainWindow { get; }

        /// <summary>
        /// Gets or sets the key type
        /// </summary>
        PROJECT_ENCRYPTION.KeyType_t ProjectKeyType { get; set; }

        /// <summary>
        /// Gets project key
        /// </summary>
        string ProjectKey { get; }

        /// <summary>
        /// Gets or sets Store project key at controller
        /// </summary>
        bool CacheKey { get; set; }

        /// <summary>
        /// Gets or sets controller security code
        /// </summary>
        string ControllerSecurityCode { get; set; }

        /// <summary>
        /// Gets controller security code error message
        /// </summary>
        string ControllerSecurityCodeError { get; }

        /// <summary>
        /// Gets or sets oem security code
        /// </summary>
        string OemSecurityCode { get; set; }

        /// <summary>
        /// Gets oem security code error message
        /// </summary>
        string OemSecurityCodeError { get; }

        /// <summary>
        /// Gets or sets user security code
        /// </summary>
        string UserSecurityCode { get; set; }

        /// <summary>
        /// Gets user security code error message
        /// </summary>
        string UserSecurityCodeError { get;  }

        /// <summary>
        /// Gets or sets group key
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Gets or sets the encryption group
        /// </summary>
        string EncryptionGroup { get; set; }

        /// <summary>
        /// Gets or sets the encryption group mode <see cref="DataFieldMode"/>
        /// </summary>
        DataFieldMode EncryptionGroupMode { get; set; }

        /// <summary>
        /// Gets encryption group message
        /// </summary>
        string EncryptionGroupMessage { get; }

        /// <summary>
        /// Gets encryption group message <see cref="EncryptionGroupSeverity"/>
        /// </summary>
        EncryptionGroupSeverity EncryptionGroupMessageSeverity { get; }

        /// <summary>
        /// Gets or sets a value indiacting the use the built-in encryption group or not
        /// </summary>
        bool UseBuiltInEncryptionGroup { get; set; }

        /// <summary>
        /// Gets a value whether or not built-in encryption group is applicable
        /// </summary>
        bool SupportsBuiltInEncryptionGroup { get; }

        /// <summary>
        /// Gets source project load error message
        /// </summary>
        string SourceProjectLoadError { get; }

        /// <summary>
        /// Gets or sets source project path
        /// </summary>
        string SourceProjectPath { get; set; }

        /// <summary>
        /// Gets source project
        /// </summary>
        IProject SourceProject { get; }

        /// <summary>
        /// Gets or sets a destination project path
        /// </summary>
        string DestinationProjectPath { get; set; }

        /// <summary>
        /// Gets or sets folder cleanup mode <see cref="FolderCleanupMode"/> defining action to be taken on target folder when creating an encrypted project
        /// </summary>
        FolderCleanupMode FolderCleanupMode { get; set; }

        /// <summary>
        /// Gets or sets feature enable code of a digit type of 5 or 6 bits length
        /// </summary>
        string FeatureEnableCode { get; set; }

        /// <summary>
        /// Locks project key to the controller
        /// </summary>
        /// <param name="projectKey">Projec key to be locked</param>
        void LockProjectKey(string projectKey);

        /// <summary>
        /// Unlocks project key
        /// </summary>
        void UnlockProjectKey();

        /// <summary>
        /// Returns an error message for the project, or null when it passes.
        /// </summary>
        string ValidateProject(IProject project);
        /// <summary>
        /// Updates EncryptionGroupMessage and its severity.
        /// </summary>
        void ValidateEncryptionGroup();
        /// <summary>
        /// Encrypts the source project into DestinationProjectPath, applying FolderCleanupMode to
        /// the target folder first.
        /// </summary>
        void EncryptProject();
        /// <summary>
        /// Subscribe and unsubscribe handlers for item property changes; every registration must be
        /// paired with an unregistration, or the context keeps handlers alive.
        /// </summary>
        void RegisterProjectItemEventHandler(PropertyChangedEventHandler handler);
        void UnregisterProjectItemEventHandler(PropertyChangedEventHandler handler);
    }
}
