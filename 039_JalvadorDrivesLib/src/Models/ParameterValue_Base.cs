/*
 * A parameter value that adds a default value in display and raw form, a min-to-max range text,
 * and a default-value check, all expressed through the Formatter. Defaults are filled only for
 * valueInfo_i info and only once a formatter exists: at once if Formatter is already set during
 * construction, otherwise when a "Formatter" property change is raised later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Runtime.CompilerServices;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    public class ParameterValue_Base: DriveValue_Base, IParameterValue
    {
        public ParameterValue_Base(deviceParameter_t info, IEnumerable<ResourceManager> resourceManagers) : base(info, resourceManagers)
        {
            // For other info types, DisplayDefaultValue and RawDefaultValue stay null.
            if (Info.Item is valueInfo_i)
            {
                if (Formatter != null)
                {
                    RefreshDisplayDefaultValue();
                }
                else
                {
                    // Listens to its own notifications so that a later "Formatter" change fills in
                    // the defaults.
                    PropertyChanged += ParameterValue_Base_PropertyChanged;
                }
            }
        }

        private void ParameterValue_Base_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Formatter")
            {
                RefreshDisplayDefaultValue();
            }
        }
        void RefreshDisplayDefaultValue()
        {
            if (Formatter != null)
            {
                var info = Info.Item as valueInfo_i;
                if (info != null)
                {
                    // The display default goes through the formatter, while the raw default keeps
                    // the info's unformatted string.
                    DisplayDefaultValue = Formatter.FormatValue(info.defaultAsString);
                    RawDefaultValue = info.defaultAsString;
                }
            }
        }

        #region properties
        public string DisplayDefaultValue
        {
            get { return _displayDefaultValue; }
            internal set
            {
                if (_displayDefaultValue != value)
                {
                    _displayDefaultValue = value;
                    NotifyPropertyChanged("DisplayDefaultValue"); 
                }
            }
        }

        public string RawDefaultValue
        {
            get { return _rawDefaultValue; }
            internal set
            {
                if (_rawDefaultValue != value)
                {
                    _rawDefaultValue = value;
                    NotifyPropertyChanged("RawDefaultValue"); 
                }
            }
        }

        public virtual string DisplayValueRange
        {
            get
            {
                var info = Info.Item as valueInfo_i;
                if (info == null)
                {
                    return string.Empty;
                }

                try
                {
                    // For example, min "0" and max "255" with the hex formatter give "0 ~ ff". A
                    // null Formatter or a parse failure yields an empty string.
                    return string.Format("{0} ~ {1}", Formatter.FormatValue(info.minAsString), Formatter.FormatValue(info.maxAsString));
                }
                catch (System.Exception )
                {
                    // do nothing
                    return string.Empty;
                }
            }
        }

        public bool IsValueDefault
        {
            get
            {
                try
                {
                    // An empty current or default value counts as default. Otherwise both sides
                    // are compared in raw form, so hex "0A" and "a" both parse to "10" and match.
                    // Any parse exception makes the result false.
                    return string.IsNullOrEmpty(DisplayValue) || string.IsNullOrEmpty(DisplayDefaultValue) || (Formatter.ParseValue(DisplayValue) == Formatter.ParseValue(DisplayDefaultValue));
                }
                catch
                {
                    
                }
                return false;
            }
        }

        #region private members
        private string _displayDefaultValue;
        private string _rawDefaultValue;
        #endregion

        #endregion

        /// <summary>
        /// Subclasses override this to rebind references that the copy would otherwise share.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseCloneNoEvents();
        }
    }
}
