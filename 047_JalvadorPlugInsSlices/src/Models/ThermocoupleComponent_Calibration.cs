using Jalvador.DrivesLib.Models;

namespace Jalvador.PlugIns.Slices.Models
{
    /// <summary>
    /// Serves as a generic component to encapsulate the linked structure of the slice.
    /// </summary>
    internal class ThermocoupleComponent_Calibration
        : Component_Advanced
    {
        /// <summary>
        /// Creates a component given the device that owns it, the state and the duration to wait for Input Output requests.
        /// </summary>
        /// <param name="drive">
        /// The drive that owns this component.
        /// </param>
        /// <param name="state">
        /// The module state to associated with this component.
        /// </param>
        /// <param name="ioTimeout">
        /// The maximum amount of time to wait for an Input Output request to return. In milliseconds.
        /// </param>
        public ThermocoupleComponent_Calibration(Drive drive, ModuleState state, int ioTimeout)
            : base (drive, state, ioTimeout)
        {
        }

        /// <summary>
        /// Supplies this component's access word to Component_Advanced as a fixed decimal string
        /// rather than a number. Any other calibration component that overrides this word keeps its
        /// own value, so changing this one affects only this slice type.
        /// </summary>
        protected override string HighAuthorityWord => "57344";
    }
}
