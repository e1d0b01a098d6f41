using System;
using Jalvador.BaseLib;

namespace Jalvador.DrivesLib.Models.Tuning
{
    /// <summary>
    /// Base of the tuning editors of the online tuning view: whether the user may change anything and the
    /// drive's online vibration suppression (null until read).
    /// </summary>
    public abstract class TuningBase : NotifyPropertyChangedBase, IDisposable
    {
        private bool _readOnly;
        private bool? _onlineVibrationSuppression;

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                if (_readOnly != value)
                {
                    _readOnly = value;
                    OnReadOnlyChanged();
                    NotifyPropertyChanged("ReadOnly");
                }
            }
        }

        /// <summary>
        /// Called when ReadOnly changes, before the change is announced.
        /// </summary>
        protected virtual void OnReadOnlyChanged()
        {
        }

        public bool? OnlineVibrationSuppression
        {
            get { return _onlineVibrationSuppression; }
            set
            {
                if (_onlineVibrationSuppression != value)
                {
                    _onlineVibrationSuppression = value;
                    NotifyPropertyChanged("OnlineVibrationSuppression");
                }
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
