/*
 * A popup that records whether it was closed by key and exposes the WPF Popup behind it. It has a
 * lock flag and a disposable lock state, can be forced closed, can grab focus now or deferred,
 * moves by relative or absolute amounts, and raises Closed.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public interface IPopup
    {
        bool ClosedByKey { get; }
        System.Windows.Controls.Primitives.Popup LogicalParent { get; }
        bool Locked { get; set; }
        void ForceClose(bool byKey);
        bool GrabFocus(bool deferred);
        IDisposable CreateLockState();
        void Move(double horizontalChange, double verticalChange, bool relative);
        event EventHandler Closed;
    }
}
