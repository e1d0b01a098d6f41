/*
 * Final page of the project template export wizard: it collects free-text tags and creates the
 * template when the wizard finishes. Whether the user can proceed is re-evaluated whenever the
 * context's minimum firmware version, supported product IDs or selection change. That check runs
 * the context's element validation and shows any failure as a tooltip. On finish the tags text is
 * split into the context's tag list before the template is created.
 */
using System;
using System.Windows;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.Templates
{
    public partial class ExportProjectTemplatePage_AdditionalElements : ExportProjectTemplatePage_Base
    {
        public ExportProjectTemplatePage_AdditionalElements(WizardDialog dialog) : base(StringTable.StrAdditionalElements, StringTable.StrSelectAdditionalElementsForProjectTemplate, dialog)
        {
            this.DataContext = this;

            // This page handles Finish, so template creation happens here rather than in the
            // wizard.
            dialog.Finish += OnWizardFinish;

            Context.PropertyChanged += Context_PropertyChanged;
            Context.SelectionChanged += Context_SelectionChanged;

            InitializeComponent();
        }

        private void Context_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these two context properties affect the validation below, so other changes are
            // ignored.
            if (e.PropertyName == nameof(ExportProjectTemplateContext.MinFwVersion)
                || e.PropertyName == nameof(ExportProjectTemplateContext.SupportedProductIDs))
            {
                NotifyPropertyChanged(nameof(CanMoveToNextPage));
            }
        }

        private void Context_SelectionChanged(object sender, System.EventArgs e)
        {
            NotifyPropertyChanged(nameof(CanMoveToNextPage));
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            NotifyPropertyChanged(nameof(CanMoveToNextPage));
            // Tags are shown as a comma-separated list and parsed back into the list in
            // `OnWizardFinish`.
            __tags.Text = EnumerableToStringFormatter.Format(this.Context.Tags, ", ");
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                if (Context == null)
                    return false;

                try
                {
                    // Validation signals a problem by throwing, and its message is shown as a
                    // tooltip over `__emptyPanelContainer`.
                    Context.ValidateForceElements();
                }
                catch (Exception x)
                {
                    ShowProblemTooltip(x.Message, __emptyPanelContainer);
                    return false;
                }

                HideProblemTooltip();
                return true;
            }
            set
            {
                // The getter always recomputes from the context, so the setter only forwards to
                // the base class.
                base.CanMoveToNextPage = value;
            }
        }

        private void OnWizardFinish(object sender, EventArgs e)
        {
            try
            {
                // The list is cleared first so the edited text replaces the old tags. For example,
                // "a, b" then a newline then "c" yields a, b and c, with empty pieces dropped.
                Context.Tags.Clear();
                foreach (var s in __tags.Text.Split(new string[] { "\r", "\n", "," }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var tag = s.Trim();
                    if (!string.IsNullOrWhiteSpace(tag))
                    {
                        Context.Tags.Add(tag);
                    }
                }

                Context.CreateTemplate();

                MPMessageBox.Show(MPMessageBox.Outlook.Information, Wizard, StringTable.StrTemplateCreated, StringTable.StrYouCanCreateProjectsFromTemplates, includeSupportString: true);

                // The dialog result is set to true only after the template has been created
                // without an exception.
                Wizard.DialogResult = true;

            }
            catch (Exception x)
            {
                // Cancellation is silent; any other failure is reported, and the dialog result
                // stays unset.
                if (!x.IsCancel())
                {
                    MPErrorReport.ReportError(Context.MainWindow.Window, SharedLibrary.Properties.Localizable.StrError, x);
                }
            }
        }
    }
}
