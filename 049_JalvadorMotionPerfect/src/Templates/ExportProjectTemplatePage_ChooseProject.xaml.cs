/*
 * First page of the template export wizard, where the user picks the source project and the items
 * to include. Next is enabled only when the context holds an actual project with at least one
 * selected item, and it is re-evaluated on project or selection changes. A three-state header
 * check box mirrors the selection: checked when every item is selected, unchecked when none is,
 * and indeterminate when mixed. Select-all and clear-all set `_doNotUpdateCheckBox` while changing
 * items, then refresh the header once.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;

using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.Templates
{
    public partial class ExportProjectTemplatePage_ChooseProject : ExportProjectTemplatePage_Base
    {
        public ExportProjectTemplatePage_ChooseProject(WizardDialog dialog) : base(StringTable.StrSourceProject, StringTable.StrSelectAProjectAndProgramsForTemplate, dialog)
        {
            DataContext = this;

            InitializeComponent();

            Context.PropertyChanged += OnContextPropertyChanged;
            Context.SelectionChanged += Context_SelectionChanged;
        }

        private void OnContextPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ExportProjectTemplateContext.Project))
            {
                NotifyPropertyChanged(nameof(CanMoveToNextPage));
                // A new project brings a different item list, so the header state is recomputed.
                UpdateIncludeHeaderCheckBox();
            }
        }

        private void Context_SelectionChanged(object sender, System.EventArgs e)
        {
            NotifyPropertyChanged(nameof(CanMoveToNextPage));
        }

        private void UpdateIncludeHeaderCheckBox()
        {
            // Skips updates while a bulk select or clear is in progress.
            if (_doNotUpdateCheckBox)
                return;

            if (__columnHeaderInclude != null && Context != null)
            {
                // For example, one selected and one unselected item sets both flags, and the
                // header becomes indeterminate (null).
                bool hasUnselected = Context.Items.FirstOrDefault(e => !e.IsSelected) != null;
                bool hasSelected = Context.Items.FirstOrDefault(e => e.IsSelected) != null;
                if (!hasUnselected)
                {
                    // An empty item list has no unselected item, so the header shows as checked.
                    __columnHeaderInclude.IsChecked = (bool?)BoxedBool.True;
                    return;
                }
                else if (!hasSelected)
                    __columnHeaderInclude.IsChecked = (bool?)BoxedBool.False;
                else
                    __columnHeaderInclude.IsChecked = null;
            }
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                if (Context == null)
                    return false;
                if (Context.Project == null)
                    return false;
                if (!Context.Project.IsProject)
                    return false;

                // At least one item must be selected before moving on.
                if (Context.Items.FirstOrDefault(e => e.IsSelected) == null)
                    return false;

                return true;
            }
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            UpdateIncludeHeaderCheckBox();
        }

        private void OnBrowse(object sender, RoutedEventArgs e)
        {
            FolderCleanupMode cleanUpMode;
            // Opens the browser for existing projects only, starting at the current source path. A
            // cancel leaves `SourceProjectPath` unchanged.
            var projectPath = BrowseForProjectPath(this, true, Context.SourceProjectPath, out cleanUpMode);
            if (!string.IsNullOrEmpty(projectPath))
            {
                Context.SourceProjectPath = projectPath;
            }
        }

        bool _doNotUpdateCheckBox = false;

        private void OnSelectAll(object sender, RoutedEventArgs e)
        {
            // The previous flag value is saved and restored rather than reset to false, so an
            // outer suppression stays in force. The header is then refreshed once for the whole
            // batch.
            bool save = _doNotUpdateCheckBox;
            _doNotUpdateCheckBox = true;
            foreach (var pe in Context.Items)
            {
                pe.IsSelected = true;
            }
            _doNotUpdateCheckBox = save;
            UpdateIncludeHeaderCheckBox();
        }

        private void OnClearAll(object sender, RoutedEventArgs e)
        {
            bool save = _doNotUpdateCheckBox;
            _doNotUpdateCheckBox = true;
            foreach (var pe in Context.Items)
            {
                pe.IsSelected = false;
            }
            _doNotUpdateCheckBox = save;
            UpdateIncludeHeaderCheckBox();
        }
    }
}
