/*
 * A view model that exposes the palletizer's six link lengths as strings for binding. Each
 * property reads from and writes to the matching ValueField_D on the robot. A change marks the
 * view model modified and raises a notification only when the text actually differs. Defaults and
 * clearing go through the same setters, so they behave like user edits.
 */
namespace Jalvador.PlugIns.RoboTool
{
    class RobotPalletizerPhysicalVM : PhysicalSettingsVM
    {
        public RobotPalletizer Robot { get; private set; }

        internal RobotPalletizerPhysicalVM(RobotPalletizer robot, BaseVM parent) : base(robot, parent)
        {
            Robot = robot;

            // Maps each length's name to its field in the inherited _nameMap.
            _nameMap["L1x"] = Robot.L1x;
            _nameMap["L1z"] = Robot.L1z;
            _nameMap["L2z"] = Robot.L2z;
            _nameMap["L3x"] = Robot.L3x;
            _nameMap["L4x"] = Robot.L4x;
            _nameMap["L4z"] = Robot.L4z;
        }

        #region Properties

        public string L1x
        {
            get { return Robot.L1x.ValueAsString; }
            // Writes through only when the new text differs from what the field currently reports,
            // so IsModified and the notification fire for real edits only. The other five lengths
            // follow the same pattern.
            set
            {
                if (Robot.L1x.ValueAsString != value)
                {
                    Robot.L1x.ValueAsString = value;
                    IsModified = true;
                    NotifyPropertyChanged(nameof(L1x));
                }
            }
        }

        public string L1z
        {
            get { return Robot.L1z.ValueAsString; }
            set
            {
                if (Robot.L1z.ValueAsString != value)
                {
                    Robot.L1z.ValueAsString = value;
                    IsModified = true;
                    NotifyPropertyChanged(nameof(L1z));
                }
            }
        }

        public string L2z
        {
            get { return Robot.L2z.ValueAsString; }
            set
            {
                if (Robot.L2z.ValueAsString != value)
                {
                    Robot.L2z.ValueAsString = value;
                    IsModified = true;
                    NotifyPropertyChanged(nameof(L2z));
                }
            }
        }

        public string L3x
        {
            get { return Robot.L3x.ValueAsString; }
            set
            {
                if (Robot.L3x.ValueAsString != value)
                {
                    Robot.L3x.ValueAsString = value;
                    IsModified = true;
                    NotifyPropertyChanged(nameof(L3x));
                }
            }
        }

        public string L4x
        {
            get { return Robot.L4x.ValueAsString; }
            set
            {
                if (Robot.L4x.ValueAsString != value)
                {
                    Robot.L4x.ValueAsString = value;
                    IsModified = true;
                    NotifyPropertyChanged(nameof(L4x));
                }
            }
        }

        public string L4z
        {
            get { return Robot.L4z.ValueAsString; }
            set
            {
                if (Robot.L4z.ValueAsString != value)
                {
                    Robot.L4z.ValueAsString = value;
                    IsModified = true;
                    NotifyPropertyChanged(nameof(L4z));
                }
            }
        }
        #endregion

        public override void LoadDefaultValues()
        {
            // Assigns through the property setters, so loading defaults marks the view model
            // modified and notifies bindings for each value that changes; for example, L1x becomes
            // "100".
            L1x = "100";
            L1z = "615";
            L2z = "705";
            L3x = "650";
            L4x = "120";
            L4z = "181";
        }

        public override void ClearValues()
        {
            // Uses empty strings rather than null; each setter still compares and notifies.
            L1x = string.Empty;
            L1z = string.Empty;
            L2z = string.Empty;
            L3x = string.Empty;
            L4x = string.Empty;
            L4z = string.Empty;
        }
    }
}
