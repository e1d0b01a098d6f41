/*
 * Exception that carries a numeric error code next to its message, exposed read-only as
 * ControllerErrorCode.
 */
namespace Jalvador.SharedLibrary
{
	public class ControllerCommandFailedException: System.ApplicationException
	{
		int _errorCode;
		public int ControllerErrorCode {
			get { return _errorCode; }
		}
		
		public ControllerCommandFailedException(int errorCode, string message): base(message)
		{
			_errorCode = errorCode;
		}
	}
}
