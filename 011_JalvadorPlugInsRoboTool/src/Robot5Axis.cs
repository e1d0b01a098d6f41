/*
 * Describes a robot of kinematic type MECH_5_ROBOT whose link dimensions are strings kept at fixed
 * slots of the shared TableData array. Each axis is a MyAxis, which adds a per-axis value stored
 * at a slot offset by its index. The string indexer validates one dimension, or all of them when
 * given null, and then defers to the base class. CheckValidity adds a check for robot type and
 * axis count. The constructor builds the axes from a robot_def and can load table data. Clone
 * rebuilds a robot_def from the current state and copies everything else across.
 */
using System;
using System.ComponentModel;
using System.Linq;
using static Jalvador.CommunicationsLibrary.robo_data;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    public class Robot5Axis : RoboData.RobotDef
    {
        const string L1x_PropertyName = "L1x";
        const string L1z_PropertyName = "L1z";
        const string L2z_PropertyName = "L2z";
        const string L3x_PropertyName = "L3x";
        const string L3z_PropertyName = "L3z";
        const string L4x_PropertyName = "L4x";

        /// <summary>
        /// Returns the first error message found, or the base result when every checked field
        /// passes. A null columnName runs all six checks in order: L1x, L1z, L2z, L3z, L3x, L4x.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                // L1x, L1z and L3z reject negative values but accept zero: for L1x, "-1" returns
                // the message and "0" passes.
                if ((columnName == null) || (0 == string.CompareOrdinal(columnName, L1x_PropertyName)))
                {
                    if (string.IsNullOrWhiteSpace(L1x))
                        return String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrEnterValueFor_0_, L1x_PropertyName);

                    double value;
                    var isNotDouble = !double.TryParse(L1x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);

                    if (!isNotDouble && 0 > value)
                        return String.Format(Jalvador.SharedLibrary.Properties.Localizable.Str0MustBeGreaterOrEqualTo1, L1x_PropertyName, 0);
                }

                if ((columnName == null) || (0 == string.CompareOrdinal(columnName, L1z_PropertyName)))
                {
                    if (string.IsNullOrWhiteSpace(L1z))
                        return String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrEnterValueFor_0_, L1z_PropertyName);

                    double value;
                    var isNotDouble = !double.TryParse(L1z, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);

                    if (!isNotDouble && 0 > value)
                        return String.Format(Jalvador.SharedLibrary.Properties.Localizable.Str0MustBeGreaterOrEqualTo1, L1z_PropertyName, 0);
                }

                if ((columnName == null) || (0 == string.CompareOrdinal(columnName, L2z_PropertyName)))
                {
                    if (string.IsNullOrWhiteSpace(L2z))
                        return String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrEnterValueFor_0_, L2z_PropertyName);

                    double value;
                    var isNotDouble = !double.TryParse(L2z, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);

                    // L2z, L3x and L4x also reject zero: for L2z, both "0" and "-2" return the
                    // message.
                    if (!isNotDouble && 0 >= value)
                        return String.Format(Jalvador.SharedLibrary.Properties.Localizable.Str0MustBeGreaterThan1, L2z_PropertyName, 0);
                }

                if ((columnName == null) || (0 == string.CompareOrdinal(columnName, L3z_PropertyName)))
                {
                    if (string.IsNullOrWhiteSpace(L3z))
                        return String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrEnterValueFor_0_, L3z_PropertyName);

                    double value;
                    var isNotDouble = !double.TryParse(L3z, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);

                    if (!isNotDouble && 0 > value)
                        return String.Format(Jalvador.SharedLibrary.Properties.Localizable.Str0MustBeGreaterOrEqualTo1, L3z_PropertyName, 0);
                }

                if ((columnName == null) || (0 == string.CompareOrdinal(columnName, L3x_PropertyName)))
                {
                    if (string.IsNullOrWhiteSpace(L3x))
                        return String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrEnterValueFor_0_, L3x_PropertyName);

                    double value;
                    var isNotDouble = !double.TryParse(L3x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);

                    if (!isNotDouble && 0 >= value)
                        return String.Format(Jalvador.SharedLibrary.Properties.Localizable.Str0MustBeGreaterThan1, L3x_PropertyName, 0);
                }

                if ((columnName == null) || (0 == string.CompareOrdinal(columnName, L4x_PropertyName)))
                {
                    if (string.IsNullOrWhiteSpace(L4x))
                        return String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrEnterValueFor_0_, L4x_PropertyName);

                    double value;
                    var isNotDouble = !double.TryParse(L4x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);

                    if (!isNotDouble && 0 >= value)
                        return String.Format(Jalvador.SharedLibrary.Properties.Localizable.Str0MustBeGreaterThan1, L4x_PropertyName, 0);
                }


                return base[columnName];
            }
        }

        /// <summary>
        /// Returns false at once when the base check fails. Otherwise it records its own message in
        /// Error and returns the negation of HasError, so clearing Error to null when both checks
        /// pass lets HasError reflect only the remaining state.
        /// </summary>
        public override bool CheckValidity()
        {
            if (!base.CheckValidity())
                return false;
            
            String error = null;
            if (RobotType != Jalvador.CommunicationsLibrary.robo_data.RobotType.MECH_5_ROBOT)
                error = Properties.Localizable.StrInvalidRobotType;
            else if (_axes.Count != 6)
                error = Properties.Localizable.StrWrongAxisCount;

            Error = error;

            return !HasError;
        }
        
        /// <summary>
        /// The constructor restricts the index to 0 through 5, so a robot can hold at most six
        /// MyAxis instances.
        /// </summary>
        public class MyAxis : AxisBase
        {
            /// <summary>
            /// The per-axis value lives in TableData at this offset plus the axis index, so axis 2
            /// uses TableData[17].
            /// </summary>
            const int EdgesPerMovementUnit_TABLE_offset = 15;
            public override String EdgesPerMovementUnit
            {
                get { return _robot.TableData[EdgesPerMovementUnit_TABLE_offset + Index].Value; }
                set
                {
                    // A property-change notification is raised only when the stored string
                    // actually changes.
                    if (value != _robot.TableData[EdgesPerMovementUnit_TABLE_offset + Index].Value)
                    {
                        _robot.TableData[EdgesPerMovementUnit_TABLE_offset + Index].Value = value;
                        NotifyPropertyChanged(EdgesPerMovementUnit_PropertyName);
                    }
                }
            }

            public override bool HasEdgesPerMovementUnit { get { return true; } }

            public MyAxis(int index, RoboData.RobotDef robot)
                : base(index, robot)
            {
                if (index < 0 || index >5)
                    throw new ArgumentOutOfRangeException(Properties.Localizable.StrIndexShouldBeIn_0_5_);
            }

            internal void CopyFrom(MyAxis src)
            {
                // Runs the base copy before copying EdgesPerMovementUnit, which writes into this
                // axis's own robot's table at the slot for its index.
                base.CopyFrom(src);
                EdgesPerMovementUnit = src.EdgesPerMovementUnit;
            }

            public override AxisBase Clone(RoboData.RobotDef owner)
            {
                // The clone keeps this axis's Index but is attached to the given owner, so its
                // per-axis value goes into that owner's table.
                var clone = new MyAxis(Index, owner);
                clone.CopyFrom(this);
                return clone;
            }
        }

        /// <summary>
        /// Takes the address from data.address and the table address from data.table_address. The
        /// robot type is set before the table length is checked, because that check depends on the
        /// robot type.
        /// </summary>
        public Robot5Axis(robot_def data, String[] tableData, RoboData context) : base(data.address, context)
        {
            RobotType = RobotType.MECH_5_ROBOT;
            TableAddr = data.table_address;
            if (data.axes != null)
            {
                // A non-null axis list must have exactly six entries. A repeated axis number
                // reuses the existing axis, which leaves fewer than six axes, and CheckValidity
                // then reports that.
                if (data.axes.Length != 6)
                    throw new ArgumentException(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrAxisCountDoesNotMatchTheRobotType);
                
                for (int i = 0; i < data.axes.Length; i++)
                    GetOrAddRobotAxis(data.axes[i]);
            }

            // A null or empty tableData skips table initialisation entirely, as Clone relies on.
            // Data shorter than the span required for this robot type throws an ArgumentException.
            if (tableData != null && tableData.Length > 0)
            {
                if (tableData.Length < GetRobotDefTableSpan(RobotType))
                    throw new ArgumentException(Properties.Localizable.StrTABLEDataTooShortForThatRobotType);

                InitTableData(tableData);
            }
        }

        /// <summary>
        /// Looks up the axis by MCAxis and, if none exists, appends a new one whose Index is the
        /// current count, so indices follow the order in which axes were added. Adding a seventh
        /// axis would call MyAxis with index 6, which throws.
        /// </summary>
        public override RoboData.RobotDef.AxisBase GetOrAddRobotAxis(int mcAxis)
        {
            var result = Axes.FirstOrDefault(x => x.MCAxis == mcAxis);
            if (result == null)
            {
                result = new MyAxis(_axes.Count, this) { MCAxis = mcAxis };
                _axes.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Like the other dimension properties, this is a string view of one TableData slot (index
        /// 0 here) and notifies only when the value changes.
        /// </summary>
        public String L1x
        {
            get
            {
                return TableData[0].Value;
            }
            set
            {
                if (TableData[0].Value != value)
                {
                    TableData[0].Value = value;
                    NotifyPropertyChanged(L1x_PropertyName);
                }
            }
        }

        public String L1z
        {
            get
            {
                return TableData[2].Value;
            }
            set
            {
                if (TableData[2].Value != value)
                {
                    TableData[2].Value = value;
                    NotifyPropertyChanged(L1z_PropertyName);
                }
            }
        }

        /// <summary>
        /// Stored at TableData[5]; this is one of the dimensions that must be greater than zero.
        /// </summary>
        public String L2z
        {
            get
            {
                return TableData[5].Value;
            }
            set
            {
                if (TableData[5].Value != value)
                {
                    TableData[5].Value = value;
                    NotifyPropertyChanged(L2z_PropertyName);
                }
            }
        }

        public String L3x
        {
            get
            {
                return TableData[6].Value;
            }
            set
            {
                if (TableData[6].Value != value)
                {
                    TableData[6].Value = value;
                    NotifyPropertyChanged(L3x_PropertyName);
                }
            }
        }

        public String L3z
        {
            get
            {
                return TableData[8].Value;
            }
            set
            {
                if (TableData[8].Value != value)
                {
                    TableData[8].Value = value;
                    NotifyPropertyChanged(L3z_PropertyName);
                }
            }
        }

        public String L4x
        {
            get
            {
                return TableData[9].Value;
            }
            set
            {
                if (TableData[9].Value != value)
                {
                    TableData[9].Value = value;
                    NotifyPropertyChanged(L4x_PropertyName);
                }
            }
        }
        
        public override RoboData.RobotDef Clone()
        {
            // Rebuilds a robot_def from the current index, type, table address and axis numbers,
            // so the constructor recreates the same axes.
            robot_def data = new robot_def
            {
                address = Index,
                kinematic_number = RobotType,
                table_address = TableAddr,
                axes = AxisNumbers.ToArray()
            };

            // Null table data makes the constructor skip InitTableData; CopyFrom then brings over
            // the remaining state from this robot.
            var clone = new Robot5Axis(data, null, Context);
            clone.CopyFrom(this);
            return clone;
        }
    }
}
