/*
 * Turns the error and cancel state of a communications context into a message or an exception, and
 * keeps a timeout apart from other cancels.
 */
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
	public static class CommunicationsContextExtensions
	{
		public static string ErrorStringOrCancelReason(this ICommunicationsContext oc)
		{
			// Collected error text wins. Only when there is none does a timeout or a forced cancel
			// supply a localized message; otherwise nothing is put in its place.
			var text = oc.Error.MinoLinErrorList != null ? oc.Error.ErrorString : string.Empty;
			if (string.IsNullOrEmpty(text))
			{
				if (oc.CancelReasons.IsTimeout())
					text = Jalvador.SharedLibrary.Properties.Localizable.ErrReceiveCmdResponseTimeout;
				else if (oc.CancelReasons.IsForced())
					text = Jalvador.SharedLibrary.Properties.Localizable.StrOperationCancelled;
			}
			return text;
		}

		/// <summary>
		/// Ends an operation whose context was cancelled: a timeout as a TimeoutException, any
		/// other cancel as a CancelableOperationException.
		/// </summary>
		public static void CheckForCancelAndThrow(this ICommunicationsContext oc)
		{
			if (oc.Cancel)
			{
				if (oc.CancelReasons.IsTimeout())
					throw new System.TimeoutException(Jalvador.SharedLibrary.Properties.Localizable.ErrReceiveCmdResponseTimeout);
				throw new CancelableOperationException();
			}
		}
	}
}
