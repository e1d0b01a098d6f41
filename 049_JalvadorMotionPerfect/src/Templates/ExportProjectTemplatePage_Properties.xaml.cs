/*
 * A wizard page where the user sets the name, version, icon and help file of a project template
 * being exported, all held on the wizard's shared context. The constructor shares the dialog's
 * data context and listens for context changes, so edits to the name or version make the page
 * re-raise CanMoveToNextPage. On activation the page fetches the INSTALLED templates, which
 * ValidateName uses to reject duplicate names, then validates the current values. The browse
 * handlers write chosen file paths onto the context, and the reset handlers clear them.
 */
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.PredefinedObjects;
using Jalvador.SharedLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect.Templates
{
   public partial class ExportProjectTemplatePage_Properties : ExportProjectTemplatePage_Base
   {
      /// <summary>
      /// Set only when the page is activated; until then ValidateName skips the duplicate-name
      /// check.
      /// </summary>
      private IEnumerable<ProjectTemplate> _templates;

      public ExportProjectTemplatePage_Properties(WizardDialog dialog)
         : base(
           LocalResources.StringTable.StrTemplateProperties,
           LocalResources.StringTable.StrSpecifyProjectTemplateProperties,
           dialog)
      {
         // Assigned before InitializeComponent so bindings created from the markup resolve against
         // the dialog's data context from the start.
         DataContext = dialog.DataContext;

         InitializeComponent();

         Context.PropertyChanged += OnContextPropertyChanged;
      }

      void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == nameof(Context.DisplayName) || e.PropertyName == nameof(Context.VersionString))
         {
            // Only the name and version affect whether the page is valid, so other context changes
            // are ignored here.
            NotifyPropertyChanged(nameof(CanMoveToNextPage));
         }
      }

      public override void OnActivatePage()
      {
         // Loaded before the validation below so the duplicate-name check runs against the current
         // installed list.
         UpdateTemplates(Singleton<ProjectTemplateManagerImpl>.Instance.GetTemplates(PredefinedObject.PredefinedObjectType.INSTALLED, false));

         base.OnActivatePage();

         // Validating on activation shows problem tooltips at once for values already filled in.
         ValidateName(Context.DisplayName);
         ValidateVersion(Context.VersionString);
      }

      void UpdateTemplates(IEnumerable<ProjectTemplate> templates)
      {
         _templates = templates;
      }

      private void ButtonBrowseForImageClick(object sender, System.Windows.RoutedEventArgs e)
      {
         try
         {
            var context = Context;

            FileOpenDialog oFOpenFileDialog = new FileOpenDialog("TemplateIcon");

            oFOpenFileDialog.Filter = LocalResources.StringTable.FilterImageFiles;
            oFOpenFileDialog.DefaultExt = "png";

            // The comparison ignores case, so picking the same path again, even with different
            // casing, leaves the context untouched.
            if (oFOpenFileDialog.ShowDialog() == true
               && string.Compare(context.IconPath, oFOpenFileDialog.FileName, true) != 0)
            {
               var height = 0;
               var width = 0;

               SharedLibrary.ImageTools.GetImageInfo(oFOpenFileDialog.FileName, out height, out width);

               // Example: a 48x48 image triggers the prompt, and any answer other than Yes returns
               // with IconPath unchanged; a 32x32 image skips the prompt.
               if ((height != 32 || width != 32)
                 && MPMessageBox.Show(
                       MPMessageBox.Outlook.Default,
                       Wizard,
                       LocalResources.StringTable.StrResizeImage,
                       string.Format(LocalResources.StringTable.StrRecommendedIconSizeIs_0_x_1___, 32, 32),
                       Pelrorix.Windows.Controls.TaskDialogButton.Yes_No,
                       Pelrorix.Windows.Controls.TaskDialogResult.Yes,
                       true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
               {
                  return;
               }

               context.IconPath = oFOpenFileDialog.FileName;
            }
         }
         catch (System.Exception ex) when (!ex.IsCancel())
         {
            // Exceptions for which IsCancel is true are not caught here and propagate to the
            // caller.
            MPErrorReport.ReportError(Wizard, SharedLibrary.Properties.Localizable.StrError, ex);
         }
      }

      private void ButtonBrowseForHelpFileClick(object sender, System.Windows.RoutedEventArgs e)
      {
         try
         {
            var context = Context;

            FileOpenDialog oFOpenFileDialog = new FileOpenDialog("TemplateHelpFile");

            oFOpenFileDialog.Filter = LocalResources.StringTable.FilterAllFiles;
            oFOpenFileDialog.DefaultExt = "pdf";

            if (oFOpenFileDialog.ShowDialog() == true
               && string.Compare(context.HelpFile, oFOpenFileDialog.FileName, true) != 0)
            {
               context.HelpFile = oFOpenFileDialog.FileName;
            }
         }
         catch (System.Exception ex) when (!ex.IsCancel())
         {
            MPErrorReport.ReportError(Wizard, SharedLibrary.Properties.Localizable.StrError, ex);
         }
      }

      private void ButtonUseDefaultClick(object sender, System.Windows.RoutedEventArgs e)
      {
         Context.IconPath = String.Empty;
      }

      private void ButtonResetClick(object sender, System.Windows.RoutedEventArgs e)
      {
         Context.HelpFile = String.Empty;
      }

      public bool ValidateName(string name)
      {
         // Null becomes empty and the value is trimmed, so " Foo " is checked as "Foo"; the
         // context value itself is not changed.
         name = name == null ? string.Empty : name;
         name = name.Trim();

         var problem = string.Empty;

         if (!ProjectTemplate.CanBeTemplateName(name, out problem))
         {
            // The tooltip target is checked for null, but the name still fails either way.
            if (__name != null)
               ShowProblemTooltip(problem, __name);

            return false;
         }

         // Matching ignores case, so "MyTemplate" is rejected if "mytemplate" is installed.
         if (_templates != null
            && _templates.FirstOrDefault(t => string.Compare(t.DisplayName, name, true) == 0) != null)
         {
            if (__name != null)
               ShowProblemTooltip(LocalResources.StringTable.StrInstalledTemplateWithThisNameExists, __name);

            return false;
         }
         
         // Reached only when both checks pass, clearing any earlier name problem.
         HideProblemTooltip();

         return true;
      }

      public bool ValidateVersion(string version)
      {
         version = version == null ? string.Empty : version.Trim();

         // The version is optional: null, empty or whitespace-only input passes.
         if (String.IsNullOrEmpty(version))
         {
            return true;
         }

         var problem = string.Empty;

         if (!VersionStringComparer.CanBeVersion(version, out problem))
         {
            if (__version != null)
               ShowProblemTooltip(problem, __version);

            return false;
         }

         return true;
      }

      public override bool CanMoveToNextPage
      {
         get
         {
            // Both validators show tooltips as a side effect, and because && short-circuits, the
            // version is neither checked nor flagged while the name is invalid.
            return Context != null && ValidateName(Context.DisplayName) && ValidateVersion(Context.VersionString);
         }
      }
   }
}
