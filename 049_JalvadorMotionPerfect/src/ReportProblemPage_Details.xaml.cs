using ST = Jalvador.MotionPerfect.LocalResources.StringTable;
using MPSharedLibrary = Jalvador.SharedLibrary;

using System;
using System.Windows;

namespace Jalvador.MotionPerfect
{
    using static ReportProblemWizard;

    #region ReportProblemPage_Details Class

    /// <summary>
    /// Interaction logic for ReportProblemPage_Details.xaml
    /// </summary>
    public partial class ReportProblemPage_Details : MPSharedLibrary.WizardPageBase
    {
        /// <summary>
        /// Raised when the user asks to save the report to a file instead of sending it.
        /// </summary>
        public event EventHandler SaveToFile;

        public ReportProblemPage_Details(MPSharedLibrary.WizardDialog dialog, ReportOptions options)
            : base(ST.StrDetails, ST.StrAddDescriptionOfTheProblem, dialog)
        {
            DataContext = options;

            InitializeComponent();
        }

        private void OnSaveToFileClick(object sender, RoutedEventArgs e)
        {
            SaveToFile?.Invoke(this, EventArgs.Empty);
        }
    }

    #endregion ReportProblemPage_Details Class
}
