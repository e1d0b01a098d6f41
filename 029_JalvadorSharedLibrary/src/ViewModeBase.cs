using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using Jalvador.BaseLib;


namespace Jalvador.SharedLibrary {

/// <summary>
/// Base class for view modes supporting mouse or key input for view mode navigation control, or simply providing hints for mouse function.
/// </summary>
/// <typeparam name="TNavigator"></typeparam>
public class ViewModeBase<TNavigator> : NotifyPropertyChangedBase, IViewMode, IMouseFunctionHintProvider, IDisposable where TNavigator : IViewNavigator {

	/// <summary>
	/// Instance of the view navigator associated with this view mode.
	/// </summary>
	protected readonly TNavigator _nav;

	/// <summary>
	/// Current mouse button being tracked.
	/// </summary>
	protected MouseButton _trackBtn;

	/// <summary>
	/// Default tracked mouse button.
	/// </summary>
	protected readonly MouseButton _defaultTrackBtn;
	
	/// <summary>
	/// Indicates whether the mouse has been captured. If true, mouse capture is released at the end of tracking.
	/// </summary>
	private bool _mouseCaptured = false;

	/// <summary>
	/// Current cursor to be set on the navigator when this view mode is started.
	/// </summary>
	protected Cursor _cursor;

	/// <summary>
	/// Original cursor of the navigator before this view mode is started. This cursor will be restored when the view mode is ended.
	/// </summary>
	protected Cursor _oldCursor;

	/// <summary>
	/// Last pixel position of the mouse when tracking was started. Initialized to the mouse position when this view mode starts.
	/// </summary>
	protected Point _lastMousePos;

	/// <summary>
	/// Pixel position of the mouse where tracking was started. Initialized to the mouse position when this view mode starts.
	/// </summary>
	protected Point _anchorPos;

	/// <summary>
	/// Indicates whether this view mode is currently tracking the mouse.
	/// </summary>
	protected bool _isTrackingMouse;

	/// <summary>
	/// Indicates whether this view mode is started.
	/// </summary>
	private bool _isStarted = false;

	/// <summary>
	/// Indicates whether this instance of view mode was canceled when was ended.
	/// </summary>
	private bool _isCanceled = false;

	/// <summary>
	/// Indicats whether this view mode is suspended. This property is usually set via another (attached and delegated) view mode, which also releases or captures the mouse using <see cref="UIElement.ReleaseMouseCapture"/> and <see cref="UIElement.CaptureMouse"/> method..
	/// </summary>
	private bool _suspended = false;
	
	private string? _hintLMB;
	private string? _hintRMB;
	private string? _hintMMB;


	/// <summary>
	/// Instance of view navigator associated with this view mode.
	/// </summary>
	public TNavigator Navigator => _nav;


	/// <summary>
	/// Constructor for the base view mode.
	/// </summary>
	/// <param name="nav">View navigator managed by this view mode.</param>
	/// <param name="cursorKey">Resource key to the view mode cursor applied to the view navigator.</param>
	/// <param name="defaultTrackBtn">Default mouse button for mouse tracking while the view mode is started.</param>
	protected ViewModeBase(TNavigator nav, ComponentResourceKey cursorKey, MouseButton defaultTrackBtn) {
		// Only this constructor rejects a null navigator; the other stores it unchecked.
		nav.ThrowOnNull(nameof(nav));
		_nav = nav;
		// A null resource key leaves the mode cursor null, so applying it sets the navigator
		// cursor to null.
		if (cursorKey != null)
			_cursor = nav.LoadCursor(cursorKey);
		_defaultTrackBtn = defaultTrackBtn;
		CancelKey = Key.None;
	}

	/// <summary>
	/// Constructor for the base view mode.
	/// </summary>
	/// <param name="nav">View navigator managed by this view mode.</param>
	/// <param name="cursor">Cursor applied to the view navigator.</param>
	/// <param name="defaultTrackBtn">Default mouse button for mouse tracking while the view mode is started.</param>
	protected ViewModeBase(TNavigator nav, Cursor cursor, MouseButton defaultTrackBtn) {
		_nav = nav;
		_cursor = cursor;
		_defaultTrackBtn = defaultTrackBtn;
	}


