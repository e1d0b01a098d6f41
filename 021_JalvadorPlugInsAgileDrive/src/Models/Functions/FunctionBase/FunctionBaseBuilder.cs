using System;
using Jalvador.DrivesLib.Models.Functions;

namespace Jalvador.PlugIns.AgileDrive.Models.Functions.FunctionBase
{
    internal class FunctionBaseBuilder : FunctionBuilder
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
            // Every state takes a FunctionBase owner, so any other owner type is rejected before
            // states are made.
            if (!(owner is FunctionBase))
            {
                throw new ArgumentException("owner");
            }
            FunctionBase func = (owner as FunctionBase);
            // create state objects
            State_WarningBase stateWarning = new State_WarningBase(func);
            // Default chain without a setup page: warning, calculate, done.
            State_CalculateBase stateCalculate = new State_CalculateBase(func);
            State_DoneBase stateDone = new State_DoneBase(func);

            // connect the states together
            stateWarning.Connect(null, stateCalculate, stateDone);
            // Back from calculate leads to warning, although the calculate state itself always
            // refuses MoveBack.
            stateCalculate.Connect(stateWarning, stateDone, stateDone);
            // Done has no next state; finishing leaves the wizard through OnFinish instead.
            stateDone.Connect(stateCalculate, null, stateDone);
            // return the FIRST state in the chain.
            return stateWarning;
        }
    }
}
