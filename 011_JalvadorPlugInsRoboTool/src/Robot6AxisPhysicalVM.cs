/*
 * Exposes the six physical dimensions of a Robot6Axis as string properties for binding. Each
 * property reads and writes the robot's parameter object directly, marks the view model modified
 * only when the text actually changes, and raises a property-changed notification. The constructor
 * registers the same parameter objects in the inherited _nameMap under the property names.
 * Defaults and clearing go through those setters, so they follow the same modify-and-notify path.
 */
using System;
using Jalvador.SharedLibrary;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
    internal class Robot6AxisPhysicalVM : PhysicalSettingsVM
    {
        public Robot6Axis Robot { get; private set; }

        internal Robot6AxisPhysicalVM(Robot6Axis robot, BaseVM parent) : base(robot, parent)
        {
            this.Robot = robot;
            // Each parameter is registered under the exact name of its matching property below, so
            // renaming one requires renaming the other.
            this._nameMap["L1x"] = this.Robot.L1x;
            this._nameMap["L1z"] = this.Robot.L1z;
            this._nameMap["L2z"] = this.Robot.L2z;
            this._nameMap["L3x"] = this.Robot.L3x;
            this._nameMap["L3z"] = this.Robot.L3z;
            this._nameMap["L4x"] = this.Robot.L4x;
        }

        #region properties

        /// <summary>
        /// The setters compare text before writing; for example, assigning "175" when L1x already
        /// reads "175" does nothing and leaves IsModified unchanged.
        /// </summary>
        public String L1x { get { return this.Robot.L1x.ValueAsString; } set { if (this.Robot.L1x.ValueAsString != value) { this.Robot.L1x.ValueAsString = value; this.IsModified = true; this.NotifyPropertyChanged("L1x"); } } }
        public String L1z { get { return this.Robot.L1z.ValueAsString; } set { if (this.Robot.L1z.ValueAsString != value) { this.Robot.L1z.ValueAsString = value; this.IsModified = true; this.NotifyPropertyChanged("L1z"); } } }
        public String L2z { get { return this.Robot.L2z.ValueAsString; } set { if (this.Robot.L2z.ValueAsString != value) { this.Robot.L2z.ValueAsString = value; this.IsModified = true; this.NotifyPropertyChanged("L2z"); } } }
        public String L3x { get { return this.Robot.L3x.ValueAsString; } set { if (this.Robot.L3x.ValueAsString != value) { this.Robot.L3x.ValueAsString = value; this.IsModified = true; this.NotifyPropertyChanged("L3x"); } } }
        public String L3z { get { return this.Robot.L3z.ValueAsString; } set { if (this.Robot.L3z.ValueAsString != value) { this.Robot.L3z.ValueAsString = value; this.IsModified = true; this.NotifyPropertyChanged("L3z"); } } }
        public String L4x { get { return this.Robot.L4x.ValueAsString; } set { if (this.Robot.L4x.ValueAsString != value) { this.Robot.L4x.ValueAsString = value; this.IsModified = true; this.NotifyPropertyChanged("L4x"); } } }

        #endregion

        /// <summary>
        /// Values that differ from the current text set IsModified and raise notifications; values
        /// that already match are skipped.
        /// </summary>
        public override void LoadDefaultValues()
        {
            this.L1x = "175";
            this.L1z = "0";
            this.L2z = "450";
            this.L3x = "560";
            this.L3z = "135";
            this.L4x = "120";
        }

        /// <summary>
        /// Sets each dimension to empty text through the setters, so any field that was not already
        /// empty marks the view model modified.
        /// </summary>
        public override void ClearValues()
        {
            this.L1x = string.Empty;
            this.L1z = string.Empty;
            this.L2z = string.Empty;
            this.L3x = string.Empty;
            this.L3z = string.Empty;
            this.L4x = string.Empty;
        }
    }
}
