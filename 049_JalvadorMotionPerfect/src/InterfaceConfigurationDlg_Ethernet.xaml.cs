/*
 * An Ethernet interface settings dialog that edits the values held by a
 * ControllerCommsParameters_Ethernet object. The static constructor registers one string
 * dependency property per Function_t. The constructor wraps each incoming value in a Value record
 * and pushes its text into the matching property. Later edits come back through
 * ValueChangedCallback, which parses the text, records any error and re-coerces Proceed.
 * ApplyChanges writes the working values back, stores only the modified ones, applies endpoint
 * changes and sets ChangesApplied. Both OK and the startup export run through it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.ETHERNET;
using Jalvador.MotionPerfect.StartupProgram;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for InterfaceConfigurationDlg_Ethernet.xaml
    /// </summary>
    public partial class InterfaceConfigurationDlg_Ethernet : TWindow, IDataErrorInfo, IHelp
    {
        #region sub-types

        /// <summary>
        /// Maps a Function_t to its value in the ethernet default parameter set. Ports are returned
        /// as strings so they can be assigned to the string-typed per-function properties.
        /// Functions without a case return DependencyProperty.UnsetValue, which LoadDefaultValue
        /// treats as nothing to load.
        /// </summary>
        public class DefaultValues
        {
            readonly Jalvador.SharedLibrary.XSD.ethernetParameters_t _defaults;

            public DefaultValues(Jalvador.SharedLibrary.XSD.ethernetParameters_t defaults)
            {
                // The constructor passes the result of an `as` cast, so a default parameter item
                // that is not ethernetParameters_t arrives here as null and is rejected.
                if (defaults == null)
                { throw new ArgumentNullException("defaults"); }
                _defaults = defaults;
            }

            public object this[Function_t type]
            {
                get
                {
                    switch (type)
                    {
                        case Function_t.IPAddress:
                            return (_defaults.IPAddress);
                        case Function_t.IPSubnetMask:
                            return (_defaults.SubnetMask);
                        case Function_t.DefaultPort:
                            return (_defaults.MPLinkPort.ToString());
                        case Function_t.IPDefaultGateway:
                            return (_defaults.DefaultGateway);
                        case Function_t.TokenPort:
                            return (_defaults.TokenLinkPort.ToString());
                        case Function_t.DataConfiguration:
                            return (_defaults.DataConfiguration);
                        case Function_t.ModbusTCPPort:
                            return (_defaults.ModbusTcpPort.ToString());
                    }

                    return (DependencyProperty.UnsetValue);
                }
            }
        }

        #endregion

        #region Data

        readonly ControllerCommsParameters_Ethernet _params;

        /// <summary>
        /// Holds one editable setting: the value read from _params, the working value that parsing
        /// updates, and the message from the last failed parse. IsModified compares the two values
        /// with object.Equals.
        /// </summary>
        private class Value
        {
            public readonly Function_t _func;
            public readonly Value_t _baseValue;
            public Value_t _currentValue;
            public string _error;

            public bool IsModified
            { get { return (!object.Equals(_currentValue, _baseValue)); } }

            public Value(Function_t func, Value_t value)
            {
                _func = func;
                _currentValue = _baseValue = value;
            }

            public void Reset()
            {
                _currentValue = _baseValue;
            }

            /// <summary>
            /// This hides object.ToString rather than overriding it, so it only runs when called
            /// through a Value reference, as SyncValue does.
            /// </summary>
            public new string ToString()
            {
                return (_currentValue.ToString());
            }
        }

        readonly Dictionary<Function_t, Value> _values = new Dictionary<Function_t, Value>();

        #endregion

        #region Construction

        public InterfaceConfigurationDlg_Ethernet(ControllerCommsParameters_Ethernet parms)
        {
            _params = parms;

            Defaults = new DefaultValues(_params.Defaults.DefaultParameters.Item as Jalvador.SharedLibrary.XSD.ethernetParameters_t);

            EthernetFirmwareVersionAvailable = (_params.Controller.ProductId == 464);
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this dialog from the start.
            DataContext = this;

            foreach (KeyValuePair<Function_t, Value_t> kvp in _params.Values)
            {
                Value v = new Value(kvp.Key, kvp.Value);
                // The entry must exist before SyncValue runs. SetValue raises
                // sValueChangedCallback, which looks the function up in _values, parses the same
                // text back and coerces Proceed.
                _values[kvp.Key] = v;
                SyncValue(v);
            }
            Loaded += (s, a) => { HideMinimizeAndMaximizeButtons(); };
            // The named controls used below only exist after InitializeComponent has run.
            InitializeComponent();

            var def = (_params.Defaults.DefaultParameters.Item as Jalvador.SharedLibrary.XSD.ethernetParameters_t);
            __btnNormalCommPortNumber.Content = string.Format(LocalResources.StringTable.StrDefaultX, def.MPLinkPort);
            __btnTokenCommPortNumber.Content = string.Format(LocalResources.StringTable.StrDefaultX, def.TokenLinkPort);

            var endPointsUI = GetEndpointsUI();
            // When endpoint configuration is enabled and the endpoints view exists, changes to
            // that view's Proceed re-coerce this dialog's Proceed. In the other case, OK's
            // IsEnabled is bound straight to Proceed.
            if (EnableEndpointConfiguration && endPointsUI != null)
            {
                _endpointsUI_ProceedPropertyNotifier = new PropertyChangeNotifier(endPointsUI, "Proceed");
                _endpointsUI_ProceedPropertyNotifier.ValueChanged += (s, e) => { CoerceValue(ProceedProperty); };
            }
            else
            {
                __btnOK.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding(ProceedProperty.Name) { Source = this });
            }
        }

        #endregion

        #region Data

        #region Proceed Property

        public static readonly DependencyProperty ProceedProperty = DependencyProperty.Register(
            "Proceed", typeof(bool), typeof(InterfaceConfigurationDlg_Ethernet),
            new PropertyMetadata() { CoerceValueCallback = ProceedPropertyCoerceValue });

        /// <summary>
        /// The base value is ignored. A parse error on any value gives false. Otherwise any
        /// modified value gives true. Otherwise the endpoints view's Proceed decides, and false is
        /// returned when there is no such view. Example: one port field holding unparsable text
        /// yields false, even if the endpoints view reports true.
        /// </summary>
        static object ProceedPropertyCoerceValue(DependencyObject d, object baseValue)
        {
            var dlg = d as InterfaceConfigurationDlg_Ethernet;
            if (dlg != null)
            {
                var values = (d as InterfaceConfigurationDlg_Ethernet)._values.Values;
                if (values.Any(v => (!string.IsNullOrEmpty(v._error))))
                { return (BoxedBool.False); }
                if (values.Any(v => v.IsModified))
                { return (BoxedBool.True); }
                var endpointsUI = dlg.GetEndpointsUI();
                if (endpointsUI != null)
                {
                    return (BoxedBool.Box((bool)endpointsUI.GetValue(InterfaceConfigurationDlg_EthernetEndpoints.ProceedProperty)));
                }
            }

            return (BoxedBool.False);
        }

        #endregion
        private PropertyChangeNotifier _endpointsUI_ProceedPropertyNotifier;

        #region ChangesApplied Property

        public static readonly DependencyProperty ChangesAppliedProperty = DependencyProperty.Register(
            "ChangesApplied", typeof(bool), typeof(InterfaceConfigurationDlg_Ethernet));

        #endregion

        #region EnableExportToSTARTUP

        public static readonly DependencyProperty EnableExportToSTARTUPProperty =
            DependencyProperty.Register("EnableExportToSTARTUP", typeof(bool),
                typeof(InterfaceConfigurationDlg_Ethernet),
                new PropertyMetadata(BoxedBool.True));

        public bool EnableExportToSTARTUP
        {
            get { return (bool)GetValue(EnableExportToSTARTUPProperty); }
            set { SetValue(EnableExportToSTARTUPProperty, BoxedBool.Box(value)); }
        }

        #endregion
        #endregion

        #region Private

        /// <summary>
        /// Each property is named after its Function_t member. ValueChangedCallback relies on this
        /// to map a property back to its function with Enum.Parse, and the IDataErrorInfo indexer
        /// relies on it to map a binding name to a function.
        /// </summary>
        private static readonly Dictionary<Function_t, DependencyProperty> s_properties = new Dictionary<Function_t, DependencyProperty>();

        static InterfaceConfigurationDlg_Ethernet()
        {
            foreach (Function_t func in Enum.GetValues(typeof(Function_t)))
            {
                s_properties[func] = DependencyProperty.Register(Enum.GetName(typeof(Function_t), func), typeof(string),
                    typeof(InterfaceConfigurationDlg_Ethernet), new PropertyMetadata(sValueChangedCallback));
            }
        }

        /// <summary>
        /// Endpoint configuration is offered only when CommsSlot is -1.
        /// </summary>
        public bool EnableEndpointConfiguration
        { get { return _params.CommsSlot == -1; } }

        private InterfaceConfigurationDlg_EthernetEndpoints GetEndpointsUI()
        {
            if (__EndpointsSettings == null)
            { return (null); }
            return (__EndpointsSettings.Content as InterfaceConfigurationDlg_EthernetEndpoints);
        }

        /// <summary>
        /// Every value, modified or not, is copied into _params.Values, but StoreValues receives
        /// only the keys of modified values. Only ApplicationException is caught and reported; any
        /// other exception propagates. Because the method returns false after a reported error, OK
        /// does not close the dialog and the export does not run. ChangesApplied is set only after
        /// the endpoints changes succeed.
        /// </summary>
        private bool ApplyChanges()
        {
            try
            {
                foreach (var value in _values)
                {
                    _params.Values[value.Key] = value.Value._currentValue;
                }
                _params.StoreValues(_values.Where(value => value.Value.IsModified).Select(value => value.Key));

                if (EnableEndpointConfiguration)
                {
                    var endpointsUI = GetEndpointsUI();
                    if (endpointsUI != null)
                    { endpointsUI.ApplyChanges(); }
                }
                SetValue(ChangesAppliedProperty, (BoxedBool.True));

                return (true);
            }
            catch (ApplicationException error)
            {
                MPErrorReport.ReportError(this, LocalResources.StringTable.StrErrorOnApplyingParameters, error);
            }

            return (false);
        }

        public InterfaceConfigurationDlg_Ethernet.DefaultValues Defaults { get; private set; }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (ApplyChanges())
            { DialogResult = (true); }
        }

        private void TokenPort_Default_Click(object sender, RoutedEventArgs e)
        {
            LoadDefaultValue(Function_t.TokenPort);
        }

        private void DefaultPort_Default_Click(object sender, RoutedEventArgs e)
        {
            LoadDefaultValue(Function_t.DefaultPort);
        }

        static void sValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as InterfaceConfigurationDlg_Ethernet).ValueChangedCallback(e);
        }

        void ValueChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            // This relies on the property name equalling the enum member name, as registered in
            // the static constructor.
            Function_t func = (Function_t)Enum.Parse(typeof(Function_t), e.Property.Name);
            // The function must already have an entry in _values; the Dictionary indexer throws
            // KeyNotFoundException otherwise.
            Value v = _values[func];
            try
            {
                // A null new value is not parsed; it records the empty-string error instead.
                if (e.NewValue is string value)
                {
                    // When FromString throws, the catch below stores the exception message as this
                    // value's error, and Proceed then becomes false.
                    v._currentValue.FromString(func, value);
                    v._error = (null);
                }
                else
                { v._error = (LocalResources.StringTable.StrEmptyStringIsNotAllowed); }
            }
            catch (Exception error)
            { v._error = (error.Message); }

            // Proceed is re-coerced after every edit so that OK's enabled state reflects the new
            // error and modification state.
            CoerceValue(ProceedProperty);
        }

        void SyncValue(Value v)
        {
            SetValue(s_properties[v._func], v.ToString());
        }

        /// <summary>
        /// The default is loaded through SetValue so that it takes the same parse and validation
        /// path as typed input. For example, DefaultPort sets MPLinkPort.ToString() on the
        /// DefaultPort property, and ValueChangedCallback then parses that text into the working
        /// value.
        /// </summary>
        public void LoadDefaultValue(Jalvador.CommunicationsLibrary.ETHERNET.Function_t type)
        {
            object item = Defaults[type];
            if (item != DependencyProperty.UnsetValue)
            {
                DependencyProperty prop = s_properties[type];
                SetValue(prop, item);
            }
        }
        #endregion

        #region Interface IDataErrorInfo

        public string InterfaceName
        { get { return (_params.UIString); } }

        /// <summary>
        /// Returns an empty string when no value carries an error, and a single localized message
        /// otherwise.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get
            {
                if (!_values.Values.Any(v => (v._error != null)))
                { return (string.Empty); }
                return (SharedLibrary.Properties.Localizable.StrHasErrors);
            }
        }

        string IDataErrorInfo.this[string sType]
        {
            get
            {
                // Enum.Parse throws for a name that is not a Function_t member. A member with no
                // entry in _values returns null, which means no error.
                Function_t function = (Function_t)Enum.Parse(typeof(Function_t), sType);
                if (_values.TryGetValue(function, out Value value))
                {
                    return (value._error);
                }

                return (null);
            }
        }

        #endregion

        #region Endpoint handling

        private void ExpanderEndPoints_Expanded(object sender, RoutedEventArgs e)
        {
            // The endpoints view is given the controller and comms slot when the expander opens,
            // not in the constructor.
            var endPointsUI = GetEndpointsUI();
            if (endPointsUI != null)
            {
                endPointsUI.InitializeData(_params.Controller, _params.CommsSlot);
            }
        }

        #endregion

        #region IHelp Members

        public string HelpKeyword => "MotionPerfect/Communications_Setup";

        #endregion

        public bool EthernetFirmwareVersionAvailable { get; private set; }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            var section = StartupProgramGenerationDlg.Section.Ethernet;

            // An Ethernet section of zero means there is nothing to export, so the command is
            // skipped.
            if (section != 0)
            {
                // CanExecute is checked just to be sure at the off chance the user managed 
                // to trigger an export when the command wasn't available.
                if (MainWindow.Cmd_ModifyStartupProgram.CanExecute(section, MainWindow.Instance))
                {
                    // The edited settings are applied before the startup program command runs. If
                    // applying fails, the export is not executed.
                    if (ApplyChanges())
                    {
                        MainWindow.Cmd_ModifyStartupProgram.Execute(section, MainWindow.Instance);
                    }
                }
            }
        }
    }
}
