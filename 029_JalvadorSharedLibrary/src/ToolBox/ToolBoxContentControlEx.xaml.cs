using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using System.Runtime.CompilerServices;
using Jalvador.SharedLibrary.Properties;
using System.Windows.Threading;
using Jalvador.Themes;
using Jalvador.BaseLib;
using System.Windows.Controls.Primitives;
using Jalvador.SharedLibrary.ToolBox.SettingsModel;
using System.Xml.XPath;

namespace Jalvador.SharedLibrary.ToolBox
{
   public partial class ToolBoxContentControlEx : UserControl, INotifyPropertyChanged, IQuickFindTarget, IHelp
   {
      private IFindReplaceTextParams _filter;
      private bool _allowDrag;
      private bool _showInfoPanel;
      private bool _showToolSettingsButton;
      private bool _showDetails;
      private string _detailedInfo;
      private string _launchHelpText;
      private DragDropHelper _dragDropHelper;
      private ObservableCollectionEx<TabBase> _tabs;
      private ToolBoxCategory _previousActiveCategory;
      private IFindReplaceTextParams _quickFindDeferredFilter;
      private double _expanderRowHeight = -1d;

      public static readonly DependencyProperty ActiveTabProperty =
         DependencyProperty.Register(nameof(ActiveTab), typeof(TabBase), typeof(ToolBoxContentControlEx), new PropertyMetadata(null));

      public static readonly DependencyProperty ToolBoxDynamicDictionaryProperty =
         DependencyProperty.Register(nameof(ToolBoxDynamicDictionary), typeof(ResourceDictionary), typeof(ToolBoxContentControlEx), new PropertyMetadata());

      public static readonly DependencyProperty SettingsButtonDataTemplateProperty =
         DependencyProperty.Register(nameof(SettingsButtonDataTemplate), typeof(DataTemplate), typeof(ToolBoxContentControlEx), new FrameworkPropertyMetadata(null));

      /// <summary>
      /// The constructor.
      /// </summary>
      public ToolBoxContentControlEx()
      {
         _dragDropHelper = new DragDropHelper(this);
         InitializeComponent();
         AllowDrop = true;
         AllowDrag = true;
         ShowDetails = SharedLibSettings.Default.ShowDetails;
         ItemTemplateSelector = new DefaultContentSelector
         {
            TemplateComponent = Resources["ItemContentTemplate"] as DataTemplate,
            TemplateCategory = Resources["CategoryHeaderTemplate"] as DataTemplate
         };
      }

      /// <summary>
      /// The configuration used to load and save the tabs of this tool box.
      /// </summary>
      public ToolBoxContentConfig Config { get; set; }

      /// <summary>
      /// The current filter. Setting it updates the visibility of the components and categories of the active tab.
      /// </summary>
      public IFindReplaceTextParams Filter
      {
         get { return _filter; }
         private set
         {
            // Assigning the same filter instance does nothing, so visibility is not recomputed
            // unless a different object is set.
            if (_filter != value)
            {
               _filter = value;
               TabBase activeTab = ActiveTab;
               // With no active tab the new filter is stored but nothing is refreshed and no
               // change is notified.
               if (activeTab != null)
               {
                  bool hasVisibleItems = false;
                  if (activeTab.Categories != null)
                  {
                     foreach (ToolBoxCategory category in activeTab.Categories)
                     {
                        int matchCount = 0;
                        // The category gets the filter before its components are read, since
                        // MatchesFilter is read right after.
                        category.Filter = value;
                        foreach (IToolBoxComponent component in category.Components)
                        {
                           if (component.MatchesFilter)
                           {
                              matchCount++;
                           }
                           component.IsVisible = component.MatchesFilter;
                        }

                        // A category is shown only when at least one of its components matches; an
                        // empty category stays hidden.
                        bool categoryVisible = matchCount > 0;
                        hasVisibleItems |= categoryVisible;
                        category.IsVisible = categoryVisible;
                     }
                  }

                  NotifyPropertyChanged(nameof(Filter));
                  // hasVisibleItems tells whether any category on the active tab is shown, so the
                  // description is cleared when nothing matches.
                  RefreshDetailedInfo(hasVisibleItems);
               }
            }
         }
      }

