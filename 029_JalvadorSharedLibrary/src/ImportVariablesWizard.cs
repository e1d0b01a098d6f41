using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Contains methods to built the import variables wizard.
    /// </summary>
    public static class ImportVariablesWizard
    {
        #region Public methods

        /// <summary>
        /// Creates the wizard for import variables.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="editor">The editor to import the variables.</param>
        /// <returns>The wizard dialog.</returns>
        public static WizardDialog CreateImportWizard(GlobalDataManager project, IVariableEditor editor)
        {
            //Create the ImportVariablesContext
            ImportVariablesContext context = new ImportVariablesContext(project, editor);

            //Create the wizard dialog
            WizardDialog dialog = new WizardDialog(null)
            {
                DataContext = context,
                Title = Jalvador.SharedLibrary.Properties.Localizable.StrImportVariables
            };

            dialog.AddPage(new ImportVariablesPage_File(dialog));
            dialog.AddPage(new ImportVariablesPage_Preview(dialog));

            return dialog;
        }

        #endregion

        #region ImportVariablesContext class

        /// <summary>
        /// Provides the data context for the import variables wizard.
        /// </summary>
        public class ImportVariablesContext : NotifyPropertyChangedBase
        {
            #region Fields

            private string _fileName;
            private Item _root;
            private Item _variables;
            private GlobalDataManager _project;
            private IVariableEditor _editor;

            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets the name of the source file.
            /// </summary>
            /// <value>
            /// The name of the source file.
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

                        // Setting a new file name reloads and reparses the file at once; a load or
                        // parse error surfaces to whoever assigned the name.
                        this.ImportXmlFile();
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

            #region C'tor

            /// <summary>
            /// Initializes a new instance of the <see cref="ImportVariablesContext" /> class.
            /// </summary>
            /// <param name="project">The global data manager.</param>
            /// <param name="editor">The editor to import the variables.</param>
            public ImportVariablesContext(GlobalDataManager project, IVariableEditor editor)
            {
                this._project = project;
                this._editor = editor;

                // The root wraps the same list that Items exposes, so whatever ImportXmlFile adds
                // to _items shows up under it.
                _root = new Item("Variables", _items, null, true, true, string.Empty);
            }

            #endregion

            #region Private methods

            /// <summary>
            /// Start the import process.
            /// </summary>
            /// <param name="sender">Sender of the import command.</param>
            /// <param name="variables">List of items to import.</param>
            private void DoImport(System.Windows.FrameworkElement sender, IEnumerable<Item> variables)
            {
                if (variables != null)
                {
                    // Only ItemVariable children are imported, in file order; each one may raise
                    // its own clash dialog.
                    foreach (var i in variables.OfType<ItemVariable>())
                    {
                        if (i.IsSelected)
                        {
                            i.ImportIntoProject(sender, _project, _editor);
                        }
                    }
                }
            }

            #endregion

            #region Public methods

            /// <summary>
            /// Imports all selected items.
            /// </summary>
            /// <param name="sender">Sender of the import command.</param>
            public void ImportSelectedVariables(System.Windows.FrameworkElement sender)
            {
                // Before any file is loaded there is no variables node, and the import does
                // nothing.
                var vars = _variables != null ? _variables.Items : null;
                DoImport(sender, vars);
            }

            /// <summary>
            /// Loads and parses the xml file.
            /// </summary>
            private void ImportXmlFile()
            {
                // Clearing first keeps a single top-level node when the file name changes more
                // than once.
                _items.Clear();

                Item varsFile = null;
                System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(FileName);
                List<ItemVariable> vars = new List<ItemVariable>();
                foreach (var i in doc.Elements())
                {
                    // Only the first root element named Variables, matched case-insensitively, is
                    // read; any other root gives an empty list.
                    if (string.Compare("Variables", i.Name.LocalName, true) == 0)
                    {
                        foreach (var j in i.Elements())
                        {
                            if (string.Compare(j.Name.LocalName, "variable_t", true) == 0)
                            {
                                XSD.variable_t desc = null;
                                ParameterRepository.DeserializeFromXMLReader<XSD.variable_t>(j.CreateReader(), out desc);
                                // varsFile is always null here, so the new items get no parent.
                                vars.Add(new ItemVariable(desc, varsFile, true, string.Empty));                                
                            }
                        }

                        break;
                    }
                }

                // The node is created even when no variable_t element was found, so the preview
                // then shows an empty Variables group.
                _variables = new Item("Variables", vars, null,  true, true, string.Empty);
                _items.Add(_variables);
            }

            #endregion
        }

        #endregion
    }
}
