/*
 * Event arguments that carry one boolean state, fixed at construction.
 */
using System;

namespace Jalvador.SharedLibrary {
	public class MPEStateEventArgs : EventArgs {
		public bool State { get; private set; }

		public MPEStateEventArgs(bool state) {
			State = state;
		}
	}

}
