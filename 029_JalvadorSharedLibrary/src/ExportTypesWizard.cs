using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Contains methods to built the export types wizard.
    /// </summary>
    public static class ExportTypesWizard
    {
        #region Public methods

        /// <summary>
        /// Creates the wizard for export.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="selectedTypeName">Selected type which gets exported.</param>
        /// <returns>The wizard dialog.</returns>
        public static WizardDialog CreateExportWizard(GlobalDataManager project, string selectedTypeName)
        {
            //Create the ExportTypesContext
            ExportTypesContext context = new ExportTypesContext(project, selectedTypeName);

            //Create the wizard dialog
            WizardDialog dialog = new WizardDialog(null)
            {
                DataContext = context,
                Title = Jalvador.SharedLibrary.Properties.Localizable.StrExportTypes
            };

            dialog.AddPage(new ExportTypesPage_Select(dialog));
            dialog.AddPage(new ExportTypesPage_File(dialog));

            return dialog;
        }

        #endregion

        #region ExportTypesContext class

        /// <summary>
        /// Provides the data context for the export types wizard.
        /// </summary>
        public class ExportTypesContext : NotifyPropertyChangedBase
        {
            #region Fields

            private string _fileName;
            private Item _root;

            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets the name of the target file.
            /// </summary>
            /// <value>
            /// The name of the target file.
            /// </value>
            public string FileName
            {
                get { return _fileName; }
                set
                {
                    if (_fileName != value)
                    {
                        _fileName = value;
                        NotifyPropertyChanged("FileName");
                    }
                }
            }

            /// <summary>
            /// Gets the items of first level. Should only contain a single root item.
            /// </summary>
            /// <value>
            /// The items of first level.
            /// </value>
            public IEnumerable<Item> Items
            {
                get { return _items; }
            }
            private List<Item> _items = new List<Item>();

            #endregion

            #region Private methods

            /// <summary>
            /// Verifies if a struct data type contains an operation parameter.
            /// </summary>
            /// <param name="s">The <see cref="DataTypeSequential"/> structure instance to check.</param>
            /// <param name="info">The info.</param>
            /// <returns></returns>
            private static bool StructCanBeSelected(Jalvador.SharedLibrary.Global.DataTypeSequential s, out string info)
            {
                // StructHasInvalidMember always reports false, so every structure and union can
                // currently be selected and info stays empty.
                return !StructHasInvalidMember(s, out info);
            }

            /// <summary>
            /// Verifies if a struct data type contains an operation parameter.
            /// </summary>
            /// <param name="s">The <see cref="DataTypeSequential"/> structure instance to check.</param>
            /// <param name="info">The info.</param>
            /// <returns></returns>
            private static bool StructHasInvalidMember(Jalvador.SharedLibrary.Global.DataTypeSequential s, out string info)
            {
                info = string.Empty;

                return false;
            }

            /// <summary>
            /// Verifies if a struct data type contains an operation parameter.
            /// </summary>
            /// <param name="s">The <see cref="DataTypeSequential"/> structure instance to check.</param>
            /// <param name="info">The info text to build.</param>
            /// <returns></returns>
            private static bool StructHasInvalidMemberCore(Jalvador.SharedLibrary.Global.DataTypeSequential s, StringBuilder info)
            {
                return false;
            }

            #endregion

            #region C'tor

            /// <summary>
            /// Initializes a new instance of the <see cref="ExportTypesContext" /> class.
            /// </summary>
            /// <param name="project">The project.</param>
            /// <param name="selectedTypeName">Name of the selected type.</param>
            public ExportTypesContext(GlobalDataManager project, string selectedTypeName)
            {
                // With no selected type name everything starts out selected; otherwise only the
                // type whose display name matches, ignoring case, does.
                _root = new Item("Types", _items, null, true, true, string.Empty);
                _typeItems = CreateTypeItems(project, _root, _items, string.IsNullOrEmpty(selectedTypeName), selectedTypeName);
                foreach (var i in _typeItems.OfType<ItemType>())
                {
                    // References are resolved only after every ItemType exists, because a type may
                    // refer to one created later in the list.
                    i.UpdateReferences();
                }
            }

            #endregion

            #region Export to XML

            /// <summary>
            /// Builds the export items.
            /// </summary>
            /// <param name="project">The project.</param>
            /// <param name="parent">The parent element of the to-be created item.</param>
            /// <param name="items">The items.</param>
            /// <param name="defaultSelectedValue">if set to <c>true</c> the element is selected by default; else not.</param>
            /// <param name="selectedTypeName">If a type was selected, then only this one is shown to the user.</param>
            /// <returns>The type items.</returns>
            private static List<ItemType> CreateTypeItems(
                GlobalDataManager project,
                Item parent,
                List<Item> items,
                bool defaultSelectedValue,
                string selectedTypeName)
            {
                ItemType itemType;
                List<ItemType> _allTypes = new List<ItemType>();

                // A group node is created only for a kind that has at least one type, so empty
                // kinds don't show up in the tree.
                List<Item> structList = null;
                Item structItem = null;
                foreach (var i in project.Types.OfType<Jalvador.SharedLibrary.Global.DataTypeStructure>())
                {
                    if (structList == null)
                    {
                        structList = new List<Item>();
                        structItem = new Item("Structures", structList, parent, defaultSelectedValue, true, string.Empty);
                        items.Add(structItem);
                    }

                    string info = string.Empty;
                    itemType = new ItemType(
                        i.ToGlobalData(),
                        structItem,
                        defaultSelectedValue || string.Compare(selectedTypeName, i.DisplayName, true) == 0,
                        StructCanBeSelected(i, out info),
                        info);
                    structList.Add(itemType);
                    _allTypes.Add(itemType);
                }

                List<Item> unionList = null;
                Item unionItem = null;
                foreach (var i in project.Types.OfType<Jalvador.SharedLibrary.Global.DataTypeUnion>())
                {
                    if (unionList == null)
                    {
                        unionList = new List<Item>();
                        unionItem = new Item("Unions", unionList, parent, defaultSelectedValue, true, string.Empty);
                        items.Add(unionItem);
                    }

                    string info = string.Empty;
                    itemType = new ItemType(
                        i.ToGlobalData(),
                        unionItem,
                        defaultSelectedValue || string.Compare(selectedTypeName, i.DisplayName, true) == 0,
                        StructCanBeSelected(i, out info),
                        info);
                    unionList.Add(itemType);
                    _allTypes.Add(itemType);
                }

                List<Item> enumList = null;
                Item enumItem = null;
                foreach (var i in project.Types.OfType<Jalvador.SharedLibrary.Global.DataTypeEnum>())
                {
                    if (enumList == null)
                    {
                        enumList = new List<Item>();
                        enumItem = new Item("Enumerated", enumList, parent, defaultSelectedValue, true, string.Empty);
                        items.Add(enumItem);
                    }

                    itemType = new ItemType(
                        i.ToGlobalData(),
                        enumItem,
                        defaultSelectedValue || string.Compare(selectedTypeName, i.DisplayName, true) == 0,
                        true,
                        string.Empty);
                    enumList.Add(itemType);
                    _allTypes.Add(itemType);
                }

                List<Item> bitfieldList = null;
                Item bitfieldItem = null;
                foreach (var i in project.Types.OfType<Jalvador.SharedLibrary.Global.DataTypeBitField>())
                {
                    if (bitfieldList == null)
                    {
                        bitfieldList = new List<Item>();
                        bitfieldItem = new Item("BitFields", bitfieldList, parent, defaultSelectedValue, true, string.Empty);
                        items.Add(bitfieldItem);
                    }

                    itemType = new ItemType(
                        i.ToGlobalData(),
                        bitfieldItem,
                        defaultSelectedValue || string.Compare(selectedTypeName, i.DisplayName, true) == 0,
                        true,
                        string.Empty);
                    bitfieldList.Add(itemType);
                    _allTypes.Add(itemType);
                }

                // The flat list keeps the order structures, unions, enumerations, bit fields;
                // ExportToXml reorders it by dependency.
                return _allTypes;
            }

            /// <summary>
            /// The type items which may be exported.
            /// </summary>
            private List<ItemType> _typeItems = new List<ItemType>();

            /// <summary>
            /// Start the export process.
            /// </summary>
            /// <param name="items">List of items to export.</param>
            /// <param name="writer">The XML writer.</param>
            private static void ExportToXml(List<ItemType> items, XmlTextWriter writer)
            {
                foreach (var i in items)
                {
                    if (i.IsSelected)
                    {
                        // Unselected types are left out even if a selected type depends on them.
                        ParameterRepository.SerializeToXMLWriter(writer, i.Description, false);
                    }
                }
            }

            /// <summary>
            /// Export all selected items to xml.
            /// </summary>
            public void ExportToXml()
            {
                // always place in sorted order
                _typeItems = ItemType.TopologicalSort(_typeItems);

                // An existing file is overwritten; with a null or invalid FileName the writer
                // throws before anything is written.
                using (XmlTextWriter writer = new XmlTextWriter(FileName, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 2;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Types");

                    // Runs after the sort, so each type is written after the types it depends on,
                    // and an import can create them in file order.
                    ExportToXml(_typeItems, writer);

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            #endregion
        }
        #endregion
    }
}
