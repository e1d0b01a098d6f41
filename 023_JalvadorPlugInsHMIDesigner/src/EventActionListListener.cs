/*
 * Forwards change notifications from an event action list to one handler. The constructor
 * subscribes to the list's collection changes and to ValidationEvent on each action already
 * present, and the collection handler keeps those per-item subscriptions in step as actions are
 * added, removed or replaced. Either kind of event calls the handler with this listener as sender
 * and empty arguments. Dispose removes the subscriptions and drops both references, so the handler
 * is no longer reached through this instance.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Jalvador.HMIComponents;

namespace Jalvador.PlugIns.HMIDesigner
{
  /// <summary>
  /// Listens for changes in an instance of EventActionList and executes related handler
  /// </summary>
  class EventActionListListener: IDisposable
  {
    public EventActionListListener(EventActionList list, EventHandler listModifiedHandler)
    {
      _list = list;
      _listModifiedHandler = listModifiedHandler;
      // With a null list or null Actions nothing is subscribed and the listener stays inert;
      // Dispose still works in that case.
      if (_list != null && _list.Actions != null)
      {
        _list.Actions.CollectionChanged += OnActionListCollectionChanged;
        foreach (var o in _list.Actions)
          o.ValidationEvent += OnEventValidation;
      }
    }

    public void Dispose()
    {
      if (_list != null)
      {
        if (_list.Actions != null)
        {
          foreach (var o in _list.Actions)
            o.ValidationEvent -= OnEventValidation;
          _list.Actions.CollectionChanged -= OnActionListCollectionChanged;
        }
        _list = null;
        _listModifiedHandler = null;
      }
    }

    private void OnEventValidation(object sender, System.EventArgs e)
    {
      if (_listModifiedHandler != null)
        _listModifiedHandler(this, EventArgs.Empty);
    }
    /// <summary>
    /// The handler is notified first, before the per-item subscriptions are updated for the change.
    /// </summary>
    private void OnActionListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_listModifiedHandler != null)
        _listModifiedHandler(this, EventArgs.Empty);
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          foreach (ValidatableNode o in e.NewItems.OfType<ValidatableNode>())
            o.ValidationEvent += OnEventValidation;
          break;
        case NotifyCollectionChangedAction.Remove:
          foreach (ValidatableNode o in e.OldItems.OfType<ValidatableNode>())
            o.ValidationEvent -= OnEventValidation;
          break;
        case NotifyCollectionChangedAction.Replace:
        case NotifyCollectionChangedAction.Reset:
          // For Replace and Reset either item list may be null, so each is checked before the
          // handlers are moved.
          if (e.OldItems != null)
            foreach (ValidatableNode o in e.OldItems.OfType<ValidatableNode>())
              o.ValidationEvent -= OnEventValidation;
          if (e.NewItems != null)
            foreach (ValidatableNode o in e.NewItems.OfType<ValidatableNode>())
              o.ValidationEvent += OnEventValidation;
          break;
      }
    }

    EventActionList _list;
    EventHandler _listModifiedHandler;
  }
}
