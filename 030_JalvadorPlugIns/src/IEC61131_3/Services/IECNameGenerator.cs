using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    /// <summary>
    /// This class manages generation of IEC names so the UI does not need details.
    /// </summary>
    public class IECNameGenerator
    {
        #region Fields

		/// <summary>
		/// Task and library names are capped at this length; folders and POUs use
		/// MAX_POU_NAME_LENGTH.
		/// </summary>
		public const int MAX_IEC_NAME_LENGTH = 14;
        public const int MAX_POU_NAME_LENGTH = 64;
        public const int MAX_IEC_PROGRAM_NAME_LENGTH = 99;
		
		// Key is the basename, value is the start index.
        private Dictionary<string, uint> _startIndeces = new Dictionary<string, uint>();

        #endregion //Fields

        #region Methods

		/// <summary>
		/// Validates a variable name by calling into appropriate "can something be" functions.
		/// </summary>
		public string ValidateNewVariableName(IECObjectVariable var, string newName, IECContainer project, IECObjectGroup group)
		{
			// check if empty string
			if (string.IsNullOrEmpty(newName))
				return Localizable.ErrNameCanNotBeEmpty;

			// Renaming to the same name, differing only in case, skips all checks and is accepted.
			if (var == null || string.Compare(newName, var.DisplayName, true) != 0)
			{
				if (var != null)
				{
					// A nonzero token from the database means the rename is refused and carries
					// the message text.
					uint token = NativeAPI.DBSrv.CanRenameVar(project.DbClient, project.ProjectID, group.ItemID, var.ItemID, newName);
					if (token != 0)
						return PtrToString.PtrToStringUnicode(NativeAPI.DBSrv.GetMessage(token));
				}

				// check that the new name is not a keyword
				bool isValid;
				if (CompilerNode.IsConstantOrKeyword(newName, out isValid))
					return String.Format(Localizable.Str_ReservedWord, newName);

				// ensure that this is a valid name
				if (!isValid)
					return Localizable.StrErrVariableName;

				// check all variable names in group for existing
				if (group != null && group.Variables.FirstOrDefault(v => !object.ReferenceEquals(v, var) && string.Compare(v.DisplayName, newName, true) == 0) != null)
					return Localizable.ErrSuchVarExists;

                if (project != null)
                {
                    // Symbol clashes skip the variable itself, so renaming does not collide with
                    // its own entry.
                    if (project.IsProjectSymbol(newName, group.IsGlobalTaskOrRetain, (v) => { return object.ReferenceEquals(v, var); }))
                        return Localizable.IDSTL_SYMBOLALREADYUSED;

                    // Global groups also check the project-wide globals, ignoring the variable
                    // itself and other global variables.
                    if (group.IsGlobal && !GlobalVariablesManager.ManagerForProject(project.Project).IsGlobalProjectSymbol(newName, (v) => { return object.ReferenceEquals(v, var) || (v is IECObjectVariable && ((IECObjectVariable)v).IsGlobal); }))
                        return String.Format(Localizable.StrName_0__IsNotValidGlobalVariableName, newName);
                }
			}
			
			return string.Empty; // ok
		}

		/// <summary>
		/// Generates a new varible name in a group by incrementing simmilar base names.
		/// </summary>
		public string GenerateNewVariableName(string baseName, IECObjectGroup container = null)
		{
			// check that the new name is not a keyword
			bool isValid;
			// A keyword or invalid base would never validate, so it throws instead of looping
			// forever.
			if (CompilerNode.IsConstantOrKeyword(baseName, out isValid) || !isValid)
				throw new ApplicationException(Localizable.StrErrVariableName);

			uint index = 0;

			// Start indices are shared by base name across variables, folders and POUs, so one
			// generator's counter carries into the others.
			if (_startIndeces.ContainsKey(baseName))
			{	
				index = _startIndeces[baseName];
			}
			
			string check;
			string newName = string.Empty;
			do
			{
				// Index zero tries the bare base; later tries append the number directly, giving
				// e.g. Var, Var1, Var2.
				newName = index == 0 ? baseName : (baseName + index.ToString());

				++index;
				
				check = ValidateNewVariableName(null, newName, container != null ? container.Container : null, container);
			} while (!string.IsNullOrEmpty(check));

			// Saving the index after the accepted name makes the next call start past it; Var1
			// accepted stores 2.
			_startIndeces[baseName] = index;

			return newName;
		}

        /// <summary>
        /// Validates program name by calling into appropriate "can something be" functions.
        /// </summary>
		public string ValidateProgramName(string name)
		{
			if (name.Length > MAX_IEC_PROGRAM_NAME_LENGTH)
				return String.Format(Localizable.ErrMaxNameLengthExceeded_0_, MAX_IEC_PROGRAM_NAME_LENGTH);

			return string.Empty; // ok
		}

		/// <summary>
		/// Validates task or library name by calling into appropriate "can something be" functions.
		/// </summary>
        public string ValidateTaskOrLibName(string name, IECContainer taskOrLib, IProject owner)
		{
			return ValidateTaskOrLibName(name, taskOrLib, owner, true);
		}

        public string ValidateTaskOrLibName(string name, IECContainer taskOrLib, IProject owner, bool checkExisting)
		{
			// check for empty string
			if (string.IsNullOrEmpty(name))
				return Localizable.ErrNameCanNotBeEmpty;

			// check if to long
			if (name.Length > MAX_IEC_NAME_LENGTH)
				return String.Format(Localizable.ErrMaxNameLengthExceeded_0_, MAX_IEC_NAME_LENGTH);

			// make sure this doesn't already exist.
			if (checkExisting && owner.Items.OfType<IECContainer>().Any(cont => !object.ReferenceEquals(taskOrLib, cont) && string.Compare(cont.DisplayName, name, true) == 0))
				return Localizable.ErrATaskOrLibWithThisNameExists;

			// The true argument applies the task/library form of the project item naming rule.
			if (!ProjectItemNameChecker.IsNameOK(name, true))
				return Localizable.StrErrTaskName;

			// Falls back to the application controller when the project has none; with neither,
			// the controller name check is skipped.
			IController managerController = owner.Controller;
			if (managerController == null)
				managerController = MPSingletons.Controller;
			
			string message;
			if (managerController != null && !managerController.CanBeItemName(name, false, out message))
				return message;

			return string.Empty; // everything is ok
		}

        /// <summary>
        /// Validates new folder name by calling into appropriate "can something be" functions.
        /// </summary>
        public string ValidateNewFolderName(string name, VirtualFolder parent)
		{
			// check for empty string
			if (string.IsNullOrEmpty(name))
				return Localizable.ErrNameCanNotBeEmpty;

			// check if to long
			if (name.Length > MAX_POU_NAME_LENGTH)
				return String.Format(Localizable.StrNameLengthCanNotExceed_0_Characters_, MAX_POU_NAME_LENGTH);

			// check that it does not contain prohibited symbols
			if (!CompilerNode.IsSymbolNameOK(name))
				return Localizable.StrNameDoesNotConform;

			if (parent != null)
			{
				// make sure this doesn't already exist.
				if (parent.ProjectItems.OfType<VirtualFolder>().Any(fold => string.Compare(fold.DisplayName, name, true) == 0))
					return Localizable.IDSFF_NAMEALREADYEXIST;
			}

			return string.Empty; // everything is ok
		}

		/// <summary>
		/// Generates new name for folder by incrementing simmilar base names if needed.
		/// </summary>
		public string GenerateNewFolderName(string baseName, VirtualFolder parent)
		{
			uint index = 0;

			if (_startIndeces.ContainsKey(baseName))
			{
				index = _startIndeces[baseName];
			}

			string newName = string.Empty;
			string check = string.Empty;
			do
			{
				// Folders and POUs separate the index with an underscore, e.g. Folder, Folder_1.
				newName = index == 0 ? baseName : (baseName + "_" + index.ToString());

				check = ValidateNewFolderName(newName, parent);

				++index;

			} while (!string.IsNullOrEmpty(check));

			_startIndeces[baseName] = index;

			return newName;
		}

        /// <summary>
        /// Validates new POU name by calling into appropriate "can something be" functions.
        /// </summary>
        public string ValidateNewProgramOrTypeName(string name, IECContainer context)
		{
			return ValidateNewProgramOrTypeName(name, context, null);
		}

        public string ValidateNewProgramOrTypeName(string name, IECContainer context, IECObject except)
		{
			// check for empty string
			if (String.IsNullOrEmpty(name))
				return Localizable.ErrNameCanNotBeEmpty;

			// check if to long
			if (name.Length > MAX_POU_NAME_LENGTH)
				return String.Format(Localizable.StrNameLengthCanNotExceed_0_Characters_, MAX_POU_NAME_LENGTH);

			// check that it does not contain prohibited symbols
			if (!CompilerNode.IsSymbolNameOK(name))
				return Localizable.StrNameDoesNotConform;

			// check project item naming rules
			if (!ProjectItemNameChecker.IsNameOK(name, false))
				return Localizable.StrNameDoesNotConform;

            // The context itself is always checked; other containers are added by kind below.
            List<IECContainer> taskLibs = new List<IECContainer>() { context };

            foreach (IECContainer lib in context.Project.Items.OfType<IECContainer>().Where(
                delegate(IECContainer lib)
                {
                    // Containers are told apart by display name, so one with the context's name is
                    // never added twice.
                    if (context is ContainerTask)
                        return lib is ContainerLibrary && lib.DisplayName != context.DisplayName; // for a task only libraries are checked
                    else
                        return lib.DisplayName != context.DisplayName; // library or VAR_GLOBAL
                }).ToList())
                taskLibs.Add(lib);


            foreach (IECContainer lib in taskLibs)
			{
				foreach (IECObjectPOU prog in lib.Programs)
				{
                    if (!object.ReferenceEquals(except, prog))
                    {
                        if (string.Compare(prog.ItemName, name, true) == 0)
                        {
                            // A clash is ignored when both the renamed item and the matching
                            // program are external.
                            if ((except == null) || (!except.IsExternal))
                            {
                                if (!prog.IsExternal)
                                    return Localizable.ErrSuchProgramExists;
                            }
                        }
                    }
				}

                foreach (IECObjectSpyList file in lib.SpyLists)
                {
                    if (!object.ReferenceEquals(except, file))
                    {
                        if (string.Compare(file.DisplayName, name, true) == 0)
                            return Localizable.ErrSuchFileExists;
                    }
                }

                foreach (IECObjectRecipe file in lib.Recipes)
                {
                    if (!object.ReferenceEquals(except, file))
                    {
                        if (string.Compare(file.DisplayName, name, true) == 0)
                            return Localizable.ErrSuchRecipeExists;
                    }
                }

				foreach (IECObjectType type in lib.Types)
				{
                    if (!object.ReferenceEquals(except, type))
                    {
                        if (string.Compare(type.DisplayName, name, true) == 0)
                            return Localizable.ErrTypeWithThisNameExists;
                    }
				}
			}

			// Name clashes are checked first; the item's own container or program rules run only
			// when renaming.
			if (except != null)
			{
				// ignore the fact that a program is changing its own name.
				if (except is IECContainer)
					return ValidateTaskOrLibName(name, except as IECContainer, except.Container.Project, true);
				else if (except is IECObjectPOU)
					return ValidateProgramName(name);
			}

			// Null, not empty, means valid here; callers test with IsNullOrEmpty.
			return null;
		}

		/// <summary>
		/// Generates new name for program by incrementing simmilar base names if needed.
		/// </summary>
		public string GenerateNewProgramOrTypeName(string baseName, IECContainer context)
		{
			uint index = 0;

			if (_startIndeces.ContainsKey(baseName))
			{
				index = _startIndeces[baseName];
			}

			string newName = string.Empty;
			string check = string.Empty;
			do
			{
				newName = index == 0 ? baseName : (baseName + "_" + index.ToString());

				check = ValidateNewProgramOrTypeName(newName, context, null);

				++index;
			} while (!string.IsNullOrEmpty(check));

			_startIndeces[baseName] = index;

			return newName;
		}
        #endregion //Methods
    }
}
