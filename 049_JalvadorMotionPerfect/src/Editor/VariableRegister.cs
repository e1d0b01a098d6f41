/*
 * Keeps a reference count for each variable name, so a name stays in the completion list as long
 * as at least one registration of it is left. Registering the same name twice and unregistering it
 * once keeps it listed. Names are dropped when their count reaches zero, and names that were never
 * registered are ignored.
 */
using System.Collections.Generic;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Multiple-hit register for variable names se to control auto-completion list in AvalonEdit editor
	/// </summary>
	public class VariableRegister
	{
		public class HitCount
		{
			/// <summary>
			/// Starts at 1 because the entry is created by the first registration.
			/// </summary>
			public int _count = 1;
		}

		public void UregisterVariables(IEnumerable<string> vars)
		{
			foreach (var key in vars)
			{
				if (_register.TryGetValue(key, out var hit))
				{
					if (--hit._count <= 0)
					{
						_register.Remove(key);
					}
				}
			}
		}

		public void RegisterVariables(IEnumerable<string> vars)
		{
			foreach (var key in vars)
			{
				if (_register.TryGetValue(key, out var hit))
				{
					++hit._count;
				}
				else
				{
					_register[key] = new HitCount();
				}
			}
		}
		public void Clear()
		{
			_register.Clear();
		}
		public int Count
		{
			get { return _register.Count; }
		}
		public IEnumerable<string> Variables
		{
			get { return _register.Keys; }
		}

		private Dictionary<string, HitCount> _register = new Dictionary<string, HitCount>();
	}
}
