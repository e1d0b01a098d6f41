/*
 * Walks a logical tree depth-first in pre-order, yielding the root before its descendants,
 * yielding nothing for a null root, and skipping children that are not DependencyObjects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
namespace Jalvador.SharedLibrary.WhatsNew
{
  public static class DependencyObjectExtensions
  {
    public static IEnumerable<DependencyObject> Descendants(DependencyObject root)
    {
      if (root == null)
        yield break;

      yield return root;
      foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
        foreach (DependencyObject node in Descendants(child))
          yield return node;
    }
  }
}
