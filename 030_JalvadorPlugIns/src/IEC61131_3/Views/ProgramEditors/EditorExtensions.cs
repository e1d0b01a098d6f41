namespace Jalvador.PlugIns.IEC61131_3.Views.ProgramEditors
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using ICSharpCode.AvalonEdit;
	using Jalvador.CommunicationsLibrary;
	using Jalvador.PlugIns.IEC61131_3.Models;
	using Jalvador.PlugIns.IEC61131_3.Properties;
	using Jalvador.PlugIns.IEC61131_3.Services;
	using Jalvador.PlugIns.IEC61131_3.ViewModels;
	using Jalvador.PlugIns.IEC61131_3.Views.ProgramEditors;
	using Jalvador.SharedLibrary;
	using static Jalvador.SharedLibrary.Commands;
	using Jalvador.SharedLibrary.TextEditing;
    using System.Linq;

	/// <summary>
	/// Provides common, functionality for all graphical based editors, FBD and LD, 
	/// and is an extension of the platforms IItemView interface.
	/// </summary>
	public static class EditorExtensions
	{
		#region IItemView

        /// <summary>
        /// Opens the live value editor for a symbol at the given point while debugging. Returns
        /// true only when the value editor was shown; false when the symbol does not resolve, the
        /// function block instance is missing, or the variable is a whole array or a complex type
        /// with no instance.
        /// </summary>
        public static bool EditRuntimeValue(this IItemView editor, string symbol, Point ptPosition)
		{
            IECObjectVariable variable = null;
            var elements = STParser.PathToVariable(symbol);
            if (elements.Length > 0)
            {
                // The scope is the POU's group name when the model is a POU, otherwise the model's
                // own name. The lookup without bit fields decides whether the symbol exists at
                // all.
                variable = editor.Model.Container.FindVariableByPath(symbol, editor.Model is IECObjectPOU ? (editor.Model as IECObjectPOU).Group.DisplayName : editor.Model.DisplayName, false);
                // The second lookup includes bit fields, so a symbol that names a bit of a
                // variable resolves to the bit field itself.
                var vf = editor.Model.Container.FindVariableByPath(symbol, editor.Model is IECObjectPOU ? (editor.Model as IECObjectPOU).Group.DisplayName : editor.Model.DisplayName, true);
                if (variable != null)
                {
                    // The bit field replaces the variable only when both lookups found something
                    // different and the second result is a bit field. The symbol is then rewritten
                    // to the bit field's name so the runtime writes that bit.
                    if (vf != null && vf != variable && vf.IsBitField)
                    {
                        variable = vf;
                        symbol = vf.DisplayName;
                    }

                    string objectIn = string.Empty; 
                    string objectFunction = string.Empty;
                    bool isStandardPOU = true;
                    IECObjectVariable functionBlockInstance = null;
                    IECObjectPOU parentPOU = null;

                    if (editor.Model is IECObjectPOU)
                    {
                        parentPOU = editor.Model as IECObjectPOU;
                    }

                    // A group opened in the editor maps to the program of the same name, so groups
                    // and POUs share the instance logic below.
                    if (editor.Model is IECObjectGroup)
                    {
                        parentPOU = editor.Model.Container.FindProgram(editor.Model.DisplayName);
                    }

                    if (parentPOU != null)
                    {
                        objectFunction = parentPOU.Group.DisplayName;
                        // Inside a user function block, local variables exist only per instance.
                        // They can be written only through a known instance path, while global,
                        // task and retain variables need no instance.
                        if (parentPOU.IsUDFB)
                        {
                            isStandardPOU = false;
                            if (!variable.Group.IsGlobalTaskOrRetain)
                            {
                                if (string.IsNullOrEmpty(editor.InstanceData.Instance))
                                {
                                    return false;
                                }

                                functionBlockInstance = editor.Model.Container.FindVariableByPath(editor.InstanceData.Instance, string.Empty, false);
                                if (functionBlockInstance == null)
                                {
                                    return false;
                                }

                                // Qualifies the symbol with the instance, e.g. instance "Axis1"
                                // and symbol "Speed" give "Axis1.Speed".
                                symbol = string.Format("{0}.{1}", editor.InstanceData.Instance, symbol);
                            }
                        }
                    }

                    // Only standard POU locals need an owner name. A path with several elements is
                    // resolved against the program's group, and a single name against the
                    // variable's own group.
                    if (isStandardPOU && variable.IsLocal)
                    {
                        if (elements.Length > 1)
                        {
                            objectIn = objectFunction;
                        }
                        else
                        {
                            objectIn = variable.Group.DisplayName;
                        }
                    }

                    List<string> typeInfo = new List<string>();
                    List<string> linkedTypes = new List<string>();
                    Type type;
                    // Fills the element type info and linked types used by the value editor. When
                    // it yields no .NET type, the variable's own Type is used instead.
                    editor.Model.Container.GetVariableTypeInfo(variable.VariableType, typeInfo, linkedTypes, out type);
					
                    // A whole array cannot be edited as one value. An array variable qualifies
                    // only when the symbol indexes an element, such as "Arr[2]".
                    if (!variable.IsArray || symbol.IndexOf('[') >= 0 )
                    {
						// Complex types are editable here only through a function block instance
						// path.
						if (!variable.IsComplexType || functionBlockInstance != null)
						{
							// The value editor is placed at the click point truncated to unsigned
							// pixels, so a negative coordinate would wrap.
							editor.Model.Container.DebugManager.ControlValue(
								(uint)ptPosition.X,
							    (uint)ptPosition.Y,
							symbol,
							objectIn,
							type == null ? variable.Type : type,
							typeInfo,
							linkedTypes,
							ValuePresenterMask.Input,
							editor.Owner);

							return true;
						}

                    }
                }
            }

			return false;
		}


		/// <summary>
		/// Adds a symbol to a specified spylist, if a spylist id is not provided a spylist is created.
		/// </summary>
		/// <param name="source">An instance of the editor control that is the source to add the symbol to an spylist.</param>
		/// <param name="spyListId">An optional spylist id, if not provided a new spylist is created.</param>
		/// <param name="variableName">The complete path to a variable that will be added to the spylist.</param>
		public static void AddVariableToSpyList(this IItemView source, uint? spyListId, string variableName)
		{
			IECObjectSpyList list = null;

			try
			{
				if (spyListId.HasValue)
				{
					// Returns null when no spy list has the given id, and then nothing is
					// inserted.
					list = source.Model.Container.SpyLists.FirstOrDefault(item => { return item.ItemID == spyListId.Value; });
				}
				else
				{
					// create a new spy list and return it
					list = IECResourceDictionary.AddSpyList(source.Model.Container.MainWindow.Window, source.Model.Container);
				}

				if (list != null)
				{
					// Navigating opens or activates the spy list view so the symbol can be
					// inserted into it.
					ServiceManager.GetService<IECNavigator>().NavigateTo(list).ItemViewControl().View.InsertSymbol(variableName);
				}
			}
			catch (Exception ex)
			{
				// Any failure while creating, finding or inserting is reported to the user rather
				// than propagated to the context menu.
				MPErrorReport.ReportError(MPSingletons.MainWindow, Localizable.TitleError, ex);
			}
		}


		/// <summary>
		/// Tries the targets in a fixed order: variable, then define, then a non-external program,
		/// then a program in a library dependency. The first match is opened and the search stops.
		/// </summary>
		public static void GoToSymbolDefinition(this IItemView source, string symbol)
		{
			if (source == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(symbol))
			{
				return;
			}

			var project = source.Model.Container;
			var parentPOU = source.Model as IECObjectPOU;
			// Inside a POU the lookup uses that POU's scope; otherwise the symbol is treated as a
			// project-wide path.
			var variable = parentPOU != null ? parentPOU.FindVariable(symbol) : project.FindVariableByPath(symbol, string.Empty, false);
			if (variable != null)
			{
				var location = new CodeElement(project, -1);
				location.ProgramName = variable.Group.DisplayName;
				location.VariableName = variable.DisplayName;
				location.ElementTarget = CodeElement.Target.Variable;
				ServiceManager.GetService<IECNavigator>().NavigateToElement(location);
				return;
			}

			IECObjectDefine defineObj = null;
			// ST POUs look up their own defines. Every other editor falls back to the project's
			// global defines, compared case-insensitively.
			var st = parentPOU as IECObjectPOU_ST;
			if (st != null)
			{
				// Is the selected symbol is a define that belongs to the current POU ?
				defineObj = st.GetDefine(symbol, false);
			}
			else if (project?.GlobalDefines?.GlobalDefines != null)
			{
				// Is the selected symbol is a global define that belongs to the Project/Library ?
				var toFind = symbol;
				defineObj = project.GlobalDefines.GlobalDefines.FirstOrDefault(item => string.Compare(item.DisplayName, toFind, true) == 0);
			}

			if (defineObj != null)
			{
				var location = new CodeElement(project, -1)
				{
					ProgramName = defineObj.Parent.DisplayName,
					VariableName = defineObj.DisplayName,
					ElementTarget = defineObj.Parent == project.GlobalDefines ? CodeElement.Target.Global | CodeElement.Target.Define : CodeElement.Target.Define,
					Col = defineObj.Column
				};

				location.SetLine(defineObj.Line, defineObj.LineBase);
				ServiceManager.GetService<IECNavigator>().NavigateToElement(location);
				return;
			}

			var program = project.FindProgram(symbol);
			if (program != null && !program.IsExternal)
			{
				var location = new CodeElement(project, -1);
				location.ProgramName = program.ItemName;
				location.ElementTarget = CodeElement.Target.Program;
				ServiceManager.GetService<IECNavigator>().NavigateToElement(location);
				return;
			}

			// Library lookup uses only the first path element, e.g. "Fb1.Out" looks for "Fb1".
			int nI = symbol.IndexOf('.');
			if (nI >= 0)
			{
				// keep only the first element of the path
				symbol = symbol.Substring(0, nI);
			}

			var libraries = project.GetLibraryDependencies();
			foreach (var library in libraries)
			{
				var libProgram = library.FindProgram(symbol);
				if (libProgram != null)
				{
					var location = new CodeElement(library, -1);
					location.ProgramName = libProgram.ItemName;
					location.ElementTarget = CodeElement.Target.Program;
					ServiceManager.GetService<IECNavigator>().NavigateToElement(location);
					// The first library that contains the program wins, and the libraries after it
					// are not searched.
					break;
				}
			}
		}

		/// <summary>
		/// Executes a global search and replace in the project for all instances of the specified symbol.  Only code objects are searched.
		/// </summary>
		/// <param name="source">An instance of the current editor control that is the source of the search.</param>
		/// <param name="symbol">The symbol that is the target of the search.</param>
		/// <param name="matchCase">Indicates if the search is case sensative.</param>
		/// <param name="matchWholeWord">Indicates if the search should ignore symbols that are part of another symbol or complete variable path.</param>
		public static void FindAllSymbolReferences(this IItemView source, string symbol, bool matchCase = true, bool matchWholeWord = true)
		{
			if (source == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(symbol))
			{
				return;
			}

			// This method gets called from a context menu.  We want to use just the variable part of the symbol and not the entire path.
			string[] variableParts = STParser.PathToVariable(symbol);
			// PathToVariable is assumed here to return at least one element, so element 0 is read
			// without checking the length.
			String variableName = variableParts[0];

			// If the path is a one dimentional array the array size is part of the first element, so skip
			// the first element if it does not have a valid variable.
			if (variableParts.Length > 1 && string.IsNullOrWhiteSpace(variableParts[0]))
			{
				variableName = variableParts[1];
			}

			// Find where in the string the array index starts.
			int index = variableName.IndexOf('[');
			// Drops any index, e.g. "Arr[3]" becomes "Arr".
			string searchSymbol = index < 0 ? variableName : variableName.Substring(0, index);

			// Find where in the string the instance stops
			int index2 = searchSymbol.IndexOf('/');

			// If a '/' is found, remove the instance name and only pass the variable name to the search.
			if (index2 > 0)
			{
				// Keeps only the text after the first "/", e.g. "Inst/Var" becomes "Var". A "/" at
				// position 0 is left in place.
				searchSymbol = searchSymbol.Substring(index2 + 1);
			}
			
			// Create the search parameters.
			var searchParams = new SearchParams();
			searchParams.MatchCase = matchCase;
			searchParams.MatchWholeWord = matchWholeWord;
			searchParams.Scope = ProjectFindReplaceScopeEntry.EntireProject;
			searchParams.ContentScope = FindReplaceContentScopeEntry.Code;
			searchParams.SearchString = searchSymbol;

			// Generate a list of code types to search.
			IEnumerable<IProjectItemDescriptor> enumerable = new List<IProjectItemDescriptor>();
			foreach (var item in FindReplaceTextParams.DescriptorItems)
			{
				// The search covers only item types tagged as IEC 61131-3 code or global data.
				if (item.Descriptor.Tags.Contains("IEC_61131_3") || item.Descriptor.Tags.Contains("GLOBAL_DATA"))
				{
					enumerable = enumerable.Append(item.Descriptor);
				}
			}
			searchParams.TargetItemTypes = enumerable;

			var main = MPSingletons.MainWindow;
			Cmd_FindAllInProject.Execute(searchParams, main.Window);
		}

        #endregion
    }
}
