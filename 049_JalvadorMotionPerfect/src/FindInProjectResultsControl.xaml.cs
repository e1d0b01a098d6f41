/*
 * Hosts find-in-project results in a dockable tool that shows them in a list with a trailing
 * summary row. SetSearchResults stores the results, rebuilds the list source and raises
 * FindReplaceResultsChanged. The nested MyTool subscribes to main-window events on wake-up and
 * drops them on hibernate. While the tool is awake, the control tracks the active find/replace
 * provider and registers itself for active-match notifications, which scroll the list to that
 * result. Each document opened later is offered to every stored result on background dispatcher
 * priority.
 */
namespace Jalvador.MotionPerfect
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Controls;
	using System.Windows.Threading;

	using SharedLibrary;
	using System.Windows;
	using SharedLibrary.Interfaces;

	/// <summary>
	/// Interaction logic for FindInProjectResultsControl.xaml
	/// </summary>
	public partial class FindInProjectResultsControl : System.Windows.Controls.UserControl, IToolControl, IHelp, IEditorNavigationItemsPresenter
	{
		static public double MinimumWidth = 300;

		/// <summary>
		/// Static initializers run in textual order, so this field must stay above Factory or the
		/// factory would receive null.
		/// </summary>
		private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Width) { fheight = 150 };
		public static FindInProjectResultsToolFactory Factory { get; } = new FindInProjectResultsToolFactory(_defaultPosition);

		public FindInProjectResultsControl()
		{
			_tool = new MyTool(this);
			InitializeComponent();
			// Markup bindings resolve against the control's own properties.
			DataContext = this;
		}

		/// <summary>
		/// Null until the first SetSearchResults call; FindReplaceResults and NewEditorOpened treat
		/// null as no results.
		/// </summary>
		private List<IFindReplaceResult> _searchResults;
		/// <summary>
		/// The provider this control is currently registered with for active-match notifications,
		/// or null when there is none.
		/// </summary>
		private IFindReplaceTextProvider _lastActiveSearchProvider;

		internal void MainWindow_OnDocumentOpened(IMainWindow mw, IDocumentControl dc)
		{
			// Queued at Background priority so it runs after higher-priority dispatcher work; the
			// opened document is passed through as the argument.
			mw.Window.Dispatcher.BeginInvoke(new Action<IDocumentControl>(NewEditorOpened), DispatcherPriority.Background, dc);
		}

		private void NewEditorOpened(IDocumentControl dc)
		{
			if (_searchResults != null)
			{
				foreach (var result in _searchResults)
				{
					// Each result decides for itself whether it applies to the new document.
					result.AttemptTarget(dc);
				}
			}
		}

		#region IToolControl

		public ITool Tool
		{
			get { return _tool; }
		}
		private MyTool _tool;

		public IInputElement DefaultFocusedElement
		{
			get { return null; }
		}


		#endregion

		#region IHelp

		public string HelpKeyword
		{
			get { return @"MotionPerfect"; }
		}

		#endregion

		public void SetSearchResults(List<IFindReplaceResult> results)
		{
			_searchResults = results;
			// When the list is absent, the results are still stored and the change event still
			// fires.
			if (__list != null)
			{
				// The list object itself is appended as the last item, so 3 results give 4 items;
				// it is not an IFindReplaceResult, so the list's selectors render it as the
				// summary row.
				var itemsSource = new List<object>(_searchResults);
				itemsSource.Add(_searchResults);
				__list.ItemsSource = itemsSource;
			}
			NotifyFindReplaceResultsChanged();
		}

		public event EventHandler FindReplaceResultsChanged;

		private void NotifyFindReplaceResultsChanged()
		{
			FindReplaceResultsChanged?.Invoke(this, new EventArgs());
		}

		public IEnumerable<IFindReplaceResult> FindReplaceResults
		{
			// Never returns null, so callers can enumerate without checking.
			get { return _searchResults ?? Enumerable.Empty<IFindReplaceResult>(); }
		}

		private void MainWindow_ActiveContentChanged(object sender, EventArgs e)
		{
			UpdateActiveProvider(sender);
		}
		private void MainWindow_ActiveDocumentChanged(object sender, EventArgs e)
		{
			UpdateActiveProvider(sender);
		}

		public IEnumerable<CodeLabel> CodeLabels { get; } = Enumerable.Empty<CodeLabel>();

		private void UpdateActiveProvider(object sender)
		{
			var newProvider = FindAndReplaceManager.GetActiveProvider();
			// An unchanged provider is left alone, so it is never registered twice.
			if (newProvider == _lastActiveSearchProvider)
				return;
			// The old provider is released first; if there is no new provider the control ends up
			// registered with none.
			StopNotificationOnActiveMatchChange();
			if (newProvider != null)
			{
				_lastActiveSearchProvider = newProvider;
				_lastActiveSearchProvider.BeginNotificationOnActiveMatchChange(this);
			}
		}

		private void StopNotificationOnActiveMatchChange()
		{
			var provider = _lastActiveSearchProvider;
			_lastActiveSearchProvider = null;
			if (provider == null)
				return;
			provider.StopNotificationOnActiveMatchChange(this);
		}

		public void OnActiveNavigationItemChanged(IFindReplaceResult activeResult, CodeLabel codeLabel)
		{
			// Setting NextNearResult first lets the list highlight the result that is then
			// scrolled into view.
			__list.NextNearResult = activeResult;
			__list.ScrollIntoView(__list.NextNearResult);
		}

		private class MyTool : Tool<FindInProjectResultsControl>
		{

			public MyTool(FindInProjectResultsControl control)
				: base(control, FindInProjectResultsControl.Factory)
			{
				Title = LocalResources.StringTable.SearchResultsWindow;
			}

			protected override void OnWakeUp()
			{
				base.OnWakeUp();
				// Removing before adding keeps exactly one subscription when the tool wakes
				// repeatedly; removing an absent C# event handler does nothing.
				MainWindow.DocumentContentOpened -= _control.MainWindow_OnDocumentOpened;
				MainWindow.DocumentContentOpened += _control.MainWindow_OnDocumentOpened;
				MainWindow.ActiveContentChanged -= _control.MainWindow_ActiveContentChanged;
				MainWindow.ActiveContentChanged += _control.MainWindow_ActiveContentChanged;
				MainWindow.ActiveDocumentChanged -= _control.MainWindow_ActiveDocumentChanged;
				MainWindow.ActiveDocumentChanged += _control.MainWindow_ActiveDocumentChanged;
				// The events only report later changes, so the provider already active at wake-up
				// is picked up here.
				_control.UpdateActiveProvider(MainWindow);
			}

			protected override void OnHibernate()
			{
				MainWindow.DocumentContentOpened -= _control.MainWindow_OnDocumentOpened;
				MainWindow.ActiveContentChanged -= _control.MainWindow_ActiveContentChanged;
				MainWindow.ActiveDocumentChanged -= _control.MainWindow_ActiveDocumentChanged;
				// Ends the provider registration after the main-window events are removed, so a
				// hibernated control gets no match callbacks.
				_control.StopNotificationOnActiveMatchChange();
				base.OnHibernate();
			}

		}//	MyTool

		public class FindInProjectResultsToolFactory : ToolFactory<FindInProjectResultsControl>
		{
			public FindInProjectResultsToolFactory(ToolPositionSettings defaultPosition)
				: base(defaultPosition)
			{
			}
		}//	FindInProjectResultsToolFactory

	}//	class FindInProjectResultsControl
}//	namespace
