using System;

namespace UpdaterApp
{
	/// <summary>
	/// Ends the run of Main with the given exit code. Main logs the message, and shows it in the
	/// restart dialog when the code is RebootNeeded.
	/// </summary>
	class QuitException : Exception
	{
		private Result _exitCode;

		public Result ExitCode
		{
			get { return _exitCode; }
		}

		public QuitException(string message, Result exitCode)
			: base(message)
		{
			_exitCode = exitCode;
		}
	}
}
