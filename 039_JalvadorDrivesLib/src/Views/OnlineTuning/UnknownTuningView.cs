/*
 * View shown when the tuning mode is unknown. Its retry button asks the UnknownTuning data context
 * to read the tuning mode again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    /// <summary>
    /// Interaction logic for UnknownTuningView.xaml
    /// </summary>
    public partial class UnknownTuningView : TuningBaseView
    {
        public UnknownTuningView() : base()
        {
            InitializeComponent();
        }

        private void OnRetryToReadTuninigMode_Click(object sender, RoutedEventArgs e)
        {
            // If the data context is of any other type, the click does nothing.
            UnknownTuning unknownTuning = this.DataContext as UnknownTuning;

            if (unknownTuning != null)
            {
                try
                {
                    // A failure is shown in a message box with the exception text instead of
                    // propagating.
                    unknownTuning.RefreshTuningMode();
                }
                catch (Exception exc)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.OK, this, Localizable.StrError, exc.Message, true);
                }
            }
        }
    }
}
