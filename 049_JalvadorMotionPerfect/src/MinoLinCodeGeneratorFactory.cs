/*
 * Turns a block of generated MinoLin source into a project item. CreateProgram builds up to three
 * context objects: a new program, a new library, and appending to an existing library. It shows
 * them in a dialog and lets the chosen context create or find the item and produce its final text.
 * That text overwrites the item's file, is transferred to the controller inside a transfer scope,
 * and the item is opened in its default editor. Each context re-runs Validate whenever a name
 * property changes, so the IDataErrorInfo errors reflect the latest input before Generate runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Factory that creates MinoLin programs and libraries from generated source code
	/// </summary>
	public class MinoLinCodeGeneratorFactory : FactoryBase, IProgramGeneratorFactory
	{
		#region CreateElementWithTypeGenerator
		/// <summary>
		/// A fresh BasicCodeGenerator is returned on each call, whatever project is passed.
		/// </summary>
		public IXmlTransform CreateGenerator(IProject project)
		{
			return new BasicCodeGenerator();
		}
		#endregion

		#region ICodeGeneratorFactory Members
		/// <summary>
		/// Returns null when the dialog is cancelled or nothing is selected; otherwise returns the
		/// created or updated item after it has been saved, transferred and opened. Throws
		/// ApplicationException when the selected context still reports an error, except for a
		/// duplicate name under UpdateExisting.
		/// </summary>
		public IItemBase CreateProgram(FrameworkElement sender, string itemName, string sourceCode, IProject project, ProgramFactoryFlags options)
		{
			var currentMainWindow = project.MainWindow;

			//	Create the program names factories
			var factories = new List<GenerateCodeContext>
			{
				new CreateNewProgramContext(currentMainWindow.Project, sourceCode, options) { ProgramName = itemName },
				new CreateNewLibraryContext(currentMainWindow.Project, sourceCode, options) { ProgramName = itemName, FunctionName = itemName.ToLowerInvariant () }
			};

			// The existing-library choice is only offered when the project already holds at least
			// one library item, and its ProgramName starts as the display name of the first such
			// item.
			var howToExist = currentMainWindow.Project.Items.FirstOrDefault(p => p.Descriptor == NativeProjectItemFactory._cidBAL);
			if (howToExist != null)
				factories.Add(new ExistingLibraryContext(currentMainWindow.Project, sourceCode, options) { ProgramName = howToExist.DisplayName, FunctionName = itemName.ToLowerInvariant() });

			var dialog = new SelectBasicProgram(factories);

			// GetValueOrDefault turns a null dialog result into false, so closing the dialog
			// without a choice counts as cancel.
			if (currentMainWindow.ShowChildDialog(sender, dialog, true).GetValueOrDefault() != true)
				return null;

			var context = dialog.SelectedContext;
			if (context == null)
				return null;

			// Captured once, before the removal below, because the property re-queries the project
			// each time it is read.
			var isDuplicate = context.HasDuplicateProgramName;
			// Example: with UpdateExisting set and a name that already exists, the name error from
			// the project is tolerated; without UpdateExisting the same error throws here.
			if (!string.IsNullOrEmpty(context.Error) && !(options.HasFlag(ProgramFactoryFlags.UpdateExisting) && isDuplicate))
				throw new ApplicationException(context.Error);

			IProjectItem program = null;
			string newSourceCode = string.Empty;

			// The old item is removed first so that Generate can add a new item under the same
			// name; ExistingLibraryContext always reports no duplicate, so its target library is
			// never removed here.
			if ((options.HasFlag(ProgramFactoryFlags.UpdateExisting) && isDuplicate))
				context.Project.RemoveItem(context.Project.FindItemByName<IProjectItem>(context.ProgramName), false);

			//	Generate the program
			context.Generate(out program, out newSourceCode, isDuplicate);

	    	//	Save
		    using (var stream = File.CreateText(program.FileNameAndPath))
		    {
		        // File.CreateText creates or truncates the file, so the item's file ends up
		        // holding exactly the generated text; for an existing library that text already
		        // includes the file's previous content.
		        stream.Write(newSourceCode);
		        stream.Flush();
		    }

		    var controller = currentMainWindow.Controller;
		    // The transfer scope is disposed after TransferToController, whether the transfer
		    // returns or throws.
		    using (controller.BeginTransfer(program.ItemName, true, StorageMask.internalStorage))
		    {
		        var context2 = new TransferToControllerContext(TransferToControllerFlags.ThrowExceptionIfTransferFails);
		        // A false return is also turned into TransferToControllerException, carrying the
		        // error recorded in the transfer context.
		        if (!controller.TransferToController(program, context2))
		            throw new TransferToControllerException(StringTable.StrFailedToTransferContentToController, context2.error);
		    }

		    // Only text-based items raise the code-file-changed notification, with this factory as
		    // the sender.
		    if (program is TextProjectItemBase textProjectItem)
		        textProjectItem.RaiseCodeFileChanged(this);

            currentMainWindow.OpenDefaultEditor(program);
			return program;
		}
		#endregion

		#region Public properties
		public IItemViewFactory PreviewFactory => ProgramEditorControl.TextEditorHibernationManager.ItemPreviewFactory;
		public IItemViewFactory EditorFactory => null;
		#endregion

		#region IProgramGeneratorFactory Members
		/// <summary>
		/// Gets language supported by this code generator
		/// </summary>
		public string ProgramLanguageName => "MinoLin";
		#endregion

		/// <summary>
		/// Both the program and the library descriptors are reported as handled by this factory.
		/// </summary>
		public IEnumerable<IItemDescriptorBase> Descriptors => new[] { NativeProjectItemFactory._cidBAS, NativeProjectItemFactory._cidBAL };
		#region Base overrides
		/// <summary>
		/// Registers this instance under "App.CodeGeneration" with the key "MinoLin"; OnUnregister
		/// removes the same key.
		/// </summary>
		protected override void OnRegister()
		{
			(MPSingletons.App as IComponentHost).InstallComponent("App.CodeGeneration", "MinoLin", this);
		}

		protected override void OnUnregister()
		{
			(MPSingletons.App as IComponentHost).UninstallComponent("App.CodeGeneration", "MinoLin");
		}

		#endregion
		/// <summary>
		/// Base for each dialog choice: holds the project, the raw source and the options, and
		/// exposes name errors through IDataErrorInfo so bound fields can show them. Subclasses
		/// implement Validate to fill the error properties and Generate to produce the item and its
		/// text.
		/// </summary>
		public abstract class GenerateCodeContext : NotifyPropertyChangedBase, IDataErrorInfo
		{
			public string ProgramName
			{
				get
				{
					return _programName;
				}

				set
				{
					// Validate runs on every change, and HasDuplicateProgramName is announced
					// afterwards because it is computed from the name.
					if (_programName != value)
					{
						_programName = value;
						NotifyPropertyChanged("ProgramName");
						Validate();
						NotifyPropertyChanged("HasDuplicateProgramName");
					}
				}
			}
			string _programName;

			public string ProgramNameError
			{
				get
				{
					return _programNameError;
				}

				protected set
				{
					// Error is derived from this value, so a change raises notifications for both
					// properties.
					if (_programNameError != value)
					{
						_programNameError = value;
						NotifyPropertyChanged(nameof(ProgramNameError));
						NotifyPropertyChanged(nameof(Error));
					}
				}
			}
			string _programNameError;

			public ProgramFactoryFlags GenerateOption
			{
				get
				{
					return _generateOption;
				}
			}
			readonly ProgramFactoryFlags _generateOption;

			public IProject Project => _project;
			readonly IProject _project;

			public abstract string Title
			{
				get;
			}

			public abstract void Generate(out IProjectItem program, out string sourceCode, bool isDuplicate = false);
			protected string SourceCode => _sourceCode;
			string _sourceCode;

			protected GenerateCodeContext(IProject project, string sourceCode, ProgramFactoryFlags generateOption)
			{
				_project = project;
				this._sourceCode = sourceCode;
				this._generateOption = generateOption;
			}

			#region IDataErrorInfo Members

			/// <summary>
			/// Gets an error message indicating what is wrong with this object.
			/// </summary>
			/// <returns>
			/// An error message indicating what is wrong with this object. The default is an empty string ("").
			/// </returns>
			public virtual string Error
			{
				// Never returns null; an empty string means no program-name problem.
				get
				{
					if (!string.IsNullOrEmpty(ProgramNameError))
						return ProgramNameError;

					return string.Empty;
				}
			}

			public virtual bool HasDuplicateProgramName
			{
				get
				{
					// Re-queried on every read; without a project it reports false.
					if (_project != null)
						return _project.FindItemByName<IProjectItem>(ProgramName) != null;

					return false;
				}
			}

			/// <summary>
			/// Gets the error message for the property with the given name.
			/// </summary>
			/// <returns>
			/// The error message for the property. The default is an empty string ("").
			/// </returns>
			/// <param name="columnName">The name of the property whose error message to get. </param>
			public virtual string this[string columnName]
			{
				get
				{
					// Only ProgramName has a per-property error in this class; any other column
					// returns null.
					if (columnName == nameof(ProgramName))
						return ProgramNameError;

					return null;
				}
			}
			#endregion

			protected abstract void Validate();
		}

		public class CreateNewProgramContext : GenerateCodeContext
		{
			public CreateNewProgramContext(IProject project, string sourceCode, ProgramFactoryFlags generateOption) : base(project, sourceCode, generateOption)
			{
			}

			public override string Title => StringTable.StrNewMinoLinProgram;
			protected override void Validate()
			{
				// The project decides whether the name is usable for a program item; an empty
				// result means the name is accepted.
				ProgramNameError = Project.CanBeItemName(ProgramName, NativeProjectItemFactory._cidBAS, false);
			}

			public override void Generate(out IProjectItem program, out string sourceCode, bool isDuplicate = false)
			{
				program = null;
				sourceCode = string.Empty;

				// A duplicate name passes here because CreateProgram has already removed the old
				// item under UpdateExisting.
				if (!string.IsNullOrEmpty(ProgramNameError) && !isDuplicate)
					throw new ApplicationException(ProgramNameError);

				//	Create the program
				program = this.Project.CreateAndAddItem(base.ProgramName, NativeProjectItemFactory._cidBAS);
				if (program == null)
					throw new ApplicationException(StringTable.StrCanNotCreateANewProgram);

				// Tabs become spaces of the configured width, e.g. a width of 4 turns "\tX" into "
				// X".
				string tabString = new string(' ', SharedLib_SettingsProxy.Default.TabWidth);
				sourceCode = SourceCode.Replace("\t", tabString);
			}
		}

		public abstract class CreateLibraryContext : GenerateCodeContext
		{
			public string FunctionName
			{
				get
				{
					return _functionName;
				}

				set
				{
					if (_functionName != value)
					{
						_functionName = value;
						NotifyPropertyChanged("FunctionName");
						// Object initializers set ProgramName before FunctionName, so the first
						// Validate sees a null FunctionName and records ErrEmptyName; setting
						// FunctionName here validates again and clears that error if the name is
						// acceptable.
						Validate();
					}
				}
			}
			string _functionName;

			public string FunctionNameError
			{
				get
				{
					return _functionNameError;
				}

				protected set
				{
					if (_functionNameError != value)
					{
						_functionNameError = value;
						NotifyPropertyChanged(nameof(FunctionNameError));
						NotifyPropertyChanged(nameof(Error));
					}
				}
			}
			string _functionNameError;

			protected CreateLibraryContext(IProject project, string sourceCode, ProgramFactoryFlags generateOption) : base(project, sourceCode, generateOption)
			{
			}

			/// <summary>
			/// Gets an error message indicating what is wrong with this object.
			/// </summary>
			/// <returns>
			/// An error message indicating what is wrong with this object. The default is an empty string ("").
			/// </returns>
			public override string Error
			{
				get
				{
					// A function-name error takes precedence over any program-name error.
					if (!string.IsNullOrEmpty(FunctionNameError))
						return FunctionNameError;

					return base.Error;
				}
			}

			/// <summary>
			/// Gets the error message for the property with the given name.
			/// </summary>
			/// <returns>
			/// The error message for the property. The default is an empty string ("").
			/// </returns>
			/// <param name="columnName">The name of the property whose error message to get. </param>
			public override string this[string columnName]
			{
				get
				{
					if (columnName == nameof(FunctionName))
						return FunctionNameError;

					return base[columnName];
				}
			}

			/// <summary>
			/// Prefixes each line with one tab and keeps the line endings as they are, e.g. "A\nB"
			/// becomes "\tA\n\tB". The capacity is code.Length plus the newline count, which is the
			/// exact output size when each line gets one tab; an empty string returns empty.
			/// </summary>
			protected string Indent(string code)
			{
				StringBuilder sbNew = new StringBuilder(code.Length + code.Count(c => c == '\n'));

				int index = 0;
				int remainingCharacters = code.Length;
				int nextLine = code.IndexOf('\n', index);
				// The loop ends when no newline remains (-1) or all text is consumed; because it
				// tests nextLine > 0, text that starts with '\n' skips the loop, and the whole
				// text gets a single leading tab below.
				while(nextLine > 0 && remainingCharacters > 0)
				{
					int length = nextLine - index + 1;
					sbNew.Append('\t');
					sbNew.Append(code.Substring(index, length));

					// Trace for "A\nB": nextLine 1, length 2, "\tA\n" appended, remaining drops
					// from 3 to 1, index 2, and the next search returns -1.
					remainingCharacters -= length; 

					index = nextLine + 1;
					if (remainingCharacters > 0)
						nextLine = code.IndexOf('\n', index);
				}

				// The text after the last newline gets its own tab; text ending in '\n' leaves
				// remaining at 0, so no tab is left dangling.
				if(remainingCharacters > 0)
					if(index + remainingCharacters <= code.Length)
					{
						sbNew.Append('\t');
						sbNew.Append(code.Substring(index, remainingCharacters));
					}
						

				return sbNew.ToString();
			}

		}

		public class CreateNewLibraryContext : CreateLibraryContext
		{

			public CreateNewLibraryContext(IProject project, string sourceCode, ProgramFactoryFlags generateOption) : base(project, sourceCode, generateOption)
			{
			}

			public override string Title => StringTable.StrNewMinoLinLibrary;
			protected override void Validate()
			{
				// The program name is checked by the project, and the function name must be
				// non-empty and pass IsNameOK; the first failing rule sets FunctionNameError.
				ProgramNameError = Project.CanBeItemName(ProgramName, NativeProjectItemFactory._cidBAS, false);
				if (string.IsNullOrEmpty(FunctionName))
				{
					FunctionNameError = SharedLibrary.Properties.Localizable.ErrEmptyName;
					return;
				}

				if (!ProjectItemNameChecker.IsNameOK(FunctionName, true))
				{
					FunctionNameError = SharedLibrary.Properties.Localizable.StrNameDoesNotConform;
					return;
				}

				FunctionNameError = string.Empty;
			}

			public override void Generate(out IProjectItem program, out string sourceCode, bool isDuplicate = false)
			{
				program = null;
				sourceCode = string.Empty;

				// Program-name collisions are tolerated for duplicates, but a function-name error
				// always throws.
				if (!string.IsNullOrEmpty(ProgramNameError) && !isDuplicate)
					throw new ApplicationException(ProgramNameError);

				if (!string.IsNullOrEmpty(FunctionNameError))
					throw new ApplicationException(FunctionNameError);

				//	Create the program
				program = this.Project.CreateAndAddItem(base.ProgramName, NativeProjectItemFactory._cidBAL);

				if (program == null)
					throw new ApplicationException(StringTable.StrCanNotCreateANewLibrary);

				string tabString = new string(' ', SharedLib_SettingsProxy.Default.TabWidth);
				// Example: FunctionName "lib1", source "A\nB", tab width 2 gives "FUNCTION
				// lib1()\r\n\r\n  A\n  B\r\nENDFUNC". Replace runs after Indent, so both the added
				// tabs and the original tabs become spaces.
				sourceCode = string.Format("FUNCTION {0}()\r\n\r\n{1}\r\nENDFUNC", FunctionName, Indent(SourceCode).Replace("\t", tabString));
			}
		}

		public class ExistingLibraryContext : CreateLibraryContext
		{

			public ExistingLibraryContext(IProject project, string sourceCode, ProgramFactoryFlags options) : base(project, sourceCode, options)
			{
			}

			public override string Title => StringTable.StrExistingMinoLinLibrary;

			/// <summary>
			/// Always false, so CreateProgram never removes the target library and Generate appends
			/// to it in place.
			/// </summary>
			public override bool HasDuplicateProgramName => false;

			public IEnumerable<string> Libraries
			{
				get
				{
					// Only editable library items are offered, listed by display name.
					return Project.Items.Where(i => i.Descriptor == NativeProjectItemFactory._cidBAL && i.RemoteState.IsEditable).Select(i => i.DisplayName);
				}
			}

			protected override void Validate()
			{
				if (string.IsNullOrEmpty(ProgramName))
				{
					ProgramNameError = SharedLibrary.Properties.Localizable.ErrEmptyName;
				}
				else
				{
					// The name must match one of the editable libraries, ignoring case; otherwise
					// the not-found message is stored.
					ProgramNameError =
						Libraries.FirstOrDefault(i => string.Compare(i, ProgramName, true) == 0) == null ?
							string.Format(SharedLibrary.Properties.Localizable.StrFileNotFound_0_, ProgramName) :
						string.Empty;
				}

				//	Validate function name
				if (string.IsNullOrEmpty(FunctionName))
				{
					FunctionNameError = SharedLibrary.Properties.Localizable.ErrEmptyName;
					return;
				}

				if (!ProjectItemNameChecker.IsNameOK(FunctionName, true))
				{
					FunctionNameError = SharedLibrary.Properties.Localizable.StrNameDoesNotConform;
					return;
				}

				//	Verify is name is already used
				var functions = LibraryManager.GetItems(Project).Where(f => true);
				if(functions != null)
				{
					if(functions.FirstOrDefault(f => string.Compare(f.Name, FunctionName, true) == 0) != null)
					{
						FunctionNameError = StringTable.StrFunctionWithThisNameAlreadyExists;
						return;
					}
				}

				//	Verify if System stuff is already used for names
				var sys = Project.Controller?.TokenTable.FindToken<TOKENTABLE.TokenSystemVariable_t>(t => string.Compare(t._name, FunctionName, true) == 0);
				if(sys != null)
				{
					FunctionNameError = StringTable.StrSystemVariableNameCanNotBeUsedForAFunctionName;
					return;
				}

				FunctionNameError = string.Empty;
			}

			public override void Generate(out IProjectItem program, out string sourceCode, bool isDuplicate = false)
			{
				program = null;
				sourceCode = string.Empty;

				// Unlike the new-item contexts, no duplicate exemption applies here.
				if (!string.IsNullOrEmpty(ProgramNameError))
					throw new ApplicationException(ProgramNameError);

				if (!string.IsNullOrEmpty(FunctionNameError))
					throw new ApplicationException(FunctionNameError);

				//	Find the program
				program = this.Project.FindItemByName<IProjectItem>(base.ProgramName);
				if (program == null)
					throw new ApplicationException(string.Format(SharedLibrary.Properties.Localizable.ErrFileXNotFound, ProgramName));

				var tabString = new string(' ', SharedLib_SettingsProxy.Default.TabWidth);
				// The library's current file text is read from disk and the new indented function
				// is appended after a CRLF; CreateProgram then writes the combined text back over
				// the same file.
				sourceCode = string.Format("{0}\r\nFUNCTION {1}()\r\n\r\n{2}\r\nENDFUNC", File.ReadAllText(program.FileNameAndPath), FunctionName, Indent(SourceCode).Replace("\t", tabString));
			}

		}
	}
}
