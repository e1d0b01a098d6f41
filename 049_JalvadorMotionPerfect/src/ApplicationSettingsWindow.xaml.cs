/*
 * Builds a settings dialog from a list of page types, placing each page in a tree by its
 * slash-separated path and showing the selected page in a content holder. Apply, reload and reset
 * all go through one pre-order walk over the tree that calls the matching method on every page,
 * followed by global settings saves and cross-domain propagation. A restart flag is recomputed
 * from the pages whenever one reports a restart change, and OK asks before applying and
 * restarting. Closing reloads unapplied edits unless OK succeeded. A quick-find pass collects
 * results from searchable pages into a bold-highlighted list, and choosing a result opens its page
 * and draws a border adorner around matching text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

using Jalvador.SharedLibrary;
using Jalvador.Themes;

using Jalvador.Lib3D;

namespace Jalvador.MotionPerfect
{
  public partial class ApplicationSettingsWindow : TWindow, INotifyPropertyChanged, IQuickFindTarget, IHelp
  {
    #region Construction
    public ApplicationSettingsWindow()
    {
      InitializeComponent();
      AddPages();
      // Runs for every close path: Cancel, the window's close button, and the Close call after a
      // successful OK, which clears _needReload so the applied values are not reloaded.
      Closed += (o, e) =>
      {
        if (_needReload)  
          ReloadSettings();

        // save Last Page type opened
        if (__treeView.SelectedItem is TreeViewItem && (__treeView.SelectedItem as TreeViewItem).DataContext is ISettingsPage)
        {
          // Stored so that SelectPage(null) can reopen the same page the next time the dialog is
          // shown.
          MotionPerfect.Properties.ApplicationSettings.Default.LastPageTypeName = (__treeView.SelectedItem as TreeViewItem).DataContext.GetType().FullName;
          MotionPerfect.Properties.ApplicationSettings.Default.Save();
        }

        // Detaches the handler added in AddPage so the pages no longer call into this closed
        // window, then lets each page run its own close logic.
        ApplyValuesRecursive(__treeView.Items, settings =>
        {
          if (settings is INotifyPropertyChanged)
            (settings as INotifyPropertyChanged).PropertyChanged -= OnPagePropertyChanged;
          settings.OnSettingsClosed();
        });
      };
    }

    void AddPages()
    {
      // Call order sets the order of new tree nodes; a later page whose path matches an existing
      // node joins that node instead of adding a new one.
      AddPage(typeof(PageSettingsGeneral_Miscellaneous));
      AddPage(typeof(PageSettingsGeneral_RefreshRates));
      AddPage(typeof(PageSettingsGeneral_Startup));

      AddPage(typeof(PageSettingsEditor_General));
      AddPage(typeof(PageSettingsEditor_FontAndColours));
      AddPage(typeof(PageSettingsEditor_Formatting));

      AddPage(typeof(PageSettings_Language));
      AddPage(typeof(PageSettings_Project));
      AddPage(typeof(PageSettings_Diagnostics));
      AddPage(typeof(PageSettings_AxisParameters));
      AddPage(typeof(PageSettings_Terminal));
      AddPage(typeof(PageSettings_PlugInsConfig));
      
      //always display 3d settings page
      AddPage(typeof(PageSettings3DRepresentation));
      
      // To Hide under alt
      if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
      {
        // Added only when Alt is held while the window is being constructed, and never added
        // otherwise.
        AddPage(typeof(PageSettings_IntelligentDrives));
      }
     
      // hook up the Plug-Ins settings pages
      foreach (PlugInsManager.PlugInInfo pii in AppSolution.PlugInsManager)
      {
        // Each plug-in has its own try, so one failing plug-in is logged and reported while the
        // remaining plug-ins still add their pages.
        try
        {
          // Plug-ins whose action is Install, or that have no instance, contribute no pages.
          if (pii.Action != PlugInsManager.InstallAction.Install && pii.Instance != null)
          {
            foreach (var t in pii.Instance.SettingsPageTypes)
            {
              AddPage(t);
            }
          }
        }
        catch (Exception e)
        {
          Logger.LogMessage(LogMessageType.Error, e.Message, e);
          MPErrorReport.ReportError(this, string.Format(LocalResources.StringTable.StrOptionsPageFor_CanNotBeCreated, pii.FriendlyName), e);
        }
      }
    }

    void AddPage(Type pageType)
    {
      // Null types and types that do not implement ISettingsPage are ignored silently; Activator
      // needs a public parameterless constructor on the others.
      if (pageType != null && pageType.GetInterfaces().Contains(typeof(ISettingsPage)))
      {
        ISettingsPage page = Activator.CreateInstance(pageType) as ISettingsPage;
        // A page with an empty TreePath is created but not shown in the tree and not subscribed
        // to.
        if (!string.IsNullOrEmpty(page.TreePath))
        {
          // For example "General/Startup" finds or creates a "General" node at the root, then a
          // "Startup" node under it, and the page becomes the DataContext of that last node.
          string[] names = page.TreePath.Split('\\', '/');
          ItemCollection treeItems = __treeView.Items;
          TreeViewItem treeItem = null;

          foreach (string treeItemName in names)
          {
            treeItem = treeItems.Cast<TreeViewItem>().FirstOrDefault(tvi_ => tvi_.Header as string == treeItemName);
            if (treeItem == null)
            {
              treeItem = new TreeViewItem();
              treeItem.Header = treeItemName;
              treeItems.Add(treeItem);
            }
            treeItems = treeItem.Items;
          }

          // If two pages share a path, the later one replaces the earlier one on this node.
          treeItem.DataContext = page;

          if (page is INotifyPropertyChanged)
            (page as INotifyPropertyChanged).PropertyChanged += OnPagePropertyChanged;
        }
      }
    }

    void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Any other property change on a page is ignored here.
      if (e.PropertyName == nameof(ISettingsPage.NeedsRestart))
      {
        UpdateNeedsRestartProperty();
      }
    }

    #endregion

    #region Properties
    public static string TitleMotionPerfectOptions => string.Format(LocalResources.StringTable.TitleMotionPerfectV_0_Options, MPApplication.ProductVersionMajorMinorString);

    // Help system
    public string HelpKeyword
    {
      get
      {   // Get Keyword from the selected page if "IHelp" is implemented.
        // __contentHolder.DataContext holds the selected TreeViewItem, not the page; the page is
        // that item's DataContext.
        if (__contentHolder != null)
        {   // Get the Content-page and is it an TreeViewItem 
          TreeViewItem tvi = __contentHolder.DataContext as TreeViewItem;
          if (tvi != null && tvi != null)
          {   // Get the Data Context and 
            ISettingsPage contentPage = tvi.DataContext as ISettingsPage;
            if (contentPage != null && contentPage != null)
            {   //If it implements IHelp the return the HelpKeyword
              return contentPage.HelpKeyword;
            }
          }
        }
        // Used when nothing is selected or the selected item has no page.
        return "MotionPerfect/Options"; // Default
      }
    }

    bool _needsRestart;
    public bool NeedsRestart
    {
      get { return _needsRestart; }
      // Raises PropertyChanged only when the value really changes.
      private set { if (_needsRestart != value) { _needsRestart = value; NotifyPropertyChanged(nameof(NeedsRestart)); } }
    }

    void UpdateNeedsRestartProperty()
    {
      bool _needsRestartLocal = false;

      // The loop stops at the first branch that reports a restart, so the result is true when any
      // page in the tree needs one.
      foreach (TreeViewItem treeViewItem in __treeView.Items)
      {
        _needsRestartLocal = _needsRestartLocal || CheckNeedsRestartRecursive(treeViewItem);

        if (_needsRestartLocal)
          break;
      }

      NeedsRestart = _needsRestartLocal;
    }

    bool CheckNeedsRestartRecursive(TreeViewItem tvi)
    {
      if (tvi == null) return false;

      ISettingsPage settings = tvi.DataContext as ISettingsPage;

      if (settings != null && settings.NeedsRestart)
        return true;
      // Pages on inner nodes are checked before their child nodes.
      foreach (TreeViewItem subItem in tvi.Items)
      {
        if (CheckNeedsRestartRecursive(subItem))
          return true;
      }
      return false;
    }
    #endregion


    // true until we have handled Ok/Apply. We need to reload until then or we get side effects.
    bool _needReload = true;

    /// <summary>
    /// Replaced as a whole by QuickFind on each search, through the FoundedMatches setter.
    /// </summary>
    ObservableCollectionEx<SearchResult> _foundedMatches = new ObservableCollectionEx<SearchResult>();
    private List<AdornerContainer> adorner = new();

    public event PropertyChangedEventHandler PropertyChanged;
    void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #region Event handlers
    void ButtonOk_Click(object sender, RoutedEventArgs e)
    {
      // Recomputed first so the question below reflects the current page state.
      UpdateNeedsRestartProperty();

      // If a restart is needed and the user does not confirm, nothing is applied and the dialog
      // stays open.
      if (NeedsRestart && (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, LocalResources.StringTable.StrApplyAndRestart, LocalResources.StringTable.StrSoftwareWillBeRestartedToApplySettings, Pelrorix.Windows.Controls.TaskDialogButton.OKCancel, Pelrorix.Windows.Controls.TaskDialogResult.OK) != Pelrorix.Windows.Controls.TaskDialogResult.OK))
        return;

      if (ApplySettings())
      {
        // Cleared before Close so the Closed handler does not reload the values that were just
        // saved.
        _needReload = false;
        Close();

        if (NeedsRestart)
        {
          // Requested after the window closes; the current process id is passed as the /parent
          // argument.
          Solution.Instance.RequestRestart("/parent=" + Process.GetCurrentProcess().Id.ToString());
        }
      }
    }

    void ButtonApply_Click(object sender, RoutedEventArgs e)
    {
      ApplySettings();
    }

    void ButtonUndo_Click(object sender, RoutedEventArgs e)
    {
      ReloadSettings();
    }

    void ButtonReset_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new Pelrorix.Windows.Controls.TaskDialog();
      MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Question);
      dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
      dialog.TaskDialogWindow.ShowInTaskbar = false;
      dialog.Header = LocalResources.StringTable.MsgResetSettingsToDefaults;
      dialog.ParentWindowHandle = new WindowInteropHelper(this).Handle;
      dialog.TaskDialogButton = Pelrorix.Windows.Controls.TaskDialogButton.OKCancel;

      // Only a Yes answer resets; No, the default, or closing the dialog leaves the settings
      // unchanged.
      if (Pelrorix.Windows.Controls.TaskDialogResult.Yes == MPMessageBox.Show(MPMessageBox.Outlook.Question, this, LocalResources.StringTable.MsgResetSettingsToDefaults, LocalResources.StringTable.AskResetAllSettings, Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.No))
        ResetSettings();
    }

    void ButtonCancel_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
    #endregion

    bool ApplySettings()
    {
      // Set inside the page loop so the catch below can show the page whose SaveValues threw.
      string failedPage = null;

      try
      {
        ApplyValuesRecursive(__treeView.Items, settings =>
        {
          try
          {
            settings.SaveValues();
          }
          catch
          {
            // Rethrowing stops the walk at the first failing page, so pages after it in tree order
            // are not saved.
            failedPage = settings.GetType().FullName;
            throw;
          }
        });

        //This is necessary in order to apply the changes in the window
        MotionPerfect.Properties.Settings.Default.Save();
        // These stores are saved only after every page saved without error.
        SharedLibrary.SharedLib_SettingsProxy.Default.SharedLibSettings_Save();
        Jalvador.SharedLibrary.TextEditing.EditorColorScheme.Instance.SaveScheme();
        Jalvador.SharedLibrary.SharedLib_SettingsProxy.Default.EditorSettings_Save();

        Solution.PropagateSettingsChangesCrossDomains<System.Configuration.ApplicationSettingsBase>();

        return true;
      }
      catch (Exception exc)
      {
        // If the failure came from the saves after the page loop, failedPage is still null and
        // SelectPage falls back to the last or default page.
        SelectPage(failedPage);
        MPErrorReport.ReportError(this, LocalResources.StringTable.StrErrorSavingApplicationSettings, exc);
        return false;
      }
    }

    void ReloadSettings()
    {
      // The global stores are reloaded before the pages, so each page reads the stored values
      // again.
      MotionPerfect.Properties.Settings.Default.Reload();
      SharedLibrary.SharedLib_SettingsProxy.Default.SharedLibSettings_Reload();
      ApplyValuesRecursive(__treeView.Items, settings =>
      {
        settings.ReloadValues();
      });

      UpdateNeedsRestartProperty();
    }

    void ResetSettings()
    {
      // The skin is kept across the reset: it is read before Reset and written back afterwards.
      string skinId = MotionPerfect.Properties.Settings.Default.SkinId;
     
      MotionPerfect.Properties.Settings.Default.Reset();

      MotionPerfect.Properties.Settings.Default.SkinId = skinId;

      SharedLibrary.SharedLib_SettingsProxy.Default.SharedLibSettings_Reset();

      SharedLibrary.SharedLib_SettingsProxy.Default.EditorSettings_Reset();

      // Pages reset after the global stores, so their defaults are applied on top of the reset
      // stores.
      ApplyValuesRecursive(__treeView.Items, settings =>
      {
        settings.ResetValues();
      });

      Solution.PropagateSettingsChangesCrossDomains<System.Configuration.ApplicationSettingsBase>();

      UpdateNeedsRestartProperty();
    }

    /// <summary>
    /// Pre-order walk: each item's page, if it has one, is handled before the pages of its child
    /// items, at any depth.
    /// </summary>
    static void ApplyValuesRecursive(System.Collections.IEnumerable collection, Action<ISettingsPage> action)
    {
      foreach (TreeViewItem tvi in collection.Cast<TreeViewItem>())
      {
        if ((tvi.DataContext as ISettingsPage) is ISettingsPage settings)
          action(settings);

        ApplyValuesRecursive(tvi.Items, action);
      }
    }

    void Treeitem_SelectedHandler(object sender, RoutedEventArgs e)
    {
      // Selecting a node that has no page shows the first page found by going down through first
      // children.
      SelectItemOrFirstChild(sender as TreeViewItem);
      // Marked handled so the bubbling Selected event does not reach ancestor TreeViewItems and
      // switch the content to one of them.
      e.Handled = true;
    }

    void SelectItemOrFirstChild(TreeViewItem tvi)
    {
      while (tvi != null)
      {
        ISettingsPage settings = tvi.DataContext as ISettingsPage;

        if (settings != null)
        {
          // The page is already shown, so it is not activated a second time.
          if (__contentHolder.DataContext == tvi)
            break;

          __contentHolder.DataContext = tvi;
          settings.OnPageActivate();
          return;
        }

        TreeViewItem next = null;

        foreach (object item in tvi.Items)
        {
          if (item is TreeViewItem)
          {
            next = item as TreeViewItem;
            break;
          }
        }

        // Follows the first TreeViewItem child; the loop ends on a node with a page, or with null
        // when a branch has no child left.
        tvi = next;
      }
    }

    /// <summary>
    /// With null, the stored last page is tried, then the first General page; an empty or unknown
    /// name also ends at that first page.
    /// </summary>
    public void SelectPage(string pageTypeName)
    {
      // if pageTypeName is not specified then select the last 
      // selected page
      if (pageTypeName == null) 
        pageTypeName = MotionPerfect.Properties.ApplicationSettings.Default.LastPageTypeName;
      // if last selected page does not exist then select first page
      if (pageTypeName == null)
        pageTypeName = typeof(PageSettingsGeneral_Miscellaneous).FullName;

      if (!string.IsNullOrEmpty(pageTypeName)) // select page by FullName
      {
        if (SelectPage(__treeView.Items, pageTypeName))
          return;
      }

      SelectPage(__treeView.Items, typeof(PageSettingsGeneral_Miscellaneous).FullName);
    }

    /// <summary>
    /// Items that have a page are compared by full type name only; just items without a page are
    /// searched further down.
    /// </summary>
    bool SelectPage(ItemCollection items, string pageTypeName)
    {
      foreach (TreeViewItem tvi in items)
      {
        ISettingsPage settings = tvi.DataContext as ISettingsPage;

        if (settings != null)
        {
          if (settings.GetType().FullName == pageTypeName)
          {
            // Selecting the item raises its Selected event, which leads to
            // Treeitem_SelectedHandler and shows the page.
            tvi.IsSelected = true;
            tvi.BringIntoView();
            return true;
          }
        }
        else if (SelectPage(tvi.Items, pageTypeName))
          return true;
      }
      return false;
    }

    #region Search Settings

    #region Properties
    public ObservableCollectionEx<SearchResult> FoundedMatches
    {
      get => _foundedMatches;
      set
      {
        if (_foundedMatches != value)
        {
          _foundedMatches = value;
          NotifyPropertyChanged();
        }
      }
    }

    bool _isListBoxVisible;
    public bool IsListBoxVisible
    {
      get => _isListBoxVisible;
      set
      {
        if (_isListBoxVisible != value)
        {
          _isListBoxVisible = value;
          NotifyPropertyChanged();
        }
      }
    }
    #endregion

    /// <summary>
    /// Size in pixels of the border's reach past the text: used as a negative margin and added on
    /// each side in MeasureOverride.
    /// </summary>
    private const int measureOfAdorner = 5;

    #region IQuickFindTarget implementation
    public void QuickFind(IFindReplaceTextParams p)
    {
      // A null parameter hides the result list; SearchIntoPages then adds nothing, so
      // FoundedMatches becomes empty.
      IsListBoxVisible = p is not null;
      // Borders from an earlier search or selection are removed before the new results are built.
      foreach (var textBlock in __applicationSettingsContent.FindVisualChildrenByType<TextBlock>()) 
      {
        RemoveAdornerLayer(textBlock);
      }
      
      var searchResults = new List<SearchResult>();
      SearchIntoPages(p, __treeView.Items, searchResults);

      // Null results and results with no match text are dropped.
      FoundedMatches = searchResults
        .Where(searchResult => searchResult != null && searchResult.FoundedMatch != null)
        .ToObservableCollectionEx();

      // Deferred to ApplicationIdle so the list box has built the TextBlocks for the new results
      // before they are highlighted.
      Dispatcher.BeginInvoke(
        new Action(() =>
        {
          string searchString = p?.SearchString;
          if (IsListBoxVisible && !string.IsNullOrEmpty(searchString))
          {
            foreach (var textBlock in __listBoxResults.FindVisualChildrenByType<TextBlock>())
            {
              SetTextBlockWithHighLightText(textBlock, searchString);
            }
          }
        }),
      priority: DispatcherPriority.ApplicationIdle);
    }

    public void ItemSelected(SearchResult item)
    {
      // FoundedMatch must contain the path separator; the part after the first separator is the
      // text to find on the page.
      var splitResult = item.FoundedMatch.Split(new string[] { PageSettingsBase.SearchSettingsPathSeperator }, StringSplitOptions.None);
      string selectedMatch = splitResult[1];
      int selectedMatchIndex = item.FoundMatchIndex;

      foreach (var textBlock in __applicationSettingsContent.FindVisualChildrenByType<TextBlock>())
      {
        RemoveAdornerLayer(textBlock);
      }

      // Location is passed as a page type full name, so an unknown name opens the last or default
      // page.
      SelectPage(item.Location);

      Dispatcher.BeginInvoke(
        new Action(() =>
        {
          // Runs at ApplicationIdle so the newly selected page has built its TextBlocks before
          // they are matched.
          AddAdornerToSelectedMatch(selectedMatch, selectedMatchIndex);
        }),
      priority: DispatcherPriority.ApplicationIdle);
    }
    #endregion

    private void SearchIntoPages(IFindReplaceTextParams p, ItemCollection items, List<SearchResult> paths)
    {
      if (p is null)
        return;

      foreach (TreeViewItem treeViewItem in items)
      {
        // Only pages that implement ISearchProvider add results; child items are always searched,
        // in the same pre-order as the tree.
        if ((treeViewItem.DataContext as ISearchProvider) is ISearchProvider searchProvider)
        {
          paths.AddRange(searchProvider.Search(p));
        }
        SearchIntoPages(p, treeViewItem.Items, paths);
      }
    }

    private void OnListScrollBoxScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      // Scrolling can show TextBlocks that were not highlighted yet, so highlighting is run again
      // with the current filter once the UI is idle.
      Dispatcher.BeginInvoke(
        new Action(() =>
        {
          string filter = __quickInPlaceFind.CurrentFilter?.SearchString;
          if (IsListBoxVisible && !string.IsNullOrEmpty(filter))
          {
            foreach (var textBlock in __listBoxResults.FindVisualChildrenByType<TextBlock>())
            {
              SetTextBlockWithHighLightText(textBlock, filter);
            }
          }
        }),
      priority: DispatcherPriority.ApplicationIdle);
    }

    private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Selection changes that only remove items are ignored.
      if (e.AddedItems.Count < 1)
      {
        return;
      }

      SearchResult item = e.AddedItems[0] as SearchResult;

      ItemSelected(item);
    }

    private void SetTextBlockWithHighLightText(TextBlock textBlock, string wordToHighlight)
    {
      // test if the inliner exist, if not we can simple use text blocks text
      string text = string.IsNullOrEmpty(textBlock.Text) ? string.Join("", textBlock.Inlines.Where(inl => inl is Run).Select(inl => ((Run)inl).Text)) : textBlock.Text;

      if (string.IsNullOrEmpty(text) || (text == LocalResources.StringTable.StrNoItemsToDisplay))
      {
        return;
      }
      string txt = text;
      // The split is case-insensitive, and the piece lengths are used to cut the original text, so
      // upper-casing must keep the length of each character run.
      string[] splited = text.ToUpper().Split(new string[] { wordToHighlight.ToUpper() }, StringSplitOptions.None);

      // Fewer than two pieces means the word does not occur, so the TextBlock is left as it is.
      if (splited.Count() < 2)//if not found
      {
        return;
      }

      textBlock.Text = string.Empty;
      textBlock.Inlines.Clear();
      int curPos = 0;
      // Example: "Refresh rate" with "rate" splits into ["REFRESH ", ""], giving a plain Run
      // "Refresh " and then a bold "rate"; the empty last piece adds nothing.
      for (int i = 0; i < splited.Length; i++)
      {
        if (!string.IsNullOrEmpty(splited[i]))
        {
          Run firstRun = new Run(txt.Substring(curPos, splited[i].Length));
          textBlock.Inlines.Add(firstRun);
          curPos += splited[i].Length;
        }

        // A bold match sits between each pair of pieces, never after the last one.
        if (i < splited.Length - 1)
        {
          Run boldRun = new Run(txt.Substring(curPos, wordToHighlight.Length));
          textBlock.Inlines.Add(new Bold(boldRun));
          curPos += wordToHighlight.Length;
        }
      }
    }

    private void AddAdornerToSelectedMatch(string selectedMatch, int selectedMatchIndex)
    {
      var visualChildrenByType = __applicationSettingsContent.FindVisualChildrenByType<TextBlock>();
      foreach (var textBlock in visualChildrenByType)
      {
        RemoveAdornerLayer(textBlock);
      }

      // Null match text only clears the borders.
      if (selectedMatch is null)
      {
        return;
      }

      // A TextBlock matches when its Text or its joined Run texts equal the match text, ignoring
      // case; hidden TextBlocks are skipped.
      var results = visualChildrenByType
        .Where(textBlock => textBlock != null
          && textBlock.Visibility == Visibility.Visible
          && (textBlock.Text.ToUpper() == selectedMatch.ToUpper()
            || string.Join("", textBlock.Inlines.Where(inl => inl is Run).Select(inl => ((Run)inl).Text)).ToUpper() == selectedMatch.ToUpper()));

      // Counts matching TextBlocks in visual order, so selectedMatchIndex picks which of several
      // equal texts is scrolled to.
      int i = 0;

      foreach (var textBlock in results)
      {
        var adornerLayer = AdornerLayer.GetAdornerLayer(textBlock);

        adornerLayer.Add(new AdornerContainer(textBlock)
        {
          // Add the border    
          Child = new Border
          {
            BorderThickness = new Thickness(4),
            BorderBrush = new SolidColorBrush(new Color
            {
              R = 0,
              G = 125,
              B = 255,
              A = 186
            }),
            IsHitTestVisible = false

          },
          Margin = new Thickness(-measureOfAdorner), //the border will remain higher than the matching
        });

        // Only the indexed match is scrolled, and only when it sits inside a ScrollViewer; the
        // other matches get a border without scrolling.
        if (textBlock.FindVisualParent<ScrollViewer>() is not null && i == selectedMatchIndex)
        {
          textBlock.BringIntoView();
        }

        i++;
      }
    }

    private void RemoveAdornerLayer(TextBlock textBlock)
    {
      // remove the border
      var adornerLayer = AdornerLayer.GetAdornerLayer(textBlock);
      if (adornerLayer is not null)
      {
        Adorner[] adornerArrayVisible = adornerLayer.GetAdorners(textBlock);
        if (adornerArrayVisible is not null && adornerArrayVisible.Count() > 0)
        {
          // Only the first adorner on the TextBlock is removed, which matches adding one border
          // per TextBlock in each pass.
          adornerLayer.Remove(adornerArrayVisible[0]);
        }
      }
    }


    /// <summary>
    /// Adorner that hosts one child element, sized to the adorned element plus measureOfAdorner on
    /// each side.
    /// </summary>
    internal class AdornerContainer : Adorner
    {
      public AdornerContainer(UIElement adornedElement) : base(adornedElement)
      {
      }

      #region Overrides
      /// <summary>
      /// Always reports one child; GetVisualChild passes to the base class when Child is null.
      /// </summary>
      protected override int VisualChildrenCount => 1;

      protected override Visual GetVisualChild(int index)
      {
        if (index == 0 && Child is not null)
          return Child;
        else
          return base.GetVisualChild(index);
      }

      protected override Size MeasureOverride(Size constraint)
      {
        // When the adorned element is clipped by layout, the clip bounds are used so the border
        // fits the visible part.
        var clip = System.Windows.Controls.Primitives.LayoutInformation.GetLayoutClip(AdornedElement as FrameworkElement);

        Size adornedSize;
        var actualAdornedSize = (AdornedElement as FrameworkElement);

        if (clip is not null)
        {
          var bound = clip.Bounds;
          adornedSize = new Size((bound as Rect?).Value.Width, (bound as Rect?).Value.Height);
        }
        else
        {
          adornedSize = new Size(actualAdornedSize.ActualWidth, actualAdornedSize.ActualHeight);
        }

        // Example: a 100 by 20 TextBlock measures as 110 by 30, 5 pixels larger on each side.
        return new Size(adornedSize.Width + (measureOfAdorner * 2), adornedSize.Height + (measureOfAdorner * 2));
      }

      protected override Size ArrangeOverride(Size finalSize)
      {
        if (Child is not null)
        {
          // The child fills the whole arranged area, so the border follows the enlarged size.
          Child.Arrange(new Rect(finalSize));
        }

        return finalSize;
      }
      #endregion

      #region Properties
      private UIElement child;
      public UIElement Child
      {
        get
        {
          return child;
        }
        set
        {
          // Registers the element as a visual child so it is rendered; setting Child again does
          // not remove the earlier element.
          AddVisualChild(value);

          child = value;
        }
      }
      #endregion Properties
    }

    #endregion

    private void __This_Activated(object sender, EventArgs e)
    {
      // When the window is activated again, the page shown is told it is active once more.
      if (__contentHolder.DataContext is TreeViewItem tvi)
        if (tvi.DataContext is ISettingsPage page)
          page.OnPageActivate();
    }
  }
}
