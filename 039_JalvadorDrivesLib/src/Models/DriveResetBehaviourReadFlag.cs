using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// Implementation of Reset behaviour that uses a drive flag
	/// to detect when the drive has reset
	/// </summary>
	public class DriveResetBehaviourReadFlag : IDriveResetBehaviour
	{
		private DriveValue _flag;
		public DriveResetBehaviourReadFlag( DriveValue flag)
		{
			// This object owns the flag and disposes it, so the flag must not be shared with other
			// users.
			_flag = flag;
		}
		public void Dispose()
		{
			if(_flag != null)
			{
				_flag.Dispose();
				_flag = null;
			}
		}

		public IDisposable WaitForReset( Drive drive, IDriveControl driveControl, ICommunicationsContext context )
		{
			// The drive control watches the flag to decide when the reset has finished.
			return driveControl.DriveResetReadFlag( drive, _flag, context );
		}
	}
}
