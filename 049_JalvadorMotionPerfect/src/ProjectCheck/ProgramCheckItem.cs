namespace Jalvador.MotionPerfect.ProjectCheck
{
	using System.ComponentModel;
	using System.Linq;
	using Jalvador.BaseLib;
	using Jalvador.CommunicationsLibrary;
	using Jalvador.SharedLibrary;

	/// <summary>
	/// Allows us to consolidate Files and Programs using the same UI elements.
	/// </summary>
	public class ProgramCheckItem : NotifyPropertyChangedBase
	{
		private ProjectItemSyncAction _action;

		private IProjectItem _projectItem;

		private IProjectItemLocalState _localState;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProgramCheckItem" /> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		public ProgramCheckItem(ProjectCheckItem parent)
		{
			// Parent must have a Controller and a Project. The CRC check, the group support test
			// and the group lookup all read them without a null test.
			this.Parent = parent;
			this.Action = ProjectItemSyncAction.None;
			// Listens to its own PropertyChanged so that every new ProjectItem rebuilds
			// LocalState. Setting the same item again does nothing, because the setter notifies
			// only on a change.
			this.PropertyChanged += this.ProgramCheckItem_PropertyChanged;
		}

		private void ProgramCheckItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ProjectItem")
			{
				this.LocalState = new ProjectItemLocalState(this.ProjectItem);
			}
		}

		/// <summary>
		/// Gets or sets the action to be taken.
		/// </summary>
		/// <value>The action.</value>
		public ProjectItemSyncAction Action
		{
			get
			{
				return this._action;
			}
			set
			{
				if (this._action != value)
				{
					this._action = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has an action.
		/// </summary>
		/// <value><c>true</c> if this instance has an action; otherwise, <c>false</c>.</value>
		public bool HasAction
		{
			get { return this.Action != ProjectItemSyncAction.None; }
		}

		/// <summary>
		/// Gets the parent.
		/// </summary>
		/// <value>The parent.</value>
		public ProjectCheckItem Parent { get; set; }

		/// <summary>
		/// Gets or sets the project item.
		/// </summary>
		/// <value>The project item.</value>
		public IProjectItem ProjectItem
		{
			get
			{
				return this._projectItem;
			}
			set
			{
				if (this._projectItem != value)
				{
					this._projectItem = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether [is only in local].
		/// </summary>
		/// <value><c>true</c> if [is only in local]; otherwise, <c>false</c>.</value>
		public bool IsLocalSideOnly
		{
			get
			{
				return this.ProjectItem != null && this.RemoteState == null;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is only on the remote side
		/// </summary>
		public bool IsRemoteSideOnly
		{
			get
			{
				return this.ProjectItem == null && this.RemoteState != null;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is on both sides.
		/// </summary>
		public bool IsBothSides
		{
			get
			{
				return this.ProjectItem != null && this.RemoteState != null;
			}
		}

		/// <summary>
		/// Gets a value indicating whether [are the two sides equal], e.g. have the same timestamp.
		/// </summary>
		public bool AreBothSidesEqual { get; set; }

		public bool UsePredefinedAction { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance has at least one side that is unknown.
		/// </summary>
		public bool IsUnknown
		{
			get
			{
				// && binds tighter than ||, so each side's descriptor is read only when that side
				// is present.
				return this.ProjectItem != null && this.ProjectItem.Descriptor.IsUnknown
					|| this.RemoteState != null && this.RemoteState.Descriptor.IsUnknown;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has a local encrypted with zero size.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is local encrypted zero size; otherwise, <c>false</c>.
		/// </value>
		public bool IsLocalEncryptedZeroSize
		{
			get
			{
				// Reads the file system on every call, so the result follows the file on disk
				// rather than a cached value.
				return this.ProjectItem != null && this.IsProjectItemEncrypted &&
						this.FileIsMissingOrZeroSize(this.ProjectItem.FileNameAndPath);
			}
		}

		/// <summary>
		/// Gets a value indicating whether [both sides same types].
		/// </summary>
		/// <value>
		/// <c>true</c> if [both sides same types]; otherwise, <c>false</c>.
		/// </value>
		public bool IsSameTypes
		{
			get
			{
				// A missing side counts as the same type. Descriptors are compared only when both
				// sides exist.
				return this.ProjectItem == null
						|| this.RemoteState == null
						|| this.ProjectItem.Descriptor == this.RemoteState.Descriptor;
			}
		}

		/// <summary>
		/// Determines whether the file is missing or has zero size.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns></returns>
		private bool FileIsMissingOrZeroSize(string fileName)
		{
			// FileInfo does not throw for a file that does not exist. A null path throws
			// ArgumentNullException.
			var fileInfo = new System.IO.FileInfo(fileName);
			return (!fileInfo.Exists || (fileInfo.Length == 0));
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				if (this.ProjectItem != null)
				{
					return this.ProjectItem.ItemName;
				}
				else if (this.RemoteState != null)
				{
					return this.RemoteState.ItemName;
				}

				// Neither side is present, so the name is empty.
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public string DisplayName
		{
			get
			{
				// Unlike Name, this assumes at least one side is present and throws
				// NullReferenceException when both are null. Storage and Descriptor below behave
				// the same way.
				return this.ProjectItem == null ? this.RemoteState.DisplayName : this.ProjectItem.DisplayName;
			}
		}

		/// <summary>
		/// Gets the storage.
		/// </summary>
		/// <value>The storage.</value>
		public ProgramStorage_t Storage
		{
			get
			{
				return this.ProjectItem == null ? this.RemoteState.Storage : this.ProjectItem.Storage;
			}
		}

		/// <summary>
		/// Gets the descriptor.
		/// </summary>
		public IProjectItemDescriptor Descriptor
		{
			get
			{
				return this.ProjectItem == null
					? this.RemoteState.Descriptor
					: this.ProjectItem.Descriptor;
			}
		}

		/// <summary>
		/// Gets this item's group.
		/// </summary>
		public IItemGroup Group { get; private set; }

		/// <summary>
		/// Gets a value indicating whether either side has an encrypted type.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is encrypted; otherwise, <c>false</c>.
		/// </value>
		public bool IsAnyEncrypted
		{
			get
			{
				return this.IsRemoteStateEncrypted || this.IsProjectItemEncrypted;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the project item has an encrypted type.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is encrypted; otherwise, <c>false</c>.
		/// </value>
		public bool IsProjectItemEncrypted
		{
			get
			{
				return this.ProjectItem != null && this.ProjectItem.Type.IsEncrypted();
			}
		}

		/// <summary>
		/// Determines whether [is encrypted].
		/// </summary>
		/// <value>
		///   <c>true</c> if [is encrypted]; otherwise, <c>false</c>.
		/// </value>
		public bool IsRemoteStateEncrypted
		{
			get
			{
				return this.RemoteState != null && this.RemoteState.Type.IsEncrypted();
			}
		}

		/// <summary>
		/// Gets or sets the remote state.
		/// </summary>
		/// <value>The remote state.</value>
		public RemoteStateBase RemoteState { get; set; }

		/// <summary>
		/// Gets or sets the local state, which holds any change in the local state since the last successful check.
		/// </summary>
		public virtual IProjectItemLocalState LocalState
		{
			get
			{
				return this._localState;
			}

			set
			{
				if (this._localState != value)
				{
					// Unhooks the old state first, so a replaced state can no longer start CRC
					// checks for this item.
					if (this._localState != null)
					{
						this._localState.PropertyChanged -= this.OnLocalStateChanged;
					}

					this._localState = value;

					if (this._localState != null)
					{
						this._localState.PropertyChanged += this.OnLocalStateChanged;
					}

					this.NotifyPropertyChanged();
				}
			}
		}

		private void OnLocalStateChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change of file location rechecks this single item's CRC against the
			// controller and re-analyses the result.
			if (e.PropertyName == "FileLocation")
			{
				var cs = new ProgramEntryEx[] { new ProgramEntryEx(this) };
				this.Parent.Controller.ProgramCRCCheck(cs, true);
				ProjectCheckItem.AnalyzeProgramCRCCheckResult(cs);
			}
		}

		/// <summary>
		/// Gets or sets the merged file.
		/// </summary>
		/// <value>The merged file.</value>
		public string MergedFile { get; set; }

		/// <summary>
		/// Gets or sets the special processing.
		/// </summary>
		/// <value>The special processing.</value>
		public System.Action<ProgramCheckItem> SpecialProcessing { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is in a read-only group.
		/// </summary>
		public bool IsReadOnlyGroup
		{
			get
			{
				return (this.Group != null) && !this.Group.CanBeModified;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this group is supported by the controller.
		/// </summary>
		public bool IsGroupSupportedByController
		{
			get
			{
				string reason;
				// The reason text is discarded. An item with no group always counts as supported.
				return (this.Group == null) || this.Group.IsSupportedBy(this.Parent.Controller, out reason);
			}
		}

		/// <summary>
		/// Updates the group based on the current state of the instance.
		/// </summary>
		public void UpdateGroup()
		{
			// The local item's group takes precedence. Otherwise the group comes from the remote
			// state, and it is null when neither side gives one.
			if (this.ProjectItem != null)
			{
				this.Group = this.ProjectItem.Group;
			}
			else
			{
				this.Group = this.GetOrCreateGroupFor(this.RemoteState);
			}
		}

		private IItemGroup GetOrCreateGroupFor(IProjectItemRemoteState rs)
		{
			IItemGroup result = null;
			if (rs != null)
			{
				// Reuses the group of a project item already bound to the same remote state.
				// Failing that, a robot-program descriptor gets the shared robot programs group.
				// Any other descriptor leaves the group null.
				var existing = this.Parent.Project.Items.FirstOrDefault(p => p.RemoteState == rs);
				if (existing != null)
				{
					result = existing.Group;
				}
				else if (UserRobotProjectManager.RobotProgramDescriptors.Contains(rs.Descriptor))
				{
					result = ItemGroupRobotPrograms.GetOrCreate(this.Parent.Project, null, null);
				}
			}

			return result;
		}

	}
}
