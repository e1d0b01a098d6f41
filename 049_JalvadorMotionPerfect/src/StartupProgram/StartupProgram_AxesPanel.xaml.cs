/*
 * Provides the tab that edits the "Axis Parameters" subsection of the shared standard-section
 * proxy: which axes to dump and which writable axis parameters to include. The constructor parses
 * that subsection's existing lines to preselect axes and parameters and to report whether code
 * already exists. Generating reads the current values from the controller for each chosen axis and
 * parameter and replaces the subsection with the dumped lines; removing empties it. Nothing
 * reaches the program until the owning dialog writes the proxy back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Jalvador.Themes;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.StartupProgram.Generators;

using static Jalvador.SharedLibrary.TokenTableExtensions;

namespace Jalvador.MotionPerfect.StartupProgram
{
    /// <summary>
    /// Interaction logic for StartupProgram_AxesPanel.xaml
    /// </summary>
    public partial class StartupProgram_AxesPanel : UserControl, IStartupProgramModifier, INotifyPropertyChanged
    {
        private Controller _controller;
        private AxesDump _axesDump;
        /// <summary>
        /// Set from whether the controller's token table has an AXISLIST token.
        /// </summary>
        public bool SupportsAXISLIST { get; set; }

        /// <summary>
        /// The setter notifies only when a different array is assigned.
        /// </summary>
        public IAxis[] AxesInUse { get { return _axesInUse; } set { if (_axesInUse != value) { _axesInUse = value; NotifyPropertyChanged(); } } }
        IAxis[] _axesInUse = Array.Empty<IAxis>();

        internal StartupProgram_AxesPanel(Controller c, StartupProgramStandardSectionProxy proxy)
        {
            _proxy = proxy;

            // _proxy is assigned above because the existing subsection is read through it here and
            // written through it later.
            _axesDump = new AxesDump(proxy.GetSectionContent(SectionName));
            HasExistingCode = _axesDump.HasContent;

            _controller = c;

            InitializeComponent();

            SupportsAXISLIST = _controller.TokenTable.HasToken<TokenNormal_t>("AXISLIST");
            // Preselects the axes named in the existing code, keeping only those the controller
            // has.
            UpdateAxesInUse(c, _axesDump.Axes);
        }

        /// <summary>
        /// Keeps the controller axes whose Index appears in axesInUse, in the controller's order;
        /// if either side is null the result is empty. Example: controller axes 0 to 3 and saved
        /// indices 5, 2, 0 give axes 0 and 2.
        /// </summary>
        private void UpdateAxesInUse(IController c, int[] axesInUse)
        {
            AxesInUse = Array.Empty<IAxis>();
            if (c.Axes != null && axesInUse != null)
            {
                AxesInUse = c.Axes.Join(axesInUse, a => a.Index, sIndex => sIndex, (a, sIndex) => a).ToArray();
            }
        }

        /// <summary>
        /// Each read sorts the dump's list in place and returns that same list, not a copy.
        /// GenerateCode relies on this, because it reads values in this order and then dumps them
        /// in the same order.
        /// </summary>
        public List<string> AxisParams { get { _axesDump.Parameters.Sort((p1, p2) => p1.CompareTo(p2)); return _axesDump.Parameters; } private set { if (_axesDump.Parameters != value) { _axesDump.Parameters = value; NotifyPropertyChanged(); } } }

        private void SelectAddParameter_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                // Axis parameters are writable system variables whose modifier set contains every
                // bit of the AXIS mask.
                uint axisTokentableModifier = _controller.TokenTable.GetModifierMask("AXIS");
                List<TokenSystemVariable_t> axisParams = new List<TokenSystemVariable_t>(_controller.TokenTable.FilterTokens<TokenSystemVariable_t>(t => (t._modifierSet & axisTokentableModifier) == axisTokentableModifier && t._isWritable));

                IReadOnlyList<string> selectedAxisParams = this.AxisParams;
                if (selectedAxisParams == null || selectedAxisParams.Count == 0)
                {
                    // With no parameters chosen yet, the selection dialog starts from the default
                    // list.
                    selectedAxisParams = AxesDump.DefaultParameters;
                }

                // Offers only parameters not already selected, compared without regard to case.
                var paramsToAdd = axisParams.Where(ap => selectedAxisParams == null || !selectedAxisParams.Any(n => string.Equals(n, ap._name, StringComparison.InvariantCultureIgnoreCase))).Select(ap => ap._name);

                var dlg = new AxisParameterSelect(selectedAxisParams, paramsToAdd);
                dlg.Owner = Window.GetWindow(this);

                if (_controller.MainWindow.ShowChildDialog(this, dlg, true, WindowLocation.CenterOwner) == true)
                {
                    this.AxisParams = dlg.SelectedParams.ToList();
                }
            }
            finally
            {
                // Marked handled whether the dialog was accepted, cancelled or threw, so no
                // further handlers receive the event.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Whether code is present for this generator
        /// </summary>
        public bool HasExistingCode { get; private set; }

        /// <summary>
        /// Whether all values can be generated
        /// </summary>
        public bool CanGenerateCode => true;

        /// <summary>
        /// Generate the code
        /// </summary>
        public void GenerateCode()
        {
            List<string> code = new List<string>();

            // With no axes selected, the code stays empty, and SetSectionContent below then
            // empties the subsection, just as RemoveCode does.
            int[] axes = AxesInUse.Select(item => item.Index).ToArray();
            if (axes != null && axes.Length > 0)
            {
                double[][] valuesAxes = null;
                // The values are read inside a cancelable operation that logs progress;
                // valuesAxes[j][i] receives parameter i of the j-th selected axis.
                CancelableOperation.ExecuteInThread((oc) =>
                {
                    CancelableOperation.Progress.LogMessage(LocalResources.StringTable.StrReadingValues);
                    ParamBlockReader reader = new ParamBlockReader(_controller);
                    reader.ReadAxesParameters(axes, this.AxisParams.ToArray(), out valuesAxes, oc);
                }, new SimpleCommunicationsContext());

                bool haveWarned = false;
                int j = 0, n = AxisParams.Count;
                foreach (int axisNum in axes)
                {
                    // Only the first NaN triggers a warning; once the user accepts, later missing
                    // values are dumped without asking. Declining throws
                    // OperationCanceledException, which the dialog's OK handler catches silently,
                    // so nothing is saved.
                    if (!haveWarned)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            if (double.IsNaN(valuesAxes[j][i]))
                            {
                                if (!DumpHelper.WarnAboutMissingValues(Window.GetWindow(this)))
                                {
                                    throw new OperationCanceledException();
                                }
                                haveWarned = true;
                                break;
                            }
                        }
                    }
                    // j advances once per axis, so each axis is dumped with its own row of values.
                    AxesDump.DumpAxis(l => code.Add(l), axisNum, this.AxisParams, valuesAxes[j++]);
                }
            }

            _proxy.SetSectionContent(SectionName, code);
        }

        private StartupProgramStandardSectionProxy _proxy;
        const string SectionName = "Axis Parameters";

        /// <summary>
        /// Remove code for this generator
        /// </summary>
        public void RemoveCode()
        {
            // Null content empties the subsection, so GetCode leaves it out.
            _proxy.SetSectionContent(SectionName, null);
        }

        /// <summary>
        /// The panel for showing the options for this generator
        /// </summary>
        public Control UIPanel { get { return this; } }

        /// <summary>
        /// The panel title
        /// </summary>
        public string UITitle { get { return Localizable.StrAxes; } }

        /// <summary>
        /// Used to inform the interface that a simple property as changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void btnSelectAxes_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new AxisEnableWindow(_controller, AxesInUse.Select(item => item.Index).ToArray());

            // Opens below the button; on cancel the selection is kept and focus goes to the axis
            // grid.
            if (MainWindow.Instance.ShowChildDialog(sender as FrameworkElement, dlg, true, WindowLocation.BelowElement) == true)
            {
                UpdateAxesInUse(_controller, dlg.AxesInUse);
            }
            else
            {
                __dgAxis.Focus();
            }
        }
    }
}
