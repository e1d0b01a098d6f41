namespace Jalvador.PlugIns.IECProjectProvider
{
    using System.Collections.Generic;
    using System.Linq;

    using Jalvador.PlugIns.IECProjectProvider.IEC61331;
    using Jalvador.PlugIns.IECProjectProvider.Internal;
    using Jalvador.PlugIns.IECProjectProvider.Properties;
    using Jalvador.SharedLibrary;

    /// <summary>
    /// One generator keeps a counter per base name, so later calls resume after the last suffix
    /// used instead of probing again from zero.
    /// </summary>
    public class IECNameGenerator
    {
        private Dictionary<string, uint> _startIndeces = new Dictionary<string, uint>();

        public const int MAX_IEC_NAME_LENGTH = 15;

        #region IECNameGenerator Members

        /// <summary>
        /// Validates if the variable name new name is valid.
        /// </summary>
        /// <param name="var">                   Variable to check </param>
        /// <param name="newName">               New variable name
        ///                                                        </param>
        /// <param name="project">               Project container </param>
        /// <param name="group">                 Variable group </param>
        /// <returns>
        /// Returns empty string if the name is valid; otherwise returns the 
        /// message that explains the reason.
        /// </returns>
        public string ValidateNewVariableName(
            ProjectItemVar var, string newName, IECProject project, ProjectItemGroup group)
        {
            if (string.IsNullOrEmpty(newName))
            {
                return Localizable.ErrNameCanNotBeEmpty;
            }

            #region Check name

            // Renaming to the current name, compared without case, skips every check below, so a
            // variable can keep its own name.
            if (var == null || string.Compare(newName, var.DisplayName, true) != 0)
            {
                uint retVal = 0;

                if (var != null)
                {
                    // The database rename check runs only for an existing variable; new names skip
                    // it.
                    retVal = DBSrv.CanRenameVar(project.DbClient, project.ProjectID, group.ItemID, var.ItemID, newName);
                }

                if (retVal != 0)
                {
                    return PtrToString.PtrToStringAnsi(DBSrv.GetMessage(retVal));
                }

                if (!CompilerNode.IsVariableNameOK(newName))
                {
                    return Localizable.StrErrVariableName;
                }

                if (project != null)
                {
                    // The lambda keeps the variable itself from counting as a duplicate. The flag
                    // is true only for task or retain variable groups.
                    if (project.IsProjectSymbol(
                        newName,
                        group == project.TaskVariables || group == project.RetainVariables,
                        v => v == var))
                    {
                        return Localizable.IDSTL_SYMBOLALREADYUSED;
                    }

                    GlobalVariablesManager globalMgr = GlobalVariablesManager.ManagerForProject(project.Project);

                    if (!globalMgr.IsValidGlobalVariableName(var, newName, true, v => v == var))
                    {
                        return string.Format(Localizable.StrName_0__IsNotValidGlobalVariableName, newName);
                    }
                }
            }

            #endregion Check name

            return string.Empty;
        }

        /// <summary>
        /// Generates new or verifies if the name is valid.
        /// </summary>
        /// <param name="baseName">   Name to verify </param>
        /// <param name="container">             Variable group </param>
        /// <returns>
        /// The newly generated or conformed name.
        /// </returns>
        public string GenerateNewVariableName(string baseName, ProjectItemGroup container)
        {
            // Variables get a bare suffix: "Var", "Var1", "Var2". Program and type names use an
            // underscore instead.
            uint i = 0;
            if (_startIndeces.ContainsKey(baseName))
            {
                i = _startIndeces[baseName];
            }

            string append = string.Empty;
            string validationResult = string.Empty;

            do
            {
                append = i == 0 ? baseName : string.Format("{0}{1}", baseName, i);
                // The counter is advanced before validation, so the stored value is always one
                // past the name returned. Example: "Var1" is taken and "Var2" is free, so 3 is
                // stored.
                ++i;
                // With a null container no project is passed, so only the empty-name check and the
                // syntax check apply.
                validationResult = ValidateNewVariableName(null, append, container != null ? container.IECProject : null, container);
            }
            while (!string.IsNullOrEmpty(validationResult));
            
            // The counter is shared with GenerateNewProgramOrTypeName under the same key. Both
            // kinds of names use the same base-name dictionary.
            _startIndeces[baseName] = i;

            return append;
        }

        /// <summary>
        /// Checks if the name is valid for a task or library.
        /// </summary>
        /// <param name="name">           Name to check </param>
        /// <param name="taskOrLib">             Task or library </param>
        /// <param name="owner">                 Project containter </param>
        /// <param name="checkExisting">         Value indicating whether to check
        ///                                                        existing for the same 
        ///                                                        item.  </param>
        /// <returns>
        /// Empty string if the name is valid; otherwise - the reason.
        /// </returns>
        public string ValidateTaskOrLibName(
            string name, IECProject taskOrLib, IProject owner, bool checkExisting)
        {
            if (string.IsNullOrEmpty(name))
            {
                return Localizable.ErrNameCanNotBeEmpty;
            }

            // The limit is 15 characters, so "ABCDEFGHIJKLMNOP" (16 characters) is rejected.
            if (name.Length > MAX_IEC_NAME_LENGTH)
            {
                return string.Format(Localizable.ErrMaxNameLengthExceeded_0_, MAX_IEC_NAME_LENGTH);
            }

            // Other tasks and libraries are compared without case, and the item itself is
            // excluded. Callers pass false to skip this check.
            if (checkExisting)
            {
                foreach (IECProject prj in owner.Items.OfType<IECProject>())
                {
                    if (taskOrLib != prj)
                    {
                        if (string.Compare(prj.DisplayName, name, true) == 0)
                        {
                            return Localizable.ErrATaskOrLibWithThisNameExists;
                        }
                    }
                }
            }

            if (!ProjectItemNameChecker.IsNameOK(name))
            {
                return Localizable.StrErrTaskName;
            }

            // When the owner has no controller, the global controller is used; if there is none,
            // the controller-specific check is skipped.
            IController ctrl = owner.Controller ?? MPSingletons.Controller;
            string ctrlValidatorRetVal = null;
            if (ctrl != null && !ctrl.CanBeItemName(name, false, out ctrlValidatorRetVal))
            {
                return ctrlValidatorRetVal;
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks if the name is valid for a program or a type.
        /// </summary>
        /// <param name="name">   Name to check </param>
        /// <param name="context">        Program or a type context </param>
        /// <param name="except">        Program or type being edited if any
        ///                                        </param>
        /// <returns>
        /// Empty string if the name is valid; otherwise - the reason.
        /// </returns>
        public string ValidateNewProgramOrTypeName(string name, IECProject context, IECItem except)
        {
            if (string.IsNullOrEmpty(name))
            {
                return Localizable.ErrNameCanNotBeEmpty;
            }

            if (!CompilerNode.IsSymbolNameOK(name))
            {
                return Localizable.StrNameDoesNotConform;
            }

            // A task also checks its library dependencies, so a new name cannot clash with a
            // program, file or type in a library it uses.
            List<IECProject> lookupIn = new List<IECProject>();
            lookupIn.Add(context);
            if (context is IECTask)
            {
                foreach (IECProject prj in (context as IECTask).GetLibraryDependencies())
                {
                    lookupIn.Add(prj);
                }
            }

            foreach (IECProject prj in lookupIn)
            {
                foreach (ProjectItemProgram prg in prj.Programs)
                {
                    if (except != prg)
                    {
                        if (string.Compare(prg.DisplayName, name, true) == 0)
                        {
                            return Localizable.ErrSuchProgramExists;
                        }
                    }
                }

                foreach (ProjectItemFile file in prj.Files)
                {
                    if (except != file)
                    {
                        if (string.Compare(file.DisplayName, name, true) == 0)
                        {
                            return Localizable.ErrSuchFileExists;
                        }
                    }
                }

                foreach (ProjectItemType type in prj.Types)
                {
                    if (except != type)
                    {
                        if (string.Compare(type.DisplayName, name, true) == 0)
                        {
                            return Localizable.ErrTypeWithThisNameExists;
                        }
                    }
                }
            }

            // This branch runs only when the edited item is itself a task or library; its name
            // must then also pass the task/library rules.
            if (except != null && except is IECProject)
            {
                return ValidateTaskOrLibName(name, except as IECProject, except.IECProject.Project, true);
            }

            // Success returns null here, not an empty string; the generator loop treats both as
            // valid.
            return null;
        }

        /// <summary>
        /// Generates new or verifies if the name is valid.
        /// </summary>
        /// <param name="baseName">   Name to verify </param>
        /// <param name="context">        Program or a type context </param>
        /// <returns>
        /// The newly generated or conformed name.
        /// </returns>
        public string GenerateNewProgramOrTypeName(string baseName, IECProject context)
        {
            uint i = 0;
            if (_startIndeces.ContainsKey(baseName))
            {
                i = _startIndeces[baseName];
            }

            string name = string.Empty;
            string validationResult = string.Empty;

            do
            {
                // Example: "Prog" is tried first, then "Prog_1" and "Prog_2". The counter is
                // advanced after validation, so the stored value is likewise one past the accepted
                // suffix.
                name = i == 0 ? baseName : string.Format("{0}_{1}", baseName, i);
                validationResult = ValidateNewProgramOrTypeName(name, context, null);
                ++i;
            }
            while (!string.IsNullOrEmpty(validationResult));

            _startIndeces[baseName] = i;

            return name;
        }

        #endregion IECNameGenerator Members
    }
}
