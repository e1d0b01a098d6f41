/*
 * WPF dialog for viewing and editing the EtherCAT configuration of either a drive axis or a
 * device. It holds two ConfigurationBulk objects: a startup set, read from and saved to the
 * project's configuration context, and a current set, read from and applied to the controller. The
 * private constructor wires the window events, creates the context, binds both sets through an
 * EtherCatConfiguration data context and loads them. The two internal constructors choose axis or
 * device bulks and show the matching panel. The command handlers all use the shared context, which
 * is disposed when the window closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for ConfigurationWindowBase.xaml
    /// </summary>
    public partial class ConfigurationWindowBase : Jalvador.Themes.TWindow, IHelp
    {

        #region HelpKeyword

        /// <summary>
        /// Gets the help keyword of the running Plug-In.
        /// </summary>
        /// <value>The help keyword.</value>
        public string HelpKeyword
        {
            get
            {
                // The help topic is fixed and does not depend on whether an axis or a device is
                // being configured.
                return "MotionPerfect/EtherCAT_Device_Network_Configuration";
            }

        }

        #endregion

        #region Localization

        /// <summary>
        /// Cmd_CopyToStartup
        /// </summary>
        public static readonly RoutedUICommand Cmd_CopyToStartup = new RoutedUICommand(Properties.Localizable.StrCopyToMcConfigConfiguration, "Cmd_CopyToStartup", typeof(ConfigurationWindowBase));

        /// <summary>
        /// Cmd_ApplyCurrentConfiguration
        /// </summary>
        public static readonly RoutedUICommand Cmd_ApplyCurrentConfiguration = new RoutedUICommand(Properties.Localizable.StrApplyCurrentConfiguration, "Cmd_ApplyCurrentConfiguration", typeof(ConfigurationWindowBase));

        /// <summary>
        /// Cmd_StoreStartupConfiguration
        /// </summary>
        public static readonly RoutedUICommand Cmd_StoreStartupConfiguration = new RoutedUICommand(Properties.Localizable.StrStoreMcConfigConfiguration, "Cmd_StoreStartupConfiguration", typeof(ConfigurationWindowBase));

        /// <summary>
        /// Cmd_Refresh
        /// </summary>
        public static readonly RoutedUICommand Cmd_Refresh = new RoutedUICommand(Properties.Localizable.StrRefreshValue, "Cmd_Refresh", typeof(ConfigurationWindowBase));

        /// <summary>
        /// Cmd_EditMC_CONFIG
        /// </summary>
        public static readonly RoutedUICommand Cmd_EditMC_CONFIG = new RoutedUICommand(Properties.Localizable.StrEditMC_CONFIG, "Cmd_EditMC_CONFIG", typeof(ConfigurationWindowBase));

        #endregion

        #region Members

        /// <summary>
        /// The DeviceConfigurationBulk class holder at startup
        /// </summary>
        private ConfigurationBulk _startupConfiguration;

        /// <summary>
        /// The DeviceConfigurationBulk class holder as was read from device
        /// </summary>
        private ConfigurationBulk _currentConfiguration;

        /// <summary>
        /// Our ISettingsEditor to read/write mc_config.cfg
        /// </summary>
        private IMCConfigParameterEditor _context;

        /// <summary>
        /// The Project the dialog is looking at
        /// </summary>
        private IProject _project;

        /// <summary>
        /// Denote if we configure a device or an axis
        /// </summary>
        private bool _isAxisConfiguration;

        #endregion

        #region Properties

        /// <summary>
        /// The Project the dialog is looking at
        /// </summary>
        public IProject Project
        {
            get
            {
                return _project;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Shared setup that runs before the body of either internal constructor, so both bulks are
        /// already read before InitializeComponent builds the visual tree.
        /// </summary>
        private ConfigurationWindowBase(IIntelligentDevice device, ConfigurationBulk startupConfiguration, ConfigurationBulk currentConfiguration, IIntelligentDevice etherCATdevice, IProject project)
        {
            Closed += OnWindowClosed;
            PreviewKeyDown += OnPreviewKeyDown;
            _project = project;
            //obtain project specific settings context
            _context = project.CreateConfigurationContext();
            // The field assignments inside the argument list run before the reads below, which
            // depend on _startupConfiguration and _currentConfiguration being set.
            DataContext = new EtherCatConfiguration(device, _startupConfiguration = startupConfiguration, _currentConfiguration = currentConfiguration, etherCATdevice);
            // IsModified is cleared after each read so the dialog opens with Apply and Store
            // disabled, since their CanExecute handlers test that flag.
            _startupConfiguration.ReadStartupConfiguration(_context);
            _startupConfiguration.IsModified = false;
            _currentConfiguration.ReadCurrentConfiguration(_context);
            _currentConfiguration.IsModified = false;

        }

        /// <summary>
        /// Startup and current bulks are built from identical arguments. When the EtherCAT axis has
        /// no Axis assigned, the index passed is -1.
        /// </summary>
        internal ConfigurationWindowBase(EtherCATAxis axis, IProject project)
        : this(axis,
         new AxisConfigurationBulk(axis.Axis != null ? axis.Axis.Index : -1, MPSingletons.Controller, axis.Drive.VendorID, axis.Drive.ProductID),
         new AxisConfigurationBulk(axis.Axis != null ? axis.Axis.Index : -1, MPSingletons.Controller, axis.Drive.VendorID, axis.Drive.ProductID),
          axis.Drive,
         project)
        {
            InitializeComponent();
            // Only the axis panel is visible in this mode. _isAxisConfiguration later selects the
            // XML content passed to the opened editor.
            __ContentForAxisConfiguration.Visibility = Visibility.Visible;
            __ContentForDeviceConfiguration.Visibility = Visibility.Collapsed;
            _isAxisConfiguration = true;
        }

        /// <summary>
        /// Device bulks are keyed by the module's slot and the device position, cast to int, plus
        /// vendor and product IDs.
        /// </summary>
        internal ConfigurationWindowBase(EtherCATDevice device, IProject project)
        : this(device,
         new DeviceConfigurationBulk(device.ModuleControl.Module.Slot, (int)device.Position, MPSingletons.Controller, device.VendorID, device.ProductID),
         new DeviceConfigurationBulk(device.ModuleControl.Module.Slot, (int)device.Position, MPSingletons.Controller, device.VendorID, device.ProductID),
         device,
         project)
        {
            InitializeComponent();
            // The alias control is initialised only in device mode; the axis constructor never
            // calls it.
            __ChangeAliasControl.Init(device);
            __ContentForAxisConfiguration.Visibility = Visibility.Collapsed;
            __ContentForDeviceConfiguration.Visibility = Visibility.Visible;
            _isAxisConfiguration = false;
        }

        /// <summary>
        /// Handles Key-down events to close the window.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Setting DialogResult closes a window that was shown with ShowDialog, so Escape or
            // Cancel acts as a cancel.
            if (e.Key == Key.Cancel || e.Key == Key.Escape)
            {
                DialogResult = false;
            }
        }

        /// <summary>
        /// Handles Close events to clean up resources.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            // The null check and the reset to null make a second Closed notification harmless. Any
            // command running after this point would find _context null.
            if (_context != null)
            {
                _context.Dispose();
                _context = null;
            }
        }

        #endregion

        #region Command Handling

        protected void Cmd_CopyToStartup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copying into the startup set is offered only when _project reports IsProject.
            e.CanExecute = _project.IsProject;
        }

        protected void Cmd_CopyToStartup_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            EtherCatConfiguration data = DataContext as EtherCatConfiguration;
            // The command parameter names a single parameter. A null, empty or whitespace value
            // copies every parameter instead.
            string param = e.Parameter != null ? e.Parameter.ToString() : string.Empty;
            if (data != null)
            {
                if (!string.IsNullOrWhiteSpace(param))
                {
                    ITypedMCConfigParameter current = data.CurrentConfiguration[param];
                    ITypedMCConfigParameter setting = data.StartupConfiguration[param];

                    // If the name is missing from either set, nothing is copied and no error is
                    // raised.
                    if (current != null && setting != null)
                    {
                        current.CopyValueTo(setting);
                    }
                }
                else
                {
                    // Parameters with no startup counterpart of the same name are skipped. Copies
                    // change only the in-memory startup set; writing it out needs the Store
                    // command.
                    foreach (ITypedMCConfigParameter current in data.CurrentConfiguration.Parameters)
                    {
                        ITypedMCConfigParameter curr = data.StartupConfiguration[current.ParameterName];

                        if (curr != null)
                        {
                            current.CopyValueTo(curr);
                        }
                    }
                }
            }

        }

        protected void Cmd_ApplyCurrentConfiguration_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Apply is enabled once any current value has been edited.
            e.CanExecute = _currentConfiguration.IsModified;
        }

        protected void Cmd_ApplyCurrentConfiguration_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // After the values are applied, they are read back so the view shows what the
            // controller now holds; the modified flag is cleared afterwards.
            _currentConfiguration.ApplyCurrentConfiguration(_context);
            _currentConfiguration.ReadCurrentConfiguration(_context);
            _currentConfiguration.IsModified = false;
        }

        protected void Cmd_StoreStartupConfiguration_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Storing needs both an edited startup set and a project.
            e.CanExecute = _startupConfiguration.IsModified && _project.IsProject;
        }

        protected void Cmd_StoreStartupConfiguration_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Storing first applies the current set, even when it is unmodified. It then writes
            // the startup set into the context, saves it, and re-reads it so the view matches the
            // saved values.
            Cmd_ApplyCurrentConfiguration_Execute(sender, e);
            _startupConfiguration.ApplyStartupConfiguration(_context);
            _context.Save();

            _startupConfiguration.ReadStartupConfiguration(_context);
            _startupConfiguration.IsModified = false;
        }

        protected void Cmd_Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        protected void Cmd_Refresh_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The element that raised the command identifies the parameter through its
            // DataContext. If the source is not a FrameworkElement bound to a parameter, nothing
            // is refreshed.
            FrameworkElement origSrc = e.OriginalSource as FrameworkElement;
            if (origSrc != null)
            {
                ITypedMCConfigParameter data = (origSrc as FrameworkElement).DataContext as ITypedMCConfigParameter;
                if (data != null)
                {
                    bool readStartup = false;
                    // Only a parameter that parses as true, such as "True" or "true", reads the
                    // startup value. Null, false or an unparseable parameter reads the current
                    // value.
                    if (e.Parameter != null && bool.TryParse(e.Parameter.ToString(), out readStartup) && readStartup)
                    {
                        data.ReadStartupValue(_context);
                    }
                    else
                    {
                        data.ReadCurrentValue(_context);
                    }
                }
            }
        }

        protected void Cmd_EditMC_CONFIG_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _project.IsProject;
        }

        protected void Cmd_EditMC_CONFIG_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // When the editor opens, the dialog is closed with a true result. If the returned
            // document is IXmlSerializable, it is loaded with content generated for axis or device
            // mode.
            IDocumentControl res = _context.OpenEditor();
            if (res != null)
            {
                DialogResult = true;

                IXmlSerializable docSerializable = res as IXmlSerializable;
                if (docSerializable != null)
                {
                    docSerializable.FromXml(MCConfigEditorPage_EtherCAT.CreateXmlContent(_isAxisConfiguration));
                }
            }
        }

        #endregion


    }
}
