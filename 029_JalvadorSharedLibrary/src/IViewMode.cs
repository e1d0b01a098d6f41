using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// These non-standard behaviour specifications have meaning only when the ViewMode instance
  /// is attached to a document display. In other cases these specifications should be ignored.
  /// </summary>
  [Flags]
  public enum ViewModeBehaviour
  {
    /// <summary>
    /// Flag values are powers of two so that a view mode can combine several behaviours in one
    /// Behaviour value.
    /// </summary>
    Parent      = 0x00000001,
    FirstChild  = 0x00000002,
    TopOnly     = 0x00000004,
    iSupportsKeyboard = 0x00000008,
    iSticky     = 0x00000010,
    Persistent  = 0x00000020,
    Modal       = 0x00000040,
    ModeStartTransient = 0x00000080,
    ModeEndTransient = 0x00000100,
    CaptureMouse = 0x00000200,
    KeepFocus   = 0x00000400,
    TemporaryMode = 0x00000800,
    ReentrantTemporary = 0x00001000,
    IgnoreTerminating = 0x00002000,
    DescribePart = 0x00004000,
    PickPartSingle = 0x00008000,
    LocalModeData = 0x00010000,
    Track       = 0x00020000,
    Examine     = 0x00040000,
    ExclusiveTask = 0x00080000

  }
  /// <summary>
  /// Contract for an interactive mouse or keyboard mode on a view. Start begins the mode and End
  /// finishes it. The Ended event lets the owner detach the mode.
  /// </summary>
  public interface IViewMode : IMouseFunctionHintProvider, INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// The track argument names the mouse button the mode follows. A null value means no particular
    /// button.
    /// </summary>
    void Start(MouseButton? track);
    bool IsStarted { get; }
    /// <summary>
    /// A true cancel argument ends the mode without completing its operation. IsCanceled then
    /// reports this to handlers of Ended.
    /// </summary>
    void End(bool cancel);
    bool IsCanceled { get; }
    /// <summary>
    /// This only has meaning for e.g. Zoomer mouse mode. When the 
    /// mode is suspended the layer is still present but mouse is
    /// no longer used until mode is resumed.
    /// </summary>
    bool IsSuspended { get; set; }
    event EventHandler Ended;
    /// <summary>
    /// When true, the mode ends itself once its operation completes instead of staying active for
    /// another gesture.
    /// </summary>
    bool EndOnCompletion { get; set; }
    void OnMouseDown(MouseButtonEventArgs e);
    void OnMouseUp(MouseButtonEventArgs e);
    void OnMouseMove(MouseEventArgs e);
    void OnMouseWheel(MouseWheelEventArgs e);
    void OnKeyDown(KeyEventArgs e);
    void OnKeyUp(KeyEventArgs e);
    void OnLostMouseCapture(MouseEventArgs e);
    void UpdateMouseCursor();
    /// <summary>
    /// Identifies the kind of mode independently of the instance, so that two instances of the same
    /// mode compare equal by this value.
    /// </summary>
    Guid TypeGuid { get; }
    /// <summary>
    /// See ViewModeBehaviour enum for details of these special flags
    /// </summary>
    ViewModeBehaviour Behaviour { get; set; }
    /// <summary>
    /// Generic lookup of a mode-specific value by name. It lets callers query settings without
    /// depending on the concrete mode type.
    /// </summary>
    object GetNamedValue(string name);
  }
}
