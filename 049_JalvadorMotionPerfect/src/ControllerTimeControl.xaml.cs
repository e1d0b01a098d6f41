/*
 * Provides a WPF panel that shows and sets a controller's clock, and registers it as a tool with a
 * Date and Time entry in the controller menu. A nested tool object binds the panel to the
 * controller's time interpolator. It enables the interpolator while awake and disables it while
 * hibernating. Both buttons end in SetControllerDateTime, which writes the chosen time on a
 * cancelable background operation and then forces the interpolator to resync.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.CommunicationsLibrary;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Functionalities;


namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ControllerTimeControl.xaml
    /// </summary>
    public partial class ControllerTimeControl : UserControl, IToolControl, IHelp
    {
        const string MenuControllerSepDateAndTimeKey = "MainWindow.Menu.Controller.Separator";
        const string MenuControllerDateAndTimeKey = "MainWindow.Menu.ControllerDateAndTime";

        const string SeparatorResourceKey = "sepDateAndTime";
        const string MenuItemResourceKey = "miDateAndTime";

        private static ResourceDictionary MyResources
        {
            get
            {
                return ControllerTimeResourceDictionary.Instance;
            }
        }
        
        /// <summary>
        /// Tool wrapper holding the link to the controller's TimeInterpolator; setting the
        /// DataContext here makes bindings on the panel resolve against the interpolator.
        /// </summary>
        private class MyTool : Tool<ControllerTimeControl>
        {
            internal MyTool(ControllerTimeControl control) 
                : base(control, ControllerTimeControl.Factory)
            {
                this.Title = LocalResources.StringTable.TitleControllerTimeControl;

                Interpolator = (this.Controller as Controller).TimeInterpolator;
                _control.DataContext = Interpolator;
            }

            public TimeInterpolator Interpolator
            {
                get;
                private set;
            }

            /// <summary>
            /// Detaches itself the first time the interpolator reports a ControllerTime change;
            /// other property names are ignored.
            /// </summary>
            private void OnInterpolatorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(Interpolator.ControllerTime))
                {
                    Interpolator.PropertyChanged -= OnInterpolatorPropertyChanged;
                }
            }

            /// <summary>
            /// Disables the interpolator before base hibernation and drops the handler, so a
            /// sleeping tool gets no change notifications.
            /// </summary>
            protected override void OnHibernate()
            {
                Interpolator.Disable();
                Interpolator.PropertyChanged -= OnInterpolatorPropertyChanged;
                
                base.OnHibernate();
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();

                // Removing before adding keeps a single subscription even if wake-up runs twice
                // without a hibernate; removing an unattached handler does nothing.
                Interpolator.PropertyChanged -= OnInterpolatorPropertyChanged;
                Interpolator.PropertyChanged += OnInterpolatorPropertyChanged;
                Interpolator.Enable();
            }

            protected override void Dispose()
            {
                base.Dispose();

                // Clears the binding source and the interpolator reference after base disposal, so
                // the panel no longer points at the controller's interpolator.
                _control.DataContext = null;
                Interpolator = null;
            }

            /// <summary>
            /// Does nothing when the controller lacks date and time support; otherwise SetDateTime
            /// runs before ForceSync, so the resync sees the new time, and errors caught here
            /// appear as an operation-failed report over the main window.
            /// </summary>
            public void SetControllerDateTime(DateTime date)
            {
                var controller = this.Controller as Controller;
                try
                {
                    if (controller.SupportsDateAndTime)
                    {
                        var oc = new SimpleCommunicationsContext();
                        Jalvador.SharedLibrary.CancelableOperation.ExecuteInThread((op) =>
                        {
                            controller.SetDateTime(date, op);
                            Interpolator.ForceSync();
                        }, oc, 500);
                    }
                }
                catch (Exception e)
                {
                    MPErrorReport.ReportError(Jalvador.MotionPerfect.MainWindow.Instance, LocalResources.StringTable.StrOperationFailed, e);
                }
            }
        }
        
        public Jalvador.SharedLibrary.ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            get
            {
                return null;
            }
        }

        public string HelpKeyword
        {
            get
            {
                return "MotionPerfect/Date_and_Time";
            }
        }

        private MyTool _tool;

        /// <summary>
        /// Must stay above Factory, because static fields initialize in textual order and the
        /// factory constructor reads this value.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(System.Windows.SizeToContent.Manual) { fwidth = 446, fheight = 226 };

        public static ControllerTimeToolFactory Factory { get; } = new ControllerTimeToolFactory(_defaultPosition);

        public class ControllerTimeToolFactory : ToolFactory<ControllerTimeControl>
        {
            public ControllerTimeToolFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition)
            {
                RegisterFunctionality(
                    CreateToolName(),
                    LocalResources.StringTable.TitleControllerTimeControl,
                    LocalResources.StringTable.TitleControllerTimeControl,
                    null,
                    FunctionalityPath.Controller
                    );
            }

            /// <summary>
            /// Installs the menu components only when settings exist for the key; a null lookup
            /// leaves the menu untouched.
            /// </summary>
            protected override void OnApplyConfiguration(string key)
            {
                var o = GetFunctionalitySettings(key);
                if(o != null)
                {
                    InstallUIComponents(o.Item1, o.Item2);
                }
            }

            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                var desc = new FunctionalityItem();

                desc.AddUIComponent(
                    MenuControllerDateAndTimeKey, null,
                    MyResources[MenuItemResourceKey] as MenuItem,
                    "MainWindow.Menu.Controller", null,
                    true
                    );

                return desc;
            }
        }

        private static void InstallUIComponents(IFunctionalityConfiguration fConfiguration,  IFunctionalityAccessibilityCheck settings)
        {
            Factory.AddUICreator("MainWindow.Menu.Controller", MenuControllerSepDateAndTimeKey, 
                () => { return MyResources[SeparatorResourceKey]; },
                fConfiguration,
                settings
                );

            Factory.AddUICreator("MainWindow.Menu.Controller", MenuControllerDateAndTimeKey, 
                () => { return MyResources[MenuItemResourceKey];  },
                fConfiguration,
                settings
                );
        }
        

        /// <summary>
        /// The tool is built before InitializeComponent, so the DataContext is already the
        /// interpolator when the XAML content is created.
        /// </summary>
        public ControllerTimeControl()
        {
            _tool = new MyTool(this);
            InitializeComponent();
        }

        private void Button_SyncWithPC_Click(object sender, RoutedEventArgs e)
        {
            _tool.SetControllerDateTime(DateTime.Now);
        }

        private void Button_SetTime_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new DateTimeWindow();
            dlg.DateTimeSelected = _tool.Interpolator.ControllerTime;
            // Limits the picker to the current century: in 2047, 2047 / 100 * 100 = 2000 gives 1
            // Jan 2000, and MaxDate becomes 31 Dec 2099 23:59:59.
            dlg.MinDate = new DateTime(DateTime.Now.Year / 100 * 100, 1, 1);
            dlg.MaxDate = new DateTime(dlg.MinDate.Year + 99, 12, 31, 23, 59, 59);

            // Comparing with true treats both false and null from the dialog as cancel.
            if (Tool.MainWindow.ShowChildDialog(sender as FrameworkElement, dlg) == true)
            {
                _tool.SetControllerDateTime(dlg.DateTimeSelected);
            }
        }
    }
}
