/*
 * Puts an embedded screen form inside a pendant casing and maps each casing button to a scan code.
 * It also keeps the emergency, demand and key controls in step with the screen in both directions.
 * EmbedScreen must run first: it finds the screen's public casing methods and IsCasingIOEnabled
 * flag by reflection, and that flag gates every later call. Control changes are pushed to the
 * screen. On connect, the screen's stored states are pulled back onto the controls, with
 * _inStateFetch keeping that pull from being echoed back. The low four bits of data1 from
 * OnDataChanged drive the four LEDs.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Jalvador.HMI.Casing.Properties;
using Jalvador.HMI.Comm;

namespace Jalvador.HMI.Casing
{
    [Description("Compact casing for SELREVEX-A013-1C6 with key, emergency and demand button")]
    public partial class CaseForm : CaseFormBase
    {
        /// <summary>
        /// Filled by EmbedScreen from the embedded screen's type; each is only invoked on _screen
        /// while _isCasingIOMapEnabled is true.
        /// </summary>
        private MethodInfo _miSetEmergencyStop;
        private MethodInfo _miSetDemandButton;
        private MethodInfo _miSetKeyPosition;
        private MethodInfo _miFetchCasingIOStates;
        /// <summary>
        /// Copied once from the screen's IsCasingIOEnabled in EmbedScreen; it gates all four Invoke
        /// helpers and hides or shows the warning link.
        /// </summary>
        private bool _isCasingIOMapEnabled;
        /// <summary>
        /// True only while OnConnectedChanged writes fetched values into the controls, so their
        /// change handlers return instead of sending the same values back to the screen.
        /// </summary>
        private bool _inStateFetch;

        public CaseForm()
        {
            // Must come first, since the scan-code entries below use the button fields this call
            // creates.
            InitializeComponent();

            // setting button scan codes ...
            _btnScanCode[btnStop] = ScanCode.J7;
            _btnScanCode[btnStart] = ScanCode.J8;
            _btnScanCode[btnJ1Minus] = ScanCode.J1;
            _btnScanCode[btnJ1Plus] = ScanCode.K1;
            _btnScanCode[btnJ2Minus] = ScanCode.J2;
            _btnScanCode[btnJ2Plus] = ScanCode.K2;
            _btnScanCode[btnJ3Minus] = ScanCode.J3;
            _btnScanCode[btnJ3Plus] = ScanCode.K3;
            _btnScanCode[btnJ4Minus] = ScanCode.J4;
            _btnScanCode[btnJ4Plus] = ScanCode.K4;
            _btnScanCode[btnJ5Minus] = ScanCode.J5;
            _btnScanCode[btnJ5Plus] = ScanCode.K5;
            _btnScanCode[btnJ6Minus] = ScanCode.J6;
            _btnScanCode[btnJ6Plus] = ScanCode.K6;
            _btnScanCode[btnSecond] = ScanCode.J;
            _btnScanCode[btnF1] = ScanCode.Slot;
            _btnScanCode[btnF2] = ScanCode.Disp;
            _btnScanCode[btnMot] = ScanCode.Status;
            _btnScanCode[btnRob] = ScanCode.Mode;
            _btnScanCode[btnJog] = ScanCode.Print;
            _btnScanCode[btnFB] = ScanCode.FOVR;
            _btnScanCode[btnStep] = ScanCode.ROVR;
            _btnScanCode[btnVPlus] = ScanCode.VPlus;
            _btnScanCode[btnVMunus] = ScanCode.VMinus;
            _btnScanCode[btnL1] = ScanCode.PP1;
            _btnScanCode[btnL2] = ScanCode.PP2;
            _btnScanCode[btnL3] = ScanCode.PP3;
            _btnScanCode[btnL4] = ScanCode.PP4;
            _btnScanCode[btnL5] = ScanCode.PP5;
            _btnScanCode[btnL6] = ScanCode.PP6;
            _btnScanCode[btnL7] = ScanCode.DEL;

            // One set of pressed, hover and hover-pressed casing images serves all bitmap buttons
            // and the key control, which gets them for its own bounds.
            using (var pendantON = Resources.Pendant_ON)
            using (var pendantHover = Resources.Pendant_HOVER)
            using (var pendantHoverON = Resources.Pendant_HOVER_ON)
            {
                InitBitmapButtons(pendantON, pendantHover, pendantHoverON);
                keyControl.SetBtnsPressedImage(pendantON, keyControl.Bounds);
                keyControl.SetBtnsHoverImage(pendantHover, keyControl.Bounds);
            }

            // Key states 0, 1 and 2 show the left, top and right key images; that same integer
            // State is what InvokeSetKeyPosition sends to the screen.
            using (var img0 = Resources.Pendant_KEY_LEFT)
            {
                keyControl.SetImage(0, img0, keyControl.Bounds);
            }

            using (var img1 = Resources.Pendant_KEY_TOP)
            {
                keyControl.SetImage(1, img1, keyControl.Bounds);
            }

            using (var img2 = Resources.Pendant_KEY_RIGHT)
            {
                keyControl.SetImage(2, img2, keyControl.Bounds);
            }
        }

        public void EmbedScreen(Form screen)
        {
            EmbedScreenBase(screen, panelMenu, panelDisplay);

            var type = screen.GetType();
            // Only public instance methods are matched, by name; if the screen type has no such
            // method, GetMethod leaves the field null.
            _miSetEmergencyStop = type.GetMethod("SetEmergencyStop",
                                                 BindingFlags.Instance | BindingFlags.Public);
            _miSetDemandButton = type.GetMethod("SetDemandButton",
                                                BindingFlags.Instance | BindingFlags.Public);
            _miSetKeyPosition = type.GetMethod("SetKeyPosition",
                                               BindingFlags.Instance | BindingFlags.Public);
            _miFetchCasingIOStates = type.GetMethod("FetchCasingIOStates",
                                                    BindingFlags.Instance | BindingFlags.Public);

            var prop = type.GetProperty("IsCasingIOEnabled", BindingFlags.Instance | BindingFlags.Public);
            // The link invites the user to enable I/O mappings, so it is shown only while mapping
            // is off.
            _isCasingIOMapEnabled = (bool) prop.GetValue(screen, null);

            labelWarningIOMaps.Visible = !_isCasingIOMapEnabled;
        }

        protected override void OnConnectedChanged(object obj, EventArgs args)
        {
            // Runs only with mapping enabled and a connected client, so a connect with mapping off
            // leaves the controls as they are.
            if (_isCasingIOMapEnabled && ClientConnected)
            {
                bool? emergencyStop;
                bool? demandButton;
                int? position;

                if (InvokeFetchCasingIOStates(out emergencyStop, out demandButton, out position))
                {
                    // Marshals the control updates onto the thread that owns the screen's handle.
                    _screen.Invoke((MyAction) delegate
                        {
                            try
                            {
                                _inStateFetch = true;
                                // A null value from the fetch leaves that control unchanged; only
                                // known states are applied.
                                if (emergencyStop.HasValue)
                                {
                                    chkEmergency.Checked = emergencyStop.Value;
                                }
                                if (demandButton.HasValue)
                                {
                                    chkDemand.Checked = demandButton.Value;
                                }
                                if (position.HasValue)
                                {
                                    keyControl.State = position.Value;
                                }
                            }
                            finally
                            {
                                // Cleared in finally so that a throwing setter cannot leave the
                                // change handlers muted.
                                _inStateFetch = false;
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Like the two setters below, this does nothing while mapping is disabled.
        /// </summary>
        protected void InvokeSetEmergencyStop(bool active)
        {
            if (_isCasingIOMapEnabled)
            {
                _miSetEmergencyStop.Invoke(_screen, new object[] {active});
            }
        }

        protected void InvokeSetDemandButton(bool active)
        {
            if (_isCasingIOMapEnabled)
            {
                _miSetDemandButton.Invoke(_screen, new object[] {active});
            }
        }

        protected void InvokeSetKeyPosition(int position)
        {
            if (_isCasingIOMapEnabled)
            {
                _miSetKeyPosition.Invoke(_screen, new object[] {position});
            }
        }

        protected bool InvokeFetchCasingIOStates(out bool? emergencyStop, out bool? demandButton, out int? position)
        {
            if (_isCasingIOMapEnabled)
            {
                // Three null slots receive the out parameters, which reflection copies back into
                // the array after the call.
                var args = new object[3];
                var r = _miFetchCasingIOStates.Invoke(_screen, args);
                // Only a boxed true counts as success; any other result falls through to the
                // all-null outputs.
                if (r is Boolean && (bool) r)
                {
                    emergencyStop = (bool?) args[0];
                    demandButton = (bool?) args[1];
                    position = (int?) args[2];
                    return true;
                }
            }

            demandButton = emergencyStop = null;
            position = null;
            return false;
        }

        protected override void OnDataChanged(uint data1, uint data2)
        {
            // Each LED takes one bit of data1, lowest first; for example data1 = 10 (binary 1010)
            // gives LEDs 1 to 4 the states 0, 1, 0, 1.
            ledIndicator1.State = ((int)data1) & 0x0001;
            ledIndicator2.State = ((int)data1 >> 1) & 0x0001;
            ledIndicator3.State = ((int)data1 >> 2) & 0x0001;
            ledIndicator4.State = ((int)data1 >> 3) & 0x0001;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            InvokeExit();
        }

        private void chkDemand_CheckedChanged(object sender, EventArgs e)
        {
            // Skips the echo while OnConnectedChanged is applying fetched state; the two handlers
            // below guard the same way.
            if (_inStateFetch)
            {
                return;
            }
            InvokeSetDemandButton(chkDemand.Checked);
        }

        private void chkEmergency_CheckedChanged(object sender, EventArgs e)
        {
            if (_inStateFetch)
            {
                return;
            }
            InvokeSetEmergencyStop(chkEmergency.Checked);
        }

        private void keyControl_StateChanged(object sender, EventArgs e)
        {
            if (_inStateFetch)
            {
                return;
            }
            InvokeSetKeyPosition(keyControl.State);
        }

        /// <summary>
        /// Gives the anonymous method in OnConnectedChanged a concrete delegate type, which
        /// Control.Invoke needs.
        /// </summary>
        private delegate void MyAction();

        private void labelWarningIOMaps_Click(object sender, EventArgs e)
        {
            InvokeShowOptions("tabCasing");
        }
    }
}
