/*
 * Chooses a tree item style by type: items that are instances of ExpandedType get
 * ExpandedItemStyle, and all others get NoExpandedItemStyle.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.DrivesLib.Views.Parameters
{
  public class TreeViewItemStyleSelector : StyleSelector
  {
    /// <summary>
    /// Has to be set before any style is selected, since SelectStyle calls IsInstanceOfType on it.
    /// </summary>
    public Type ExpandedType { get; set; }

    public Style ExpandedItemStyle { get; set; }

    public Style NoExpandedItemStyle { get; set; }

    public override Style SelectStyle(object item, DependencyObject container)
    {
      if (ExpandedType.IsInstanceOfType(item))
      {
        return ExpandedItemStyle;
      }

      return NoExpandedItemStyle;
    }

  }
}
