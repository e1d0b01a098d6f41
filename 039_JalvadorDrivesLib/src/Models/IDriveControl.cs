using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// Per-drive control operations; every member takes the Drive it acts on, so one implementation
	/// can serve several drives at once.
	/// </summary>
	public interface IDriveControl
	{
		/// <summary>
		/// Returns the address the drive was given in Initialize.
		/// </summary>
		uint Address(Drive drive);

		/// <summary>
		/// Must be called before the other members for the same drive; Release ends that pairing.
		/// </summary>
		void Initialize(Drive drive, uint address, ModuleState state, string fwVersion, ICommunicationsContext context);
		/// <summary>
		/// Counterpart of Initialize; after Release the drive should not be used with this control
		/// until it is initialized again.
		/// </summary>
		void Release(Drive drive);

		/// <summary>
		/// Determinates the drive support reset
		/// </summary>
		/// <param name="drive"></param>
		/// <returns>true if the drive support reset</returns>
		bool SupportsReset(Drive drive);

		/// <summary>
		/// Issue reset command to the drive and wait until it is completed
		/// <code>
		/// driveControl.DriveReset(
		/// 	device.DriveModel, 
		/// 	new ProcessDisplayDialogResetBehaviour("Launch Monitor System"),
		/// 	context
		/// );
		/// </code>
		/// </summary>
		/// <param name="drive"></param>
		/// <param name="resetBehaviour"></param>
		/// <param name="processDisplayName"></param>
		/// <param name="context"></param>
		///<returns>Used to undo temporary programmatic state changes. (eg. UILock) </returns>
		IDisposable DriveReset(Drive drive, IDriveResetBehaviour resetBehaviour, string processDisplayName, ICommunicationsContext context);

		/// <summary>
		/// Issue reset command to the drive and wait until it is fully off and on again
		/// </summary>
		/// <param name="drive"></param>
		/// <param name="context"></param>
		/// <returns>Used to undo temporary programmatic state changes. (eg. UILock) </returns>
		IDisposable DriveResetWaitOnOff(Drive drive, ICommunicationsContext context);

		/// <summary>
		/// Issue reset command to the drive and wait for a certain flag (DriveValue e.g address + mask + predicade) 
		/// This allow concrete behaviour that depends on type of axis, drive or processor.
		/// </summary>
		/// <param name="flag"></param>
		///  <param name="context"></param>
		///<returns>Used to undo temporary programmatic state changes. (eg. UILock) </returns>
		IDisposable DriveResetReadFlag(Drive drive, DriveValue flag, ICommunicationsContext context);

		/// <summary>
		/// Most drives require additional actions to reconnect them to the system if new
		/// firmware is uploaded and the drive skips EtherCAT boot state because of the firmware upload.
		/// ECReconnect command will initiate that process and it is something that should be done in concrete driver implementation.
		/// </summary>
		/// <param name="drive"></param>
		/// <param name="context"></param>
		void DriveReconnect(Drive drive, ICommunicationsContext context);

		/// <summary>
		/// Validates and extract firmware file 
		/// </summary>
		/// <param name="drive"></param>
		/// <param name="path"></param>
		/// <param name="context"></param>
		IDriveFirmwareFile DriveLoadFirmware(Drive drive, string path, ICommunicationsContext context);
		/// <summary>
		///  Changes drive state to bootstrap, sends firmware to the drive,
		///  restores axis past state and drive control mode.
		/// </summary>
		/// <param name="drive"></param>
		/// <param name="file"></param>
		/// <param name="fileOnDevice"></param>
		/// <param name="loadCompleted"></param>
		/// <param name="deviceNeedsRestart"></param>
		/// <param name="resetBehaviour"></param>
		/// <param name="context"></param>
		void DriveSendFirmware(Drive drive, IDriveFirmwareFile file, string fileOnDevice, string password, Action loadCompleted, bool deviceNeedsRestart, IDriveResetBehaviour resetBehaviour, ICommunicationsContext context);

		/// <summary>
		/// Transfers file to the device
		/// </summary>
		/// <param name="drive"></param>
		/// <param name="remoteFileName">File path and name used on the device</param>
		/// <param name="localFileName">File pat on the host computer (pc)</param>
		/// <param name="oc"></param>
		void DriveTransferFile(Drive drive, string remoteFileName, string localFileName, ICommunicationsContext oc);

		/// <summary>
		/// Puts the drive to bootstrap mode and keep it in that state until the operation is completed.
		/// </summary>
		/// <param name="drive"></param>
		/// <param name="context"></param>
		/// <param name="displayText"></param>
		/// <returns>Used to undo temporary programmatic state changes. (eg. UILock) </returns>
		IDisposable DriveBootstrap(Drive drive, ICommunicationsContext context, string displayText);

		/// <summary>
		///  Implements <see cref="Drive.BeginReadMemoryBlock"/> 
		/// </summary>
		/// <param name="drive"></param>
		/// <param name="address"></param>
		/// <param name="size"></param>
		/// <param name="max_size"></param>
		/// <param name="context"></param>
		/// <returns>Stream to local file or memory</returns>
		System.IO.Stream DriveBeginReadMemoryBlock(Drive drive, uint address, uint size, uint max_size, ICommunicationsContext context);
	}

	/// <summary>
	/// Contains predefined methods for most common reset call.
	/// </summary>
	public interface IDriveResetBehaviour : IDisposable
	{
		/// <summary>
		/// Condition to wait after sending reset command
		/// </summary>
		/// <param name="drive"></param>
		/// <param name="driveControl"></param>
		/// <param name="context"></param>
		IDisposable WaitForReset(Drive drive, IDriveControl driveControl, ICommunicationsContext context);
	}
}
