/*
 * Supplies the palletizer calibration page and its view model, which edits string copies of six
 * dimensions: L1x, L1z, L2z, L3x, L4x and L4z. Construction clones those ValueField_D values from
 * the RobotPalletizer model and lists each copy in _nameMap under the name its property reports in
 * change notifications. Setters update only the copy and flag IsModified when the text actually
 * changes. ApplyData copies all six strings to the first RobotPalletizerPhysicalVM found among
 * TargetRobotVM's children, so the robot sees the edits only at that point.
 */
using System.Linq;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.PlugIns.RoboTool
{
    partial class Calibration_RobotPalletizer
    {
        public Calibration_RobotPalletizer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gives the base page the palletizer-specific view model for the robot.
        /// </summary>
        protected override CalibrationVM_Base CalibrationVMFactory(RobotVM r)
        {
            return new CalibrationVM(r);
        }

        internal class CalibrationVM : CalibrationVM_Base
        {
            /// <summary>
            /// Public copies of the model's fields; the string properties below read and write them
            /// through ValueAsString.
            /// </summary>
            public ValueField_D _l1x;
            public ValueField_D _l1z;
            public ValueField_D _l2z;
            public ValueField_D _l3x;
            public ValueField_D _l4x;
            public ValueField_D _l4z;


            public string L1x 
            { 
                get
                {
                    return _l1x.ValueAsString;
                }
                set
                {
                    // Only a changed string marks the view model modified and notifies. Assigning
                    // an equal value, such as "80" over "80", leaves IsModified untouched.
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
            public string L4z
            {
                get
                {
                    return _l4z.ValueAsString;
                }
                set
                {
                    if (_l4z.ValueAsString != value)
                    {
                        _l4z.ValueAsString = value;
                        this.IsModified = true;
                        NotifyPropertyChanged("L4z");
                    }
                }
            }


            public CalibrationVM(RobotVM r) : base(r)
            {
                // A robot of any other type leaves all six fields null and adds no _nameMap
                // entries.
                RobotPalletizer model = r.Robot as RobotPalletizer;
                if (model != null)
                {
                    // These are copies, not references, so typing into the page does not alter the
                    // model's fields.
                    this._l1x = (ValueField_D)model.L1x.Clone();
                    this._l1z = (ValueField_D)model.L1z.Clone();
                    this._l2z = (ValueField_D)model.L2z.Clone();
                    this._l3x = (ValueField_D)model.L3x.Clone();
                    this._l4x = (ValueField_D)model.L4x.Clone();
                    this._l4z = (ValueField_D)model.L4z.Clone();

                    // Each key equals the property name passed to NotifyPropertyChanged for that
                    // field.
                    _nameMap["L1x"] = _l1x;
                    _nameMap["L1z"] = _l1z;
                    _nameMap["L2z"] = _l2z;
                    _nameMap["L3x"] = _l3x;
                    _nameMap["L4x"] = _l4x;
                    _nameMap["L4z"] = _l4z;
                }
            }

            internal override void ApplyData()
            {
                // Looks up the palletizer's physical view model among the target's children; if
                // none is found, nothing is written.
                RobotPalletizerPhysicalVM vm = TargetRobotVM.Children.FirstOrDefault(x => x is RobotPalletizerPhysicalVM) as RobotPalletizerPhysicalVM;
                if (vm != null)
                {
                    vm.L1x  = _l1x.ValueAsString;
                    vm.L1z  = _l1z.ValueAsString;
                    vm.L2z  = _l2z.ValueAsString;
                    vm.L3x  = _l3x.ValueAsString;
                    vm.L4x  = _l4x.ValueAsString;
                    vm.L4z  = _l4z.ValueAsString;
                }
            }
        }

   }
}
