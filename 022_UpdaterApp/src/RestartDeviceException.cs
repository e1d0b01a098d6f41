/*
 * Exception whose Message property returns the text given to its constructor.
 */
using System;

namespace UpdaterApp
{
	class RestartDeviceException : Exception
	{
		private string _message;

		/// <summary>
		/// Overrides Message because the constructor never passes the text to the base Exception.
		/// </summary>
		public override string Message
		{
			get { return _message; }
		}

		public RestartDeviceException(string message)
		{
			_message = message;
		}
	}
}
