using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Jalvador.SharedLibrary;
using System.Xml.Linq;
using Jalvador.SharedLibrary.Themes;
using static Jalvador.SharedLibrary.Commands;
using System.Windows.Threading;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Implements the find and replace window
	/// </summary>
	public partial class FindReplaceWindow : UserControl, IToolControl, IHelp, INotifyPropertyChanged
	{
		#region Menu resorce keys
		//Edit menu
		/// <summary>
		/// Name of the Edit.Search.FindIn menu item resource
		/// </summary>
		private const string MenuSearchFindInKey = "MainWindow.Menu.Search.FindIn";

		/// <summary>
		/// Name of the Edit.Search.FindForward menu item resource
		/// </summary>
		private const string MenuSearchFindForwardKey = "MainWindow.Menu.Search.FindForward";

		/// <summary>
		/// Name of the Edit.Search.FindBackward menu item resource
		/// </summary>
		private const string MenuSearchFindBackwardKey = "MainWindow.Menu.Search.FindBackward";

		/// <summary>
		/// Name of the Edit.Search.FindSelectedForwardKey menu item resource
		/// </summary>
		private const string MenuSearchFindSelectedForwardKey = "MainWindow.Menu.Search.FindSelectedForward";

		/// <summary>
		/// Name of the Edit.Search.FindSelectedBackward menu item resource
		/// </summary>
		private const string MenuSearchFindSelectedBackwardKey = "MainWindow.Menu.Search.FindSelectedBackward";

		/// <summary>
		/// Name of the Edit.Search.OpenReplace menu item resource
		/// </summary>
		private const string MenuSearchOpenReplaceKey = "MainWindow.Menu.Search.OpenReplace";

		/// <summary>
		/// Name of the Edit.Search.FindInProject menu item resource
		/// </summary>
		private const string MenuSearchFindInProjectKey = "MainWindow.Menu.Search.FindInProject";

		/// <summary>
		/// Name of the Edit.Search.ReplaceInProject menu item resource
		/// </summary>
		private const string MenuSearchReplaceInProjectKey = "MainWindow.Menu.Search.ReplaceInProject";

		/// <summary>
		/// Name of the Toolbar.Edit.FindReplace menu item resource
		/// </summary>
		private const string ToolbarFindReplaceKey = "MainWindow.ToolBar.FindReplace";

		#region Resources
		//Edit menu
		/// <summary>
		/// Name of the Edit.Search.Find menu item resource
		/// </summary>
		private const string MenuFindResourceKey = "miFind";

		/// <summary>
		/// Name of the Edit.Search.FindForward menu item resource
		/// </summary>
		private const string MenuFindForwardResourceKey = "miFindForward";

		/// <summary>
		/// Name of the Edit.Search.FindBackward menu item resource
		/// </summary>
		private const string MenuFindBackwardResourceKey = "miFindBackward";

		/// <summary>
		/// Name of the Edit.Search.FindSelectedForwardKey menu item resource
		/// </summary>
		private const string MenuFindSelectedForwardResourceKey = "miFindSelectedForward";

		/// <summary>
		/// Name of the Edit.Search.FindSelectedBackward menu item resource
		/// </summary>
		private const string MenuFindSelectedBackwardResourceKey = "miFindSelectedBackward";

		/// <summary>
		/// Name of the Edit.Search.OpenReplace menu item resource
		/// </summary>
		private const string MenuOpenReplaceResourceKey = "miOpenReplace";

		/// <summary>
		/// Name of the Edit.Search.FindInProject menu item resource
		/// </summary>
		private const string MemuFindInProjectResourceKey = "miFindInProject";

		/// <summary>
		/// Name of the Edit.Search.ReplaceInProject menu item resource
		/// </summary>
		private const string MenuReplaceInProjectResourceKey = "miReplaceInProject";

		/// <summary>
		/// Name of the Toolbar.Edit.FindReplace menu item resource
		/// </summary>
		private const string ToolbarButtonFindReplaceResourceKey = "btnFindReplace";
		#endregion Resources
		#endregion Menu resorce keys

		/// <summary>
		/// Installs the ui elements dependent on configuration in the MainWindow.
		/// </summary>
		/// <param name="fConfiguration">The functionality configuration.</param>
		/// <param name="settings">The configuration settings.</param>
		private static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
		{
			// The delegates read the shared resource dictionary when the UI element is created,
			// not at registration.
			Factory.AddUICreator("MainWindow.Menu.Search", MenuSearchFindInKey, () => MyResources[MenuFindResourceKey], fConfiguration, settings);
			Factory.AddUICreator("MainWindow.Menu.Search", MenuSearchFindForwardKey, () => MyResources[MenuFindForwardResourceKey], fConfiguration, settings);
			Factory.AddUICreator("MainWindow.Menu.Search", MenuSearchFindBackwardKey, () => MyResources[MenuFindBackwardResourceKey], fConfiguration, settings);
			Factory.AddUICreator("MainWindow.Menu.Search", MenuSearchFindSelectedForwardKey, () => MyResources[MenuFindSelectedForwardResourceKey], fConfiguration, settings);
			Factory.AddUICreator("MainWindow.Menu.Search", MenuSearchFindSelectedBackwardKey, () => MyResources[MenuFindSelectedBackwardResourceKey], fConfiguration, settings);
			Factory.AddUICreator("MainWindow.Menu.Search", MenuSearchOpenReplaceKey, () => MyResources[MenuOpenReplaceResourceKey], fConfiguration, settings);
			Factory.AddUICreator("MainWindow.Menu.Search", MenuSearchFindInProjectKey, () => MyResources[MemuFindInProjectResourceKey], fConfiguration, settings);
			Factory.AddUICreator("MainWindow.Menu.Search", MenuSearchReplaceInProjectKey, () => MyResources[MenuReplaceInProjectResourceKey], fConfiguration, settings);
			Factory.AddUICreator("MainWindow.ToolBar", ToolbarFindReplaceKey, () => MyResources[ToolbarButtonFindReplaceResourceKey], fConfiguration, settings);
		}

		#region Tool definition
		/// <summary>
		/// The tool object for this tool control
		/// </summary>
		private MyTool _tool;

		/// <summary>
		/// Represents the FindReplaceWindow's tool factory
		/// </summary>
		/// <remarks>
		/// Class created with public non-default constructor and accessible property Factory.Description
		/// which respectivly result in errors CA2225 and CA1721
		/// </remarks>
		public class FindReplaceToolFactory : ToolFactory<FindReplaceWindow>
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="FindReplaceToolFactory"/> class.
			/// </summary>
			public FindReplaceToolFactory(ToolPositionSettings deafultPosition)
				: base(deafultPosition, ConnectionState.Disconnected)
			{
				// The same localized title is passed twice, once for each text parameter of the
				// registration.
				RegisterFunctionality("FindAndReplace",
					LocalResources.StringTable.TitleFindReplace, LocalResources.StringTable.TitleFindReplace,
					IconSet.FindInProject16, FunctionalityPath.Search);
			}

			/// <summary>
			/// apply functionality configuration.
			/// </summary>
			/// <param name="key">The name of the functionality.</param>
			protected override void OnApplyConfiguration(string key)
			{
				// Without functionality settings, no menu or toolbar entries are installed.
				var cfg = GetFunctionalitySettings(key);
				if (cfg != null)
					InstallUIComponents(cfg.Item1, cfg.Item2);
			}

			/// <summary>
			/// Creates the description of the functionality with its settings and UI components.
			/// </summary>
			/// <param name="functionalityKey">The functionality key.</param>
			/// <returns>The functionality description.</returns>
			protected override FunctionalityItem CreateDescription(string functionalityKey)
			{
				var description = new FunctionalityItem();
				// These setting keys must match the names checked by IsFunctionalityAccessible in
				// ApplyConfiguration and the arrays passed to AddUIComponent below.
				description.AddSetting(new FunctionalitySettingItem("QuickFind", Jalvador.SharedLibrary.Properties.Localizable.CmdFind, null));
				description.AddSetting(new FunctionalitySettingItem("QuickReplace", Jalvador.SharedLibrary.Properties.Localizable.CmdReplace, null));
				description.AddSetting(new FunctionalitySettingItem("FindInProject", Jalvador.SharedLibrary.Properties.Localizable.CmdFindInProject, null));
				description.AddSetting(new FunctionalitySettingItem("ReplaceInProject", Jalvador.SharedLibrary.Properties.Localizable.CmdReplaceInProject, null));
				string[] quickFindSettings = { "QuickFind" };
				// The five find menu entries share one settings array, so they are all governed by
				// the QuickFind setting.
				description.AddUIComponent(MenuSearchFindInKey, null, MyResources[MenuFindResourceKey] as MenuItem, "MainWindow.Menu.Search", quickFindSettings, true);
				description.AddUIComponent(MenuSearchFindForwardKey, null, MyResources[MenuFindForwardResourceKey] as MenuItem, "MainWindow.Menu.Search", quickFindSettings, true);
				description.AddUIComponent(MenuSearchFindBackwardKey, null, MyResources[MenuFindBackwardResourceKey] as MenuItem, "MainWindow.Menu.Search", quickFindSettings, true);
				description.AddUIComponent(MenuSearchFindSelectedForwardKey, null, MyResources[MenuFindSelectedForwardResourceKey] as MenuItem, "MainWindow.Menu.Search", quickFindSettings, true);
				description.AddUIComponent(MenuSearchFindSelectedBackwardKey, null, MyResources[MenuFindSelectedBackwardResourceKey] as MenuItem, "MainWindow.Menu.Search", quickFindSettings, true);
				description.AddUIComponent(MenuSearchOpenReplaceKey, null, MyResources[MenuOpenReplaceResourceKey] as MenuItem, "MainWindow.Menu.Search", new[] { "QuickReplace" }, true);
				var findInProjectComponent = description.AddUIComponent(MenuSearchFindInProjectKey, null, MyResources[MemuFindInProjectResourceKey] as MenuItem, "MainWindow.Menu.Search", new[] { "FindInProject" }, true);
				description.AddUIComponent(MenuSearchReplaceInProjectKey, null, MyResources[MenuReplaceInProjectResourceKey] as MenuItem, "MainWindow.Menu.Search", new[] { "ReplaceInProject" }, true);
				// The toolbar button uses the find-in-project caption and depends on both project
				// settings.
				description.AddUIComponent(ToolbarFindReplaceKey, findInProjectComponent.Text, MyResources[ToolbarButtonFindReplaceResourceKey] as Button, "MainWindow.ToolBar", new[] { "FindInProject", "ReplaceInProject" }, true);
				return description;
			}
		}

		/// <summary>
		/// The window sizes itself to its content, which AdjustFloatingWindowSizeToToolContent
		/// keeps current after each page swap.
		/// </summary>
		private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.WidthAndHeight);
		/// <summary>
		/// The static instance of the factory.
		/// </summary>
		public static FindReplaceToolFactory Factory { get; } = new FindReplaceToolFactory(_defaultPosition);

		/// <summary>
		/// Represents the FindReplaceWindow's tool state
		/// </summary>
		/// <remarks>
		/// Class created by a factory with default constructor, Caller sensitive/dependent methods not called, 
		/// No violation of CA2214: Do Not Call Overridable Methods in Constructors, FindReplaceWindow not disposable respectivly
		/// </remarks>
		private class MyTool : Tool<FindReplaceWindow>
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="MyTool" /> class.
			/// </summary>
			/// <param name="control">The tool control.</param>
			internal MyTool(FindReplaceWindow control)
				: base(control, FindReplaceWindow.Factory)
			{
				Title = LocalResources.StringTable.TitleFindReplace;
			}

			#region Serialization
			/// <summary>
			/// Save the data of the object to an XElement.
			/// </summary>
			/// <param name="xeContent">The parent XElement node where the data of the object save in.</param>
			/// <param name="userSettings"><see langword="true" /> if tool should serialize properties to be stored in the settings file, <see langword="false" /> if configuration is saved.</param>
			/// <returns>Returns <see langword="true" /> if the tool requires user configuration otherwise returns <see langword="false" />.</returns>
			protected override bool ToXml(XElement xeContent, bool userSettings)
			{
				bool retval = base.ToXml(xeContent, userSettings);

				if (!userSettings)
				{
					// Mode and search parameters are stored only in the configuration, not in user
					// settings. Returning true marks the tool as needing configuration storage.
					xeContent.SetAttributeValue(s_kwMainMode, _control.GUIMode.ToString());
					FindAndReplaceManager.SaveParamsToXml(xeContent);
					retval = true;
				}
				return retval;
			}

			/// <summary>
			/// Read data from an XElement and restore the object's state.
			/// </summary>
			/// <param name="xeToolContent">The object state saved in an XElement.</param>
			/// <param name="userSettings" ><see langword="true" /> if tool was set to serialize properties to be stored in the settings file.</param>
			protected override void FromXML(XElement xeToolContent, bool userSettings)
			{
				base.FromXML(xeToolContent, userSettings);
				if (!userSettings)
				{
					MainMode newVal = MainMode.QuickFind;
					// QuickFind is used when the attribute is missing. Enum.IsDefined with a
					// string matches names exactly, so unknown names and numeric text keep
					// QuickFind.
					string mode = xeToolContent.GetAttributeValueOrDefault<string>(s_kwMainMode, newVal.ToString());
					if (Enum.IsDefined(typeof(MainMode), mode))
						newVal = (MainMode)Enum.Parse(typeof(MainMode), mode);
					// Assigning GUIMode swaps the page and scopes. The search parameters are
					// loaded afterwards.
					_control.GUIMode = newVal;
					FindAndReplaceManager.LoadParamsFromXml(xeToolContent);
				}
			}
			#endregion Serialization

			/// <summary>
			/// Called when the tool is activated.
			/// </summary>
			protected override void OnWakeUp()
			{
				// These subscriptions are paired with the removals in OnHibernate. They must stay
				// symmetric so a hibernated pane does not react to document changes.
				MainWindow.ActiveContentChanged += _control.MainWindow_ActiveContentChanged;
				MainWindow.ActiveDocumentChanged += _control.MainWindow_ActiveDocumentChanged;
				// The context is set before the configuration is applied, and ApplyConfiguration
				// then reloads the page for the resulting mode.
				_control.SetCurrentContext();
				var cfg = Factory.GetFunctionalitySettings("FindAndReplace");
				if (cfg != null)
					_control.ApplyConfiguration(cfg.Item1, cfg.Item2);
			}

			/// <summary>
			/// Called when the tool is deactivated.
			/// </summary>
			protected override void OnHibernate()
			{
				MainWindow.ActiveContentChanged -= _control.MainWindow_ActiveContentChanged;
				MainWindow.ActiveDocumentChanged -= _control.MainWindow_ActiveDocumentChanged;
				// Any running search is ended when the pane goes inactive.
				FindAndReplaceManager.EndOfSearch();
			}

			/// <summary>Determines whether is below required connection state.</summary>
			/// <param name="newState">The new state.</param>
			/// <returns><see langword="true" /> if is below required connection stat
			/// </returns>
			protected override bool CheckIfBelowRequiredConnectionState(ConnectionState newState)
			{
				// The mode is read from the static field, not from this control. Project-wide
				// modes need at least ConnDirect, while the quick modes keep the base rule.
				var mode = FindReplaceWindow._mode;
				bool retval = base.CheckIfBelowRequiredConnectionState(newState);
				if (!retval)
				{
					if (mode == MainMode.FindInProject || mode == MainMode.ReplaceInProject)
						retval = newState < ConnectionState.Connected;
				}
				return retval;
			}

			/// <summary>Releases resources used by the tool.</summary>
			protected override void Dispose()
			{
				// Dropping the factories releases the cached pages. They are recreated by
				// ApplyConfiguration on the next wake-up.
				base.Dispose();
				_control._pageQuickFindFactory?.Dispose();
				_control._pageQuickFindFactory = null;
				_control._pageQuickReplaceFactory?.Dispose();
				_control._pageQuickReplaceFactory = null;
				_control._pageFindInProjectFactory?.Dispose();
				_control._pageFindInProjectFactory = null;
				_control._pageReplaceInProjectFactory?.Dispose();
				_control._pageReplaceInProjectFactory = null;
			}
		}
		#endregion Tool definition

		#region Constructors and initialisation
		/// <summary>
		/// Initializes a new instance of the <see cref="FindReplaceWindow"/> class.
		/// </summary>
		public FindReplaceWindow()
		{
			// The tool is created before the XAML is loaded, because the GUIMode setter
			// dereferences _tool.MainWindow.
			_tool = new MyTool(this);
			InitializeComponent();
		}

		/// <summary>
		/// Gets the my resources.
		/// </summary>
		/// <value>The my resources.</value>
		private static ResourceDictionary MyResources { get { return FindReplaceResourceDictionary.Instance; } }
		#endregion Constructors and initialisation

		#region Interface IToolControl
		#region IToolControl Members
		/// <summary>
		/// Gets the tool.
		/// </summary>
		/// <value>The tool.</value>
		/// <remarks>No violation of CA1033: Interface methods should be callable by child types, FindReplaceWindow not disposable respectivly</remarks>
		public ITool Tool => _tool;

		/// <summary>Gets the default active element.</summary>
		public IInputElement DefaultFocusedElement => ActiveToolControl?.DefaultFocusedElement;
		#endregion IToolControl Members

		/// <summary>
		/// Gets the help keyword.
		/// </summary>
		/// <value>The help keyword.</value>
		public string HelpKeyword => ((IHelp)ActiveToolControl)?.HelpKeyword ?? "MotionPerfect";
		#endregion

		#region Properties

		// values of these properties are controled by the factory
		private bool _canFind;
		private bool _canReplace;
		private bool _canFindInProject;
		private bool _canReplaceInProject;

		/// <summary>
		/// Whether is possible to switch to quick find mode
		/// </summary>
		public bool CanFind
		{
			get { return _canFind; }
			set
			{
				// Notification is raised only on an actual change, so bindings are not refreshed
				// by repeated configuration passes.
				if (_canFind != value)
				{
					_canFind = value;
					NotifyPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Whether is possible to switch to quick replacement mode
		/// </summary>
		public bool CanReplace
		{
			get { return _canReplace; }
			set
			{
				if (_canReplace != value)
				{
					_canReplace = value;
					NotifyPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Whether is possible to switch to find in multiple documents mode
		/// </summary>
		public bool CanFindInProject
		{
			get { return _canFindInProject; }
			set
			{
				if (_canFindInProject != value)
				{
					_canFindInProject = value;
					NotifyPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Whether is possible to switch to multiple document replacement mode
		/// </summary>
		public bool CanReplaceInProject
		{
			get { return _canReplaceInProject; }
			set
			{
				if (_canReplaceInProject != value)
				{
					_canReplaceInProject = value;
					NotifyPropertyChanged();
				}
			}
		}


		/// <summary>
		/// Function to re/load page factories. Called when the tool wakes up.
		/// </summary>
		private void ApplyConfiguration(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
		{
			var currentMode = GUIMode;
			// The assignment inside the condition is deliberate. CanFind is updated and notified
			// whether or not the feature is accessible.
			if ((CanFind = settings.IsFunctionalityAccessible("QuickFind"))) //Quick find is supported.
			{
				// A new factory is created on every wake-up, so the page cached by the previous
				// factory is dropped. A fresh page is built on the next GetPage.
				_pageQuickFindFactory = new PageFactory<FindReplace_QuickFind>(owner => new FindReplace_QuickFind(owner), this);
			}
			else //Quick find is not supported.
			{
				_pageQuickFindFactory = null;
				// Each disabled mode falls back to its sibling, and the checks run in this order.
				// For example, with both quick modes disabled, QuickFind becomes QuickReplace and
				// then QuickFind again. The mode stays QuickFind and SetContentByMode finds no
				// page.
				if (currentMode == MainMode.QuickFind) //It does not make sense to show pages deactivared by the configuration.
					currentMode = MainMode.QuickReplace; //Fallback to other
			}
			if ((CanReplace = settings.IsFunctionalityAccessible("QuickReplace"))) //Quick replace is supported.
			{
				_pageQuickReplaceFactory = new PageFactory<FindReplace_QuickReplace>(owner => new FindReplace_QuickReplace(owner), this);
			}
			else //Quick replace is not supported
			{
				_pageQuickReplaceFactory = null;
				if (currentMode == MainMode.QuickReplace) //It does not make sense to show pages deactivared by the configuration.
					currentMode = MainMode.QuickFind; //Fallback to other
			}
			if ((CanFindInProject = settings.IsFunctionalityAccessible("FindInProject"))) //Find in multiple documents is supported.
			{
				_pageFindInProjectFactory = new PageFactory<FindReplace_FindInProject>(owner => new FindReplace_FindInProject(owner), this);
			}
			else //Find in multiple document is not supported.
			{
				_pageFindInProjectFactory = null;
				if (currentMode == MainMode.FindInProject) //It does not make sense to show pages deactivared by the configuration.
					currentMode = MainMode.ReplaceInProject;//Fallback to other
			}
			if ((CanReplaceInProject = settings.IsFunctionalityAccessible("ReplaceInProject")))//Replace in multiple documents is supported.
			{
				_pageReplaceInProjectFactory = new PageFactory<FindReplace_ReplaceInProject>(owner => new FindReplace_ReplaceInProject(owner), this);
			}
			else //Replace in multiple documents is not suppoted.
			{
				_pageReplaceInProjectFactory = null;
				if (currentMode == MainMode.ReplaceInProject) //It does not make sense to show pages deactivared by the configuration.
					currentMode = MainMode.FindInProject; //Fallback to other
			}
			//Make changes effective
			if (GUIMode == currentMode)//Reload current page if the mode is unchanged.
				SetContentByMode(GUIMode);
			else//Mode change will reload the page.
				GUIMode = currentMode;
		}

		#region IConfigurablePage logic
		/// <summary>
		/// Event signaled when a property of the observable object changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Notifies the changes of properties.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion IConfigurablePage logic

		/// <summary>
		/// Gets an item indicating whether to search to the left or right from the current position in the active text editor.
		/// </summary>
		public Boolean CanSearchBackwards
		{
			get
			{
				// With no active provider, backwards search is reported as unavailable.
				var provider = FindAndReplaceManager.GetActiveProvider();
				return provider != null && provider.CanSearchBackwards;
			}
		}

		/// <summary>
		/// Defines supported GUIModes.
		/// </summary>
		public enum MainMode : int
		{
			/// <summary>
			/// Display controls to find text in active document.
			/// </summary>
			QuickFind,
			/// <summary>
			/// Display controls to replace text in active content.
			/// </summary>
			QuickReplace,
			/// <summary>
			/// Display controls to find text in  project items.
			/// </summary>
			FindInProject,
			/// <summary>
			/// Display controls to replace text in project items.
			/// </summary>
			ReplaceInProject
		}
		/// <summary>
		/// Activates given mode and set it as the default one.
		/// </summary>
		/// <param name="mainMode">Mode to be set.</param>
		public void SetGUIMode(MainMode mainMode)
		{
			GUIMode = mainMode;
			// DefaultFocusedElement is read after the switch, so it comes from the newly shown
			// page.
			RequestFocus(DefaultFocusedElement);
		}

		/// <summary>
		/// Gets or sets the find and replace mode.
		/// </summary>
		public MainMode GUIMode
		{
			get { return _mode; }
			set
			{
				// The page is swapped before _mode changes and even when the value is the same.
				// ApplyConfiguration depends on this: assigning the current mode reloads the page
				// from the newly created factories.
				SetContentByMode(value);
				if (_mode != value)
				{
					_mode = value;
					// SearchInProject is derived from the mode, so its binding is notified
					// together with GUIMode.
					NotifyPropertyChanged("GUIMode");
					NotifyPropertyChanged("SearchInProject");
				}
				// This is raised even when the mode is unchanged, because the active provider may
				// have changed.
				NotifyPropertyChanged("CanSearchBackwards");
				// Search direction is forced to forward when the active provider cannot search
				// backwards, so a stale SearchUp never reaches a provider without that ability.
				if (!CanSearchBackwards && FindAndReplaceManager.Params.SearchUp)
					FindAndReplaceManager.Params.SearchUp = false;
				_tool.MainWindow.AdjustFloatingWindowSizeToToolContent(this);

				// This has to run after _mode is updated, because SearchInProject and QuickSearch
				// read _mode. Otherwise the scopes of the previous mode would be applied.
				if (this.SearchInProject)
					InitialiseSearchInProjectScopes();
				else if (this.QuickSearch)
					InitialiseSearchInQuickScopes();
			}
		}

		/// <summary>
		/// Sets the content container by the new mode. Requests focus and update mode. (Do not assign _mode directly).
		/// </summary>
		/// <param name="mode">The new mode.</param>
		private void SetContentByMode(MainMode mode)
		{
			IToolControl newContent;
			switch (mode)
			{
				case MainMode.QuickFind:
					// If the factory for the requested mode is missing, the sibling mode's page is
					// shown. If both are missing, newContent is null and the pane becomes empty.
					newContent = (IToolControl)_pageQuickFindFactory?.GetPage() ?? _pageQuickReplaceFactory?.GetPage();
					break;
				case MainMode.QuickReplace:
					newContent = (IToolControl)_pageQuickReplaceFactory?.GetPage() ?? _pageQuickFindFactory?.GetPage();
					break;
				case MainMode.FindInProject:
					newContent = (IToolControl)_pageFindInProjectFactory?.GetPage() ?? _pageReplaceInProjectFactory?.GetPage();
					break;
				case MainMode.ReplaceInProject:
					newContent = (IToolControl)_pageReplaceInProjectFactory?.GetPage() ?? _pageFindInProjectFactory?.GetPage();
					break;
				default: //default should not occure
					return;
			}
			// The content is only replaced, and focus only requested, when a different page is
			// chosen. Re-selecting the current mode therefore leaves focus alone.
			if (newContent != __Page.Content)
			{
				__Page.Content = newContent;
				RequestFocus(newContent?.DefaultFocusedElement);
			}
		}

		/// <summary>
		/// Request the focus for the given element but in a clear context via dispatcher.
		/// </summary>
		/// <param name="inputElement">The input element.</param>
		private void RequestFocus(IInputElement inputElement)
		{
			// Elements that are null or not focusable are ignored. A disabled element also gets a
			// one-shot IsEnabledChanged handler, so it is focused again once its enabled state
			// changes.
			if (inputElement == null || !inputElement.Focusable)
				return;
			if (!inputElement.IsEnabled)
			{
				if (inputElement is UIElement uiInputElement)
					uiInputElement.IsEnabledChanged += SetFocusOnEneble;
			}
			DeferSetFocus(inputElement as UIElement);
		}

		/// <summary>
		/// Focuses the element on enable.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private static void SetFocusOnEneble(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement uiInputElement)
			{
				// The handler removes itself before focusing, so each subscription fires at most
				// once.
				uiInputElement.IsEnabledChanged -= SetFocusOnEneble;
				DeferSetFocus(uiInputElement);
			}
		}

		/// <summary>
		/// Focuses the element via Dispatcher.
		/// </summary>
		/// <param name="uIElement">The u i element.</param>
		private static void DeferSetFocus(UIElement uIElement)
		{
			// ApplicationIdle priority delays focusing until pending layout and input work is
			// done, so the newly swapped page is loaded when focus is set.
			uIElement?.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => uIElement.SetFocus()));
		}
		#endregion Properties

		#region private Functins
		#region Events
		/// <summary>
		/// Handles the ActiveContentChanged event of the MainWindow object.
		/// Sets the current context.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		private void MainWindow_ActiveContentChanged(object sender, EventArgs e)
		{
			// Deferred at Background priority so the main window finishes switching content before
			// the context is re-read.
			Dispatcher.BeginInvoke(new Action(SetCurrentContext), DispatcherPriority.Background);
		}

		/// <summary>
		/// Handles the ActiveDocumentChanged event of the MainWindow object.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ActiveDocumentChangedEventArgs"/> instance containing the event data.</param>
		private void MainWindow_ActiveDocumentChanged(object sender, ActiveDocumentChangedEventArgs e)
		{
			// The old and new documents are captured now, because the handler runs later on the
			// dispatcher.
			Action action = () => ActiveDocumentChangeHandler(e.Old, e.New); ;
			Dispatcher.BeginInvoke(action, DispatcherPriority.Background);
		}
		#endregion Events
		/// <summary>
		/// Initialises the search scopes of the current mode and updates the search direction.
		/// </summary>
		private void SetCurrentContext()
		{
			if (this.QuickSearch)
				InitialiseSearchInQuickScopes();
			else if (this.SearchInProject)
				InitialiseSearchInProjectScopes();
			NotifyPropertyChanged("CanSearchBackwards");
			if (!CanSearchBackwards && FindAndReplaceManager.Params.SearchUp)
				FindAndReplaceManager.Params.SearchUp = false;
			// Null-conditional access lets this run even when the tool or its main window is not
			// available.
			_tool?.MainWindow?.AdjustFloatingWindowSizeToToolContent(this);
		}

		/// <summary>
		/// Deactivates the old provider and activates the new one. Resets the params to default if there is no active provider.
		/// </summary>
		/// <param name="oldDoc">The old document.</param>
		/// <param name="newDoc">The new document.</param>
		private void ActiveDocumentChangeHandler(IDocumentContainer oldDoc, IDocumentContainer newDoc)
		{
			// Re-activating the same document only refreshes the context. Its provider is not
			// deactivated.
			if (oldDoc != null && oldDoc == newDoc)
			{
				SetCurrentContext();
				return;
			}
			var oldProvider = FindAndReplaceManager.GetFindReplaceProvider(oldDoc);
			oldProvider?.DeactivateSearch();
			// Params are reset only in a quick mode with no active provider. Project searches keep
			// their parameters when documents change.
			if (FindAndReplaceManager.GetActiveProvider() == null && QuickSearch)
			{
				FindAndReplaceManager.Params.Reset();
				NotifyPropertyChanged("CanSearchBackwards");
			}
		}

		/// <summary>
		/// Gets the active tool control.
		/// </summary>
		/// <value>The active tool control.</value>
		private IToolControl ActiveToolControl => __Page?.Content as IToolControl;

		/// <summary>
		/// Sets the correct scope configuration.
		/// </summary>
		private void InitialiseSearchInProjectScopes()
		{
			// Project modes always support every scope. The current selection is then kept if
			// still valid.
			FindAndReplaceManager.Params.SupportedScopes = ProjectFindReplaceScopeEntryCollection.AllScopes;
			FindAndReplaceManager.Params.SupportedContentScopes = FindReplaceContentScopeEntryCollection.AllScopes;
			CorrectScopes(FindAndReplaceManager.Params);
		}

		/// <summary>
		/// Sets the correct scope configuration.
		/// </summary>
		private void InitialiseSearchInQuickScopes()
		{
			// In quick modes the supported scopes come from the provider's ActivateSearch. Without
			// a provider, the existing scopes are only corrected.
			var activeProvider = FindAndReplaceManager.GetActiveProvider();
			if (activeProvider != null)
			{
				// If the active provider cannot replace, QuickReplace falls back to QuickFind. The
				// nested setter call runs this method again in QuickFind, so it does not recurse
				// further. After that, this call continues and activates the provider too.
				if (!activeProvider.CanReplace && GUIMode == MainMode.QuickReplace)
					GUIMode = MainMode.QuickFind;
				activeProvider.ActivateSearch(FindAndReplaceManager.Params);
			}
			CorrectScopes(FindAndReplaceManager.Params);
		}

		/// <summary>
		/// Repairs the scope, sets it to default if scopes not include it.
		/// </summary>
		/// <typeparam name="TFindReplaceScope">The type of the find replace scope.</typeparam>
		/// <param name="scopes">The scopes.</param>
		/// <param name="scope">The scope.</param>
		/// <returns></returns>
		private IFindReplaceScopeEntry<TFindReplaceScope> CorrectScope<TFindReplaceScope>(IFindReplaceScopeEntryCollection<TFindReplaceScope> scopes, IFindReplaceScopeEntry<TFindReplaceScope> scope)
		{
			// A null collection leaves the scope unchanged. A collection whose Scopes is null
			// allows only DefaultScope. Otherwise, any scope not in the list is replaced by
			// DefaultScope.
			if (scopes != null)
			{
				if (scopes.Scopes == null) //default
				{
					if (scope != scopes.DefaultScope)
						return scopes.DefaultScope;
				}
				else if (!scopes.Scopes.Contains(scope))
					return scopes.DefaultScope;
			}
			return scope;
		}

		/// <summary>
		/// Corrects the scopes.
		/// </summary>
		/// <param name="prms">The parameters.</param>
		private void CorrectScopes(IFindReplaceTextParams prms)
		{
			// Both the scope and the content scope are corrected against the supported sets that
			// were just assigned.
			prms.Scope = CorrectScope(prms.SupportedScopes, prms.Scope);
			prms.ContentScope = CorrectScope(prms.SupportedContentScopes, prms.ContentScope);
		}

		/// <summary>
		/// Gets a value indicating whether searching in files.
		/// </summary>
		public bool SearchInProject => _mode == MainMode.FindInProject || _mode == MainMode.ReplaceInProject;

		/// <summary>
		/// Gets a value indicating whether it is a quick search.
		/// </summary>
		public bool QuickSearch => _mode == MainMode.QuickFind || _mode == MainMode.QuickReplace;

		private void QuickFind_Click(object sender, RoutedEventArgs e)
		{
			GUIMode = MainMode.QuickFind;
		}

		private void FindInProject_Click(object sender, RoutedEventArgs e)
		{
			GUIMode = MainMode.FindInProject;
		}

		private void ReplaceInProject_Click(object sender, RoutedEventArgs e)
		{
			GUIMode = MainMode.ReplaceInProject;
		}

		#region Command Bindings Methods
		private ComboBox GetComboEditBox(FrameworkElement parent, string comboBoxName)
		{
			// A missing name yields null. An element with that name that is not a ComboBox makes
			// the cast throw InvalidCastException.
			var comboBox = (ComboBox)parent.FindName(comboBoxName);
			if (comboBox == null)
				return null;
			return comboBox;
		}

		private void Cmd_OpenFind_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			GUIMode = MainMode.QuickFind;
			// Handled is reset so the command keeps routing to other bindings for Find after the
			// pane switches mode.
			e.Handled = false;
		}

		private void Cmd_OpenReplace_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			GUIMode = MainMode.QuickReplace;
			// Handled is reset so the command keeps routing to other bindings for Replace after
			// the pane switches mode.
			e.Handled = false;
		}

		/// <summary>
		/// Runs the <see cref="Commands.Cmd_FindForward"/> or <see cref="Commands.Cmd_FindBackward"/> by <see cref="FindAndReplaceManager.Params"/>.SearchUp value.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_FindNext_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			// SearchUp chooses the direction, so Find Next follows the direction option shown on
			// the page.
			if (FindAndReplaceManager.Params.SearchUp)
				Commands.Cmd_FindBackward.Execute(null, sender as IInputElement);
			else
				Commands.Cmd_FindForward.Execute(null, sender as IInputElement);
		}

		private void Cmd_FindNext_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			FindAndReplaceManager.Cmd_Find_CanExecute(sender, e);
		}

		/// <summary>
		/// Runs <see cref="Commands.Cmd_ReplaceForward"/> or <see cref="Commands.Cmd_ReplaceBackward"/> by <see cref="FindAndReplaceManager.Params"/>.SearchUp value.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void Cmd_ReplaceNext_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			// Same rule as Find Next: SearchUp selects backward or forward replacement.
			if (FindAndReplaceManager.Params.SearchUp)
				Commands.Cmd_ReplaceBackward.Execute(null, sender as IInputElement);
			else
				Commands.Cmd_ReplaceForward.Execute(null, sender as IInputElement);
		}

		private void Cmd_ReplaceNext_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			FindAndReplaceManager.Cmd_Replace_CanExecute(sender, e);
		}

		private void Cmd_ActivateQuickReplace_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			GUIMode = MainMode.QuickReplace;
		}

		/// <summary>
		/// Switching to quick replace is offered only when a replace could run.
		/// </summary>
		private void Cmd_ActivateQuickReplace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			FindAndReplaceManager.Cmd_Replace_CanExecute(sender, e);
		}

		/// <summary>
		/// Defines serialization key for <see cref="FindReplaceWindow"/> mode settings.
		/// </summary>
		public const string s_kwMainMode = "MainMode";
		#endregion Command Bindings Methods


		#region static memebers
		/// <summary>
		/// The main window mode.
		/// </summary>
		[ThreadStatic]
		private static MainMode _mode = MainMode.QuickFind;

		/// <summary>
		/// The FindNext command.
		/// </summary>
		public static RoutedUICommand Cmd_FindNext = new RoutedUICommand();

		/// <summary>
		/// The ReplaceNext command.
		/// </summary>
		public static RoutedUICommand Cmd_ReplaceNext = new RoutedUICommand();

		/// <summary>
		/// The ActivateQuickReplace command.
		/// </summary>
		public static RoutedUICommand Cmd_ActivateQuickReplace = new RoutedUICommand();
		#endregion static memebers

		/// <summary>
		/// Represents a pages generated in FindReplace window for specific mode.
		/// </summary>
		private class PageFactory<T> : IDisposable where T : UserControl
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PageFactory{T}"/> class.
			/// </summary>
			/// <param name="creator">The plugin page to be served by the factory.</param>
			/// <param name="owner">The owner.</param>
			internal PageFactory(Func<FindReplaceWindow, T> creator, FindReplaceWindow owner)
			{
				_creator = creator;
				_owner = owner;
			}
			/// <summary>Creator delegate.</summary>
			private Func<FindReplaceWindow, T> _creator;
			/// <summary>
			/// The find and replace owner. Used to create page.
			/// </summary>
			private FindReplaceWindow _owner;
			/// <summary>
			/// The page. Serves a purpose of template. One a time must served by Content of FindReplaceWindow.
			/// Latter pages are "hot swapped."
			/// </summary>
			private T _page = null;

			/// <summary>
			/// Gets the plugin page.
			/// </summary>
			internal T GetPage()
			{
				// The page is created on first request and then reused. Every page binds to the
				// single shared Params object, so options carry over when modes switch.
				if (_page == null)
				{
					_page = _creator(_owner);
					_page.DataContext = FindAndReplaceManager.Params;
				}
				return _page;
			}

			public void Dispose()
			{
				// Dispose only drops references. The page is not otherwise released here.
				_creator = null;
				_owner = null;
				_page = null;
			}
		}
		/// <summary>
		/// Page factory for Find tool mode.
		/// </summary>
		private PageFactory<FindReplace_QuickFind> _pageQuickFindFactory = null;
		/// <summary>
		/// Page factory for Replace tool mode.
		/// </summary>
		private PageFactory<FindReplace_QuickReplace> _pageQuickReplaceFactory = null;
		/// <summary>
		/// Page factory for Find in Project tool mode.
		/// </summary>
		private PageFactory<FindReplace_FindInProject> _pageFindInProjectFactory = null;
		/// <summary>
		/// Page factory for Replace in Project tool mode.
		/// </summary>
		private PageFactory<FindReplace_ReplaceInProject> _pageReplaceInProjectFactory = null;
		#endregion private Functins
	}
}