      /// <summary>
      /// The tab currently shown.
      /// </summary>
      public TabBase ActiveTab
      {
         get { return (TabBase)GetValue(ActiveTabProperty); }
         set { SetValue(ActiveTabProperty, value); }
      }

      /// <summary>
      /// Shows the description of the selected visible component, or nothing if there is none.
      /// </summary>
      private void RefreshDetailedInfo(bool hasVisibleItems)
      {
         TabBase activeTab = ActiveTab;
         // An empty description is used for no tab, no categories or nothing visible, so a hidden
         // tool's text is never shown.
         if (activeTab == null || !hasVisibleItems || activeTab.Categories == null)
         {
            DetailedInfo = string.Empty;
            return;
         }

         foreach (ToolBoxCategory category in activeTab.Categories)
         {
            foreach (IToolBoxComponent component in category.Components)
            {
               // A selected tool hidden by the filter does not count; the first visible selected
               // one wins.
               if (component.IsVisible && component.IsSelected)
               {
                  DetailedInfo = component.Description;
                  return;
               }
            }
         }

         DetailedInfo = string.Empty;
      }

      public ToolBoxComponentListener ComponentListener { get; set; }

      public bool AllowDrag
      {
         get { return _allowDrag; }
         set
         {
            if (value != _allowDrag)
            {
               _allowDrag = value;
               NotifyPropertyChanged();
            }
         }
      }

      public bool ShowInfoPanel
      {
         get { return _showInfoPanel; }
         set
         {
            if (value != _showInfoPanel)
            {
               _showInfoPanel = value;
               NotifyPropertyChanged();
            }
         }
      }

      public bool ShowToolSettingsButton
      {
         get { return _showToolSettingsButton; }
         set
         {
            if (value != _showToolSettingsButton)
            {
               _showToolSettingsButton = value;
               NotifyPropertyChanged();
            }
         }
      }

      public bool ShowDetails
      {
         get { return _showDetails; }
         set
         {
            if (_showDetails != value)
            {
               _showDetails = value;
               NotifyPropertyChanged();
            }
         }
      }

      public string DetailedInfo
      {
         get { return _detailedInfo; }
         set
         {
            if (_detailedInfo != value)
            {
               _detailedInfo = value;
               NotifyPropertyChanged();
            }
         }
      }

      public string LaunchHelpText
      {
         get { return _launchHelpText; }
         set
         {
            if (_launchHelpText != value)
            {
               _launchHelpText = value;
               NotifyPropertyChanged();
            }
         }
      }

      /// <summary>
      /// The cursor shown while dragging a tool, or the arrow if it can't be loaded.
      /// </summary>
      public static Cursor MoveCursor
      {
         get
         {
            try
            {
               // Any failure loading the cursor falls back to the arrow, and the resource is
               // loaded again on every read.
               return CursorLoader.LoadCursorFromResource(Jalvador.SharedLibrary.Themes.IconSet.Cursor_Move, null);
            }
            catch (Exception)
            {
               return Cursors.Arrow;
            }
         }
      }

      public ContextMenu ToolBoxItemContextMenu { get; set; }

      public DefaultContentSelector ItemTemplateSelector { get; private set; }

      public ResourceDictionary ToolBoxDynamicDictionary
      {
         get { return (ResourceDictionary)GetValue(ToolBoxDynamicDictionaryProperty); }
         set { SetValue(ToolBoxDynamicDictionaryProperty, value); }
      }

      public DataTemplate SettingsButtonDataTemplate
      {
         get { return (DataTemplate)GetValue(SettingsButtonDataTemplateProperty); }
         set { SetValue(SettingsButtonDataTemplateProperty, value); }
      }

      public event PropertyChangedEventHandler PropertyChanged;

      protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      /// Stores the details setting when the tool box is closed.
      /// </summary>
      public void OnClosed()
      {
         // Settings are written only when the value differs, which avoids a save on every close.
         if (SharedLibSettings.Default.ShowDetails != ShowDetails)
         {
            SharedLibSettings.Default.ShowDetails = ShowDetails;
            SharedLibSettings.Default.Save();
         }
      }

      private void ToggleButton_Click(object sender, RoutedEventArgs e)
      {
         SetActiveButtonChanged(sender as ToggleButton);
      }

      private void ToggleButton_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
      {
         SetActiveButtonChanged(sender as ToggleButton);
      }

      private void SetActiveButtonChanged(ToggleButton button)
      {
         if (button != null)
         {
            // Checking the button sets IsSelected through the two-way binding, which lets a
            // ToolBoxComponentListener deselect the others.
            button.IsChecked = true;
            if (ShowInfoPanel)
            {
               // The description is replaced only while the info panel is shown; it is null when
               // the button's data is not a component.
               DetailedInfo = (button.DataContext as IToolBoxComponent)?.Description;
            }
         }
      }

      private void ToggleButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         if (AllowDrag)
         {
            FrameworkElement element = sender as FrameworkElement;
            // Drag starts only from buttons bound to a component.
            if (element != null && element.DataContext is IToolBoxComponent)
            {
               _dragDropHelper.OnMouseDown(element, e);
            }
         }
      }

      private void ToggleButton_PreviewMouseMove(object sender, MouseEventArgs e)
      {
         if (AllowDrag)
         {
            _dragDropHelper.OnMouseMove(sender as FrameworkElement, e);
         }
      }

      public void OnLaunchHelp(object sender, EventArgs e)
      {
         HelpRegistry.Instance.LaunchHelp(HelpKeyword);
      }

      /// <summary>
      /// The tabs shown in the tool box.
      /// </summary>
      public ObservableCollectionEx<TabBase> Tabs
      {
         get { return _tabs; }
         set
         {
            if (value != _tabs)
            {
               _tabs = value;
               NotifyPropertyChanged();
            }
         }
      }

      protected virtual void OnSettingsButton_Click(object sender, RoutedEventArgs e)
      {
         // The config is saved and reloaded only when the settings UI reports success; with no
         // Config the button does nothing.
         if (Config != null && Config.RunConfigUI(this, sender as FrameworkElement))
         {
            // The filter is lifted while saving so that tools it hides are stored too, then applied
            // again to the reloaded tabs.
            IFindReplaceTextParams filter = Filter;
            Filter = null;
            Config.SaveConfig(this);
            // Reloading rebuilds every tab from the saved string with the categories and label
            // from the last load.
            Config.LoadConfig(this, AllCategories, ConfigLabel);
            Filter = filter;
         }
      }

      /// <summary>
      /// The help keyword of the selected component in the active tab.
      /// </summary>
      public string HelpKeyword
      {
         get
         {
            TabBase activeTab = ActiveTab;
            if (activeTab != null)
            {
               // Null is returned when the active tab has no selected component or there is no
               // active tab.
               IToolBoxComponent component = activeTab.SelectedComponent();
               if (component == null)
               {
                  return null;
               }

               IHelp help = component;
               if (help != null)
               {
                  return help.HelpKeyword;
               }
            }

            return null;
         }
      }

      public int ConfigLabel { get; private set; }

