/*
 * Holds one controller axis: a global index, a control mode that starts as "CSP", and the list of
 * axes it lives in, from which its offset is computed. Setters raise a change notification only
 * when the value really changes.
 */
using System;
using System.Collections.Generic;

using Jalvador.BaseLib;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class Axis : NotifyPropertyChangedBase
    {
        IList<Axis> _owner;
        string _controlMode = "CSP";
        int _axisIndex = -1;

        public Axis(int axisIndex, IList<Axis> owner)
        {
            AxisIndex = axisIndex;
            _owner = owner;
        }

        public int AxisIndex
        {
            get { return _axisIndex; }
            set
            {
                if (_axisIndex != value)
                {
                    _axisIndex = value;
                    NotifyPropertyChanged("AxisIndex");
                }
            }
        }

        public string ControlMode
        {
            get { return _controlMode; }
            set
            {
                if (_controlMode != value)
                {
                    _controlMode = value;
                    NotifyPropertyChanged("ControlMode");
                }
            }
        }

        /// <summary>
        /// Position of this axis in its owner list, so the third axis of a device gives 2; gives 0
        /// when there is no owner list and -1 when the list no longer contains this axis.
        /// </summary>
        public int AxisOffset
        {
            get
            {
                if (_owner != null)
                    return _owner.IndexOf(this);

                return 0;
            }
        }
    }
}
