namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    /// <summary>
    /// Padding mapping; the identifier format comes from the non-axis base, and "Padding" is passed
    /// as its type name.
    /// </summary>
    public class ProcessVariableMappingPadding : ProcessVariableMappingNonAxis
    {
        public ProcessVariableMappingPadding(ControllerResourceManager resourceManager, Slave slave, string coe_address, string target, ProcessVariableMappingFactory.Mask mask)
            : base(resourceManager, slave, coe_address, target, mask, "Padding")
        {
        }
        /// <summary>
        /// Like the other mappings, Index is copied, so the clone keeps the original's Index;
        /// Pdo and errors are copied.
        /// </summary>
        public override ProcessVariableMapping Clone()
        {
            var pvm = new ProcessVariableMappingPadding(ResourceManager, Slave, CoeAddress, Target, Mask)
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
