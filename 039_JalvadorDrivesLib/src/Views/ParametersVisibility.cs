/*
 * Wraps one Parameter with an IsVisible flag that raises a change notification only when its value
 * actually changes, for use in a visibility list.
 */
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;


namespace Jalvador.DrivesLib.Views
{
    public class ParametersVisibility : NotifyPropertyChangedBase
    {
        #region Fields

        private bool _isVisible;

        #endregion Fields

        #region Public properties

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// Fixed at construction; the wrapper never replaces it.
        /// </summary>
        public Parameter Parameter { get; }

        #endregion Public properties
        #region Constructor

        public ParametersVisibility( Parameter parameter)
        {
            this.Parameter = parameter;
        }
        #endregion Constructor
    }
}
