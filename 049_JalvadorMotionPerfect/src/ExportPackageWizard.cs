/*
 * Builds the package-export wizard. One ExportPackageContext serves as the DataContext for four
 * pages, added in order. Finishing creates the package once and shows a message offering e-mail,
 * file or raw export, and each choice can first run the project-key wizard. Both public
 * CreateWizard overloads funnel into CreateWizardCore with a flag marking whether the source is a
 * group.
 */
using System;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using static Jalvador.SharedLibrary.MPMessageBox;

namespace Jalvador.MotionPerfect
{
	internal static class ExportPackageWizard
	{
		// returns true if successful
		private static bool GenerateProjectKey(ExportPackageContext context)
		{
			try
			{
				var wnd = ProjectEncryptWizard.CreateProjectKeyGenerationWizard(context, false);
				bool? result = context.MainWindow.ShowChildDialog(context.MainWindow.Window, wnd, true, WindowLocation.Centered);

				// Only an explicit true counts as success; false or null yields false, and an
				// exception is reported and also yields false.
				return result == true;
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(context.MainWindow.Window, SharedLibrary.Properties.Localizable.StrError, ex);
			}

			return false;
		}

		private static WizardDialog CreateWizardCore(IMainWindow mw, IProject project, string sourceId, string displayName, bool sourceIsGroup)
		{
			var context = new ExportPackageContext(mw, project, sourceId, displayName, sourceIsGroup);

			var dlg = new WizardDialog
			{
				Height = 460,
				Title = LocalResources.StringTable.TitleCreatePackage,
				DataContext = context
			};

			dlg.Finish += delegate
			{
				// All three export buttons below share the single package created here.
				dlg.DialogResult = true;

				var package = context.CreatePackage();

				// A project key is offered only when the built-in encryption group is not used.
				var msgContent = new PackageGeneratedMessageContent
				{
					NeedsProjectKey = !context.UseBuiltInEncryptionGroup
				};

				msgContent.__btnSendViaEmail.Click += (s1, e1) =>
				{
					// The && skips key generation when it is not requested. The context is passed
					// on only if key generation succeeded; otherwise null is passed.
					bool result = msgContent.GenerateProjectKey && GenerateProjectKey(context);
					ExportPackageContext.ExportViaEmail(mw, package, result ? context : null);
				};

				msgContent.__btnExportToFile.Click += (s1, e1) =>
				{
					if(msgContent.GenerateProjectKey)
					{
						// The file exports ignore whether key generation succeeded and export
						// regardless.
						GenerateProjectKey(context);
					}

					ExportPackageContext.ExportToFile(mw, package);
				};

				msgContent.__btnExportRaw.Click += (s1, e1) =>
				{
					if (msgContent.GenerateProjectKey)
					{
						GenerateProjectKey(context);
					}

					// The extra true argument is all that separates the raw export from the plain
					// file export above.
					ExportPackageContext.ExportToFile(mw, package, true);
                };

				Show(Outlook.Information, mw.Window, LocalResources.StringTable.TitlePackageCreatedSuccessfully, msgContent, new[] {SharedLibrary.Properties.Localizable.StrClose}, Pelrorix.Windows.Controls.TaskDialogResult.CustomButton1);
			};

			// wizard pages
			dlg.AddPage(new ExportPackagePage_Properties(dlg));
			dlg.AddPage(new ExportPackagePage_AdditionalElements(dlg));
			dlg.AddPage(new ExportPackagePage_SetEncryptPassword(dlg));
			dlg.AddPage(new ExportPackagePage_Preview(dlg));

			return dlg;
		}

		public static WizardDialog CreateWizard(IMainWindow mw, IProject project, IProjectItem item)
		{
			return CreateWizardCore(mw, project, item.Id, item.DisplayName, false);
		}

		public static WizardDialog CreateWizard(IMainWindow mw, IProject project, ItemGroupNormal sourceGroup)
		{
			// The null-conditionals let a null group pass a null Id and name, while the item
			// overload dereferences item directly.
			return CreateWizardCore(mw, project, sourceGroup?.Id, sourceGroup?.DisplayName, true);
		}
	}
}
