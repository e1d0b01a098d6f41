using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Represents any type of node
	/// </summary>
	public class Item : NotifyPropertyChangedBase
	{
		private string _header;
		private bool _isSelected;
		protected IEnumerable<Item> _items;
		protected Item _parent;

		public void SetParent(Item parent) => _parent = parent;

		/// <summary>
		/// Indicates whether the type is selected
		/// </summary>
		public virtual bool IsSelected
		{
			// A group reports selected when any child is; its own stored flag is used only for
			// leaves.
			get
			{
				if (!CanBeSelected)
					return false;

				if (_items != null)
				{ foreach (var it in _items) { if (it.IsSelected) return true; } return false; }

				return _isSelected;
			}
			set
			{
				if (IsSelected == value)
					return;

				_isSelected = value;
				NotifyPropertyChanged(nameof(IsSelected));

				// Pushes the value down to every child, so checking a group checks all its types.
				if (_items != null)
				{ foreach (var it in _items.Reverse()) { it.IsSelected = value; } }

				NotifyPropertyChanged(nameof(Item.IsSelected));
				if (_parent != null)
					_parent.NotifyPropertyChanged(nameof(Item.IsSelected));
			}
		}

		private bool _canBeSelected = true;
		public virtual bool CanBeSelected { get { return _canBeSelected; } }
		public void DisableSelection(string reason)
		{
			_reason = reason;
			NotifyPropertyChanged(nameof(Reason));
			_canBeSelected = false;
			NotifyPropertyChanged(nameof(CanBeSelected));
		}

		private string _reason = string.Empty;
		public string Reason { get { return _reason; } }
		public string Header { get { return _header; } }


		/// <summary>
		/// The sub-items of this item
		/// </summary>
		public IEnumerable<Item> Items => _items;
		/// <summary>
		/// The root item of this item
		/// </summary>
		public Item Root => _parent == null ? this : _parent.Root;
		public Item Parent => _parent;

		/// <summary>
		/// Creates a node
		/// </summary>
		/// <param name="header"></param>
		/// <param name="items"></param>
		/// <param name="parent"></param>
		public Item(string header, IEnumerable<Item> items, Item parent, bool defaultSelectedValue, bool canBeSelected, string reason)
		{
			_header = header;
			_items = items;
			_parent = parent;
			_isSelected = defaultSelectedValue;
			_canBeSelected = canBeSelected;
			_reason = reason;
		}
	}

	class ItemType : Item
	{
		private type_t _description;
		public type_t Description => _description;

		/// <summary>
		/// Checks if the imported type name clashes
		/// </summary>
		private bool CheckTypeNameClash(System.Windows.FrameworkElement sender, GlobalDataManager target, IDataTypeEditor editor)
		{
			// Name match is case-sensitive here, although references are resolved
			// case-insensitively.
			var existingType = target.Types.FirstOrDefault(x => x.Name == Description.Definition.name);

			// Every branch returns or throws, so the loop body runs at most once.
			while (existingType != null)
			{
				// Hookup with type database
				var action = ImportedTypeExistsAction.ShowDialog(existingType.Name);
				switch (action)
				{
					case ImportedTypeExistsAction.Action.Overwrite:
						{
							// Delete the existing type and create the imported one in its place
							editor.DeleteDataType(existingType, default);
							if (_description.Definition is structure_t)
							{
								editor.CreateStructure(_description.Definition.name, _description);
							}
							else if (_description.Definition is union_t)
							{
								editor.CreateUnion(_description.Definition.name, _description);
							}
							else if (_description.Definition is enumerated_t)
							{
								editor.CreateEnum(_description.Definition.name, _description);
							}
							else if (_description.Definition is bitField_t)
							{
								editor.CreateBitField(_description.Definition.name, _description);
							}
							// Returning false stops ImportIntoProject from creating the type a
							// second time.
							return false;
						}

					case ImportedTypeExistsAction.Action.Rename:
						{
							// The type will have a different name
							// Find a unique name for us
							var definitiveName = SelectNewTypeName(sender, target, existingType.Name
								, Localizable.StrDuplicateTypeNames
								, Localizable.StrPleaseSpecifyDiffentNameForImportedTypes_);

							// A dismissed or empty rename aborts the whole import, not just this
							// type.
							if (string.IsNullOrEmpty(definitiveName))
								throw new System.OperationCanceledException();

							// We only change the name in the type ... the rest is taken care of
							_description.Definition.name = definitiveName;
							// The new name is written into the description, so the create call
							// uses it.
							return true;
						}
					case ImportedTypeExistsAction.Action.Skip:
						return false;
					default:
						throw new System.OperationCanceledException();
				}
			}

			return true;
		}

		/// <summary>
		/// Suggests a unique variant of baseName; returns the trimmed name, or null when the dialog
		/// is dismissed.
		/// </summary>
		public string SelectNewTypeName(System.Windows.FrameworkElement sender, GlobalDataManager project, string baseName, string title, string header)
		{
			// Create a dialog
			var baseNameWithSuffix = GlobalDataManager.GenerateUniqueName(baseName, project.Types, project.Project);
			var n = new NameDialog(header, ValidateItemName)
			{
				Title = title,
				CharacterCasing = System.Windows.Controls.CharacterCasing.Normal,
				Tag = project,
				ItemName = baseNameWithSuffix,
				WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
				ShowInTaskbar = false,
				ErrorAsToolTip = true,
				SizeToContent = System.Windows.SizeToContent.WidthAndHeight
			};

			// Proceed if the user wants to
			if (project.Project.MainWindow.ShowChildDialog(sender, n, true, Jalvador.Themes.WindowLocation.CenterOwner) == true)
				return n.ItemName.Trim();
			else
				return null;
		}

		private string ValidateItemName(object sender, string name)
		{
			// Check the name
			if (!ProjectItemNameChecker.IsNameOK(name, true))
				return Localizable.StrDoesNotConform_;

			// Check for name clash
			var pdm = (sender as System.Windows.FrameworkElement)?.Tag as GlobalDataManager;
			if (pdm != null)
			{
				if (!GlobalDataManager.ValidateNewTypeName(name, pdm.Types, pdm.Project, false, out var error))
					return error;
			}

			// All ok
			return null;
		}

		/// <summary>
		/// Creates the type unless the clash check chose skip or already created it through
		/// overwrite.
		/// </summary>
		public void ImportIntoProject(System.Windows.FrameworkElement sender, GlobalDataManager project, IDataTypeEditor editor)
		{
			if (!CheckTypeNameClash(sender, project, editor))
				return;
			// Now we can create the type
			if (_description.Definition is structure_t)
			{
				editor.CreateStructure(_description.Definition.name, _description);
			}
			else if (_description.Definition is union_t)
			{
				editor.CreateUnion(_description.Definition.name, _description);
			}
			else if (_description.Definition is enumerated_t)
			{
				editor.CreateEnum(_description.Definition.name, _description);
			}
			else if (_description.Definition is bitField_t)
			{
				editor.CreateBitField(_description.Definition.name, _description);
			}
		}

		#region Reference management
		private HashSet<ItemType> _referencesTo = new HashSet<ItemType>();
		private HashSet<ItemType> _referencesFrom = new HashSet<ItemType>();
		#endregion

		#region ctor

		public ItemType(type_t type, Item parent, bool defaultSelectedValue, bool canBeSelected, string reason)
			: base(type.Definition.name, null, parent, defaultSelectedValue, canBeSelected, reason)
		{
			_description = type;
		}

		public ItemType(type_t description) : base(description?.Definition?.name, null, null, true, true, string.Empty)
		{
			_description = description;
		}
		#endregion

		#region Counter management
		/// <summary>
		/// Indicates if the type is used
		/// </summary>
		public bool IsUsed => ReferencesFromCounter > 0;

		/// <summary>
		/// Returns the number of types referencing this type
		/// </summary>
		public int ReferencesFromCounter => _referencesFrom.Count;

		/// <summary>
		/// Updates the counter of this item with its sub-items
		/// </summary>
		public void AddRefs(ItemType referencer, ItemType referenced)
		{
			// The referenced type is selected only the first time this referencer is added, so
			// repeated calls do not select it again.
			if (referenced._referencesFrom.Add(referencer))
			{
				referenced.NotifyPropertyChanged(nameof(IsUsed));

				// Automatically select the referenced type
				referenced.IsSelected = true;
			}

			referencer._referencesTo.Add(referenced);
		}

		public void ReleaseRefs(ItemType referencer, ItemType referenced)
		{
			if (referenced._referencesFrom.Remove(referencer))
			{
				referenced.NotifyPropertyChanged(nameof(IsUsed));
			}

			referencer._referencesTo.Remove(referenced);
		}

		public void UpdateReferences()
		{
			// Only complex types have members; enums and bit fields add no references.
			if (Description.Definition is complexType_t dd && dd.members != null)
			{
				foreach (var var in dd.members)
				{
					// Now go for it with the variable references
					if (var.type != null)
					{
						var root = Root;
						var t = FindReferencedType(var.type, root);
						if (t != null)
						{
							// A type that uses a type that cannot be selected also becomes
							// unselectable, with the reason shown as its tooltip.
							if (!t.CanBeSelected)
								DisableSelection(string.Format(Localizable.StrReferencedType_0_CanNotBeExported_, t._description.Definition.name));
							// The reference set follows this type's selection: selecting it
							// selects its dependencies, deselecting it releases them.
							if (IsSelected)
								AddRefs(this, t);
							else
								ReleaseRefs(this, t);
						}
					}
				}
			}
		}

		/// <summary>
		/// Depth-first, case-insensitive search by name; the first match in tree order wins.
		/// </summary>
		private ItemType FindReferencedType(string typeName, Item node)
		{
			// Check if this node is the type we're looking for
			if (node is ItemType && string.Compare(((ItemType)node)._description.Definition.name, typeName, true) == 0)
				return node as ItemType;

			// Check our kids
			if (node.Items != null)
				foreach (var i in node.Items)
				{
					var t = FindReferencedType(typeName, i);
					if (t != null)
						return t;
				}

			// This is a type deeper in the hierarchy
			return null;
		}

		public override bool IsSelected
		{
			get => base.IsSelected;
			set
			{
				// Special case of required items
				if (IsUsed && !value)
					return;

				if (IsSelected == value)
					return;

				base.IsSelected = value;
				// Refreshes references to match the new selection; this can cascade through
				// dependency chains.
				UpdateReferences();
			}
		}
		#endregion

		#region Topological sort

		/// <summary>
		/// Post-order DFS over _referencesTo: each type comes after everything it references.
		/// Example: A uses B, B uses C gives C, B, A.
		/// </summary>
		public static List<ItemType> TopologicalSort(List<ItemType> items)
		{
			List<ItemType> sortedList = new List<ItemType>();
			HashSet<string> visited = new HashSet<string>();
			HashSet<string> visiting = new HashSet<string>();

			// Map items for faster lookup
			Dictionary<string, ItemType> itemMap = items.ToDictionary(item => item.Description.Definition.name, item => item);

			foreach (var item in items)
			{
				if (!visited.Contains(item.Description.Definition.name))
				{
					if (!Visit(item, itemMap, visited, visiting, sortedList))
					{
						// Cycle detected
						throw new System.InvalidOperationException("Cycle detected in references!");
					}
				}
			}

			// Operation went okay .. return sorted list
			return sortedList;
		}

		public static bool Visit(ItemType current, Dictionary<string, ItemType> itemMap, HashSet<string> visited, HashSet<string> visiting, List<ItemType> sortedList)
		{
			var itemName = current.Description.Definition.name;
			// Reaching a name that is still on the current path means a cycle.
			if (visiting.Contains(itemName))
			{
				// Cycle detected
				return false;
			}

			if (visited.Contains(itemName))
			{
				// Already processed
				return true;
			}

			visiting.Add(itemName);

			foreach (var neighbor in current._referencesTo)
			{
				// Every referenced item is in _typeItems, so the map lookup finds it.
				if (!Visit(itemMap[neighbor.Description.Definition.name], itemMap, visited, visiting, sortedList))
				{
					return false;
				}
			}

			visiting.Remove(itemName);
			visited.Add(itemName);
			sortedList.Add(current);

			return true;
		}

		#endregion
	}
}