	/// <summary>
	/// Start tracing mouse when mouse button is pressed and call <see cref="StartTracking"/>, then capture the mouse if tracking is staretd.
	/// </summary>
	/// <param name="track">Mouse button to trace.</param>
	public virtual void Start(MouseButton? track) {
		// Anchor and last position both start at the current pointer, so the first move delta is
		// measured from here even when no button is held yet.
		_anchorPos = _lastMousePos = _nav.PixelTransform.GetMousePixelPosition();
		// A null argument falls back to the default button, so later mouse-down events can still
		// begin tracking; only an explicit button may start tracking right away.
		_trackBtn = track ?? _defaultTrackBtn;
		// Tracking begins at start only if the requested button is already held, which lets a mode
		// launched by a press keep tracking that same press.
		if (track.HasValue && _nav.IsMouseButtonPressed(track.Value))
			_isTrackingMouse = StartTracking();
		else
			_isTrackingMouse = false;
		// Capture is requested only when tracking began; a failed capture leaves the flag false so
		// release is never called for a capture that was not taken.
		_mouseCaptured = _isTrackingMouse && _nav.CaptureMouse();
		// The cursor is saved before it is replaced, so End and suspension can put it back.
		_oldCursor = _nav.Cursor;
		// Resetting the suspended flag here runs the setter only if the mode was left suspended
		// earlier, and at that point the cursor is restored from the newly saved value.
		IsSuspended = false;
		_isStarted = true;
		_isCanceled = false;
		// A mode started by a held button ends by itself on release; a mode started without a
		// press stays active until ended explicitly.
		AutoEnd = _isTrackingMouse;
		UpdateMouseCursor();
	}



	/// <summary>
	/// Indicates whether this view mode is started.
	/// </summary>
	public virtual bool IsStarted => _isStarted;
	
	/// <summary>
	/// Indicates that this view mode is ended as canceled. This value takes effect only after the view mode is ended using <see cref="End"/> methods.
	/// </summary>
	public virtual bool IsCanceled => _isCanceled;


	/// <summary>
	/// Ends this view mode, release the mouse and clean up.
	/// </summary>
	public virtual void End(bool cancel) {
		// A second End call, or End before Start, does nothing and does not raise Ended again.
		if (IsStarted) {
			_trackBtn = _defaultTrackBtn;
			// Capture is released before the cursor is restored and before Ended is raised, so
			// handlers of Ended see the navigator free of capture.
			ReleaseMouse();
			_nav.Cursor = _oldCursor;
			_isStarted = false;
			// The cancel flag is written only here, so IsCanceled keeps the value of the last End
			// until the next Start clears it.
			_isCanceled = cancel;
			FireEnded();
		}
	}


	/// <summary>
	/// The event fired when this view mode is ended.
	/// </summary>
	public event EventHandler? Ended;

