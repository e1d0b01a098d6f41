using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.robo_data;
using static Jalvador.PlugIns.RoboTool.RoboDataProvider;
using Localizable = Jalvador.PlugIns.RoboTool.Properties.Localizable;

namespace Jalvador.PlugIns.RoboTool
{
   /// <summary>
   /// The robot definitions as the older robot definitions editor (Page_RobotDefManager,
   /// RobotPropertyWindow, RoboDefModifier, the Panel_* pages) edits them: one
   /// <see cref="RobotDef"/> per kinematic group, with its TABLE parameters and its axes.
   /// </summary>
   public partial class RoboData
   {
      private RobotDef[] _robotDefs;

      /// <summary>
      /// One definition per robot slot, made from the runtime robots on first use.
      /// </summary>
      public RobotDef[] RobotDefs
      {
         get
         {
            if (_robotDefs == null)
            {
               _robotDefs = _robots.Select(r => RobotDef.CreateInstance(new robot_def
               {
                  address = r.Index,
                  kinematic_number = r.RobotType,
                  axes = r.IsDefined ? r.AxisNumbers.ToArray() : null
               }, null, this)).ToArray();
            }
            return _robotDefs;
         }
      }

      /// <summary>
      /// A robot definition: kinematic type, TABLE address and values, and its axes. Each
      /// kinematic type derives its own class, which knows its axes and TABLE layout.
      /// </summary>
      public abstract class RobotDef : NotifyPropertyChangedBase, IDataErrorInfo, IEquatable<RobotDef>
      {
         #region Member variables

         protected List<AxisBase> _axes = new List<AxisBase>(8);
         private RobotType _robotType;
         private int _tableAddr;
         private ValueWithExpression[] _tableData = new ValueWithExpression[0];
         private string _error;
         private DynamicData_t _dynamicData;

         #endregion // Member variables
         #region Constructors

         protected RobotDef(int index, RoboData context)
         {
            if (context == null)
            {
               throw new ArgumentNullException(nameof(context));
            }
            Index = index;
            Context = context;
         }

         /// <summary>
         /// Creates the definition class of the kinematic type. A type that has none here gives a
         /// <see cref="DummyRobot"/> of that type: the editor shows it as an unknown robot and
         /// never accepts it, so it neither writes nor deletes the controller's robot.
         /// </summary>
         public static RobotDef CreateInstance(robot_def data, string[] tableData, RoboData context)
         {
            switch (data.kinematic_number)
            {
               case RobotType.MECH_5_ROBOT:
                  return new Robot5Axis(data, tableData, context);
               default:
                  return new DummyRobot(data.address, context) { RobotType = data.kinematic_number };
            }
         }

         #endregion // Constructors
         #region Public properties

         public int Index { get; private set; }

         public RoboData Context { get; private set; }

         public bool IsDefined { get { return RobotType != 0; } }

         public RobotType RobotType
         {
            get { return _robotType; }
            set
            {
               if (_robotType != value)
               {
                  _robotType = value;
                  NotifyPropertyChanged("RobotType");
               }
            }
         }

         /// <summary>
         /// The first TABLE address of the robot's parameters.
         /// </summary>
         public int TableAddr
         {
            get { return _tableAddr; }
            set
            {
               if (_tableAddr != value)
               {
                  _tableAddr = value;
                  NotifyPropertyChanged("TableAddr");
               }
            }
         }

         /// <summary>
         /// The TABLE values from <see cref="TableAddr"/> on, as many as the kinematic type spans.
         /// </summary>
         public ValueWithExpression[] TableData
         {
            get
            {
               int span = GetRobotDefTableSpan(RobotType);
               if (_tableData.Length < span)
               {
                  int old = _tableData.Length;
                  Array.Resize(ref _tableData, span);
                  for (int i = old; i < span; i++)
                  {
                     _tableData[i] = new ValueWithExpression();
                  }
               }
               return _tableData;
            }
         }

         public IList<AxisBase> Axes { get { return _axes; } }

         public IEnumerable<int> AxisNumbers { get { return _axes.Select(a => a.MCAxis); } }

         public DynamicData_t DynamicData
         {
            get { return _dynamicData; }
            set
            {
               if (!ReferenceEquals(_dynamicData, value))
               {
                  _dynamicData = value;
                  NotifyPropertyChanged("DynamicData");
               }
            }
         }

         #endregion // Public properties
         #region TABLE data

         /// <summary>
         /// This build's own value: the TABLE span of a MECH_5_ROBOT as Robot5Axis lays it out (the
         /// lengths in entries 0 to 9, the six axes' edges per unit in entries 15 to 20); the robot
         /// static data gives none for that type.
         /// </summary>
         private const int Mech5RobotDefTableSpan = 21;

         protected static int GetRobotDefTableSpan(RobotType robotType)
         {
            return robotType == RobotType.MECH_5_ROBOT ? Mech5RobotDefTableSpan : RobotStaticData.GetRobotDefTableSpan(robotType);
         }

         protected void InitTableData(string[] tableData)
         {
            ValueWithExpression[] table = TableData;
            for (int i = 0; i < table.Length && i < tableData.Length; i++)
            {
               table[i].Value = tableData[i];
            }
         }

