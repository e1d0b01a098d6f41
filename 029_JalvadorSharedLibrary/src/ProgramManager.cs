/*
 * Collects global variables as CodeLabel items. First come those declared at file scope in each
 * registered program, read line by line with Parser_BAS; then come the globals reported by the
 * controller's ExecutionEnvironmentService. Controller globals carry no Location, so every rebuild
 * of any program removes and re-adds them. A controller global whose name already appears in the
 * list is left out. The update follows the same steps as the library manager: drop the program's
 * items, raise the token, then re-read the text from the editor or file.
 */
using System;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using Jalvador.CommunicationsLibrary;
using System.Collections.Generic;
using Jalvador.SharedLibrary.ControllerServices;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Text;
using static Jalvador.CommunicationsLibrary.GLOBAL_LIST;

namespace Jalvador.SharedLibrary
{
	public class ProgramManager : ItemManager<CodeLabel, ProgramManager> 
	{

		#region Constructors
		private ProgramManager(IProject owner) : base(owner, "MinoLinProgramManager_Name")
		{
		}
		#endregion

		#region Public Methods
		public static void Unregister(Program program)
		{
			Unregister(program, Creator);
		}

		public static void Register(Program program)
		{
			Register(program, Creator);
		}

		public static IEnumerable<CodeLabel> GetItems(IProject project)
		{
			return GetItems(project, Creator);
		}

		public static IItemManager GetOrCreateManager(IProject project)
		{
			return GetOrCreateManager(project, Creator);
		}
		#endregion

		#region Private methods

		private static ProgramManager Creator(IProject project)
		{
			if (project?.Controller == null)
			{
				var controller = MPSingletons.Controller;
			}
			return new ProgramManager(project);
		}

		protected override void UpdateItemsInProgram(TextProjectItemBase program, ITextLineControl editor, bool onlyRemove)
		{
			#region Cleanup program elements
			// First cleanup all items that where found in program
			// If something was removed, increase token to notify that list has been changed
			var startToken = _itemToken;
			// Items with a null Location are the controller globals, re-added at the end of this
			// method; with onlyRemove set they stay removed until the next rebuild.
			var removeItems = _items.Where(item => item.Location == program || item.Location == null).ToList();
			if (removeItems.Count > 0)
			{
				foreach (var item in removeItems)
				{
					_items.Remove(item);
				}
				_itemToken++;
			}
			#endregion
			if (onlyRemove)
			{
				return;
			}
			#region Add new program elements
            // Encrypted programs are not parsed, but the controller globals are still appended
            // below.
            if (!program.IsItemEncrypted)
            {
                // Try get current editor's ILineIterator
                ILineIterator lineIt = null;
                try
                {
                    lineIt = editor != null ? editor.CreateLineIterator() : new LineIteratorFile(program.FileNameAndPath, false);
                }
                catch (System.IO.IOException e)
                {
                    Logger.LogMessage(LogMessageType.Warning, e.Message, e, LogMessageSystemInfo.None);
                }
                if (lineIt != null)
                {
                    using (lineIt as IDisposable)
                    {
                        var creator = new GlobalVariableCreator(_items, program);
                        // Raises the token only if cleanup did not already do so, so one update
                        // raises it at most once here.
                        if (startToken == _itemToken)
                        {
                            // Signal a change in the list of doc items
                            _itemToken++;
                        }
                        // Now with a valid lineIterator we can fill the item list with file content
                        while (lineIt.MoveNext()) // In each iteration we read a line from program or current editor
                        {
                            if (!String.IsNullOrEmpty(lineIt.Text))
                            {
                                // Only collecting global definitions (file scope)!
                                creator.Line = lineIt.LineIndex;
                                var splitLineText = Parser_BAS.GetSplitLineText(lineIt);
                                // Detected globals are added at once by OnGlobalDetected. There is
                                // no revert step, and the second callback is passed as null.
                                if (splitLineText != null)
                                    Parser_BAS.IsGlobalVariableDefinition(splitLineText, creator.OnGlobalDetected, null);
                            }
                            // Handle cancelation
                            if (lineIt.LineIndex < 0)
                            {
                                // break rather than return, so a cancelled read still reaches the
                                // controller globals.
                                break;
                            }
                        }
                    }
                }
            #endregion
            }

			#region Add controller items

			// Now append controller defined objects, so above already read globals take precedence
			var controllerGlobalItems = GetControllerGlobalItems();
			if (controllerGlobalItems?.Count > 0)
			{
				foreach (var controllerGlobalItem in controllerGlobalItems)
				{
					// Line and offset -1 with a null Location mark a controller global, which the
					// cleanup above relies on.
					_items.Add(new GlobalVariable(-1, -1, controllerGlobalItem.Name, controllerGlobalItem.Value, null));
				}

				if (startToken == _itemToken)
				{
					_itemToken++;
				}
			}
			#endregion
		}

		protected override void ClearEncryptedItemsCache(IEnumerable<string> libraries)
		{
			;
		}

		private List<GlobalInfo> GetControllerGlobalItems()
		{
			var globalService = _owner?.Controller?.ProgrammingServices.GetService<ExecutionEnvironmentService>();
			if (globalService != null)
			{
				lock (_getItemsLock)
				{
					// The name match is case-sensitive: a code global "Speed" hides a controller
					// "Speed" but not "speed". Taking _getItemsLock again under EnumItems does not
					// block, because lock is reentrant.
					return globalService.GetGlobals().Items.Where(item => !_items.Any(gl => gl.Name == item.Name)).ToList();
				}
			}
			// Without a controller or service the result is an empty list, so no controller
			// globals are added.
			return new List<GlobalInfo>();
		}

		#endregion

		private class GlobalVariableCreator
		{
			private IProjectItem _program;
			private System.Collections.ObjectModel.ObservableCollection<CodeLabel> _globals;

			public GlobalVariableCreator(System.Collections.ObjectModel.ObservableCollection<CodeLabel> globals, IProjectItem program)
			{
				_globals = globals;
				_program = program;
			}

			/// <summary>
			/// Adds to the shared list immediately at the absolute line Line + line and returns
			/// true.
			/// </summary>
			public bool OnGlobalDetected(int line, int offset, string name, string value)
			{
				_globals.Add(new GlobalVariable(Line + line, offset, name, value, _program));
				return true;
			}

			public int Line { get; set; }
		}
	}
}
