using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Imports types from a file into a global data manager
	/// </summary>
	public static class ImportTypesWizard
	{
		/// <summary>
		/// Creates the import wizard
		/// </summary>
		public static WizardDialog CreateImportWizard(GlobalDataManager project, IDataTypeEditor editor)
		{
			var context = new ImportTypesContext(project, editor);

			var wd = new WizardDialog(null)
			{
				DataContext = context,
				Title = Localizable.StrImportTypes
			};

			wd.AddPage(new ImportTypesPage_File(wd));
			wd.AddPage(new ImportTypesPage_Preview(wd));

			return wd;
		}

		/// <summary>
		/// The data context of this wizard
		/// </summary>
		public class ImportTypesContext : NotifyPropertyChangedBase
		{
			private string _fileName;
			private Item _root;
			private Item _structs;
			private Item _enums;
			private Item _bitFields;
			private Item _unions;
			private GlobalDataManager _project;
			private IDataTypeEditor _editor;

			/// <summary>
			/// The file name of the import file
			/// </summary>
			public string FileName
			{
				get { return _fileName; }
				// Assigning a new name reloads the file at once; assigning the same name does
				// nothing.
				set { if (_fileName != value) { _fileName = value; NotifyPropertyChanged(nameof(FileName)); ImportXmlFile(); } }
			}


			/// <summary>
			/// The top-level items of the import tree
			/// </summary>
			public IEnumerable<Item> Items => _items;
			private List<Item> _items = new List<Item>();
			private List<ItemType> _typeItems = new List<ItemType>();

			/// <summary>
			/// Create an import context
			/// </summary>
			/// <param name="project"></param>
			/// <param name="editor"></param>
			public ImportTypesContext(GlobalDataManager project, IDataTypeEditor editor)
			{
				_project = project;
				_editor = editor;
				// The root holds _items, so the group nodes added later are its children and Root
				// finds every type.
				_root = new Item("Types", _items, null, true, true, string.Empty);
			}

			/// <summary>
			/// Import into project
			/// </summary>
			private void DoImport(System.Windows.FrameworkElement sender, IEnumerable<Item> types)
			{
				if (types != null)
				{
					foreach (var item in types)
					{
						if (!(item is ItemType it))
							continue;
						if (it.IsSelected)
							it.ImportIntoProject(sender, _project, _editor);
					}
				}
			}

			/// <summary>
			/// Copies the selected types to the global data manager
			/// </summary>
			public void ImportSelectedTypes(System.Windows.FrameworkElement sender)
			{
				// _typeItems is topologically sorted, so referenced types are created before the
				// types that use them.
				DoImport(sender, _typeItems);
			}

			/// <summary>
			/// Rebuilds the whole tree from FileName; load or parse errors propagate to the caller.
			/// </summary>
			private void ImportXmlFile()
			{
				_items.Clear();
				_typeItems.Clear();

				// reset the tree
				List<Item> structItems = null;
				_structs = null;
				List<Item> enumItems = null;
				_enums = null;
				List<Item> bitFieldItems = null;
				_bitFields = null;
				List<Item> unionItems = null;
				_unions = null;

				// read file
				var doc = XDocument.Load(FileName);

				var types = new List<ItemType>();

				foreach (var i in doc.Elements())
				{
					// is this the types element?
					if (string.Compare("Types", i.Name.LocalName, true) == 0)
					{
						// yes ... found our parent element
						// populate the types
						foreach (var j in i.Elements())
						{
							if (string.Compare(j.Name.LocalName, nameof(type_t), true) == 0)
							{
								// Create the type
								type_t t;
								ParameterRepository.DeserializeFromXMLReader(j.CreateReader(), out t);
								types.Add(new ItemType(t));
							}
						}
						break;
					}
				}

				// Make us show hierarchically

				foreach (var i in types)
				{
					// Group nodes are created only for kinds present in the file, so empty groups
					// never appear; types of other kinds are dropped.
					if (i.Description.Definition is structure_t)
					{
						if (_structs == null)
						{
							structItems = new List<Item>();
							_structs = new Item("Structures", structItems, null, true, true, string.Empty);
							_structs.SetParent(_root);
							_items.Add(_structs);
						}

						i.SetParent(_structs);
						structItems.Add(i);
						_typeItems.Add(i);
					}
					else if (i.Description.Definition is union_t)
					{
						if (_unions == null)
						{
							unionItems = new List<Item>();
							_unions = new Item("Unions", unionItems, null, true, true, string.Empty);
							_unions.SetParent(_root);
							_items.Add(_unions);
						}

						i.SetParent(_unions);
						unionItems.Add(i);
						_typeItems.Add(i);
					}
					else if (i.Description.Definition is enumerated_t)
					{
						if (_enums == null)
						{
							enumItems = new List<Item>();
							_enums = new Item("Enumerated", enumItems, null, true, true, string.Empty);
							_enums.SetParent(_root);
							_items.Add(_enums);
						}

						i.SetParent(_enums);
						enumItems.Add(i);
						_typeItems.Add(i);
					}
					else if (i.Description.Definition is bitField_t)
					{
						if (_bitFields == null)
						{
							bitFieldItems = new List<Item>();
							_bitFields = new Item("BitFields", bitFieldItems, null, true, true, string.Empty);
							_bitFields.SetParent(_root);
							_items.Add(_bitFields);
						}

						i.SetParent(_bitFields);
						bitFieldItems.Add(i);
						_typeItems.Add(i);
					}
				}

				// Make the reference counters work
				foreach (var ii in _typeItems)
				{
					ii.UpdateReferences();
				}

				// Throws InvalidOperationException on a reference cycle and on duplicate type
				// names.
				_typeItems = ItemType.TopologicalSort(_typeItems);
			}
		}
	}
}
