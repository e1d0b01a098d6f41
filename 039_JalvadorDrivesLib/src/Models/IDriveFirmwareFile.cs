using System;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// A firmware image loaded by IDriveControl.DriveLoadFirmware, handed back to DriveSendFirmware;
	/// each control keeps its own implementation and releases it on Dispose.
	/// </summary>
	public interface IDriveFirmwareFile : IDisposable
	{
	}
}
