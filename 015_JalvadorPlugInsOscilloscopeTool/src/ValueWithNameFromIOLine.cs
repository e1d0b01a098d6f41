using System;
using System.ComponentModel;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool {
	/// <summary>Overrides base class to add in IO Line behaviours</summary>
	class ValueWithNameFromIOLine : ValueWithNameBase, IWeakEventListener {
		/// <summary>
		/// Weak reference so this item does not keep the IO line alive.
		/// </summary>
		private WeakReference _line;

		//====================================================================
		// Note Description comes from the enum not the IO bank itself; but this
		// saves writing a new class just to hold bank info
		public ValueWithNameFromIOLine(IIOLine line) : base(line.Index, line.NameOrIndex, IOHwToString.ToString(line.Bank, true)) {
			_line = new WeakReference(line);
			// Weak listener only for NameOrIndex, so the line does not keep this item alive
			// either.
			PropertyChangedEventManager.AddListener(line, this, "NameOrIndex");
		}

		//================================================================
		// Handle a change to the IO Names
		public bool ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e) {
			if (managerType == typeof(PropertyChangedEventManager)) {
				var line = sender as IIOLine;
				var args = e as PropertyChangedEventArgs;
				if ((line != null) && (args != null)) {
					if (args.PropertyName == "NameOrIndex")
						this.Name = line.NameOrIndex;
				}
				// Any PropertyChangedEventManager event counts as handled, even ones ignored.
				return true;
			}

			return false;
		}

		//================================================================
		public override void Dispose() {
			// Once the line is collected there is nothing to unregister.
			var line = _line.Target as IIOLine;
			if (line != null) {
				PropertyChangedEventManager.RemoveListener(line, this, "NameOrIndex");
			}
		}
	}
}
