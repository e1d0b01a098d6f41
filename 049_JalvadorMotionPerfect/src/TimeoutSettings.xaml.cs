using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.Themes;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Jalvador.MotionPerfect
    {
    public partial class TimeoutSettings : TWindow, INotifyPropertyChanged, IHelp
        {
        /// <summary>
        /// Constructor
        /// </summary>
        public TimeoutSettings()
            {
            // Setup data context        
            DataContext = this;

            // Initialize dialog
            InitializeComponent();
            }

        #region IHelp

        public string HelpKeyword { get { return "MotionPerfect"; } }

        #endregion

        #region Event Handling

        /// <summary>
        /// Called when the OK dialog is clicked
        /// </summary>
        private void OnOKClick(object sender, RoutedEventArgs e)
            {
            // If no error, accept input
            if (IsDataValid)
                {
                // When IsDataValid is false the window stays open and the error tooltip shown by
                // Validate explains why.
                DialogResult = true;
                }

            // Else error displayed in error tooltip
            }

        /// <summary>
        /// Called when the default button is clicked
        /// </summary>
        private void OnDefaultClick(object sender, RoutedEventArgs e)
            {
            // Each setter runs Validate, so the warnings and IsDataValid are recomputed after
            // every one of these three assignments.
            var settings = ConnectionSettingsVoid.Instance;
            ConnectTimeout = settings.TimeoutConnect;
            DataTimeout = settings.TimeoutData;
            CommandTimeout = settings.TimeoutCommand;
            }

        #endregion Event Handling

        #region ValidationMethods

        /// <summary>
        /// Simple method that check if a timeout value is valid
        /// </summary>
        /// <param name="value">Value to be validated</param>
        /// <returns>Error message or null if no error</returns>
        static string ValidateTimeoutValue(int value)
            {
            // The range 100 to 60000 is inclusive. 100 and 60000 return null, while 99 and 60001
            // return the warning text. This is only a warning and never changes IsDataValid.
            if (value < 100 || value > 60000)
                {
                return LocalResources.StringTable.StrNotRecommendedTimeoutsLessOrGreaterThan;
                }

            return null;
            }

        /// <summary>
        /// Validate if the settings are correct and updates the properties
        /// that hold the tooltips displayed above the textboxes
        /// </summary>
        public void Validate()
            {
            // Assume it is valid
            IsDataValid = true;

            // Connect timeout
            if (ConnectTimeout <= 0)
                {
                // Only a value of zero or less makes the data invalid; the range checks set
                // warnings only. IsDataValid is reset to true at the start of each call, so the
                // latest call decides.
                IsDataValid = false;
                // All three checks share the one ErrorTooltip instance created by
                // ShowErrorTooltipFor.
                ShowErrorTooltipFor(__tbConnect, LocalResources.StringTable.StrTimeoutShouldBeAPositiveValue);
                }

            // A value of zero or less also gets this warning, because it is below 100.
            ConnectTimeoutWarning = ValidateTimeoutValue(ConnectTimeout); ;

            // Data timeout
            if (DataTimeout <= 0)
                {
                IsDataValid = false;
                ShowErrorTooltipFor(__tbData, LocalResources.StringTable.StrTimeoutShouldBeAPositiveValue);
                }

            // The data timeout has its own limit and no lower warning. 101 warns, while 100 and 1
            // do not.
            if (DataTimeout > 100)
                {
                DataTimeoutWarning = LocalResources.StringTable.StrItIsNotRecommendedToUseValuesBiggerThan100Ms;
                }
            else
                {
                DataTimeoutWarning = null;
                }

            // Command timeout
            if (CommandTimeout <= 0)
                {
                IsDataValid = false;
                ShowErrorTooltipFor(__tbCommand, LocalResources.StringTable.StrTimeoutShouldBeAPositiveValue);

                }

            CommandTimeoutWarning = ValidateTimeoutValue(CommandTimeout); ;
            }

        #endregion ValidationMethods

        #region Public properties

        /// <summary>
        /// Shows an error tooltip for the given UIElement.
        /// Error can be any type but it is recommended that any dependent
        /// object (such as label in a panel) is set as content
        /// for a tooltip.
        /// </summary>
        public void ShowErrorTooltipFor(UIElement placementTarget, Object errorTooltipContent)
            {
            // The tooltip is created on first use and then reused for every field.
            if (_errorTooltip == null)
                {
                _errorTooltip = new ErrorTooltip();
                }

            _errorTooltip.Show(placementTarget, errorTooltipContent, false);
            }

        /// <summary>
        /// Hides the error tooltip
        /// </summary>
        public void HideErrorTooltip()
            {
            if (_errorTooltip != null)
                {
                _errorTooltip.Hide();
                }
            }

        ErrorTooltip _errorTooltip;       
        string _connectTimeoutWarning;
        string _dataTimeoutWarning;
        string _commandTimeoutWarning;

        /// <summary>
        /// Returns if data entered is valid
        /// </summary>
        public bool IsDataValid
            {
            get
                {
                return _isDataValid;
                }
            private set
                {
                // PropertyChanged is raised only on an actual change. The OK button's IsEnabled is
                // bound to this property.
                if (_isDataValid != value)
                    {
                    _isDataValid = value;
                    NotifyPropertyChanged();
                    }
                }
            }
        bool _isDataValid = true;

        /// <summary>
        /// Timeout used for communication attempts 
        /// </summary>
        public int ConnectTimeout
            {
            get { return _connectTimeout; }
            set
                {
                if (_connectTimeout != value)
                    {
                    _connectTimeout = value;
                    NotifyPropertyChanged();
                    // The value is stored and announced before Validate runs, so an invalid entry
                    // is kept and OK stays disabled until all three values are positive.
                    Validate();
                    }
                }
            }
        /// <summary>
        /// The starting value of 1 is positive, so a fresh window is valid. The constructor does
        /// not call Validate, so every warning stays null until a value changes.
        /// </summary>
        int _connectTimeout = 1;

        /// <summary>
        /// Gets the connect warning.
        /// </summary>
        public string ConnectTimeoutWarning
            {
            get { return _connectTimeoutWarning; }
            private set
                {
                if(_connectTimeoutWarning != value)
                    {
                    _connectTimeoutWarning = value;
                    NotifyPropertyChanged();
                    }
                }
            }

        /// <summary>
        /// Timeout used for data transfer
        /// </summary>
        public int DataTimeout
            {
            get { return _dataTimeout; }
            set
                {
                if (_dataTimeout != value)
                    {
                    _dataTimeout = value;
                    NotifyPropertyChanged();
                    Validate();
                    }
                }
            }
        int _dataTimeout = 1;

        /// <summary>
        /// Gets the data warning.
        /// </summary>
        public string DataTimeoutWarning
            {
            get { return _dataTimeoutWarning; }
            private set
                {
                if (_dataTimeoutWarning != value)
                    {
                    _dataTimeoutWarning = value;
                    NotifyPropertyChanged();
                    }
                }
            }


        /// <summary>
        /// Timeout used for command execution
        /// </summary>
        public int CommandTimeout
            {
            get { return _commandTimeout; }
            set
                {
                if (_commandTimeout != value)
                    {
                    _commandTimeout = value;
                    NotifyPropertyChanged();
                    Validate();
                    }
                }
            }
        int _commandTimeout = 1;


        /// <summary>
        /// Gets the warning for command.
        /// </summary>
        public string CommandTimeoutWarning
            {
            get { return _commandTimeoutWarning; }
            private set
                {
                if(_commandTimeoutWarning != value)
                    {
                    _commandTimeoutWarning = value;
                    NotifyPropertyChanged();
                    }
                }
            }


        #endregion Properties

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = null)
            {
            if (PropertyChanged != null)
                {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
                }
            }

        #endregion
        }// class TimeoutSettings
    } // namespace Jalvador.MotionPerfect
