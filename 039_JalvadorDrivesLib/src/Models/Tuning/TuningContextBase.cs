/*
 * Shared ITuningContext behaviour. It remembers the first ManualTuning and OneParameterAutoTuning
 * passed to the load methods, and the save methods write the requested settings back through those
 * objects. Subclasses supply SupportedTuningBlocks and can override load and save to handle more
 * settings. Each save method needs the matching load call first, since it works through the stored
 * tuning object.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jalvador.CommunicationsLibrary; 
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Tuning
{
    public abstract class TuningContextBase : ITuningContext
    {
        #region Fields

        protected ManualTuning _manualTuning;
        protected OneParameterAutoTuning _oneParameterAutoTuning; 
        #endregion

        #region Properties 

        /// <summary>
        /// Response-type choices, built once per context instance.
        /// </summary>
        public IEnumerable<TuningDataItem> ResponseTypes { get; } = new ObservableCollection<TuningDataItem>{
            new TuningDataItem("0", Localizable.StrAutoTuningDampingSelectionStandard),
            new TuningDataItem("1", Localizable.StrAutoTuningDampingSelectionStable)
        };
        #endregion

        #region Constructors

        protected TuningContextBase()
        {
        } 
        #endregion

        #region ITuningContext Implementation

        public abstract IEnumerable<string> SupportedTuningBlocks { get; } 
        public virtual void LoadManualTuninigState(ManualTuning manualTuning)
        {
            // Later calls with another object are ignored; only the first one is kept until
            // Dispose clears it.
            if (this._manualTuning != null)
                return;
            this._manualTuning = manualTuning;
        }

        public virtual void SaveManualTuninigState(ManualTuning.ManualTuneSetting settings)
        {
            // Writes the online vibration suppression flag as "1" or "0", but only when it is
            // supported and its bit is set in settings. ManualTuneSetting.All includes that bit.
            if (_manualTuning.IsOnlineVibrationSuppressionSupported && (settings & ManualTuning.ManualTuneSetting.OnlineVibrationSuppression) == ManualTuning.ManualTuneSetting.OnlineVibrationSuppression)
            {
                _manualTuning.SaveFunctionValue(RalvaToFunctionConstants.TUNE_AUTONOTCH_EN_ADDR, _manualTuning.OnlineVibrationSuppression.Value ? "1" : "0");
            }
        }

        public virtual void LoadOneParameterTuningState(OneParameterAutoTuning oneParameterAutoTuning)
        {
            // Keeps the first object as well; Dispose does not clear this reference.
            if (this._oneParameterAutoTuning != null)
                return;
            this._oneParameterAutoTuning = oneParameterAutoTuning;
        }

        public virtual void SaveOneParameterTuningState(OneParameterAutoTuning.AutoTuneSetting setting)
        {
            if (_oneParameterAutoTuning.IsOnlineVibrationSuppressionSupported && (setting & OneParameterAutoTuning.AutoTuneSetting.OnlineVibrationSuppression) == OneParameterAutoTuning.AutoTuneSetting.OnlineVibrationSuppression)
            {
                _oneParameterAutoTuning.SaveFunctionValue(RalvaToFunctionConstants.TUNE_AUTONOTCH_EN_ADDR, _oneParameterAutoTuning.OnlineVibrationSuppression.Value ? "1" : "0");
            }

            // The servo rigidity is formatted as a decimal integer into the parameter's display
            // value. The parameter is then written through the module's data link inside a
            // cancelable operation with a new communications context.
            if ((setting & OneParameterAutoTuning.AutoTuneSetting.ServoRigidity) == OneParameterAutoTuning.AutoTuneSetting.ServoRigidity)
            {
                var val = _oneParameterAutoTuning._servoRigidityParameter.Value;
                val.DisplayValue = _oneParameterAutoTuning.ServoRigidity.ToString("D");

                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    _oneParameterAutoTuning.Module.DataLink.WriteObjectValue(_oneParameterAutoTuning._servoRigidityParameter, oc);
                }, new SimpleCommunicationsContext());

            }
        }

        /// <summary>
        /// Releases only the manual tuning reference.
        /// </summary>
        public virtual void Dispose()
        {
            _manualTuning = null;
        }

        #endregion
    }
}
