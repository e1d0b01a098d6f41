/*
 * Picks the tree-cell template by item kind: containers get ContainerTemplate, binding targets get
 * VariableTemplate.
 */
using System.Windows;
using System.Windows.Controls;

using Jalvador.SharedLibrary.Global;

namespace Jalvador.MotionPerfect.Tools.UnifiedAPIAccessConfiguration
{
  public class CellTemplateSelector : DataTemplateSelector
  {
    public DataTemplate ContainerTemplate { get; set; }
    public DataTemplate VariableTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      // Containers are tested first, so an item that is both gets the container template; anything
      // else gets null.
      if (item is VariablesContainer)
        return ContainerTemplate;

      if (item is IBindingTarget)
        return VariableTemplate;

      return null;
    }
  }
}
