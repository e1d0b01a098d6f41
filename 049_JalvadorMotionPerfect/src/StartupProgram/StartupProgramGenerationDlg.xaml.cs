/*
 * Builds a dialog with one tab for each requested startup-program section. Each tab pairs an
 * IStartupProgramModifier panel with a Generate flag that the user can toggle. The axes, TABLE and
 * VR panels share one StartupProgramStandardSectionProxy, which holds the program's standard
 * section split into named subsections; the Ethernet and serial panels are given the program
 * helper instead. On OK, each panel either generates or removes its code, the filled proxy is
 * written back as the standard section, and the helper saves the program.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;

using Jalvador.Themes;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.MotionPerfect.LocalResources;

using static Jalvador.SharedLibrary.MainWindowExtensions;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect.StartupProgram
{
    /// <summary>
    /// Interaction logic for StartupProgramGenerationDlg.xaml
    /// </summary>
    public partial class StartupProgramGenerationDlg : TWindow, IHelp
    {
        /// <summary>
        /// Program helper from the caller; it reads the existing standard section and, on OK,
        /// receives the rebuilt section and saves the program.
        /// </summary>
        IProgramSectionEditHelper _speh;
        public string ProgramName => _speh.ProgramName;

        /// <summary>
        /// Created by whichever of the axes, TABLE or VR tabs is built first and then shared by the
        /// others, so their code lands in one standard section. It stays null when none of those
        /// flags is set, and then the OK handler skips the standard-section write.
        /// </summary>
        StartupProgramStandardSectionProxy _standardSectionProxy;
        const string StandardSectionName = "Standard Section";

        public string HelpKeyword => "MotionPerfect/Modify_STARTUP_program";

        /// <summary>
        /// Item bound to one tab: the panel that edits a section, plus whether OK should generate
        /// (true) or remove (false) its code. It notifies only when the flag actually changes.
        /// </summary>
        class TabData : NotifyPropertyChangedBase
        {
            public IStartupProgramModifier Modifier { get; private set; }
            bool _generate = false;
            public bool Generate
            {
                get { return _generate; }
                set
                {
                    if(_generate != value)
                    {
                        _generate = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            public TabData(IStartupProgramModifier modifier)
            {
                Modifier = modifier;
            }
        }

        List<TabData> _modifiers = new List<TabData>();

        /// <summary>
        /// Line at which the standard section is written; -1 means no insert position, and then the
        /// existing section is read first.
        /// </summary>
        int _insertPositionLine = -1;

        /// <summary>
        /// Various sections can be created
        /// </summary>
        [Flags]
        public enum Section
        {
            Axes = 1,
            VR = 2,
            TABLE = 4,
            Ethernet = 8,
            SerialPort1 = 16,
            SerialPort2 = 32,

            /// <summary>
            /// Sets all eight low bits, so it passes every single-flag test in the constructor.
            /// </summary>
            All = 0xFF
        }


        /// <summary>
        /// Adds a tab only for each flag set in sections. A tab starts checked when a subset was
        /// requested and unchecked when sections equals All. For example, Axes|VR (3) gives two
        /// checked tabs, while All starts every tab unchecked unless its panel reports existing
        /// code.
        /// </summary>
        public StartupProgramGenerationDlg(MainWindow mw, IProgramSectionEditHelper speh, Section sections, int insertPositionLine = -1)
        {
            _speh = speh;
            _insertPositionLine = insertPositionLine;

            if ((sections & Section.Axes) != 0)
            {
                // With an insert position, the existing standard section is not read, so the proxy
                // starts empty.
                CreateStartupProgramStandardSectionProxy(ref _standardSectionProxy, speh, _insertPositionLine > -1);
                StartupProgram_AxesPanel generator = new StartupProgram_AxesPanel(mw.Controller, _standardSectionProxy);
                _modifiers.Add(new TabData(generator) { Generate = (sections == Section.All) ? false : true });
            }
            if ((sections & Section.TABLE) != 0)
            {
                CreateStartupProgramStandardSectionProxy(ref _standardSectionProxy, speh, _insertPositionLine > -1);
                StartupProgram_TABLEPanel generator = new StartupProgram_TABLEPanel(mw.Controller, _standardSectionProxy);
                _modifiers.Add(new TabData(generator) { Generate = (sections == Section.All) ? false : true });
            }
            if ((sections & Section.VR) != 0)
            {
                CreateStartupProgramStandardSectionProxy(ref _standardSectionProxy, speh, _insertPositionLine > -1);
                StartupProgram_VRPanel generator = new StartupProgram_VRPanel(mw.Controller, _standardSectionProxy);
                _modifiers.Add(new TabData(generator) { Generate = (sections == Section.All) ? false : true });
            }
            if ((sections & Section.Ethernet) != 0)
            {
                // Refreshes the controller's interface list before searching it; if no Ethernet
                // interface is found, no Ethernet tab is added.
                mw.Controller.EnumCommInterfaces(false);
                ControllerCommsParameters_Ethernet paramsEthernet = (ControllerCommsParameters_Ethernet)mw.Controller.ControllerCommInterfaces.FirstOrDefault(x => x is ControllerCommsParameters_Ethernet);

                if (paramsEthernet != null)
                {
                    StartupProgram_EthernetSettingsPanel generator = new StartupProgram_EthernetSettingsPanel(paramsEthernet, speh);
                    generator.ReadCodeFrom(speh);
                    _modifiers.Add(new TabData(generator) { Generate = (sections == Section.All) ? false : true });
                }
            }
            if ((sections & Section.SerialPort1) != 0)
            {
                mw.Controller.EnumCommInterfaces(false);
                // Takes the first serial interface whose current port number is 1; port 2 is
                // looked up the same way below, and a port that is not found leaves its tab out.
                ControllerCommsParameters_Serial paramsSerial = (ControllerCommsParameters_Serial)mw.Controller.ControllerCommInterfaces.FirstOrDefault(x => x is ControllerCommsParameters_Serial && ((ControllerCommsParameters_Serial)x).Current.PortNumber == 1);

                if (paramsSerial != null)
                {
                    StartupProgram_SerialSettingsPanel generator = new StartupProgram_SerialSettingsPanel(paramsSerial, speh);
                    _modifiers.Add(new TabData(generator) { Generate = (sections == Section.All) ? false : true });
                }
            }
            if ((sections & Section.SerialPort2) != 0)
            {
                mw.Controller.EnumCommInterfaces(false);
                ControllerCommsParameters_Serial paramsSerial = (ControllerCommsParameters_Serial)mw.Controller.ControllerCommInterfaces.FirstOrDefault(x => x is ControllerCommsParameters_Serial && ((ControllerCommsParameters_Serial)x).Current.PortNumber == 2);

                if (paramsSerial != null)
                {
                    StartupProgram_SerialSettingsPanel generator = new StartupProgram_SerialSettingsPanel(paramsSerial, speh);
                    _modifiers.Add(new TabData(generator) { Generate = (sections == Section.All) ? false : true });
                }
            }

            // set sections with existing code to Generate
            foreach (TabData modifier in _modifiers)
            {
                // OR-ing keeps a checked tab checked and also checks any tab whose section already
                // has code, so OK removes existing code only if the user unchecks it.
                modifier.Generate |= modifier.Modifier.HasExistingCode;
            }

            Loaded += (sender, args) => { HideMinimizeAndMaximizeButtons(); };  // hide before window is visible

            // Set before InitializeComponent so the XAML bindings see this dialog as soon as they
            // are created.
            DataContext = this;
            InitializeComponent();

            // Each TabData becomes one tab item, which Button_OkClick can bring to front by
            // assigning it to SelectedItem.
            __tabControl.ItemsSource = _modifiers;
        }

        private void CreateStartupProgramStandardSectionProxy(ref StartupProgramStandardSectionProxy proxy, IProgramSectionEditHelper speh, bool skipGetSectionContent)
        {
            // Only the first call creates the proxy; later calls find it non-null and leave it
            // alone, so all three panels get the same instance.
            if (proxy == null)
            {
                string[] content = null;

                if (!skipGetSectionContent)
                {
                    content = speh.GetSectionContent(StandardSectionName);
                }

                proxy = new StartupProgramStandardSectionProxy(content);
            }
        }

        /// <summary>
        /// Event is raised when the OK button is clicked
        /// </summary>
        void Button_OkClick(object sender, RoutedEventArgs e)
        {
            // Validation comes before any change: the first panel that cannot generate has its tab
            // selected, and the dialog stays open with nothing written.
            try
            {
                foreach (TabData modifier in _modifiers)
                {
                    if (!modifier.Modifier.CanGenerateCode)
                    {
                        __tabControl.SelectedItem = modifier;
                        return;
                    }
                }

                // If the user declines the overwrite, the dialog stays open with nothing changed.
                if (!this.ConfirmProgramOverwite(_speh)) return;

                // Unchecked tabs actively remove their code, so unchecking a section deletes it
                // from the program.
                foreach (TabData modifier in _modifiers)
                {
                    if (modifier.Generate)
                    {
                        modifier.Modifier.GenerateCode();
                    }
                    else
                    {
                        modifier.Modifier.RemoveCode();
                    }
                }

                // Runs only after every panel has updated the shared proxy. With an insert
                // position the section goes at that line; otherwise it is written without a
                // position.
                if (this._standardSectionProxy != null && _insertPositionLine > -1)
                {
                    _speh.SetSectionContent(StandardSectionName, _standardSectionProxy.GetCode(), _insertPositionLine);
                }
                else if (this._standardSectionProxy != null)
                {
                    _speh.SetSectionContent(StandardSectionName, _standardSectionProxy.GetCode());
                }

                // DialogResult is set only after the save, so the dialog closes as accepted only
                // when everything was written.
                _speh.SaveChanges();
                this.DialogResult = true;
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Other failures are reported and the dialog stays open. An
                // OperationCanceledException, such as the one the axes panel throws when the user
                // declines its missing-values warning, is caught above without any message.
                MPErrorReport.ReportError(this, Localizable.StrError, ex);
            }
        }
    }
}
