namespace Jalvador.MotionPerfect
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using Jalvador.Themes;
    using Jalvador.MotionPerfect.LocalResources;
    using Jalvador.SharedLibrary;

    /// <summary>
    /// Interaction logic for WindowConnectToController.xaml
    /// </summary>
    public partial class WindowConnectToController : TWindow, IHelp
    {
        #region Enable Binding
        //Creates a new command.
        public static readonly RoutedUICommand Cmd_ApplyAndConnect =
                new RoutedUICommand(StringTable.StrApplyAndConnect, "Cmd_ApplyAndConnect", typeof(WindowConnectToController));
        #endregion

        private Controller _c;

        #region IHelp Members

        public string HelpKeyword
        {
            get { return @"MotionPerfect/Connection_Dialog"; }
        }
        #endregion

        public bool IsEditOnly { get; private set; }

        /// <summary>
        /// Passes the controller's current settings, or null when there is no controller. _c is
        /// assigned only after the chained constructor has run, so LoadSettings runs without it.
        /// </summary>
        public WindowConnectToController(Controller c) : this((c == null) ? null : c.ConnectionSettings, false)
        {
            _c = c;
        }

        public WindowConnectToController(ConnectionSettings cs, bool isEditOnly)
        {
            // Set before InitializeComponent so XAML bindings resolve against this window from the
            // start.
            DataContext = this;
            IsEditOnly = isEditOnly;
            InitializeComponent();
            Settings = cs;
            // _uiConnectionProperties exists only after InitializeComponent, so this has to follow
            // it.
            _uiConnectionProperties.LoadSettings(cs);
            TryToConnect = ConnectionState.Disconnected;
        }

        public ConnectionSettings Settings
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Button's event handler acceptAndTryToConnect.
        /// set the tryToConnect flag and close the Owner Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            ApplyConnectionSettings(ConnectionState.Disconnected);
        }
        private void btnApplyAndConnectSync_Click(object sender, RoutedEventArgs e)
        {
            ApplyConnectionSettings(ConnectionState.ConnSync);
        }

        private void btnApplyAndConnectTool_Click(object sender, RoutedEventArgs e)
        {
            ApplyConnectionSettings(ConnectionState.ConnTool);
        }

        private void btnApplyAndConnectDirect_Click(object sender, RoutedEventArgs e)
        {
            ApplyConnectionSettings(ConnectionState.ConnDirect);
        }

        private void ApplyConnectionSettings(ConnectionState cs)
        {
            // Settings are read before DialogResult is set, so the caller sees the edited values
            // once ShowDialog returns. Setting DialogResult closes a window shown with ShowDialog.
            GetSettings();
            TryToConnect = cs;
            this.DialogResult = true;
        }

        /// <summary>
        /// Gets the input setting systems and store them in csItem.
        /// </summary>
        private void GetSettings()
        {
            Settings = _uiConnectionProperties.GetSettings();
            if (_c != null)
            {
                // Only the Controller constructor sets _c. With the edit-only constructor the
                // result is available through Settings alone.
                _c.ConnectionSettings = Settings;
            }
        }

        /// <summary>
        /// Determines whether the [can execute] [the specified sender].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        private void Cmd_ApplyAndConnect_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command can be queried while the named control field is still null.
            e.CanExecute = _uiConnectionProperties != null && _uiConnectionProperties.HasConnectionSettings;
        }

        /// <summary>
        /// Executes the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void Cmd_ApplyAndConnect_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // With a comms port, this keeps whatever TryToConnect already holds, which the caller
            // may set before showing the dialog. Otherwise it uses ConnectionState.External.
            ApplyConnectionSettings(_uiConnectionProperties.DefinesCommsPort ? TryToConnect : ConnectionState.External);
        }

        public ConnectionState TryToConnect { get; set; }
    }
}
