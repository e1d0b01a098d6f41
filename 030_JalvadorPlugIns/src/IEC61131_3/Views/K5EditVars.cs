/*
 * Edits a program group's variable declarations as plain text in a text editor. On load it fills
 * the editor from the group's text. On save it re-imports that text into the group, and turns
 * import errors into compile-check entries. The command list and command bindings are narrowed to
 * save, print, clipboard, undo/redo and select-all. Insert appends a new BOOL declaration through
 * the editor's string commands.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties ;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views.Commands;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
	public class K5EditVars : K5EditST
	{
		public K5EditVars(IECObjectGroup group)
			: base(group)
		{
		}

		public override CodeElement.Target Target	{ 
			get { return CodeElement.Target.Variable	; } 
		}

        /// <summary>
        /// The base load runs first and its text is then overwritten with the group's text.
        /// IsModified is cleared last so freshly loaded content does not count as a change.
        /// </summary>
        protected override void LoadDefault(IECObject item)
        {
            IECObjectGroup pgItem;

            pgItem = item as IECObjectGroup;
            base.LoadDefault (item);
            var Text = pgItem.Text; ;
            base.Text = Text;
            IsModified = false;
        }

        public override void OnSaveContents()
		{
            var Text = base.Text;

            var pgItem = Model as IECObjectGroup;
            using (var cleanupList = new FileCleanupList(true))
            {
                try
                {
                    // When the import succeeds, control goes on past the using block to clear
                    // IsModified. Any failure throws, so the editor stays marked modified.
                    pgItem.ImportVariables(Text, null, Settings.Default.RenameVariablesInFiles);
                }
                catch (Exception e)
                {
                    // Show errors in the CompileCheckControl
                    bool found = false;
                    var sb = new System.Text.StringBuilder();
                    try
                    {
						// The import error message is treated as one diagnostic per line, and
						// empty lines are skipped.
						var splits = e.Message.Split(new [] { '\n' });

						var node = new CompilerNodeLoadingSymbols() {
							Project = Model.Container,
							Entries = new ObservableCollection<BuildEntry>()
						};

                        for(int i = 0 ; i < splits.Length;i++)
                        {
                            var s = splits[i];
                            if (!String.IsNullOrEmpty(s))
								node.AddWarningOrError(s, Model.DisplayName);
                        }

						// No entries means the message could not be parsed into diagnostics, and
						// the generic failure message is thrown instead.
						if (node.Entries.Count > 0)
						{
							found = true;

							foreach (var entry in node.Entries)
							{
								entry.ElementTarget = CodeElement.Target.Variable;
								entry.ProgramName = (pgItem != null) ? pgItem.DisplayNameForUI : Model.DisplayName;
								// Each entry's VariableName is set to the number of the source
								// line it points at. The same line number and the entry's info are
								// appended to the summary text.
								entry.VariableName = entry.GetLine(entry.CodeLineBase).ToString();
								sb.Append("\r\n");
								sb.Append(String.Format(Localizable.StrErrOnLine_0_1_, entry.GetLine(entry.CodeLineBase), entry.Info));
							}

							// Show the output.
							var compileCheller = this.Model.MainWindow.OpenToolWindow("tool_CompileCheckControl", true) as ICompileCheckTool;
							compileCheller?.Add(node.Entries, this);
						}
                    }
                    catch (Exception ex)
                    {
                        // A failure while building diagnostics is only logged, so the
                        // ApplicationException below is still thrown.
                        Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                    }

                    if (found)
                        throw new ApplicationException(
                            Localizable.StrSyntaxErrorsCheckCompileToolForDetails +
                            sb.ToString());
                    else
                        throw new ApplicationException(Localizable.StrFailedToSaveLocalVariablesChanges);
                }
            }

            IsModified = false;
		}

		/// <summary>
		/// InitCommandBindings runs before the list is rebuilt. The list order is the order of the
		/// entries, and the two null entries split it into three groups.
		/// </summary>
		protected override void InitCommands()
		{
			InitCommandBindings();
			_editCommands.Clear();
			_editCommands.Add(new ControlCommand_Edit_Save(this));
			_editCommands.Add(new ControlCommand_Edit_Print(this));
			_editCommands.Add(null);
			_editCommands.Add(new ControlCommand_Edit_Cut(this));
			_editCommands.Add(new ControlCommand_Edit_Copy(this));
			_editCommands.Add(new ControlCommand_Edit_Paste(this));
			_editCommands.Add(new ControlCommand_Edit_Undo(this));
			_editCommands.Add(new ControlCommand_Edit_Redo(this));
			_editCommands.Add(null);
			_editCommands.Add(new ControlCommand_Edit_SelectAll(this));
		}

		protected override void InitCommandBindings()
		{
            // Print has no can-execute handler, so WPF treats it as always executable while this
            // binding applies.
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Print, _commandBinder.CB_Edit_Print));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Cut, _commandBinder.CB_Edit_Cut, _commandBinder.CB_Edit_CanCut));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Copy, _commandBinder.CB_Edit_Copy, _commandBinder.CB_Edit_CanCopy));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Paste, _commandBinder.CB_Edit_Paste, _commandBinder.CB_Edit_CanPaste));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Undo, _commandBinder.CB_Edit_Undo, _commandBinder.CB_Edit_CanUndo));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Redo, _commandBinder.CB_Edit_Redo, _commandBinder.CB_Edit_CanRedo));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, _commandBinder.CB_Edit_SelectAll, _commandBinder.CB_Edit_CanSelectAll));

            _commandBindings.Add(new CommandBinding(Jalvador.SharedLibrary.Commands.Cmd_Save, _commandBinder.CB_Edit_Save, _commandBinder.CB_Edit_CanSave));
		}

        public override bool CanInsert
        {
            get
            {
                // In each ExecuteCommand call the leading number equals the count of string
                // arguments that follow.
                return (ExecuteCommand(1, "CanInsertText") != 0);
            }
        }

        public override void Insert()
        {
            var variableName = ServiceManager.GetService<IECNameGenerator>().GenerateNewVariableName("NewVar", null);

            var curText = Text;
            var newText = "VAR\r\n" + String.Format("\t{0} : BOOL ;\r\n", variableName) + "END_VAR";

            // For an empty editor, or text with no END_VAR, the editor is cleared and a complete
            // VAR block is written at the start. Any existing text without END_VAR is discarded.
            if (String.IsNullOrWhiteSpace(curText))
            {
                ExecuteCommand(1, "Clear");
                ExecuteCommand(4, "InsertText", "0", "0", newText);
            }
            else
            {
                var endVar = curText.IndexOf("END_VAR", StringComparison.InvariantCultureIgnoreCase);
                if (endVar < 0)
                {
                    ExecuteCommand(1, "Clear");
                    ExecuteCommand(4, "InsertText", "0", "0", newText);
                }
                else
                {
                    // The new line goes before the first END_VAR, matched ignoring case, so with
                    // several VAR blocks it lands in the first one. For example, in "VAR\r\n\tA :
                    // BOOL ;\r\nEND_VAR", END_VAR starts at offset 18, and the new declaration is
                    // inserted there.
                    ExecuteCommand(4, "InsertText", "0", endVar.ToString(), String.Format("\t{0} : BOOL ;\r\n", variableName));
                }
            }

            IsModified = true;
        }
	}
} 