      /// <summary>
      /// Applies the pending quick find filter to the active tab, opening each category that has matches.
      /// When the filter is cleared, the category that was open before filtering is restored.
      /// </summary>
      private void DeferredQuickFind()
      {
         TabBase activeTab = ActiveTab;
         if (activeTab == null)
         {
            return;
         }

         // The pending filter is taken and cleared first, so a QuickFind arriving during the idle
         // waits below schedules a new pass.
         IFindReplaceTextParams filter = _quickFindDeferredFilter;
         _quickFindDeferredFilter = null;

         // Remember the open category before filtering starts
         if (filter != null && _previousActiveCategory == null && activeTab.Categories != null)
         {
            foreach (ToolBoxCategory category in activeTab.Categories)
            {
               if (category.IsActive)
               {
                  _previousActiveCategory = category;
                  break;
               }
            }
         }

         // A null filter clears filtering and shows every tool again.
         Filter = filter;

         if (Filter != null)
         {
            if (activeTab.Categories != null)
            {
               foreach (ToolBoxCategory category in activeTab.Categories)
               {
                  // Every category with a visible tool is expanded, one per idle pass.
                  if (category.Components.Any(x => x.IsVisible))
                  {
                     category.IsActive = true;

                     // Let the UI catch up before opening the next category
                     DispatcherFrame frame = new DispatcherFrame();
                     // The nested frame keeps processing messages until the dispatcher is idle,
                     // which lets layout run and lets new input arrive between expansions.
                     Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => frame.Continue = false), DispatcherPriority.ApplicationIdle);
                     Dispatcher.PushFrame(frame);

                     // Stop if the filter has changed in the meantime
                     if (filter.SearchString != Filter?.SearchString)
                     {
                        return;
                     }
                  }
               }
            }
         }
         else if (_previousActiveCategory != null)
         {
            if (activeTab.Categories != null)
            {
               foreach (ToolBoxCategory category in activeTab.Categories)
               {
                  // Only the remembered category stays open when the filter is cleared; all others
                  // are collapsed.
                  category.IsActive = category == _previousActiveCategory;
               }
            }

            // Cleared so the next search records the open category again.
            _previousActiveCategory = null;
         }
      }

      /// <summary>
      /// Filters the tools shown. The filter is applied once the application is idle.
      /// </summary>
      public void QuickFind(IFindReplaceTextParams p)
      {
         // A pass is already queued, so only the pending filter is replaced and the queued pass
         // applies the latest value.
         if (_quickFindDeferredFilter != null)
         {
            _quickFindDeferredFilter = p;
            return;
         }

         _quickFindDeferredFilter = p;
         // Applying at ApplicationIdle lets fast typing collapse into one filtering pass.
         Dispatcher.BeginInvoke(new Action(DeferredQuickFind), DispatcherPriority.ApplicationIdle);
      }

      public ObservableCollection<ToolBoxCategory> AllCategories { get; private set; }

      private void __expandableInfoPanel_IsExpandedChanged(object sender, EventArgs e)
      {
         UpdateExpanderSize(sender as ExpandableInfoPanel);
      }

      /// <summary>
      /// Sizes the grid row of the info panel: a third of the grid when first expanded,
      /// the last used height afterwards, and automatic when collapsed.
      /// </summary>
      private void UpdateExpanderSize(ExpandableInfoPanel expander)
      {
         int row = Grid.GetRow(expander);
         RowDefinition rowDefinition = __gridContent.RowDefinitions[row];
         if (expander.IsExpanded)
         {
            // -1 means no height has been stored yet; the first expansion takes a third of the
            // grid, for example 300 of a 900 high grid.
            if (_expanderRowHeight == -1d)
            {
               // Before layout ActualHeight is 0, which would give a zero row, so sizing is
               // retried on the first size change.
               if (__gridContent.ActualHeight == 0d)
               {
                  // Not laid out yet, so wait for the size
                  __gridContent.SizeChanged += sizeChangeHandler;
               }
               else
               {
                  _expanderRowHeight = __gridContent.ActualHeight / 3d;
               }
            }

            // Until a height is known the row stays automatic.
            rowDefinition.Height = _expanderRowHeight != -1d ? new GridLength(_expanderRowHeight) : GridLength.Auto;
            __expandableInfoPanel.ExpandedHeight = double.NaN;
            return;
         }

         // The height at collapse is kept so the next expansion restores the size the user left.
         _expanderRowHeight = rowDefinition.ActualHeight;
         rowDefinition.Height = GridLength.Auto;
      }

      private void sizeChangeHandler(object sender, EventArgs e)
      {
         // The handler removes itself so it runs once.
         __gridContent.SizeChanged -= sizeChangeHandler;
         UpdateExpanderSize(__expandableInfoPanel);
      }

      private void OnTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (ActiveTab != null)
         {
            // The current filter is reapplied to the new tab straight away; a pending filter is
            // left to the pass already queued.
            IFindReplaceTextParams current = _filter;
            _filter = null;
            if (_quickFindDeferredFilter == null)
            {
               _quickFindDeferredFilter = current;
               DeferredQuickFind();
            }
         }
      }

      #region Internal Class Definitions
      //-----------------------------------------------------------------------
      /// <summary>
      /// Settings info class.
      /// 
      /// That information is stored in the settings as a string. That string encodes an
      /// element (named ToolBoxContentSettings) that contains a list of content definitions
      /// (named Editor). Each editor ("Command Editor", "Program Editor", etc.) contains a
      /// list of tabs (named Tab). Each tab contains a list of groups (named Group). Each
      /// group contains a list of components (named Component) with the name of the component
      /// tool as strings.
      /// 
      /// Each tool box defines a settings object which is mainly used here in a static way.
      /// This means that it does not provide any instance information. Usually, all you do with
      /// this object is to (a) define a target property for it (and the UIView), and (b) call the
      /// methods LoadConfig or SaveConfig, which in turn use the target property.
      /// </summary>
      public abstract class ToolBoxContentConfig
      {
         private const string _keyToolBoxContentSettings = "ToolBoxContentSettings";
         private const string _keyEditor = "Editor";
         private const string _keyTab = "Tab";
         private const string _keyGroup = "Group";
         private const string _keyName = "Name";
         private const string _keyComponent = "Component";
         private const string _keyId = "Id";

         /// <summary>
         /// Each tool box contains the root element of its definition which, in turn, contains multiple sections
         /// that typically define multiple tabs. Each configuration should/must use a key so it can supply its own 
         /// section.
         /// </summary>
         public string SettingsSectionId { get; private set; }

         public ToolBoxContentConfig(string settingsSectionId)
         {
            // An empty id is rejected because it selects the section this config reads and writes.
            if (string.IsNullOrEmpty(settingsSectionId))
            {
               throw new ArgumentException(nameof(settingsSectionId));
            }

            SettingsSectionId = settingsSectionId;
         }

         //-----------------------------
         // Methods for parent to use
         //-----------------------------

         /// <summary>
         /// Saves the components in the tabs of the control into the Settings
         /// </summary>
         public virtual void SaveConfig(ToolBoxContentControlEx control)
         {
            string root = ConfigString;
            XElement rootElement = null;
            XElement sectionElement = null;
            if (string.IsNullOrEmpty(root))
            {
               // Create a new root element if we don't have one.
               rootElement = new XElement(_keyToolBoxContentSettings);
            }
            else
            {
               // We have a root element, so load our section.
               rootElement = XElement.Parse(root);
               // The section is found by its Id attribute; the id is placed between single quotes
               // inside the XPath text.
               sectionElement = rootElement.XPathSelectElement("./" + _keyEditor + "[@" + _keyId + "='" + SettingsSectionId + "']");
            }

            if (sectionElement == null)
            {
               // Our section doesn't exist, so create it.
               sectionElement = new XElement(_keyEditor);
               rootElement.Add(sectionElement);
            }

            // Make sure we start with empty element
            sectionElement.RemoveAll();
            sectionElement.Add(new XAttribute(_keyId, SettingsSectionId));

            // Go thru tab hosts and list the content of each
            foreach (TabBase tab in control._tabs)
            {
               // If ID is null, then this is the "ALL" tab, which we don't save
               if (tab.Id != null)
               {
                  XElement tabElement = new XElement(_keyTab);
                  sectionElement.Add(tabElement);

                  tabElement.Add(new XAttribute(_keyId, tab.Id));

                  // Iterate over groups and save their content
                  foreach (ToolBoxCategory c in tab.Categories)
                  {
                     // We don't save empty categories
                     if (c.Components.Count > 0)
                     {
                        XElement groupElement = new XElement(_keyGroup, new XAttribute(_keyId, c.Name));
                        tabElement.Add(groupElement);

                        // Iterate over and save the component keys
                        foreach (IToolBoxComponent part in c.Components)
                        {
                           // Only save visible component
                           if (part.IsVisible)
                           {
                              // Components are stored by Keyword, which LoadConfig uses to find
                              // them again.
                              groupElement.Add(new XElement(_keyComponent, new XAttribute(_keyId, part.Keyword)));
                           }
                        }
                     }
                  }
               }
            }

            // commit back to settings
            ConfigString = rootElement.ToString();
            // ConfigString is set before CommitChanges so the commit sees the new text.
            CommitChanges();
         }

         /// <summary>
         /// Loads the tabs in the TabHost using the configuration stored in the Settings.
         /// </summary>
         public virtual void LoadConfig(ToolBoxContentControlEx target, ObservableCollection<ToolBoxCategory> allCategories, int configLabel)
         {
            // The active tab's Id is read before the tabs are cleared so the same tab can be
            // selected again.
            string lastActiveTabId = target.ActiveTab?.Id;
            target.ConfigLabel = configLabel;
            ObservableCollectionEx<TabBase> tabs = target.Tabs;
            // Detaching the collection keeps the Clear and the adds below from reaching the bound
            // TabControl one item at a time.
            target.Tabs = null; // This to prevent clear operation from calling change notifications

            if (tabs == null)
            {
               tabs = new ObservableCollectionEx<TabBase>();
            }
            else
            {
               tabs.Clear();
            }

            target.AllCategories = allCategories;

            // Create the "ALL" tab without any categories.
            TabBase allTab = target.Config.Tab_Factory(Localizable.StrAll, null, allCategories);

            // Name = null to let the WPF code know this is the default one to localize.
            allTab.Id = null;
            tabs.Add(allTab);

            // Load the tabs from the configuration if it's defined, by running through all categories and pulling out
            // components from the configuration in order to create the tabs. Note that a component might be in multiple
            // tabs, which is why we create the tabs from the categories, and not the other way around.
            if ((allCategories != null) && allCategories.Any())
            {
               string root = ConfigString;
               if (!string.IsNullOrEmpty(root))
               {
                  Dictionary<string, IToolBoxComponent> lookupByKeyword = null;

                  // We have some content in our settings, so load it.
                  XElement rootElement = XElement.Parse(root);
                  if (rootElement != null)
                  {
                     XElement sectionElement = rootElement.XPathSelectElement("./" + _keyEditor + "[@" + _keyId + "='" + SettingsSectionId + "']");
                     if (sectionElement != null)
                     {
                        // Load our settings from this section.
                        foreach (XElement tabElement in sectionElement.XPathSelectElements("./" + _keyTab))
                        {
                           string tabId = tabElement.GetAttributeValueOrDefault(_keyId, string.Empty);
                           TabBase tab = null;
                           // Tabs without an Id attribute are skipped.
                           if (!string.IsNullOrEmpty(tabId))
                           {
                              // Create the tab first, but the caller/outside-world will be told about the tab only after all components are loaded.
                              // Name = Id so that localization works (ID is not stored to the settings file).
                              tab = target.Config.Tab_Factory(tabId, tabId);

                              // Iterate over groups and load their content
                              foreach (XElement groupElement in tabElement.XPathSelectElements("./" + _keyGroup))
                              {
                                 string groupId = groupElement.GetAttributeValueOrDefault(_keyId, string.Empty);

                                 // Initialize keyword dictionary on a need basis.
                                 if (lookupByKeyword == null)
                                 {
                                    lookupByKeyword = new Dictionary<string, IToolBoxComponent>();
                                    foreach (
                                       IToolBoxComponent cmp in
                                          allCategories.SelectMany(category => category.Components))
                                    {
                                       // Keywords repeated across categories map to the component
                                       // seen last.
                                       lookupByKeyword[cmp.Keyword] = cmp;
                                    }
                                 }

                                 // Create a temp category to be populated, then added to the tab if its components aren't empty.
                                 // Note that we don't pass a collection of components so that the category creates its own.
                                 ToolBoxCategory category = target.Config.Category_Factory(groupId);
                                 ObservableCollectionEx<IToolBoxComponent> matchingComponents = category.Components;

                                 // Iterate over the component keys and load the corresponding components the tab
                                 foreach (XElement componentElement in groupElement.XPathSelectElements("./" + _keyComponent))
                                 {
                                    string componentId = componentElement.GetAttributeValueOrDefault(_keyId, string.Empty);

                                    IToolBoxComponent component;
                                    // Stored keywords with no matching component are skipped.
                                    if (lookupByKeyword.TryGetValue(componentId, out component))
                                    {
                                       matchingComponents.Add(component);
                                    }
                                 }

                                 if (matchingComponents.Count > 0)
                                 {
                                    // This category found a match, so add it to the tab.
                                    tab.Categories.Add(category);
                                 }
                              }

                              // A tab is added even when none of its groups matched, so it can be
                              // empty.
                              tabs.Add(tab);
                           }
                        }
                     }
                  }

               }
            }

            // All tabs are attached in one assignment, giving one change notification.
            target.Tabs = tabs;

            // Select the tab which was already active, or "ALL" if there wasn't an active tab.
            TabBase activeTab = tabs.FirstOrDefault(x => x.Id == lastActiveTabId) ?? tabs.FirstOrDefault();
            target.ActiveTab = activeTab;
         }

         /// <summary>
         /// Represents our native settings as an xml string. The xml format is described at the top of this class.
         /// </summary>
         public abstract string ConfigString { get; set; }

         /// <summary>
         /// Commits the changes to the settings string.
         /// </summary>
         protected abstract void CommitChanges();

         /// <summary>
         /// Creates a new TabBase. Can be overriden to create a subclass of TabBase if needed.
         /// </summary>
         /// <param name="name">The Name of the tab.</param>
         /// <param name="id">The ID of the tab.</param>
         /// <param name="categories">Optional categories if creating a tab from an existing categories.</param>
         /// <returns></returns>
         public virtual TabBase Tab_Factory(string name, string id, ObservableCollection<ToolBoxCategory> categories = null)
         {
            return new TabBase(name, id, categories);
         }


         /// <summary>
         /// Creates a new ToolBoxCategory. Can be overriden to create a subclass of ToolBoxCategory if needed.
         /// </summary>
         /// <param name="name">The Name of the category.</param>
         /// <param name="components">Optional group of IToolBoxComponents if creating a category from existing components.</param>
         /// <param name="referenceCat">Optional Settings Category.</param>
         /// <returns></returns>
         public virtual ToolBoxCategory Category_Factory(string name, IEnumerable<IToolBoxComponent> components = null, Category referenceCat = null)
         {
            // A new collection is made in both cases, so the category never shares the caller's
            // list.
            return new ToolBoxCategory(name, components == null ? new ObservableCollectionEx<IToolBoxComponent>() : new ObservableCollectionEx<IToolBoxComponent>(components));
         }

         /// <summary>
         /// Shows the configuration UI, which allows users to customize the selection of components shown in each tab.
         /// </summary>
         public virtual bool RunConfigUI(ToolBoxContentControlEx target, FrameworkElement placement)
         {
            ToolBoxContentControlSettingsEx dlg = new ToolBoxContentControlSettingsEx(target);
            dlg.CustomPanel = null;
            bool? showResult = MPSingletons.MainWindow.ShowChildDialog(placement, dlg, true, WindowLocation.BelowWindow);
            dlg.Activate();
            // Both the dialog result and the show result must be true for the caller to save.
            return dlg.DialogResult == true && showResult == true;
         }
      }

      /// <summary>
      /// This content selector allows for the injection of an inner selector, or a root selector, followed
      /// by selecting the category template if the item is a category. Default behavior is to not use the
      /// parent selector; components get TemplateComponent and categories get TemplateCategory.
      /// </summary>
      public class DefaultContentSelector : DataTemplateSelector
      {
         /// <summary>
         /// Allows the injection of a parent data template selector, which acts as a data
         /// template selector over this selector's items.
         /// </summary>
         public DataTemplateSelector ParentSelector { get; set; }

         /// <summary>
         /// Returns the DataTemplate to use for components.
         /// </summary>
         public DataTemplate TemplateComponent { get; set; }

         /// <summary>
         /// Returns the DataTemplate to use for category headers.
         /// </summary>
         public DataTemplate TemplateCategory { get; set; }

         /// <summary>
         /// Returns the component or category template for the specified item.
         /// </summary>
         /// <param name="item"></param>
         /// <param name="container"></param>
         /// <returns></returns>
         public override DataTemplate SelectTemplate(object item, DependencyObject container)
         {
            // A parent selector's template wins; a null from it falls back to the built-in choice.
            if (ParentSelector != null)
            {
               DataTemplate template = ParentSelector.SelectTemplate(item, container);
               if (template != null)
               {
                  return template;
               }
            }

            if (item is IToolBoxComponent)
            {
               return TemplateComponent;
            }
            else if (item is ToolBoxCategory)
            {
               return TemplateCategory;
            }

            // Items that are neither a component nor a category get no template from here.
            return null;

         }
      }

      /// <summary>
      /// A tab used for displaying the tool box content control in the UI.
      /// </summary>
      public class TabBase : IToolBoxItem, INamed
      {
         private ObservableCollection<ToolBoxCategory> _categories;

         /// <summary>
         /// Required by INamed for DisplayString binding.
         /// </summary>
         public string Name { get; set; }

         /// <summary>
         /// Required by INamed for DisplayString binding; not used.
         /// </summary>
         public ResourceKey IconKey { get; }

         /// <summary>
         /// String Id used to track which tab is selected (view model mode).
         /// </summary>
         public string Id { get; set; }

         /// <summary>
         /// An observable collection of tool box categories, which are pure categories to be displayed in the tool box
         /// and correspond with the Tabs.
         /// </summary>
         public ObservableCollection<ToolBoxCategory> Categories
         {
            get { return _categories; }
         }

         /// <summary>
         /// Constructor.
         /// </summary>
         /// <param name="name">Name of the tab.</param>
         /// <param name="id">Id of the tab.</param>
         /// <param name="categories">Optional categories to add.</param>
         public TabBase(string name, string id, ObservableCollection<ToolBoxCategory> categories)
         {
            this.Name = name;
            this.Id = id;
            // A given collection is used as is, not copied, so the first tab and AllCategories
            // share one list.
            _categories = categories ?? new ObservableCollectionEx<ToolBoxCategory>();
         }

         /// <summary>
         /// Constructor.
         /// </summary>
         /// <param name="name">Name of the tab.</param>
         /// <param name="id">Id of the tab.</param>
         /// <param name="categories">Optional categories to add.</param>
         public TabBase(string name, string id, IEnumerable<ToolBoxCategory> categories)
            : this(name, id, new ObservableCollectionEx<ToolBoxCategory>(categories))
         {
         }

         internal IToolBoxComponent SelectedComponent()
         {
            foreach (ToolBoxCategory category in this.Categories)
            {
               // Categories with a null component list are skipped.
               if (category.Components != null)
               {
                  // The first selected component in category order is returned.
                  IToolBoxComponent component = category.Components.FirstOrDefault(x => x.IsSelected);
                  if (component != null)
                  {
                     return component;
                  }
               }
            }

            return null;
         }
      }

      #endregion
   }
}
