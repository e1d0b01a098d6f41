using System;
using System.Windows.Controls;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary.WizardAssistant
{
    /// <summary>
    /// Interaction logic for ProgressAndRemainingTimeWithErrorControl.xaml: a wizard page's progress
    /// bar with its message, the estimated remaining time and the error that ended the work.
    /// </summary>
    public partial class ProgressAndRemainingTimeWithErrorControl : UserControl
    {
        /// <summary>
        /// The state a wizard's long operation reports: progress in percent, a message, the
        /// remaining time estimated from the time taken so far, and an error message.
        /// </summary>
        public class MyModel : NotifyPropertyChangedBase
        {
            private double _progress;
            private string _message;
            private string _errorMessage;
            private TimeSpan _remainingTime = TimeSpan.FromTicks(-1L);
            private DateTime _startTime = DateTime.Now;
            private ProgressAndRemainingTimeWithErrorControl _view;

            /// <summary>
            /// The control showing this model, created on first access.
            /// </summary>
            public ProgressAndRemainingTimeWithErrorControl View
            {
                get { if (_view == null) _view = new ProgressAndRemainingTimeWithErrorControl(this); return _view; }
            }

            /// <summary>
            /// Progress in percent (0..100).
            /// </summary>
            public double Progress
            {
                get { return _progress; }
                set { if (_progress != value) { _progress = value; NotifyPropertyChanged("Progress"); } }
            }

            public string Message
            {
                get { return _message; }
                set { if (_message != value) { _message = value; NotifyPropertyChanged("Message"); } }
            }

            /// <summary>
            /// The error that stopped the operation; null or empty while there is none.
            /// </summary>
            public string ErrorMessage
            {
                get { return _errorMessage; }
                set
                {
                    if (_errorMessage != value)
                    {
                        _errorMessage = value;
                        NotifyPropertyChanged("ErrorMessage");
                        NotifyPropertyChanged("HasError");
                    }
                }
            }

            public bool HasError => !string.IsNullOrEmpty(_errorMessage);

            /// <summary>
            /// Estimated time left; a negative span means it is not known.
            /// </summary>
            public TimeSpan RemainingTime
            {
                get { return _remainingTime; }
                set
                {
                    if (_remainingTime != value)
                    {
                        _remainingTime = value;
                        NotifyPropertyChanged("RemainingTime");
                        NotifyPropertyChanged("RemainingTimeText");
                    }
                }
            }

            public string RemainingTimeText => _remainingTime.Ticks < 0 ? string.Empty
                : string.Format(Properties.Localizable.StrEstimatedRemainingTime_0_, _remainingTime.ToString(@"hh\:mm\:ss"));

            /// <summary>
            /// Starts a new operation: no progress, message or error, remaining time unknown.
            /// </summary>
            public void Reset()
            {
                Progress = 0;
                Message = null;
                ErrorMessage = null;
                ResetRemainingTime();
                _startTime = DateTime.Now;
            }

            public void ResetRemainingTime()
            {
                RemainingTime = TimeSpan.FromTicks(-1L);
            }

            /// <summary>
            /// Sets the progress and estimates the time left from the time taken since Reset:
            /// at 25% after 10 s, 30 s remain.
            /// </summary>
            public void UpdateProgressAndRemainingTime(double progress)
            {
                Progress = progress;
                if (progress <= 0)
                {
                    ResetRemainingTime();
                    return;
                }
                var elapsed = DateTime.Now - _startTime;
                RemainingTime = TimeSpan.FromTicks((long)(elapsed.Ticks * (100.0 - Math.Min(progress, 100.0)) / progress));
            }
        }

        public ProgressAndRemainingTimeWithErrorControl(MyModel model)
        {
            DataContext = model;
            InitializeComponent();
        }
    }
}
