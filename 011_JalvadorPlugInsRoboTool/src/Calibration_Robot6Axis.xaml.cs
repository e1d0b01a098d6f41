/*
 * Supplies the calibration page for six-axis robots and its view model, which edits copies of six
 * link dimensions (L1x, L1z, L2z, L3z, L3x, L4x) as strings. The constructor clones each
 * ValueField_D from the Robot6Axis model, so edits touch only the copies. It registers each copy
 * in the base class's _nameMap under the same name its property passes to NotifyPropertyChanged.
 * Every setter writes the text into its copy, sets IsModified and raises change notification only
 * when the text differs. ApplyData then pushes the six strings onto the first Robot6AxisPhysicalVM
 * child of TargetRobotVM.
 */
using System.Linq;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.PlugIns.RoboTool
{
    partial class Calibration_Robot6Axis
    {
        public Calibration_Robot6Axis()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overrides the base factory so this page gets the six-axis view model for the given
        /// robot.
        /// </summary>
        protected override CalibrationVM_Base CalibrationVMFactory(RobotVM r)
        {
            return new CalibrationVM(r);
        }

        internal class CalibrationVM : CalibrationVM_Base
        {
            public ValueField_D _l1x;
            public ValueField_D _l1z;
            public ValueField_D _l2z;
            public ValueField_D _l3z;
            public ValueField_D _l3x;
            public ValueField_D _l4x;

            public string L1x 
            { 
                get
                {
                    return _l1x.ValueAsString;
                }
                set
                {
                    // Writing the same text again does nothing: IsModified keeps its value and no
                    // notification is raised. For example, setting L1x to "120" when it already
                    // reads "120" changes nothing.
                    if (_l1x.ValueAsString != value)
                    {
                        _l1x.ValueAsString = value;
                        this.IsModified = true;
                        NotifyPropertyChanged("L1x");
                    }
                }
            }
            public string L1z
            {
                get
                {
                    return _l1z.ValueAsString;
                }
                set
                {
                    if (_l1z.ValueAsString != value)
                    {
                        _l1z.ValueAsString = value;
                        this.IsModified = true;
                        NotifyPropertyChanged("L1z");
                    }
                }
            }
            public string L2z
            {
                get
                {
                    return _l2z.ValueAsString;
                }
                set
                {
                    if (_l2z.ValueAsString != value)
                    {
                        _l2z.ValueAsString = value;
                        this.IsModified = true;
                        NotifyPropertyChanged("L2z");
                    }
                }
            }
            public string L3z
            {
                get
                {
                    return _l3z.ValueAsString;
                }
                set
                {
                    if (_l3z.ValueAsString != value)
                    {
                        _l3z.ValueAsString = value;
                        this.IsModified = true;
                        NotifyPropertyChanged("L3z");
                    }
                }
            }
            public string L3x
            {
                get
                {
                    return _l3x.ValueAsString;
                }
                set
                {
                    if (_l3x.ValueAsString != value)
                    {
                        _l3x.ValueAsString = value;
                        this.IsModified = true;
                        NotifyPropertyChanged("L3x");
                    }
                }
            }
            public string L4x
            {
                get
                {
                    return _l4x.ValueAsString;
                }
                set
                {
                    if (_l4x.ValueAsString != value)
                    {
                        _l4x.ValueAsString = value;
                        this.IsModified = true;
                        NotifyPropertyChanged("L4x");
                    }
                }
            }


            public CalibrationVM(RobotVM r) : base(r)
            {
                // If r.Robot is not a Robot6Axis, the six fields and their _nameMap entries are
                // left unset.
                Robot6Axis model = r.Robot as Robot6Axis;
                if (model != null)
                {
                    // Cloning keeps the robot's own fields unchanged until ApplyData copies the
                    // values back through the physical view model.
                    this._l1x = (ValueField_D)model.L1x.Clone();
                    this._l1z = (ValueField_D)model.L1z.Clone();
                    this._l2z = (ValueField_D)model.L2z.Clone();
                    this._l3z = (ValueField_D)model.L3z.Clone();
                    this._l3x = (ValueField_D)model.L3x.Clone();
                    this._l4x = (ValueField_D)model.L4x.Clone();

                    // Keys must match the property names used in NotifyPropertyChanged for the
                    // same fields.
                    _nameMap["L1x"] = _l1x;
                    _nameMap["L1z"] = _l1z;
                    _nameMap["L2z"] = _l2z;
                    _nameMap["L3z"] = _l3z;
                    _nameMap["L3x"] = _l3x;
                    _nameMap["L4x"] = _l4x;
                }
            }

            internal override void ApplyData()
            {
                // Takes the first child of the matching type; when there is no such child, nothing
                // is applied.
                Robot6AxisPhysicalVM vm = TargetRobotVM.Children.FirstOrDefault(x => x is Robot6AxisPhysicalVM) as Robot6AxisPhysicalVM;
                if (vm != null)
                {
                    // Values go through the physical view model's string setters rather than
                    // directly into the model.
                    vm.L1x = _l1x.ValueAsString;
                    vm.L1z = _l1z.ValueAsString;
                    vm.L2z = _l2z.ValueAsString;
                    vm.L3z = _l3z.ValueAsString;
                    vm.L3x = _l3x.ValueAsString;
                    vm.L4x = _l4x.ValueAsString;
                }
            }
        }


   }
}
