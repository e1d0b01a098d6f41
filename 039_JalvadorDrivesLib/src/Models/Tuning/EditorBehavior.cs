/*
 * Base for behaviours attached to a tuning editor. It keeps the TuningBase given at construction
 * for subclasses and drops that reference on Dispose, after which ManualTuning returns null.
 */
using System;

namespace Jalvador.DrivesLib.Models.Tuning
{
    public abstract class EditorBehavior : IDisposable
    {
        private TuningBase _manualTuning;

        protected TuningBase ManualTuning
        {
            get { return _manualTuning; }
        }

        internal EditorBehavior(TuningBase manualTuning)
        {
            this._manualTuning = manualTuning;
        }

        public virtual void Dispose()
        {
            _manualTuning = null;
        }
    }
}
