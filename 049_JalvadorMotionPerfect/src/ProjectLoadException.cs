/*
 * Exception type for project loading failures, with the standard empty, message and
 * message-plus-inner constructors.
 */
using System;

namespace Jalvador.MotionPerfect
{
	class ProjectLoadException : ApplicationException
	{
		public ProjectLoadException()
		{
		}
		public ProjectLoadException(string message)
			: base(message) {
		}
		public ProjectLoadException(string message, Exception innerException)
			: base(message, innerException) {
		}
	}
}
