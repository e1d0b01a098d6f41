/*
 * Represents one axis of an EtherCAT drive as an intelligent-axis node. It finds a catalog
 * template for the axis's images and connectors, and reports the drive profile and control mode
 * either from stored axis info or by asking the controller. It also resets drive faults and checks
 * for remote errors and warnings. Controller reads run inside a communications context through
 * GetValueInContext or GetValueInContextCore. The template and profile are cached in fields that
 * are filled on first access. The template can only be looked up once the drive's vendor and
 * product IDs are known, so until then the constructor defers the dependent properties.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.CommunicationsLibrary;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.XSD;

using Microsoft.Win32;
using System.Windows.Media;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;


namespace Jalvador.PlugIns.ModuleEtherCAT
{
    class EtherCATAxis : IntelligentAxisBase<EtherCATDrive>
    {
        /// <summary>
        /// Drive passed to the constructor; UpdateTemplate reads its vendor and product IDs from
        /// here.
        /// </summary>
        private EtherCATDrive _drive;

        /// <summary>
        /// Stored axis settings. When this is null, ProfileNo and CtrlMode fall back to querying
        /// the controller.
        /// </summary>
        public AxisInfo_t _axisInfo;
        private Template_t _template;
        private ProfileInfo_t _profile;
        /// <summary>
        /// Status-word mask 128, which is bit 7; CheckRemoteError tests it to raise a drive
        /// warning.
        /// </summary>
        private const ushort _07_Warning = 128;
        #region Properties

        public Template_t Template
        {
            get
            {
                UpdateTemplate ();
                return this._template;
            }
        }

        /// <summary>
        /// Looks the template up only while none is cached, keyed by the drive's vendor and product
        /// ID and by whether the axis is an encoder type. If the catalog returns null, the field
        /// stays null and the lookup repeats on the next Template read. On success the image keys
        /// and connector info are copied from the template, with ConnectorsInfo set to null when
        /// the template has no geometry.
        /// </summary>
        private void UpdateTemplate ()
        {
            if(_template == null)
            {
                _template = EtherCATDeviceCatalog.GetAxisInfo (_drive.VendorID, _drive.ProductID, this.Axis.IsEncoderType ? TemplateOptions_e.EncoderMode : TemplateOptions_e.None);
                NotifyPropertyChanged ("Template");
                if (_template != null)
                {
                    this.SmallImageKey = EtherCATDeviceCatalog.FileResourceKey (_template.SmallImagePath);
                    this.BigImageKey = EtherCATDeviceCatalog.FileResourceKey (_template.BigImagePath);
                    this.ConnectorsInfo = _template.Geometry != null ? _template.Geometry.Connectors : null;
                }
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Keeps the drive and axis info, then either loads the template now or defers it, and sets
        /// the tooltip from the plug-in's resource dictionary.
        /// </summary>
        public EtherCATAxis (EtherCATDrive drive, IAxis axis, AxisInfo_t axisInfo) : base (drive, axis)
        {
            this._drive = drive;
            this._axisInfo = axisInfo;

            DeviceInfo_t deviceInfo = drive.Device;
            // Without both IDs the catalog cannot be queried yet, so the template-dependent
            // properties are registered for a delayed update instead.
            if ((deviceInfo.vendorID != null) && (deviceInfo.productID != null))
            { 
                UpdateTemplate (); 
            }
            else
            {
                this.AddPropertyForDelayedUpdate ("Template");
                this.AddPropertyForDelayedUpdate ("SmallImageKey");
                this.AddPropertyForDelayedUpdate ("BigImageKey");
                this.AddPropertyForDelayedUpdate ("ConnectorsInfo");
            }
            
            this.ToolTip =
                EtherCATResourceDictionary.Instance[@"AxisToolTip"];
        }

        #endregion

        public override object ContextMenu
        {
            get
            {
                // The menu is built only once: the first read creates it and fills it from
                // ContextMenuItems, and later reads return the same instance.
                if (base.ContextMenu == null)
                {
                    base.ContextMenu = new System.Windows.Controls.ContextMenu ();
                    UIElement[] menuItems = this.ContextMenuItems;
                    if ((menuItems != null) && menuItems.Any ())
                    {
                        foreach (UIElement menuItem in menuItems)
                        {
                            (base.ContextMenu as ContextMenu).Items.Add (menuItem);
                        }
                    }
                }

                return base.ContextMenu;
            }
        }

        public override UIElement[] ContextMenuItems
        {
            get
            {
                // Gives null when the resource entry is missing or is not a UIElement array; the
                // context menu is then left empty.
                return EtherCATResourceDictionary.Instance[@"AxisDeviceContextMenuArray"] as UIElement[];
            }
        }

        public override string HelpKeyword
        {
            get
            {
                return @"MotionPerfect/EtherCAT_Drive_Motor_Info";
            }
        }

        protected override void CreateDeviceExtensionCore()
        {
            EtherCATDrive drive = Drive;
            // The extension is created only when this axis is already one of the drive's children
            // and the drive has its own extension, which becomes the parent extension. Any
            // exception from the registry is logged, and DeviceExtension keeps its previous value.
            if ((drive != null) && (drive.Children?.Contains(this) == true) && (drive.DeviceExtension != null))
            {
                try
                {
                    DeviceExtension = IntelligentDeviceExtensionRegistry.CreateDeviceExtension(
                        KnownModuleIDs.ECAT_EXTEND,
                        Drive.Device.vendorID.Value,
                        Drive.Device.productID.Value,
                        this,
                        Drive.ModuleControl,
                        Drive.ModuleControl.Module.Controller,
                        Drive.DeviceExtension);
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogMessageType.Error, e.Message, e);
                }
            }
        }

        /// <summary>
        /// Returns the axis indices the controller assigns to the node at this slot and node
        /// position, or null when the read inside the communications context fails.
        /// </summary>
        public static IEnumerable<int> GetConfiguredAxesIndeces(IController controller, int slot, uint nodePosition)
        {
            IEnumerable<int> indeces = null;
            if (GetValueInContextCore<IEnumerable<int>>(
                controller,
                (ICommunicationsContext context, ref IEnumerable<int> axes) =>
                GetConfiguredAxesIndecesOfNode(controller, slot, nodePosition, context, ref axes), ref indeces))
            {
                return indeces;
            }

            return null;
        }

        /// <summary>
        /// First reads NODE_AXIS for the node and parses it as an integer. A parse failure or a
        /// failed read returns false.
        /// </summary>
        private static bool GetConfiguredAxesIndecesOfNode(IController controller, int slot, uint nodePosition, ICommunicationsContext context, ref IEnumerable<int> axes)
        {
            string value = string.Empty;

            if (!SystemVariable.ExecuteGet(controller.CommandQueue, $"NODE_AXIS({slot},{nodePosition})", out value, context))
            { return false; }

            int index = -1;
            if (!int.TryParse(value, out index))
            { return false; }

            // A non-negative NODE_AXIS means the node drives a single axis, so the axis map is not
            // read.
            if (index >= 0)
            {
                axes = new int[]
                        {
                            index
                        };

                return true;
            }

            if (!SystemVariable.ExecuteGet(controller.CommandQueue, $"NODE_AXIS_MAP({slot},{nodePosition})", out value, context))
            { return false; }

            // The map is read as comma-separated integers, and only non-negative entries are kept.
            // For example, a map of 3,-1,4 yields {3, 4}, while a map with no non-negative entry
            // makes the method return false.
            List<int> axesIndeces = StringToEnumerableReader.TryReadIntegers(value, ',');
            if( (axesIndeces != null) && axesIndeces.Any(i => i >= 0))
            {
                axes = axesIndeces.Where(i => i >= 0).ToList();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Re-entry guard: while a CheckRemoteError call is running, nested calls return at once.
        /// </summary>
        private bool _updatingDeviceError;

        /// <summary>
        /// Prefers the profile stored in _axisInfo, which may itself be null. The controller is
        /// asked only when there is no axis info.
        /// </summary>
        public int? ProfileNo 
        {
            get
            {
                if (_axisInfo == null)
                {
                    return this.ProfileNoConfigured;
                }

                return _axisInfo.drive_profile;
            }
        }

        /// <summary>
        /// Reads DRIVE_PROFILE for this axis from the controller. Without an axis, the lambda
        /// reports success with -1, so the property returns -1. Null is returned only when the read
        /// or the integer parse fails.
        /// </summary>
        public int? ProfileNoConfigured
        {
            get
            {
                int value = -1;
                if(GetValueInContext(
                    (ICommunicationsContext context, ref int val) =>
                    {
                        if(Axis != null)
                        {
                            return AxisManipulate.ExecuteGet(MPSingletons.CommandQueue, "DRIVE_PROFILE", Axis.Index, 0, out string strVal, context) &&
                                int.TryParse(strVal, out val);
                        }
                        else
                        {
                            val = -1;
                            return true;
                        }
                    },
                    ref value))
                {
                    return value;
                }

                return null;
            }
        }



        /// <summary>
        /// Drops the cached profile so the next Profile read asks the drive again, and notifies
        /// bindings of the three properties that depend on it.
        /// </summary>
        public void InvalidateProfile()
        {
            _profile = null;
            NotifyPropertyChanged("CtrlMode");
            NotifyPropertyChanged ("ProfileNo");
            NotifyPropertyChanged ("Profile");
        }

        /// <summary>
        /// Precedence: a positive drive_mode stored in the axis info wins. Otherwise, with no live
        /// axis, the controller's DRIVE_MODE is used. With a live axis, the mode is derived from
        /// the axis type. Without axis info the controller value is used directly.
        /// </summary>
        public override int? CtrlMode
        {
            get
            {
                if (_axisInfo != null)
                {
                    if ((_axisInfo.drive_mode != null) && (_axisInfo.drive_mode > 0))
                    {
                        return _axisInfo.drive_mode;    // Set by the user
                    }

                    // Configured 
                    if (this.Axis == null)
                    {
                        return this.CtrlModeConfigured;
                    }
                    
                    // Running
                    return DeviceDialog.EtherCATDeviceProfileBase.AtypeToDRIVE_MODE (Axis.Type);
                }
                
                return this.CtrlModeConfigured;
            }
        }

        /// <summary>
        /// Runs the editor action of the extension's VisualIdentification property against the main
        /// window. If there is no extension, no such property, or no editor action, nothing
        /// happens.
        /// </summary>
        public override void IdentifyVisually()
        {
            IIntelligentDeviceProperty property = DeviceExtension?.Properties.FirstOrDefault(p => p.ID == "VisualIdentification");
            if ((property?.Editor != null) && (property.Editor.EditAction != null))
            {
                property.Editor.EditAction(MPSingletons.MainWindow, MPSingletons.MainWindow.Window);
            }
        }

        /// <summary>
        /// Same pattern as ProfileNoConfigured, but for DRIVE_MODE. It gives -1 without an axis and
        /// null when the read or parse fails.
        /// </summary>
        public int? CtrlModeConfigured
        {
            get
            {
                int value = -1;
                if (GetValueInContext(
                    (ICommunicationsContext context, ref int val) =>
                    {
                        if (Axis != null)
                        {
                            return AxisManipulate.ExecuteGet(MPSingletons.CommandQueue, "DRIVE_MODE", Axis.Index, 0, out string strVal, context) &&
                                int.TryParse(strVal, out val);
                        }
                        else
                        {
                            val = -1;
                            return true;
                        }
                    },
                    ref value))
                {
                    return value;
                }

                return null;
            }
        }

        /// <summary>
        /// Filled on first read from Drive.GetProfileFor, with a change notification when a profile
        /// is found.
        /// </summary>
        public ProfileInfo_t Profile
        {
            get
            {
                if (_profile == null)
                {
                    ProfileInfo_t profile = Drive.GetProfileFor (this);
                    // _profile is null at this point, so the branch runs only when the drive
                    // returns a profile. A null result is not cached, and the lookup repeats on
                    // the next read.
                    if (_profile != profile)
                    {
                        _profile = profile; // may be null
                        NotifyPropertyChanged ("Profile");
                    }
                }

                return _profile;
            }
        }

        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            return base.InitializeCore(remote, force, ref childrenNeedInit, context);
        }

        #region Tool
        /// <summary>
        /// Opens, or refers to, the device tool window whose reference name is built from the
        /// module slot and the drive address.
        /// </summary>
        public override IToolControl OpenToolWindow (FrameworkElement sender)
        {
            IMainWindow main = MPSingletons.MainWindow;
            EtherCATDeviceAddress address = new EtherCATDeviceAddress(Drive.ModuleControl.Module.Slot, Drive.Address);
            string refName = DeviceDialog.EtherCATDeviceControl.Factory.CreateRefName(address.combinedAddress);
            return main.OpenToolWindow (refName, true);
        }
        #endregion



        /// <summary>
        /// Runs the reset on a cancelable worker thread with a fresh communications context. The
        /// error handler's fault reset comes first, then the controller's slave reset for this axis
        /// index. Any exception, including a failed slave reset, is logged as a warning and not
        /// rethrown.
        /// </summary>
        protected override void ResetFaultCore()
        {
            try
            {
                CancelableOperation.ExecuteInThread (
                    oc =>
                    {
                        int axisIndex = (Axis != null) ? Axis.Index : -1;

                        // Without an axis there is no index to reset, so the operation ends
                        // without contacting the drive.
                        if (axisIndex >= 0)
                        {
                            int tick = Environment.TickCount;

                            CancelableOperation.Progress.LogMessage (Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrResettingDriveFault___);

                            if (ErrorHandler != null)
                            {
                                ErrorHandler.FaultReset (oc);
                            }

                            // A failed slave reset becomes an exception carrying the operation's
                            // error text, which the outer catch logs.
                            if(!ETHERCAT.ExecuteSlaveReset(MPSingletons.CommandQueue, axisIndex, oc))
                            {
                                throw new ApplicationException(oc.Error.ErrorString);
                            }

                            // Wait a bit
                            tick += (500 - Environment.TickCount);
                            if (tick > 0)
                                System.Threading.Thread.Sleep (tick);
                        }
                    },
                    new SimpleCommunicationsContext ());
            }
            catch (Exception reset_exc)
            {
                Logger.LogMessage (LogMessageType.Warning, reset_exc.Message, reset_exc);
            }
        }

        /// <summary>
        /// Asks the error handler for a remote fault, then tests warning bit 7 of the drive status
        /// word. The flag set here blocks nested calls until the check finishes.
        /// </summary>
        public override void CheckRemoteError(ICommunicationsContext context)
        {

            if (_updatingDeviceError)
            {
                return;
            }

            _updatingDeviceError = true;

            try
            {
                IAxis axis = base.Axis;
                if (axis != null)
                {
                    bool isInError = false;
                    if (ErrorHandler != null)
                    {
                        try
                        {
                            // Exceptions from the handler's own check are swallowed so that the
                            // status-word test below still runs.
                            isInError |= ErrorHandler.RemoteFaultCheck (context);
                        }
                        catch (Exception)
                        { }
                    }

                    if (axis.DriveStatus != null)
                    {
                        // Raises the warning only when none is already shown. For example, a
                        // status word of 0x0280 has bit 7 set, since 0x0280 & 128 = 128, and
                        // triggers it.
                        if ((this.Axis.DriveStatus.Value & (ushort)_07_Warning) != 0 && !HasWarning)
                        {
                            isInError = true;
                            RaiseError (Axis.FriendlyNameWithIndex, Properties.Localizable.StrRemoteDriveWarning_,
                                Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrWarningBit_7_SetInStatusWord_, LogMessageType.Error, true);
                        }
                    }
                }
            }
            finally
            {
                // Cleared in finally so that an exception cannot leave later checks permanently
                // blocked.
                _updatingDeviceError = false;
            }
        }
    }
}
