/*
 * Models user-defined data types in a project's global data, such as structures and unions, along
 * with inert placeholders and the members the types hold. It also handles drag-and-drop moves of
 * members between types and conversion to and from the serialized type_t schema. A DataType files
 * itself under the global types group on construction, and joins the manager's project when asked
 * to. Member-bearing types keep an observable member list, and every add or remove triggers
 * ReinitializeDependOn, which refreshes the other types and variables that use the changed type.
 * Dependency checks and counts recurse through member types with a stack so that cycles end the
 * walk. Drops add the dragged member to the target first, then remove it from its old owner, then
 * repoint its DataType.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary.Global
{
	/// <summary>
	/// Base for every global data type: holds name, comment, id and group, registers with the
	/// project when asked to, and declares the member, serialization, dependency and drag-and-drop
	/// operations that subclasses implement. Property setters raise change notifications only when
	/// the value actually changes.
	/// </summary>
	public abstract class DataType : ErrorLogImpl, IGlobalItem, IGroupableItem, INamedItemBase, IDisposable, IDragDropDataSource
	{
		private string _name;
		private GlobalDataManager _manager;
		private string _id;
		private string _comment;
		/// <summary>
		/// Group the type is filed under; set through the Group property so the old and new groups
		/// receive OnItemMoved calls.
		/// </summary>
		private IItemGroup _group;
		/// <summary>
		/// Fixed in the constructor; when false the type is never added to or removed from the
		/// project and group moves are not reported.
		/// </summary>
		private bool _registerWithProject;

		public DataType(GlobalDataManager manager, bool registerWithProject)
			: base(string.Empty)
		{
			// Must be assigned before Group is set below, because the Group setter reads it to
			// decide whether to notify the group.
			_registerWithProject = registerWithProject;
			_manager = manager ?? throw new ArgumentNullException(nameof(manager));
			// Every instance starts with a fresh GUID string; FromGlobalData later overwrites it
			// through the Id setter.
			_id = Guid.NewGuid().ToString();
			// The group is set before project registration, so a registered type already has its
			// group when AddGroupable runs.
			Group = GlobalDataTypesGroup.GetOrCreate(_manager.Project);
			if (_registerWithProject)
				_manager.Project?.AddGroupable(this);
		}

		public abstract int Size { get; }

		public string DisplayName => Name;

		/// <summary>
		/// Changing the name also raises DisplayName, since DisplayName simply returns Name and
		/// bound views would otherwise keep the old text.
		/// </summary>
		public virtual string Name
		{
			get { return _name; }
			set
			{
				if (_name != value)
				{
					_name = value;
					NotifyPropertyChanged(nameof(Name));
					NotifyPropertyChanged(nameof(DisplayName));
				}
			}
		}

		public GlobalDataManager Manager => _manager;

		/// <summary>
		/// ID (automatically generated and not modifiable by the user)
		/// </summary>
		public string Id
		{
			get { return _id; }
			// Null, empty or unchanged values are ignored, so the id can never be cleared. For
			// registered types the item is removed from the project before the id changes and
			// added back afterward, so the project entry is redone with the new id.
			set
			{
				if (_id != value && !string.IsNullOrEmpty(value))
				{
					if (_registerWithProject)
						_manager.Project?.RemoveGroupable(this);
					_id = value;
					NotifyPropertyChanged(nameof(Id));
					if (_registerWithProject && !string.IsNullOrEmpty(value))
						_manager.Project?.AddGroupable(this);
				}
			}
		}

		public virtual string Comment
		{
			get { return _comment; }
			set
			{
				if (_comment != value)
				{
					_comment = value;
					NotifyPropertyChanged(nameof(Comment));
				}
			}
		}

		/// <summary>
		/// Gives the organization (GlobalVariableGroup) to which the DataType belongs.
		/// </summary>
		[XmlIgnore]
		public IItemGroup Group
		{
			get
			{
				return _group;
			}
			set
			{
				// The old group is told the item left (true) and the new group that it arrived
				// (false); each call is skipped when that group is null or the type is not
				// registered.
				if (_group != value)
				{
					if (_registerWithProject && _group != null)
						_group.OnItemMoved(this, true);
					_group = value;
					if (_registerWithProject && _group != null)
						_group.OnItemMoved(this, false);
					NotifyPropertyChanged(nameof(Group));
				}
			}
		}

		public abstract int CalculateDependencyCount(Stack<DataType> dependencyStack);

		/// <summary>
		/// Refreshes whatever uses this type after its members change: for each manager type that
		/// DependsOn this one, its structure members typed as this type are reinitialized; then
		/// every variable that depends on this type reinitializes its members. AddMemberCore and
		/// RemoveMemberCore call this, so each member edit runs the whole walk.
		/// </summary>
		public void ReinitializeDependOn()
		{
			// The matches are materialized with ToList, so the set of dependent types is fixed
			// before any reinitialization runs.
			var typesDependingOnCurrentType = _manager.Types.Where((t) => t.DependsOn(this)).ToList();
			foreach (var typeDependingOnCurrentType in typesDependingOnCurrentType)
			{
				var members = typeDependingOnCurrentType.Members.OfType<DataTypeStructureMember>().ToList();
				ReinitializeDependOnMembers(members);
			}
			// Variables
			var variablesDependingOnCurrentType = _manager.Variables.Where((v) => v.DependsOn(this)).ToList();
			foreach (var variableDependsOn in variablesDependingOnCurrentType)
			{
				variableDependsOn.ReinitializeMembers();
			}
		}

		/// <summary>
		/// Reinitializes the StructureMembers whose DataType is the current type, searching nested members recursively.
		/// </summary>
		/// <param name="typeMembers">A list of DataTypeMembers, on which the DataType depends.</param>
		private void ReinitializeDependOnMembers(System.Collections.IEnumerable typeMembers)
		{
			foreach (var typeMember in typeMembers)
			{
				// If member is a StructureMember, check if it is equal to the current type name
				var structMember = typeMember as DataTypeStructureMember;
				// Non-structure members are skipped. A member typed as this type is reinitialized
				// and not searched further; otherwise its nested members are searched, so a match
				// at any depth is found.
				if (structMember != null)
				{
					// If it is different, check all the members recursively
					if (CompareDataTypeName(structMember.Type, Name)) { structMember.ReinitializeMembers(); }
					else if (structMember.HasMembers)
					{
						// recursive call to ReinitializeDependOn
						ReinitializeDependOnMembers(structMember.Members);
					}
				}
			}
		}

		#region IDisposable
		public bool IsDisposed { get; private set; } = false;
		#endregion

		/// <summary>
		/// Removes the type from the project only if it was registered, then drops the manager
		/// reference; afterward Manager returns null and IsDisposed is true.
		/// </summary>
		public virtual void Dispose()
		{
			if (_registerWithProject)
				_manager?.Project?.RemoveGroupable(this);
			_manager = null;
			IsDisposed = true;
		}

		#region Static methods
		/// <summary>
		/// Compare two type names by removing the leading question mark character if any.
		/// </summary>
		/// <param name="a">The first type name to compare.</param>
		/// <param name="b">The second type name to compare.</param>
		public static bool CompareDataTypeName(string a, string b)
		{
			// Trim strips question marks from both ends and null becomes empty; then one leading
			// "lib:" prefix is dropped and the rest compared case-insensitively. Example:
			// "?lib:Motor" becomes "Motor" and equals "MOTOR"; null equals "" and "?".
			a = a?.Trim('?') ?? string.Empty;
			b = b?.Trim('?') ?? string.Empty;
			if (a.StartsWith("lib:"))
				a = a.Substring(4);
			if (b.StartsWith("lib:"))
				b = b.Substring(4);
			return a.ToUpperInvariant().CompareTo(b.ToUpperInvariant()) == 0;
		}

		public abstract bool DependsOn(DataType other);

		public abstract System.Collections.IEnumerable Members { get; }

		public abstract bool HasMembers { get; }

		public abstract IEnumerable<string> SupportedTypes { get; }

		public abstract void UpdateMembers();

		/// <summary>
		/// Builds a concrete type by matching the runtime type of Definition: structure, union,
		/// enumeration or bit field. Name, Id and Comment are set in the object initializer after
		/// construction, so the Id setter re-registers the new type under the stored id. Members
		/// are appended with index -1 in stored order. Any other definition kind throws
		/// NotImplementedException.
		/// </summary>
		public static DataType FromGlobalData(GlobalDataManager manager, type_t type)
		{
			if (type == null)
				throw new ArgumentNullException("No data type.");

			if (type.Definition is structure_t str)
			{
				var retval = new DataTypeStructure(manager) { Name = str.name, Id = str.id, Comment = str.comment };
				foreach (var member in str.members)
					retval.AddMember(DataTypeStructureMember.FromGlobalData(retval, member), -1);
				return retval;
			}
			if (type.Definition is union_t uni)
			{
				var retval = new DataTypeUnion(manager) { Name = uni.name, Id = uni.id, Comment = uni.comment };
				foreach (var member in uni.members)
					retval.AddMember(DataTypeStructureMember.FromGlobalData(retval, member), -1);
				return retval;
			}
			if (type.Definition is enumerated_t enm)
			{
				var retval = new DataTypeEnum(manager) { Name = enm.name, Id = enm.id, Comment = enm.comment };
				foreach (var value in enm.values)
					retval.AddMember(DataTypeEnumMember.FromGlobalData(retval, value), -1);
				return retval;
			}
			if (type.Definition is bitField_t field)
			{
				var retval = new DataTypeBitField(manager) { Name = field.name, Id = field.id, Base = field.@base, Comment = field.comment };
				foreach (var bit in field.bits)
					retval.AddMember(DataTypeBitFieldMember.FromGlobalData(retval, bit), -1);
				return retval;
			}
			throw new NotImplementedException($"Type definition {type.Definition} not yet implemented.");
		}

		public abstract type_t ToGlobalData();

		#endregion

		public abstract void AddMember(DataTypeMember newMember, int index);

		public abstract DataTypeMember AddMember(string name, int index = -1);

		public abstract void RemoveMember(DataTypeMember memberToRemove);
		#region Drag and Drop

		/// <summary>
		/// Non-virtual and always true, so the DragEnable guards in this file never return early.
		/// </summary>
		public bool DragEnable => true;

		/// <summary>
		/// Begins drag and drop operation.
		/// </summary>
		/// <param name="source">The source FrameworkElement, where the operation is initiated from (needed to detect drop on the same control).</param>
		public void DoDragDrop(DependencyObject source)
		{
			if (!DragEnable)
				return;
			// The whole type is offered under the IGroupableItem format and only as a move, unlike
			// members, which use the DataTypeMember format.
			DataObject dragData = new DataObject(typeof(IGroupableItem), this);
			DragDrop.DoDragDrop(source, dragData, DragDropEffects.Move);
		}

		/// <summary>
		/// Appends drag data to the DnD object.
		/// </summary>
		/// <param name="dataObject">The data object to which the data should be appended.</param>
		/// <returns>The logical OR-d drag and drop effect values needed for the drag operation.</returns>
		public DragDropEffects FillDragData(IDataObject dataObject)
		{
			if (!DragEnable)
				return DragDropEffects.None;
			dataObject.SetData(typeof(IGroupableItem), this);
			return DragDropEffects.Move;
		}

		/// <summary>
		/// Only a DataTypeMember payload is considered. Structure members may land on structures or
		/// unions; enum members only on an enumeration, and only when the dragged member's own
		/// enumeration HasMoreThanTwoMembers. A valid pair is still refused if this type already
		/// has a member of that name or depends on the member's current owner. Effects and Handled
		/// are set on every path.
		/// </summary>
		public virtual void DoDragOver(DragEventArgs e)
		{
			if (!DragEnable)
				return;

			DragDropEffects effects = DragDropEffects.None;
			var type = e.Data.GetData(typeof(DataTypeMember));
			var memberStructure = type as DataTypeMember;
			if (memberStructure == null)
			{
				e.Effects = effects;
				e.Handled = true;
				return;
			}

			var isStructUnion = type is DataTypeStructureMember && (this is DataTypeStructure || this is DataTypeUnion);
			var isEnumValid = type is DataTypeEnumMember && this is DataTypeEnum;
			var isEnumFieldMaskable = type is DataTypeEnumMember fieldEnum && (fieldEnum.DataType as DataTypeEnum).HasMoreThanTwoMembers();
			var validDrag = isStructUnion || (isEnumValid && isEnumFieldMaskable);
			if (!validDrag)
			{
				effects = DragDropEffects.None;
			}
			else
			{
				if (memberStructure != null)
				{
					// Exclusion is off, so any member of this type with the same name blocks the
					// move; dragging a member over its own owner finds the member itself and
					// yields None.
					validDrag &= !HasMemberWithSameName(memberStructure.Name, memberStructure, false) && !DependsOn(memberStructure.DataType);
				}
				effects = validDrag ? DragDropEffects.Move : DragDropEffects.None;
			}

			e.Effects = effects;
			e.Handled = true;
		}

		/// <summary>
		/// The member is added here first, then removed through memberStructure.DataType, which
		/// still points to the old owner, and only then repointed. Repointing before the removal
		/// would make RemoveMember run against this type and take the member straight back out.
		/// </summary>
		public virtual void DoDrop(DragEventArgs e)
		{
			if (!DragEnable)
				return;

			var type = e.Data.GetData(typeof(DataTypeMember));
			var memberStructure = type as DataTypeMember;
			if (memberStructure == null)
				return;

			AddMember(memberStructure, -1);

			// Remove item from the previous parent, if one exists.
			memberStructure.DataType.RemoveMember(memberStructure);

			memberStructure.DataType = this;
		}
		#endregion


		#region Non ovirridable members


		public abstract void FromGlobalData(type_t type);

		public abstract void MoveMember(DataType newDataType, DataTypeMember memberToMove, int index);

		public abstract int IndexOfMember(DataTypeMember member);

		public abstract bool HasMemberWithSameName(string memberName, IGlobalItem globalItem, bool exludeGlobalItem);

		#endregion
	}

    /// <summary>
    /// Base for members of a data type: name, comment, a HasParent flag and a back-reference to the
    /// owning DataType, through which Manager and the drag-and-drop checks are reached.
    /// </summary>
    public abstract class DataTypeMember : ErrorLogImpl, IGlobalItem
    {
		private string _name;
		private string _comment;
		private bool _hasParent;

		public DataTypeMember(DataType dataType)
			: base(string.Empty)
		{
			DataType = dataType;
		}

		public abstract bool HasMembers { get; }

		public abstract System.Collections.IEnumerable Members { get; }

		public virtual string Name
		{
			get { return _name; }
			set
			{
				if (_name != value)
				{
					_name = value;
					NotifyPropertyChanged(nameof(Name));
				}
			}
		}

		public virtual string Comment
		{
			get { return _comment; }
			set
			{
				if (_comment != value)
				{
					_comment = value;
					NotifyPropertyChanged(nameof(Comment));
				}
			}
		}

		public bool HasParent
		{
			get { return _hasParent; }
			set
			{
				if (_hasParent != value)
				{
					_hasParent = value;
					NotifyPropertyChanged(nameof(HasParent));
				}
			}
		}

		public GlobalDataManager Manager => DataType?.Manager;

		/// <summary>
		/// Plain auto-property without change notification; move and drop code reassigns it after
		/// the member changes owner.
		/// </summary>
		public DataType DataType { get; set; }

		public virtual bool IsDeleteEnabled => true;
		public abstract baseMember_t ToGlobalData();
		#region Drag and Drop

        /// <summary>
        /// Begins drag and drop operation.
        /// </summary>
        /// <param name="source">The source FrameworkElement, where the operation is initiated from (needed to detect drop on the same control).</param>
        public void DoDragDrop(DependencyObject source)
        {
            // The owner must be set, since the guard reads its DragEnable. Members offer copy or
            // move under the DataTypeMember format, which both the type and member drop handlers
            // read.
            if (!DataType.DragEnable)
                return;
            DataObject dragData = new DataObject(typeof(DataTypeMember), this);
            DragDrop.DoDragDrop(source, dragData, DragDropEffects.Copy | DragDropEffects.Move);
        }

        public void DoDragOver(DragEventArgs e)
        {
            if (!DataType.DragEnable)
                return;

            DragDropEffects effects = DragDropEffects.None;
            var type = e.Data.GetData(typeof(DataTypeMember));
            var memberStructure = type as DataTypeMember;
            if (memberStructure == null)
                return;

            var isStructUnion = type is DataTypeStructureMember && (DataType is DataTypeStructure || DataType is DataTypeUnion);
            var isEnumValid = type is DataTypeEnumMember && DataType is DataTypeEnum;
            var isEnumFieldMaskable = type is DataTypeEnumMember fieldEnum && (fieldEnum.DataType as DataTypeEnum).HasMoreThanTwoMembers();
            var validDrag = isStructUnion || (isEnumValid && isEnumFieldMaskable);
            if (!validDrag)
            {
                effects = DragDropEffects.None;
            }
            else
            {
                // if not moving in the same structure, we need to check for the name conflict
                if (DataType.Name != memberStructure.DataType.Name)
                {
                    // The same-owner test uses the case-sensitive != on names; when the names
                    // match, the move is a reorder inside one type and neither the name clash nor
                    // the dependency check is made.
                    var destStruct = DataType;
                    validDrag &= !destStruct.HasMemberWithSameName(memberStructure.Name, this, false) && !destStruct.DependsOn(memberStructure.DataType);
                }
                effects = validDrag ? DragDropEffects.Move : DragDropEffects.None;
            }

            e.Effects = effects;
            e.Handled = true;
        }

        public void DoDrop(DragEventArgs e)
        {
            if (!DataType.DragEnable)
                return;

            var type = e.Data.GetData(typeof(DataTypeMember));
            var memberStructure = type as DataTypeMember;
            if (memberStructure == null)
                return;

            // Same order as DataType.DoDrop: add to this member's owner, remove from the old owner
            // while the dragged member still points to it, then repoint. Index -1 puts the dropped
            // member at the end, not at this member's position.
            DataType.AddMember(memberStructure, -1);

            memberStructure.DataType.RemoveMember(memberStructure);

            memberStructure.DataType = DataType;
        }
        #endregion

		public abstract DataTypeMember FindMemberByName(String name);
	}

    /// <summary>
    /// Base for types that keep an ordered, observable list of T members. Any collection change or
    /// any member property change raises PropertyChanged for Members, so views bound to Members
    /// refresh. Always registers with the project.
    /// </summary>
    public abstract class DataTypeWithMembers<T> : DataType where T : DataTypeMember
	{
		/// <summary>
		/// Changed only through AddMemberCore and RemoveMemberCore, which keep the member event
		/// handlers and the dependent types in step.
		/// </summary>
		private readonly System.Collections.ObjectModel.ObservableCollection<T> _members = new System.Collections.ObjectModel.ObservableCollection<T>();

		public DataTypeWithMembers(GlobalDataManager manager)
			: base(manager, true)
		{
			_members.CollectionChanged += TypeMembers_CollectionChanged;
		}

		/// <summary>
		/// Handles the member changed event (add, remove).
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TypeMembers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			NotifyPropertyChanged(nameof(Members));
		}

		/// <summary>
		/// Case-insensitive depth-first search: each top-level member is matched by name, then
		/// asked to search its own members; the first hit wins. A nested hit that is not a T counts
		/// as no hit and the search moves on. Returns null when nothing matches or the list is
		/// empty.
		/// </summary>
		public T FindMemberByName(String name)
		{
			if (HasMembers)
			{
				foreach (var member in _members)
				{
					if (String.Equals(member.Name, name, StringComparison.OrdinalIgnoreCase))
					{
						return member;
					}
					else
					{
						var structMember = member.FindMemberByName(name) as T;
						if (structMember != null)
						{
							return structMember;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Implements the members of the data type. Each leaf is a member of the data type.
		/// </summary>
		public override System.Collections.IEnumerable Members
		{
			get { return _members; }
		}

		/// <summary>
		/// Adds a handler for the <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
		/// </summary>
		/// <param name="member"></param>
		private void AddEventHandlersToMember(T member)
		{
			member.PropertyChanged += Member_PropertyChanged;
		}

		/// <summary>
		/// Removes the handler for the <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
		/// </summary>
		/// <param name="member"></param>
		private void RemoveEventHandlersToMember(T member)
		{
			member.PropertyChanged -= Member_PropertyChanged;
		}

		private void Member_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// update the list of members.
			NotifyPropertyChanged(nameof(Members));
		}

		protected IEnumerable<T> TypeMembers => _members;

		public override bool HasMembers => _members.Any();

		/// <summary>
		/// Adds a new member to the data type.
		/// </summary>
		/// <param name="member">The new member</param>
		/// <param name="index">The position of the new member; out of range appends it.</param>
		protected void AddMemberCore(T member, int index)
		{
			// Any negative index or one past Count appends; Count itself is a valid Insert
			// position and also lands last. Example with 3 members: index 1 inserts second, while
			// 3, 7 and -1 all place it fourth.
			if (index < 0 || index > _members.Count)
				_members.Add(member);
			else
				_members.Insert(index, member);
			// The handler is hooked after insertion, then the types and variables that use this
			// type are refreshed.
			AddEventHandlersToMember(member);
			ReinitializeDependOn();
		}

		/// <summary>
		/// Handler removal and the dependency refresh run even when the member was not in the list.
		/// </summary>
		protected void RemoveMemberCore(T member)
		{
			_members.Remove(member);
			RemoveEventHandlersToMember(member);
			ReinitializeDependOn();
		}

		protected void RemoveMemberAt(int idx)
		{
			// An index outside 0..Count-1 throws before anything is removed.
			var member = _members[idx];
			RemoveMemberCore(member);
		}

		protected int IndexOfMemberCore(T member)
		{
			return _members.IndexOf(member);
		}

		public override void UpdateMembers()
		{
			// nothing to do for this type.
		}

        /// <summary>
        /// Detaches the collection handler before the base class unregisters from the project and
        /// drops the manager.
        /// </summary>
        public override void Dispose()
		{
			_members.CollectionChanged -= TypeMembers_CollectionChanged;
			base.Dispose();
		}
	}

    /// <summary>
    /// Inert INewItemPlaceHolder type: built with registerWithProject false, so it is neither added
    /// to the project nor reported to its group, and every member operation does nothing or returns
    /// null, 0, -1 or false.
    /// </summary>
    public class DataTypeNewItemPlaceHolder : DataType, INewItemPlaceHolder
    {
        public DataTypeNewItemPlaceHolder(GlobalDataManager globalDataManager) : base(globalDataManager, registerWithProject: false)
        {
        }

        public override System.Collections.IEnumerable Members => null;

        public override int Size => 0;

        public override bool HasMembers => false;

        public override IEnumerable<string> SupportedTypes => null;

        public override int CalculateDependencyCount(Stack<DataType> dependencyStack)
        {
            return 0;
        }

        public override type_t ToGlobalData()
        {
            return null;
        }

        public override void AddMember(DataTypeMember newMember, int index)
        {
        }

        public override DataTypeMember AddMember(string name, int index)
        {
            return null;
        }

        public override void RemoveMember(DataTypeMember memberToRemove)
        {
        }

        public override void FromGlobalData(type_t type)
        {
        }

        public override bool DependsOn(DataType other)
        {
            return false;
        }

        public override void MoveMember(DataType newDataType, DataTypeMember memberToMove, int index)
        {
        }

        public override int IndexOfMember(DataTypeMember member)
        {
            return -1;
        }

        public override bool HasMemberWithSameName(string memberName, IGlobalItem globalItem, bool exludeGlobalItem)
        {
            return false;
        }

        public override void UpdateMembers()
        {
        }
    }

    /// <summary>
    /// Inert member counterpart: no members, nothing to serialize and no name lookup results.
    /// </summary>
    public class DataTypeVariableNewItemPlaceHolder : DataTypeMember, INewItemPlaceHolder
    {
		public override bool HasMembers => false;

		public override System.Collections.IEnumerable Members => null;

		public DataTypeVariableNewItemPlaceHolder(DataType dataType) : base(dataType)
        {
        }
        public override baseMember_t ToGlobalData()
		{
			return null;
		}
		public override DataTypeMember FindMemberByName(string name)
		{
			return null;
		}
		
    }


    /// <summary>
    /// Base for structures and unions, whose members are all DataTypeStructureMember. Adds
    /// dependency detection and counting across member types, case-insensitive name clash checks
    /// and member moves.
    /// </summary>
    public abstract class DataTypeSequential : DataTypeWithMembers<DataTypeStructureMember>
	{
		protected DataTypeSequential(GlobalDataManager manager)
			: base(manager)
		{
		}

		public override IEnumerable<string> SupportedTypes
		{
			// Candidate type names come from the manager's completion list for this type.
			get { return Manager.GetTypeCompletionList().GetTypes(this); }
		}

		public override void AddMember(DataTypeMember newMember, int index)
		{
			// Members of any other kind are ignored without error.
			if (newMember is DataTypeStructureMember str)
			{
				AddMemberCore(str, index);
			}
		}

		public override DataTypeMember AddMember(string name, int index)
		{
			// A member created by name starts with the type "BOOL".
			var newMember = new DataTypeStructureMember(this) { Name = name, Type = "BOOL" };
			AddMemberCore(newMember, index);
			return newMember;
		}

		public override void MoveMember(DataType newDataType, DataTypeMember memberToMove, int index)
		{
			if (memberToMove is DataTypeStructureMember memberStruct)
			{
				// Remove here, add to the target, then repoint, the same order as the drop
				// handlers; a member of another kind stays where it is.
				RemoveMember(memberStruct);
				newDataType.AddMember(memberStruct, index);
				memberStruct.DataType = newDataType;
			}
		}

		public override void RemoveMember(DataTypeMember memberToRemove)
		{
			if (memberToRemove is DataTypeStructureMember memberStruct)
				RemoveMemberCore(memberStruct);
		}


		/// <summary>
		/// Indicates whether this data type depends on another one (the type is a member of the other type).
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public override bool DependsOn(DataType other)
		{
			// One stack per call holds the chain of member types being descended and is shared by
			// all top-level members; the first member that reaches other ends the search with
			// true.
			var dependencyStack = new Stack<DataType>();

			foreach (var member in TypeMembers)
			{
				var dependsOnOther = MemberDependsOn(member, other, dependencyStack);
				if (dependsOnOther)
					return true;
			}
			return false;
		}

		private bool MemberDependsOn(DataTypeStructureMember member, DataType other, Stack<DataType> dependencyStack)
		{
			// A member whose type resolves to no DataType compares as an empty name and is not
			// descended.
			var memberDataType = member.TypeDefinition?.DataType;
			if (CompareDataTypeName(memberDataType?.Name, other.Name))
				return true;
			// A type already on the stack means the walk has looped back; this is reported as a
			// dependency, which ends the recursion.
			if (dependencyStack.Contains(memberDataType))
				return true;
			if (memberDataType != null && memberDataType.HasMembers)
			{
				dependencyStack.Push(memberDataType);
				foreach (var subMember in memberDataType.Members)
				{
					var subMemberStruct = subMember as DataTypeStructureMember;
					if (subMemberStruct != null && MemberDependsOn(subMemberStruct, other, dependencyStack))
						return true;
				}
				dependencyStack.Pop();
			}
			return false;
		}

		/// <summary>
		/// Each member whose type resolves counts 1 plus that type's own count, found with the same
		/// stack; a type already on the stack counts 0, so cycles end. A type reached through
		/// several members is counted each time. Example: A has member b of structure B, and B has
		/// x and y of an empty structure C; x and y each give 1 + 0, B gives 2, so b gives 3.
		/// </summary>
		private int MemberDependencyCounter(DataTypeStructureMember member, Stack<DataType> dependencyStack)
		{
			var memberDataType = member.TypeDefinition?.DataType;
			if (memberDataType == null)
				return 0;
			if (dependencyStack.Contains(memberDataType))
				return 0;
			dependencyStack.Push(memberDataType);
			var count = 1 + memberDataType.CalculateDependencyCount(dependencyStack);
			dependencyStack.Pop();
			return count;
		}

		/// <summary>
		/// Asks each member to refresh its resolved type definition.
		/// </summary>
		public override void UpdateMembers()
		{
			foreach (var member in TypeMembers)
				member.UpdateTypeDefinition();
		}

		public override int IndexOfMember(DataTypeMember member)
		{
			if (member is DataTypeStructureMember memberStruct)
				return IndexOfMemberCore(memberStruct);
			return -1;
		}

		public override bool HasMemberWithSameName(string memberName, IGlobalItem globalItem, bool exludeGlobalItem)
		{
			if (exludeGlobalItem)
				return TypeMembers.Except(Enumerable.Repeat(globalItem, 1)).Any(m => string.Compare(m.Name, memberName, true) == 0);
			return TypeMembers.Any(m => string.Compare(m.Name, memberName, true) == 0);
		}

		public override int CalculateDependencyCount(Stack<DataType> dependencyStack)
		{
			var count = 0;
			if (Members != null)
			{
				foreach (var member in TypeMembers)
				{
					count += MemberDependencyCounter(member, dependencyStack);
				}
			}
			return count;
		}
	}

    /// <summary>
    /// Structure whose Size is the sum of its members' sizes.
    /// </summary>
    public class DataTypeStructure : DataTypeSequential
	{

		public DataTypeStructure(GlobalDataManager manager)
			: base(manager)
		{
		}

		public override int Size
		{
			get
			{
				// Each member's byte size comes from the manager, using its type, string length
				// and dimensions; no alignment is added here. Example: members of 2 and 4 bytes
				// give 6; no members gives 0.
				var size = 0;
				foreach (var member in Members.OfType<DataTypeStructureMember>())
				{
					size += Manager.CalculateSizeInBytes(member.Type, member.StringLength, member.Dimensions);
				}
				return size;
			}
		}

		#region Serialization

		/// <summary>
		/// Writes name, comment, id and the members in list order into a structure_t.
		/// </summary>
		public override type_t ToGlobalData()
		{
			return new type_t()
			{
				Definition = new structure_t()
				{
					name = Name,
					comment = Comment,
					id = Id,
					members = TypeMembers.Select((member) => member.ToGlobalData() as baseVariable_t).ToArray()
				}
			};
		}

		public override void FromGlobalData(type_t type)
		{
			// Applies only to a structure_t definition; any other kind is ignored. Members are
			// appended after any already present.
			if (type.Definition is structure_t str)
			{
				Name = str.name;
				Id = str.id;
				Comment = str.comment;
				foreach (var member in str.members)
					AddMember(DataTypeStructureMember.FromGlobalData(this, member), -1);
			}
		}
		#endregion

		#region ISubject members

		/// <summary>
		/// Raises initial-value notifications on every leaf member, descending through members
		/// whose type is not simple.
		/// </summary>
		public void NotifyMembersInitialValueChanged()
		{
			NotifyLeafMembersInitialValueChanged(TypeMembers);
		}

		private void NotifyLeafMembersInitialValueChanged(IEnumerable<DataTypeStructureMember> members)
		{
			foreach (var member in members)
			{
				// With a known type definition, recurse when it is not simple; with an unknown
				// one, recurse when the member has nested members. Anything else is a leaf and is
				// notified.
				if (!member?.TypeDefinition?.IsSimpleType ?? member.Members.Cast<DataTypeStructureMember>().Any())
					NotifyLeafMembersInitialValueChanged(member.Members.Cast<DataTypeStructureMember>());
				else
					member.NotifyOnlyInitialValueChanged();
			}
		}
		#endregion
	}

    /// <summary>
    /// Union whose Size is the largest member size.
    /// </summary>
    public class DataTypeUnion : DataTypeSequential
	{

		public DataTypeUnion(GlobalDataManager manager)
			: base(manager)
		{
		}

		public override int Size
		{
			get
			{
				var size = 0;
				foreach (var member in Members.OfType<DataTypeStructureMember>())
				{
					// Example: members of 2, 8 and 4 bytes give 8; no members gives 0.
					var memberSize = Manager.CalculateSizeInBytes(member.Type, member.StringLength, member.Dimensions);
					if (size < memberSize)
						size = memberSize;
				}
				return size;
			}
		}

		#region Serialization

		/// <summary>
		/// Same layout as the structure form, written as a union_t.
		/// </summary>
		public override type_t ToGlobalData()
		{
			return new type_t()
			{
				Definition = new union_t()
				{
					name = Name,
					comment = Comment,
					id = Id,
					members = TypeMembers.Select(member => member.ToGlobalData() as baseVariable_t).ToArray()
				}
			};
		}

		public override void FromGlobalData(type_t type)
		{
			// Applies only to a union_t; members are appended after any already present.
			if (type.Definition is union_t uni)
			{
				Name = uni.name;
				Id = uni.id;
				Comment = uni.comment;
				foreach (var member in uni.members)
					AddMember(DataTypeStructureMember.FromGlobalData(this, member), -1);
			}
		}
		#endregion

		#region ISubject members

		public void NotifyMembersInitialValueChanged()
		{
			NotifyLeafMembersInitialValueChanged(TypeMembers);
		}

		private void NotifyLeafMembersInitialValueChanged(IEnumerable<DataTypeStructureMember> members)
		{
			foreach (var member in members)
			{
				// Same leaf rule as the structure version: recurse on non-simple or unresolved
				// members that have nested members, otherwise notify.
				if (!member?.TypeDefinition?.IsSimpleType ?? member.Members.Cast<DataTypeStructureMember>().Any())
					NotifyLeafMembersInitialValueChanged(member.Members.Cast<DataTypeStructureMember>());
				else
					member.NotifyOnlyInitialValueChanged();
			}
		}
		#endregion
	}




}
