namespace Jalvador.DrivesLib.Models.Tuning
{
    /// <summary>
    /// The editor shown while the drive's tuning mode could not be read: it only asks the drive again.
    /// </summary>
    public class UnknownTuning : TuningCore
    {
        private Component_Tuning _tuningComponent;

        public UnknownTuning(Module module, Component_Tuning tuningComponent)
            : base(module)
        {
            _tuningComponent = tuningComponent;
        }

        /// <summary>
        /// Reads the drive's tuning mode again; a mode read now replaces this editor.
        /// </summary>
        public void RefreshTuningMode()
        {
            _tuningComponent.ReadDriveSettings();
        }

        public override void Dispose()
        {
            _tuningComponent = null;
            base.Dispose();
        }
    }
}
