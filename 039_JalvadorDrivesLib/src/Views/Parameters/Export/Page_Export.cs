/*
 * Drives the export wizard's progress page. It listens to the ExportParameters context for
 * progress reports and property changes, shows the latest message and percentage, and swaps the
 * close button between abort and the default text while the export runs. When the page is shown,
 * it sets the export target text. After the export, the page can open the result and close the
 * wizard. Event subscriptions follow the current data context, so a replaced context stops
 * updating this page.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Parameters.Export;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Parameters.Export
{
    public partial class Page_Export : ExportParametersPageBase
    {
        /// <summary>
        /// Holds the context instance whose events are subscribed, so that exact instance can be
        /// unsubscribed when the data context changes.
        /// </summary>
        private ExportParameters _exportParameters;
        private string _progressText;
        private string _exportTarget;
        
        public Page_Export(WizardDialog parent) : base(Localizable.StrExport, Localizable.StrExportParameters, parent, true)
        {
            InitializeComponent();
            // These subscriptions are made on Context, and the same instance is stored below, so
            // the first DataContextChanged removes them instead of leaving a duplicate pair.
            Context.ExportParametersProgress += Context_ExportParametersProgress;
            Context.PropertyChanged += Context_PropertyChanged;
            DataContextChanged += Page_Export_DataContextChanged;
            _exportParameters = Context;
        }

        /// <summary>
        /// Update context when datacontext is changed
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event Arguments</param>
        private void Page_Export_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the old context before adopting the new one keeps progress from a
            // stale export off this page.
            if (_exportParameters != null)
            {
                _exportParameters.ExportParametersProgress -= Context_ExportParametersProgress;
                _exportParameters.PropertyChanged -= Context_PropertyChanged;
            }
            _exportParameters = Context;
            if (_exportParameters != null)
            {
                _exportParameters.ExportParametersProgress += Context_ExportParametersProgress;
                _exportParameters.PropertyChanged += Context_PropertyChanged;
            }
        }

        /// <summary>
        /// Can go to previous page
        /// </summary>
        public override bool CanMoveToPrevPage => base.CanMoveToPrevPage && Context.ExportCompleted && Context.HasErrorOnExport;

        /// <summary>
        /// When changing the export complete, change the close button text
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void Context_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ExportParameters.ExportCompleted))
            {
                // While ExportCompleted is false, the close button reads as an abort. Raising the
                // CanMoveToPrevPage change lets the back button re-evaluate, since its value
                // depends on ExportCompleted.
                CloseButtonText = _exportParameters.ExportCompleted ? WizardPageBase.DefaultCloseButtonText : Localizable.btnTextAbort;
                NotifyPropertyChanged(nameof(CanMoveToPrevPage));
            }
        }

        /// <summary>
        /// Set the progress messages
        /// </summary>
        /// <param name="message">Progress message</param>
        /// <param name="percentage">Progress status</param>
        private void Context_ExportParametersProgress(string message, int percentage)
        {
            ProgressText = message;
            // The percentage goes to the base class's cancelable operation, and the message is
            // bound through ProgressText.
            CancelableOperation.Progress.Percentage = percentage;
        }


        protected override bool RecognizeState(IFunctionState state) => state is State_Export;

        /// <summary>
        /// Replace progress quote
        /// </summary>
        /// <param name="message">Message</param>
        protected override void OnMessageLogged(string message)
        {
            base.OnMessageLogged(message);
            // Blank log messages are ignored, so they never wipe the last shown progress text.
            if (!string.IsNullOrWhiteSpace(message))
                ProgressText = message;
        }

        /// <summary>
        /// Export progress quote
        /// </summary>
        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                if (_progressText != value)
                {
                    _progressText = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Open target folder by rounting event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Routing event</param>
        private void OpenFileLocation_Click(object sender, RoutedEventArgs e)
        {
            if (Context.ExportType == ExportTypes.File)
            {
                // The path is quoted so explorer treats a path with spaces as one argument.
                // /select opens the folder with the file highlighted.
                string argument = "/select, \"" + Context.FileName + "\"";
                Process.Start("explorer.exe", argument);
            }
            else if (Context.ExportType == ExportTypes.StartupProgram)
            {
                // The startup-program target is found by the fixed name "STARTUP" in the main
                // window's project.
                Program program = MPSingletons.MainWindow.Project.FindItemByName<Program>("STARTUP");
                MPSingletons.MainWindow.OpenProgramEditor(program);
            }

            // The wizard closes after either branch, and also when the export type matches
            // neither.
            Wizard.Close();
        }

        public override void OnActivatePage()
        {
            if (Context.ExportType == ExportTypes.StartupProgram)
            {
                ExportTarget = Jalvador.SharedLibrary.Properties.Localizable.StrStartupProgram;
            }
            else
            {
                // Any export type other than StartupProgram shows the chosen file path.
                ExportTarget = Context.FileName;
            }
            base.OnActivatePage();
        }

        /// <summary>
        /// Export target text
        /// </summary>
        public string ExportTarget
        {
            get => _exportTarget;
            set
            {
                if (_exportTarget != value)
                {
                    _exportTarget = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
