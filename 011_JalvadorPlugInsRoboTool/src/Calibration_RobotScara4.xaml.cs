/*
 * Supplies the SCARA calibration page, whose view model edits cloned copies of the L1 and L2
 * lengths from a RobotScara4 model as strings. A setter changes its copy and flags IsModified only
 * for new text. ApplyData writes both strings to the first RobotScara4PhysicalVM child of
 * TargetRobotVM.
 */
using System.Linq;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.PlugIns.RoboTool
{
    partial class Calibration_RobotScara4
    {
        public Calibration_RobotScara4()
        {
            InitializeComponent();
        }

        protected override CalibrationVM_Base CalibrationVMFactory(RobotVM r)
        {
            return new CalibrationVM(r);
        }

        internal class CalibrationVM : CalibrationVM_Base
        {
            public ValueField_D _l1;
            public ValueField_D _l2;

            public string L1 
            { 
                get
                {
                    return _l1.ValueAsString;
                }
                set
                {
                    // Equal text is ignored, so re-entering the current value does not mark the
                    // page modified.
                    if (_l1.ValueAsString != value)
                    {
                        _l1.ValueAsString = value;
                        this.IsModified = true;
                        NotifyPropertyChanged("L1");
                    }
                }
            }
            public string L2
            {
                get
                {
                    return _l2.ValueAsString;
                }
                set
                {
                    if (_l2.ValueAsString != value)
                    {
                        _l2.ValueAsString = value;
                        this.IsModified = true;
                        NotifyPropertyChanged("L2");
                    }
                }
            }



            public CalibrationVM(RobotVM r) : base(r)
            {
                // For a robot that is not a RobotScara4, the two fields and their _nameMap keys
                // stay unset.
                RobotScara4 model = r.Robot as RobotScara4;
                if (model != null)
                {
                    this._l1 = (ValueField_D)model.L1.Clone();
                    this._l2 = (ValueField_D)model.L2.Clone();
                    _nameMap["L1"] = _l1;
                    _nameMap["L2"] = _l2;
                }
            }

            internal override void ApplyData()
            {
                // If there is no physical view model of this type, the edited values are not
                // written anywhere.
                RobotScara4PhysicalVM vm = TargetRobotVM.Children.FirstOrDefault(x => x is RobotScara4PhysicalVM) as RobotScara4PhysicalVM;
                if (vm != null)
                {
                    vm.L1 = _l1.ValueAsString;
                    vm.L2 = _l2.ValueAsString;
                }
            }
        }


   }
}