         /// <summary>
         /// Has the controller evaluate the TABLE values that are expressions.
         /// </summary>
         public void CalculateExpressions(ICommunicationsContext context)
         {
            foreach (ValueWithExpression value in TableData)
            {
               value.CalculateExpression(context);
            }
         }

         #endregion // TABLE data
         #region Axes, copy and compare

         public abstract AxisBase GetOrAddRobotAxis(int mcAxis);

         public abstract RobotDef Clone();

         /// <summary>
         /// Takes over type, TABLE address and values and a copy of each axis of src.
         /// </summary>
         public virtual void CopyFrom(RobotDef src)
         {
            RobotType = src.RobotType;
            TableAddr = src.TableAddr;
            ValueWithExpression[] table = TableData, srcTable = src.TableData;
            for (int i = 0; i < table.Length && i < srcTable.Length; i++)
            {
               table[i].Value = srcTable[i].Value;
            }
            _axes.Clear();
            foreach (AxisBase axis in src._axes)
            {
               _axes.Add(axis.Clone(this));
            }
            Error = src.Error;
         }

         public bool Equals(RobotDef other)
         {
            if (ReferenceEquals(this, other))
            {
               return true;
            }
            if (other == null || Index != other.Index || RobotType != other.RobotType || TableAddr != other.TableAddr)
            {
               return false;
            }
            return TableData.Select(v => v.Value).SequenceEqual(other.TableData.Select(v => v.Value))
               && AxisNumbers.SequenceEqual(other.AxisNumbers);
         }

         #endregion // Axes, copy and compare
         #region IDataErrorInfo

         public string Error
         {
            get { return _error; }
            protected set
            {
               if (_error != value)
               {
                  _error = value;
                  NotifyPropertyChanged("Error");
                  NotifyPropertyChanged("HasError");
               }
            }
         }

         public bool HasError { get { return !string.IsNullOrEmpty(_error); } }

         public virtual string this[string columnName]
         {
            get
            {
               if ((columnName == null || columnName == "TableAddr") && TableAddr < 0)
               {
                  return string.Format(SharedLibrary.Properties.Localizable.Str0MustBeGreaterOrEqualTo1, "TableAddr", 0);
               }
               return string.Empty;
            }
         }

         /// <summary>
         /// Checks the robot's own fields, then each axis; the first message found becomes
         /// <see cref="Error"/>.
         /// </summary>
         public virtual bool CheckValidity()
         {
            string error = this[null];
            foreach (AxisBase axis in _axes)
            {
               if (!axis.CheckValidity() && string.IsNullOrEmpty(error))
               {
                  error = axis.Error;
               }
            }
            Error = error;
            return !HasError;
         }

         #endregion // IDataErrorInfo

         /// <summary>
         /// The robot's active tool, frames and collision objects on the controller.
         /// </summary>
         public class DynamicData_t
         {
            public RobotDef Robot { get; private set; }
            public int ActiveToolId { get; private set; }
            public int ActiveObjectFrameId { get; private set; }
            public int ActiveRobotFrameId { get; private set; }

            public DynamicData_t(RobotDef robot, robot_def data)
            {
               Robot = robot;
               ActiveToolId = data?.active_tool_offset?.address ?? 0;
               ActiveObjectFrameId = data?.active_object_frame?.address ?? 0;
               ActiveRobotFrameId = data?.active_robot_frame?.address ?? 0;
            }
         }

         /// <summary>
         /// One axis of a robot: its place in the robot and the controller axis that drives it.
         /// </summary>
         public abstract class AxisBase : NotifyPropertyChangedBase, IDataErrorInfo
         {
            public const string EdgesPerMovementUnit_PropertyName = "EdgesPerMovementUnit";

            protected RobotDef _robot;
            private int _mcAxis = -1;
            private string _error;

            protected AxisBase(int index, RobotDef robot)
            {
               if (robot == null)
               {
                  throw new ArgumentNullException(null, Localizable.StrRobotCannotBeNull);
               }
               Index = index;
               _robot = robot;
            }

            public int Index { get; private set; }

            public RobotDef Robot { get { return _robot; } }

            public int MCAxis
            {
               get { return _mcAxis; }
               set
               {
                  if (_mcAxis != value)
                  {
                     _mcAxis = value;
                     NotifyPropertyChanged("MCAxis");
                  }
               }
            }

            /// <summary>
            /// Encoder edges per user unit of the axis, where the kinematic type keeps one.
            /// </summary>
            public virtual string EdgesPerMovementUnit { get { return null; } set { } }

            public virtual bool HasEdgesPerMovementUnit { get { return false; } }

            internal void CopyFrom(AxisBase src)
            {
               MCAxis = src.MCAxis;
            }

            public abstract AxisBase Clone(RobotDef owner);

            public string Error
            {
               get { return _error; }
               private set
               {
                  if (_error != value)
                  {
                     _error = value;
                     NotifyPropertyChanged("Error");
                     NotifyPropertyChanged("HasError");
                  }
               }
            }

            public bool HasError { get { return !string.IsNullOrEmpty(_error); } }

            public virtual string this[string columnName]
            {
               get
               {
                  if ((columnName == null || columnName == "MCAxis") && MCAxis < 0)
                  {
                     return Localizable.StrMCAxisNotValid;
                  }
                  return string.Empty;
               }
            }

            public bool CheckValidity()
            {
               Error = this[null];
               return !HasError;
            }
         }
      }
   }
}
