/*
 * Event-argument types and small helpers shared across the application. The event-argument types
 * take their values only in their constructors. LastMessageDisplayTarget instead keeps the latest
 * message for each display target by listening to a progress indicator. It raises MessageChanged
 * after each logged message, and clears all entries when the log is cleared.
 */
using System;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary {
	public class ActiveDocumentChangedEventArgs : EventArgs {
		public IDocumentContainer Old {
			get;
			private set;
		}

		public IDocumentContainer New {
			get;
			private set;
		}

		public ActiveDocumentChangedEventArgs(IDocumentContainer old, IDocumentContainer @new) {
			Old = old;
			New = @new;
		}
	}

	/// <summary>
	/// Used for Reset Latest Layout custom event
	/// </summary>
	public class DesktopResetEventArgs : EventArgs {
		public bool ResetToolSettings {
			get;
			private set;
		}

		public DesktopResetEventArgs(bool resetToolSettings) {
			ResetToolSettings = resetToolSettings;
		}
	}

	/// <summary>
	/// Parameter information
	/// </summary>
	public class ParamInfo {
		public string Alias {
			get;
			private set;
		}
		public int AxisIndex {
			get;
			private set;
		}
		public string Value {
			get;
			protected set;
		}
		public LOOKUP.SymbolType_t ValueType {
			get;
			protected set;
		}
		public bool Changed { get; protected set; }

		/// <summary>
		/// The constructor is protected, so only subclasses create instances and fill Value and
		/// ValueType. Value starts as null, Changed as false, and ValueType keeps its default.
		/// </summary>
		protected ParamInfo(string alias, int axisIndex) {
			Alias = alias;
			AxisIndex = axisIndex;
			Value = null;
			Changed = false;
		}
	}

	public class LastMessageDisplayTarget {
		public class MessageChangeEventArg : EventArgs {
			public MessageChangeEventArg(MessageDisplayTarget displayTarget) {
				DisplayTarget = displayTarget;
			}
			public MessageDisplayTarget DisplayTarget { get; }
		}
		public event Action<object, MessageChangeEventArg> MessageChanged;
		/// <summary>
		/// Holds one entry per MessageDisplayTarget value. A null entry means no message since
		/// construction or since the last clear.
		/// </summary>
		System.Collections.Concurrent.ConcurrentDictionary<MessageDisplayTarget, string> _messages =
	new System.Collections.Concurrent.ConcurrentDictionary<MessageDisplayTarget, string>();
		
		public LastMessageDisplayTarget(IProgressIndicator indicator) {
			// The indicator must not be null, because both handlers are attached to it here.
			indicator.MessageLoggedDisplayTarget += Indicator_MessageLoggedDisplayTarget;
			indicator.LogCleared += Indicator_LogCleared;

			// Preloading every defined enum value lets the indexer read any of them without a
			// missing-key exception. A combination that is not defined as a member still throws.
			foreach (MessageDisplayTarget displayTarget in Enum.GetValues(typeof(MessageDisplayTarget))) {
				_messages.TryAdd(displayTarget, null);
			}
		}

		/// <summary>
		/// Resets every entry to null. No MessageChanged event is raised for this.
		/// </summary>
		void Indicator_LogCleared() {
			foreach (MessageDisplayTarget displayTarget in Enum.GetValues(typeof(MessageDisplayTarget))) {
				_messages[displayTarget] = null;
			}
		}

		void Indicator_MessageLoggedDisplayTarget(string arg1, MessageDisplayTarget arg2) {
			foreach (MessageDisplayTarget displayTarget in Enum.GetValues(typeof(MessageDisplayTarget))) {
				// The message is stored under every defined value whose bits are all contained in
				// arg2, so a target that combines two flags updates both flags' entries.
				if ((arg2 & displayTarget) == displayTarget) {
					_messages[displayTarget] = arg1;
				}
			}
			// Subscribers receive the combined target as it was logged, not the single values that
			// were updated.
			MessageChanged?.Invoke(this, new MessageChangeEventArg(arg2));
		}


		public string this[MessageDisplayTarget target] {
			get {
				return _messages[target];
			}
		}
	}

	public class PackageSupportEventArgs : EventArgs {

		public enum Actions {
			Add,
			Remove,
		}

		public Actions Action {
			get;
			private set;
		}

		public string PackageID {
			get;
			private set;
		}

		public PackageSupportEventArgs(Actions action, string packageId) {
			// A null or empty package ID is rejected before any field is set.
			if(string.IsNullOrEmpty(packageId)){
				throw new ArgumentException("packageId");
			}
			Action = action;
			PackageID = packageId;
		}
	}

	public class ProjectItemRenamedEventArgs : EventArgs {
		public IProjectItem ProjectItem { get; }
		public string ProjectItemOldName { get; }

		public ProjectItemRenamedEventArgs(IProjectItem projectItem, string oldName) {
			ProjectItem = projectItem;
			ProjectItemOldName=oldName;
		}
	}
}
