using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning
{
    /// <summary>
    /// State of the function indicating to process a load inertia detection
    /// </summary>
    class State_LoadInertia : FunctionState<AutoTuning>
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="owner">the owning function</param>
        public State_LoadInertia(AutoTuning owner) : base(owner)
        {
        }

        /// <summary>
        /// Actions to be done on entering
        /// </summary>
        /// <param name="movingBack">indicates if the state is entered from the next one</param>
        public override void OnEnter(bool movingBack)
        {
            base.OnEnter(movingBack);
        }

        /// <summary>
        /// Moves to the next function state or does the inertia detection in background
        /// </summary>
        public override void MoveNext()
        {
            try
            {
                // The first Next runs the inertia detection and stays on this page. A later Next
                // advances once detection has passed or is skipped.
                if (!(Owner.LoadingInertiaPassed || Owner.SkipInertiaDetection))
                {
                    Owner.LoadingInertiaPassed = Owner.DetectInertia();
                }
                else
                {
                    base.MoveNext();
                }
            }
            catch (System.Exception e)
            {
                // A failure to start detection is reported to the user and the state is not left.
                MPErrorReport.ReportError(this, Localizable.StrCanNotStartInertiaDetection, e);
            }
        }
    }
}
