/*
 * Supplies the problem-report wizard page where the user picks what to include, and a converter
 * that turns the numeric controller-files option into localized lowercase text. The page takes the
 * shared ReportOptions instance as its DataContext, so its XAML bindings read and write that
 * object directly.
 */
using ST = Jalvador.MotionPerfect.LocalResources.StringTable;
using MPSharedLibrary = Jalvador.SharedLibrary;

using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    using static ReportProblemWizard;

    #region ReportProblemPage_Options Class

    /// <summary>
    /// Interaction logic for ReportProblemPage_Options.xaml
    /// </summary>
    public partial class ReportProblemPage_Options : MPSharedLibrary.WizardPageBase
    {
        public ReportProblemPage_Options(MPSharedLibrary.WizardDialog dialog, ReportOptions options)
            :base(ST.StrOptions, ST.StrSelectWhatToIncludeInReport, dialog)
        {
            // Assigned before InitializeComponent so bindings created while the XAML loads already
            // see the options object.
            DataContext = options;

            InitializeComponent();
        }

    }

    #endregion ReportProblemPage_Options Class

    #region ControllerFilesToTextConverter Class

    /// <summary>
    ///  Converts controller files options into presentable text.
    /// </summary>
    public class ControllerFilesToTextConverter : BaseLib.Singleton<ControllerFilesToTextConverter>, System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // DoNothing leaves the bound target at its current value instead of clearing it.
            if (value == null) return System.Windows.Data.Binding.DoNothing;

            // Parses the value's string form, so both an int and an enum with numeric values work.
            // For example, 3 maps to the programs-and-hidden-files text. A non-numeric string
            // throws FormatException.
            switch (Int32.Parse(value.ToString()))
            {
                case 1: return ST.StrPrograms_LowerCase;
                case 2: return ST.StrHiddenFiles_LowerCase;
                case 3: return ST.StrProgramsAndHiddenFiles_LowerCase;
            }

            // Any other number, such as 0 or 4, leaves the target unchanged.
            return System.Windows.Data.Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: edits to the text never flow back to the option.
            return System.Windows.Data.Binding.DoNothing;
        }

        #endregion IValueConverter Members
    }

    #endregion ControllerFilesToTextConverter Class
}
