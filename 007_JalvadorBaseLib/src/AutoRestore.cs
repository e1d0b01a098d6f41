/*
 * Disposing passes the value captured at construction to the restore action, for use in using
 * blocks.
 */
using System;

namespace Jalvador.BaseLib {

	public class AutoRestore<T> : IDisposable
	{
		private Action<T> _restore;
		private T _v;

		public AutoRestore(T value, Action<T> restore)
		{
			_v = value;
			_restore = restore;
		}

		public void Dispose()
		{
			_restore(_v);
		}
	}
}
