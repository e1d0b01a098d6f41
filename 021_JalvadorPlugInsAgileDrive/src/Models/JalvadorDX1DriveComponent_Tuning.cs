/*
 * Tuning component for DX1 drives that keeps the base tuning behaviour but supplies the DX1 load
 * inertia function.
 */
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.PlugIns.AgileDrive.Models.Functions.LoadInertia;

namespace Jalvador.PlugIns.AgileDrive.Models
{
    public class JalvadorDX1DriveComponent_Tuning : SolnoZoComponent_Tuning
    {
        public JalvadorDX1DriveComponent_Tuning(DrivesLib.Models.Module module) : base(module)
        {
        }

        /// <summary>
        /// Each call returns a new LoadInertiaDX1 bound to this component's module.
        /// </summary>
        public override Function CreateLoadIertia()
        {
            return new Functions.LoadInertia.LoadInertiaDX1(Module);
        }

    }
}
