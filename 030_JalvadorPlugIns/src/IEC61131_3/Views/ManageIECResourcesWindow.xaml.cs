/*
 * Sets up the window over a caller-supplied collection of toolbox categories and keeps the
 * category and component checkboxes in step. Checking a category sets all its components to match;
 * checking a component activates its category, and clearing the last selected component
 * deactivates it. A guard flag stops the second rule from re-triggering the first. The constructor
 * selects everything, and the lookup helpers here also serve the XML import.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.Known;
using Jalvador.SharedLibrary.ToolBox;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views {

  public partial class ManageIECResourcesWindow : TWindow, INotifyPropertyChanged, IHelp {
    private System.Collections.IEnumerable _collection;

    #region IHelp Members
    public string HelpKeyword {
      get {
        return $"IEC/{Jalvador.SharedLibrary.Known.IECHelpKeyword.GeneralIECTopic}";
      }
    }
    #endregion

    #region Constructor

    /// <summary>
    /// The collection becomes Categories, and only its ToolBoxCategory items take part in
    /// selection. DataContext is set to this window so the XAML bindings reach its properties.
    /// </summary>
    public ManageIECResourcesWindow(System.Collections.IEnumerable collection) {
      _collection = collection;

      this.DataContext = this;
      InitializeComponent();

      // The window starts with every category active and every component selected.
      OnSelectAll(null, null);
    }
    #endregion

    #region event handlers

    /// <summary>
    /// Set only while UpdateParent changes a category's IsActive. OnCategoryChecked then ignores
    /// that change instead of pushing it down to all components.
    /// </summary>
    private bool _isManuallySelectingParent; // = false
    /// <summary>
    /// Handles a category checkbox by copying the category's IsActive to every component in it, so
    /// checking a category selects all its blocks and unchecking clears them.
    /// </summary>
    private void OnCategoryChecked(object sender, RoutedEventArgs e) {
      if (_isManuallySelectingParent) {
        return;
      }

      FrameworkElement fwe = sender as FrameworkElement;
      if (fwe == null) {
        return;
      }
      ToolBoxCategory category = fwe.DataContext as ToolBoxCategory;
      if (category == null) {
        return;
      }
      foreach (IToolBoxComponent component in category.Components) {
        component.IsSelected = category.IsActive;
      }
    }

    #region auxiliars for checkbox handling
    /// <summary>
    /// Returns the first category containing the component, or null; for a component outside all
    /// categories, UpdateParent does nothing.
    /// </summary>
    private ToolBoxCategory FindCategoryOf(IToolBoxComponent c) {
      foreach (ToolBoxCategory category in Categories.OfType<ToolBoxCategory>()) {
        if (category.Components.Contains(c)) {
          return category;
        }
      }
      return null;
    }
    /// <summary>
    /// Category names match case-insensitively, and the first match wins.
    /// </summary>
    private ToolBoxCategory FindCategory(string libName) {
      foreach (ToolBoxCategory category in Categories.OfType<ToolBoxCategory>()) {
        if (string.Compare(category.Name, libName, true) == 0) {
          return category;
        }
      }
      return null;
    }
    private IToolBoxComponent FindComponent(string name, ToolBoxCategory category) {
      foreach (IToolBoxComponent comp in category.Components) {
        if (string.Compare(comp.Name, name, true) == 0) {
          return comp;
        }
      }
      return null;
    }

    /// <summary>
    /// With a library name, searches only that category and returns null if the category is
    /// missing. Without one, searches all categories in order and returns the first
    /// case-insensitive match, so equal names in two libraries resolve to the earlier one.
    /// </summary>
    private IToolBoxComponent FindComponent(string name, string libName) {
      if (!string.IsNullOrEmpty(libName)) {
        ToolBoxCategory cat = FindCategory(libName);
        if (cat != null) {
          foreach (IToolBoxComponent comp in cat.Components) {
            if (string.Compare(comp.Name, name, true) == 0) {
              return comp;
            }
          }
        }
      } else {
        foreach (ToolBoxCategory category in Categories.OfType<ToolBoxCategory>()) {
          foreach (IToolBoxComponent component in category.Components) {
            if (string.Compare(component.Name, name, true) == 0) {
              return component;
            }
          }
        }
      }

      return null;
    }

    #endregion
    /// <summary>
    /// Selecting a component always activates its category. Deselecting deactivates the category
    /// only when none of its components stays selected; for example, clearing ADD in a category
    /// where MUL is still selected leaves the category active.
    /// </summary>
    void UpdateParent(IToolBoxComponent c) {
      ToolBoxCategory category = this.FindCategoryOf(c);
      if (category == null) {
        return;
      }
      if (c.IsSelected) {
        _isManuallySelectingParent = true;
        category.IsActive = true;
        _isManuallySelectingParent = false;
      } else {
        bool deselectCategory = true;
        foreach (IToolBoxComponent component in category.Components) {
          if (component.IsSelected) {
            deselectCategory = false;
            break;
          }
        }
        if (deselectCategory) {
          _isManuallySelectingParent = true;
          category.IsActive = false;
          _isManuallySelectingParent = false;
        }
      }
    }

    private void OnItemChecked(object sender, RoutedEventArgs e) {
      FrameworkElement fwe = sender as FrameworkElement;
      if (fwe == null) {
        return;
      }
      IToolBoxComponent component = fwe.DataContext as IToolBoxComponent;
      if (component == null) {
        return;
      }
      UpdateParent(component);
    }

    private void OnSelectAll(object sender, RoutedEventArgs e) {
      foreach (ToolBoxCategory category in Categories.OfType<ToolBoxCategory>()) {
        category.IsActive = true;
        foreach (IToolBoxComponent component in category.Components) {
          component.IsSelected = true;
        }
      }
    }

    private void OnDeselectAll(object sender, RoutedEventArgs e) {
      foreach (ToolBoxCategory category in Categories.OfType<ToolBoxCategory>()) {
        foreach (IToolBoxComponent component in category.Components) {
          component.IsSelected = false;
        }
        category.IsActive = false;
      }
    }
    #endregion
    #region Properties

    /// <summary>
    /// Read-only view of the collection passed to the constructor.
    /// </summary>
    public System.Collections.IEnumerable Categories {
      get { return _collection; }
    }

    /// <summary>
    /// Each setter below raises PropertyChanged only when the value actually changes, so assigning
    /// the same path or text again notifies no binding.
    /// </summary>
    string _functionBlocksInput;
    public string FunctionBlocksInput {
      get { return _functionBlocksInput; }
      set {
        if (value != _functionBlocksInput) {
          _functionBlocksInput = value;
          NotifyPropertyChanged(nameof(FunctionBlocksInput));
        }
      }
    }
    string _functionBlocksOutput;
    public string FunctionBlocksOutput {
      get { return _functionBlocksOutput; }
      set {
        if (value != _functionBlocksOutput) {
          _functionBlocksOutput = value;
          NotifyPropertyChanged(nameof(FunctionBlocksOutput));
        }
      }
    }
    string _functionBlocks;
    /// <summary>
    /// Holds the text returned by FunctionBlocksWriter.Write, which is either the generated XML or
    /// an error message.
    /// </summary>
    public string FunctionBlocks {
      get { return _functionBlocks; }
      set {
        if (value != _functionBlocks) {
          _functionBlocks = value;
          NotifyPropertyChanged(nameof(FunctionBlocks));
        }
      }
    }
    string _compilerMessagesInput;
    public string CompilerMessagesInput {
      get { return _compilerMessagesInput; }
      set {
        if (value != _compilerMessagesInput) {
          _compilerMessagesInput = value;
          NotifyPropertyChanged(nameof(CompilerMessagesInput));
        }
      }
    }
    string _compilerMessagesOutput;
    public string CompilerMessagesOutput {
      get { return _compilerMessagesOutput; }
      set {
        if (value != _compilerMessagesOutput) {
          _compilerMessagesOutput = value;
          NotifyPropertyChanged(nameof(CompilerMessagesOutput));
        }
      }
    }
    string _compilerMessages;
    /// <summary>
    /// Holds the text returned by CompilerMessagesWriter.Write, in the same way.
    /// </summary>
    public string CompilerMessages {
      get { return _compilerMessages; }
      set {
        if (value != _compilerMessages) {
          _compilerMessages = value;
          NotifyPropertyChanged(nameof(CompilerMessages));
        }
      }
    }

    #endregion
  }
}
