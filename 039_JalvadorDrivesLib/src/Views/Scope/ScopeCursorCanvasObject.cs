/*
 * Draws one of a curve's two cursors as a dashed line child and lets the user drag it. The
 * constructor subscribes to the parent curve's PropertyChanged and its viewport's Update events,
 * and both recompute the line through UpdateCursor. Move converts a drag position back to source
 * coordinates and writes it to Cursor1 or Cursor2 on the curve. Dispose unsubscribes and clears
 * the parent. After that, Move and UpdateCursor do nothing and the parent colors are no longer
 * copied.
 */
using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Views;
using static Jalvador.DrivesLib.Models.Component_Scope;

namespace Jalvador.DrivesLib.Views.Scope
{
	internal class ScopeCursorCanvasObject: CanvasObjectBase, IMoveable
	{
		/// <summary>
		/// Chooses which of the curve's two cursor values this object shows and moves.
		/// </summary>
		private bool _isCursor1;

		private ScopeCurveCanvasObject _parent;
		private RendererBase<ScopeCursorCanvasObject> _renderer;

		private CanvasObjectLine _cursorLine;
		private CanvasObjectPoint[] _cursorPts = new CanvasObjectPoint[2];

		#region Constructor

		public ScopeCursorCanvasObject( ScopeCurveCanvasObject parent, bool isCursor1, ICoordTransform transform,
			IViewSettings settings )
			: base( transform, settings )
		{
			_isCursor1 = isCursor1;

			_parent = parent;
			_renderer = new RendererBase<ScopeCursorCanvasObject>( this );

			_cursorPts[0] = new CanvasObjectPoint( 0, 0, transform, settings );
			_cursorPts[1] = new CanvasObjectPoint( 0, 0, transform, settings );
			_cursorLine = new CanvasObjectLine( _cursorPts[0], _cursorPts[1], transform, DashStyle.Dash, null, settings );

			_cursorLine.LineWidth = 2;

			// These handlers tie this object to the curve and viewport for their lifetime until
			// Dispose removes them.
			_parent.Curve.PropertyChanged += OnCurvePropertyChanged;
			_parent.Viewport.Update += OnViewportUpdate;

			AddChild( _cursorLine );

			ApplyColorScheme();
			UpdateCursor();
		}

		#endregion

		public bool IsAbsolute => true;

		public void Move( ICoordTransform localToScreen, double x, double y )
		{
			if (_parent == null)
				return;

			if (_parent.Curve.EnableCursor)
			{
				// screen -> local coords
				localToScreen.ConvertBack( ref x, ref y );

				// local -> source coords
				Transform.ConvertBack( ref x, ref y );

				// Horizontal cursors carry a Y value and vertical ones an X value, so only the
				// matching coordinate of the drag is stored.
				if (_parent.Curve.CursorMode == CursorMode.Horizontal) // y-should be moved
				{
					if (_isCursor1)
						_parent.Curve.Cursor1 = y;
					else
						_parent.Curve.Cursor2 = y;

					UpdateCursor();
				}
				else if (_parent.Curve.CursorMode == CursorMode.Vertical) // x-should be moved
				{
					if (_isCursor1)
						_parent.Curve.Cursor1 = x;
					else
						_parent.Curve.Cursor2 = x;

					UpdateCursor();
				}
			}
		}

		private void OnViewportUpdate( object sender, EventArgs e )
		{
			UpdateCursor();
		}

		private void OnCurvePropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			if (e.PropertyName == "EnableCursor" ||
			    e.PropertyName == "CursorMode" || e.PropertyName == "Cursor1" && _isCursor1 ||
			    e.PropertyName == "Cursor2" && !_isCursor1)
			{
				UpdateCursor();
			}
		}
		
		public override void Dispose()
		{
			if (_parent != null)
			{
				_parent.Curve.PropertyChanged -= OnCurvePropertyChanged;
				_parent.Viewport.Update -= OnViewportUpdate;
				_parent = null;
			}

			base.Dispose();
		}

		public override ICanvasObjectRenderer Renderer => _renderer;

		public override void ApplyColorScheme()
		{
			base.ApplyColorScheme();

			if (_parent != null)
			{
				// use the same colors as the parent curve
				ForegroundColor = _parent.ForegroundColor;
				SelectedColor = _parent.SelectedColor;

				foreach (ICanvasObject co in Children)
				{
					co.ForegroundColor = ForegroundColor;
					co.SelectedColor = SelectedColor;
				}
			}
		}

		/// <summary>
		/// Update the cursor lines to be in a 'big' rect at the current visible view range
		/// </summary>
		private void UpdateCursor()
		{
			if (_parent == null)
			{
				return;
			}

			if (!_parent.Curve.EnableCursor)
			{
				IsVisible = false;
				return;
			}

			IsVisible = true;

			double x1;
			double y1;
			double x2;
			double y2;
			_parent.Viewport.GetVisibleExtents( null, out x1, out y1, out x2, out y2 );
			// The line reaches half the visible size beyond each edge; e.g. visible x from 0 to
			// 100 gives w 50 and a line from -50 to 150.
			var w = Math.Abs( x2 - x1 ) * 0.5;
			var h = Math.Abs( y1 - y2 ) * 0.5;

			if (_parent.Curve.CursorMode == CursorMode.Horizontal) // y-cursor
			{
				double t = 0;

				var val = _isCursor1 ? _parent.Curve.Cursor1 : _parent.Curve.Cursor2;
				// Only the converted Y is used, so the placeholder X of 0 has no effect.
				Transform.Convert( ref t, ref val );
				_cursorPts[0].Y = _cursorPts[1].Y = val;
				_cursorPts[0].X = x1 - w;
				_cursorPts[1].X = x2 + w;
			}
			else if (_parent.Curve.CursorMode == CursorMode.Vertical) // x-cursor
			{
				var val = _isCursor1 ? _parent.Curve.Cursor1 : _parent.Curve.Cursor2;
				double i = 0;
				Transform.Convert( ref val, ref i );
				_cursorPts[0].X = _cursorPts[1].X = val;
				_cursorPts[0].Y = y1 + h;
				_cursorPts[1].Y = y2 - h;
			}

			// Colors are reapplied after every update so the line keeps the parent curve's current
			// colors.
			ApplyColorScheme();
		}

		public override ICanvasObject HitTest( ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX,
			out double hitY )
		{
			if (base.HitTest( localToScreenTransform, screenX, screenY, out hitX, out hitY ) != null)
				return this; // any child clicked -> return parent

			return null;
		}
	}
}
