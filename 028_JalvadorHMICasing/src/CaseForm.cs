/*
 * Hosts an embedded screen form inside a bitmap pendant casing and relays the casing's
 * emergency-stop toggle, demand toggle and key switch to that screen through reflection.
 * EmbedScreen must run before the Invoke* helpers, because it looks up the MethodInfo fields they
 * call and reads whether casing I/O mapping is enabled. When mapping is off, every helper does
 * nothing. On connection, OnConnectedChanged pulls the screen's current states into the casing
 * controls. While it does so, _inStateFetch makes the change handlers return early, so the fetched
 * values are not written back to the screen. OnDataChanged lights the three LEDs from the low bits
 * of data1.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace Jalvador.HMI.Casing
{
    [System.ComponentModel.Description("Casing for robot pendant (P956), screen size 800x480.")]
    public partial class CaseForm : CaseFormBase
    {
        private delegate void MyAction();

        private MethodInfo _miSetEmergencyStop;
        private MethodInfo _miSetDemandButton;
        private MethodInfo _miSetKeyPosition;
        private MethodInfo _miFetchCasingIOStates;
        private bool _isCasingIOMapEnabled;
        /// <summary>
        /// True only while fetched states are being applied to the controls, so that the
        /// CheckedChanged and StateChanged handlers skip calling the screen.
        /// </summary>
        private bool _inStateFetch;

        public CaseForm()
        {
            InitializeComponent();

            // Gives each pendant button a distinct code in the inherited _btnScanCode table. Codes
            // 0 to 20 and 24 to 30 are used, and no two buttons share one.
            _btnScanCode[btnStop] = 7;
            _btnScanCode[btnStart] = 8;
            _btnScanCode[btnJ1Minus] = 9;
            _btnScanCode[btnJ1Plus] = 10;
            _btnScanCode[btnJ2Minus] = 11;
            _btnScanCode[btnJ2Plus] = 12;
            _btnScanCode[btnJ3Minus] = 13;
            _btnScanCode[btnJ3Plus] = 14;
            _btnScanCode[btnJ4Minus] = 15;
            _btnScanCode[btnJ4Plus] = 16;
            _btnScanCode[btnJ5Minus] = 17;
            _btnScanCode[btnJ5Plus] = 18;
            _btnScanCode[btnJ6Minus] = 19;
            _btnScanCode[btnJ6Plus] = 20;
            _btnScanCode[btnMot] = 24;
            _btnScanCode[btnRob] = 25;
            _btnScanCode[btnJog] = 26;
            _btnScanCode[btnFB] = 27;
            _btnScanCode[btnStep] = 28;
            _btnScanCode[btnVMunus] = 29;
            _btnScanCode[btnVPlus] = 30;
            _btnScanCode[btnLeftUsers] = 0;
            _btnScanCode[btnLeftProject] = 3;
            _btnScanCode[btnLeftProgram] = 4;
            _btnScanCode[btnLeftFunction] = 2;
            _btnScanCode[btnLeftSettings] = 1;
            _btnScanCode[btnLeftXYZ] = 5;
            _btnScanCode[btnLeftWarning] = 6;

            // The nested usings keep all three bitmaps alive until InitBitmapButtons and both key
            // control setters have run, and dispose them afterwards.
            using (var bmpPrimary = Properties.Resources.Pendant_ON) {
                using (var bmpHover = Properties.Resources.Pendant_HOVER) {
                    using (var bmpHoverPressed = Properties.Resources.Pendant_HOVER_ON) {
                        InitBitmapButtons(bmpPrimary, bmpHover, bmpHoverPressed);
                        
                        keyControl.SetBtnsPressedImage(bmpPrimary, keyControl.Bounds);
                        keyControl.SetBtnsHoverImage(bmpHover, keyControl.Bounds);
                    }
                }
            }

            using (var bmp = Properties.Resources.Pendant_KEY_LEFT) {
                // Image slots 0, 1 and 2 receive the left, top and right key bitmaps.
                keyControl.SetImage(0, bmp, keyControl.Bounds);
            }

            using (var bmp = Properties.Resources.Pendant_KEY_TOP) {
                keyControl.SetImage(1, bmp, keyControl.Bounds);
            }

            using (var bmp = Properties.Resources.Pendant_KEY_RIGHT) {
                keyControl.SetImage(2, bmp, keyControl.Bounds);
            }
        }

        public void EmbedScreen(Form screen)
        {
            EmbedScreenBase(screen, panelMenu, panelDisplay);

            Type t = screen.GetType();
            // Methods are found by name among public instance members only. A method the screen
            // lacks leaves its field null.
            _miSetEmergencyStop = t.GetMethod("SetEmergencyStop", BindingFlags.Public | BindingFlags.Instance);
            _miSetDemandButton = t.GetMethod("SetDemandButton", BindingFlags.Public | BindingFlags.Instance);
            _miSetKeyPosition = t.GetMethod("SetKeyPosition", BindingFlags.Public | BindingFlags.Instance);
            _miFetchCasingIOStates = t.GetMethod("FetchCasingIOStates", BindingFlags.Public | BindingFlags.Instance);
            // The screen must expose a public IsCasingIOEnabled property of type bool; its value
            // decides whether the warning link is shown.
            PropertyInfo pi = t.GetProperty("IsCasingIOEnabled", BindingFlags.Public | BindingFlags.Instance);
            _isCasingIOMapEnabled = (bool)pi.GetValue(screen, null);
            labelWarningIOMaps.Visible = !_isCasingIOMapEnabled;
        }

        protected override void OnConnectedChanged(object obj, EventArgs args)
        {
            // Fetches only when mapping is enabled and a client is connected. A disconnect changes
            // nothing on the casing.
            if (_isCasingIOMapEnabled && ClientConnected) {
                bool? emergencyStop;
                bool? demandButton;
                int? position;

                if (InvokeFetchCasingIOStates(out emergencyStop, out demandButton, out position)) {
                    // Control.Invoke runs the updates on the screen's UI thread and blocks until
                    // they finish, so the finally clears _inStateFetch before this method returns.
                    _screen.Invoke(new MyAction(() => {
                        try {
                            _inStateFetch = true;

                            // A null state leaves the matching control as it was.
                            if (emergencyStop.HasValue) {
                                chkEmergency.Checked = emergencyStop.Value;
                            }

                            if (demandButton.HasValue) {
                                chkDemand.Checked = demandButton.Value;
                            }

                            if (position.HasValue) {
                                keyControl.State = position.Value;
                            }
                        } finally {
                            _inStateFetch = false;
                        }
                    }));
                }
            }
        }

        protected void InvokeSetEmergencyStop(bool active)
        {
            if (_isCasingIOMapEnabled) {
                _miSetEmergencyStop.Invoke(_screen, new object[] { active });
            }
        }

        protected void InvokeSetDemandButton(bool active)
        {
            if (_isCasingIOMapEnabled) {
                _miSetDemandButton.Invoke(_screen, new object[] { active });
            }
        }

        protected void InvokeSetKeyPosition(int position)
        {
            if (_isCasingIOMapEnabled) {
                _miSetKeyPosition.Invoke(_screen, new object[] { position });
            }
        }

        protected bool InvokeFetchCasingIOStates(out bool? emergencyStop, out bool? demandButton, out int? position)
        {
            if (_isCasingIOMapEnabled) {
                object[] args = new object[3];
                // The three out arguments start as null. After the call, reflection copies the
                // values the screen wrote back into args.
                object retVal = _miFetchCasingIOStates.Invoke(_screen, args);

                // The states are used only if the call returns a boxed true. Any other result
                // falls through to the all-null outputs and false.
                if (retVal is bool && (bool)retVal) {
                    emergencyStop = (bool?)args[0];
                    demandButton = (bool?)args[1];
                    position = (int?)args[2];
                    return true;
                }
            }

            emergencyStop = demandButton = null;
            position = null;
            return false;
        }

        protected override void OnDataChanged(uint data1, uint data2)
        {
            // Bits 0, 1 and 2 of data1 drive LEDs 1, 2 and 3. For example, data1 = 5 (binary 101)
            // sets them to 1, 0 and 1.
            ledIndicator1.State = (int)(0x1 & data1);
            ledIndicator2.State = (int)(0x1 & (data1 >> 1));
            ledIndicator3.State = (int)(0x1 & (data1 >> 2));
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            InvokeExit();
        }

        private void chkDemand_CheckedChanged(object sender, EventArgs e)
        {
            // Skips echoing a value that OnConnectedChanged has just applied from the screen.
            if (_inStateFetch) {
                return;
            }

            InvokeSetDemandButton(chkDemand.Checked);
        }

        private void chkEmergency_CheckedChanged(object sender, EventArgs e)
        {
            if (_inStateFetch) {
                return;
            }

            InvokeSetEmergencyStop(chkEmergency.Checked);
        }

        private void keyControl_StateChanged(object sender, EventArgs e)
        {
            if (_inStateFetch) {
                return;
            }

            InvokeSetKeyPosition(keyControl.State);
        }

        private void labelWarningIOMaps_Click(object sender, EventArgs e)
        {
            // This link is visible only while casing I/O mapping is disabled; clicking it passes
            // "tabCasing" to InvokeShowOptions.
            InvokeShowOptions("tabCasing");
        }
    }
}
