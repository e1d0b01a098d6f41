/*
 * Wraps the cyclic section of the ENI configuration, which holds one frame and the cycle time.
 * Load reads only the first frame of the config. Save first rebuilds that frame from the master
 * and the process image through Regenerate, then writes it back as a one-element array together
 * with the master's cycle time. Because Save regenerates every time, commands that were loaded or
 * edited in the frame are replaced on save.
 */
using Jalvador.EtherCATLib.ENI;
namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class Cyclic : BaseElement<EtherCATConfigConfigCyclic>
    {
        private Master _master;
        private ProcessImage _processImage;
        private CyclicFrame _frame = new CyclicFrame();

        public Cyclic(Master master, ProcessImage processImage)
        {
            this._master = master;
            this._processImage = processImage;
        }

        protected override void RaiseEvents()
        {
            this.ClearErrors();
        }

        public override void CheckForErrors()
        {
        }

        public override void Reset()
        {
            this.ClearErrors();
            this._config = new EtherCATConfigConfigCyclic();
            this._frame.Reset();
        }

        public override void Load(EtherCATConfigConfigCyclic config)
        {
            base.Load(config);
            this._frame.Reset();
            if (config.Frame != null && config.Frame.Length != 0)
                this._frame.Load(config.Frame[0]);
            this.IsModified = false;
        }

        public override EtherCATConfigConfigCyclic Save()
        {
            this.Regenerate();
            this._config.Frame = new EtherCATConfigConfigCyclicFrame[1]
            {
        this._frame.Save()
            };
            // The cycle time is cast to int and marked as specified so that the serializer writes
            // it out.
            this._config.CycleTime = (int)this._master.CycleTime;
            this._config.CycleTimeSpecified = true;
            return base.Save();
        }

        public void Regenerate()
        {
            this._config.CycleTime = (int)this._master.CycleTime;
            this._frame.Regenerate(this._master, this._processImage);
        }

        public CyclicFrame Frame
        {
            get
            {
                return this._frame;
            }
        }
    }
}
