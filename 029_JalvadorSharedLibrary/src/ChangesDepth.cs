/*
 * Tracks the nesting depth of changes. Each Helper adds one on construction and removes one on
 * Dispose, for use in using blocks.
 */
using System;

namespace Jalvador.SharedLibrary {
	public class ChangesDepth {
		public class DepthChangeEventArgs : EventArgs {
			public readonly int OldValue;
			public readonly int NewValue;
			public DepthChangeEventArgs(int oldValue, int newValue) {
				this.NewValue = newValue;
				this.OldValue = oldValue;
			}
		}
		public struct Helper : IDisposable {
			public Helper(ChangesDepth cs) {
				// A null argument gives a helper that does nothing.
				if (cs != null) {
					this._cs = cs;
					this._cs.ChangeDepth(1);
					return;
				}
				this._cs = null;
			}
			public void Dispose() {
				if (this._cs != null) {
					this._cs.ChangeDepth(-1);
					// Clearing the reference makes a second Dispose of this copy harmless.
					this._cs = null;
				}
			}
			//Class data
			private ChangesDepth _cs;
		}
		public event EventHandler<DepthChangeEventArgs> DepthChanged;
		public event EventHandler IsChangingDepthChanged;

		public int Depth {
			get { return _depth; }
		}
		public bool IsChangingDepth {
			get { return this._isChangingDepth; }
			private set {
				if (this._isChangingDepth != value) {
					this._isChangingDepth = value;
					if (this.IsChangingDepthChanged != null) {
						this.IsChangingDepthChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Events are raised while the lock is held. Example: depth 1 with delta -1 raises
		/// DepthChanged(1, 0), then IsChangingDepthChanged because depth became zero.
		/// </summary>
		private void ChangeDepth(int delta) {
			if (delta == 0) {
				return;
			}
			lock (this._depthLock) {
				int depth = this._depth;
				
				this._depth += delta;
				if (this.DepthChanged != null) {
					this.DepthChanged(this, new DepthChangeEventArgs(depth, this._depth));
				}
				this.IsChangingDepth = this._depth != 0;
			}
		}

		//Class data
		private int _depth;
		private bool _isChangingDepth;
		//Object data
		private object _depthLock = new object();
	}
}
