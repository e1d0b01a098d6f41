/*
 * Event data for a change to a list of axis numbers: either a set of added axes or a single "last"
 * axis. Change tells which of the two properties holds the data.
 */
using System;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public class AxisListEventArgs : EventArgs
    {
        public enum ChangeType
        {
            Add,
            Last
        }
        public ChangeType Change { get; }
        public int[] NewAxes { get; }
        public int LastAxis { get; }
        /// <summary>
        /// Add case. A null array throws, so NewAxes is never null when Change is Add.
        /// </summary>
        public AxisListEventArgs(int[] newAxes)
        {
            this.Change = ChangeType.Add;
            this.NewAxes = newAxes ?? throw new ArgumentNullException(nameof(newAxes));
        }
        /// <summary>
        /// Last case. NewAxes stays null here, so read it only when Change is Add.
        /// </summary>
        public AxisListEventArgs(int lastAxis)
        {
            this.Change = ChangeType.Last;
            this.LastAxis = lastAxis;
        }
    }
}
