using System;
using System.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// This is the complexed operation scope. Starts from enabling,
	/// poles the drive to determinate the status of the drive.
	/// </summary>
	public interface IScopeControl
	{
		/// <summary>
		/// The poller reads the scope status from the drive and
		/// passed it to other functions which need to determinate the
		/// drive scope state.
		/// </summary>
		/// <returns></returns>
		IDisposable CreateScopeStatePoller();

		/// <summary>
		/// Applies the current configuration to the drive.
		/// </summary>
		void ApplyConfiguration(ICommunicationsContext oc);

		/// <summary>
		/// Enables the scope operation on the device.
		/// </summary>
		void Enable(ICommunicationsContext  oc);
		
		/// <summary>
		/// Disable the scope operation on the device. 
		/// </summary>
		/// <param name="force">Indicates if the scope operation disabled regradless of its mode or wait
		/// of no continue is not set.</param>
		void Disable(bool force, ICommunicationsContext oc);

		/// <summary>
		/// Indicates if the scope is capturing or less.
		/// </summary>
		/// <returns></returns>
		bool IsCapturingOrLess(ICommunicationsContext oc);
		/// <summary>
		/// Indicates if the scope is waiting for trigger condition or less.
		/// </summary>
		/// <returns></returns>
		bool IsWaitingForTriggerOrLess(ICommunicationsContext oc);
		/// <summary>
		/// Indicates if the scope is not in any mode.
		/// </summary>
		/// <returns></returns>
		bool HasNotStarted(uint initialStatus, ICommunicationsContext oc);

		/// <summary>
		/// Current capturing process in percentage.
		/// </summary>
		/// <returns></returns>
		uint UpdateProgressPercentage(ICommunicationsContext oc);

		/// <summary>
		/// Reads the data captured by the driver using setups defined e.g. configuration.
		/// </summary>
		/// <param name="feedback"></param>
		void TransferCapturedData(IScopeFeedback feedback, ICommunicationsContext oc);
	}

	/// <summary>
	/// Receives progress text while TransferCapturedData runs.
	/// </summary>
	public interface IScopeFeedback
	{
		/// <summary>
		/// Settable, so the transfer can update the progress text shown to the user.
		/// </summary>
		string Description { get; set; }
	}
}
