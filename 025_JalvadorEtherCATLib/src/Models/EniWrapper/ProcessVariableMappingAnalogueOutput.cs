/*
 * A non-axis mapping with the type name "Analogue Output". It inherits its naming from
 * ProcessVariableMappingNonAxis, and its Validate adds nothing to the base checks.
 */
namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class ProcessVariableMappingAnalogueOutput : ProcessVariableMappingNonAxis
    {
        public ProcessVariableMappingAnalogueOutput(ControllerResourceManager resourceManager, Slave slave, string coe_address, string target, ProcessVariableMappingFactory.Mask mask)
            : base(resourceManager, slave, coe_address, target, mask, "Analogue Output")
        {
        }
        /// <summary>
        /// Rebuilds from the constructor inputs, then copies Index and Pdo and the recorded errors
        /// onto the new instance.
        /// </summary>
        public override ProcessVariableMapping Clone()
        {
            var pvm = new ProcessVariableMappingAnalogueOutput(ResourceManager, Slave, CoeAddress, Target, Mask)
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
