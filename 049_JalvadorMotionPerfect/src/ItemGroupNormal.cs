/*
 * A user-created group in the project tree that can hold items and other groups and can be dragged
 * with a move effect. Register hooks its factories under the "Group" type and adds the
 * drag-and-drop type mappings. Setting Id re-registers the group with its Manager, and setting
 * Group moves it between parents after rejecting cycles. Both setters raise change notifications.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	public class ItemGroupNormal : ItemGroupBase, IDragDropSource, IDragDropDataSource
	{
		/// <summary>
		/// The factory uses the third argument as the manager when it is non-null, and falls back
		/// to the fourth otherwise.
		/// </summary>
		public static readonly IItemGroupFactory Factory = new ItemGroupFactoryImpl((i, n, p, c) => new ItemGroupNormal(i, n, (IGroupManager) p ?? c));

		public static readonly IItemGroupUIFactory UIFactory = new ItemGroupUIFactoryImpl((m, r, g, w) => m, (mw, g) => false, string.Empty, SharedLibrary.Themes.IconSet.FolderOpen_16);

		public static void Register()
		{
			ItemGroupFactoryRegistry  .RegisterFactory(string.Empty, "Group", Factory);
			ItemGroupUIFactoryRegistry.RegisterFactory(string.Empty, "Group", UIFactory);

			DragDropManager.AddDragDropMapping(typeof(ItemGroupNormal), typeof(Program_BASIC));
			DragDropManager.AddDragDropMapping(typeof(ItemGroupNormal), typeof(Program_BASIC_Library));
			DragDropManager.AddDragDropMapping(typeof(ItemGroupNormal), typeof(Program_Real_Time_BASIC_Library));
			DragDropManager.AddDragDropMapping(typeof(ItemGroupNormal), typeof(Program_TEXT));
			DragDropManager.AddDragDropMapping(typeof(ItemGroupNormal), typeof(Program_MC_CONFIG));
			DragDropManager.AddDragDropMapping(typeof(ItemGroupNormal), typeof(IGroupableItem));
			DragDropManager.AddDragDropMapping(typeof(ItemGroupNormal), typeof(IItemGroup));
			DragDropManager.AddDragDropMapping(typeof(ItemGroupNormal), typeof(SharedLibrary.Global.DataType));

			// The root container type is mapped only to IItemGroup.
			DragDropManager.AddDragDropMapping(DragDropManager.RootContainerGroupType, typeof(IItemGroup));
		}

		public  override string Type    => "Group";
		public override int    SortId   => 0;
		public override bool   CanBeModified => true;
		public override bool   CanBeDeleted  => true;
		public override bool   CanBeRenamed  => true;

		private string _id;

		// can be null
		public override string Id
		{
			get => _id;
			set
			{
				if (_id != value)
				{
					// The group is removed under its old Id before _id changes, then re-added
					// under the new one. A null or empty Id leaves it unregistered. The
					// constructor also goes through this setter, so a non-empty initial id gets
					// registered.
					Manager.RemoveGroupable(this);
					_id = value;
					if (!string.IsNullOrEmpty(_id))
					{
						Manager.AddGroupable(this);
					}

					NotifyPropertyChanged();
				}
			}
		}

		private IItemGroup _group;

		// can be null
		public override IItemGroup Group
		{
			get => _group;
			set 
			{
				// The check runs before any state changes, so a throw leaves _group as it was.
				CheckRecursiveOwnershipAndThrow(value);

				if (_group != value)
				{
					// The old parent is told with true and the new parent with false.
					_group?.OnItemMoved(this, true);
					_group = value;
					_group?.OnItemMoved(this, false);
					
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Walks up the target's parent chain. For example, if A contains B, setting A.Group = B
		/// finds B.Group == A == this and throws.
		/// </summary>
		private void CheckRecursiveOwnershipAndThrow(IItemGroup group)
		{
			if(group == null)
				return;

			if (group == this)
				throw new ArgumentException("Can not add a group to itself.");

			if(group.Group != null)
				CheckRecursiveOwnershipAndThrow(group.Group);
		}

		private string _displayName;

		public override string DisplayName
		{
			get => _displayName;
			set
			{
				if (_displayName != value)
				{
					_displayName = value;
					NotifyPropertyChanged();
					// DecoratedDisplayName returns the same field, so it must be notified too.
					NotifyPropertyChanged(nameof(DecoratedDisplayName));
				}
			}
		}

		public override string DecoratedDisplayName
		{
			get => _displayName;
			// Assignments are ignored; the value always follows DisplayName.
			set { }
		}

		protected ItemGroupNormal(string id, string displayName, IGroupManager project) : base(project)
		{
			Id          = id;
			DisplayName = displayName;
		}

		public override bool IsSupportedBy(IController controller, out string errorMessage)
		{
			errorMessage = string.Empty;
			// Every controller is accepted, with an empty error message.
			return true;
		}

		public override bool SupportsItemsOfType(IProjectItemDescriptor descriptor)
		{
			// Accepts project item types except the robot program descriptors.
			return descriptor.IsProjectItemType() && !UserRobotProjectManager.RobotProgramDescriptors.Contains(descriptor);
		}

		public override bool IsVisible
		{
			get
			{
				// A top-level group is visible; a nested one takes its parent's visibility, which
				// recurses up the chain.
				if (Group == null)
					return true;

				return Group.IsVisible;
			}
		}

		public void DoDragDrop(DependencyObject source)
		{
			// The data is keyed by IGroupableItem, matching FillDragData, and only Move is
			// offered.
			DragDrop.DoDragDrop(source, new DataObject(typeof(IGroupableItem),this), DragDropEffects.Move);
		}

		public DragDropEffects FillDragData(IDataObject dataObject)
		{
			dataObject.SetData(typeof(IGroupableItem), this);
			return DragDropEffects.Move;
		}
	}
}
