/*
 * Lists the dependency and attached properties that the WPF markup writer reports for an object,
 * then collects the bindings set on them. GetBindingObjects merges the results of the two property
 * queries and asks BindingOperations for a binding on each property. It keeps only the non-null
 * results, so a property without a binding adds nothing.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup.Primitives;

namespace Jalvador.SharedLibrary
{
  public static class DependencyObjectHelper
  {
    #region Methods

    public static List<BindingBase> GetBindingObjects(object element)
    {
      List<BindingBase> result = new List<BindingBase>();
      List<DependencyProperty> properties = new List<DependencyProperty>();
      properties.AddRange(GetDependencyProperties(element));
      properties.AddRange(GetAttachedProperties(element));
      foreach (DependencyProperty property in properties)
      {
        BindingBase bindingObj = BindingOperations.GetBindingBase(element as DependencyObject, property);
        if (bindingObj != null)
          result.Add(bindingObj);
      }
      return result;
    }

    public static List<DependencyProperty> GetDependencyProperties(object element)
    {
      List<DependencyProperty> result = new List<DependencyProperty>();
      // MarkupWriter.GetMarkupObjectFor describes the object the way XAML serialization would; a
      // null result leaves the list empty.
      MarkupObject markupObject = MarkupWriter.GetMarkupObjectFor(element);
      if (markupObject != null)
      {
        foreach (MarkupProperty mp in markupObject.Properties)
        {
          // Plain CLR properties have no DependencyProperty and are skipped here.
          if (mp.DependencyProperty != null)
            result.Add(mp.DependencyProperty);
        }
      }
      return result;
    }

    public static List<DependencyProperty> GetAttachedProperties(object element)
    {
      List<DependencyProperty> result = new List<DependencyProperty>();
      MarkupObject markupObject = MarkupWriter.GetMarkupObjectFor(element);
      if (markupObject != null)
      {
        foreach (MarkupProperty mp in markupObject.Properties)
        {
          if (mp.IsAttached)
            result.Add(mp.DependencyProperty);
        }
      }
      return result;
    }

    #endregion Methods

  }

}
