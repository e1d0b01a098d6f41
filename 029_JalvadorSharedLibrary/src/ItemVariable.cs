using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents a variable which will be imported.
    /// </summary>
    class ItemVariable : Item
    {
        #region Fields

        /// <summary>
        /// New items start out selected unless a constructor passes false.
        /// </summary>
        private bool _isSelected = true;
        private variable_t _description;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the description of the variable.
        /// </summary>
        /// <value>The description.</value>
        public XSD.variable_t Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is selected or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public override bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Checks, if the variable name is already in use in the target project.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="target">Project to check.</param>
        /// <param name="editor">The <see cref="IVariableEditor"/> targeted todelete the variable on overwrite.</param>
        /// <returns><c>true</c> if the variable can be imported; otherwise, <c>false</c>.</returns>
        private bool CheckVariableNameClash(
            FrameworkElement sender, 
            GlobalDataManager target,
            IVariableEditor editor)
        {
            //Check if a variable with the same name still exists
            var found = target.Variables.FirstOrDefault(x => x.Name == this.Description.name);
            // Each branch of the switch returns or throws, so the loop body runs at most once.
            while (found != null)
            {
                var action = ImportedTypeExistsAction.ShowDialog(found.Name);
                switch (action)
                {
                    case ImportedTypeExistsAction.Action.Overwrite:

                        // The existing variable is deleted before the new one is created; if
                        // creation then fails, the old one stays deleted.
                        editor.DeleteVariable(found);
                        return true;

                    case ImportedTypeExistsAction.Action.Rename:

                        string newName = this.SelectNewVariableName(sender, target, found.Name);
                        // An empty or whitespace name from the rename dialog is treated as
                        // cancelling the whole import.
                        if (string.IsNullOrEmpty(newName)) 
                        { 
                            throw new System.OperationCanceledException(); 
                        }

                        // Changes the shared description in place, so CreateVariable receives the
                        // new name. The new name is not checked for clashes again here.
                        _description.name = newName;
                        return true;

                    case ImportedTypeExistsAction.Action.Skip:

                        return false;

                    // Cancel, or closing the dialog, aborts the whole import and not just this
                    // variable.
                    default:
                        throw new System.OperationCanceledException();
                }
            }

            // no type exists with this name already
            return true;
        }

        /// <summary>
        /// Queries a new variable name from the user.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="project">The project.</param>
        /// <param name="baseName">Base name for variable.</param>
        /// <returns>The new variable name, possibly empty if no name is selected.</returns>
        public string SelectNewVariableName(System.Windows.FrameworkElement sender, GlobalDataManager project, string baseName)
        {
            // generate unique name out of base name
            string newName = Jalvador.SharedLibrary.GlobalDataManager.GenerateUniqueName(baseName, project.Variables, project.Project);

            // GenerateUniqueName supplies the suggested name; the user may edit it, subject to
            // ValidateItemName. The result is trimmed.
            return RenameDlg.ShowRenameDlg(
                    MPSingletons.MainWindow as FrameworkElement,
                    newName, ValidateItemName,
                    MPSingletons.MainWindow.AppTitle
                ).Trim();
        }

        /// <summary>
        /// Validates the name of the item.
        /// </summary>
        /// <param name="sender">the <see cref="RenameDlg"/> dialog.</param>
        /// <param name="name">The name to check.</param>
        /// <returns><c>true</c> if name is OK; otherwise, <c>false</c>.</returns>
        private bool ValidateItemName(RenameDlg sender, string name)
        {
            bool ret = ProjectItemNameChecker.IsNameOK(name, true);
            if (!ret)
            {
                // Returning false keeps the rename dialog open, and the tooltip tells the user
                // why.
                sender.ShowNameProblemTooltip(Jalvador.SharedLibrary.Properties.Localizable.StrDoesNotConform_);
            }

            return ret;
        }

        #endregion

        #region C'tor

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemVariable" /> class.
        /// </summary>
        /// <param name="variable">The type.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="defaultSelectedValue">if set to <c>true</c> [default selected value].</param>
        /// <param name="reason">The reason.</param>
        public ItemVariable(
            variable_t variable,
            Item parent, 
            bool defaultSelectedValue, 
            string reason)
            : base(variable.name, null, parent, defaultSelectedValue, true, reason)
        {
            _description = variable;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemVariable" /> class.
        /// </summary>
        /// <param name="description">The description.</param>
        public ItemVariable(variable_t description)
            : base(description != null ? description.name : null, null, null, true, true, string.Empty)
        {
            _description = description;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Imports the description into a project.
        /// </summary>
        /// <param name="sender">Sender of the command.</param>
        /// <param name="project">The project.</param>
        /// <param name="editor">The <see cref="IVariableEditor"/> to edit the variable.</param>
        public void ImportIntoProject(System.Windows.FrameworkElement sender, GlobalDataManager project, IVariableEditor editor)
        {
            if (!this.CheckVariableNameClash(sender, project, editor))
                return;

            // Only reached when the clash check allows the import, which may have renamed the
            // description or deleted the existing variable.
            editor.CreateVariable(_description, -1);
        }

        #endregion

        #region Properties - Read

        /// <summary>
        /// Tries to read a property of type int.
        /// </summary>
        /// <param name="set">The set of properties XML elements.</param>
        /// <param name="name">The name of the property.</param>
        /// <param name="property">The target property.</param>
        private bool TryReadProperty_Int(IEnumerable<KeyValuePair<string, string>> set, string name, out int property)
        {
            property = 0;
            if (set == null)
            {
                return false;
            }
            foreach (var i in set)
            {
                if (string.Compare(i.Key, name, true) == 0)
                {
                    // Only the first key that matches, ignoring case, is used; if its value
                    // doesn't parse the method returns false with property 0.
                    return int.TryParse(i.Value, out property);
                }
            }

            return false;
        }

        /// <summary>
        /// Tries to read a property of type bool.
        /// </summary>
        /// <param name="set">The set of properties XML elements.</param>
        /// <param name="name">The name of the property.</param>
        /// <param name="property">The target property.</param>
        private bool TryReadProperty_Bool(IEnumerable<KeyValuePair<string, string>> set, string name, out bool property)
        {
            property = false;
            if (set == null)
            {
                return false;
            }
            foreach (var i in set)
            {
                if (string.Compare(i.Key, name, true) == 0)
                {
                    // Only the first key that matches, ignoring case, counts; a value that doesn't
                    // parse gives false, with property false.
                    return bool.TryParse(i.Value, out property);
                }
            }

            return false;
        }

        /// <summary>
        /// Tries to read a property of type string.
        /// </summary>
        /// <param name="set">The set of properties XML elements.</param>
        /// <param name="name">The name of the property.</param>
        /// <param name="property">The target property.</param>
        private bool TryReadProperty_String(IEnumerable<KeyValuePair<string, string>> set, string name, out string property)
        {
            property = string.Empty;
            if (set == null)
            {
                return false;
            }
            foreach (var i in set)
            {
                if (string.Compare(i.Key, name, true) == 0)
                {
                    // The first match wins, and an empty value still counts as found.
                    property = i.Value;
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
