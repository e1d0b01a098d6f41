/*
 * Setup step of the load inertia procedure, which LoadInertiaBuilder places between the warning
 * and calculation states. Entering reads the owner's current settings. Leaving forward applies
 * them through Setup; moving back or an abort skips that call.
 */
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.PlugIns.AgileDrive.Models.Functions.FunctionBase;

namespace Jalvador.PlugIns.AgileDrive.Models.Functions.LoadInertia
{
    internal class State_Setup : FunctionState<FunctionBase.FunctionBase>
    {
        /// <summary>
        /// Takes a LoadInertia, so the casts of Owner below hold.
        /// </summary>
        public State_Setup(LoadInertia owner) :
            base(owner)
        {
        }

        public override void OnEnter(bool movingBack)
        {
            base.OnEnter(movingBack);
            (Owner as LoadInertia).ReadSettings();
        }

        public override void OnLeave(bool movingBack)
        {
            // if moving forward then setup the module for this procedure
            if (!movingBack && !Owner.WasAborted)
            {
                (Owner as LoadInertia).Setup();
            }
            base.OnLeave(movingBack);
        }
    }
}
