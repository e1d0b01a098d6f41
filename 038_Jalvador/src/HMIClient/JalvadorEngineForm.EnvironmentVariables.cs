/*
 * Exposes values marked with the TGTExported attribute as properties of the engine form, and
 * carries two notification paths. Each mc-prefixed property below is read/write. Its setter stores
 * into the form's backing field and then raises its own Changed event, but only when the new value
 * differs from the stored one. The other exported properties are read-only. They report screen
 * size, engine and TECP protocol versions, platform and OS numbers, and the connected server's
 * versions, read from m_TECPClient on every get. VarChanged is raised through InvokeVarChanged,
 * and TeachBoxKey sends a key to GlobalKbdHook before handing it to Invoke_Event.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using Jalvador.HMI;
using Jalvador.HMI.Support;
using Jalvador.TECP;
using Jalvador.SharedCode;

namespace Jalvador.HMIClient {
    internal partial class JalvadorEngineForm : Form, Inspector.ISpyPrmblk, ITECPErrorCallback, IJalvadorReconnectionListener, ITECPFileTransCallback, IDynamicEnvironment {
        public event EventHandler mcROBOT_AXIS2Changed;
        [TGTExported]
        public int mcROBOT_AXIS3 {
            get {
                return _mcROBOT_AXIS3;
            }
            set {
                // Comparing before storing makes repeated writes of the same value silent:
                // assigning 5 twice raises mcROBOT_AXIS3Changed only once, so listeners are not
                // re-run for unchanged readings.
                if (_mcROBOT_AXIS3 != value) {
                    // The field is written before the event fires, so a handler that reads
                    // mcROBOT_AXIS3 back from the sender already sees the new value.
                    _mcROBOT_AXIS3 = value;
                    // An event with no subscribers holds null; without this test, raising it would
                    // throw NullReferenceException after the value had already been stored.
                    if (mcROBOT_AXIS3Changed != null)
                        mcROBOT_AXIS3Changed(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_AXIS3Changed;
        [TGTExported]
        public int mcROBOT_AXIS4 {
            get {
                return _mcROBOT_AXIS4;
            }
            set {
                // Int equality is exact, so 0 to 0 is no change while 0 to 1 stores and notifies.
                if (_mcROBOT_AXIS4 != value) {
                    _mcROBOT_AXIS4 = value;
                    if (mcROBOT_AXIS4Changed != null)
                        mcROBOT_AXIS4Changed(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_AXIS4Changed;
        [TGTExported]
        public int mcROBOT_AXIS5 {
            get {
                return _mcROBOT_AXIS5;
            }
            set {
                // The axis setters take and store raw ints; no unit conversion or range check
                // happens here.
                if (_mcROBOT_AXIS5 != value) {
                    _mcROBOT_AXIS5 = value;
                    if (mcROBOT_AXIS5Changed != null)
                        mcROBOT_AXIS5Changed(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_AXIS5Changed;
        [TGTExported]
        public int mcROBOT_AXIS6 {
            get {
                return _mcROBOT_AXIS6;
            }
            set {
                if (_mcROBOT_AXIS6 != value) {
                    _mcROBOT_AXIS6 = value;
                    if (mcROBOT_AXIS6Changed != null)
                        mcROBOT_AXIS6Changed(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_AXIS6Changed;
        [TGTExported]
        public int mcROBOT_ITEM_INDEX {
            get {
                return _mcROBOT_ITEM_INDEX;
            }
            set {
                // No range check: negative or out-of-range indexes are stored and announced like
                // any other int.
                if (_mcROBOT_ITEM_INDEX != value) {
                    _mcROBOT_ITEM_INDEX = value;
                    if (mcROBOT_ITEM_INDEXChanged != null)
                        mcROBOT_ITEM_INDEXChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_ITEM_INDEXChanged;
        [TGTExported]
        public string mcROBOT_ITEM_TYPE {
            get {
                return _mcROBOT_ITEM_TYPE;
            }
            set {
                // For strings, != compares contents ordinally rather than references, so a new
                // string equal to the stored one raises nothing; null and the empty string are
                // different values, so going from one to the other raises
                // mcROBOT_ITEM_TYPEChanged.
                if (_mcROBOT_ITEM_TYPE != value) {
                    _mcROBOT_ITEM_TYPE = value;
                    if (mcROBOT_ITEM_TYPEChanged != null)
                        mcROBOT_ITEM_TYPEChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_ITEM_TYPEChanged;
        [TGTExported]
        public string mcROBOT_ITEM_NAME {
            get {
                return _mcROBOT_ITEM_NAME;
            }
            set {
                // Null is accepted and stored; changing from a name to null counts as a change and
                // notifies.
                if (_mcROBOT_ITEM_NAME != value) {
                    _mcROBOT_ITEM_NAME = value;
                    if (mcROBOT_ITEM_NAMEChanged != null)
                        mcROBOT_ITEM_NAMEChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_ITEM_NAMEChanged;
        [TGTExported]
        public int mcROBOT_ITEM_INDEX2 {
            get {
                return _mcROBOT_ITEM_INDEX2;
            }
            set {
                if (_mcROBOT_ITEM_INDEX2 != value) {
                    _mcROBOT_ITEM_INDEX2 = value;
                    if (mcROBOT_ITEM_INDEX2Changed != null)
                        mcROBOT_ITEM_INDEX2Changed(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_ITEM_INDEX2Changed;
        [TGTExported]
        public double mcROBOT_ITEM_X {
            get {
                return _mcROBOT_ITEM_X;
            }
            set {
                // Double comparison is exact, with no tolerance to absorb rounding noise. NaN is
                // never equal to itself, so assigning NaN while NaN is already stored still raises
                // mcROBOT_ITEM_XChanged on each assignment.
                if (_mcROBOT_ITEM_X != value) {
                    _mcROBOT_ITEM_X = value;
                    if (mcROBOT_ITEM_XChanged != null)
                        mcROBOT_ITEM_XChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_ITEM_XChanged;
        [TGTExported]
        public double mcROBOT_ITEM_Y {
            get {
                return _mcROBOT_ITEM_Y;
            }
            set {
                // 0.0 and -0.0 compare equal, so switching between them neither stores the new
                // value nor raises an event.
                if (_mcROBOT_ITEM_Y != value) {
                    _mcROBOT_ITEM_Y = value;
                    if (mcROBOT_ITEM_YChanged != null)
                        mcROBOT_ITEM_YChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_ITEM_YChanged;
        [TGTExported]
        public double mcROBOT_ITEM_Z {
            get {
                return _mcROBOT_ITEM_Z;
            }
            set {
                // The event fires synchronously inside the setter, so a handler that sets
                // mcROBOT_ITEM_Z again re-enters this setter before the first call returns.
                if (_mcROBOT_ITEM_Z != value) {
                    _mcROBOT_ITEM_Z = value;
                    if (mcROBOT_ITEM_ZChanged != null)
                        mcROBOT_ITEM_ZChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_ITEM_ZChanged;
        /// <summary>
        /// U, V and W use the same exact double comparison as X, Y and Z.
        /// </summary>
        [TGTExported]
        public double mcROBOT_ITEM_U {
            get {
                return _mcROBOT_ITEM_U;
            }
            set {
                if (_mcROBOT_ITEM_U != value) {
                    _mcROBOT_ITEM_U = value;
                    if (mcROBOT_ITEM_UChanged != null)
                        mcROBOT_ITEM_UChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_ITEM_UChanged;
        [TGTExported]
        public double mcROBOT_ITEM_V {
            get {
                return _mcROBOT_ITEM_V;
            }
            set {
                if (_mcROBOT_ITEM_V != value) {
                    _mcROBOT_ITEM_V = value;
                    if (mcROBOT_ITEM_VChanged != null)
                        mcROBOT_ITEM_VChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_ITEM_VChanged;
        [TGTExported]
        public double mcROBOT_ITEM_W {
            get {
                return _mcROBOT_ITEM_W;
            }
            set {
                if (_mcROBOT_ITEM_W != value) {
                    _mcROBOT_ITEM_W = value;
                    if (mcROBOT_ITEM_WChanged != null)
                        mcROBOT_ITEM_WChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_ITEM_WChanged;
        [TGTExported]
        public int mcROBOT_MOVE_TYPE {
            get {
                return _mcROBOT_MOVE_TYPE;
            }
            set {
                // Any int is stored; the setter neither checks nor maps it.
                if (_mcROBOT_MOVE_TYPE != value) {
                    _mcROBOT_MOVE_TYPE = value;
                    if (mcROBOT_MOVE_TYPEChanged != null)
                        mcROBOT_MOVE_TYPEChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_MOVE_TYPEChanged;
        [TGTExported]
        public int mcROBOT_MOVE_TARGET_INDEX {
            get {
                return _mcROBOT_MOVE_TARGET_INDEX;
            }
            set {
                if (_mcROBOT_MOVE_TARGET_INDEX != value) {
                    _mcROBOT_MOVE_TARGET_INDEX = value;
                    if (mcROBOT_MOVE_TARGET_INDEXChanged != null)
                        mcROBOT_MOVE_TARGET_INDEXChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_MOVE_TARGET_INDEXChanged;
        [TGTExported]
        public string mcROBOT_MOVE_TARGET_NAME {
            get {
                return _mcROBOT_MOVE_TARGET_NAME;
            }
            set {
                // Index and name are separate properties: setting mcROBOT_MOVE_TARGET_INDEX does
                // not update this name, and each raises only its own event.
                if (_mcROBOT_MOVE_TARGET_NAME != value) {
                    _mcROBOT_MOVE_TARGET_NAME = value;
                    if (mcROBOT_MOVE_TARGET_NAMEChanged != null)
                        mcROBOT_MOVE_TARGET_NAMEChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_MOVE_TARGET_NAMEChanged;
        [TGTExported]
        public int mcROBOT_MOVE_TARGET2_INDEX {
            get {
                return _mcROBOT_MOVE_TARGET2_INDEX;
            }
            set {
                if (_mcROBOT_MOVE_TARGET2_INDEX != value) {
                    _mcROBOT_MOVE_TARGET2_INDEX = value;
                    if (mcROBOT_MOVE_TARGET2_INDEXChanged != null)
                        mcROBOT_MOVE_TARGET2_INDEXChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_MOVE_TARGET2_INDEXChanged;
        [TGTExported]
        public string mcROBOT_MOVE_TARGET2_NAME {
            get {
                return _mcROBOT_MOVE_TARGET2_NAME;
            }
            set {
                if (_mcROBOT_MOVE_TARGET2_NAME != value) {
                    _mcROBOT_MOVE_TARGET2_NAME = value;
                    if (mcROBOT_MOVE_TARGET2_NAMEChanged != null)
                        mcROBOT_MOVE_TARGET2_NAMEChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_MOVE_TARGET2_NAMEChanged;
        [TGTExported]
        public int mcROBOT_CONFIG {
            get {
                return _mcROBOT_CONFIG;
            }
            set {
                if (_mcROBOT_CONFIG != value) {
                    _mcROBOT_CONFIG = value;
                    if (mcROBOT_CONFIGChanged != null)
                        mcROBOT_CONFIGChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_CONFIGChanged;
        [TGTExported]
        public double mcROBOT_MOVE_SPEED {
            get {
                return _mcROBOT_MOVE_SPEED;
            }
            set {
                // No clamping: zero or negative speeds are stored and announced unchanged.
                if (_mcROBOT_MOVE_SPEED != value) {
                    _mcROBOT_MOVE_SPEED = value;
                    if (mcROBOT_MOVE_SPEEDChanged != null)
                        mcROBOT_MOVE_SPEEDChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_MOVE_SPEEDChanged;
        [TGTExported]
        public double mcROBOT_MOVE_PRECISION {
            get {
                return _mcROBOT_MOVE_PRECISION;
            }
            set {
                if (_mcROBOT_MOVE_PRECISION != value) {
                    _mcROBOT_MOVE_PRECISION = value;
                    if (mcROBOT_MOVE_PRECISIONChanged != null)
                        mcROBOT_MOVE_PRECISIONChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_MOVE_PRECISIONChanged;
        [TGTExported]
        public int mcROBOT_TOOL_INDEX {
            get {
                return _mcROBOT_TOOL_INDEX;
            }
            set {
                // Tool index and tool name have independent setters, like the move target pair; a
                // caller that changes both triggers two events, in the order it sets them.
                if (_mcROBOT_TOOL_INDEX != value) {
                    _mcROBOT_TOOL_INDEX = value;
                    if (mcROBOT_TOOL_INDEXChanged != null)
                        mcROBOT_TOOL_INDEXChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_TOOL_INDEXChanged;
        [TGTExported]
        public string mcROBOT_TOOL_NAME {
            get {
                return _mcROBOT_TOOL_NAME;
            }
            set {
                if (_mcROBOT_TOOL_NAME != value) {
                    _mcROBOT_TOOL_NAME = value;
                    if (mcROBOT_TOOL_NAMEChanged != null)
                        mcROBOT_TOOL_NAMEChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_TOOL_NAMEChanged;
        [TGTExported]
        public int mcROBOT_OBJECT_FRAME_INDEX {
            get {
                return _mcROBOT_OBJECT_FRAME_INDEX;
            }
            set {
                // Frame index and frame name also have separate events, so a listener attached to
                // one is not told when only the other changes.
                if (_mcROBOT_OBJECT_FRAME_INDEX != value) {
                    _mcROBOT_OBJECT_FRAME_INDEX = value;
                    if (mcROBOT_OBJECT_FRAME_INDEXChanged != null)
                        mcROBOT_OBJECT_FRAME_INDEXChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_OBJECT_FRAME_INDEXChanged;
        [TGTExported]
        public string mcROBOT_OBJECT_FRAME_NAME {
            get {
                return _mcROBOT_OBJECT_FRAME_NAME;
            }
            set {
                if (_mcROBOT_OBJECT_FRAME_NAME != value) {
                    _mcROBOT_OBJECT_FRAME_NAME = value;
                    if (mcROBOT_OBJECT_FRAME_NAMEChanged != null)
                        mcROBOT_OBJECT_FRAME_NAMEChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_OBJECT_FRAME_NAMEChanged;
        [TGTExported]
        public int mcROBOT_ROBOT_FRAME_INDEX {
            get {
                return _mcROBOT_ROBOT_FRAME_INDEX;
            }
            set {
                if (_mcROBOT_ROBOT_FRAME_INDEX != value) {
                    _mcROBOT_ROBOT_FRAME_INDEX = value;
                    if (mcROBOT_ROBOT_FRAME_INDEXChanged != null)
                        mcROBOT_ROBOT_FRAME_INDEXChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_ROBOT_FRAME_INDEXChanged;
        [TGTExported]
        public string mcROBOT_ROBOT_FRAME_NAME {
            get {
                return _mcROBOT_ROBOT_FRAME_NAME;
            }
            set {
                if (_mcROBOT_ROBOT_FRAME_NAME != value) {
                    _mcROBOT_ROBOT_FRAME_NAME = value;
                    if (mcROBOT_ROBOT_FRAME_NAMEChanged != null)
                        mcROBOT_ROBOT_FRAME_NAMEChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcROBOT_ROBOT_FRAME_NAMEChanged;
        [TGTExported]
        public string mcUSER_MESSAGE {
            get {
                return _mcUSER_MESSAGE;
            }
            set {
                // Rewriting the same message text raises nothing, so a listener that shows the
                // message is not re-triggered by an identical repeat.
                if (_mcUSER_MESSAGE != value) {
                    _mcUSER_MESSAGE = value;
                    if (mcUSER_MESSAGEChanged != null)
                        mcUSER_MESSAGEChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcUSER_MESSAGEChanged;
        [TGTExported]
        public string mcGLOBAL_NAME {
            get {
                return _mcGLOBAL_NAME;
            }
            set {
                // mcGLOBAL_NAME, mcGLOBAL_VALUE and mcIS_GLOBAL are three independent values;
                // setting the name does not reset the value or the flag.
                if (_mcGLOBAL_NAME != value) {
                    _mcGLOBAL_NAME = value;
                    if (mcGLOBAL_NAMEChanged != null)
                        mcGLOBAL_NAMEChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcGLOBAL_NAMEChanged;
        [TGTExported]
        public double mcGLOBAL_VALUE {
            get {
                return _mcGLOBAL_VALUE;
            }
            set {
                // This uses the same exact double comparison as the item coordinates: storing 0.1
                // + 0.2 after 0.3 counts as a change, since that sum is 0.30000000000000004.
                if (_mcGLOBAL_VALUE != value) {
                    _mcGLOBAL_VALUE = value;
                    if (mcGLOBAL_VALUEChanged != null)
                        mcGLOBAL_VALUEChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcGLOBAL_VALUEChanged;
        [TGTExported]
        public bool mcIS_GLOBAL {
            get {
                return _mcIS_GLOBAL;
            }
            set {
                // For a bool, only a true-to-false or false-to-true transition stores a value and
                // notifies.
                if (_mcIS_GLOBAL != value) {
                    _mcIS_GLOBAL = value;
                    if (mcIS_GLOBALChanged != null)
                        mcIS_GLOBALChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler mcIS_GLOBALChanged;
        /// <summary>
        /// This property is read-only and has no Changed event: it returns m_ScreenW on each get,
        /// so a listener cannot subscribe to size changes through it.
        /// </summary>
        [TGTExported]
        public int SCREEN_WIDTH {
            get {
                return m_ScreenW;
            }
        }
        [TGTExported]
        public int SCREEN_HEIGHT {
            get {
                return m_ScreenH;
            }
        }
        /// <summary>
        /// A fixed literal, not built from the VersionInfo numbers that the next four properties
        /// return.
        /// </summary>
        [TGTExported]
        public string UNIPLAY_VER {
            get {
                return "1.37.1.2428";
            }
        }
        [TGTExported]
        public int UNIPLAY_VER_MAJOR {
            get {
                return VersionInfo.EngineMajorInt;
            }
        }
        [TGTExported]
        public int UNIPLAY_VER_MINOR {
            get {
                return VersionInfo.EngineMinorInt;
            }
        }
        [TGTExported]
        public int UNIPLAY_VER_BUILD {
            get {
                return VersionInfo.BuildInt;
            }
        }
        [TGTExported]
        public int UNIPLAY_VER_REVISION {
            get {
                return VersionInfo.RevisionInt;
            }
        }
        /// <summary>
        /// Built on each read from the two constant properties below, giving "0.2" (major 0, minor
        /// 2).
        /// </summary>
        [TGTExported]
        public string UNIPLAY_TECP_VER {
            get {
                return string.Format("{0}.{1}", UNIPLAY_TECP_VER_MAJOR, UNIPLAY_TECP_VER_MINOR);
            }
        }
        [TGTExported]
        public int UNIPLAY_TECP_VER_MAJOR {
            get {
                return 0;
            }
        }
        [TGTExported]
        public int UNIPLAY_TECP_VER_MINOR {
            get {
                return 2;
            }
        }
        /// <summary>
        /// PLATFORM_ID and OS_ID both return m_TECPClient.Platform, so the two always report the
        /// same number.
        /// </summary>
        [TGTExported]
        public int PLATFORM_ID {
            get {
                return m_TECPClient.Platform;
            }
        }
        [TGTExported]
        public int OS_ID {
            get {
                return m_TECPClient.Platform;
            }
        }
        /// <summary>
        /// Read from Environment.OSVersion of the process running this client, not from the server.
        /// A version of 6.1.7601 gives "6.1", since the build and revision numbers are dropped.
        /// </summary>
        [TGTExported]
        public string OS_VER {
            get {
                return string.Format("{0}.{1}", OS_VER_MAJOR, OS_VER_MINOR);
            }
        }
        [TGTExported]
        public int OS_VER_MAJOR {
            get {
                return Environment.OSVersion.Version.Major;
            }
        }
        [TGTExported]
        public int OS_VER_MINOR {
            get {
                return Environment.OSVersion.Version.Minor;
            }
        }
        /// <summary>
        /// Composed from m_TECPClient on every read, so the string follows whatever versions the
        /// client holds at that moment; for example, 2 and 5 give "2.5".
        /// </summary>
        [TGTExported]
        public string SERVER_VER {
            get {
                return string.Format("{0}.{1}", SERVER_VER_MAJOR, SERVER_VER_MINOR);
            }
        }
        [TGTExported]
        public int SERVER_VER_MAJOR {
            get {
                return m_TECPClient.ServerVersionMajor;
            }
        }
        [TGTExported]
        public int SERVER_VER_MINOR {
            get {
                return m_TECPClient.ServerVersionMinor;
            }
        }
        /// <summary>
        /// Same major.minor pattern as SERVER_VER, but built from the server's TECP protocol
        /// numbers. These are independent of UNIPLAY_TECP_VER, which is the client's own constant.
        /// </summary>
        [TGTExported]
        public string SERVER_TECP_VER {
            get {
                return string.Format("{0}.{1}", SERVER_TECP_VER_MAJOR, SERVER_TECP_VER_MINOR);
            }
        }
        [TGTExported]
        public int SERVER_TECP_VER_MAJOR {
            get {
                return m_TECPClient.ServerTECPVersionMajor;
            }
        }
        [TGTExported]
        public int SERVER_TECP_VER_MINOR {
            get {
                return m_TECPClient.ServerTECPVersionMinor;
            }
        }
        /// <summary>
        /// Listeners receive a variable name and its value as object, so value types arrive boxed.
        /// </summary>
        public event Action2Delegate VarChanged;
        /// <summary>
        /// Raises VarChanged synchronously on the calling thread; when nothing is subscribed the
        /// call does nothing.
        /// </summary>
        private void InvokeVarChanged(string varName, object varValue) {
            if (VarChanged != null)
                VarChanged(varName, varValue);
        }
        /// <summary>
        /// Receives each teach box key passed to TeachBoxKey before any page or panel hook sees it.
        /// </summary>
        public event GlobalKeyHookHandler GlobalKbdHook;
        /// <summary>
        /// A teach box key (TeachBox.KeyPressed, a casing's key): reported to GlobalKbdHook, then
        /// handed to the key hooks of the selected page and its panels on the UI thread.
        /// </summary>
        internal void TeachBoxKey(uint keyCode, bool keyUp) {
            // The global hook runs synchronously on the calling thread, ahead of the page
            // dispatch. An exception thrown by it propagates out and stops the Invoke_Event call
            // below.
            if (GlobalKbdHook != null)
                GlobalKbdHook(keyCode, keyUp);
            // The anonymous method captures keyCode and keyUp, so whichever IAsyncEventsProvider
            // Invoke_Event passes in receives the same key and up/down flag.
            Invoke_Event(delegate(IAsyncEventsProvider h) { h.HandleKeyHook(keyCode, keyUp); });
        }
    }
}
