/*
 * Builds the dotted name that the non-axis mapping types share. If the slave's device has at least
 * one axis and its SlaveType is one of the five listed values, the name borrows the first axis's
 * index and control mode in the same format the axis mapping uses. Otherwise the axis part is left
 * out.
 */
using System.Linq;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public abstract class ProcessVariableMappingNonAxis : ProcessVariableMapping
    {
        public ProcessVariableMappingNonAxis(ControllerResourceManager resourceManager, Slave slave, string coe_address, string target, ProcessVariableMappingFactory.Mask mask, string typeName)
            : base(resourceManager, slave, coe_address, target, mask, typeName)
        {
        }

        public override string ToString()
        {
            // When Axes is null or empty, the check falls through to the plain name, so
            // FirstOrDefault below always finds an axis.
            if (this.Slave.Device.Axes != null && this.Slave.Device.Axes.Any() && 
                (this.Slave.Device.SlaveType == "SERVO" || this.Slave.Device.SlaveType == "INVERTER" || this.Slave.Device.SlaveType == "ENCODER_INPUT" || this.Slave.Device.SlaveType == "ENCODER_INPUT2" || this.Slave.Device.SlaveType == "MDP_BUS_COUPLER"))
            {
                var axis = this.Slave.Device.Axes.FirstOrDefault();
                if (Index >= 0)
                {
                    var value = $"NODE{(-1 * this.Slave.AutoIncAddr)}.{this.Slave.Device.SlaveType}.AXIS{axis.AxisIndex}.{axis.ControlMode}.{CoeAddress}.{Target}{Index}";
                    return value;
                }
                else
                {
                    var value = $"NODE{(-1 * this.Slave.AutoIncAddr)}.{this.Slave.Device.SlaveType}.AXIS{axis.AxisIndex}.{axis.ControlMode}.{CoeAddress}.{Target}";
                    return value;
                }
            }

            // For example, AutoIncAddr -1, SlaveType X, CoeAddress C, Target T and Index 0 give
            // NODE1.X.C.T0, while Index -1 gives NODE1.X.C.T.
            if (Index >= 0)
            {
                var value = $"NODE{(-1 * this.Slave.AutoIncAddr)}.{this.Slave.Device.SlaveType}.{CoeAddress}.{Target}{Index}";
                return value;
            }
            else
            {
                var value = $"NODE{(-1 * this.Slave.AutoIncAddr)}.{this.Slave.Device.SlaveType}.{CoeAddress}.{Target}";
                return value;
            }
        }
    }
}
