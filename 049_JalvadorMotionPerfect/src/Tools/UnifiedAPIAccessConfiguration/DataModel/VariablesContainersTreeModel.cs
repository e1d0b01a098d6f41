/*
 * Supplies a tree view with the variables-container hierarchy. The root lists the given
 * containers, a parent container lists its containers through its collection view, and any other
 * container lists its variables.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Aga.Controls.Tree;

using Jalvador.SharedLibrary.Global;

namespace Jalvador.MotionPerfect.Tools.UnifiedAPIAccessConfiguration.DataModel
{
  public class VariablesContainersTreeModel : ITreeModel
  {
    private IEnumerable<VariablesContainer> _variablesContainers;

    public VariablesContainersTreeModel(IEnumerable<VariablesContainer> variablesContainers)
    {
      _variablesContainers = variablesContainers;
    }

    public IEnumerable GetChildren(object parent)
    {
      if (parent == null)
        return _variablesContainers;

      if (parent is VariablesContainer variablesContainer && variablesContainer.IsParent)
        return variablesContainer.VariablesContainerCVS.View;

      if (parent is VariablesContainer)
        return (parent as VariablesContainer).Variables;

      // Variables and other items are leaves.
      return null;
    }

    public bool HasChildren(object parent)
    {
      if (parent == null)
        return _variablesContainers.Any();

      // A container counts as expandable if it has variables itself or if any direct inner
      // container has variables.
      if (parent is VariablesContainer)
        return (parent as VariablesContainer).Variables.Any() || (parent as VariablesContainer).InnerContainers.Any(ic => ic.Variables.Any());

      return false;
    }
  }
}
