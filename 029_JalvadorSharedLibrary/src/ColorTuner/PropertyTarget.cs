/*
 * Writes a value into one property of one object by reflection and returns null on success, or the
 * exception message on failure instead of throwing.
 */
using System;
using System.Reflection;

namespace Jalvador.SharedLibrary.ColorTuner
{
	class PropertyTarget : ITarget
	{
		private PropertyInfo _pi;
		private object _container;

		public PropertyTarget(object container, PropertyInfo pi)
		{
			_pi = pi ?? throw new ArgumentNullException(nameof(pi));
			_container = container ?? throw new ArgumentNullException(nameof(container));
		}

		public string ApplyTarget(object value)
		{
			try
			{
				_pi.SetValue(_container, value);
				return null;
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}
	}
}
