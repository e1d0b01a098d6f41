/*
 * Wraps an axis as a value, name and description, taking the axis index, friendly name and type
 * name at construction. A weak PropertyChanged subscription keeps Name and Description updated
 * later. Value is not updated after construction. The axis is held through a WeakReference, so
 * this wrapper does not keep it alive.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool {
	/// <summary>Overrides base class to add in axis behaviours</summary>
	class ValueWithNameFromAxis : ValueWithNameBase, IWeakEventListener {
		private WeakReference _axis;

		//====================================================================
		public ValueWithNameFromAxis(IAxis axis) : base(axis.Index, axis.FriendlyNameWithIndex, axis.TypeName) {
			_axis = new WeakReference(axis);
			// The empty property name subscribes to every property change. ReceiveWeakEvent
			// filters for the two properties it mirrors.
			PropertyChangedEventManager.AddListener(axis, this, string.Empty);
		}

		//================================================================
		// Handle a change to the axis name or type
		public bool ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e) {
			if (managerType == typeof(PropertyChangedEventManager)) {
				var axis = sender as IAxis;
				var args = e as PropertyChangedEventArgs;
				if ((axis != null) && (args != null)) {
					if (args.PropertyName == "FriendlyNameWithIndex")
						this.Name = axis.FriendlyNameWithIndex;
					if (args.PropertyName == "TypeName")
						this.Description = axis.TypeName;
				}
				// Any event from PropertyChangedEventManager counts as handled, even one for
				// another property or sender type.
				return true;
			}

			return false;
		}

		//================================================================
		public override void Dispose() {
			// If the axis has already been collected, there is no subscription left to remove.
			var axis = _axis.Target as IAxis;
			if (axis != null) {
				PropertyChangedEventManager.RemoveListener(axis, this, string.Empty);
			}
		}
	}
}
