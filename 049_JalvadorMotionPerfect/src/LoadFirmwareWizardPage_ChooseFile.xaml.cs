/*
 * Wizard page where the user picks the firmware file. Activating the page ensures the controller
 * is connected and opens the file dialog if no file is set yet. The chosen path goes into
 * Context.FileName, which triggers validation. Moving to the next page re-validates and is blocked
 * only when the file cannot be loaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	public partial class LoadFirmwareWizardPage_ChooseFile : LoadFirmwareWizardPage
	{
		private const string _extCoff = "out";

		public LoadFirmwareWizardPage_ChooseFile(WizardDialog dlg) : base(StringTable.StrChooseFile, StringTable.StrChooseFileDescription, dlg)
        {
			InitializeComponent();
		}

		public LoadFirmwareWizardPage_ChooseFile()
        {
			InitializeComponent();
		}

		public override bool CanMoveToNextPage
        {
			// The getter depends only on whether a file name is set, ignoring the base flag. The
			// setter stores into the base and uses the assigned value to choose the prompt.
			get => !string.IsNullOrEmpty(Context.FileName);
			set
			{
				if (base.CanMoveToNextPage = value)
				{
					PromptText = DefaultPromptText;
				}
				else
				{
                    PromptText = string.Empty;
                }
			}
		}

		public override void OnActivatePage()
		{
			if (CanMoveToNextPage)
			{
				PromptText = DefaultPromptText;
			}
			else
			{
                PromptText = string.Empty;
            }
			if (!Controller.IsConnected)
			{
				try
				{
					CancelableOperation.ExecuteInThread((CommunicationsLibrary.SimpleCommunicationsContext oc) =>
					{
						// Connecting is attempted on a worker thread with a 500 ms limit, and
						// failures are ignored.
						Controller.IsConnected = true;
					}, new CommunicationsLibrary.SimpleCommunicationsContext(), 500);
				}
				catch (Exception)
				{
				}
			}
			if (string.IsNullOrEmpty(Context.FileName))
			{
				// The dialog opens automatically on first entry, when no file has been chosen.
				_btnBrowse_Click(null, null);
			}
		}

		public override void OnResetPage()
		{
			base.OnResetPage();
			Context.FileName = string.Empty;
        }

		public override bool OnNextPage()
		{
			bool canLoad = false;
			// Only an empty or unreadable file stops the wizard. Prefix and compatibility messages
			// do not block.
			var error = Context.ValidateFile(out canLoad);
			if (!canLoad)
			{
				MPErrorReport.ReportError(Wizard, SharedLibrary.Properties.Localizable.StrError, new Exception(error));
				return false;
			}
			return true;
		}

		private void _btnBrowse_Click(object sender, RoutedEventArgs e)
        {
			GetFileName();
        }

		private void GetFileName()
		{
			var prefixes = Context.SystemFilePrefixes;
			var filter = string.Empty;
			if (prefixes != null && prefixes.Any())
			{
				// Each prefix becomes a pattern such as "MC*.out", placed ahead of the generic
				// .out filter. With no prefixes, only the generic filter is used.
				var prefixList = prefixes.Format(";", f => string.Format("{0}*.{1}", f, _extCoff));
				filter = string.Format(StringTable.CoffFilesMultiFilterForX, Context.ProductName, prefixList);
			}
			if (!string.IsNullOrEmpty(filter))
			{
				filter += string.Format("|{0}{1}", StringTable.CoffFilesFilter, _extCoff);
			}
			else
			{
				filter = StringTable.CoffFilesFilter + _extCoff;
			}
			var dialog = new FileOpenDialog(_extCoff)
			{
				Title = StringTable.StrChooseFile,
				Filter = filter,
				FilterIndex = 0,
				DefaultExt = _extCoff
			};

			var okay = dialog.ShowDialog(Wizard);
			// A cancelled or closed dialog keeps the previous file name.
			if (okay != true)
				return;
			Context.FileName = dialog.FileName;
			// This reads the base flag, not the overridden getter. The change notification
			// afterwards makes bindings re-read the overridden value.
			if (base.CanMoveToNextPage)
			{
				PromptText = DefaultPromptText;
			}
			else
			{
                PromptText = string.Empty;
            }
			NotifyPropertyChanged("CanMoveToNextPage");
		}
	}
}
