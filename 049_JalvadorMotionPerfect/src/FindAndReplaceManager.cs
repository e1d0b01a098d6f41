/*
 * Routes the window-level find and replace commands to whichever text provider is active in the
 * main window. It also keeps the search options and the search and replace histories, saves and
 * restores those options as XML, and runs find-all and replace-all over a project's items. The
 * static constructor registers the command bindings, and each command goes through ExecuteFind,
 * which may first copy the editor selection into the search string. ExecuteFind then calls
 * FindNext or ReplaceNext; both check the search string, resolve the provider, update history and
 * delegate the work. Params and both histories are ThreadStatic, so each thread lazily gets and
 * uses its own copies.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.CommunicationsLibrary;

using LocalResources = Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	public static class FindAndReplaceManager
	{
		/// <summary>
		/// Find-all checks this limit only after a whole item has been searched, so the returned
		/// list can hold more than this many results.
		/// </summary>
		public const int MaxMatchesCont = 1024;

		/// <summary>
		/// Created lazily on first access per thread; options set on one thread are not visible
		/// from another.
		/// </summary>
		[ThreadStatic]
		private static SearchParams _params;
		public static SearchParams Params => _params ??= new SearchParams();

		/// <summary>
		/// Element and attribute names of the saved XML; renaming any of them stops previously
		/// saved options from loading.
		/// </summary>
		private const string s_keyOptions = "Options";
		private const string s_keyMatchWholeWord = "MatchWholeWord";
		private const string s_keyMatchCase = "MatchCase";
		private const string s_keySearchUp = "SearchUp";
		private const string s_keyUseRegularExpressions = "UseRegularExpressions";
		private const string s_keyTargetItemTypes = "TargetItemTypes";
		private const string s_keyMode = "Mode";
		private const string s_constAll = "All";
		private const string s_constNone = "None";
		private const string s_constCustom = "Custom";
		private const string s_keyItemType = "ItemType";
		private const string s_keyName = "Name";
		private const string s_keyFixedName = "FixedName";

		public static void SaveParamsToXml(XElement xeContent)
		{
			// Writes the type name and, for fixed-name descriptors, the fixed name as well, so
			// that descriptors sharing one ItemType can be told apart when loading.
			XElement selector(FindReplaceTextParams.ProjectItemDescriptorType item)
			{
				XElement xe = new XElement(s_keyItemType, new XAttribute(s_keyName, item.Descriptor.ItemType));
				if (item.Descriptor is FixedNameItemDescriptor fnDescriptor)
				{
					xe.Add(new XAttribute(s_keyFixedName, fnDescriptor.FixedItemName));
				}
				return xe;
			}

			// The mode is decided by counts alone: with 5 descriptors, 5 targets gives All, 0
			// gives None and 3 gives Custom. Custom then lists the descriptors flagged IsSelected,
			// not the contents of TargetItemTypes.
			var allItemsAreSelected = Params.TargetItemTypes.Count() == FindReplaceTextParams.DescriptorItems.Count();
			var noItemsAreSelected = Params.TargetItemTypes.Count() == 0;
			var isCustom = !allItemsAreSelected && !noItemsAreSelected;

			xeContent.Add(new XElement(s_keyOptions,
				new XAttribute(s_keyMatchWholeWord, Params.MatchWholeWord),
				new XAttribute(s_keyMatchCase, Params.MatchCase),
				new XAttribute(s_keySearchUp, Params.SearchUp),
				new XAttribute(s_keyUseRegularExpressions, Params.UseRegularExpressions),
				isCustom
				? new XElement(s_keyTargetItemTypes,
					new XAttribute(s_keyMode, s_constCustom),
					FindReplaceTextParams.DescriptorItems.Where(item => item.IsSelected).Select(selector).ToList())
				: new XElement(s_keyTargetItemTypes,
					new XAttribute(s_keyMode, allItemsAreSelected ? s_constAll : s_constNone))));
		}

		/// <summary>
		/// Does nothing if there is no Options element. Each flag falls back to its current value
		/// when its attribute is absent. The target selection is applied by setting IsSelected on
		/// the shared DescriptorItems.
		/// </summary>
		public static void LoadParamsFromXml(XElement xeToolContent)
		{
			XElement xeOptions = xeToolContent.Element(s_keyOptions);
			if (xeOptions is not null)
			{
				Params.MatchWholeWord = xeOptions.GetAttributeValueOrDefault(s_keyMatchWholeWord, Params.MatchWholeWord);
				Params.MatchCase = xeOptions.GetAttributeValueOrDefault(s_keyMatchCase, Params.MatchCase);
				Params.SearchUp = xeOptions.GetAttributeValueOrDefault(s_keySearchUp, Params.SearchUp);
				Params.UseRegularExpressions = xeOptions.GetAttributeValueOrDefault(s_keyUseRegularExpressions, Params.UseRegularExpressions);

				var defaultTargets = FindReplaceTextParams.DescriptorItems.ToArray();
				var xeTargetItems = xeOptions.Element(s_keyTargetItemTypes);
				if (xeTargetItems is not null)
				{
					// A missing Mode is read as All. The comparison ignores case, and any value
					// other than All or None, even an unknown one, takes the Custom path.
					var val = xeTargetItems.GetAttributeValueOrDefault(s_keyMode, s_constAll);
					if (string.Compare(val, s_constAll, true) == 0)
					{
						foreach (var defaultTarget in defaultTargets)
						{
							defaultTarget.IsSelected = true;
						}
					}
					else if (string.Compare(val, s_constNone, true) == 0)
					{
						foreach (var defaultTarget in defaultTargets)
						{
							defaultTarget.IsSelected = false;
						}
					}
					else
					{
						// Clears every flag first so that only the listed types end up selected.
						foreach (var defaultTarget in defaultTargets)
						{
							defaultTarget.IsSelected = false;
						}

						foreach (var xeTarget in xeTargetItems.Elements(s_keyItemType))
						{
							var selectedTypeName = xeTarget.GetAttributeValueOrDefault(s_keyName, string.Empty);
							if (!string.IsNullOrEmpty(selectedTypeName))
							{
								// The type name matches case-insensitively, and several
								// descriptors can share one type, so more than one candidate is
								// possible here.
								var selectedTargets = defaultTargets.Where(i => string.Compare(i.Descriptor.ItemType, selectedTypeName, true) == 0).ToList();
								if (selectedTargets.Count > 1)
								{
									// Look for the matching fixed name item
									var fixedName = xeTarget.GetAttributeValueOrDefault(s_keyFixedName, string.Empty);
									// When a fixed name is stored, only the first descriptor whose
									// fixed name matches (ignoring case) is selected, and continue
									// skips the fallback below. If nothing matches, this entry
									// selects nothing.
									if (!string.IsNullOrWhiteSpace(fixedName))
									{
										var fnDescriptors = defaultTargets.Select(i => i.Descriptor).OfType<FixedNameItemDescriptor>().Where(d => string.Compare(d.FixedItemName, fixedName, true) == 0).ToList();
										var fnDescriptor = fnDescriptors.FirstOrDefault();
										var fnItem = defaultTargets.FirstOrDefault(d => d.Descriptor == fnDescriptor);
										if (fnItem is not null)
										{
											fnItem.IsSelected = true;
										}
										continue;
									}
								}

								// With a single candidate, or with no fixed name stored, the first
								// descriptor of that type is selected; an unknown type name
								// selects nothing.
								var defaultItem = selectedTargets.FirstOrDefault();
								if (defaultItem != null)
								{
									defaultItem.IsSelected = true;
								}
							}
						}
					}
				}
				else
				{
					// Options saved without a TargetItemTypes element lead to a Reset, and then
					// every target type is selected.
					Params.Reset();

					foreach (var defaultTarget in defaultTargets)
					{
						defaultTarget.IsSelected = true;
					}
				}
			}
		}

		/// <summary>
		/// Both histories are per-thread and created on first access.
		/// </summary>
		[ThreadStatic]
		private static ObservableCollectionEx<string> s_searchHistory;
		public static ObservableCollectionEx<string> SearchHistory
		{
			get
			{
				if (s_searchHistory is null)
				{
					s_searchHistory = new ObservableCollectionEx<string>();
				}
				return s_searchHistory;
			}
		}
		[ThreadStatic]
		private static ObservableCollectionEx<string> s_replaceHistory;
		public static ObservableCollectionEx<string> ReplaceHistory
		{
			get
			{
				if (s_replaceHistory is null)
				{
					s_replaceHistory = new ObservableCollectionEx<string>();
				}
				return s_replaceHistory;
			}
		}

		/// <summary>
		/// Null or empty items are ignored. An item already present is moved to the front unless it
		/// is already there, and a new item is appended at the end. For example, [a,b,c] plus c
		/// gives [c,a,b], while [a,b,c] plus d gives [a,b,c,d].
		/// </summary>
		private static void UpdateHistory(ObservableCollectionEx<string> collection, string item)
		{
			if (!string.IsNullOrEmpty(item))
			{
				if (collection.Count > 0)
				{
					var oldIndex = collection.IndexOf(item);
					if (oldIndex >= 1)
					{
						collection.Move(oldIndex, 0);
						return;
					}
					else if (oldIndex == 0)
					{
						return;
					}
				}
				collection.Add(item);
			}
		}

		public static void Cmd_Find_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Stops routing here; the find commands are enabled whenever any provider is active,
			// even a read-only one.
			e.ContinueRouting = false;
			e.CanExecute = GetActiveProvider() is not null;
		}

		public static void Cmd_Replace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.ContinueRouting = false;
			// Unlike the find check, this also requires the provider to report CanReplace.
			e.CanExecute = CanReplaceInActiveProvider();
		}

		public static bool CanReplaceInActiveProvider()
		{
			var provider = GetActiveProvider();
			return provider is not null && provider.CanReplace;
		}
		/// <summary>
		/// Matches FindNext and ReplaceNext; ExecuteFind ignores the returned bool.
		/// </summary>
		private delegate bool FindHandler(bool searchForward);

		/// <summary>
		/// Class bindings on Window make these commands work in every window. They are registered
		/// once, when the class is first touched, which is why Instantiate exists.
		/// </summary>
		static FindAndReplaceManager()
		{
			CommandManager.RegisterClassCommandBinding(
				typeof(Window),
				new CommandBinding(
					Commands.Cmd_FindForward, Cmd_FindForward_Execute, Cmd_Find_CanExecute));

			CommandManager.RegisterClassCommandBinding(
				typeof(Window),
				new CommandBinding(
					Commands.Cmd_FindBackward, Cmd_FindBackward_Execute, Cmd_Find_CanExecute));

			CommandManager.RegisterClassCommandBinding(
				typeof(Window),
				new CommandBinding(
					Commands.Cmd_FindSelectedForward, Cmd_FindSelectedForward_Execute, Cmd_Find_CanExecute));

			CommandManager.RegisterClassCommandBinding(
				typeof(Window),
				new CommandBinding(
					Commands.Cmd_FindSelectedBackward, Cmd_FindSelectedBackward_Execute, Cmd_Find_CanExecute));

			CommandManager.RegisterClassCommandBinding(
				typeof(Window),
				new CommandBinding(
					Commands.Cmd_ReplaceForward, Cmd_ReplaceForward_Execute, Cmd_Find_CanExecute));

			CommandManager.RegisterClassCommandBinding(
				typeof(Window),
				new CommandBinding(
					Commands.Cmd_ReplaceBackward, Cmd_ReplaceBackward_Execute, Cmd_Find_CanExecute));

			CommandManager.RegisterClassCommandBinding(
				typeof(Window),
				new CommandBinding(
					Commands.Cmd_ReplaceAll, Cmd_ReplaceAll_Execute, Cmd_Find_CanExecute));
		}

		/// <summary>
		/// Exceptions do not escape to the command system. An ApplicationException is logged and
		/// shown as a warning, and anything else goes through the error report.
		/// </summary>
		private static void ExecuteFind(bool searchForward, bool loadSelection, FindHandler handler)
		{
			try
			{
				if (loadSelection)
				{
					LoadCurrentSelection();
				}
				handler(searchForward);
			}
			catch (System.ApplicationException ex)
			{
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
				MPErrorReport.DisplayWarning(MainWindow.Instance, LocalResources.StringTable.TitleFindReplace, ex.Message, null, ex);
			}
			catch (System.Exception ex)
			{
				MPErrorReport.ReportError(MainWindow.Instance, LocalResources.StringTable.TitleFindReplace, ex, LocalResources.StringTable.StrOperationFailed);
			}
		}

		private static void Cmd_FindForward_Execute(System.Object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
			=> ExecuteFind(true, false, FindNext);

		private static void Cmd_FindBackward_Execute(System.Object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
			=> ExecuteFind(false, false, FindNext);

		/// <summary>
		/// The "Selected" variants replace the search string with the current selection before
		/// searching.
		/// </summary>
		private static void Cmd_FindSelectedForward_Execute(object sender, ExecutedRoutedEventArgs e)
			=> ExecuteFind(true, true, FindNext);

		private static void Cmd_FindSelectedBackward_Execute(object sender, ExecutedRoutedEventArgs e)
			=> ExecuteFind(false, true, FindNext);

		private static void Cmd_ReplaceForward_Execute(System.Object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
			=> ExecuteFind(true, false, ReplaceNext);

		private static void Cmd_ReplaceBackward_Execute(System.Object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
			=> ExecuteFind(false, false, ReplaceNext);

		/// <summary>
		/// Uses the same two-level exception handling as ExecuteFind, but without loading the
		/// selection.
		/// </summary>
		private static void Cmd_ReplaceAll_Execute(System.Object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			try
			{
				ReplaceAll();
			}
			catch (System.ApplicationException ex)
			{
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
				MPErrorReport.DisplayWarning(MainWindow.Instance, LocalResources.StringTable.TitleFindReplace, ex.Message, null, ex);
			}
			catch (System.Exception ex)
			{
				MPErrorReport.ReportError(MainWindow.Instance, LocalResources.StringTable.TitleFindReplace, ex, LocalResources.StringTable.StrOperationFailed);
			}
		}

		/// <summary>
		/// Returns false without touching history when the search string is empty or no provider is
		/// active. History is updated before searching, so the string is recorded even when nothing
		/// is found. The out result is discarded.
		/// </summary>
		public static bool FindNext(bool forward)
		{
			IFindReplaceResult result = null;

			if (string.IsNullOrEmpty(Params.SearchString))
			{
				return false;
			}

			var provider = GetActiveProvider();
			if (provider is null)
			{
				return false;
			}

			UpdateHistory(SearchHistory, Params.SearchString);

			return provider.FindNext(Params, forward, out result, true);
		}

		public static bool ReplaceNext(bool forward)
		{
			IFindReplaceResult result = null;

			if (string.IsNullOrEmpty(Params.SearchString))
			{
				return false;
			}

			// A null replacement becomes empty, so matches are replaced with nothing.
			// UpdateHistory ignores empty strings, so an empty replacement is never added to the
			// replace history.
			if (Params.ReplaceString is null)
			{
				Params.ReplaceString = string.Empty;
			}

			var provider = GetActiveProvider();
			// Returns false for a provider that cannot replace, as well as for no provider.
			if (provider is null || !provider.CanReplace)
			{
				return false;
			}

			UpdateHistory(SearchHistory, Params.SearchString);
			UpdateHistory(ReplaceHistory, Params.ReplaceString);

			return provider.ReplaceNext(Params, forward, out result, true);
		}

		/// <summary>
		/// Works only on the active provider, and returns silently on an empty search string or no
		/// usable provider. The collected results are shown via OpenReplaceResults.
		/// </summary>
		public static void ReplaceAll()
		{
			if (string.IsNullOrEmpty(Params.SearchString))
			{
				return;
			}

			if (Params.ReplaceString is null)
			{
				Params.ReplaceString = string.Empty;
			}

			var provider = GetActiveProvider();
			if (provider is null || !provider.CanReplace)
			{
				return;
			}

			UpdateHistory(SearchHistory, Params.SearchString);
			UpdateHistory(ReplaceHistory, Params.ReplaceString);

			var results = new System.Collections.Generic.List<IFindReplaceResult>();
			provider.ReplaceAll(Params, results);

			OpenReplaceResults(results);
		}

		public static void LoadCurrentSelection()
		{
			var provider = GetActiveProvider();
			if (provider is null)
			{
				return;
			}

			var selection = provider.SelectedText;
			//Only words or lines are meaningful for search, not blocks. Sacrifice shift select block :(
			if (!string.IsNullOrEmpty(selection) && !selection.Contains(provider.NewLineSeparator))
			{
				Params.SearchString = selection;
			}
		}

		/// <summary>
		/// Active content such as a tool window wins if it implements the provider interface;
		/// otherwise the active document is used. Returns null when there is no main window.
		/// </summary>
		public static IFindReplaceTextProvider GetActiveProvider()
		{
			var mainWin = MainWindow.Instance;
			if (mainWin is null)
			{
				return null;
			}

			if ((mainWin.ActiveContent as IFindReplaceTextProvider) is IFindReplaceTextProvider winProvider)
			{
				return winProvider;
			}

			return GetFindReplaceProvider(mainWin.ActiveDocument);
		}

		/// <summary>
		/// Uses the document content itself, or the TextEditor of an editor control; any other
		/// content, or a null container, yields null.
		/// </summary>
		public static IFindReplaceTextProvider GetFindReplaceProvider(IDocumentContainer documentContainer)
		{
			if (documentContainer is not null)
			{
				if (documentContainer.Content is IFindReplaceTextProvider documentProvider)
				{
					return documentProvider;
				}

				if (documentContainer.Content is ITextEditorControl editor)
				{
					return editor.TextEditor;
				}
			}

			return null;
		}

		/// <summary>
		/// Calling any member runs the static constructor, which registers the command bindings.
		/// </summary>
		public static void Instantiate()
		{
			//Do nothing, here just to run the statics.
		}

		/// <summary>
		/// Cancellation is checked before each item. Items that are skipped still advance the
		/// progress count.
		/// </summary>
		private static void FindAllCore(SearchParams search, IProject project, List<IFindReplaceResult> matches, ICommunicationsContext operationContext)
		{
			var totalItems = project.Items.Count();
			var progressIndicator = CancelableOperation.Progress;
			var itemCount = 0.0;

			// Progress is shown only when there are items; with zero items the loop body never
			// runs, so the percentage division by zero never happens.
			using var progress = new SimpleProgressHelper(progressIndicator, totalItems > 0, false);

			foreach (var projItem in project.Items)
			{
				if (operationContext is not null && operationContext.Cancel)
				{
					break;
				}

				// Percentage is set before the item is processed: with 4 items it reads 0, 25, 50
				// and 75.
				progressIndicator.Percentage = (itemCount / totalItems) * 100;

				if (projItem is IFindReplaceProvider findReplaceProvider && search.TargetItemTypes.Contains(projItem.Descriptor))
				{
					CancelableOperation.UpdateUI();
					findReplaceProvider.FindAll(search, matches, operationContext);
					if (matches.Count > MaxMatchesCont)
						break;
				}
				itemCount++;
			}
		}

		/// <summary>
		/// Returns an empty list when the regex form of the search is empty. History is updated
		/// from this thread's Params, not from the search argument.
		/// </summary>
		public static List<IFindReplaceResult> FindAllInProject(SearchParams search, Project project, ICommunicationsContext operationContext)
		{
			var matches = new System.Collections.Generic.List<IFindReplaceResult>();
			if (string.IsNullOrEmpty(search.ToRegexSearchString()))
			{
				return matches;
			}
			FindAllCore(search, project, matches, operationContext);
			UpdateHistory(SearchHistory, Params.SearchString);
			UpdateHistory(ReplaceHistory, Params.ReplaceString);

			return matches;
		}

		/// <summary>
		/// Cancellation is checked only for items that are providers. Targeted items that cannot
		/// replace are searched instead, so their matches are still reported.
		/// </summary>
		private static void FindReplaceAllCore(SearchParams search, IProject project, List<IFindReplaceResult> matches, ICommunicationsContext operationContext)
		{
			foreach (var projItem in project.Items)
			{
				if (projItem is IFindReplaceProvider findReplaceProvider)
				{
					if (operationContext is not null && operationContext.Cancel)
					{
						break;
					}

					if (search.TargetItemTypes.Contains(projItem.Descriptor))
					{
						if (findReplaceProvider.CanReplace)
						{
							findReplaceProvider.ReplaceAll(search, matches, operationContext);
						}
						else
						{
							findReplaceProvider.FindAll(search, matches, operationContext);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null rather than an empty list when the regex form of the search is empty;
		/// otherwise it shows the results window and a summary.
		/// </summary>
		public static List<IFindReplaceResult> ReplaceAllInProject(SearchParams search, Project project, ICommunicationsContext operationContext)
		{
			if (string.IsNullOrEmpty(search.ToRegexSearchString()))
			{
				return null;
			}

			var matches = new System.Collections.Generic.List<IFindReplaceResult>();
			FindReplaceAllCore(search, project, matches, operationContext);
			UpdateHistory(SearchHistory, Params.SearchString);
			UpdateHistory(ReplaceHistory, Params.ReplaceString);

			OpenReplaceResults(matches);

			return matches;
		}

		/// <summary>
		/// Every result whose status is not Replaced counts all of its matches as failed. For
		/// example, results holding 3 replaced and 2 unreplaced matches give 5 matches and 2
		/// failures, so the warning message is chosen.
		/// </summary>
		private static void OpenReplaceResults(System.Collections.Generic.List<IFindReplaceResult> matches)
		{
			(MainWindow.Instance.OpenToolWindow(FindInProjectResultsControl.Factory, true) as FindInProjectResultsControl).SetSearchResults(matches);

			var allMatches = 0;
			var failedReplacements = 0;
			foreach (var match in matches)
			{
				var currCount = match.Matches.Count();
				allMatches += currCount;
				if (match.Status != FindReplaceResultStatus.Replaced)
				{
					failedReplacements += currCount;
				}
			}

			var msg = failedReplacements > 0 ? string.Format(LocalResources.StringTable.StrXMatchesNotReplaced, failedReplacements) : string.Format(LocalResources.StringTable.StrReplacedXMatches, allMatches);

			// With no failures this shows an information box pointing to the results window;
			// otherwise it shows a warning listing only the results that were not replaced.
			MPMessageBox.Show(MainWindow.Instance, initializer =>
			{
				initializer.outlook = failedReplacements == 0 ? MPMessageBox.Outlook.Information : MPMessageBox.Outlook.Warning;
				initializer.header = msg;
				initializer.button = Pelrorix.Windows.Controls.TaskDialogButton.OK;
				if (failedReplacements != 0)
				{
					initializer.content = new FindReplaceNotReplaced(allMatches, matches.FindAll(x => x.Status is not FindReplaceResultStatus.Replaced).ToList());
				}
				else
				{
					initializer.content = LocalResources.StringTable.StrPleaseSeeTheSearchResultsWindow;
				}
			});
		}

		/// <summary>
		/// Deactivates the active provider's search; does nothing when no provider is active.
		/// </summary>
		public static void EndOfSearch()
		{
			var provider = GetActiveProvider();
			if (provider is not null)
			{
				provider.DeactivateSearch();
			}
		}
	}
}
