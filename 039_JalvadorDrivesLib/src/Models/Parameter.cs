using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Runtime.CompilerServices;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    [DebuggerDisplay("{DisplayNO} = {Value.DisplayValue}")]
    public class Parameter: DriveValue
    {
        #region value state events
        /// <summary>
        /// This event will be triggered if value state has been changed,
        /// value state indicated the value is valid or not.
        /// </summary>
        public event EventHandler ValueStateChanged;
        private void RaiseValueStateChanged()
        {
            ValueStateChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// This event will be triggered if value has been changed,
        /// value valid state indicate user input value is valid and in a valid range.
        /// </summary>
        public event EventHandler ValueValidityChanged;
        private void RaiseValueValidityStateChanged()
        {
            ValueValidityChanged?.Invoke(this, new EventArgs());
        }
        #endregion

        private List<Parameter> _children = new List<Parameter>();

        public Parameter(deviceParameter_t info, Parameter parent, IParameterValue value, DriveValueGroup group, ParameterResources resources): base(info, value, group)
        {
            // A sub-parameter takes its parent's number, group and reset flag, so only its
            // sub-index differs.
            Index = parent == null ? info.number : parent.Index;
            SubIndex = info.index;
            Group = parent == null ? group : parent.Group;
            RequiresReset = parent == null ? info.requiresReset : parent.RequiresReset;

            Value = value;

            if (parent != null)
            {
                _parent = parent;
                // The parent is linked before the name is loaded, because HasParent and Index
                // decide the resource key.
                parent.AddChild(this);
            }
            DisplayName = resources.LoadDriveValueName(this); 
            resources.LoadDriveValueDescription(this);
            // Registering with the group is the last step, once name and description are set.
            Group?.AddDriveValue(this);
        }

        private void AddChild(Parameter parameter)
        {
            _children.Add(parameter);
        }

        /// <summary>
        /// Swaps a plain value for a compound one the first time it is asked for; later calls
        /// return the same compound.
        /// </summary>
        public ParameterValue_Compound RequestCompoundValue(IEnumerable<ResourceManager> resourceManagers)
        {
            if (!(Value is ParameterValue_Compound))
            {
                // The new compound keeps the old value's info and formatter, and the setter moves
                // the event subscription to it.
                Value = new ParameterValue_Compound(Value.Info, Value.Formatter, resourceManagers);
            }

            return Value as ParameterValue_Compound;
        }

        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State")
            {
                RaiseValueStateChanged();
                return;
            }
            else if (e.PropertyName == "IsValid")
            {
                RaiseValueValidityStateChanged();
            }
        }

        #region public properties
        /// <summary>
        /// Get all child parameters.
        /// </summary>
        public IEnumerable<Parameter> Children => _children; 

        public bool HasChildren => _children.Count > 0;

        /// <summary>
        /// This string is used to represent parameter number on screen, 
        /// whose format should be equal to std parameter settings CSV file,
        /// which indexed by numbers and splitted by '.'.
        /// <para>e.g. Pn305 = Pn305, Pn305 = Pn305.1/2/3.</para>
        /// </summary>
        public string DisplayNO
        {
            get
            {
                return FormatDisplayNO(HasParent, Index, SubIndex);
            }
        }

        public static string FormatDisplayNO(bool isChild, uint index, uint subIndex)
        {
            if (!isChild)
            {
                // Numbers shorter than three digits are zero-padded, e.g. 5 becomes Pn005 and a
                // child with sub-index 2 becomes Pn005.2.
                return string.Format("Pn{0,3:D3}", index);
            }
            return string.Format("Pn{0,3:D3}.{1}", index, subIndex);
        }

        /// <summary>
        /// This property indicates if is an array parameter
        /// </summary>
        public bool HasParent => _parent != null;

        /// <summary>
        /// This property return parent of this parameter
        /// </summary>
        public Parameter Parent => _parent;

        public UInt32 SubIndex { get; private set; }

        public bool RequiresReset { get; private set; }

        public IParameterValue Value
        {
            get { return _value; }

            private set
            {
                // The handler is removed from the old value before subscribing the new one, so one
                // parameter never listens to two values.
                if (_value != value)
                {
                    if (_value != null)
                    {
                        _value.PropertyChanged -= Value_PropertyChanged;
                    }
                    _value = value;
                    if (_value !=null)
                    {
                        _value.PropertyChanged += Value_PropertyChanged;
                    }
                    base.Value = value;
                    NotifyPropertyChanged("Value"); 
                }
            }
        }

        #region IsReadOnly
        private bool _isReadOnly;
        #endregion
        public bool IsReadOnly
        {
            // A parameter is read-only when the flag is set or when its definition forbids writes;
            // clearing the flag cannot make a read-only definition writable.
            get { return _isReadOnly || Info != null && Info.access == readWriteAccess_t.readOnly; }
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    NotifyPropertyChanged("IsReadOnly");
                }
            }
        }
        #endregion

        #region private members
        private IParameterValue _value;
        private Parameter _parent;
        #endregion
    }
}
