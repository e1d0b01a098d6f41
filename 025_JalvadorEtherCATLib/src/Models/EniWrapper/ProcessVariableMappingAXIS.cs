/*
 * Maps a process variable onto one axis of a slave and names it by node, slave type, axis index,
 * control mode, CoE address and target. The Axis setter moves the PropertyChanged subscription
 * from the old axis to the new one. After that, every change on the axis refreshes DisplayValue
 * and calls the device's UpdateSDO. A static list of control-mode strings is exposed through
 * ControlModes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class ProcessVariableMappingAXIS : ProcessVariableMapping
    {
        private Axis _axis;
        /// <summary>
        /// The six names are handed out unchanged by ControlModes; nothing in this class compares
        /// Axis.ControlMode with them.
        /// </summary>
        private static string[] _controlModes = { "CSP", "CSV", "CST", "PROFILED_POSITION", "INTERPOLATED_POS", "OPEN_SPEED" };

        public ProcessVariableMappingAXIS(ControllerResourceManager resourceManager, Slave slave, Axis axis, string coe_address, string target, ProcessVariableMappingFactory.Mask mask)
            : base(resourceManager, slave, coe_address, target, mask, "AXIS")
        {            
            // Assigned through the property rather than the field so that the change handler gets
            // attached to the axis.
            this.Axis = axis;
        }

        public override ProcessVariableMapping Clone()
        {
            // The clone receives the same Axis object, so it also subscribes to that axis. Index
            // and Pdo are set after construction, and then the errors are copied.
            var pvm = new ProcessVariableMappingAXIS(ResourceManager, Slave, Axis, CoeAddress, Target, Mask)
            {
                Index = Index,
                Pdo = Pdo
            };
            pvm.CopyErrorsFrom(this);
            return pvm;
        }

        private void OnAxisPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("DisplayValue");
            this.Slave.Device.UpdateSDO();
        }

        public override void Validate()
        {
            base.Validate();
        }

        public override string ToString()
        {
            // For example, AutoIncAddr -3, SlaveType S, AxisIndex 1, ControlMode M, CoeAddress C,
            // Target T and Index 2 give NODE3.S.AXIS1.M.C.T2. A negative Index leaves out the
            // suffix.
            if (Index >= 0)
            {
                var value = $"NODE{(-1 * this.Slave.AutoIncAddr)}.{this.Slave.Device.SlaveType}.AXIS{_axis.AxisIndex}.{_axis.ControlMode}.{CoeAddress}.{Target}{Index}";
                return value;
            }
            else
            {
                var value = $"NODE{(-1 * this.Slave.AutoIncAddr)}.{this.Slave.Device.SlaveType}.AXIS{_axis.AxisIndex}.{_axis.ControlMode}.{CoeAddress}.{Target}";
                return value;
            }
        }

        public Axis Axis
        {
            get { return _axis; }
            set
            {
                if (_axis != value)
                {
                    // The handler is detached before the field is replaced, so the old axis no
                    // longer triggers SDO updates for this mapping.
                    if (_axis != null) _axis.PropertyChanged -= OnAxisPropertyChanged;
                    _axis = value;
                    if (_axis != null) _axis.PropertyChanged += OnAxisPropertyChanged;
                    NotifyPropertyChanged("Axis");
                    NotifyPropertyChanged("DisplayValue");
                }
            }
        }

        public static IEnumerable<string> ControlModes
        {
            get { return _controlModes; }
        }

        public override string DisplayValue
        {
            get
            {
                return $"AXIS({_axis.AxisIndex}) {_axis.ControlMode} {Target}"; 
            }
        }
    }
}
