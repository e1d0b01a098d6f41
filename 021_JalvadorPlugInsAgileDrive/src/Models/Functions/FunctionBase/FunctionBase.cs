using System;
using System.Linq;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.AgileDrive.Models.Functions.FunctionBase
{
    /// <summary>
    /// Base class for drive setup procedures
    /// </summary>

    public abstract class FunctionBase : DrivesLib.Models.Functions.Function
    {
        private Component_Parameters parameterEditor;
        private Parameter _remoteLocal = null;
        private Parameter _enableFlag = null;
        private bool _isCalculating = false;

        /// <summary>
        /// start procedure, to be implemented in child classes, so that each
        /// function can implement the specific commands required to run the
        /// procedure on the drive
        /// </summary>
        public abstract DrivesLib.Models.IBackgroundOperation Run();

        /// <summary>
        /// Procedure need to know wich button is pressed, finish or back
        /// Back means that initialvalue need to be reset
        /// </summary>
        public bool FinishButtonPressed
        {
            get;
            internal set;
        }

        public virtual bool IsCalculating
        {
            get { return _isCalculating; }
            set
            {
                if (value != _isCalculating)
                {
                    _isCalculating = value;
                    NotifyPropertyChanged("IsCalculating");
                }
            }
        }

        /// <summary>
        /// Constructor for the FunctionBase class.
        /// </summary>
        /// <param name="module"></param>
        /// <param name="builder"></param>
        public FunctionBase(DrivesLib.Models.Module module, DrivesLib.Models.Functions.FunctionBuilder builder = null)
            : base(module, builder ?? new FunctionBaseBuilder())
        {
            parameterEditor = base.Module.GetComponent<Component_Parameters>();
            // Either parameter may be missing from the module, which leaves the field null; Start
            // and Stop check for that before setting its value.
            _remoteLocal = parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Remote_Local_Control);
            _enableFlag = parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Enable_Motor);
        }


        public override void Abort()
        {
            base.Abort();
            Stop();
        }

        /// <summary>
        /// Puts the drive under remote control, writes the parameter that starts the procedure and
        /// enables the motor, all in one write in that order.
        /// </summary>
        public virtual void Start(DrivesLib.Models.Parameter parameterToStartProcedure)
        {
            try
            {
                CancelableOperation.Progress.LogMessage(Localizable.StrStartMeasure);
                //Write Parameters
                if(_remoteLocal != null)
                { 
                    _remoteLocal.Value.DisplayValue = "1";
                }
                if(_enableFlag != null)
                { 
                    _enableFlag.Value.DisplayValue = "1";
                }
                // A null entry stays in the array when a parameter was not found, as does
                // parameterToStartProcedure when it is null.
                parameterEditor.WriteParameters( new DrivesLib.Models.Parameter[] { _remoteLocal, parameterToStartProcedure, _enableFlag}, true, true); 
            }
            catch (Exception ex)
            {
                PushError(ex);
                // The error is pushed first so the wizard shows it, then rethrown so the calling
                // operation stops.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reset Remote/Local Control and Enable Flag
        /// </summary>
        public virtual void Stop()
        {
            // use background thread to prevent any blocking
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc => 
            {
                try
                {                 
                    if (_remoteLocal != null)
                    {
                        _remoteLocal.Value.DisplayValue = "0";
                    }
                    if (_enableFlag != null)
                    {
                        _enableFlag.Value.DisplayValue = "0";
                    }                   
                    // Runs on a background thread with a 500 timeout passed to ExecuteInThread, so
                    // a slow drive does not block the caller; errors are only pushed, never
                    // thrown.
                    parameterEditor.WriteParameters(new DrivesLib.Models.Parameter[] { _remoteLocal, _enableFlag }, oc , true, true);
                }
                catch (Exception ex)
                {
                    PushError(new ApplicationException(ex.Message));
                }
            }, new SimpleCommunicationsContext(), 500);        
        }

        /// <summary>
        /// Empty by default; subclasses that change drive values override it to put back what was
        /// there before the procedure.
        /// </summary>
        public virtual void RevertInitialValue()
        {
        }

        /// <summary>
        /// ParameterEditor Subset 
        /// </summary>
        /// <param name="module"></param>
        /// <param name="parameters">ushort[] containing the parameters expected to involve in measuring process</param>
        protected void CreateParameterEditor(DrivesLib.Models.Module module, ushort[] parameters, ref Component_Parameters parameterEditor)
        {
            var editor = module.GetComponent<Component_Parameters>();
            if (editor != null)
            {
                parameterEditor = editor.CreateSubSetEditor(parameters, true, openAccordians: false);
            }
        }
    }
}
