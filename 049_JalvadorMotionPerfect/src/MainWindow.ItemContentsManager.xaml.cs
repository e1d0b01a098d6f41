namespace Jalvador.MotionPerfect
{
    using Microsoft.VisualBasic.ApplicationServices;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Eventing.Reader;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Security.Permissions;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using AvalonDock;
    using AvalonDock.Layout;
    using Microsoft.Win32;
    using Pelrorix.Windows.Controls;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.MotionPerfect.LocalResources;
    using Jalvador.RemoteDeviceLib;
    using Jalvador.SharedLibrary;
    using static Jalvador.SharedLibrary.Commands;
    using Jalvador.Themes;

    /// <summary>
    /// Interaction logic for MainWindow.xaml.  Provides support for the main MP window, which contains most of the application UI.
    /// </summary>
    public partial class MainWindow : TWindow, INotifyPropertyChanged, ILayoutUpdateStrategy, IMainWindow, IComponentHost
    {
        #region private classes

        /// <summary>
        /// Thrown to report a failure in the power up sequence.
        /// </summary>
        private sealed class PowerupFailedException : System.ApplicationException
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="PowerupFailedException" /> class.
            /// Constructor
            /// </summary>
            public PowerupFailedException()
                : base(Jalvador.MotionPerfect.LocalResources.StringTable.StrSomeOrAllPowerUpProgramsFailed)
            {
            }
            #endregion

        }

        /// <summary>
        /// Manages the persisted contents (state) of documents associated with project items.
        /// </summary>
        private partial class ItemContentsManagerImpl : IItemContentsManager
        {
            private MainWindow _instance;

            /// <summary>
            /// Initializes a new instance of the <see cref="ItemContentsManagerImpl" /> class.
            /// </summary>
            /// <param name="instance">The owning main window.</param>
            public ItemContentsManagerImpl(MainWindow instance)
            {
                // The window is held so the registries are read at the moment of each call rather
                // than captured here. A project that is opened or closed later is therefore seen
                // by every operation.
                _instance = instance;
            }

            /// <summary>
            /// Gets the serializer of the hibernation manager responsible for the given document, if any.
            /// </summary>
            /// <param name="content">The document.</param>
            /// <returns>The serializer, or null if there is none.</returns>
            private IDocumentContentSerializer GetSerializerFor(IDocumentControl content)
            {
                IHibernationManager hibernator = HibernationManagerRegistry.FindHibernatorOf(content);
                if (hibernator != null)
                {
                    return hibernator.GetSerializer();
                }
                // No serializer means the document has no persisted state, and callers then do
                // nothing.
                return null;
            }

            /// <summary>
            /// Enumerates the distinct serializers of all hibernation managers that handle the given item.
            /// </summary>
            /// <param name="item">The project item.</param>
            /// <returns>The list of serializers.</returns>
            private IEnumerable<IDocumentContentSerializer> EnumSerializersFor(IItemBase item)
            {
                List<IDocumentContentSerializer> serializers = new List<IDocumentContentSerializer>();
                foreach (IHibernationManager hibernator in HibernationManagerRegistry.EnumHibernatorsFor(item))
                {
                    IDocumentContentSerializer serializer = hibernator.GetSerializer();
                    // Several hibernation managers can share one serializer. Without this check, a
                    // rename or delete would run more than once against the same registries for
                    // that serializer.
                    if (serializer != null && !serializers.Contains(serializer))
                    {
                        serializers.Add(serializer);
                    }
                }
                // The result is an empty list, never null, when no manager handles the item, so
                // callers can loop without checking.
                return serializers;
            }

            /// <summary>
            /// Renames the persisted contents of the given item in both the project and user registries.
            /// </summary>
            /// <param name="item">The project item.</param>
            /// <param name="newName">The new name of the item.</param>
            public void RenameItemsContent(IItemBase item, string newName)
            {
                // Each serializer updates the project registry first and then the user registry. A
                // registry that is null is skipped, so a missing user registry does not stop the
                // project copy from being renamed.
                foreach (IDocumentContentSerializer serializer in EnumSerializersFor(item))
                {
                    XmlRegistry registry = _instance.XmlRegistry;
                    if (registry != null)
                    {
                        serializer.RenameItemsContent(registry, item, newName);
                    }
                    registry = _instance.XmlUserRegistry;
                    if (registry != null)
                    {
                        serializer.RenameItemsContent(registry, item, newName);
                    }
                }
            }

            /// <summary>
            /// Deletes the persisted contents of the given item from both the project and user registries.
            /// </summary>
            /// <param name="item">The project item.</param>
            public void DeleteItemsContent(IItemBase item)
            {
                // Deletion follows the same order as renaming. Each registry is checked separately
                // because either one may be null.
                foreach (IDocumentContentSerializer serializer in EnumSerializersFor(item))
                {
                    XmlRegistry registry = _instance.XmlRegistry;
                    if (registry != null)
                    {
                        serializer.DeleteItemsContent(registry, item);
                    }
                    registry = _instance.XmlUserRegistry;
                    if (registry != null)
                    {
                        serializer.DeleteItemsContent(registry, item);
                    }
                }
            }

            /// <summary>
            /// Stores the contents of the given document in the project and user registries.
            /// </summary>
            /// <param name="item">The document.</param>
            public void Serialize(IDocumentControl item)
            {
                IDocumentContentSerializer serializer = GetSerializerFor(item);
                if (serializer != null)
                {
                    XmlRegistry registry = _instance.XmlRegistry;
                    if (registry != null)
                    {
                        // The last argument picks the store: false writes the project copy of the
                        // document state and true writes the per-user copy.
                        serializer.Serialize(registry, item, false);
                    }
                    registry = _instance.XmlUserRegistry;
                    if (registry != null)
                    {
                        serializer.Serialize(registry, item, true);
                    }
                }
            }
        }
        #endregion // private classes

        #region Controller Event Handlers

        /// <summary>
        /// Controller buffer overrun event handler.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">Jalvador event arguments.</param>
        private void OnControllerBufferOverrun(object sender, JalvadorEventArgs e)
        {
            // The event may occur repeatedly until the contents are cleared so use a flag to ensure that only a single MessageBox
            // is displayed.  Also use this opportunity to disable logging so further "Comm sync lost" messages aren't displayed.
            if (_controllerErrorHandlerInProgress == null)
            {
                // This event may have originated on a background thread so use the main thread's dispatcher service to perform any UI operations
                _controllerErrorHandlerInProgress = this.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    // The same text goes to the output log and the dialog, so both always show the
                    // same description.
                    var strErrorMessage = Jalvador.MotionPerfect.LocalResources.StringTable.StrBufferOverrunDescription;
                    // First, log the message into the output window and file log
                    AppendTextToOutput(LogMessageType.Error, strErrorMessage);
                    // Logging is suppressed only around the switch to the fatal-error state, so
                    // the "Comm sync lost" messages that switch produces stay out of the output,
                    // while the overrun message above is still logged.
                    DisableOutputLogging = true; // avoid logging subsequent "Comm sync lost" messages
                                                 // Change the connection state to offline.
                    this.RunTryCatchBlock(() => SetConnectionState(ConnectionState.FatalError), showMessageBox: false);

                    // Logging has to be turned back on before the blocking dialog, or it would
                    // stay off for as long as the dialog is open.
                    DisableOutputLogging = false; // re-enable output logging
                                                  // Display a dialog box to inform the user about what's happened.  It's a blocking call so the dialog is displayed
                                                  // modally and other UI updates below are blocked until the user dismisses the dialog ('OK' button).
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, this,
                                    Jalvador.MotionPerfect.LocalResources.StringTable.StrBufferOverrunTitle,
                                    strErrorMessage,
                                    !string.IsNullOrEmpty(e.eventString) ? new ErrorDescriptionContent(e.eventString) : null);

                    // Clearing the flag only after the modal dialog returns means overrun events
                    // raised while the dialog is open are ignored; the next overrun after
                    // dismissal shows a new dialog.
                    _controllerErrorHandlerInProgress = null;
                }));
            }
        }

        /// <summary>
        /// One or more properties of the global settings object has changed
        /// </summary>
        /// <param name="sender">The event source</param>
        /// <param name="e">Event arguments</param>
        private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Properties.ProjectBackupSettings.Default.MaxProjectBackupCount))
            {
                // The max backup count setting has been modified, impose the new limit immediately
                if (Project != null && Project.IsProject)
                {
                    // The new limit is applied at once to an open project only; with no project
                    // loaded, nothing is trimmed here.
                    Project.LimitBackups();
                }
            }

            // This acts only when synchronisation becomes disabled; turning it back on does not
            // resynchronise here.
            if (e.PropertyName == nameof(Properties.Settings.Default.SyncModeDisabled) && Jalvador.MotionPerfect.Properties.Settings.Default.SyncModeDisabled)
            {
                // A desynchronise request is sent only when an open project is currently
                // synchronised, so repeated change notifications for a controller that is already
                // out of sync do nothing.
                if (Project != null && Project.IsProject && Controller.IsSynchronized)
                {
                    // The state change is queued through the dispatcher rather than run inline, so
                    // it happens after this settings notification has finished.
                    this.BeginRunTryCatchBlock(() => SetConnectionState(ConnectionState.ConnTool));
                }
            }
        }

        /// <summary>
        /// The handler invoked when a given controller notifies us that its memory has been modified
        /// </summary>
        /// <param name="sender">The event source</param>
        /// <param name="e">Event arguments</param>
        private void OnController_RemoteProjectDataModified(object sender, EventArgs e)
        {
            // Any report that the controller memory changed triggers a save of the remote project
            // data, so repeated notifications cause repeated saves.
            SaveRemoteProjectData(true);
        }

        #endregion // Controller Event Handlers
    }
}
