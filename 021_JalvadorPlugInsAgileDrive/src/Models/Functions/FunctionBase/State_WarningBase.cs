using System.ComponentModel;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.AgileDrive.Properties;

namespace Jalvador.PlugIns.AgileDrive.Models.Functions.FunctionBase
{
    /// <summary>
    /// Base class for warning, that drive must be off
    /// </summary>
    internal class State_WarningBase : FunctionState<FunctionBase>
    {
        /// <summary>
        /// Create a new instance of the State_Warning class.
        /// </summary>
        public State_WarningBase(FunctionBase owner) :
            base(owner)
        {
            owner.Module.State.PropertyChanged += OnOwnerPropertyChanged;
        }

        /// <summary>
        /// Check if drive is in OFF. If not the procedure cannot move on
        /// </summary>
        public override void OnLeave(bool movingBack)
        {
            // Moving forward is refused while the drive is not ready, unless the wizard was
            // aborted.
            if (!movingBack)
            {
                if (!Owner.Module.State.IsReady && !Owner.WasAborted)
                {
                    throw new System.ApplicationException(DrivesLib.Properties.Localizable.StrWarningServoOn);
                }
            }
            // Set on any leave, going back as well; the calculate state clears it again on leave.
            Owner.IsCalculating = true;
            base.OnLeave(movingBack);
        }
    }
}
