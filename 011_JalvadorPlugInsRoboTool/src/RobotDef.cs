/*
 * Models one robot definition for the RoboTool plug-in, together with its axes, and turns that
 * model back into controller code. RobotDef keeps the robot's index, table address, kinematic
 * type, world motion limits and eleven Kgio I/O assignments. Derived types load and generate the
 * type-specific table data. Instances are built from loaded data through CreateInstance, from an
 * index and type, or by copying. They are then adjusted by presets and written out through
 * GenerateBASCode. Each nested AxisBase holds per-axis parameters, jog inputs, compensation and
 * units. Edits to axes and parameters mark the shared Context as modified, and jog edits refresh
 * JogRelatedError.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.robo_data;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>
	/// Abstract base for one robot definition. Parameters registered against Context are later
	/// found by name through SetRegisteredParameterValue and CopyRegisteredParametersValues.
	/// </summary>
	public abstract class RobotDef : ParameterRegistry, IIOInUseEnumerable
	{
		#region Private fields 
		/// <summary>
		/// Axes in table order. The constructor fills this list one entry at a time, and each axis
		/// takes its position from the list's count at the moment it is created.
		/// </summary>
		protected List<AxisBase> _axes = new List<AxisBase>(8);
		private string _name;
		private bool _isFixedModel;
		private RobotType _robotType;
		#endregion Private fields

		#region Public properties
		public int Index { get; private set; }

		/// <summary>
		/// Address of the robot's table, written from and read back as a string by the constructor
		/// and CopyFrom.
		/// </summary>
		public ValueField_I TableAddr { get; } = new ValueField_I('[', 0, int.MaxValue, ')', int.MinValue);
		/// <summary>
		/// Looked up from RobotStaticData on every read, so it follows RobotType and is not stored.
		/// </summary>
		public int TableSpan { get { return RobotStaticData.GetRobotDefTableSpan(RobotType); } }

		/// <summary>
		/// Kgio assignments. A value of -1 means unassigned: HasRPSv2Data and EnumIoInUse treat
		/// only values of zero or more as set, and RemoveRPSv2Data resets every field to -1.
		/// </summary>
		public ValueField_I KgioKMI { get; } = new ValueField_I('[', 0, int.MaxValue, default, -1);
		public ValueField_I KgioKAI { get; } = new ValueField_I('[', 0, int.MaxValue, default, -1);
		public ValueField_I KgioESI { get; } = new ValueField_I('[', 0, int.MaxValue, default, -1);
		public ValueField_I KgioDMI { get; } = new ValueField_I('[', 0, int.MaxValue, default, -1);
		public ValueField_I KgioREI { get; } = new ValueField_I('[', 0, int.MaxValue, default, -1);
		public ValueField_I KgioSAI { get; } = new ValueField_I('[', 0, int.MaxValue, default, -1);
		public ValueField_I KgioDEI { get; } = new ValueField_I('[', 0, int.MaxValue, default, -1);
		public ValueField_I KgioMEI { get; } = new ValueField_I('[', 0, int.MaxValue, default, -1);
		public ValueField_I KgioMPO { get; } = new ValueField_I('[', 0, int.MaxValue, default, -1);
		public ValueField_I KgioREO { get; } = new ValueField_I('[', 0, int.MaxValue, default, -1);
		public ValueField_I KgioERO { get; } = new ValueField_I('[', 0, int.MaxValue, default, -1);
		#endregion Public properties

		#region Copied from SyncConfig
		/// <summary>
		/// World motion limits, stored under the quoted parameter names. They are registered in the
		/// constructor and matched by these names in ApplyPredefinedConfig.
		/// </summary>
		public ParameterField MaxSpeed_Pos { get; } = new ParameterField("WORLD_POS_MAX_SPEED", '(', 0, double.MaxValue);
		public ParameterField MaxSpeed_Ori { get; } = new ParameterField("WORLD_ORI_MAX_SPEED", '(', 0, double.MaxValue);
		public ParameterField MaxAccel_Pos { get; } = new ParameterField("WORLD_POS_MAX_ACC", '(', 0, double.MaxValue);
		public ParameterField MaxAccel_Ori { get; } = new ParameterField("WORLD_ORI_MAX_ACC", '(', 0, double.MaxValue);
		public ParameterField MaxJerk_Pos { get; } = new ParameterField("WORLD_POS_MAX_JERK", '(', 0, double.MaxValue);
		public ParameterField MaxJerk_Ori { get; } = new ParameterField("WORLD_ORI_MAX_JERK", '(', 0, double.MaxValue);
		public ParameterField MJogSpeed_Pos { get; } = new ParameterField("WORLD_POS_JOG_SPEED", '(', 0, 250, ']');
		public ParameterField MJogSpeed_Ori { get; } = new ParameterField("WORLD_ORI_JOG_SPEED", '(', 0, 50, ']');
		public ParameterField MJogSpeedFactor { get; } = new ParameterField("JOG_SPEED_FACTOR", '[', 0, 1, ']');
		public ParameterField MJogAccel_Pos { get; } = new ParameterField("WORLD_POS_JOG_ACC", '(', 0, 2_500, ']');
		public ParameterField MJogAccel_Ori { get; } = new ParameterField("WORLD_ORI_JOG_ACC", '(', 0, 500, ']');
		public ParameterField MJogAccelFactor { get; } = new ParameterField("JOG_ACC_FACTOR", '[', 0, 1, ']');
		public ParameterField MReducedSpeed_Pos { get; } = new ParameterField("WORLD_POS_REDUCED_SPEED", '(', 0, 250, ']');
		public ParameterField MReducedSpeed_Ori { get; } = new ParameterField("WORLD_ORI_REDUCED_SPEED", '(', 0, 50, ']');

		#endregion Copied from SyncConfig

		#region Props

		/// <summary>
		/// Raises a change notification only when the value actually differs.
		/// </summary>
		public string RobotName
		{
			get { return _name; }
			set
			{
				if (_name != value)
				{
					_name = value;
					NotifyPropertyChanged("RobotName");
				}
			}
		}

		public string RefModelName { get; protected set; }

		public bool IsFixedModel
		{
			get { return _isFixedModel; }
			set
			{
				if (_isFixedModel != value)
				{
					_isFixedModel = value;
					NotifyPropertyChanged("IsFixedModel");
				}
			}
		}
		#endregion Props

		/// <summary>
		/// Writes one table slot per axis, starting at startTableIndex and advancing by one for
		/// every axis. With a start of 10, the third axis writes slot 12. Invalid encoder counts or
		/// gear ratio clear the slot to an empty string. A valid axis that is not real leaves its
		/// slot untouched, although the index still advances. table_data must be long enough for
		/// every axis.
		/// </summary>
		protected void SetAxisEncoderCountsTableData(int startTableIndex, string[] table_data)
		{
			int tableIndex = startTableIndex;
			foreach (AxisBase axis in Axes)
			{
				var invalid_data = axis.EncoderCountsPerRevolution.HasError || !axis.GearRatio.IsValid;

				if (invalid_data)
				{
					table_data[tableIndex] = string.Empty;
				}
				else if (axis.IsRealAxis)
				{
					// Rotary axes pass the text "(2*PI)" as the fourth format argument. Prismatic
					// axes pass their millimetres per revolution instead.
					if (axis.AxisType == Lib3D.Model.Joint.JointType.Rotary)
						table_data[tableIndex] =
							string.Format(CultureInfo.InvariantCulture, RoboDataProviderN.Expression4Formatter, new object[]{
								axis.EncoderCountsPerRevolution.ToBAS, axis.GearRatio.Multiplier, axis.GearRatio.Divider, "(2*PI)" });
					else
						table_data[tableIndex] =
							string.Format(CultureInfo.InvariantCulture, RoboDataProviderN.Expression4Formatter, new object[]{
								axis.EncoderCountsPerRevolution.ToBAS, axis.GearRatio.Multiplier, axis.GearRatio.Divider, axis.MmPerRevolution.Value });
				}
				tableIndex++;
			}
		}

		#region Axes
		public IEnumerable<AxisBase> Axes { get { return _axes; } }
		public IEnumerable<int> AxisNumbers
		{
			get
			{
				foreach (var axis in Axes)
				{
					yield return axis.MCAxis;
				}
			}
		}
		/// <summary>
		/// Returns -1 when there are no axes; otherwise the first axis's MCAxis.
		/// </summary>
		public int FirstAxis 
		{
			get 
			{ 
				return Axes.Any() ? Axes.FirstOrDefault().MCAxis : -1; 
			}
		}
		#endregion Axes

		#region Robot kinematic

		public RobotType RobotType { get { return _robotType; } }

		#region Jogging 
		/// <summary>
		/// Returns the first jog problem found, or an empty string. Each real axis must have both
		/// jog inputs assigned and distinct. No jog input of a real axis may reuse one held by an
		/// earlier real axis. Messages name axes by MCAxis.
		/// </summary>
		public string JogRelatedError
		{
			get
			{
				var index = 0;
				foreach (var axis in Axes)
				{
					if (axis.IsRealAxis)
					{
						var fwd_io = axis.FwdJog.Input;
						var rev_io = axis.RevJog.Input;

						if (fwd_io < 0)
							return string.Format( Properties.Localizable.StrInputNotAssignedForFWD_JOGOnAxis_0_, axis.MCAxis);

						if (rev_io < 0)
							return string.Format(Properties.Localizable.StrInputNotAssignedForREV_JOGOnAxis_0_, axis.MCAxis);

						if (fwd_io == rev_io)
							return string.Format(Properties.Localizable.StrSameIOAssignedForFWD_JOGAndREV_JOGOnAxis_0_, axis.MCAxis);

						// index counts every axis walked so far, real or not, so Take(index)
						// yields exactly the axes before the current one.
						foreach (var prevAxis in Axes.Take(index))
						{
							if (!prevAxis.IsRealAxis)
								continue;
							{
								var prev_fwd = prevAxis.FwdJog.Input;
								var prev_rev = prevAxis.RevJog.Input;
								if (prev_fwd == fwd_io)
									return string.Format(Properties.Localizable.StrSameIOAssignedFor_0_OnAxis_1_And_2_OnAxis_3_,
										"FWD_JOG", prevAxis.MCAxis, "FWD_JOG", axis.MCAxis);

								if (prev_fwd == rev_io)
									return string.Format(Properties.Localizable.StrSameIOAssignedFor_0_OnAxis_1_And_2_OnAxis_3_,
										"FWD_JOG", prevAxis.MCAxis, "REV_JOG", axis.MCAxis);

								if (prev_rev == fwd_io)
									return string.Format(Properties.Localizable.StrSameIOAssignedFor_0_OnAxis_1_And_2_OnAxis_3_,
										"REV_JOG", prevAxis.MCAxis, "FWD_JOG", axis.MCAxis);

								if (prev_rev == rev_io)
									return string.Format(Properties.Localizable.StrSameIOAssignedFor_0_OnAxis_1_And_2_OnAxis_3_,
										"REV_JOG", prevAxis.MCAxis, "REV_JOG", axis.MCAxis);
							}
						}
					}

					index++;
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Raises only a change notification, so bound views re-read JogRelatedError; no check runs
		/// here.
		/// </summary>
		public void CheckJogValidity() 
		{
			NotifyPropertyChanged("JogRelatedError"); 
		}
		#endregion Jogging

		#endregion Robot kinematic 

		#region Initialization
		public ROBOT_DEFINITIONS_ContentModel Context { get; private set; }
		/// <summary>
		/// Private parameterless constructor chained by the public ones; it sets nothing.
		/// </summary>
		private RobotDef() { }
		/// <summary>
		/// Builds a robot from loaded data. The axes come first, then the derived LoadTableData,
		/// then parameter registration and values, then Kgio and names. LoadTableData is an
		/// abstract call made from this base constructor, so it runs before any derived constructor
		/// body.
		/// </summary>
		public RobotDef(RoboDataProviderN.RobotDefExt data, ROBOT_DEFINITIONS_ContentModel context)
			: this()
		{
			if (context == null) throw new ArgumentNullException("context");

			Context = context;

			Index = data.robot_index;

			TableAddr.ValueAsString = data.table_address;

            _robotType = data.kinematic_number;

			IController controller = MPSingletons.Controller;
			ControllerFW = controller.FirmwareVersion;
			RobotStaticData.GetRobotDefTableSpan(_robotType);

			if (data.axes_infos != null)
			{
				// Non-null axis data must contain exactly six entries, whatever the robot type, or
				// an ArgumentException is thrown. When the axis data is null, the robot has no
				// axes.
				if (data.axes_infos.Length != 6) throw new ArgumentException(Properties.Localizable.StrAxisCountDoesNotMatchTheRobotType);
				else
				{
					foreach (var axis_data in data.axes_infos)
					{
						// AddAxisFromData sees the list before this axis is added, so the axes get
						// indexes 0 to 5 in order.
						var axis = AddAxisFromData(axis_data);

						if (axis_data.param_values != null)
						{
							foreach (var param in axis_data.param_values)
							{
								// Names that are not registered on the axis are kept as user
								// parameters by AxisBase.SetParameter.
								axis.SetParameter(param.Key, param.Value);
							}
						}

						_axes.Add(axis);
					}
				}
			}

			LoadTableData( data.table_data );

			// Registration must come before the loop below, which sets values by parameter name.
			RegisterParameter(MReducedSpeed_Pos, Context);
			RegisterParameter(MaxSpeed_Pos, Context);
			RegisterParameter(MaxAccel_Pos, Context);
			RegisterParameter(MaxJerk_Pos, Context);
			RegisterParameter(MReducedSpeed_Ori, Context);
			RegisterParameter(MaxSpeed_Ori, Context);
			RegisterParameter(MaxAccel_Ori, Context);
			RegisterParameter(MaxJerk_Ori, Context);
			RegisterParameter(MJogSpeed_Pos, Context);
			RegisterParameter(MJogAccel_Pos, Context);
			RegisterParameter(MJogSpeed_Ori, Context);
			RegisterParameter(MJogAccel_Ori, Context);
			RegisterParameter(MJogSpeedFactor, Context);
			RegisterParameter(MJogAccelFactor, Context);

			if (data.param_values != null)
			{
				foreach (var param in data.param_values)
				{
					// The returned result is not checked here, unlike AxisBase.SetParameter.
					SetRegisteredParameterValue(param.Key, param.Value);
				}
			}

			if (data.kgio != null)
			{
				robot_def_io kgio_data = data.kgio;
				KgioKMI.Value = kgio_data.KMI;
				KgioKAI.Value = kgio_data.KAI;
				KgioESI.Value = kgio_data.ESI;
				KgioDMI.Value = kgio_data.DMI;
				KgioREI.Value = kgio_data.REI;
				KgioSAI.Value = kgio_data.SAI;
				KgioDEI.Value = kgio_data.DEI;
				KgioMEI.Value = kgio_data.MEI;
				KgioMPO.Value = kgio_data.MPO;
				KgioREO.Value = kgio_data.REO;
				KgioERO.Value = kgio_data.ERO;
				// Context is attached only after the loaded values have been written above.
				KgioKMI.ReportModified = Context;
				KgioKAI.ReportModified = Context;
				KgioESI.ReportModified = Context;
				KgioDMI.ReportModified = Context;
				KgioREI.ReportModified = Context;
				KgioSAI.ReportModified = Context;
				KgioDEI.ReportModified = Context;
				KgioMEI.ReportModified = Context;
				KgioMPO.ReportModified = Context;
				KgioREO.ReportModified = Context;
				KgioERO.ReportModified = Context;
			}

			// Empty names are normalised to null.
			RobotName = !string.IsNullOrEmpty(data.robot_name) ? data.robot_name : null;
			RefModelName = !string.IsNullOrEmpty(data.model_ref_name) ? data.model_ref_name : null;
		}

		/// <summary>
		/// Copy constructor. It takes everything from CopyFrom; Index and Context are not set by
		/// it.
		/// </summary>
		protected RobotDef(RobotDef other)
			: this()
		{
			CopyFrom(other);
		}

		public RobotDef(int index, RobotType type, ROBOT_DEFINITIONS_ContentModel context) : this()
		{
			if (context == null) throw new ArgumentNullException("context");
			Context = context;

			Index = index;
			_robotType = type;
		}

		/// <summary>
		/// Copies the type first, then the table data by round-tripping src.GenerateTableData
		/// through this instance's LoadTableData. Axis settings are copied pairwise only when both
		/// robots have the same number of axes; otherwise the axes are left unchanged. Index and
		/// Context are not copied.
		/// </summary>
		public virtual void CopyFrom(RobotDef src)
		{
			_robotType = src._robotType;
			TableAddr.ValueAsString = src.TableAddr.ValueAsString;
			LoadTableData(src.GenerateTableData());

			CopyRegisteredParametersValues(src);
			if (_axes.Count() == src._axes.Count)
			{
				var iter = _axes.GetEnumerator();
				var src_iter = src._axes.GetEnumerator();
				while (iter.MoveNext() && src_iter.MoveNext())
					iter.Current.CopyFrom(src_iter.Current);
			}

			KgioKMI.Value = src.KgioKMI.Value;
			KgioKAI.Value = src.KgioKAI.Value;
			KgioESI.Value = src.KgioESI.Value;
			KgioDMI.Value = src.KgioDMI.Value;
			KgioREI.Value = src.KgioREI.Value;
			KgioSAI.Value = src.KgioSAI.Value;
			KgioDEI.Value = src.KgioDEI.Value;
			KgioMEI.Value = src.KgioMEI.Value;
			KgioMPO.Value = src.KgioMPO.Value;
			KgioREO.Value = src.KgioREO.Value;
			KgioERO.Value = src.KgioERO.Value;
			IsFixedModel = src.IsFixedModel;
			RefModelName = src.RefModelName;
			RobotName = src.RobotName;
		}

		/// <summary>
		/// Returns null for an unknown kinematic number. Otherwise it calls the factory registered
		/// for that type, which picks the concrete subclass.
		/// </summary>
		public static RobotDef CreateInstance(RoboDataProviderN.RobotDefExt data, ROBOT_DEFINITIONS_ContentModel context)
		{
			RobotDef result = null;
			if (RobotStaticData.IsKnownRobotType(data.kinematic_number))
			{
				result = RobotStaticData.GetRobotDefFactory(data.kinematic_number)(data, context);
			}
			return result;
		}


		/// <summary>
		/// Uses the current axis count as the new axis's index. Subclasses may override this to
		/// build a different AxisBase type.
		/// </summary>
		internal virtual AxisBase AddAxisFromData(RoboDataProviderN.RobotDefExt.axis_info data)
		{
			return new AxisBase(Axes.Count(), data, this);
		}


		/// <summary>
		/// A RobotType whose integer value is 0 counts as undefined.
		/// </summary>
		public bool IsDefined { get { return (int)RobotType != 0; } }

		#endregion Initialization

		/// <summary>Applies predefined set of configuration parameters</summary>
		public virtual void ApplyPredefinedConfig(RoboPreset config)
		{
			var robotName= config.GetValue("Name");
			if (null != robotName)
				RobotName = robotName;

			// Always overwritten, so a preset with no "Model.Ref" sets RefModelName to null. Name,
			// by contrast, is changed only when the preset has one.
			RefModelName = config.GetValue("Model.Ref");

			var movement= config.FindNode("Movement");
			if (null != movement)
			{
				string val;
				// Each limit is looked up by its own parameter name under "Movement" and changed
				// only when the preset holds that key.
				if (null != (val = movement.GetValue(MaxSpeed_Pos.Name))) MaxSpeed_Pos.ValueAsString = val;
				if (null != (val = movement.GetValue(MaxSpeed_Ori.Name))) MaxSpeed_Ori.ValueAsString = val;
				if (null != (val = movement.GetValue(MaxAccel_Pos.Name))) MaxAccel_Pos.ValueAsString = val;
				if (null != (val = movement.GetValue(MaxAccel_Ori.Name))) MaxAccel_Ori.ValueAsString = val;
				if (null != (val = movement.GetValue(MaxJerk_Pos.Name))) MaxJerk_Pos.ValueAsString = val;
				if (null != (val = movement.GetValue(MaxJerk_Ori.Name))) MaxJerk_Ori.ValueAsString = val;
				if (null != (val = movement.GetValue(MJogSpeed_Pos.Name))) MJogSpeed_Pos.ValueAsString = val;
				if (null != (val = movement.GetValue(MJogSpeed_Ori.Name))) MJogSpeed_Ori.ValueAsString = val;
				if (null != (val = movement.GetValue(MJogSpeedFactor.Name))) MJogSpeedFactor.ValueAsString = val;
				if (null != (val = movement.GetValue(MJogAccel_Pos.Name))) MJogAccel_Pos.ValueAsString = val;
				if (null != (val = movement.GetValue(MJogAccel_Ori.Name))) MJogAccel_Ori.ValueAsString = val;
				if (null != (val = movement.GetValue(MJogAccelFactor.Name))) MJogAccelFactor.ValueAsString = val;
				if (null != (val = movement.GetValue(MReducedSpeed_Pos.Name))) MReducedSpeed_Pos.ValueAsString = val;
				if (null != (val = movement.GetValue(MReducedSpeed_Ori.Name))) MReducedSpeed_Ori.ValueAsString = val;
			}

			// Each axis then reads its own "axisN" node from the same preset.
			foreach (var ax in _axes)
			{
				ax.ApplyPredefinedConfig(config);
			}

		}

		#region IO in use
		/// <summary>
		/// Reports each jog input of zero or more as an input, reverse before forward, with the
		/// axis's position, MCAxis and this robot's Index. Kgio fields are reported only when
		/// rps2Enabled is true. MPO, REO and ERO are reported as outputs, and the rest as inputs.
		/// </summary>
		public void EnumIoInUse(EnumIoHandlerDelegate handler, bool rps2Enabled)
		{
			foreach (var axis in Axes)
			{
				if (axis.RevJog.Input >= 0)
					handler(axis.RevJog.Input, true, axis.Index, axis.MCAxis, Index, IOUsage.RevJog);
				if (axis.FwdJog.Input >= 0)
					handler(axis.FwdJog.Input, true, axis.Index, axis.MCAxis, Index, IOUsage.FwdJog);
			}

			if (!rps2Enabled)
				return;

			ReportKgioInUse(handler, KgioKMI, true, IOUsage.Kgio_KMI);
			ReportKgioInUse(handler, KgioKAI, true, IOUsage.Kgio_KAI);
			ReportKgioInUse(handler, KgioESI, true, IOUsage.Kgio_ESI);
			ReportKgioInUse(handler, KgioDMI, true, IOUsage.Kgio_DMI);
			ReportKgioInUse(handler, KgioREI, true, IOUsage.Kgio_REI);
			ReportKgioInUse(handler, KgioSAI, true, IOUsage.Kgio_SAI);
			ReportKgioInUse(handler, KgioDEI, true, IOUsage.Kgio_DEI);
			ReportKgioInUse(handler, KgioMEI, true, IOUsage.Kgio_MEI);
			ReportKgioInUse(handler, KgioMPO, false, IOUsage.Kgio_MPO);
			ReportKgioInUse(handler, KgioREO, false, IOUsage.Kgio_REO);
			ReportKgioInUse(handler, KgioERO, false, IOUsage.Kgio_ERO);
		}

		/// <summary>
		/// Kgio usage has no axis, so -1 is passed for both axis arguments. Unassigned fields
		/// (below zero) are skipped.
		/// </summary>
		private void ReportKgioInUse(EnumIoHandlerDelegate handler, ValueField_I field, bool isInput, IOUsage usage)
		{
			if (field.Value >= 0)
				handler(field.Value, isInput, -1, -1, Index, usage);
		}
		#endregion IO in use

		#region RPS v2.0
		public double ControllerFW { get; private set; }

		/// <summary>
		/// True when at least one Kgio field is assigned, meaning its value is zero or more.
		/// </summary>
		public bool HasRPSv2Data()
		{
			return KgioKMI.Value >= 0 || KgioKAI.Value >= 0 || KgioESI.Value >= 0 ||
				   KgioDMI.Value >= 0 || KgioREI.Value >= 0 || KgioSAI.Value >= 0 ||
				   KgioDEI.Value >= 0 || KgioMEI.Value >= 0 ||
				   KgioMPO.Value >= 0 || KgioREO.Value >= 0 || KgioERO.Value >= 0;
		}

		public void RemoveRPSv2Data()
		{
			KgioKMI.Value = -1;
			KgioKAI.Value = -1;
			KgioESI.Value = -1;
			KgioDMI.Value = -1;
			KgioREI.Value = -1;
			KgioSAI.Value = -1;
			KgioDEI.Value = -1;
			KgioMEI.Value = -1;
			KgioMPO.Value = -1;
			KgioREO.Value = -1;
			KgioERO.Value = -1;
		}


		#endregion RPS v2.0

		#region Data loading, Saving
		public abstract void LoadTableData(string[] table_data);
		public abstract string[] GenerateTableData();
		public abstract IEnumerable<ToolOrientation> SupportedToolOrientations { get; }

		/// <summary>
		/// Reads the RPS2 enabled and supported flags from RoboDataService and passes them with
		/// this robot to RoboDataProviderN.WriteRobotDef, which appends to output.
		/// </summary>
		public virtual void GenerateBASCode(StringBuilder output)
		{
			var rps2_enabled = RoboDataService.GetSingleton().IsRPS2_Enabled;
			var rps2_supported = RoboDataService.GetRPS2_Supported();

			RoboDataProviderN.WriteRobotDef(this, rps2_supported, rps2_enabled, output);
		}
		#endregion Data loading, Saving 

		#region AxisBase

		[System.Diagnostics.DebuggerDisplay("Axis[{Index}]={MCAxis}")]
		public class AxisBase : ParameterRegistry
		{
			private bool _hasCompensation;
			private JogInput _fwdJog;
			private JogInput _revJog;
			private int _index;
			private int _mcAxis;

			protected RobotDef _robot;

			#region Props
            public bool HasCompensation
            {
                get { return _hasCompensation; }
                set
                {
                    if (value != _hasCompensation)
                    {
                        _hasCompensation = value;
                        NotifyPropertyChanged("HasCompensation");
                    }
                }
            }

			/// <summary>
			/// -1 means no master axis; the loading constructor sets compensation only when the
			/// loaded master axis is zero or more.
			/// </summary>
			public int CompensationMasterAxis
			{
				get { return _compensation_master_axis; }
				set
				{
					if (value != _compensation_master_axis)
					{
						_compensation_master_axis = value;
						NotifyPropertyChanged("CompensationMasterAxis");
					}
				}
			}

			public ParameterField MaxSpeed { get; } = new ParameterField("AXIS_MAX_SPEED", '(', 0, double.MaxValue);
			public ParameterField MaxAccel { get; } = new ParameterField("AXIS_MAX_ACC", '(', 0, double.MaxValue);
			public ParameterField MaxJerk { get; } = new ParameterField("AXIS_MAX_JERK", '(', 0, double.MaxValue);
			public ParameterField MaxTorque { get; } = new ParameterField("AXIS_MAX_TORQUE", '(', 0, double.MaxValue);
			public ParameterField JogSpeed { get; } = new ParameterField("AXIS_MAX_JOG_SPEED", '(', 0, double.MaxValue);
			public ParameterField JogAccel { get; } = new ParameterField("AXIS_MAX_JOG_ACC", '(', 0, double.MaxValue);
			public ParameterField ForwardLimit { get; } = new ParameterField("AXIS_FS_LIMIT", '[', 0, double.MaxValue);
			public ParameterField ReverseLimit { get; } = new ParameterField("AXIS_RS_LIMIT", default, double.MinValue, 0, ']');

			public ParameterField_DirectionInvert DirectionInvert { get; } = new ParameterField_DirectionInvert();

			public ParameterField FollowingErrorLimit { get; } = new ParameterField("FE_LIMIT", "DRIVE_FE_LIMIT", '(', 0, double.MaxValue);
			/// <summary>
			/// Encoder counts, gear ratio and mm per revolution make up the AXIS_UNITS expression.
			/// They are set through ParameterField_AXIS_UNITS and read by
			/// SetAxisEncoderCountsTableData.
			/// </summary>
			public ValueField_EncoderCountsPerRevolution EncoderCountsPerRevolution { get; } = new ValueField_EncoderCountsPerRevolution();
			public ValueField_D_NonZero MmPerRevolution { get; } = new ValueField_D_NonZero(default, double.MinValue, double.MaxValue, default);
			public ValueField_L HomePosition { get; } = new ValueField_L(default, long.MinValue, long.MaxValue, default, "RPS_KERNEL_V2");
			public Ratio GearRatio { get; } = new Ratio(1, 1);

			private int _compensation_master_axis = -1;
			public Ratio CompensationRatio { get; } = new Ratio(1, 1);

			public JogInput FwdJog { get { return _fwdJog; } }
			public JogInput RevJog { get { return _revJog; } }
			/// <summary>
			/// Writes forward jog settings, then reverse, passing true and false respectively to
			/// AppendJogParamToBAS.
			/// </summary>
			public void AppendJogInfoToBAS(StringBuilder sb)
			{
				_fwdJog.AppendJogParamToBAS(sb, true);
				_revJog.AppendJogParamToBAS(sb, false);
			}

			/// <summary>
			/// Position of the axis within its robot, as used for the preset node "axis" + Index
			/// and for JogError messages.
			/// </summary>
			public int Index { get { return _index; } set { if (value != _index) { _index = value; NotifyPropertyChanged("Index"); } } }
			public Lib3D.Model.Joint.JointType AxisType { get; private set; }
			public bool IsRealAxis { get; private set; }

			private ObservableCollection<AxisParam> _userParameters = new ObservableCollection<AxisParam>();

			public int MCAxis
			{
				get { return _mcAxis; }
				set { if (value != _mcAxis) { _mcAxis = value; NotifyPropertyChanged("MCAxis"); } }
			}
			public RobotDef Robot { get { return _robot; } }
			#endregion Props

			#region Init

			/// <summary>
			/// Type and real-axis flag come from RobotStaticData for the robot's type at this
			/// index. The robot's RobotType must therefore already be set, as the RobotDef
			/// constructor ensures.
			/// </summary>
			public AxisBase(int index, RoboDataProviderN.RobotDefExt.axis_info data, RobotDef robot)
			{
				if (robot == null) throw new ArgumentNullException(null, Properties.Localizable.StrRobotCannotBeNull);
				_robot = robot;

				_index = index;
				_mcAxis = data.mc_axis;

				AxisType = RobotStaticData.GetAxisType(_robot.RobotType, index) == RoboData.AxisType.Rotary ? Lib3D.Model.Joint.JointType.Rotary : Lib3D.Model.Joint.JointType.Prismatic;
				IsRealAxis = RobotStaticData.IsRealAxis(_robot.RobotType, index);

				_fwdJog = new JogInput();
				_revJog = new JogInput();

				if (data.fwd_jog != null)
				{
					FwdJog.Input = data.fwd_jog.Input;
					FwdJog.Invert = data.fwd_jog.Invert;
				}

				if (data.rev_jog != null)
				{
					RevJog.Input = data.rev_jog.Input;
					RevJog.Invert = data.rev_jog.Invert;
				}
				// Handlers are attached after the loaded jog values are written, so loading
				// neither marks Context modified nor triggers jog revalidation.
				FwdJog.PropertyChanged += OnJogPropertyChanged;
				RevJog.PropertyChanged += OnJogPropertyChanged;

				// Compensation is turned on only for a master axis of zero or more, and then the
				// ratio is taken too.
				if (data.compensation_ratio_master_axis >= 0)
				{
					_hasCompensation = true;
					_compensation_master_axis = data.compensation_ratio_master_axis;

					CompensationRatio.Divider = data.compensation_ratio_divider;
					CompensationRatio.Multiplier = data.compensation_ratio_multiplier;
				}
				HomePosition.Value = data.home_position;

				InitParameters(robot);
			}

			/// <summary>
			/// This overload does not set AxisType or MCAxis; Clone fills them in through CopyFrom.
			/// IsRealAxis is taken from the isRealAxis argument.
			/// </summary>
			protected AxisBase(int index, RobotDef robot, bool isRеalAxis)
			{
				if (robot == null) throw new ArgumentNullException(null, Properties.Localizable.StrRobotCannotBeNull);
				_index = index;
				_robot = robot;
				IsRealAxis = isRеalAxis;

				_fwdJog = new JogInput();
				_revJog = new JogInput();

				FwdJog.PropertyChanged += OnJogPropertyChanged;
				RevJog.PropertyChanged += OnJogPropertyChanged;

				InitParameters(robot);
			}

			/// <summary>
			/// Copies the settings into this axis but keeps its own Index, owner and IsRealAxis.
			/// User parameters are cloned, not shared. Clearing and refilling them raises
			/// CollectionChanged, which marks the owner's Context modified. Jog copies may do the
			/// same through OnJogPropertyChanged.
			/// </summary>
			internal void CopyFrom(AxisBase src)
			{
				MCAxis = src.MCAxis;
				FwdJog.CopyFrom(src.FwdJog);
				RevJog.CopyFrom(src.RevJog);

				HasCompensation = src.HasCompensation;
				CompensationMasterAxis = src.CompensationMasterAxis;
				CompensationRatio.CopyFrom(src.CompensationRatio);
				AxisType = src.AxisType;
				DirectionInvert.Value = src.DirectionInvert.Value;
				EncoderCountsPerRevolution.ValueAsString = src.EncoderCountsPerRevolution.ValueAsString;
				GearRatio.CopyFrom(src.GearRatio);
				HomePosition.CopyValueFrom(src.HomePosition);
				_userParameters.Clear();
				foreach (var param in src.UserParameters)
					_userParameters.Add(param.Clone());

				CopyRegisteredParametersValues(src);
			}

			/// <summary>
			/// Registers AXIS_UNITS, the limits, DirectionInvert, the following-error limit and
			/// VP_MODE with value 5, all against the robot's Context. Any change to the
			/// user-parameter list then marks Context modified.
			/// </summary>
			private void InitParameters(RobotDef robot)
			{
				RegisterParameter(new ParameterField_AXIS_UNITS(this, '[', 100d, double.MaxValue, default), robot.Context);

				RegisterParameter(MaxSpeed, robot.Context);
				RegisterParameter(MaxAccel, robot.Context);
				RegisterParameter(MaxJerk, robot.Context);

				RegisterParameter(JogSpeed, robot.Context);
				RegisterParameter(JogAccel, robot.Context);

				RegisterParameter(MaxTorque, robot.Context);

				RegisterParameter(ForwardLimit, robot.Context);
				RegisterParameter(ReverseLimit, robot.Context);
				RegisterParameter(DirectionInvert, robot.Context);

				RegisterParameter(FollowingErrorLimit, robot.Context);

				var smoothStop = new ParameterField("VP_MODE", default, 0, 0) { Value = 5 };
				RegisterParameter(smoothStop, robot.Context);

				_userParameters.CollectionChanged += (break_point_designeror, e) =>
					{
						_robot.Context.IsModified = true;
					};
			}

			/// <summary>
			/// A jog input or invert change refreshes the robot-wide JogRelatedError and marks the
			/// definition modified.
			/// </summary>
			private void OnJogPropertyChanged(object sender, EventArgs e)
			{
				_robot.CheckJogValidity();
				_robot.Context.IsModified = true;
			}

			/// <summary>
			/// Only real axes can report an error: a missing forward input first, then a missing
			/// reverse one. Unlike JogRelatedError, messages name the axis by Index rather than
			/// MCAxis.
			/// </summary>
			public string JogError
			{
				get
				{
					if (_fwdJog.Input < 0 && IsRealAxis)
						return string.Format(Properties.Localizable.StrSelectForwardJogInputForAxis_0_, Index);
					if (_revJog.Input < 0 && IsRealAxis)
						return string.Format(Properties.Localizable.StrSelectReverseJogInputForAxis_0_, Index);
					return string.Empty;
				}
			}

			public ObservableCollection<AxisParam> UserParameters { get { return _userParameters; } }

			/// <summary>
			/// Builds a new axis for owner with the same Index and real-axis flag, then fills the
			/// rest through CopyFrom.
			/// </summary>
			public AxisBase Clone(RobotDef owner)
			{
				var clone = new AxisBase(Index, owner, IsRealAxis);
				clone.CopyFrom(this);
				return clone;
			}

			#region User defined parameters

			/// <summary>
			/// A registered name sets that parameter. Any other name is appended as a new user
			/// parameter, so repeating an unknown name adds a second entry.
			/// </summary>
			public virtual void SetParameter(string name, string value)
			{
				if (!SetRegisteredParameterValue(name, value))
				{
					var new_param = new AxisParam(name, value, Robot.Context);
					_userParameters.Add(new_param);
				}
			}

			#endregion User defined parameters

			#region

			/// <summary>
			/// Reads the node "axis" + _index, for example "axis0". Each setting changes only when
			/// its key is present and parses.
			/// </summary>
			public virtual void ApplyPredefinedConfig(RoboPreset config)
			{
				var axis = config.FindNode("axis" + _index);
				if (null != axis)
				{
					string value;
					if (null != (value = axis.GetValue("MovementType")))
					{
						// "LINEAR", compared case-insensitively, gives Prismatic. Any other
						// present value gives Rotary.
						AxisType = value.Equals("LINEAR", StringComparison.OrdinalIgnoreCase)
							? Lib3D.Model.Joint.JointType.Prismatic
							: Lib3D.Model.Joint.JointType.Rotary;
					}
					if (null != (value = axis.GetValue("EncoderCountPerRev")))
					{
						EncoderCountsPerRevolution.ValueAsString = value;
					}

					if (null != (value = axis.GetValue("GearRatio")))
					{
						long axis_unit_mult = 1, axis_unit_div = 1;
						if (RoboPreset.ParseGearRatio(value, out axis_unit_mult, out axis_unit_div))
						{
							GearRatio.Multiplier = axis_unit_mult;
							GearRatio.Divider = axis_unit_div;
						}
					}

					double val;
					if (axis.GetValueD("MmPerRevolution", out val)) MmPerRevolution.Value = val;

					var pc /* parasitic compensation*/ = axis.FindNode("ParasiticCompensation");
					if (null != pc)
					{
						bool bool_val;
						if (RoboPreset.StrValueToBoolean(pc.Value, out bool_val)) HasCompensation = bool_val;

						int int_val;
						if (pc.GetValueI("MasterAxis", out int_val)) CompensationMasterAxis = int_val;
						long ratio_mult = 1, ratio_div = 1;
						if (RoboPreset.ParseGearRatio(pc.GetValue("Ratio"), out ratio_mult, out ratio_div))
						{
							CompensationRatio.Multiplier = ratio_mult;
							CompensationRatio.Divider = ratio_div;
						}
					}

					var param = axis.FindNode("param");
					if (null != param)
					{
						foreach (var param_id in param)
						{
							// Parameter names are upper-cased before matching. AXIS_MODE goes to
							// DirectionInvert when its child value "16" parses. Other names with
							// blank values are skipped.
							var name = param_id.Key.ToUpper();
							var val2 = 0d;
							if (name == "AXIS_MODE" && param_id.Value.GetValueD("16", out val2))
							{
								DirectionInvert.Value = val2;
							}
							else
							{
								if (!String.IsNullOrWhiteSpace(param_id.Value.Value))
									SetParameter(name, param_id.Value.Value);
							}
						}
					}

					var io = axis.FindNode("io");
					if (null != io)
					{
						bool bool_val;
						int int_val;
						// Jog inputs and inverts are set through the properties, so each change
						// here triggers OnJogPropertyChanged.
						if (io.GetValueI("FWD_JOG", out int_val)) FwdJog.Input = int_val;
						if (RoboPreset.StrValueToBoolean(io.GetValue("FWD_JOG.Invert"), out bool_val)) FwdJog.Invert = bool_val;
						if (io.GetValueI("REV_JOG", out int_val)) RevJog.Input = int_val;
						if (RoboPreset.StrValueToBoolean(io.GetValue("REV_JOG.Invert"), out bool_val)) RevJog.Invert = bool_val;
					}
					int home;
					if (axis.GetValueI("HOMEPOS", out home)) HomePosition.Value = home;
				}
			}

			#endregion

			#region  Nested getsArgsTable classes
			[System.Diagnostics.DebuggerDisplay("N={Name}, V={_value}, E={_expression}")]
			public class AxisParam : ValueWithExpression, IEquatable<AxisParam>
			{
				private IModified _reportMedified;
				public string Name { get; private set; }

				public AxisParam(string name, string value, IModified reportMedified)
					:
					base(value)
				{
					Name = name;
					Value = value;
					_reportMedified = reportMedified;
				}

				/// <summary>
				/// Copy constructor used by Clone. It shares the same modification target as the
				/// source.
				/// </summary>
				public AxisParam(AxisParam other)
					:
					base(other)
				{
					Name = other.Name;
					_reportMedified = other._reportMedified;
				}

				public AxisParam Clone()
				{
					return new AxisParam(this);
				}

				/// <summary>
				/// Produces "Name=Value". The axis argument does not appear in the result.
				/// </summary>
				public string ToBASCommand(int axis)
				{
					return string.Format("{0}={1}", Name, Value);
				}

				/// <summary>
				/// Equal only when the base value comparison holds and the names match.
				/// </summary>
				public bool Equals(AxisParam other)
				{
					return base.Equals(other) && Name == other.Name;
				}

				/// <summary>
				/// Of all property changes, only a change to Value marks the target modified.
				/// </summary>
				protected override void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
				{
					base.NotifyPropertyChanged(propertyName);
					if (propertyName == "Value" && _reportMedified != null) _reportMedified.IsModified = true;
				}
			}

			/// <summary>
			/// AXIS_UNITS parameter that keeps no value of its own. It spreads a parsed expression
			/// into the owning axis's encoder counts, gear ratio and mm per revolution, and
			/// rebuilds the expression from them on output.
			/// </summary>
			private class ParameterField_AXIS_UNITS : ParameterField
			{
				private AxisBase _owner;

				public ParameterField_AXIS_UNITS(AxisBase owner, char minLimitType, double minValue, double maxValue, char maxLimitType)
					: base("AXIS_UNITS", minLimitType, minValue, maxValue, maxLimitType)
				{
					_owner = owner;
				}

				/// <summary>
				/// On a successful parse, millimetres per revolution are applied only to prismatic
				/// axes. On failure, encoder counts and mm per revolution are cleared and both gear
				/// ratio parts are set to 0, which SetAxisEncoderCountsTableData then treats as
				/// invalid.
				/// </summary>
				protected override void SetValueFromString( string value )
				{
					long mult, div;
					string ec_rev, mm_rev;

                    if (RoboDataProviderN.Parse_AXIS_UNITS_Expression( value, out ec_rev, out mult, out div, out mm_rev ))
					{
                        _owner.EncoderCountsPerRevolution.ValueAsString = ec_rev;
						_owner.GearRatio.Multiplier = mult;
						_owner.GearRatio.Divider = div;
						if (_owner.AxisType == Lib3D.Model.Joint.JointType.Prismatic)
							_owner.MmPerRevolution.ValueAsString = mm_rev;
					}
					else
					{
						_owner.EncoderCountsPerRevolution.ValueAsString = string.Empty;
						_owner.GearRatio.Multiplier = 0;
						_owner.GearRatio.Divider = 0;
						_owner.MmPerRevolution.ValueAsString = string.Empty;
					}
				}

				public override void CopyValueFrom(ParameterField other)
				{
					// Throws ApplicationException unless other has the same name and is also an
					// AXIS_UNITS field.
					if (Name != other.Name || !(other is ParameterField_AXIS_UNITS))
						throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrParameterNameMismatch);

					var typed_other = (ParameterField_AXIS_UNITS)other;
					_owner.EncoderCountsPerRevolution.ValueAsString = typed_other._owner.EncoderCountsPerRevolution.ValueAsString;
					_owner.GearRatio.Multiplier = typed_other._owner.GearRatio.Multiplier;
					_owner.GearRatio.Divider = typed_other._owner.GearRatio.Divider;

					base.ValueAsString = ((IValueField)other).ValueAsString;

				}

				/// <summary>
				/// Writes "AXIS_UNITS = " followed by the four-part expression and a newline.
				/// Rotary axes use "360" as the last part. Prismatic axes use mm per revolution, or
				/// 0 when that value has an error.
				/// </summary>
				public override void AddBASCommand(StringBuilder output)
				{
					output.Append(Name);
					output.Append(" = ");
					if (_owner.AxisType == Lib3D.Model.Joint.JointType.Rotary)
					{
						output.AppendFormat(RoboDataProviderN.Expression4Formatter,
							_owner.EncoderCountsPerRevolution.ToBAS,
							_owner.GearRatio.Multiplier,
							_owner.GearRatio.Divider,
							"360");
					}
					else
					{
						output.AppendFormat(RoboDataProviderN.Expression4Formatter,
							_owner.EncoderCountsPerRevolution.ToBAS,
							_owner.GearRatio.Multiplier,
							_owner.GearRatio.Divider,
							_owner.MmPerRevolution.HasError ? 0d : _owner.MmPerRevolution.Value);
					}
					output.AppendLine();
				}
			}
			#endregion Nested getsArgsTable classes
			#endregion AxisBase
		}
		#endregion AxisBase  
	}
}
