using System.Runtime.CompilerServices;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>
	/// View-model of a robot's movement settings (<see cref="MovementSettingsPanel"/>): the
	/// Cartesian speed, acceleration and jerk limits, the jog and reduced speeds, as their
	/// controller parameters hold them.
	/// </summary>
	internal class MovementSettingsVM : BaseVM
	{
		public RobotDef Robot { get; private set; }

		public MovementSettingsVM(RobotDef r, BaseVM parent)
			: base(parent)
		{
			Robot = r;
			_nameMap.Add("MaxSpeed_Pos", r.MaxSpeed_Pos);
			_nameMap.Add("MaxAccel_Pos", r.MaxAccel_Pos);
			_nameMap.Add("MaxJerk_Pos", r.MaxJerk_Pos);
			_nameMap.Add("MaxSpeed_Ori", r.MaxSpeed_Ori);
			_nameMap.Add("MaxAccel_Ori", r.MaxAccel_Ori);
			_nameMap.Add("MaxJerk_Ori", r.MaxJerk_Ori);
			_nameMap.Add("MJogSpeed_Pos", r.MJogSpeed_Pos);
			_nameMap.Add("MJogAccel_Pos", r.MJogAccel_Pos);
			_nameMap.Add("MJogSpeed_Ori", r.MJogSpeed_Ori);
			_nameMap.Add("MJogAccel_Ori", r.MJogAccel_Ori);
			_nameMap.Add("MJogSpeedFactor", r.MJogSpeedFactor);
			_nameMap.Add("MJogAccelFactor", r.MJogAccelFactor);
			_nameMap.Add("MReducedSpeed_Pos", r.MReducedSpeed_Pos);
			_nameMap.Add("MReducedSpeed_Ori", r.MReducedSpeed_Ori);
		}

		public string MaxSpeed_Pos { get { return Robot.MaxSpeed_Pos.ValueAsString; } set { Set(Robot.MaxSpeed_Pos, value); } }
		public string MaxAccel_Pos { get { return Robot.MaxAccel_Pos.ValueAsString; } set { Set(Robot.MaxAccel_Pos, value); } }
		public string MaxJerk_Pos { get { return Robot.MaxJerk_Pos.ValueAsString; } set { Set(Robot.MaxJerk_Pos, value); } }
		public string MaxSpeed_Ori { get { return Robot.MaxSpeed_Ori.ValueAsString; } set { Set(Robot.MaxSpeed_Ori, value); } }
		public string MaxAccel_Ori { get { return Robot.MaxAccel_Ori.ValueAsString; } set { Set(Robot.MaxAccel_Ori, value); } }
		public string MaxJerk_Ori { get { return Robot.MaxJerk_Ori.ValueAsString; } set { Set(Robot.MaxJerk_Ori, value); } }
		public string MJogSpeed_Pos { get { return Robot.MJogSpeed_Pos.ValueAsString; } set { Set(Robot.MJogSpeed_Pos, value); } }
		public string MJogAccel_Pos { get { return Robot.MJogAccel_Pos.ValueAsString; } set { Set(Robot.MJogAccel_Pos, value); } }
		public string MJogSpeed_Ori { get { return Robot.MJogSpeed_Ori.ValueAsString; } set { Set(Robot.MJogSpeed_Ori, value); } }
		public string MJogAccel_Ori { get { return Robot.MJogAccel_Ori.ValueAsString; } set { Set(Robot.MJogAccel_Ori, value); } }
		public string MJogSpeedFactor { get { return Robot.MJogSpeedFactor.ValueAsString; } set { Set(Robot.MJogSpeedFactor, value); } }
		public string MJogAccelFactor { get { return Robot.MJogAccelFactor.ValueAsString; } set { Set(Robot.MJogAccelFactor, value); } }
		public string MReducedSpeed_Pos { get { return Robot.MReducedSpeed_Pos.ValueAsString; } set { Set(Robot.MReducedSpeed_Pos, value); } }
		public string MReducedSpeed_Ori { get { return Robot.MReducedSpeed_Ori.ValueAsString; } set { Set(Robot.MReducedSpeed_Ori, value); } }

		private void Set(ParameterField field, string value, [CallerMemberName] string propertyName = null)
		{
			if (field.ValueAsString != value)
			{
				field.ValueAsString = value;
				IsModified = true;
				NotifyPropertyChanged(propertyName);
				PropagateValidation(this, propertyName);
			}
		}
	}
}
