/*
 * Picks a menu item style for member entries given as Tuple<string, string, object>. A string
 * third item selects the property or variable style by key, ignoring one leading '!'. A list
 * selects the submenu style, and anything else gets null.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.HMIDesigner
{
  public class MemberMenuItemStyleSelector : StyleSelector
  {
    public const string KeyProperty = "prop";
    public const string KeyPropertyDisabled = "!prop";
    public const string KeyVariable = "var";
    public const string KeyVariableDisabled = "!var";

    public Style StylePropName
    { get; set; }

    public Style StyleVarName
    { get; set; }

    public Style StyleSubMenu
    { get; set; }

    public override Style SelectStyle(object item, DependencyObject container)
    {
      if (item is Tuple<string, string, object> element) {
        if (element.Item3 is string dataKey && !string.IsNullOrEmpty(dataKey)) {
          int index = (dataKey[0] == '!') ? 1 : 0;
          // A length of int.MaxValue compares to the end of both strings, so "!prop" matches after
          // skipping '!' but "props" does not.
          if (string.CompareOrdinal(dataKey, index, KeyProperty, 0, int.MaxValue) == 0)
            return StylePropName;
          if (string.CompareOrdinal(dataKey, index, KeyVariable, 0, int.MaxValue) == 0)
            return StyleVarName;
        } else if (element.Item3 is IList elementList)
          return StyleSubMenu;
      }
      return null;
    }
  }
}
