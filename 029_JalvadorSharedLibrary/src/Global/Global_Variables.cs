/*
 * Models the global variables of a project: each variable holds a name, type, string length, array
 * dimensions and a binding, and exposes them to the editor through property-change notifications.
 * Changing the type, string length or dimensions first asks the binding's manager whether the new
 * size fits. Only then is the value stored and the binding reallocated, and the variable's nested
 * member variables are rebuilt from the type definition or from the array dimensions. The derived
 * variable class adds an offset, computed by summing the sizes of the globally bound variables
 * listed before it, and writes offset and size when serialized. Variables created as top-level
 * entries register and unregister themselves with the project and place themselves in one
 * per-project group, found by a fixed id or created on first use, whose visibility follows the
 * project's items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Global.Binding;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary.Global
{

	/// <summary>
	/// Common base class for global variables
	/// </summary>
	[DebuggerDisplay("Name:{_name}, Type:{_type}, IsReadOnly:{_isReadOnly}")]
	public class BaseVariable : Jalvador.SharedLibrary.ErrorLogImpl, IGroupableItem, IGlobalItemWithTypeAndDimensionsAndAttribute, IDragDropSource, IDragDropTarget, IBindingTarget, IHasTypeDefinition, IDisposable
	{
		#region Implementation of IGroupableItem

		private IItemGroup _group;

		/// <summary>
		/// Group of the item or null (for top level items)
		/// </summary>
		public IItemGroup Group
		{
			get { return _group; }
			set
			{
				// When registering with the project, the old group is told of the removal (true)
				// before the field changes, and the new group of the addition (false) after, so
				// each group sees the item in the state it expects.
				if (_group != value)
				{
					if (_registerWithProject && _group != null)
					{
						_group.OnItemMoved(this, true);
					}

					_group = value;

					if (_registerWithProject && _group != null)
					{
						_group.OnItemMoved(this, false);
					}

					NotifyPropertyChanged(nameof(Group));
				}
			}
		}

		private string _id;

		/// <summary>
		/// Id of group/item 
		/// </summary>
		public string Id
		{
			get { return _id; }
			set
			{
				// Null, empty and unchanged ids are ignored. The project entry is removed under
				// the old id and added back under the new one, so the project's registration
				// always uses the current id.
				if (_id != value && !String.IsNullOrEmpty(value))
				{
					// Deregister the id
					if (_registerWithProject) Manager.Project?.RemoveGroupable(this);
					_id = value;
					NotifyPropertyChanged(nameof(Id));
					if (_registerWithProject && !String.IsNullOrEmpty(value)) Manager.Project?.AddGroupable(this);
				}
			}
		}
		#endregion

		/// <summary>
		/// Create a new empty variable
		/// </summary>
		/// <param name="registerWithProject">Variable registers itself with the project</param>
		public BaseVariable(GlobalDataManager manager, bool registerWithProject) : base(string.Empty)
		{
			// The order matters: the flag must be set before Group is assigned, because the Group
			// setter reads it; Manager must be set before GetOrCreate reads Manager.Project; and
			// the id must exist before AddGroupable.
			_registerWithProject = registerWithProject;
			Manager = manager;
			_id = Guid.NewGuid().ToString();
			Group = GlobalVariablesGroup.GetOrCreate(Manager.Project);
			if (_registerWithProject) Manager.Project?.AddGroupable(this);
		}

		private GlobalDataManager _manager;

		public GlobalDataManager Manager
		{
			get { return _manager; }
			private set { _manager = value; }
		}

		private readonly ObservableCollection<BaseVariable> _members = new ObservableCollection<BaseVariable>();

		private bool _hasParent;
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

		/// <summary>
		/// Parent of this item
		/// </summary>
		public BaseVariable Parent { get; }

		/// <summary>
		/// Create a nested variable
		/// </summary>
		/// <param name="parent">Parent variable</param>
		public BaseVariable(GlobalDataManager manager, BaseVariable parent) : base(string.Empty)
		{
			// Nested variables leave _registerWithProject false and assign no group or id. They
			// are never added to the project, and Dispose does not remove them.
			Manager = manager;
			Parent = parent;
		}

		private BaseVariable() : base(string.Empty)
		{
		}

		public int Size
		{
			// Integer division of the manager's result by 8; for example, a result of 20 gives 2.
			// Unlike SizeInBytes, this needs a non-null Manager.
			get { return Manager.CalculateSizeInBytes(VariableType, StringLength.ToString(), Dimensions) / 8; }
		}

		public int SizeInBytes
		{
			// Returns 0 once Dispose has cleared Manager.
			get { return Manager == null ? 0 : Manager.CalculateSizeInBytes(VariableType, StringLength.ToString(), Dimensions); }
		}
		private bool _registerWithProject;
		private string _type;
		private string _stringLength;
		private string _dimensions;
		private string _initialValue;
		private bool _isRetain;
		private Jalvador.SharedLibrary.XSD.apiaccess_t _unifiedApiAccess;
		private string _name;
		private TypeDefinition _typeDefinition;

		/// <summary>
		/// Previous size handed to the binding manager as the old size. It stays -1 until one of
		/// the Type, StringLength or Dimensions setters measures it, and those setters share it.
		/// </summary>
		private int _oldSize = -1;
		private bool _isReadOnly;
		private string _comment;
		/// <summary>
		/// True only while the Type setter runs; the StringLength setter reads it to decide whether
		/// to refresh _oldSize.
		/// </summary>
		private bool _isTypeChanged;
		public bool HasMembers
		{
			get { return _members.Any(); }
		}

		public IEnumerable Members
		{
			get { return _members; }
		}

		public IEnumerable<string> SupportedTypes
		{
			// A null filter passed to GetTypes returns the manager's list of type names.
			get { return Manager.GetTypeCompletionList().GetTypes(null); }
		}

		public bool IsDeleteEnabled
		{
			get { return true; }
		}

		public string Name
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
		public string DisplayName { get { return Name; } }

		public string Type
		{
			get { return _type; }
			set
			{
				if (_type != value)
				{
					// Flow: measure the old and new size, ask the binding manager for room, and
					// return early if there is none (the type stays unchanged). Otherwise store
					// the type, reallocate the binding, then look up the type definition, which
					// also rebuilds the members.
					_isTypeChanged = true;

					// newSize stays 0 when Manager, the current type or the string length is
					// missing. That happens on the first assignment to a fresh variable, where
					// _oldSize also keeps -1.
					var newSize = 0;
					if (Manager != null && VariableType != null && StringLength != null)
					{
						_oldSize = Size;
						newSize = Manager.CalculateSizeInBytes(value, StringLength, Dimensions) / 8;
					}

					// Item1 is false when the binding manager reports too little free space; a
					// message has already been shown by then.
					if (!HasFreeBindingSpace(newSize, _oldSize, Properties.Localizable.StrCannotChangeDataType).Item1)
					{
						_isTypeChanged = false;
						return;
					}

					_type = value;
					IBindingManager bindingManager = Manager != null && HasBinding && Binding != null ? Manager.Project.GetBindingManager(Binding.VariableBindingType) : null;
					// Later StringLength changes on STRING variables are reallocated by that
					// setter.
					if (bindingManager != null) bindingManager.ReallocateBinding(this, _oldSize, newSize);

					// Must follow the assignment of _type, since the lookup reads _type.
					UpdateTypeDefinition();
					NotifyPropertyChanged(nameof(Type));
					NotifyPropertyChanged(nameof(VariableType));
					_isTypeChanged = false;
				}
				else
				{
					_isTypeChanged = false;
				}
			}
		}

		public TypeDefinition TypeDefinition
		{
			get { return _typeDefinition; }
			protected set
			{
				// Only a different definition instance triggers the member rebuild, so reassigning
				// the same lookup result leaves the members untouched.
				if (_typeDefinition != value)
				{
					_typeDefinition = value;
					NotifyPropertyChanged("TypeDefinition");
					ReinitializeMembers();
				}
			}
		}

		public bool CanChangeType
		{
			get
			{
				// False only when a binding exists and cannot hold the unsigned-integer type
				// definition. With no binding the type can always change. Reads _manager, which is
				// null after Dispose.
				if (Binding != null && !Binding.SupportsType(_manager.GetTypeCompletionList().GetTypeDefinition(SystemDataTypes.UnsignedInteger.Name)))
				{
					return false;
				}

				return true;
			}
		}

		public string StringLength
		{
			get { return _stringLength; }
			set
			{
				if (_stringLength != value)
				{
					var newSize = 0;
					// Sizes are measured only for STRING variables (case-insensitive). For any
					// other type newSize stays 0, and the value is stored without reallocation.
					if (String.Equals(VariableType, "STRING", StringComparison.OrdinalIgnoreCase) && Manager != null && VariableType != null && StringLength != null)
					{
						// While a Type change is in progress, _oldSize already holds the size from
						// before that change; taking it again here would pick up the new type's size.
						if (!_isTypeChanged) _oldSize = Size;
						newSize = Manager.CalculateSizeInBytes(VariableType, value.ToString(), Dimensions) / 8;
					}

					if (!HasFreeBindingSpace(newSize, _oldSize, Properties.Localizable.StrCannotChangeDataType).Item1) return;

					_stringLength = value;
					IBindingManager bindingManager = Manager != null && HasBinding && Binding != null ? Manager.Project.GetBindingManager(Binding.VariableBindingType) : null;
					// Reallocation follows the same STRING-only rule as the size measurement
					// above.
					if (bindingManager != null && String.Equals(VariableType, "STRING", StringComparison.OrdinalIgnoreCase)) bindingManager.ReallocateBinding(this, _oldSize, newSize);
					NotifyPropertyChanged(nameof(StringLength));
					// Raised so bound views re-read the binding-dependent properties, including
					// CanChangeType and CanChangeDimensions.
					RaiseBindingChanged();
				}
			}
		}

		public string Dimensions
		{
			get { return _dimensions; }
			set
			{
				// Same sequence as the Type setter: measure, check for room, store, reallocate. It
				// then rebuilds the members, because the dimensions decide whether array elements
				// or type members are created.
				if (_dimensions != value)
				{
					var newSize = 0;
					if (Manager != null && VariableType != null && StringLength != null)
					{
						_oldSize = Size;
						newSize = Manager.CalculateSizeInBytes(VariableType, StringLength.ToString(), value) / 8;
					}

					if (!HasFreeBindingSpace(newSize, _oldSize, Properties.Localizable.StrCannotChangeArrayDimensions).Item1) return;
					_dimensions = value;
					IBindingManager bindingManager = Manager != null && HasBinding && Binding != null ? Manager.Project.GetBindingManager(Binding.VariableBindingType) : null;
					if (bindingManager != null) bindingManager.ReallocateBinding(this, _oldSize, newSize);
					ReinitializeMembers();

					NotifyPropertyChanged(nameof(Dimensions));
				}
			}
		}

		public bool CanChangeDimensions
		{
			get
			{
				// False when there is no binding at all; otherwise the binding factory decides
				// whether arrays are allowed.
				if (Binding != null && Binding.Factory.SupportsArrays)
				{
					return true;
				}

				return false;
			}
		}

		public string InitialValue
		{
			get { return _initialValue; }
			set
			{
				if (_initialValue != value)
				{
					_initialValue = value;
					NotifyPropertyChanged(nameof(InitialValue));
				}
			}
		}

		public bool IsRetain
		{
			get { return _isRetain; }
			set
			{
				if (_isRetain != value)
				{
					_isRetain = value;
					NotifyPropertyChanged(nameof(IsRetain));
				}
			}
		}

		public Jalvador.SharedLibrary.XSD.apiaccess_t APIAccess
		{
			get { return _unifiedApiAccess; }
			set
			{
				if (_unifiedApiAccess != value)
				{
					_unifiedApiAccess = value;
					NotifyPropertyChanged(nameof(APIAccess));
				}
			}
		}

		public bool IsAutoBinding
		{
			// False when no binding is assigned.
			get { return _binding?.IsAuto ?? false; }
		}

		public string Comment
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

		private VariableBinding _binding;

		public bool IsReadOnly
		{
			get { return _isReadOnly; }
			set
			{
				if (_isReadOnly != value)
				{
					_isReadOnly = value;
					NotifyPropertyChanged(nameof(IsReadOnly));
				}
			}
		}

		public virtual void FromGlobalData(Jalvador.SharedLibrary.XSD.baseVariable_t data)
		{
			// Name comes first so that generated array element names can use it. Type precedes
			// StringLength and Dimensions because their size calculation reads VariableType. The
			// binding is applied last, so on a fresh variable the size checks run with no binding
			// and pass.
			Name = data.name;
			Type = data.type;
			StringLength = data.string_length.ToString();
			Dimensions = data.dimensions;
			Comment = data.comment;
			IsReadOnly = data.is_read_only;
			InitialValue = data.initvalue;
			IsRetain = data.retain;
			APIAccess = data.api_access;

			// ParseBinding may return null; the variable then keeps whatever binding it already
			// had.
			VariableBinding iio = VariableBinding.ParseBinding(data.binding, data.auto_genereted_binding, Manager);
			iio?.ApplyTo(this);
		}

		public virtual Jalvador.SharedLibrary.XSD.baseVariable_t ToGlobalData()
		{
			var t = new Jalvador.SharedLibrary.XSD.baseVariable_t
			{
				name = Name,
				type = Type,
				dimensions = Dimensions,
				retain = IsRetain,
				api_access = APIAccess,
				comment = Comment,
				is_read_only = IsReadOnly,
				binding = Binding.ToGlobalData(),
				initvalue = InitialValue,
				auto_genereted_binding = IsAutoBinding
			};

			// The string length is written only when it parses as an unsigned integer; empty or
			// non-numeric text leaves the field at its default.
			if (uint.TryParse(StringLength, out uint tmpStringLength)) t.string_length = tmpStringLength;
			return t;
		}

		public void UpdateTypeDefinition()
		{
			GlobalDataManager.ITypeCompletionList list = Manager.GetTypeCompletionList();
			TypeDefinition = list.GetTypeDefinition(_type);
		}

		public void ReinitializeMembers()
		{
			// Members are rebuilt from scratch. Without dimensions the definition's DataType is
			// preferred and the SystemDataType is the fallback; with neither, no members are
			// created. With dimensions, array elements are created instead.
			_members.Clear();
			if (string.IsNullOrEmpty(Dimensions))
			{
				DataType dataType = TypeDefinition?.DataType;
				if (dataType == null)
				{
					ISystemDataType systemDataType = TypeDefinition?.SystemDataType;
					if (systemDataType == null) return;
					TraverseType(systemDataType);
				}
				else
					TraverseType(dataType);
			}
			else
			{
				// Dimension text that cannot be parsed is skipped. If nothing parses,
				// TraverseArray creates no elements.
				TraverseArray(new List<int>(), GetArrayDimensions(Dimensions).ToList(), true, Name, Type);
			}
			// Called on every rebuild, including when nothing was created.
			RaiseBindingChanged();
		}

		/// <summary>
		/// Creates one child per index of the first remaining dimension. Each child recurses under
		/// itself for the remaining dimensions, so dimensions "2,3" give two children of this
		/// variable, each holding three leaf elements. Only the leaves receive the element type.
		/// ReinitializeMembers ignores the result.
		/// </summary>
		private bool TraverseArray(IList<int> fixedIndeces, IList<int> remainingDimensions, bool sortByChildName, string name, string type)
		{
			var isComplex = false;

			List<int> newRemainingDimensions = remainingDimensions.Any() ? remainingDimensions.Skip(1).ToList() : new List<int>();

			// With no remaining dimensions the bound is 0, so no elements are created.
			for (var i = 0; i < (remainingDimensions.Any() ? remainingDimensions[0] : 0); ++i)
			{
				var fixedIndexes = fixedIndeces.ToList();
				fixedIndexes.Add(i);
				BaseVariable arrayElement = InitializeArrayElement(fixedIndexes, newRemainingDimensions, name, type);
				if (newRemainingDimensions.Any())
				{
					isComplex = arrayElement.TraverseArray(fixedIndexes, newRemainingDimensions, sortByChildName, name, type) || isComplex;
				}
				else
				{
					// Judged on the TypeDefinition of the variable whose loop is running. Every
					// leaf iteration assigns the same value.
					if (TypeDefinition?.DataType == null || TypeDefinition.IsSimpleType) isComplex = false; else isComplex = true;
				}
			}

			return isComplex;
		}

		public bool DependsOn(DataType dataType)
		{
			// True if the type name matches by CompareDataTypeName, or the resolved definition has
			// the same name. Sequential types are then searched through their structure members
			// recursively, so a type used at any depth counts.
			if (DataType.CompareDataTypeName(Type, dataType.Name) || TypeDefinition?.DataType?.Name == dataType.Name) return true;
			if (TypeDefinition?.DataType is DataTypeSequential dataTypeSequential)
			{
				return MemberDependsOn(dataType, dataTypeSequential.Members);
			}

			return false;
		}

		private bool MemberDependsOn(DataType dataType, IEnumerable members)
		{
			foreach (var o in members)
			{
				DataTypeStructureMember structMember = o as DataTypeStructureMember;
				if (DataType.CompareDataTypeName(structMember.Type, dataType.Name)) return true;
				if (structMember.HasMembers && MemberDependsOn(dataType, structMember.Members)) return true;
			}

			return false;
		}

		/// <summary>
		/// Builds the base name, "[", the joined fixed indices, a comma only when both parts are
		/// non-empty, and each remaining dimension d written as "0-(d-1)". For example, fixed index
		/// 1 with a remaining dimension of 3 gives the base name followed by [1,0-2].
		/// </summary>
		private string FormatArrayElementName(IList<int> fixedIndeces, IEnumerable<int> remainingDimensions, string baseName)
		{
			var elementBuilder = new StringBuilder();
			elementBuilder.Append($"{baseName}[");
			elementBuilder.Append(EnumerableToStringFormatter.Format(fixedIndeces, ","));
			if (fixedIndeces.Any() && remainingDimensions.Any()) elementBuilder.Append(",");
			elementBuilder.Append(EnumerableToStringFormatter.Format(remainingDimensions, ",", d => $"0-{d - 1}"));
			elementBuilder.Append("]");
			return elementBuilder.ToString();
		}

		private BaseVariable InitializeArrayElement(IList<int> fixedIndeces, IEnumerable<int> remainingDimensions, string name, string type)
		{
			var variable = new BaseVariable(Manager, this);
			variable.Name = FormatArrayElementName(fixedIndeces, remainingDimensions, name);
			// Setting Type on a leaf runs its own Type setter. That resolves the element's
			// definition and rebuilds the element's members, so struct arrays get their fields
			// under each element.
			if (!remainingDimensions.Any()) variable.Type = type;
			variable.HasParent = variable.Parent != null;
			_members.Add(variable);
			return variable;
		}

		/// <summary>
		/// Parts that do not parse are skipped, so "2, x ,3" yields 2 and 3, and text with no
		/// numbers yields an empty list.
		/// </summary>
		private IEnumerable<int> GetArrayDimensions(string arrayDims)
		{
			string[] dims = arrayDims.Split(',');
			List<int> dimlist = new List<int>();
			foreach (string d in dims)
			{
				var tmp = 0;
				if (!Int32.TryParse(d.Trim(), out tmp)) continue;
				dimlist.Add(tmp);
			}
			return dimlist;
		}

		private void TraverseType(ISystemDataType type)
		{
			// Only members with a MemberType become children. A string length of 0 or less becomes
			// empty text. Assigning the child's Type rebuilds that child's own members, so the
			// whole member tree is built recursively.
			if (type.Members != null && type.Members.Any())
			{
				foreach (var o in type.Members)
				{
					if (o.MemberType != null)
					{
						var variable = new BaseVariable(Manager, this);
						variable.HasParent = variable.Parent != null;
						variable.Name = o.Name;
						variable.Type = o.MemberType?.Name;
						variable.StringLength = o.StringLength > 0 ? o.StringLength.ToString() : string.Empty;
						variable.Dimensions = o.Dimensions;

						_members.Add(variable);
					}
				}
			}
		}
		/// <summary>
		/// Bit-field members get only a name, enum members only a name, and any other member is
		/// treated as a structure member whose type, string length and dimensions are copied.
		/// Setting these on the child again builds its members recursively.
		/// </summary>
		private void TraverseType(DataType type)
		{
			if (type.HasMembers)
			{
				foreach (var o in type.Members)
				{
					var variable = new BaseVariable(Manager, this);
					variable.HasParent = variable.Parent != null;

					DataTypeBitFieldMember bfMember = o as DataTypeBitFieldMember;
					if (bfMember != null)
					{
						// An unnamed bit field is named by its bit number; for example, bit 3
						// becomes "3".
						variable.Name = string.IsNullOrEmpty(bfMember.Name) ? bfMember.Bit.ToString() : $"{bfMember.Name}";
					}
					else
					{
						DataTypeEnumMember eMember = o as DataTypeEnumMember;
						if (eMember != null)
						{
							variable.Name = eMember.Name;
						}
						else
						{
							DataTypeStructureMember sMember = o as DataTypeStructureMember;
							variable.Name = sMember.Name;
							variable.Type = sMember.Type;
							variable.StringLength = sMember.StringLength;
							variable.Dimensions = sMember.Dimensions;
						}
					}

					_members.Add(variable);
				}
			}
		}

		/// <summary>
		/// Always false, so DoDragDrop, DoDragOver and DoDrop return before doing anything.
		/// </summary>
		public bool DragEnable
		{
			get { return false; }
		}

		public void DoDragDrop(DependencyObject source)
		{
			if (!DragEnable)
			{
				return;
			}

			DragDrop.DoDragDrop(source, new DataObject(typeof(IGroupableItem), this), DragDropEffects.Move);
		}

		public void DoDragOver(DragEventArgs e)
		{
			if (!DragEnable)
			{
				return;
			}
		}

		public void DoDrop(DragEventArgs e)
		{
			if (!DragEnable)
			{
				return;
			}
		}

		#region interface IGlobalItemWithType, IGlobalItemWithTypeAndDimensions, IGlobalItemWithTypeAndDimensionsAndAttribute

		/// <summary>
		/// Example: "(a\t\tb,,c)" loses its parentheses, tabs become spaces ("a  b,,c"), double
		/// spaces collapse ("a b,,c"), and double commas collapse, giving "a b,c". Each Replace is
		/// a single pass, so four spaces become two.
		/// </summary>
		public static string TrimEmbeddedProfile(string profile)
		{
			profile = profile.Trim('(', ')');
			profile = profile.Replace('\t', ' ');
			profile = profile.Replace("  ", " ");
			profile = profile.Replace(",,", ",");
			return profile;
		}

		/// <summary>
		/// Example: "a b\r\nc" becomes "a b\tc", then "a\tb\tc", then "(a\tb\tc)". Outer
		/// parentheses are trimmed before wrapping, so an already wrapped profile is not wrapped
		/// twice.
		/// </summary>
		public static string FormatEmbeddedProfile(string profile)
		{
			string normalizedProfile = profile.Replace("\r\n", "\t");
			normalizedProfile = normalizedProfile.Replace(' ', '\t');
			normalizedProfile = normalizedProfile.Trim('(', ')');
			normalizedProfile = string.Format("({0})", normalizedProfile);
			return normalizedProfile;
		}

		public string EmbeddedProfile { get; private set; }
		public string ProfileName { get; private set; }

		public VariableBinding Binding { get { return _binding; } }

		/// <summary>
		/// Null when the manager has no project.
		/// </summary>
		public IController Controller { get { return Manager.Project?.Controller; } }

		public string VariablePath { get { return Name; } }

		public string GroupName { get { return "Global"; } }

		public string VariableType { get { return Type; } }

		public bool IsArray { get { return !String.IsNullOrEmpty(Dimensions); } }

		public bool IsGlobal { get { return true; } }

		public bool CanHaveBinding { get { return true; } }

		public bool HasBinding { get { return true; } }

		public ISupportedBy BindingIsSupported { get { return GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(Controller, this); } }


		/// <summary>
		/// Refreshes every property whose value or enabled state depends on the binding.
		/// </summary>
		public void RaiseBindingChanged()
		{
			NotifyPropertyChanged(nameof(Binding));
			NotifyPropertyChanged(nameof(IsRetain));
			NotifyPropertyChanged(nameof(APIAccess));
			NotifyPropertyChanged(nameof(CanChangeType));
			NotifyPropertyChanged(nameof(CanChangeDimensions));
		}

		/// <summary>
		/// Check whether the binding is valid.
		/// </summary>
		/// <param name="binding">The binding to check</param>
		/// <param name="controller">The controller the binding is checked against</param>
		/// <param name="excludeCollection"></param>
		/// <returns>A collection representing all issues with the provided binding. Null if no check was made.</returns>
		public IEnumerable<Tuple<string, bool>> CheckBinding(VariableBinding binding, IController controller, IEnumerable<BindingIndexes> excludeCollection)
		{
			// Returns null when Manager is null (after Dispose) or no binding is given. Otherwise
			// the checker's results are returned, and their message texts (Item1) are stored on
			// the binding as its issues.
			IEnumerable<Tuple<string, bool>> errors = null;
			if (Manager != null)
			{
				var check = new VariableBindingCheck(this, controller, Manager.Project, excludeCollection);
				if (binding != null)
				{
					errors = check.Check(binding);
					binding.SetIssues(errors?.Select(err => err.Item1));
				}
			}

			return errors;
		}

		public VariableBinding ClearBinding(bool dispose)
		{
			// The old binding's space is released through its manager unless it is of type
			// NoBinding. The old instance is returned either way, so the caller can still inspect
			// it.
			VariableBinding oldBinding = _binding;
			if (oldBinding != null && oldBinding.VariableBindingType != BindingType.NoBinding)
			{
				IBindingManager bindingManager = Manager?.Project?.GetBindingManager(oldBinding.VariableBindingType);
				if (bindingManager != null)
				{
					bindingManager.DeallocateBinding(this);
				}
			}

			// Unless disposing, the variable never ends up without a binding: a fresh Global
			// binding is created from the factory chosen by BindingIsSupported and applied to this
			// variable.
			if (!dispose)
			{
				VariableBindingFactory bindingFactory = VariableBindingFactory.GetFactoryFor(BindingType.Global, BindingIsSupported);
				_binding = bindingFactory.CreateBinding(bindingFactory.ProfileName, Manager);
				_binding.ApplyTo(this);
			}
			else
			{
				_binding = null;
			}

			RaiseBindingChanged();
			return oldBinding;
		}

		private bool ClearSharedMemoryBinding() => true;

		/// <summary>
		/// Apply a binding profile to this variable. A new <see cref="VariableBinding"/> gets allocated
		/// with its binding manager.
		/// </summary>
		/// <param name="binding">The new binding</param>
		/// <param name="profileName">The name of the profile this binding belongs to</param>
		/// <param name="profile">The binding profile itself</param>
		/// <param name="sharedMemory">If true, profile name and embedded profile are left unchanged</param>
		/// <returns>The VariableBinding that was applied previously. The application uses this object to ensure the old binding gets properly removed and the global memory (bit mask) gets adjusted.</returns>
		public VariableBinding ApplyProfile(VariableBinding binding, string profileName, string profile, bool sharedMemory)
		{
			// Passing the current binding instance again allocates nothing. The returned "old"
			// binding is then a clone reloaded from this variable, so the caller still gets a
			// separate previous state.
			var changed = false;
			VariableBinding oldBinding = _binding;
			if (ReferenceEquals(binding, _binding))
			{
				oldBinding = _binding.Clone(Manager);
				oldBinding.LoadFrom(this);
			}
			else
			{
				// A different binding is stored and allocated with its manager. The previous
				// binding is not deallocated here; it is returned for the caller to remove.
				_binding = binding;
				changed = true;
				if (binding.VariableBindingType != BindingType.NoBinding)
				{
					Manager.Project.GetBindingManager(binding.VariableBindingType)?.AllocateBinding(this);
				}
			}

			// With shared memory, profile name and embedded profile are left as they are, so only
			// a binding swap counts as a change.
			if (!sharedMemory)
			{
				if (ProfileName != profileName)
				{
					ProfileName = profileName;
					changed = true;
				}

				if (EmbeddedProfile != profile)
				{
					EmbeddedProfile = profile;
					changed = true;
				}
			}

			if (changed) RaiseBindingChanged();
			return oldBinding;
		}

		#endregion

		/// <summary>
		/// Passes when there is no binding, the binding is NoBinding, or the project has no manager
		/// for its type. Otherwise the manager is asked, using a binding-index collection built
		/// from this variable alone.
		/// </summary>
		public Tuple<bool, string> HasFreeBindingSpace(int newSize, int oldSize, string errorMessage, bool showMessage= true)
		{
			if (Binding != null && Binding.VariableBindingType != BindingType.NoBinding)
			{
				IBindingManager bindingManager = Manager.Project?.GetBindingManager(Binding.VariableBindingType);
				if (bindingManager != null)
				{
					string details;
					if (!bindingManager.HasFreeBindingSpace(Binding, newSize, oldSize, Manager.AutoBindingMode, BindingManager.CreateBindingIndexesCollection(new List<IBindingTarget> { this }), out details))
					{
						if (showMessage)
						{
							// Auto bindings get the dedicated out-of-memory message; manual
							// bindings get a warning built from the caller's text and the
							// manager's details.
							if (Binding.IsAuto)
								GlobalData_ResourceDictionary.ShowOutOfFreeMemoryMessage(bindingManager, Manager?.Project);
							else
								MPMessageBox.Show(MPMessageBox.Outlook.Warning, Manager.Project.MainWindow.Window, errorMessage, details);
						}
						return new Tuple<bool, string>(false, details);
					}
				}
			}

			// On success Item2 carries the caller's error text, not details; only a failure
			// carries the manager's details.
			return new Tuple<bool, string>(true, errorMessage);
		}

		#region Implementation of IDisposable

		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Free all resources
		/// </summary>
		public virtual void Dispose()
		{
			// The binding is cleared first, while Manager is still set, because ClearBinding and
			// RemoveGroupable both go through it. Afterwards SizeInBytes returns 0.
			if (Manager != null)
			{
				ClearBinding(true);
			}

			if (_registerWithProject) Manager?.Project?.RemoveGroupable(this);
			Manager = null;
			IsDisposed = true;
		}

		#endregion
	}

	[DebuggerDisplay("Name:{_name}, Type:{_type}, Offset:{Offset}, Size:{Size}, IsReadOnly:{_isReadOnly}")]
	public class Variable : BaseVariable
	{

		/// <summary>
		/// Create a new, empty variable
		/// </summary>
		public Variable(GlobalDataManager manager, bool registerWithProject) : base(manager, registerWithProject)
		{
		}

		/// <summary>
		/// Create a nested variable
		/// </summary>
		/// <param name="parent">Parent variable</param>
		public Variable(GlobalDataManager manager, BaseVariable parent) : base(manager, parent)
		{
		}

		/// <summary>
		/// Recomputed on each read by walking the manager's variable list. For example, globally
		/// bound A (4 bytes) and B (8 bytes) listed before this variable give 12. If this variable
		/// is not globally bound, the loop never breaks and the total of all globals is returned.
		/// </summary>
		public int Offset
		{
			get
			{
				var offset = 0;
				var globals = Manager.Variables.Where(v => v?.Binding?.VariableBindingType == BindingType.Global).ToList();

				// Each globally bound entry is cast to Variable.
				foreach (Variable global in globals)
				{
					if (global == this) break;

					offset += global.SizeInBytes;
				}

				return offset;
			}
		}

		public override void FromGlobalData(Jalvador.SharedLibrary.XSD.baseVariable_t data)
		{
			base.FromGlobalData(data);
		}

		public override Jalvador.SharedLibrary.XSD.baseVariable_t ToGlobalData()
		{
			// Same fields as the base version, written to the derived XSD type so that offset and
			// size can be included.
			var t = new Jalvador.SharedLibrary.XSD.variable_t
			{
				name = Name,
				type = Type,
				dimensions = Dimensions,
				retain = IsRetain,
				initvalue = InitialValue,
				api_access = APIAccess,
				auto_genereted_binding = IsAutoBinding,
				comment = Comment,
				is_read_only = IsReadOnly,
				binding = Binding.ToGlobalData()
			};

			if (uint.TryParse(StringLength, out uint tmpStringLength)) t.string_length = tmpStringLength;
			// Offset walks the whole variable list, so serializing many variables repeats that
			// walk for each one.
			t.offset = Offset;
			t.size = SizeInBytes;
			return t;
		}
	}

	/// <summary>
	/// Group for global variables (shared variables). A group called 'Global Variables' gets automatically
	/// created for each project if at least one global is defined.
	/// </summary>
	public class GlobalVariablesGroup : NotifyPropertyChangedBase, IItemGroup, IDisposable
	{
		#region static implementation for registration with JSON loader

		/// <summary>
		/// Register group factories with <see cref="ItemGroupFactoryRegistry"/>
		/// </summary>
		public static void Register()
		{
			// The model factory and the UI factory are registered under the same fixed id and type
			// "Group", and Unregister removes both.
			ItemGroupFactoryRegistry.RegisterFactory("552E5D4B-8DE5-46F2-824A-6F55D014C0CC", "Group", Factory);
			ItemGroupUIFactoryRegistry.RegisterFactory("552E5D4B-8DE5-46F2-824A-6F55D014C0CC", "Group", UIFactory);
		}

		public static void Unregister()
		{
			ItemGroupFactoryRegistry.UnregisterFactory("552E5D4B-8DE5-46F2-824A-6F55D014C0CC", "Group");
			ItemGroupUIFactoryRegistry.UnregisterFactory("552E5D4B-8DE5-46F2-824A-6F55D014C0CC", "Group");
		}

		/// <summary>
		/// Ignores all factory arguments except the project and returns that project's single
		/// group.
		/// </summary>
		public static readonly IItemGroupFactory Factory = new ItemGroupFactoryImpl((i, n, p, c) => GetOrCreate(p));

		public static readonly IItemGroupUIFactory UIFactory = new ItemGroupUIFactoryImpl(UpdateVariablesContextMenu, OpenGlobalVariablesEditor,
			Properties.Localizable.StrDoubleClickToOpenGlobalVariables_, IconSet.Variables);

		/// <summary>
		/// Context menu for groups
		/// </summary>
		/// <param name="menu">The predefined ContextMenu from the groups item ui factory</param>
		/// <param name="root">The root group</param>
		/// <param name="group">The group</param>
		/// <param name="mw">The <see cref="MainWindow"/></param>
		/// <returns>A fully configured context menu</returns>
		/// <remarks>The context menu is called on each open so that items that depend on the global
		/// program state can be configured accordingly. The ContextMenu gets at this moment re-fetched
		/// from the ResourceProvider, so that scripts can add items or remove items safely without
		/// changing the default layout.</remarks>
		private static ContextMenu UpdateVariablesContextMenu(ContextMenu menu, IItemGroup root, IItemGroup group, IMainWindow mw) => GlobalGroupsResources.Instance(mw).MenuGlobalVariables;

		private static bool OpenGlobalVariablesEditor(IMainWindow mw, IItemGroup data)
		{
			// Always reports success after asking the main window to open the editor tool window.
			mw.OpenToolWindow("tool_GlobalVariablesEditorControl", true);
			return true;
		}

		#endregion

		/// <summary>
		/// Private, so groups come only from GetOrCreate. The group adds itself to the project and
		/// listens to the project's item collection, so IsVisible is re-evaluated when items
		/// change.
		/// </summary>
		private GlobalVariablesGroup(IProject project)
		{
			_project = project;
			_project.AddGroup(this);
			if (_project.Items is INotifyCollectionChanged notifyer)
			{
				notifyer.CollectionChanged += OnItemsCollectionChanged;
			}
		}

		private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			NotifyPropertyChanged(nameof(IsVisible));
		}

		/// <summary>
		/// Unsubscribes from the project's item collection before dropping the project reference.
		/// </summary>
		public void Dispose()
		{
			if (_project != null)
			{
				if (_project.Items is INotifyCollectionChanged notifyer)
				{
					notifyer.CollectionChanged -= OnItemsCollectionChanged;
				}
			}
			_project = null;
		}

		public static IItemGroup GetOrCreate(IProject project)
		{
			// Returns null for a null project or a project without a group list. Otherwise it
			// returns the group with the fixed id if one exists, or creates one, which adds itself
			// to the project.
			if (project != null && project.Groups == null) return null;
			IItemGroup group = null;
			if (project != null)
			{
				group = project.Groups.FirstOrDefault(g => g.Id == "552E5D4B-8DE5-46F2-824A-6F55D014C0CC");
				if (group != null) return group;
				group = new GlobalVariablesGroup(project);
			}
			return group;
		}

		#region JSON deserialization

		#region Implementation of IItemGroup

		public IGroupManager Manager { get { return _project; } }

		/// <summary>
		/// Writes are ignored; the id is fixed so that lookups in GetOrCreate and the factory
		/// registration match.
		/// </summary>
		public string Id { get { return "552E5D4B-8DE5-46F2-824A-6F55D014C0CC"; } set { } }

		/// <summary>
		/// A fixed sort key, constant for every instance.
		/// </summary>
		public int SortId { get { return -100; } }

		public string Type { get { return "Group"; }}

		public bool CanBeModified { get { return false; } }

		public bool CanBeDeleted { get { return false; } }

		public bool CanBeRenamed { get { return false; } }

		public string DisplayName { get { return "Global Variables"; } }

		public string DecoratedDisplayName { get { return "Global Variables"; } }

		public IItemGroup Group
		{
			get { return _group; }
			set
			{
				if (_group != value)
				{
					_group = value;
					NotifyPropertyChanged(nameof(Group));
				}
			}
		}
		public bool IsSupportedBy(IController controller, out string errorMessage)
		{
			errorMessage = string.Empty;
			return true;
		}

		public void LoadContent()
		{
		}

		public void LoadFromXml(System.Xml.XmlElement xmlItem)
		{
		}

		public void SaveAsXml(System.Xml.XmlWriter sw)
		{
		}

		public bool SupportsItemsOfType(IProjectItemDescriptor descriptor)
		{
			return false;
		}

		#endregion

		#endregion

		#region Implementation of IItemGroup

		/// <summary>
		/// Does nothing, so the notifications sent by the variables' Group setter have no effect on
		/// this group.
		/// </summary>
		public void OnItemMoved(IGroupableItem item, bool removed)
		{
		}

		/// <summary>
		/// The group lists no items of its own.
		/// </summary>
		public IEnumerable<IGroupableItem> Items
		{
			get
			{
				return null;
			}
		}

		public bool IsVisible
		{
			// False once Dispose has cleared the project. Otherwise the group is visible when any
			// application, advanced application, motion routine or library application item
			// exists, or when the project's global data holds at least one variable.
			get
			{
				if (_project != null)
				{
					// visible if any application does use global variables
					if (_project.Items.FirstOrDefault(i => i.Type == CommunicationsLibrary.ProgramType_t.Application
															|| i.Type == CommunicationsLibrary.ProgramType_t.OLAdvancedApplication
															|| i.Type == CommunicationsLibrary.ProgramType_t.MotionRoutine
															|| i.Type == CommunicationsLibrary.ProgramType_t.LibraryApplication) != null)
					{
						return true;
					}
					// visible if there are global variable defined
					if (_project.GlobalData != null && _project.GlobalData.Variables.Any())
					{
						return true;
					}
				}

				return false;
			}
		}
		#endregion

		public string FullName
		{
			// Builds a slash-separated path from the parent group; for example, a parent named
			// "Root" gives "Root/Global Variables".
			get { return (Group == null) ? DisplayName : $"{Group.FullName}/{DisplayName}"; }
		}

		// encapsulating project management...
		private IProject _project;
		private IItemGroup _group;
	}

}
