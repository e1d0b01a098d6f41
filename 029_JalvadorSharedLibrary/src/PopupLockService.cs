/*
 * Locks chains of nested popups so that only the newest one takes input, and unlocks them again.
 * LockParentChain walks from a popup up through its logical or placement parents and stores one
 * lock state per child in a static list keyed by popup. It sets Locked along the chain and pushes
 * the popup out of the topmost band. A popup with no parent instead disables the owning window's
 * content. Lock states snapshot hit-test visibility and Locked flags before anything changes and
 * restore them on Dispose. UnlockParentChain expects the state that LockParentChain returned for
 * the same popup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Windows.Native;


namespace Jalvador.SharedLibrary
{
  public static class PopupLockService
  {
    #region Private

    /// <summary>
    /// Lookups compare keys by reference in list order; the list is static and shared by all
    /// callers.
    /// </summary>
    private static List<KeyValuePair<IPopup, IDisposable>> _lockStates = new List<KeyValuePair<IPopup, IDisposable>>();

    /// <summary>
    /// Captures an element's hit-test visibility, that of its popup child or content, and the
    /// popup's Locked flag at construction, and writes them back on Dispose. It must be constructed
    /// before those values change, or the restore brings back the changed ones.
    /// </summary>
    private class State : IDisposable
    {
      public readonly UIElement Element;
      public readonly IPopup Popup;
      public bool HitTestVisible;
      public bool ChildHitTestVisible;
      public bool PopupWasLocked;
      private bool PopupIsModified => this.Popup is IPopupEditor ? ((IPopupEditor)this.Popup).IsModified : false;

      private static object TagFromElement(UIElement element)
      {
        return element is FrameworkElement ? ((FrameworkElement)element).Tag : string.Empty;
      }

      public State(UIElement element, bool isRoot)
      {
        this.Element = element;
        this.Popup = element as IPopup;
        this.HitTestVisible = element.IsHitTestVisible;
        if (this.Popup != null)
          this.PopupWasLocked = this.Popup.Locked;
        Popup popup = this.Element as Popup;
        if (popup != null)
          this.ChildHitTestVisible = popup.Child.IsHitTestVisible;
        else if (this.Element is ContentControl && ((ContentControl)this.Element).Content is UIElement)
        {
          UIElement content = ((ContentControl)this.Element).Content as UIElement;
          if (content != null)
            this.ChildHitTestVisible = isRoot || content.IsHitTestVisible;
        }
      }

      public void Dispose()
      {
        this.Element.IsHitTestVisible = this.HitTestVisible;
        if (this.Popup != null)
          this.Popup.Locked = this.PopupWasLocked || this.PopupIsModified;
        Popup popup1 = this.Element as Popup;
        if (popup1 != null)
        {
          PopupLockService.MakePopupTopMost(popup1);
          if (popup1.Child != null)
          {
            popup1.Child.IsHitTestVisible = this.ChildHitTestVisible;
            return;
          }
        }
        else
        {
          ContentControl contentControl = this.Element as ContentControl;
          if (contentControl != null && contentControl.Content is UIElement)
          {
            UIElement content = contentControl.Content as UIElement;
            if (content != null)
              content.IsHitTestVisible = this.ChildHitTestVisible;
          }
        }
      }
    }

    #endregion

    private static IPopup GetPopupParent(IPopup popup)
    {
      // The logical parent wins; otherwise the nearest Popup above the placement target counts as
      // the parent if it is an IPopup.
      if (popup.LogicalParent is IPopup)
        return popup.LogicalParent as IPopup;
      Popup p = popup as Popup;
      if (p == null) return null;
      p = UIExtensions.TryFindParent<Popup>(p.PlacementTarget);
      return p as IPopup;
    }

    public static IDisposable FindLockStateFor(IPopup popup)
    {
      foreach (KeyValuePair<IPopup, IDisposable> state in _lockStates)
      {
        if (state.Key == popup)
          return state.Value;
      }
      return null;
    }

    public static IDisposable LockParentChain(IPopup popup)
    {
      IDisposable result = FindLockStateFor(popup);
      if (result != null)
        return result;
      var parent = GetPopupParent(popup);
      MakePopupNonTopMost(popup as Popup);
      if (parent == null)
      {
        // The popup doesn't have parrent. That is, it is a dropdown from the main menu
        result = FindLockStateFor(popup);
        if (result != null)
          return result;
        result = CreateRootLockStateForPopup(popup as Popup, false);
        var e = new KeyValuePair<IPopup, IDisposable>(popup, result);
        _lockStates.Add(e);
        return result;
      }
      IPopup pred = null;
      IPopup root = parent;
      // Each pass records the parent's lock under the child and moves one level up, stopping at
      // the top or at a popup already in the list. Example: for A under B under C, entries (A,
      // lock of B) and (B, lock of C) are added, A, B and C get Locked, and the lock of B is
      // returned.
      while (parent != null)
      {
        if (FindLockStateFor(popup) != null)
          break;
        var e = new KeyValuePair<IPopup, IDisposable>(popup, parent.CreateLockState());
        _lockStates.Add(e);
        root = parent;
        if (pred != null)
          pred.Locked = true;
        if (result == null)
          result = e.Value;
        pred = popup;
        popup = parent;
        parent = GetPopupParent(parent);
      }
      if (pred != null)
        pred.Locked = true;
      if (root != null)
        root.Locked = true;
      return result;
    }

    public static void UnlockParentChain(IPopup popup, IDisposable lockState)
    {
      Popup p = popup as Popup;
      if (p != null)
      {
        MakePopupTopMost(p);
        p.Child.IsHitTestVisible = true;
      }
      lockState.Dispose();
      // Only entries keyed by this popup are removed; entries added for its ancestors stay in the
      // list.
      _lockStates.RemoveAll(s => s.Key == popup);
    }

    public static IDisposable CreateLockStateForPopup(Popup target)
    {
      // The snapshot is taken before the child is disabled, so Dispose can restore the earlier
      // value.
      var result = new State(target, false);
      target.Child.IsHitTestVisible = false;
      MakePopupNonTopMost(target);
      return result;
    }

    /// <summary>
    /// Disposes the optional popup lock and the window lock once each; later Dispose calls do
    /// nothing.
    /// </summary>
    private class RootState : IDisposable
    {
      private IDisposable _rootPopup;
      private IDisposable _window;

      public RootState(IDisposable rootPopup, IDisposable window)
      {
        _rootPopup = rootPopup;
        _window = window;
      }

      public void Dispose()
      {
        if (_rootPopup != null)
        {
          _rootPopup.Dispose();
          _rootPopup = null;
        }
        if (_window != null)
        {
          _window.Dispose();
          _window = null;
        }
      }

    }

    public static IDisposable CreateRootLockStateForPopup(Popup target, bool lockPopup)
    {
      IDisposable rootState = lockPopup ? CreateLockStateForPopup(target) : null;
      IDisposable window = null;
      Window w = target.PlacementTarget.TryFindParent<Window>();
      if (w != null && w.Content is UIElement)
      {
        // The window snapshot is taken before its content is disabled.
        window = new State(w, true);
        ((UIElement)w.Content).IsHitTestVisible = false;
      }
      MakePopupNonTopMost(target);
      return new RootState(rootState, window);
    }

    private static void MakePopupNonTopMost(Popup target)
    {
      if (target != null)
      {
        // A popup whose child is not connected to an HwndSource is left unchanged.
        var popupHwnd = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual(target.Child);
        if (popupHwnd != null)
        {
          User32.SetWindowPos(popupHwnd.Handle, NativeConstants.HWND_NOTOPMOST, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOACTIVATE | SetWindowPosFlags.SWP_ASYNCWINDOWPOS);

          // ModifyWindowStyleEx takes the same flag as in MakePopupTopMost, with the two arguments
          // swapped.
          HelperMethods.ModifyWindowStyleEx(popupHwnd.Handle, 0, 0x8000000);
        }
      }
    }

    private static void MakePopupTopMost(Popup popup)
    {
      if (popup != null)
      {
        var popupHwnd = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual(popup.Child);
        if (popupHwnd != null)
        {
          HelperMethods.ModifyWindowStyleEx(popupHwnd.Handle, 0x8000000, 0);

          User32.SetWindowPos(popupHwnd.Handle, NativeConstants.HWND_TOPMOST, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOACTIVATE | SetWindowPosFlags.SWP_ASYNCWINDOWPOS);
        }
      }
    }

  }
}
