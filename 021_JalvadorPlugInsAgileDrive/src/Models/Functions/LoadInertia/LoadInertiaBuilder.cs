using System;
using Jalvador.PlugIns.AgileDrive.Models.Functions.FunctionBase;

namespace Jalvador.PlugIns.AgileDrive.Models.Functions.LoadInertia
{
    /// <summary>
    /// Builds the wizard chain warning, setup, calculate, done for the load inertia measurement.
    /// </summary>
    internal class LoadInertiaBuilder : FunctionBaseBuilder
    {
        /// <summary>
        /// Create the internal workings of the State Machine. Each state must know about the owning object
        /// as well as any other states that it can transition into.
        /// This should be the ONLY place where states know about internal structure of the class (although
        /// they should always know about the owning object's public interface). The use of a FunctionBuilder
        /// class, should be enough to separate this knowledge from the rest of the class.
        /// </summary>
        public override DrivesLib.Models.IFunctionState Build(DrivesLib.Models.Functions.Function owner)
        {
            // Only a LoadInertia owner is accepted because State_Setup casts its owner to
            // LoadInertia to read settings and set up the procedure.
            if (!(owner is LoadInertia))
            {
                throw new ArgumentException("owner");
            }
            LoadInertia func = (owner as LoadInertia);
            // create state objects
            State_WarningBase stateWarning = new State_WarningBase(func);
            State_Setup stateSetup = new State_Setup(func);
            // The calculate step is the shared base state, so it runs whatever LoadInertia.Run
            // returns in the background.
            State_CalculateBase stateCalculateFrictionGain = new State_CalculateBase(func);
            State_DoneBase stateDone = new State_DoneBase(func);
            // connect the states together
            stateWarning.Connect(null, stateSetup, stateDone);
            // Setup sits between the warning and calculate states, so moving forward out of setup
            // writes the procedure settings before the measurement starts.
            stateSetup.Connect(stateWarning, stateCalculateFrictionGain, stateDone);
            stateCalculateFrictionGain.Connect(stateSetup, stateDone, stateDone);
            // Back from done returns to the calculate state; its third link points at itself, the
            // same as the other states whose third link is the done state.
            stateDone.Connect(stateCalculateFrictionGain, null, stateDone);
            // return the FIRST state in the chain.
            return stateWarning;
        }
    }
}
