/*
 * A named, expandable group of drive values. Its display name comes from the resources, using the
 * group ID. Values are appended in any order, and SortByOrder arranges them by each value's order
 * field.
 */
using System;
using System.Collections.Generic;
using Jalvador.BaseLib;


namespace Jalvador.DrivesLib.Models
{
    public class DriveValueGroup : NotifyPropertyChangedBase
    {
        public uint ID { get; private set; }
        public string DisplayName { get; private set; }
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    // Fires only on a real change. The group starts out expanded.
                    NotifyPropertyChanged("IsExpanded");
                }
            }
        }
        public IList<DriveValue> DriveValues { get { return _driveValues; } }

        /// <summary>
        /// A one-item list holding a placeholder DriveValue that points back to this group. The
        /// placeholder has no name or value, and its index is UInt32.MaxValue.
        /// </summary>
        public IList<DriveValue> Me { get { return _me; } }
        private readonly DriveValue[] _me;

        private bool _isExpanded = true;

        private List<DriveValue> _driveValues = new List<DriveValue>();
        public DriveValueGroup(uint groupID, IDriveResources resources)
        {
            ID = groupID;
            DisplayName = resources.GroupName((int)ID);
            _me = new DriveValue[] { new DriveValue(new Jalvador.SharedLibrary.XSD.deviceParameter_t() { name = null, index = UInt32.MaxValue }, null, this) };
        }

        public void AddDriveValue(DriveValue driveValue)
        {
            _driveValues.Add(driveValue);
        }
        public void SortByOrder()
        {
            // Ascending by Info.order. List.Sort is not stable, so values with equal order can end
            // up in any relative order.
            _driveValues.Sort((a, b) => a.Info.order.CompareTo(b.Info.order));
        }
    }
}
