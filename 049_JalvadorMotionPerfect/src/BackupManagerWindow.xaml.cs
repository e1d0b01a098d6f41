/*
 * Lists project backups in a WPF window where the user can delete or zip-archive them, filter them
 * by manual or automatic origin, and preview the project held in one selected backup. Selection
 * changes call LoadProject, which reads the project through the injected IProjectManager and keeps
 * the result in SelectedProject; the window disposes that project when it is replaced or when the
 * window closes. Each routed command pairs a CanExecute handler that requires a selection or a
 * parameter with an Execute handler that runs its work through
 * CancelableOperation.ExecuteInUIContext and sends failures to MPErrorReport.
 * MaxProjectBackupCount is kept in step with ProjectBackupSettings.Default in both directions, and
 * controller connection changes can close the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Jalvador.Themes;

using Jalvador.SharedLibrary;

using Pelrorix.Windows.Controls;

using ICSharpCode.SharpZipLib.Zip;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;
using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for BackupManagerWindow.xaml
	/// </summary>
	public partial class BackupManagerWindow : TWindow, INotifyPropertyChanged, IHelp
	{
		public static RoutedUICommand Cmd_DeleteOlder = new RoutedUICommand();
		public static RoutedUICommand Cmd_DeleteSelected = new RoutedUICommand();
		public static RoutedUICommand Cmd_ArchiveSelected = new RoutedUICommand();
		public static RoutedUICommand Cmd_ChangeDisplayMode = new RoutedUICommand();

		private void Cmd_DeleteOlder_CanExecute( object sender , CanExecuteRoutedEventArgs e )
		{
			// The command is enabled only while something is selected, and setting ContinueRouting
			// to false stops the query from going on to parent elements.
			e.CanExecute = __BackupList.SelectedItem != null;
			e.ContinueRouting = false;
		}

		private void Cmd_DeleteOlder_Execute( object sender , ExecutedRoutedEventArgs e )
		{
			if ( __BackupList.SelectedItems != null )
			{
				// CanExecute guarantees at least one selected item, so index 0 exists. The loop
				// finds the earliest selected time to use as the cutoff. For example, if backups
				// from 10:00 and 09:00 are selected, the cutoff is 09:00.
				ProjectBackup oldestSelection = __BackupList.SelectedItems[ 0 ] as ProjectBackup;
				foreach ( ProjectBackup backup in __BackupList.SelectedItems )
				{
					if ( backup.Time < oldestSelection.Time )
					{
						oldestSelection = backup;
					}
				}

				if ( MPMessageBox.Show( MPMessageBox.Outlook.Question , this , LocalResources.StringTable.TitleDeleteBackup , string.Format( LocalResources.StringTable.AskDeleteBackupsOlderThan_0 , oldestSelection.Time.ToString( LocalResources.StringTable.StrDateAndTimeFormat ) ) , TaskDialogButton.OKCancel , TaskDialogResult.Cancel , true ) != TaskDialogResult.OK )
					return;

				// Cancelling the operation raises CancelableOperationException, which the empty
				// catch swallows so nothing is shown; any other exception is reported with the
				// main window as owner.
				try
				{
					CancelableOperation.ExecuteInUIContext( delegate ( CommunicationsLibrary.ICommunicationsContext oc )
					{
						// The comparison is strictly less-than, so the cutoff backup itself and
						// every selected backup are kept; only listed backups older than all of
						// the selection are removed.
						List<ProjectBackup> backupsToDelete = new List<ProjectBackup>( __BackupList.Items.Cast<ProjectBackup>().Where( b => b.Time<oldestSelection.Time ) );

						CancelableOperation.Progress.LogMessage( LocalResources.StringTable.StrRemovingBackups );
						MainWindow.Instance.Project.RemoveBackups( backupsToDelete , oc );
					} , 500 );
				}
				catch ( CancelableOperationException ) { }
				catch ( Exception ex )
				{
					MPErrorReport.ReportError( MainWindow.Instance , Localizable.StrError , ex );
				}
			}
		}

		private void Cmd_DeleteSelected_CanExecute( object sender , CanExecuteRoutedEventArgs e )
		{
			e.CanExecute = __BackupList.SelectedItem != null;
			e.ContinueRouting = false;
		}

		private void Cmd_DeleteSelected_Execute( object sender , ExecutedRoutedEventArgs e )
		{
			if ( MPMessageBox.Show( MPMessageBox.Outlook.Question , this , LocalResources.StringTable.TitleDeleteBackup , LocalResources.StringTable.AskDeleteSelectedBackups , TaskDialogButton.OKCancel , TaskDialogResult.Cancel , true ) != TaskDialogResult.OK )
				return;

			try
			{
				CancelableOperation.ExecuteInUIContext( delegate ( CommunicationsLibrary.ICommunicationsContext oc )
				{
					// OfType keeps only ProjectBackup entries from the selection, and the copy
					// into a new list is what RemoveBackups receives.
					List<ProjectBackup> backupsToDelete = new List<ProjectBackup>( __BackupList.SelectedItems.OfType<ProjectBackup>() );
					MainWindow.Instance.Project.RemoveBackups( backupsToDelete , oc );
				} , 500 );
			}
			catch ( CancelableOperationException ) { }
			catch ( Exception ex )
			{
				MPErrorReport.ReportError( MainWindow.Instance , Localizable.StrError , ex );
			}
		}

		private void Cmd_ArchiveSelected_CanExecute( object sender , CanExecuteRoutedEventArgs e )
		{
			e.CanExecute = __BackupList.SelectedItem != null;
			e.ContinueRouting = false;
		}

		private void Cmd_ArchiveSelected_Execute( object sender , ExecutedRoutedEventArgs e )
		{
			FileSaveDialog dlg = new FileSaveDialog( "backup_archive" )
			{
				AddExtension = true ,
				CheckPathExists = true ,
				DefaultExt = "zip" ,
				Filter = LocalResources.StringTable.FilterZIPArchiveFiles + "|" + LocalResources.StringTable.FilterAllFiles ,
				RestoreDirectory = true ,
				Title = LocalResources.StringTable.TitleCreateZIPArchive
			};


			// ShowDialog returns a nullable bool, so both Cancel and a dialog closed without a
			// choice end the command.
			if ( dlg.ShowDialog( this ) != true )
				return;

			try
			{
				StringBuilder listBuilder = new StringBuilder( 512 );

				// Builds a regular expression that FastZip uses as its directory filter. Each
				// folder name is regex-escaped and followed by '|'. For folders A and B.1 the
				// result is \\(A|B\.1)$, which only accepts directory paths that end in a
				// backslash followed by one of those names.
				listBuilder.Append( "\\\\(" );
				foreach ( ProjectBackup backup in __BackupList.SelectedItems )
				{
					listBuilder.Append( Regex.Escape( backup.FolderName ) + "|" );
				}
				// The trailing '|' is overwritten with ')'. This relies on CanExecute ensuring a
				// selection; with no items the '(' would be overwritten instead.
				listBuilder[ listBuilder.Length - 1 ] = ')';
				listBuilder.Append( '$' );

				CancelableOperation.ExecuteInUIContext( delegate ( CommunicationsLibrary.ICommunicationsContext oc )
				{
					FastZip fz = new FastZip();
					// Recursion is on, and a null file filter leaves every file in an accepted
					// directory eligible, so the selected folders are zipped from the project's
					// backups folder.
					fz.CreateZip( dlg.FileName , ProjectBackup.GetBackupsFolderPath( MainWindow.Instance.Project ) , true , null , listBuilder.ToString() );
				} , 500 );
			}
			catch ( Exception ex )
			{
				MPErrorReport.ReportError( this , Localizable.StrError , ex );
			}
		}

		private void Cmd_ChangeDisplayMode_CanExecute( object sender, CanExecuteRoutedEventArgs e )
		{
			// The Execute handler parses the parameter, so the command is disabled without one.
			e.CanExecute = e.Parameter != null;
			e.ContinueRouting = false;
		}

		private void Cmd_ChangeDisplayMode_Execute( object sender, ExecutedRoutedEventArgs e )
		{
			if(e.Parameter != null )
			{
				// The parameter's text must name a DisplayMode member. For example, "ManualOnly"
				// becomes DisplayMode.ManualOnly, while any other text makes Enum.Parse throw.
				BackupDisplayMode = (DisplayMode)Enum.Parse( typeof( DisplayMode ), e.Parameter.ToString() );
			}
		}

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so setters can call this without
		/// arguments.
		/// </summary>
		protected void NotifyPropertyChanged( [CallerMemberName] string propertyName = null )
		{
			if ( PropertyChanged != null )
				PropertyChanged( this , new PropertyChangedEventArgs( propertyName ) );
		}
		#endregion

		public string HelpKeyword
		{
			get { return "MotionPerfect/Backup_Manager"; }
		}

		private IProjectManager _pm;
		/// <summary>
		/// MaxProjectBackupCount is read from the settings, so its setter finds the settings
		/// already equal and saves nothing while the window is being built.
		/// </summary>
		public BackupManagerWindow( IProjectManager pm )
		{
			_pm = pm;

			ProjectBackupSettings settings = ProjectBackupSettings.Default;

			MaxProjectBackupCount = settings.MaxProjectBackupCount;

			InitializeComponent();

			// _backupDisplayMode is static, so a newly opened window applies the filter last
			// chosen in any earlier instance.
			SetBackupListDisplayMode( _backupDisplayMode );

			settings.PropertyChanged += new PropertyChangedEventHandler( SettingsChanged );

			IController ctrl = MPSingletons.Controller;
			ctrl.ConnectionStateChanged += new OnConnectionStateChange( OnConnectionStateChanged );
			// The settings object and the controller outlive this window, so both handlers are
			// removed on close. Removing with a new delegate works because delegates compare equal
			// by target and method. A preview project that is still loaded is disposed as well.
			this.Closed += delegate( object o , EventArgs e )
			{
				ctrl.ConnectionStateChanged -= new OnConnectionStateChange( OnConnectionStateChanged );
				settings.PropertyChanged -= new PropertyChangedEventHandler( SettingsChanged );

				if ( _project != null )
				{
					_pm.DisposeProject( _project );
				}
			};
		}

		private void OnConnectionStateChanged( object obj , ConnectionStateChangeArgs e )
		{
			// Relies on the enum order: any state below ConnDirect (not connected) closes the window.
			if(e.NewState < ConnectionState.ConnDirect )
			{
				Close();
			}
		}

		private void SettingsChanged( object obj , PropertyChangedEventArgs args )
		{
			// Only this one setting is mirrored; changes to other properties are ignored.
			if(args.PropertyName == "MaxProjectBackupCount" )
			{
				MaxProjectBackupCount = ProjectBackupSettings.Default.MaxProjectBackupCount;
			}
		}

		#region Data Properties
		private int _maxProjectBackupCount;
		public int MaxProjectBackupCount
		{
			get { return _maxProjectBackupCount; }
			set
			{
				// The property is set from the settings in SettingsChanged. Because of the two
				// equality checks, a change that comes from the settings only updates the window
				// and is never saved again, which prevents a save-and-notify loop.
				if ( _maxProjectBackupCount != value )
				{
					_maxProjectBackupCount = value;
					NotifyPropertyChanged();

					ProjectBackupSettings settings = ProjectBackupSettings.Default;
					if ( MaxProjectBackupCount != settings.MaxProjectBackupCount )
					{
						settings.MaxProjectBackupCount = MaxProjectBackupCount;
						settings.Save();
						Solution.PropagateSettingsChangesCrossDomains<ProjectBackupSettings>();
					}
				}
			}
		}

		#region Display Mode
		/// <summary>
		/// This field is static and shared by every window instance, and it starts at All.
		/// </summary>
		private static DisplayMode _backupDisplayMode = DisplayMode.All;
		public DisplayMode BackupDisplayMode
		{
			get { return _backupDisplayMode; }
			set
			{
				if ( value != _backupDisplayMode )
				{
					_backupDisplayMode = value;
					NotifyPropertyChanged();

					// IsShowingAll, IsShowingManualOnly and IsShowingAutomaticOnly are computed
					// from BackupDisplayMode and have no setters, so their change notifications
					// must be raised here by name.
					NotifyPropertyChanged( "IsShowingAll" );
					NotifyPropertyChanged( "IsShowingManualOnly" );
					NotifyPropertyChanged( "IsShowingAutomaticOnly" );

					SetBackupListDisplayMode( _backupDisplayMode );
				}
			}
		}

		public bool IsShowingAll
		{
			get { return BackupDisplayMode == DisplayMode.All; }
		}

		public bool IsShowingManualOnly
		{
			get { return BackupDisplayMode == DisplayMode.ManualOnly; }
		}

		public bool IsShowingAutomaticOnly
		{
			get { return BackupDisplayMode == DisplayMode.AutomaticOnly; }
		}

		private void SetBackupListDisplayMode( DisplayMode mode )
		{
			// Filtering the default view of the list's items hides entries in the list without
			// removing them from the underlying collection.
			ICollectionView view = CollectionViewSource.GetDefaultView( __BackupList.Items );

			if ( view!=null )
			{
				switch ( mode )
				{
					// A value outside the three named members returns early and leaves the current
					// filter in place.
					default:
						return;
					case DisplayMode.All:
						view.Filter = null;
						break;

					case DisplayMode.ManualOnly:
						// The filter casts every item to ProjectBackup, so the list is expected to
						// hold only backups.
						view.Filter = ( b ) => ( ( ProjectBackup )b ).IsUserBackup;
						break;

					case DisplayMode.AutomaticOnly:
						view.Filter = ( b ) => !( ( ProjectBackup )b ).IsUserBackup;
						break;
				}
			}
		}

		public enum DisplayMode { All, ManualOnly, AutomaticOnly }
		#endregion
		#endregion

		#region Tree View Content
		private void SelectAll_Click( object sender , RoutedEventArgs e )
		{
			__BackupList.SelectAll();
		}

		private void SelectAllAutomatic_Click( object sender , RoutedEventArgs e )
		{
			// Manual backups are deselected and automatic ones selected. Items without a generated
			// ListBoxItem container are skipped, so their selection does not change.
			foreach ( ProjectBackup item in __BackupList.Items )
			{
				ListBoxItem lbi = __BackupList.ItemContainerGenerator.ContainerFromItem( item ) as ListBoxItem;
				if ( lbi != null )
				{
					lbi.IsSelected = !item.IsUserBackup;
				}
			}
		}

		private IProject _project;
		public IProject SelectedProject
		{
			get { return _project; }
			// Assigning a different project disposes the previous one first, so this property owns
			// whatever project it holds.
			private set
			{
				if ( value != _project )
				{
					if (_project != null)
						_pm.DisposeProject( _project );
					_project = value;
					NotifyPropertyChanged();
				}
			}
		}

		private string _projectLoadError = string.Empty;
		public string ProjectLoadError
		{
			get { return _projectLoadError; }
			private set
			{
				if (_projectLoadError != value )
				{
					_projectLoadError = value;
					NotifyPropertyChanged();
				}
			}
		}

		private void LoadProject( ProjectBackup backup )
		{
			// Setting null first disposes any earlier preview, so a null backup leaves the window
			// with no project loaded.
			SelectedProject = null;
			if ( backup != null )
			{
				string backupPath = backup.GetBackupFolderPath();

				ProjectLoadError = string.Empty;

				string projFilePath = string.Empty;
				// FolderContent.Unknown means the backup folder has no project content. A folder with
				// content but no project file path shows no preview and no error.
				if(_pm.FolderContainsProjectOfType(backupPath , out projFilePath ) == FolderContent.Unknown  )
				{
					ProjectLoadError = LocalResources.StringTable.StrBackupMissingFromDisk;
				}
				else
				{
					if ( !string.IsNullOrEmpty( projFilePath ) )
					{
						try
						{
							// Only the ProjectFile component is read for the preview. If reading
							// fails, the exception message becomes ProjectLoadError.
							SelectedProject = _pm.ReadProject( projFilePath , ProjectComponent.ProjectFile );
						}
						catch ( Exception e )
						{
							ProjectLoadError = e.Message;
							_pm.DisposeProject( SelectedProject );
							SelectedProject = null;
						}
					}
					else
					{
						_pm.DisposeProject( SelectedProject );
						SelectedProject = null;
					}
				}

				Focus();
			}
		}

		private void __BackupList_SelectionChanged( object sender , System.Windows.Controls.SelectionChangedEventArgs e )
		{
			// A preview is loaded only when exactly one backup is selected; selecting none or
			// several passes null and clears the preview.
			LoadProject( __BackupList.SelectedItems.Count == 1 ? __BackupList.SelectedItem as ProjectBackup : null );
		}
		#endregion
	}
}