	/// <summary>
	/// Function to fire the <see cref="Ended"/> event.
	/// </summary>
	protected void FireEnded() {
        Ended?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Property that may be set true by the owner view navigator, indicating this view mode may end when the object gets a completed state.
	/// </summary>
	public bool EndOnCompletion { get; set; }

	/// <summary>
	/// Property indicating that the view mode is suspended. When suspended, the original cursor is restored and the mouse capture is released; when resumed, the view mode cursor and the mouse capture are restored.
	/// </summary>
	public virtual bool IsSuspended {
		get => _suspended;
		set {
			// Setting the same value again neither notifies nor touches the cursor or capture.
			if (_suspended != value) {
				_suspended = value;
				NotifyPropertyChanged();
				if (_suspended) {
					_nav.Cursor = _oldCursor;
					// Capture is released only when this mode took it, and the flag stays true so
					// resuming can capture again.
					if (_mouseCaptured)
						_nav.ReleaseMouseCapture();
				}
				else {
					UpdateMouseCursor();
					if (_mouseCaptured)
						_nav.CaptureMouse();
				}
			}
		}
	}

	/// <summary>
	/// Update view navigators mouse cursor with the custom cursor for this view mode when started, or with the original cursor.
	/// </summary>
	public virtual void UpdateMouseCursor() {
		// Uses IsStarted, so an override of that property controls which cursor is shown.
		if (IsStarted)
			_nav.Cursor = _cursor;
		else
			_nav.Cursor = _oldCursor;
	}

	/// <summary>
	/// GUID representing the view mode derived from this base class.
	/// </summary>
	public Guid TypeGuid => GetType().GUID;

	/// <summary>
	/// Behaviour options supported by this view mode.
	/// </summary>
	public ViewModeBehaviour Behaviour { get; set; }


	/// <summary>
	/// Overrides of this function may return named view mode values such as mouse tracking points.
	/// </summary>
	/// <param name="name">Name of the value.</param>
	/// <returns>Object value requested in case of success and null otherwise.</returns>
	public virtual object? GetNamedValue(string name) =>
		null;

	/// <summary>
	/// When true, the view mode ends automatically when tracking ends.
	/// </summary>
	public bool AutoEnd { get; set; }

	
	/// <summary>
	/// When key is pressed during view mode navigation control, view mode is ended cancelling the navigation control.
	/// </summary>
	public Key CancelKey { get; set; }


	/// <summary>
	/// Override of <inheritdoc/>
	/// </summary>
	public virtual void OnMouseDown(MouseButtonEventArgs e) {
		// Any press of the tracked button restarts tracking from the new press position, even
		// while tracking is already active.
		if (e.ChangedButton == _trackBtn) {
			_anchorPos = _lastMousePos = _nav.PixelTransform.GetMousePixelPosition(e);
			_isTrackingMouse = StartTracking();
			_mouseCaptured = _isTrackingMouse && _nav.CaptureMouse();
			e.Handled = true;
		}
	}

	/// <summary>
	/// Override of <inheritdoc/>
	/// </summary>
	public virtual void OnMouseUp(MouseButtonEventArgs e) {
		// A release is ignored unless tracking is active, so a release after a failed
		// StartTracking is not consumed.
		if (e.ChangedButton == _trackBtn && _isTrackingMouse) {
			EndTracking(true);
			e.Handled = true;
		}
	}

	/// <summary>
	/// Override of <inheritdoc/>
	/// </summary>
	public virtual void OnMouseMove(MouseEventArgs e) {
	}

	/// <summary>
	/// Override of <inheritdoc/>
	/// </summary>
	public virtual void OnMouseWheel(MouseWheelEventArgs e) {
	}

	/// <summary>
	/// Override of <inheritdoc/>
	/// </summary>
	public virtual void OnKeyDown(KeyEventArgs e) {
		// Key.None disables cancelling; a mode built with the cursor instance constructor leaves
		// the key at its default value.
		if (CancelKey != Key.None && e.Key == CancelKey)
			End(true);
	}

	/// <summary>
	/// Override of <inheritdoc/>
	/// </summary>
	public virtual void OnKeyUp(KeyEventArgs e) {
	}

	/// <summary>
	/// Override of <inheritdoc/>
	/// </summary>
	public virtual void OnLostMouseCapture(MouseEventArgs e) =>
		EndTracking(false);
	
	/// <summary>
	/// Function to do specialized jobs when mouse button down event to start is detected on navigator. Typically, it does some initialization on the view mode.
	/// </summary>
	/// <returns>If false is returned, tracking won't be performed unless it's retried by mouse down event again.</returns>
	protected virtual bool StartTracking() =>
		true;

	/// <summary>
	/// Function to do specialized jobs when mouse button is released to end tracking, or view navigator loses mouse capture. Typically, it should perform its own clean up routines.
	/// </summary>
	/// <param name="apply">When true, values being changed while the mouse button is down are applied to the view navigator. Otherwise, the values should be discarded and tracking should be canceled.</param>
	protected virtual void EndTracking(bool apply) {
		// Tracking stops and capture is released whether or not the changes are applied.
		ReleaseMouse();
		// With AutoEnd set, losing capture also ends the mode, and as not canceled.
		if (AutoEnd)
			End(false);
	}


	/// <summary>
	/// Releases mouse if captured and cleans up internal state values.
	/// </summary>
	protected void ReleaseMouse() {
		// The flag guards against releasing a capture this mode never took.
		if (_mouseCaptured) {
			_nav.ReleaseMouseCapture();
			_mouseCaptured = false;
		}
		_isTrackingMouse = false;
	}


	/// <summary>
	/// Override of <inheritdoc/>
	/// </summary>
	public virtual void Dispose() {
		_isTrackingMouse = false;
	}


	/// <summary>
	/// Help string for left mouse button.
	/// </summary>
	public string? LMBHint {
		get => _hintLMB;
		protected set {
			if (value != _hintLMB) {
				_hintLMB = value;
				NotifyPropertyChanged();
			}
		}
	}

	/// <summary>
	/// Help string for right mouse button.
	/// </summary>
	public string? RMBHint {
		get => _hintRMB;
		protected set {
			if (value != _hintRMB) {
				_hintRMB = value;
				NotifyPropertyChanged();
			}
		}
	}


	/// <summary>
	/// Help string for middle mouse button.
	/// </summary>
	public string? MMBHint {
		get => _hintMMB;
		protected set {
			if (value != _hintMMB) {
				_hintMMB = value;
				NotifyPropertyChanged();
			}
		}
	}

}
}
