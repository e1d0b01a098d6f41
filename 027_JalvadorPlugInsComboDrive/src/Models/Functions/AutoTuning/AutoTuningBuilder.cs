/*
 * Wires the auto-tuning wizard as a fixed chain of seven states and returns the first one.
 */
using System;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;
namespace Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning
{
    /// <summary>
    /// The builder for the auto tuning function
    /// </summary>
    class AutoTuningBuilder : FunctionBuilder
    {
        /// <summary>
        /// Constructs the state machine
        /// </summary>
        /// <param name="owner">the function owning the state machine</param>
        /// <returns>return the first state of the state machine</returns>
        /// <exception cref="ArgumentException"></exception>
        public override IFunctionState Build(Function owner)
        {
            // Build accepts only an AutoTuning owner; any other function, and null, raise
            // ArgumentException.
            if (!(owner is AutoTuning))
            {
                throw new ArgumentException("owner");
            }

            AutoTuning autoTuning = owner as AutoTuning;

            State_Warning warning = new State_Warning(autoTuning);
            State_LoadInertia inertiaCheck = new State_LoadInertia(autoTuning);
            State_Setup MotionParameters = new State_Setup(autoTuning);
            State_CalculateTrajectory calculateMotionTrajectory = new State_CalculateTrajectory(autoTuning);
            State_MotionTrajectory motionTrajectory = new State_MotionTrajectory(autoTuning);
            State_Calculate calculate = new State_Calculate(autoTuning);
            State_Done done = new State_Done(autoTuning);


            // Each Connect call gives the previous state, the next state and a third target that
            // is done for every state. The forward order is warning, inertia check, setup,
            // trajectory calculation, motion trajectory, calculation, done. Warning has no
            // previous state and done has no next state, so the chain has fixed ends.
            warning.Connect(null, inertiaCheck, done);
            inertiaCheck.Connect(warning, MotionParameters, done);
            MotionParameters.Connect(inertiaCheck, calculateMotionTrajectory, done);
            calculateMotionTrajectory.Connect(MotionParameters, motionTrajectory, done);
            motionTrajectory.Connect(calculateMotionTrajectory, calculate, done);
            calculate.Connect(motionTrajectory, done, done);
            done.Connect(calculate, null, done);

            // The wizard always starts at the warning state.
            return warning;
        }

    }
}
