using Jalvador.BaseLib;
using static Jalvador.SharedLibrary.CancelableOperation;
using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// Implementation of Reset behaviour that doesn't return a completion object
	/// wait for the drive to turn off and back on again
	/// </summary>
	public class DriveResetBehaviourWaitOnOff : Singleton<DriveResetBehaviourWaitOnOff>, IDriveResetBehaviour
	{
		/// <summary>
		/// Holds no state, so one shared instance serves every drive.
		/// </summary>
		public DriveResetBehaviourWaitOnOff()
		{
		}
		public void Dispose()
		{
			// no-op
		}

		public IDisposable WaitForReset( Drive drive, IDriveControl driveControl, ICommunicationsContext context )
		{
			// The whole wait, the drive going off and coming back, is done by the drive control.
			return driveControl.DriveResetWaitOnOff( drive, context );
		}
	}
}
