namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// Read-only snapshot of a module's status; INotifyPropertyChanged lets views follow status
	/// changes.
	/// </summary>
	public interface IModuleState  : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Password authorized
		/// </summary>
		bool IsHighAuthority { get; }

		/// <summary>
		/// Control word for parameter filter.
		/// </summary>
		int CurrentAccessMask { get;}

		/// <summary>
		/// True when the module is ready.
		/// </summary>
		bool IsReady { get; }

		/// <summary>
		/// True when the module is disabled.
		/// </summary>
		bool IsDisabled { get; }

		/// <summary>
		/// Servo-on flag as reported by the module.
		/// </summary>
		bool IsSON { get; }

		/// <summary>
		/// Current alarm code as an integer.
		/// </summary>
		int AlarmState { get; }

		/// <summary>
		/// True while a parameter restore is running.
		/// </summary>
		bool IsRestoringParameters { get; }

		/// <summary>
		/// True when the module reports that it needs a restart.
		/// </summary>
		bool NeedRestart { get;  }

		/// <summary>
		/// True while the module is connected.
		/// </summary>
		bool IsConnected { get; }

		/// <summary>
		/// True while the module is in bootstrap state.
		/// </summary>
		bool IsBootstrap {get;}
	}
}
