/*
 * Keeps two checkboxes in step with the two restore-from-backup flags of
 * ProjectBackupSettings.Default. The constructor seeds the boxes from the settings and listens for
 * setting changes so outside edits reach the boxes. Loaded re-attaches that listener. Unloaded
 * detaches it, then writes the boxes back through UpdateSettings, which saves and propagates only
 * when a flag actually differs.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect
{
	public partial class BackupRestoreWarning : UserControl
	{
		public BackupRestoreWarning()
		{
			InitializeComponent();

			ProjectBackupSettings settings = ProjectBackupSettings.Default;
			
			__RestoreDesktopLayout.IsChecked = settings.RestoreFromBackupDesktopLayout;
			__RestoreToolsContents.IsChecked = settings.RestoreFromBackupItemsContents;

			settings.PropertyChanged += SettingsChangedHandler;

			Loaded += delegate(object o, RoutedEventArgs e)
			{
				// Removing before adding leaves exactly one subscription, even though the
				// constructor already subscribed and Loaded can fire more than once.
				settings.PropertyChanged -= SettingsChangedHandler;
				settings.PropertyChanged += SettingsChangedHandler;
			};

			Unloaded += delegate(object o, RoutedEventArgs e)
			{
				// Detaching first means the handler stops updating the checkboxes before
				// UpdateSettings writes the settings.
				settings.PropertyChanged -= SettingsChangedHandler;
				UpdateSettings();
			};
		}

		public void UpdateSettings()
		{
			bool modifiedRestoreDesktopLayout = (bool)__RestoreDesktopLayout.IsChecked;
			bool modifiedRestoreItemsContent = (bool)__RestoreToolsContents.IsChecked;

			ProjectBackupSettings settings = ProjectBackupSettings.Default;

			// Skipping unchanged values avoids a needless save and cross-domain propagation.
			if ((modifiedRestoreDesktopLayout != settings.RestoreFromBackupDesktopLayout) ||
				(modifiedRestoreItemsContent != settings.RestoreFromBackupItemsContents))
			{
				settings.RestoreFromBackupDesktopLayout = modifiedRestoreDesktopLayout;
				settings.RestoreFromBackupItemsContents = modifiedRestoreItemsContent;

				settings.Save();

				Solution.PropagateSettingsChangesCrossDomains<ProjectBackupSettings>();
			}
		}

		private void SettingsChangedHandler(object obj, PropertyChangedEventArgs args)
		{
			ProjectBackupSettings settings = ProjectBackupSettings.Default;

			// Property names other than these two are ignored.
			switch (args.PropertyName)
			{
				case "RestoreFromBackupDesktopLayout":
					__RestoreDesktopLayout.IsChecked = settings.RestoreFromBackupDesktopLayout;
					break;
				case "RestoreFromBackupItemsContents":
					__RestoreToolsContents.IsChecked = settings.RestoreFromBackupItemsContents;
					break;
			}
		}
	}
}
