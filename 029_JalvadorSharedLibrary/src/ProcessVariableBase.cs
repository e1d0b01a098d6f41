/*
 * Base for process variables: subclasses call OnValueChanged to raise RuntimeValueChanged, and
 * Dispose runs the overridable OnDispose hook.
 */
using System;

namespace Jalvador.SharedLibrary
{
	public class ProcessVariableBase : IDisposable
	{
		#region Events
		public event EventHandler RuntimeValueChanged;

		protected void OnValueChanged(object value, Jalvador.CommunicationsLibrary.LOOKUP.SymbolType_t type)
		{
			RuntimeValueChanged?.Invoke(this, new EventArgs());
		}

		#endregion
		protected virtual void OnDispose() { }

		public void Dispose()
		{
			OnDispose();
		}
	}
}
