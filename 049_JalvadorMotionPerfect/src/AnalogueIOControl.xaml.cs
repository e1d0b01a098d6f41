/*
 * A WPF user control that hosts an analogue input/output status tool. It nests a tool object that
 * owns an AnalogIOContext, and a factory that registers the tool's menu item and toolbar button.
 * The tool keeps its read-only state and the context's read-only state in step, in both
 * directions. It listens to controller and settings changes only while awake, and it rebuilds its
 * title when the controller's analogue counts change. The display state is saved to and restored
 * from XML only for non-user settings, and a restore first refreshes the controller's I/O lines.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Themes;

using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Jalvador.Themes;
using IconSet = Jalvador.SharedLibrary.Themes.IconSet;

namespace Jalvador.MotionPerfect
{
    public partial class AnalogueIOControl : UserControl, IToolControl
    {
        /// <summary>
        /// The two resource keys must match entries in the tool's resource dictionary. They are
        /// read both by InstalledUIComponent and by CreateDescription, so renaming one key means
        /// updating the dictionary as well.
        /// </summary>
        const string MenuToolKey = "MainWindow.Menu.Tools.AnalogueIO";
        const string ToolbarKey = "MainWindow.ToolBar.AnalogueIO";
        const string MenuItemResourceKey = "miAnaloguelIO";
        const string ToolbarButtonResourceKey = "btnAnaloguelIO";

        static ResourceDictionary MyResources => AnalogueIOResourceDictionary.Instance;

        //
        // IToolControl implementation
        //
        public ITool Tool => _tool;
        public IInputElement DefaultFocusedElement => null;
        public string HelpKeyword => "MotionPerfect/Analogue_I_O_Viewer";

        private MyTool _tool;

        /// <summary>
        /// Registers lazy creators for the menu item and the toolbar button. Each lambda defers the
        /// resource lookup until its creator is invoked. This runs from the factory's
        /// OnApplyConfiguration, once that method has found settings for the key.
        /// </summary>
        private static void InstalledUIComponent(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            Factory.AddUICreator("MainWindow.Menu.Tools",
                                 MenuToolKey,
                                 () => MyResources[MenuItemResourceKey],
                                 fConfiguration,
                                 settings);
            Factory.AddUICreator("MainWindow.ToolBar",
                                 ToolbarKey,
                                 () => MyResources[ToolbarButtonResourceKey],
                                 fConfiguration,
                                 settings);
        }

        public AnalogueIOControl()
        {
            // The tool, and with it Context, is constructed before InitializeComponent, so _tool
            // is already set by the time the XAML has loaded.
            _tool = new MyTool(this);
            InitializeComponent();
        }

        private void ShowDescriptionButton_Click(object sender, RoutedEventArgs e)
        {
            // Flips the flag on the context. ToXml persists the flag only while it is true.
            _tool.Context.IsDescriptionVisibilityEnabled = !_tool.Context.IsDescriptionVisibilityEnabled;
        }

        /// <summary>
        /// Sets manual sizing with a 300 by 200 default. C# runs static field initializers in
        /// textual order, so this field must stay above Factory; otherwise the factory would
        /// receive null.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual)
        {
            fwidth = 300,
            fheight = 200
        };

        public static AnalogueIOToolFactory Factory { get; } = new AnalogueIOToolFactory(_defaultPosition);

        private void Cmd_ImportDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Importing is refused while the tool is read-only. Exporting, handled below, is
            // always allowed.
            e.CanExecute = !Tool.IsReadOnly;
            e.Handled = true;
        }

        private void Cmd_ImportDescriptions_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The lock returned by CreateRemoteProjectDataModifiedEventLock is held while the
            // wizard is created and shown, and the using block releases it.
            using (_tool.Context.Controller.CreateRemoteProjectDataModifiedEventLock())
            {
                WizardDialog wizard = Jalvador.SharedLibrary.ImportNamesWizard.CreateWizard(_tool.Context.GetBanksArray());
                MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, wizard, true, WindowLocation.RelativeToTarget);
            }
        }

        private void Cmd_ExportDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void Cmd_ExportDescriptions_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Export is given a clone of the banks array, whereas import above receives the array
            // from GetBanksArray.
            WizardDialog wizard = Jalvador.SharedLibrary.ExportNamesWizard.CreateWizard(_tool.Context.CloneBanksArray(), _tool.Controller);
            MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, wizard, true, WindowLocation.RelativeToTarget);
        }

        //
        // MyTool
        //
        private class MyTool : ToolWithPeriodicUpdate<AnalogueIOControl>
        {
            /// <summary>
            /// The steps run in this order: the title is built from the controller, the context is
            /// created from Controller and AsyncHelper, and both read-only handlers are attached.
            /// Finally, the initial read-only state is taken from the factory's settings check for
            /// ControllerTools.
            /// </summary>
            public MyTool(AnalogueIOControl control) : base(control, AnalogueIOControl.Factory as ToolFactory)
            {
                SetTitle();
                Context = new AnalogIOContext(Controller, AsyncHelper);
                Context.PropertyChanged += OnContextPropertyChanged;
                this.PropertyChanged += OnToolPropertyChanged;
                var fac = AnalogueIOControl.Factory;
                Context.IsReadOnly = fac.IsSettingsChecked(fac.CreateToolName(),
                                                           fac.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.ControllerTools));
            }

            private void SetTitle()
            {
                var controller = Controller;

                // Formats the title from the controller's RealAIN and RealAOUT values.
                // OnControllerPropertyChanged calls this again whenever either value changes.
                Title = string.Format(StringTable.TitleAnalogueIOStatus___, controller.RealAIN, controller.RealAOUT);
            }

            public AnalogIOContext Context { get; private set; }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();

                // Removing the handler before adding it keeps exactly one subscription, even if
                // OnWakeUp runs twice without a hibernate in between.
                Controller.PropertyChanged -= OnControllerPropertyChanged;
                Controller.PropertyChanged += OnControllerPropertyChanged;

                Settings.Default.PropertyChanged -= Settings_PropertyChanged;
                Settings.Default.PropertyChanged += Settings_PropertyChanged;
            }

            /// <summary>
            /// Detaches the handlers that OnWakeUp attached, so a hibernating tool ignores setting
            /// changes and title changes.
            /// </summary>
            protected override void OnHibernate()
            {
                Settings.Default.PropertyChanged -= Settings_PropertyChanged;
                Controller.PropertyChanged -= OnControllerPropertyChanged;

                base.OnHibernate();
            }

            /// <summary>
            /// The tool's own handler is detached first. Context is set to null before the old
            /// context is disposed, so Context reads null after disposal.
            /// </summary>
            protected override void Dispose()
            {
                this.PropertyChanged -= OnToolPropertyChanged;
                base.Dispose();
                var context = Context;
                if (context != null)
                {
                    context.PropertyChanged -= OnContextPropertyChanged;
                    Context = null;
                    context.Dispose();
                }
            }

            private void FunctionalityConfigurationChangeHandler(object sender, FunctionalityConfigurationEventArgs e)
            {
                var fac = sender as ToolFactory;
                Context.IsReadOnly = e.FunctionalityAccessibility.IsFunctionalityAccessible(fac.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.ControllerTools));
            }

            /// <summary>
            /// This handler and OnToolPropertyChanged mirror IsReadOnly between the context and the
            /// tool. A change on either side is copied to the other.
            /// </summary>
            private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(IReadOnly.IsReadOnly))
                {
                    IsReadOnly = Context.IsReadOnly;
                }
            }

            private void OnToolPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(IReadOnly.IsReadOnly))
                {
                    Context.IsReadOnly = IsReadOnly;
                }
            }

            /// <summary>
            /// Only RealAIN and RealAOUT rebuild the title. Every other controller property change
            /// is ignored.
            /// </summary>
            private void OnControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case nameof(IController.RealAIN):
                    case nameof(IController.RealAOUT):
                        SetTitle();
                        break;
                }
            }

            const string _keyIsDescriptionVisibilityEnabled = "IsDescriptionVisibilityEnabled";
            const string _keyShowAllLines = "ShowAllLines";
            const string _keyHiddenLines = "HiddenLines";
            const string _keyInput = "Input";
            const string _keyOutput = "Output";

            /// <summary>
            /// User settings get only what the base writes. Otherwise each value is written only
            /// when it differs from its default of false or empty, so a fresh tool adds nothing and
            /// the base's result is returned. For example, ShowAllLines set to true with hidden
            /// inputs 3 and 5 produces a true ShowAllLines attribute plus a HiddenLines element
            /// holding Input 3 and Input 5.
            /// </summary>
            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                bool changed = base.ToXml(xeContent, userSettings);

                if ( !userSettings )
                {
                    var context = Context;
                    if (context.ShowAllLines)
                    {
                        xeContent.SetAttributeValue(_keyShowAllLines, Context.ShowAllLines);
                        changed = true;
                    }

                    if (context.IsDescriptionVisibilityEnabled)
                    {
                        xeContent.Add(new XAttribute(_keyIsDescriptionVisibilityEnabled, Context.IsDescriptionVisibilityEnabled));
                        changed = true;
                    }

                    if (context.HiddenInputs.Count > 0 || context.HiddenOutputs.Count > 0)
                    {
                        xeContent.Add(new XElement(_keyHiddenLines,
                            Context.HiddenInputs.Select(index => new XElement(_keyInput, index)),
                            Context.HiddenOutputs.Select(index => new XElement(_keyOutput, index))));
                        changed = true;
                    }
                }

                return changed;
            }

            /// <summary>
            /// Before any saved value is applied, the controller's I/O lines are refreshed and the
            /// update rate is taken from AnalogueInputRefresh. A missing attribute leaves its flag
            /// false.
            /// </summary>
            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);

                if (!userSettings)
                {
                    InitLines();
                    PeriodicUpdateRateMS = Settings.Default.AnalogueInputRefresh;
                    Context.ShowAllLines = xeToolContent.GetAttributeValueOrDefault(_keyShowAllLines, false);
                    Context.IsDescriptionVisibilityEnabled = xeToolContent.GetAttributeValueOrDefault(_keyIsDescriptionVisibilityEnabled, false);

                    var xeHiddenLines = xeToolContent.Element(_keyHiddenLines);
                    // Without a HiddenLines element, the hidden sets keep their current contents.
                    // When the element is present, both sets are replaced.
                    if (xeHiddenLines != null)
                    {
                        Context.HiddenInputs.Clear();

                        // An unreadable value becomes -1, and Distinct drops repeats. For example,
                        // Input 2, Input 2 and an unparsable Input give the set {2, -1}.
                        foreach (var hiddenInput in xeHiddenLines
                            .Elements(_keyInput)
                            .Select(xeInput => xeInput.GetValueOrDefault(-1))
                            .Distinct())
                        {
                            Context.HiddenInputs.Add(hiddenInput);
                        }

                        Context.HiddenOutputs.Clear();
                        foreach (var hiddenOutput in xeHiddenLines
                            .Elements(_keyOutput)
                            .Select(xeOutput => xeOutput.GetValueOrDefault(-1))
                            .Distinct())
                        {
                            Context.HiddenOutputs.Add(hiddenOutput);
                        }

                        // Applies the rebuilt hidden-input and hidden-output sets to the context's
                        // lines.
                        Context.UpdateHiddenLines();
                    }
                }
            }

            /// <summary>
            /// Every periodic tick is passed straight to the context, along with the full-update
            /// flag.
            /// </summary>
            public override void AsyncUpdate(bool fullUpdate)
            {
                Context.AsyncUpdate(fullUpdate);
            }

            /// <summary>
            /// Runs Controller.UpdateIOLines through CancelableOperation.ExecuteInThread, passing a
            /// fresh communications context and the value 1000. Any exception is logged as a
            /// warning and swallowed, so FromXML carries on with whatever lines the controller
            /// already has.
            /// </summary>
            private void InitLines()
            {
                try
                {
                    CancelableOperation.ExecuteInThread(
                        oc =>
                        {
                            Controller.UpdateIOLines(oc);
                        },
                        new SimpleCommunicationsContext(),
                        1000);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, StringTable.StrAnalogueIOLinesUpdateFailed + ex.Message, ex);
                }
            }

            /// <summary>
            /// Only a change to AnalogueInputRefresh alters the update rate. This handler is
            /// attached only while the tool is awake.
            /// </summary>
            private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case nameof(Settings.AnalogueInputRefresh):
                        PeriodicUpdateRateMS = Settings.Default.AnalogueInputRefresh;
                        break;
                }
            }
        }

        public class AnalogueIOToolFactory : ToolFactory<AnalogueIOControl>
        {
            public AnalogueIOToolFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition, KnownFunctionalities.ControllerTools)
            {
                // Registers the tool under Tools with its 16-pixel icon. The same string-table
                // entry is passed for both of the text arguments.
                RegisterFunctionality(CreateToolName(),
                                      StringTable.mhAnalogueIOStatus,
                                      StringTable.mhAnalogueIOStatus,
                                      IconSet.AnalogueIO_16,
                                      FunctionalityPath.Tools);
            }

            /// <summary>
            /// When GetFunctionalitySettings returns null for the key, no menu or toolbar creators
            /// are installed.
            /// </summary>
            protected override void OnApplyConfiguration(string key)
            {
                var configuration = GetFunctionalitySettings(key);


                if (configuration != null)
                {
                    InstalledUIComponent(configuration.Item1, configuration.Item2);
                }
            }

            /// <summary>
            /// Adds the menu item and the toolbar button from the resource dictionary to the base
            /// description. The as casts yield null if an entry is not a MenuItem or Button
            /// respectively.
            /// </summary>
            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                var toolNameDescription = base.CreateDescription(functionalityKey);

                MenuItem MenuAnalogueIOItem = MyResources[MenuItemResourceKey] as MenuItem;
                toolNameDescription.AddUIComponent(MenuToolKey, null, MenuAnalogueIOItem, "MainWindow.Menu.Tools");
                Button analogueIOToolbarItem = MyResources[ToolbarButtonResourceKey] as Button;
                toolNameDescription.AddUIComponent(ToolbarKey, StringTable.AnalogueIOToolbarButtonText, analogueIOToolbarItem, "MainWindow.ToolBar");

                return toolNameDescription;
            }
        }
    }
}
