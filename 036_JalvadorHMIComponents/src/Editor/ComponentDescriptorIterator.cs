using System.Linq;
using System.Collections.Generic;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents.Editor
{
  /// <summary>
  /// Walks the descriptor tree depth-first, node before children: root R with children A (holding
  /// B) and C yields R, A, B, C.
  /// </summary>
  public class ComponentDescriptorIterator : IEnumerator<ComponentDescriptor>
  {
    ComponentDescriptor             _root         = null;
    ComponentDescriptor             _current      = null;
    /// <summary>
    /// Each entry holds the unvisited siblings at one depth, deepest on top.
    /// </summary>
    Stack<List<ComponentDescriptor>> _tree = new Stack<List<ComponentDescriptor>>();

    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentDescriptorIterator"/> class.
    /// </summary>
    /// <param name="root">The root.</param>
    public ComponentDescriptorIterator(ComponentDescriptor root)
    {
      _root    = root;
      _current = null;
    }

    /// <summary>
    /// Gets the current.
    /// </summary>
    public ComponentDescriptor Current
    {
      get { return _current; }
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      _root    = null;
      _current = null;
      _tree.Clear();
      _tree    = null;
    }

    object System.Collections.IEnumerator.Current
    {
      get { return _current; }
    }

    private void PushCurrentChildren()
    {
      // Children are copied so removing visited ones leaves the descriptor's own collection
      // intact; a list that is empty or starts with null is not pushed.
      if (_current != null
       && _current.Children  != null
       && _current.Children.FirstOrDefault() != null)
        _tree.Push(new List<ComponentDescriptor>(_current.Children));
    }

    /// <summary>
    /// Advances the enumerator to the next element of the collection.
    /// </summary>
    /// <returns>
    /// true if the enumerator was successfully advanced to the next element;
    /// false if the enumerator has passed the end of the collection.
    /// </returns>
    public bool MoveNext()
    {
      // The first call yields the root itself.
      if (_current == null)
      {
        _current = _root;
        PushCurrentChildren();
        return true;
      }

      if (_tree.Count == 0)
        return false;

      var current = _tree.Peek();

      // Drops finished levels to resume with the parent's remaining siblings.
      while (current != null && current.Count == 0 && _tree.Count > 0)
      {
        _tree.Pop();

        if (_tree.Count > 0)
        {
          current = _tree.Peek();
        }
        else
        {
          current = null;
        }
      }

      if (current != null && current.Count != 0)
      {
        _current = current.First();

        System.Diagnostics.Debug.Assert(_current != null);

        current.Remove(_current);

        // Pushed on top, these children are visited before this node's later siblings.
        PushCurrentChildren();

        return true;
      }

      return false;
    }

    /// <summary>
    /// Sets the enumerator to its initial position, which is before the first element in the collection.
    /// </summary>
    public void Reset()
    {
      // The next MoveNext restarts from the root.
      _current = null;
      _tree.Clear();
    }
  }
}
