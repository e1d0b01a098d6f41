/*
 * Holds an index, a display name and one error message for an object on a drive, and raises
 * property-change notifications so bound views refresh. HasError is derived from whether the
 * message is empty.
 */
using System;
using Jalvador.BaseLib;

namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// Virtual class describing an object on a combo drive
    /// </summary>
    public class DriveObject : NotifyPropertyChangedBase
    {
        #region Private Members

        /// <summary>
        /// An empty message means no error. HasError and LastError both read this field.
        /// </summary>
        private string _error = String.Empty;
        private uint _index;
        private string _displayName = String.Empty;

        #endregion Private Members

        #region Consructor

        public DriveObject(uint index, String name)
        {
            Index = index;
            DisplayName = name;
        }

        #endregion Consructor

        #region Public Members

        public uint Index
        {
            get
            {
                return _index;
            }
            // Notifies only on a real change. Since the constructor sets through here and the
            // field starts at 0, constructing with index 0 raises nothing.
            protected set
            {
                if (_index != value)
                {
                    _index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            protected set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        public bool HasError
        {
            get
            {
                return !String.IsNullOrEmpty(this._error);
            }
        }

        /// <summary>
        /// Only HasError is notified, not LastError. Passing null or an empty message leaves
        /// HasError false.
        /// </summary>
        public void RaiseError(String error)
        {
            _error = error;
            NotifyPropertyChanged("HasError");
        }

        public void ClearError()
        {
            _error = String.Empty;
            NotifyPropertyChanged("HasError");
        }

        public String LastError
        {
            get
            {
                return _error;
            }
        }

        #endregion Public Members
    }
}
