/*
 * Code-behind for a resource dictionary of property-grid editor templates. Template lookup goes by
 * key: first the type's full name, then each base type's name, and finally the "defaultProperty"
 * template. The click handlers either reset a property through its descriptor or open an alignment
 * editor popup. That popup is built once per converter key on each thread and then reused.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.SharedLibrary.PropertyGrid;
using Jalvador.SharedLibrary.PropertyGrid.ContentAlignmentEditor;

namespace Jalvador.SharedLibrary
{
  public partial class PropertyGrid_ResourceDictionary : ResourceDictionary
  {
    #region Constructors

    public PropertyGrid_ResourceDictionary()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Each thread creates and keeps its own instance on first use.
    /// </summary>
    [ThreadStatic]
    private static PropertyGrid_ResourceDictionary s_instance;

    public static PropertyGrid_ResourceDictionary Instance
    {
      get { return s_instance ?? (s_instance = new PropertyGrid_ResourceDictionary()); }
    }

    #endregion Constructors

    #region Methods

    public DataTemplate GetEditorTemplateByType(Type type)
    {
      DataTemplate result = null;
      if (type != null)
      {
        result = this[type.FullName] as DataTemplate;
        // Example: for a type Derived deriving from Base, the keys "Ns.Derived", "Ns.Base" and
        // "System.Object" are tried in that order before the default.
        while (result == null && type.BaseType != null)
        {
          type = type.BaseType;
          result = this[type.FullName] as DataTemplate;
        }
      }
      if (result == null)
        result = this["defaultProperty"] as DataTemplate;
      return result;
    }

    public DataTemplate GetEditorTemplateByTypeName(string typeName)
    {
      DataTemplate result = null;
      if (!string.IsNullOrEmpty(typeName))
        result = this[typeName] as DataTemplate;
      if (result == null)
        result = this["defaultProperty"] as DataTemplate;
      return result;
    }

    #endregion Methods

    #region Public Event Handlers

    private void OnResetValue_Click(object sender, RoutedEventArgs e)
    {
      var propItemDesc = ((FrameworkElement)sender).DataContext as IPropertyItemDescriptor;
      if (propItemDesc != null && propItemDesc.CanResetValue)
        propItemDesc.ResetValue();
    }

    private void OnAlignmentEditor_Click(object sender, RoutedEventArgs e)
    {
      IPropertyItemDescriptor propItemDesc = sender.GetDataContext<IPropertyItemDescriptor>();
      if (propItemDesc == null) return;
      String converterKey = (sender as ButtonBase)?.CommandParameter?.ToString();
      // The button's CommandParameter names the converter resource; when no matching converter
      // exists, nothing opens.
      Jalvador.SharedLibrary.PropertyGrid.ContentAlignmentEditor.Alignment2ObjectConverter converter = this[converterKey] as Jalvador.SharedLibrary.PropertyGrid.ContentAlignmentEditor.Alignment2ObjectConverter;
      if (converter == null) return;
      AlignmentEditorPopup popup;
      // A ThreadStatic field initializer runs on only one thread, so other threads see null here
      // and create their own dictionary.
      if (_popup_AlignmentEditors == null)
        _popup_AlignmentEditors = new Dictionary<String, AlignmentEditorPopup>();
      if (!_popup_AlignmentEditors.TryGetValue(converterKey, out popup))
      {
        // The display name comes from the property that first opened this converter's popup. The
        // commit callback converts the editor's selected value with the TypeConverter of the
        // descriptor's type and assigns it; a failed conversion returns false and leaves the value
        // unchanged.
        popup = new AlignmentEditorPopup(propItemDesc.DisplayName, converter, (AlignmentEditorPopup p, object value) =>
        {
          var pid = p.DataContext as IPropertyItemDescriptor;
          if (pid != null)
          {
            System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(pid.Type);
            if (tc != null)
            {
              try
              {
                object v = tc.ConvertFrom(p.__Editor.SelectedValue);
                pid.Value = v;
                p.PlacementTarget = null;
                return true;
              }
              catch (Exception)
              {
                return false;
              }
            }
          }
          return false;
        });
        _popup_AlignmentEditors[converterKey] = popup;
      }
      popup.CloseOnClick = true;
      popup.SetValue(propItemDesc.Value);
      // Closing before PlacementTarget moves lets a cached popup that is still open reopen at the
      // new button.
      popup.IsOpen = false;
      popup.PlacementTarget = (UIElement)sender;
      popup.IsOpen = true;
    }

    #endregion Public Event Handlers

    [ThreadStatic]
    private static Dictionary<string, AlignmentEditorPopup> _popup_AlignmentEditors = new Dictionary<String, AlignmentEditorPopup>();

  }

}
