using System.Collections.Generic;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// An entry of the axis combo boxes: the axis number, its text, and whether another setting of
    /// the same profile already uses it.
    /// </summary>
    public class AxisItem : NotifyPropertyChangedBase
    {
        private bool _isUsed;

        public AxisItem(string displayName, int axis)
        {
            DisplayName = displayName;
            Axis = axis;
        }

        public string DisplayName { get; }
        public int Axis { get; }

        public bool IsUsed
        {
            get { return _isUsed; }
            set
            {
                if (_isUsed != value)
                {
                    _isUsed = value;
                    NotifyPropertyChanged(nameof(IsUsed));
                }
            }
        }

        /// <summary>
        /// One item per axis from 0 to maxAxisIndex.
        /// </summary>
        public static List<AxisItem> GetAxisList(int maxAxisIndex)
        {
            var list = new List<AxisItem>();
            for (int axis = 0; axis <= maxAxisIndex; axis++)
                list.Add(new AxisItem(axis.ToString(), axis));
            return list;
        }
    }
}
