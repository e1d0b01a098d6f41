/*
 * Drives mouse and keyboard navigation for ScopeView through a stacked mode manager. The default
 * mode is ModeYt when the view's Mode is Yt and ModeXY otherwise, and it is swapped whenever that
 * property changes. ModeYt moves scope cursors by dragging and scrolls in time through
 * NormalizedOffset. ModeXY pans and zooms the view. Both modes work from the base class's tracking
 * state: _isTrackingMouse, _anchorPos (the press point) and _lastMousePos.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
	/// <summary>
	/// Navigator of the 2D scope view: the time view's mode (cursor dragging, horizontal scroll) or
	/// the XY view's (pan, zoom), as the view's mode is; every mouse move reports what is under the
	/// mouse through MouseOverEvent.
	/// </summary>
	public class ScopeViewNavigator : ViewNavigatorWithMouseActivation
	{
		/// <summary>
		/// The info struct is passed by reference, so every subscriber sees and can change the same
		/// instance.
		/// </summary>
		public delegate void MouseOverHandler(ref MouseOverInfo mouseOverInfo);
		public event MouseOverHandler MouseOverEvent;

		readonly ScopeView _view;
		readonly StackedModeManager _modeManager;
		readonly ModeYt _modeYt;
		readonly ModeXY _modeXY;

		public ScopeViewNavigator(ScopeView view) : base(view)
		{
			_view = view;
			// The same manager is given to the base class and kept here, so the default mode can
			// be swapped later.
			ModeManager = _modeManager = new StackedModeManager();
			_modeYt = new ModeYt(this);
			_modeXY = new ModeXY(this);
			// The default is set before subscribing, so the navigator starts in the view's current
			// mode.
			SetDefaultModeFromView();
			_view.PropertyChanged += OnView_PropertyChanged;
		}

		public ScopeView View { get { return _view; } }

		void OnView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ScopeView.Mode))
				SetDefaultModeFromView();
		}

		void SetDefaultModeFromView()
		{
			_modeManager.SetDefaultMode(_view.Mode == ViewMode.Yt ? (IViewMode)_modeYt : _modeXY);
		}

		/// <summary>The default mode takes every drag; none starts on a move.</summary>
		protected override bool OnActivateByMove(object sender, MouseEventArgs e)
		{
			return false;
		}

		protected override void OnMouseMove(object sender, MouseEventArgs e)
		{
			base.OnMouseMove(sender, e);
			// A fresh zeroed struct on every move, filled by the view from the pixel position
			// before subscribers get it.
			var info = default(MouseOverInfo);
			_view.UpdateMouseOver(PixelTransform.GetMousePixelPosition(e), ref info);
			MouseOverEvent?.Invoke(ref info);
		}

		public override void Dispose()
		{
			// Detaches from the view, which may outlive the navigator.
			_view.PropertyChanged -= OnView_PropertyChanged;
			base.Dispose();
		}
	}

	internal class ModeYt : ViewModeBase<ScopeViewNavigator>
	{
		/// <summary>
		/// A cursor's pixel offset at the press; moves add the horizontal drag distance to it.
		/// </summary>
		int _dragStartPixelOffset;
		/// <summary>
		/// Non-null only during a scroll drag started off any cursor; OnMouseMove picks scrolling
		/// by this value.
		/// </summary>
		double? _dragStartNormalizedOffset;

		public ModeYt(ScopeViewNavigator navigator) : base(navigator, (ComponentResourceKey)null, MouseButton.Left)
		{
			LMBHint = Properties.Localizable.StrOffsetHorizontally;
			MMBHint = Properties.Localizable.StrOffsetHorizontally;
		}

		public override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			// Continues only when the base mode took the press for its tracked button.
			if (!e.Handled)
				return;

			ScopeView scopeView = _nav.View;
			ScopeView.ScopeCursor cursor = scopeView.GetCursorFromPoint(_lastMousePos.X);
			if (cursor != null)
			{
				scopeView.DraggedCursor = cursor;
				_dragStartPixelOffset = cursor.PixelOffset;
				if (_nav.Cursor != Cursors.SizeWE)
					_nav.Cursor = Cursors.SizeWE;
			}
			else
			{
				_dragStartNormalizedOffset = scopeView.NormalizedOffset;
			}
		}

		public override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			if (!e.Handled)
				return;

			// Ends both kinds of drag, so later moves neither move a cursor nor scroll.
			_nav.View.DraggedCursor = null;
			_dragStartNormalizedOffset = null;
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			ScopeView scopeView = _nav.View;
			var pt = _nav.PixelTransform.GetMousePixelPosition(e);
			if (_isTrackingMouse)
			{
				if (scopeView.DraggedCursor != null)		// dragging cursors in Y
				{
					var dir = pt - _lastMousePos;
					int newOffset = _dragStartPixelOffset + (int)dir.X;
					// Clamped to the view width: with SizeXP 800, a start of 790 dragged 30 px
					// right gives 820, stored as 799.
					scopeView.DraggedCursor.PixelOffset = Math.Max(0, Math.Min(scopeView.SizeXP - 1, newOffset));
				}
				else if (_dragStartNormalizedOffset != null)      // dragging graphs in Y
				{   // update X in pannel coordinate
					var dirP = (pt.X - _anchorPos.X);
					// update scp, in screen scale
					scopeView.NormalizedOffset = _dragStartNormalizedOffset.Value - dirP / Math.Max(scopeView.SizeXP - 1, 1);
				}
				scopeView.RenderView();
				e.Handled = true;
			}
			// The resize arrow shows while hovering over a cursor or dragging one, otherwise the
			// plain arrow.
			if (scopeView.GetCursorFromPoint(pt.X) != null || scopeView.DraggedCursor != null)
			{
				if (_nav.Cursor != Cursors.SizeWE)
					_nav.Cursor = Cursors.SizeWE;
			}
			else if (_nav.Cursor != Cursors.Arrow)
				_nav.Cursor = Cursors.Arrow;
		}

		public override void OnMouseWheel(MouseWheelEventArgs e)
		{
			// One step per wheel event, whatever the delta's size: rolling up moves +1, rolling
			// down -1.
			_nav.View.OffsetInT(e.Delta > 0 ? 1 : -1);
			e.Handled = true;
		}

		public override void OnKeyDown(KeyEventArgs e)
		{
			bool bNoModifier = Keyboard.Modifiers == ModifierKeys.None;
			ScopeView scopeView = _nav.View;
			switch (e.Key)
			{
				default:
					// Unlisted keys return early without being marked handled.
					return;
				case Key.Home:
					if (bNoModifier)
					{
						scopeView.NormalizedOffset = 0;
						e.Handled = true;
					}
					break;
				case Key.End:
					if (bNoModifier)
					{
						scopeView.NormalizedOffset = scopeView.MaximumOffset;
						e.Handled = true;
					}
					break;
				case Key.Left:
					if (bNoModifier)
					{
						// Left scrolls +1 and Right -1, matching the wheel's up and down.
						scopeView.OffsetInT(+1);
						e.Handled = true;
					}
					break;
				case Key.Right:
					if (bNoModifier)
					{
						scopeView.OffsetInT(-1);
						e.Handled = true;
					}
					break;
			}
		}
	}

	internal class ModeXY : ViewModeBase<ScopeViewNavigator>
	{
		const double zoomStepP = 1.05;
		/// <summary>
		/// Equals 1/1.05, so one step in followed by one step out returns to the same scale.
		/// </summary>
		const double zoomStepM = 0.95238095238095238;

		Cursor _cursorPan;
		Cursor _cursorZoom;
		Point _startPan;

		public ModeXY(ScopeViewNavigator navigator) : base(navigator, (ComponentResourceKey)null, MouseButton.Left)
		{
			_cursorPan = ViewCursors.Pan;
			_cursorZoom = ViewCursors.Zoom;

			LMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrPanView;
			MMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomView;
			// Reads Shift only at construction; the key handlers below keep the hint current
			// afterwards.
			RMBHint = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)
				? Jalvador.SharedLibrary.Properties.Localizable.StrZoomView
				: Jalvador.SharedLibrary.Properties.Localizable.StrPanView;
		}

		public override void OnMouseUp(MouseButtonEventArgs e)
		{
			// Restores the pointer saved by the base mode before the base ends tracking.
			if (_nav.Cursor != _oldCursor)
				_nav.Cursor = _oldCursor;
			base.OnMouseUp(e);
		}

		public override void Start(MouseButton? track)
		{
			base.Start(track);
			// The pan at the start is the reference for pan drags: new pan = start pan + (mouse −
			// anchor).
			_startPan = _nav.View.Pan;
		}

		public override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);

			if (e.ChangedButton == _trackBtn)
				_startPan = _nav.View.Pan;
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if (_isTrackingMouse)
			{
				Point pt = _nav.PixelTransform.GetMousePixelPosition(e);
				ModifierKeys mods = Keyboard.Modifiers;
				bool bPressed = e.IsPressed(MouseButton.Left) || e.IsPressed(MouseButton.Right);
				// Unmodified left or right drag pans; Shift-drag or a middle-button drag zooms
				// about the press point.
				if (mods == ModifierKeys.None && bPressed)
				{
					if (_nav.Cursor != _cursorPan)
						_nav.Cursor = _cursorPan;
					_nav.View.Pan = new Point(_startPan.X + pt.X - _anchorPos.X, _startPan.Y + pt.Y - _anchorPos.Y);
					e.Handled = true;
				}
				if ((mods == ModifierKeys.Shift && bPressed) || e.IsPressed(MouseButton.Middle))
				{
					if (_nav.Cursor != _cursorZoom)
						_nav.Cursor = _cursorZoom;
					if (_lastMousePos.Y != pt.Y)
						_nav.View.ZoomBy(_anchorPos, _lastMousePos.Y > pt.Y ? zoomStepP : zoomStepM);
					_lastMousePos = pt;
					e.Handled = true;
				}
			}
			else if (_nav.Cursor != _oldCursor)
				_nav.Cursor = _oldCursor;

			// Moves not used for panning or zooming go to the base mode.
			if (!e.Handled)
				base.OnMouseMove(e);
		}

		public override void OnMouseWheel(MouseWheelEventArgs e)
		{
			// Zooms about the mouse position, one fixed step per wheel event.
			_nav.View.ZoomBy(_nav.PixelTransform.GetMousePixelPosition(e), e.Delta > 0 ? zoomStepP : zoomStepM);
			e.Handled = true;
		}

		public override void OnKeyDown(KeyEventArgs e)
		{
			ModifierKeys mods = Keyboard.Modifiers;
			bool bNoModifier = mods == ModifierKeys.None;
			bool bShiftModifier = mods == ModifierKeys.Shift;
			ScopeView scopeView = _nav.View;
			switch (e.Key)
			{
				case Key.A:
					if (bNoModifier)
					{
						scopeView.ZoomAll();
						e.Handled = true;
					}
					break;
				case Key.Up:
					if (bNoModifier)
					{
						// Arrow keys pan by 10 pixels; Shift+Up and Shift+Down zoom about the view
						// centre but leave the key unhandled, so the base also receives it.
						scopeView.Pan = scopeView.Pan + new Vector(0, -10);
						e.Handled = true;
					}
					else if (bShiftModifier)
						scopeView.ZoomBy(new Point(scopeView.ActualWidth / 2, scopeView.ActualHeight / 2), zoomStepP);
					break;
				case Key.Down:
					if (bNoModifier)
					{
						scopeView.Pan = scopeView.Pan + new Vector(0, 10);
						e.Handled = true;
					}
					else if(bShiftModifier)
						scopeView.ZoomBy(new Point(scopeView.ActualWidth / 2, scopeView.ActualHeight / 2), zoomStepM);
					break;
				case Key.Left:
					if (bNoModifier)
					{
						scopeView.Pan = scopeView.Pan + new Vector(-10, 0);
						e.Handled = true;
					}
					break;
				case Key.Right:
					if (bNoModifier)
					{
						scopeView.Pan = scopeView.Pan + new Vector(10, 0);
						e.Handled = true;
					}
					break;
				case Key.Add:
					if (bNoModifier)
					{
						scopeView.ZoomBy(new Point(scopeView.ActualWidth / 2, scopeView.ActualHeight / 2), zoomStepP);
						e.Handled = true;
					}
					break;
				case Key.Subtract:
					if (bNoModifier)
					{
						scopeView.ZoomBy(new Point(scopeView.ActualWidth / 2, scopeView.ActualHeight / 2), zoomStepM);
						e.Handled = true;
					}
					break;
				case Key.LeftShift:
				case Key.RightShift:
					// Holding Shift changes the right-button hint to zoom; OnKeyUp switches it
					// back to pan.
					RMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomView;
					break;
			}

			if(!e.Handled)
				base.OnKeyDown(e);
		}

		public override void OnKeyUp(KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.LeftShift:
				case Key.RightShift:
					RMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrPanView;
					break;
			}
			if (!e.Handled)
				base.OnKeyUp(e);
		}
	}
}
