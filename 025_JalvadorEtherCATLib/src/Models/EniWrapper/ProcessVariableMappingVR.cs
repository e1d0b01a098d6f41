/*
 * A non-axis mapping with the type name "VR". Naming is inherited, and its Validate adds nothing
 * to the base checks.
 */
namespace Jalvador.EtherCATLib.Models.EniWrapper
{
   public class ProcessVariableMappingVR : ProcessVariableMappingNonAxis
   {
      public ProcessVariableMappingVR(ControllerResourceManager resourceManager, Slave slave, string coe_address, string target, ProcessVariableMappingFactory.Mask mask) 
         : base(resourceManager, slave, coe_address, target, mask, "VR")
      {
      }

      /// <summary>
      /// Rebuilds from the constructor inputs, then copies Index, Pdo and the recorded errors.
      /// </summary>
      public override ProcessVariableMapping Clone()
      {
         var pvm = new ProcessVariableMappingVR(ResourceManager, Slave, CoeAddress, Target, Mask)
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
