/*
 * Checks the package name and version on the properties page of the export wizard, and lets the
 * user pick an icon and a help file. When the page is activated, it splits the installed packages
 * into those with the context's Id and all the others. Names are checked against the others, and
 * versions against the same-Id set. Edits to DisplayName or VersionString re-run validation and
 * re-raise CanMoveToNextPage, so the wizard's next-step state follows the typing. Validate shows
 * only the first failure, as a tooltip on that field.
 */
using System;
using System.Linq;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
	public partial class ExportPackagePage_Properties
	{
		public ExportPackagePage_Properties(WizardDialog dlg)
			: base(StringTable.StrProperties, StringTable.StrEnterPackageRelatedInformation, dlg)
		{
			InitializeComponent();

			Context.PropertyChanged += OnContextPropertyChanged;
		}

		private void OnContextPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ExportPackageContext.DisplayName) ||
			    e.PropertyName == nameof(ExportPackageContext.VersionString))
			{
				// Validation runs without moving focus, so typing is not interrupted.
				// CanMoveToNextPage is computed, so it needs its own notification to refresh
				// bindings.
				Validate(false);
				NotifyPropertyChanged(nameof(CanMoveToNextPage));
			}
		}

		private void ButtonBrowseForImageClick(object sender, RoutedEventArgs e)
		{
			var ctx = Context;

			var dlg = new FileOpenDialog("PackageIcon")
			{
				Filter = StringTable.FilterImageFiles,
				DefaultExt = "png"
			};

			// The comparison ignores case, so picking the same path again (even with different
			// casing) leaves IconPath untouched.
			if (dlg.ShowDialog() == true && string.Compare(ctx.IconPath, dlg.FileName, true) != 0)
			{
				int width = 0;
				int height = 0;

				ImageTools.GetImageInfo(dlg.FileName, out width, out height);

				// Any size other than 32x32 shows a prompt; for example, a 64x48 image triggers
				// it. The image is still used when the prompt returns Cancel, and any other result
				// leaves IconPath unchanged.
				if (width != 32 || height != 32)
				{
					if (MPMessageBox.Show(MPMessageBox.Outlook.Question, Wizard, StringTable.StrResizeImage, string.Format(StringTable.StrRecommendedIconSizeIs_0_x_1___, 32, 32), TaskDialogButton.Cancel, TaskDialogResult.Cancel) !=
					    TaskDialogResult.Cancel)
					{
						return;
					}
				}

				ctx.IconPath = dlg.FileName;
			}
		}

		private void ButtonBrowseForHelpFileClick(object sender, RoutedEventArgs e)
		{
			try
			{
				var ctx = Context;

				var dlg = new FileOpenDialog("TemplateHelpFile")
				{
					Filter = StringTable.FilterAllFiles,
					DefaultExt = "pdf"
				};

				if (dlg.ShowDialog() == true && string.Compare(ctx.HelpFile, dlg.FileName, true) != 0)
				{
					ctx.HelpFile = dlg.FileName;
				}
			}
			catch (Exception ex)
			{
				// Cancellation exceptions end the browse silently; only other errors are reported.
				if (!ex.IsCancel())
				{
					MPErrorReport.ReportError(Wizard, SharedLibrary.Properties.Localizable.StrError, ex);
				}
			}
		}

		private void ButtonUseDefaultClick(object sender, RoutedEventArgs e)
		{
			Context.IconPath = string.Empty;
		}

		private void ButtonResetClick(object sender, RoutedEventArgs e)
		{
			Context.HelpFile = string.Empty;
		}

		private System.Collections.Generic.IEnumerable<ItemPackage> _packagesSameId;
		private System.Collections.Generic.IEnumerable<ItemPackage> _packagesOtherId;

		public void UpdatePackages(string groupId)
		{
			var allPackages = Singleton<ItemPackageManagerImpl>.Instance.GetPackages(true);

			// Both Where calls are deferred, so each later enumeration re-filters allPackages
			// against the groupId captured here.
			_packagesSameId  = allPackages.Where(p => p.Id == groupId);
			_packagesOtherId = allPackages.Where(p => p.Id != groupId);
		}

		private string ValidateVersion(string version)
		{
			// The checks run in order (empty, duplicate, format), and the first failing message is
			// returned; null means the version is valid.
			if (string.IsNullOrEmpty(version))
				return StringTable.StrEnterVersionOfThePackage;

			// Before UpdatePackages has run, the set is null and the duplicate check is skipped.
			if (_packagesSameId != null && _packagesSameId.Any(p => p.VersionString == version))
				return StringTable.StrThatVersionOfThePackageAlreadyExists;

			if (!VersionStringComparer.CanBeVersion(version, out string message))
				return message;

			return null;
		}

		private void DeferredFocus(UIElement element)
		{
			// Focus is queued on the dispatcher so it runs after the current work, such as page
			// activation, has finished.
			if (!element.IsFocused)
				Dispatcher.BeginInvoke((Action) (() => element.Focus()));
		}


		/// <summary>
		/// The name is checked before the version and the method returns at the first failure, so
		/// at most one tooltip shows. Passing true also moves focus to the failing field.
		/// </summary>
		public bool Validate(bool focusError)
		{
			var context = Context;

			// name
			var message = ItemPackage.CheckIfNameIsValid(context.DisplayName, _packagesOtherId, null);

			if(!string.IsNullOrWhiteSpace(message))
			{
				ShowProblemTooltip(message, __name);

				if (focusError)
					DeferredFocus(__name);

				return false;
			}

			// version
			message = ValidateVersion(context.VersionString);

			if(!string.IsNullOrEmpty(message))
			{
				ShowProblemTooltip(message, __version);

				if (focusError)
					DeferredFocus(__version);

				return false;
			}

			HideProblemTooltip();

			return true;
		}

		#region WizardPageBase overrides

		public override void OnActivatePage()
		{
			// The package lists must be refreshed before validating, so the duplicate checks use
			// the current Id.
			UpdatePackages(Context.Id);
			base.OnActivatePage();
			Validate(true);
		}

		/// <summary>
		/// Each query also re-runs Validate(false), which updates the tooltip as a side effect.
		/// </summary>
		public override bool CanMoveToNextPage => Context != null && Validate(false);

		#endregion
	}
}
