namespace Jalvador.SharedLibrary {
	/// <summary>
	/// Options passed when opening an editor. Location is optional and stays null unless the caller
	/// gives one.
	/// </summary>
	public class EditorOpenArgs {
		public enum Purpose {
			Default,
			Debugger,
			/// <summary>The item's text editor rather than a guided editor.</summary>
			Text,
			/// <summary>Shows the Location (a line) selected.</summary>
			Select,
			// this build's own values: opening an item to change it or only to show a place in it
			Edit,
			View,
		};

		public readonly Purpose DesiredPurpose;
		public readonly int? Location;

		public EditorOpenArgs(Purpose purpose, int? location = null) {
			DesiredPurpose = purpose;
			Location = location;
		}
	}

	public class DebuggerEditorOpenArgs : EditorOpenArgs {
		public int ProcessID;

		/// <summary>
		/// A debugger request always carries the Debugger purpose and no location.
		/// </summary>
		public DebuggerEditorOpenArgs(int processID) : base(Purpose.Debugger) {
			ProcessID = processID;
		}
	}
}
