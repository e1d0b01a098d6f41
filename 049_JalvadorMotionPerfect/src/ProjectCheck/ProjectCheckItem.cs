namespace Jalvador.MotionPerfect.ProjectCheck
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;
	using Jalvador.BaseLib;
	using Jalvador.CommunicationsLibrary;
	using Jalvador.SharedLibrary;
	using ProgramEntry = Jalvador.CommunicationsLibrary.ProgramProtocol.ProgramEntry;

	/// <summary>
	/// Holds the check of one project against one controller: one <see cref="ProgramCheckItem" />
	/// per item found on either side, the action chosen for each and the keys for encrypted items.
	/// </summary>
	public class ProjectCheckItem : NotifyPropertyChangedBase
	{
		private readonly ObservableCollection<ProgramCheckItem> _progChecks = new ObservableCollection<ProgramCheckItem>();

		/// <summary>
		/// Gets the controller checked against.
		/// </summary>
		public Controller Controller { get; private set; }

		/// <summary>
		/// Gets the project checked.
		/// </summary>
		public Project Project { get; private set; }

		/// <summary>
		/// Gets the checks, one per item.
		/// </summary>
		public ObservableCollection<ProgramCheckItem> ProgChecks
		{
			get { return this._progChecks; }
		}

		/// <summary>
		/// Gets or sets the keys of the encryption groups of the encrypted items to upload.
		/// </summary>
		public ProjectKeyRegistry EncryptionKeys { get; set; }

		/// <summary>
		/// Gets or sets the action for the name of the robot project, which the items of robot
		/// program groups follow.
		/// </summary>
		public ProjectItemSyncAction RobotProjectNameAction { get; set; }

		/// <summary>
		/// Gets a value indicating whether every item that differs has an action.
		/// </summary>
		public bool HasAction
		{
			get { return this.ProgChecks.All(p => p.HasAction || p.AreBothSidesEqual); }
		}

		/// <summary>
		/// Pairs the project's items with the controller's items by name, type and storage, and
		/// compares by CRC the items present on both sides.
		/// </summary>
		public void Build(Controller controller, Project project, ProjectCreateMethod action)
		{
			this.Controller = controller;
			this.Project = project;
			this.ProgChecks.Clear();

			var matched = new HashSet<RemoteStateBase>();
			foreach (var item in project.Items.Where(i => !(i is RemoteProjectDataItem)))
			{
				var check = new ProgramCheckItem(this);
				check.ProjectItem = item;
				check.RemoteState = controller.FindRemoteStateForItem(item);
				if (check.RemoteState != null)
				{
					matched.Add(check.RemoteState);
				}

				this.ProgChecks.Add(check);
			}

			// The project data item is checked by its own manager, below.
			foreach (var rs in controller.RemoteStates.Cast<RemoteStateBase>().Concat(controller.UnknownRemoteStates.Cast<RemoteStateBase>()))
			{
				if (!matched.Contains(rs) && rs.ItemName != ControllerProjectDataManager.PROJECT_DATA_NAME)
				{
					var check = new ProgramCheckItem(this);
					check.RemoteState = rs;
					this.ProgChecks.Add(check);
				}
			}

			foreach (var check in this.ProgChecks)
			{
				check.UpdateGroup();
			}

			var entries = this.ProgChecks.Where(p => p.IsBothSides && p.IsSameTypes && File.Exists(p.ProjectItem.FileNameAndPath))
				.Select(p => new ProgramEntryEx(p)).ToArray();
			if (entries.Length > 0)
			{
				controller.ProgramCRCCheck(entries, true);
				ProjectCheckItem.AnalyzeProgramCRCCheckResult(entries);
			}

			var projectData = controller.ProjectDataManager.SyncCheck(this, action);
			if (projectData != null)
			{
				this.ProgChecks.Add(projectData);
			}

			this.NotifyPropertyChanged("HasAction");
		}

		/// <summary>
		/// Marks the items whose CRC matched as equal (no action) and the others as different.
		/// </summary>
		public static void AnalyzeProgramCRCCheckResult(IEnumerable<ProgramEntryEx> entries)
		{
			foreach (var entry in entries)
			{
				entry.Check.AreBothSidesEqual = entry.success;
				if (entry.success && !entry.Check.UsePredefinedAction)
				{
					entry.Check.Action = ProjectItemSyncAction.Undefined;
				}
			}
		}

		/// <summary>
		/// Makes one side a copy of the other: items that differ are copied, items missing on the
		/// source side are removed. Equal items and items with a predefined action are left as
		/// they are.
		/// </summary>
		public void SetAction_CopyAllTo(bool toController)
		{
			foreach (var p in this.ProgChecks.Where(p => !p.UsePredefinedAction && !p.AreBothSidesEqual))
			{
				if (toController)
				{
					p.Action = p.ProjectItem != null ? ProjectItemSyncAction.CopyToController : ProjectItemSyncAction.Remove;
				}
				else
				{
					p.Action = p.RemoteState != null ? ProjectItemSyncAction.CopyToProject : ProjectItemSyncAction.Remove;
				}
			}

			this.RobotProjectNameAction = toController ? ProjectItemSyncAction.CopyToController : ProjectItemSyncAction.CopyToProject;
			this.NotifyPropertyChanged("HasAction");
		}

		/// <summary>
		/// Carries out the chosen action of every item.
		/// </summary>
		public void Resolve(ProjectCreateMethod action, ICommunicationsContext context)
		{
			foreach (var p in this.ProgChecks.Where(p => p.SpecialProcessing == null).ToArray())
			{
				switch (p.Action)
				{
					case ProjectItemSyncAction.Remove:
						if (p.RemoteState != null)
						{
							p.RemoteState.Remove();
						}

						if (p.ProjectItem != null)
						{
							this.Project.RemoveItem(p.ProjectItem, true);
						}

						break;

					case ProjectItemSyncAction.CopyToProject:
						if (p.ProjectItem == null)
						{
							p.ProjectItem = this.Project.CreateAndAddItem(p.RemoteState.ItemName, p.RemoteState.Descriptor, p.RemoteState.Storage);
						}

						if (!this.Controller.TransferFromController(p.ProjectItem))
						{
							throw new ApplicationException(context.Error != null ? context.Error.ErrorString : p.Name);
						}

						break;

					case ProjectItemSyncAction.Merged:
						// The merge result replaces the project's copy, which then goes to the
						// controller.
						if (File.Exists(p.MergedFile))
						{
							File.Copy(p.MergedFile, p.ProjectItem.FileNameAndPath, true);
						}

						break;
				}
			}

			// Items are uploaded one encryption group at a time, with that group's key applied.
			var uploads = this.ProgChecks.Where(p => p.SpecialProcessing == null && p.ProjectItem != null &&
				(p.Action == ProjectItemSyncAction.CopyToController || p.Action == ProjectItemSyncAction.Merged));
			foreach (var group in uploads.GroupBy(p => p.IsProjectItemEncrypted ? (p.ProjectItem.EncryptionGroup ?? string.Empty) : null))
			{
				if (group.Key != null && this.EncryptionKeys != null)
				{
					this.EncryptionKeys.ApplyProjectKey(group.Key);
				}

				var entries = group.Select(p => (ProgramEntry)p.ProjectItem.Descriptor.CreateProgramEntry(p.ProjectItem)).ToArray();
				var transfer = new TransferToControllerContext(TransferToControllerFlags.CRCCheck, null);
				if (!this.Controller.TransferToController(entries, transfer))
				{
					throw new ApplicationException(transfer.error != null ? transfer.error.ErrorString : group.First().Name);
				}
			}

			foreach (var p in this.ProgChecks.Where(p => p.SpecialProcessing != null))
			{
				p.SpecialProcessing(p);
			}
		}
	}
}
