/*
 * Shows the controller's tick counter in a tool window, either as the raw value or relative to a
 * point the user zeroes. The nested tool polls the controller through periodic asynchronous
 * updates, stores each reading in ControllerTicks and derives MeasuredTicks from it. The control
 * uses the tool as its data context, and its zero button takes the snapshot. The static factory
 * registers the tool and its Tools > Diagnostics menu entry, and the Absolute choice is saved and
 * restored with the tool's non-user settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.MotionPerfect
{
    public partial class TicksDisplayControl : UserControl, IToolControl, IHelp
    {
        private class MyTool : ToolWithPeriodicUpdate<TicksDisplayControl>
        {
            private const string _keyAbsolute = "Absolute";
            private bool _absolute;
            private long _controllerTicks;
            private long _zeroTimestamp;

            public bool Absolute
            {
                get { return _absolute; }
                set
                {
                    if (_absolute != value)
                    {
                        _absolute = value;
                        NotifyPropertyChanged(_keyAbsolute);
                    }
                }
            }

            public long ControllerTicks
            {
                get { return _controllerTicks; }
                set
                {
                    if (_controllerTicks != value)
                    {
                        _controllerTicks = value;

                        NotifyPropertyChanged("ControllerTicks");
                        // MeasuredTicks is derived from this value, so both change notifications
                        // are raised together.
                        NotifyPropertyChanged("MeasuredTicks");
                    }
                }
            }

            public long MeasuredTicks
            {
                // In relative mode the result is the zero snapshot minus the current count: zeroed
                // at 5000 and now at 5300 gives -300.
                get { return Absolute ? _controllerTicks : _zeroTimestamp - _controllerTicks; }
            }

            internal MyTool(TicksDisplayControl control)
                : base(control, TicksDisplayControl.Factory)
            {
                Title = StringTable.TitleTicksDisplay;
            }

            internal void StartRelativeCount()
            {
                // The snapshot is the last polled value, not a fresh controller read, and the
                // display switches to relative mode.
                _zeroTimestamp = _controllerTicks;
                Absolute = false;
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
            }

            protected override void OnHibernate()
            {
                base.OnHibernate();
            }

            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                bool ok = base.ToXml(xeContent, userSettings);
                // Absolute is written only with non-user settings, and in that case ok is forced
                // true whatever the base class returned.
                if (!userSettings)
                {
                    xeContent.SetAttributeValue(_keyAbsolute, Absolute);
                    ok = true;
                }

                return ok;
            }

            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);

                if (!userSettings)
                {
                    try
                    {
                        // Defaults to true when the attribute is absent; any exception is ignored
                        // and Absolute keeps its current value.
                        Absolute = xeToolContent.GetAttributeValueOrDefault<bool>(_keyAbsolute, true);
                    }
                    catch (Exception e)
                    {
                    }
                }
            }

            public override void AsyncUpdate(bool fullUpdate)
            {
                AsyncHelper.AddAction(context =>
                {
                    IController controller = Controller;
                    // No read is made without a controller, or when the connection state is
                    // ConnDirect or lower in the enum's order.
                    if (controller == null || controller.ConnectionState <= ConnectionState.ConnDirect)
                        return;

                    try
                    {
                        long ticks;
                        // A failed query becomes a logged warning, and ControllerTicks keeps its
                        // previous value.
                        if (!TICKS.Execute(controller.CommandQueue, out ticks, context))
                            throw new ApplicationException(String.Format(StringTable.ErrCommandXFailedErrorY, "?TICKS", context.Error.ErrorString));

                        ControllerTicks = ticks;
                    }
                    catch (ApplicationException e)
                    {
                        Logger.LogMessage(LogMessageType.Warning, String.Format(StringTable.ErrPeriodicUpdateErrorX, e.Message), e);
                    }
                }, fullUpdate ? 0 : -1);
            }
        }

        private MyTool _tool;

        private const string MenuTicksDisplayKey = "MainWindow.Menu.Tools.Diagnostics.TicksDisplay";
        private const string MenuItemResourceKey = "miTicksDisplay";

        /// <summary>
        /// Declared before Factory because static initializers run in textual order, so this exists
        /// when the factory is built.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.WidthAndHeight);

        public static TicksDisplayToolFactory Factory { get; } = new TicksDisplayToolFactory(_defaultPosition);

        private static ResourceDictionary MyResources
        {
            get { return TicksDisplayResourceDictionary.Instance; }
        }

        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }

        public string HelpKeyword
        {
            get { return @"MotionPerfect/Diagnostics"; }
        }

        private static void InstallUIComponent(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            // Adds the menu item under Tools > Diagnostics, built from the resource dictionary
            // entry.
            Factory.AddUICreator("MainWindow.Menu.Tools.Diagnostics", MenuTicksDisplayKey,
                () => MyResources[MenuItemResourceKey], fConfiguration, settings);
        }

        public TicksDisplayControl()
        {
            _tool = new MyTool(this);
            // The tool is the binding source for the XAML content.
            DataContext = _tool;
            InitializeComponent();
        }

        private void ButtonZero_Click(object sender, RoutedEventArgs e)
        {

            _tool.StartRelativeCount();
        }

        public class TicksDisplayToolFactory : ToolFactory<TicksDisplayControl>
        {
            public TicksDisplayToolFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition)
            {
                RegisterFunctionality(CreateToolName(), StringTable.TitleTicksDisplay,
                    StringTable.TitleTicksDisplay, null, FunctionalityPath.Tools);
            }

            protected override void OnApplyConfiguration(string key)
            {
                // The menu item is installed only when settings exist for the key.
                Tuple<IFunctionalityConfiguration, FunctionalityItemBase> functionalitySettings = GetFunctionalitySettings(key);
                if (functionalitySettings != null)
                    InstallUIComponent(functionalitySettings.Item1, functionalitySettings.Item2);
            }

            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                FunctionalityItem description = new FunctionalityItem();
                // The description links the same resource menu item to its path in the Tools >
                // Diagnostics menu.
                description.AddUIComponent(MenuTicksDisplayKey, null, MyResources[MenuItemResourceKey] as MenuItem, "MainWindow.Menu.Tools.Diagnostics");
                return description;
            }
        }
    }
}
