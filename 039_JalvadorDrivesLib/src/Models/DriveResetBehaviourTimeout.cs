using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.CancelableOperation;
using System;
using System.Threading;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// Implementation of Reset behaviour that doesn't return a completion object	
	/// wait a fixed time for the drive to reboot
	/// </summary>
	public class DriveResetBehaviourTimeout : IDriveResetBehaviour
	{
		private uint _milliseconds;

		public DriveResetBehaviourTimeout(uint milliseconds)
		{
			_milliseconds = milliseconds;
		}

		#region IDisposable Members

		public void Dispose()
		{
			// no-op
		}

		#endregion	

		public IDisposable WaitForReset( Drive drive, IDriveControl driveControl, ICommunicationsContext context )
		{
			Progress.LogMessage( string.Format( Localizable.StrWaitingForDrive_0_1_ToReboot_, drive.ProductName, drive.DataLink.ConnectionInfo ) );
			// wait for the configured time, checking for cancellation
			// with the communications context every 100 milliseconds
			uint time = _milliseconds;
			for(uint t = 0; t < time; t += 100)
			{
				// allow cancels
				context.CheckForCancelAndThrow();
				Thread.Sleep( 100 );
			}
			// No completion object; returning means the fixed time has passed.
			return null;
		}
	}
}
