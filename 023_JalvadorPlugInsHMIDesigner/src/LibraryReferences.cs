/*
 * Works out which library designs in the owner's root item the owner references: every library
 * there except itself and those on its ignore list. Removing a reference adds the library to that
 * list, and a weak listener marks the owner modified when a new library registers. Dispose undoes
 * both, and RefersTo searches the reference chain depth-first for an image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
  /// <summary>
  /// Represents the set of libraries referenced by this item.
  /// </summary>
  public class LibraryReferences : IDisposable, IWeakEventListener
  {
    public LibraryReferences(DesignItem owner)
    {
      if (owner == null) throw new ArgumentNullException("owner");
      _owner = owner;
      // Only non-library owners get an ignore list; a library owner keeps it null, so its Items
      // yields nothing and RemoveReference does nothing.
      if (!_owner.IsLibrary) _ignoredItems = new List<DesignItem>();

      // Listens to the root item's DesignRegistered event through a weak event manager; Dispose
      // removes the listener.
      WeakEventManagerT<RootItem.WeakEvent.DesignRegistered, RootItem>.AddListener(_owner.Owner, this);
    }

    #region PROPERTIES

    /// <summary>
    /// References are implicit. For example, if the root holds libraries L1 and L2 and the owner
    /// ignores L2, Items yields only L1; the owner itself is always skipped.
    /// </summary>
    public IEnumerable<DesignItem> Items
    {
      get
      {
        if (_ignoredItems == null && _owner == null) yield break;
        if (_ignoredItems == null) yield break;

        foreach (var item in (_ignoredItems == null ? Owner.Owner.Designs : Owner.Owner.Designs.Except(_ignoredItems)))
        {
          if (item.IsLibrary && item != _owner) yield return item;
        }
      }
    }

    public DesignItem Owner { get { return _owner; } private set { _owner = value; } }

    #endregion PROPERTIES

    #region HELPERS

    public bool HasReference(DesignItem library)
    {
      return Items.Contains(library);
    }

    public void RemoveReference(DesignItem library)
    {
      if (_ignoredItems == null) return;

      // A library counts as removed only if it is currently in Items, so a repeated call adds no
      // duplicate and doesn't mark the owner modified again.
      if (library.IsLibrary && this.HasReference(library))
      {
        _ignoredItems.Add(library);
        Owner.SetContentModified();
      }
    }
    public void RemoveReferences(IEnumerable<DesignItem> libraries)
    {
      if (libraries != null)
      {
        foreach (DesignItem library in libraries)
        {
          RemoveReference(library);
        }
      }
    }
    public void ClearFiltering()
    {
      if (_ignoredItems != null)
      {
        _ignoredItems.Clear();
        if (_owner != null) _owner.SetContentModified();
      }
    }

    #endregion HELPERS

    #region EVENT HANDLERS

    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      if (managerType == typeof(RootItem.WeakEvent.DesignRegistered))
      {
        if (_owner == null) return true;

        if (object.ReferenceEquals(sender, _owner.Owner))
        {
          var eventArgs = e as RootItem.DesignRegisteredEventArgs;
          if (eventArgs != null)
          {
            // A newly registered library that isn't ignored becomes referenced at once, so the
            // owner's content counts as changed.
            if (_ignoredItems != null && _owner != eventArgs.Item && eventArgs.Item.IsLibrary && !_ignoredItems.Contains(eventArgs.Item))
            {
              _owner.SetContentModified();
            }
          }
        }

        return true;
      }
      return false;
    }

    #endregion EVENT HANDLERS

    #region OBJECT LIFE TIME

    public void Dispose()
    {
      if (_owner != null)
      {
        WeakEventManagerT<RootItem.WeakEvent.DesignRegistered, RootItem>.RemoveListener(_owner.Owner, this);

        // Other designs' ignore lists must not keep holding a disposed library.
        foreach (var design in _owner.Owner.Designs)
        {
          if (design.Libraries != null && design.Libraries._ignoredItems != null)
            design.Libraries._ignoredItems.Remove(_owner);
        }
      }
      _owner = null;

      if (_ignoredItems != null) _ignoredItems.Clear();
    } 

    #endregion OBJECT LIFE TIME

    #region WALKERS

    /// <summary>
    /// Walks libraries depth-first into their own references and records each one in walked. An
    /// action that returns false stops the walk, and the false unwinds every level.
    /// </summary>
    static bool WalkChain(IEnumerable<DesignItem> list, HashSet<DesignItem> walked, Func<DesignItem, bool> action)
    {
      if (list != null)
      {
        foreach (var item in list)
        {
          if (item.IsLibrary)
          {
            if (walked != null && !walked.Contains(item)) walked.Add(item);
            if (!action(item)) return false; // DO STOP
            if (!WalkChain(item.Libraries.Items, walked, action)) return false; // DO STOP => unwind the entire stack!
          }
        }
      }
      return true; // DO NOT STOP
    }

    public bool RefersTo(HMIImage image)
    {
      var walked = new HashSet<DesignItem>();

      bool hasReference = false;

      // Stops at the first library whose own RefersTo finds the image, which sets hasReference.
      WalkChain(Items, walked, (d) =>
      {
        if (d.RefersTo(image))
        {
          hasReference = true;
          return false; // DO STOP
        }
        return true; // DO NOT STOP
      });

      return hasReference;
    }

    #endregion WALKERS

    #region FIELDS

    DesignItem _owner;
    List<DesignItem> _ignoredItems;

    #endregion FIELDS
  }
}
