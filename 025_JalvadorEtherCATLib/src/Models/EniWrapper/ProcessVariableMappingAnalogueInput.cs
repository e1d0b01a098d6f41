/*
 * A non-axis mapping with the type name "Analogue Input". It inherits its naming from
 * ProcessVariableMappingNonAxis, and its Validate adds nothing to the base checks.
 */
namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class ProcessVariableMappingAnalogueInput : ProcessVariableMappingNonAxis
    {
        public ProcessVariableMappingAnalogueInput(ControllerResourceManager resourceManager, Slave slave, string coe_address, string target, ProcessVariableMappingFactory.Mask mask)
            : base(resourceManager, slave, coe_address, target, mask, "Analogue Input")
        {
        }
        /// <summary>
        /// Rebuilds from the constructor inputs, then copies Index and Pdo and the recorded errors
        /// onto the new instance.
        /// </summary>
        public override ProcessVariableMapping Clone()
        {
            var pvm = new ProcessVariableMappingAnalogueInput(ResourceManager, Slave, CoeAddress, Target, Mask)
            {
                Index = Index,
                Pdo = Pdo
            };
            pvm.CopyErrorsFrom(this);
            return pvm;
        }
        public override void Validate()
        {
            base.Validate();
        }
    }
}
