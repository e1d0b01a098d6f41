/*
 * Import wizard state that forbids moving back; all other behaviour comes from the base state.
 */
namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    using Models.Functions;

    internal class State_Warning : FunctionState<ImportParameters>
    {
        public State_Warning(ImportParameters importParameters)
            : base(importParameters, null)
        {
            
        }

        public override bool CanMoveBack
        {
            get
            {
                return false;
            }
        }
    }
}
