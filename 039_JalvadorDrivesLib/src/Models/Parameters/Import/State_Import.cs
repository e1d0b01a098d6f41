/*
 * Import wizard state that allows moving on only when the base state allows it and the loaded
 * import data is compatible with the module.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    using Models.Functions;

    internal class State_Import : FunctionState<ImportParameters>
    {
        public State_Import(ImportParameters importParameters)
            : base(importParameters, null)
        {
            
        }

        public override bool CanMoveNext
        {
            get
            {
                return base.CanMoveNext && !Owner.ModuleImport.ImportDataNotCompatible;
            }
        }
    }
}
