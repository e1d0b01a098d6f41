/*
 * A WPF template selector that follows a dotted property path from the item and compares the final
 * value with up to three configured values. It returns the template paired with the first match,
 * checked in the order 0, 1, 2, or FallbackTemplate when none match.
 */
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace Jalvador.SharedLibrary
{
  public class PropertyValueTemplateSelector : System.Windows.Controls.DataTemplateSelector
  {
    private string _propName;
    private string[] _propNames;
    /// <summary>
    /// The path is split once here on '.', so "Owner.Name" is read as Owner, then Name.
    /// </summary>
    public string PropertyName { get { return _propName; } set { _propName = value; _propNames = value == null ? null : value.Split(new char[] { '.' }); } }

    private object _value0;
    /// <summary>
    /// Tracks whether Value0 was assigned, so an explicit null can be matched while an unset value
    /// is never compared.
    /// </summary>
    private bool _value0Set;
    public object Value0 { get { return _value0; } set { _value0 = value; _value0Set = true; } }
    
    public DataTemplate Template0 { get; set; }

    private object _value1;
    private bool _value1Set;
    public object Value1 { get { return _value1; } set { _value1 = value; _value1Set = true; } }
    
    public DataTemplate Template1 { get; set; }

    private object _value2;
    private bool _value2Set;
    public object Value2 { get { return _value2; } set { _value2 = value; _value2Set = true; } }

    public DataTemplate Template2 { get; set; }

    public DataTemplate FallbackTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      object propVal = item;
      if (_propNames?.Length > 0)
      {
        for (int i = 0; i < _propNames.Length; i++)
        {
          var propName = _propNames[i];
          // A null part-way through the path selects FallbackTemplate. A null final value is still
          // compared, so a value set to null can match it.
          if (propVal == null)
            return FallbackTemplate;
          var propInfo = propVal.GetType().GetProperty(propName);
          // A segment naming no property leaves the current value unchanged, and the walk
          // continues with the next segment.
          if (propInfo != null)
            propVal = propInfo.GetValue(propVal);
        }
      }
      if (_value0Set && object.Equals(propVal, Value0))
      {
        return Template0;
      }
      if (_value1Set && object.Equals(propVal, Value1))
        return Template1;
      if (_value2Set && object.Equals(propVal, Value2))
        return Template2;
      return FallbackTemplate;
    }
  }
}
