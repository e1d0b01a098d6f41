using System;
using System.Collections.Generic;
using System.Linq;

using Jalvador;
using Jalvador.SharedLibrary;

using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Represents an EtherCAT drive device within the Motion Perfect environment
    /// </summary>
    class EtherCATDrive : EtherCATDevice, IIntelligentDrive
    {
        /// <summary>
        /// Holds a list of all the EtherCAT axes on this drive
        /// </summary>
        private List<EtherCATAxis> _axes;
        /// <summary>
        /// Identifies this device as being a drive
        /// </summary>
        public override Boolean IsDrive { get { return true; } }


        /// <summary>
        /// Returns the controller, cast to an IControllerModuleControl
        /// </summary>
        public IControllerModuleControl Control { get { return ModuleControl as IControllerModuleControl; } }
        /// <summary>
        /// Creates an instance of the EtherCATDrive class
        /// </summary>
        /// <param name="moduleControl">The associated COE module control</param>
        /// <param name="device">The device info reported by the EtherCAT bus</param>
        /// <param name="configuredAxisIndeces">The list of axis indeces configured for this device, if known</param>
        public EtherCATDrive(EtherCATModuleControl moduleControl, DeviceInfo_t device, IEnumerable<Int32> configuredAxisIndeces) : base(moduleControl, device, false)
        {
            AddInterconnectionInfo(DiagramWiringAdorner.iiAIN_AOUT);
            
            _axes = new List<EtherCATAxis>();
            // Create the list of axes
            // If we have axis info, use that:
            if (device.axes != null && device.axes.Length != 0)
            {
                foreach (AxisInfo_t axis in device.axes)
                {
                    var axisIndex= axis.axis_no; 
                    // A negative axis_no means the axis has no controller axis; it is then built
                    // with a null IAxis, and FirstOrDefault also yields null when no controller
                    // axis has that index.
                    IAxis a = axisIndex >= 0 ? moduleControl.Module.Controller.Axes.FirstOrDefault(a2 => a2.Index == axisIndex) : null;
                    EtherCATAxis equip = new EtherCATAxis(this, a, axis);
                    _axes.Add(equip);
                }
            }
            else if (configuredAxisIndeces != null && configuredAxisIndeces.Any())
            // If we don't, use the configured axis index information
            {
                // Only the count of configured indices matters here: each entry adds one
                // placeholder axis with no controller axis and no bus info, so duplicates add
                // duplicate entries.
                foreach (Int32 axisIndex in configuredAxisIndeces)
                {
                    EtherCATAxis equip = new EtherCATAxis(this, null, null);
                    _axes.Add(equip);
                }
            }

            // When the bus reports no axes and none are configured, Children is an empty list
            // rather than null.
            Children = _axes;
            // Set up the template context
            InitTemplate();
        }
        /// <summary>
        /// Initializes the COE drive equipment - normally occurs when a the user selects a COE module from the hardware tree
        /// </summary>
        protected override Boolean InitializeCore(Boolean remote, bool force, ref Boolean childrenNeedInit, ICommunicationsContext context)
        {
            if (!base.InitializeCore(remote, force, ref childrenNeedInit, context))
                return false;

            return true;
        }
        /// <summary>
        /// Informs the device that one of its configurations (eg. object dictionaries or profiles) has changed, and it needs to double-check the device validity
        /// </summary>
        public override void InvalidateProfile()
        {
            base.InvalidateProfile();
            if (Children != null)
                foreach (var axis in Children.OfType<EtherCATAxis>())
                    axis.InvalidateProfile();
        }        
        /// <summary>
        /// The slot number assigned to the slave module
        /// </summary>
        public override Int32? ProfileNo 
        { 
            get {
                // The drive itself has no profile number; profiles are matched per axis through
                // GetProfileFor.
                return null;
            }
        }


        public override ProfileInfo_t Profile
        {
            get { return null; }
        }


        /// <summary>
        /// Finds the device profile matching this drive's vendor, product and the types of all its
        /// axes, for the given axis's profile number.
        /// </summary>
        internal ProfileInfo_t GetProfileFor(EtherCATAxis axis)
        {
            var profiles = this.Profiles;
            Int32? profileNo = axis.ProfileNo;
            // One entry per child, in child order, so the profile match sees the axis types by
            // position; non-axis children and axes without a type or control mode leave 0.
            UInt32[] atype = new UInt32[this.Children.Count()];
            for (int i = 0; i < this.Children.Count(); ++i)
            {
                EtherCATAxis a = this.Children.ElementAt(i) as EtherCATAxis;
                if (a != null)
                    if (a.Axis == null)
                    {
                        // An axis without a controller axis is described by its control mode,
                        // offset by CONTROL_MODE_FLAG so it stays apart from controller axis type
                        // values.
                        if (a.CtrlMode != null)
                            atype[i] = (UInt32)((Int32)a.CtrlMode + (Int32)AxisInfo_t.CONTROL_MODE_FLAG);
                    }
                    else
                        atype[i] = (UInt32)a.Axis.Type;
                else
                    atype[i] = 0;
            }

            // No profile is looked up unless the axis has a profile number; a negative number
            // matches with no profile number at all.
            if (profiles != null && profileNo != null)
                // Search for complete matches
                return profiles?.FirstOrDefault(p => p.Match(VendorID.Value, ProductID.Value, (profileNo >= 0 ? profileNo : null), atype));
            return null;
        }


        public override IToolControl OpenToolWindow(System.Windows.FrameworkElement sender)
        {
            // A drive with exactly one axis opens that axis's window directly instead of the
            // drive's own.
            if (_axes.Count == 1)
                return _axes[0].OpenToolWindow(sender);
            return base.OpenToolWindow(sender);
        }
    }
}
