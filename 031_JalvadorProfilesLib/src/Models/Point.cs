/*
 * ProfilePoint holds a point's motion state: the parameter t, position, speed, acceleration and
 * jerk. Each setter raises a change notification only when the value actually changes. X is
 * derived from t through an optional ICoordTransform: reading converts t forward, and writing
 * converts the value back and stores it as t. With no transform, X and T are equal.
 * ProfileControlPoint adds editor state on top of this: X and Y lock flags, selection, an error
 * text, a display name and whether that name is drawn in the graph.
 */
using System;
using System.Text;
using System.ComponentModel;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Models
{
    public class ProfilePoint : NotifyPropertyChangedBase
    {
        #region Constructor

        internal ProfilePoint(double t, ICoordTransform T2X, double position, double speed, double acceleration, double jerk)
        {
            // The constructor assigns the fields directly, so creating a point raises no
            // notifications.
            _t = t;
            _T2X = T2X;
            _position = position;
            _speed = speed;
            _acceleration = acceleration;
            _jerk = jerk;
        }

        #endregion

		#region Helpers

		/// <summary>
		/// Goes through the virtual setters, so overrides in subclasses apply and each changed
		/// value raises its own notification.
		/// </summary>
		public virtual void Set(double position, double speed, double acceleration, double jerk)
		{
			this.Position = position;
			this.Speed = speed;
			this.Acceleration = acceleration;
			this.Jerk = jerk;
		}

		public virtual ProfilePoint Copy(Curve owner)
		{
			// The owner argument is ignored here. The copy receives the same transform reference
			// as the source.
			return new ProfilePoint(this._t, this._T2X, this._position, this._speed, this._acceleration, this._jerk);
		}

		#endregion

        #region Member Functions

        protected double _t;
        internal ICoordTransform _T2X;
        public virtual double T
        {
            get { return _t; }
        }

        public virtual double X 
        {
            get
            {
                double xValue = _t;
                if (_T2X != null)
                {
                    // Only the first coordinate matters; the second is a placeholder the transform
                    // requires.
                    double dummy = 0.0;
                    _T2X.Convert(ref xValue, ref dummy);
                }
                return xValue;
            }
            set
            {
                double newT = value;
                if (_T2X != null)
                {
                    double dummy = 0.0;
                    _T2X.ConvertBack(ref newT, ref dummy);
                }

                // The comparison is exact, and both T and X are raised because X is derived from
                // T.
                if (newT != _t)
                {
                    _t = newT;
                    NotifyPropertyChanged("T");
                    NotifyPropertyChanged("X");
                }
            }
        }

        protected double _position;
		public virtual double Position
		{
			get { return _position; }
			set
			{
				if (_position != value)
				{
					_position = value;
					NotifyPropertyChanged("Position");
				}
			}
		}

		protected double _speed;
		public virtual double Speed
		{
			get { return _speed; }
			set
			{
				if (_speed != value)
				{
					_speed = value;
					NotifyPropertyChanged("Speed");
				}
			}
		}

		protected double _acceleration;
		public virtual double Acceleration
		{
			get { return _acceleration; }
			set
			{
				if (_acceleration != value)
				{
					_acceleration = value;
					NotifyPropertyChanged("Acceleration");
				}
			}
		}

		protected double _jerk;
		public virtual double Jerk
		{
			get { return _jerk; }
			set
			{
				if (_jerk != value)
				{
					_jerk = value;
					NotifyPropertyChanged("Jerk");
				}
			}
		}

        #endregion
    }

    public class ProfileControlPoint : ProfilePoint 
    {
        #region Constructor

        internal ProfileControlPoint(double t, ICoordTransform T2X, double position, double speed, double acceleration, string displayName, bool showNameInGraph)
            : base(t, T2X, position, speed, acceleration, 0.0)
        {
            // These are virtual setters called from the base constructor, so subclass overrides
            // run before the subclass constructor body.
            IsXLocked = IsYLocked = false;
            this.DisplayName = displayName;
            this.ShowNameInGraph = showNameInGraph;
        }

        #endregion

        #region Member Functions

        private bool _isXLocked;
        public virtual bool IsXLocked
        {
            get { return _isXLocked; }
            set
            {
                if (value != _isXLocked)
                {
                    _isXLocked = value;
                    NotifyPropertyChanged("IsXLocked");
                }
            }
        }

        private bool _isYLocked;
        public virtual bool IsYLocked
        {
            get { return _isYLocked; }
            set
            {
                if (value != _isYLocked)
                {
                    _isYLocked = value;
                    NotifyPropertyChanged("IsYLocked");
                }
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        private string _pointError;
        public string PointError
        {
            get { return _pointError; }
            set
            {
                if (_pointError != value)
                {
                    _pointError = value;
                    NotifyPropertyChanged("PointError");
                    // HasError is derived from the error text, so it is re-raised along with it.
                    NotifyPropertyChanged("HasError");
                }
            }
        }

        public bool HasError
        {
            // Both null and empty text count as no error.
            get { return !String.IsNullOrEmpty(_pointError); }
        }

        private string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        private bool _showNameInGraph;
        public bool ShowNameInGraph 
        {
            get { return _showNameInGraph; }
            set
            {
                if (_showNameInGraph != value)
                {
                    _showNameInGraph = value;
                    NotifyPropertyChanged("ShowNameInGraph");
                }
            }
        }
        #endregion
    }
}
