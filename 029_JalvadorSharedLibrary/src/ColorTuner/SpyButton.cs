using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Documents;
using System.Windows.Shapes;

namespace Jalvador.SharedLibrary.ColorTuner
{
	/// <summary>
	/// Represents a button that when pressed enters tracking mode. In tracking mode, the mouse takes
	/// the shape of the specified cursor. When the mouse hovers over an element in any window, a hover 
	/// adorner is created. When the mouse is released, the tracking mode is canceled and the SpyTarget 
	/// event is raised.
	/// </summary>
	public class SpyButton : Button
	{
		/// <summary>
		/// When this changes, the button cursor swaps between the spy cursor and the default one.
		/// </summary>
		public static readonly DependencyProperty IsTrackingProperty = DependencyProperty.Register(nameof(IsTracking), typeof(bool), typeof(SpyButton), new PropertyMetadata(false, OnIsTrackingChanged));
		public bool IsTracking { get => (bool)GetValue(IsTrackingProperty); set => SetValue(IsTrackingProperty, value); }

		static void OnIsTrackingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
				((SpyButton)d).Cursor = ((SpyButton)d)._spyCursor;
			else
				((SpyButton)d).Cursor = null;
		}

		#region Target class & HoverAdorner class
		/// <summary>
		/// Represents an element under the mouse cursor
		/// </summary>
		class Target
		{
			public FrameworkElement _element;
			private AdornerLayer _adornerLayer;
			private HoverAdorner _currentAdorner;

			internal void Reset()
			{
				RemoveCurrentAdorner();
			}

			/// <summary>
			/// Keeps at most one adorner. Windows and elements without an adorner layer are not
			/// highlighted, but they still become _element.
			/// </summary>
			internal void Set(UIElement uie, Window wnd)
			{
				FrameworkElement fe = uie as FrameworkElement;
				// Once fe is known to be non-null, the null test inside this block can never be
				// true.
				if (fe != _element && fe != null)
				{
					if (fe == null || fe is Window)
					{
						RemoveCurrentAdorner();
						_element = fe;
						return;
					}

					AdornerLayer layer = AdornerLayer.GetAdornerLayer(fe);
					if (layer == null)
					{
						RemoveCurrentAdorner();
						_element = fe;
						return;
					}

					if (_adornerLayer != null && _adornerLayer != layer)
					{
						RemoveCurrentAdorner();
					}

					// The adorner is only rebuilt when it belongs to a different element, which
					// avoids flicker on repeated hits.
					if (_currentAdorner?.AdornedElement != fe)
					{
						RemoveCurrentAdorner();

						_currentAdorner = new HoverAdorner(fe);
						layer.Add(_currentAdorner);
						_adornerLayer = layer;
					}
				}
				// Runs even when no adorner was added, so a click can still report that element.
				_element = fe;
			}

			private void RemoveCurrentAdorner()
			{
				if (_adornerLayer != null && _currentAdorner != null)
				{
					_adornerLayer.Remove(_currentAdorner);
					_currentAdorner = null;
					_adornerLayer = null;
				}
			}
		}

		/// <summary> 
		/// Draws a red adorner around the given element
		/// </summary>
		private class HoverAdorner : Adorner
		{
			private readonly Rectangle _rectangle;

			public HoverAdorner(UIElement adornedElement) : base(adornedElement)
			{
				_rectangle = new Rectangle
				{
					Stroke = Brushes.Red,
					StrokeThickness = 2,
					IsHitTestVisible = false,
				};
				AddVisualChild(_rectangle);
			}

			protected override int VisualChildrenCount
			{
				get { return 1; }
			}

			protected override Visual GetVisualChild(int index)
			{
				return _rectangle;
			}

			protected override Size ArrangeOverride(Size finalSize)
			{
				_rectangle.Arrange(new Rect(new Point(0, 0), finalSize));
				return finalSize;
			}
		}
		#endregion
		////////////////////////////////////////////////////////////////////////////////////////
		#region SpyEventArgs for SpyTarget event
		public class SpyEventArgs : EventArgs
		{
			public FrameworkElement Target { get; private set; }

			public SpyEventArgs(FrameworkElement target)
			{
				Target = target;
			}
		}
		#endregion
		/// <summary>
		/// SpyTarget event - called when the mouse has been released while in tracking mode.
		/// </summary>
		public event SpyTargetDelegate SpyTarget;
		public delegate void SpyTargetDelegate(object sender, SpyEventArgs args);

		/// <summary>
		/// When the mouse hovers over an element, that element gets an hover adorner drawn around it.
		/// </summary>
		private Target _target = new Target();
		private Cursor _spyCursor;

		public SpyButton()
		{
			// The cursor is loaded from a pack resource of the JalvadorSharedLibrary assembly; creating the
			// button throws if that resource is missing.
			var streamInfo = Application.GetResourceStream(new Uri("pack://application:,,,/JalvadorSharedLibrary;component/ColorTuner/Resources/Spy.cur", UriKind.Absolute));
			_spyCursor = new Cursor(streamInfo.Stream);
		}
		private void SetTrackingOn()
		{
			_target.Reset();
			_target._element = null;
			// Tracking starts only if the mouse capture succeeds, because mouse moves outside the
			// button arrive only while captured.
			this.IsTracking = this.CaptureMouse();
		}

		private void SetTrackingOff()
		{
			_target.Reset();
			this.IsTracking = false;
			if (Mouse.Captured == this)
			{
				this.ReleaseMouseCapture();
			}
		}

		#region Events
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			SetTrackingOn();
			base.OnPreviewMouseDown(e);
		}

		/// <summary>
		/// The event is raised before tracking is turned off, because Reset does not clear
		/// _element.
		/// </summary>
		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			if (this.IsTracking && _target._element != null)
			{
				SpyTarget?.Invoke(this, new SpyEventArgs(_target._element));
			}
			SetTrackingOff();
			base.OnPreviewMouseUp(e);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				SetTrackingOff();
			}

			base.OnPreviewKeyDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (this.IsTracking)
			{
				// Every application window is hit-tested, so the last window with a hit decides
				// the highlighted element.
				foreach (Window wnd in Application.Current.Windows)
				{
					// Positions are relative to each window, which works because the mouse is
					// captured.
					Point point = e.GetPosition(wnd);

					HitTestResult result = VisualTreeHelper.HitTest(wnd, point);
					if (result != null)
					{
						UIElement element = result.VisualHit as UIElement;
						if (element != this._target._element)
						{
							if (element == null)
								this._target.Reset();
							else
								this._target.Set(element, wnd);
						}
					}
				}
			}
			base.OnMouseMove(e);
		}

		/// <summary>
		/// Losing capture, for example through Alt+Tab, also ends tracking, so the cursor and
		/// adorner do not stay behind.
		/// </summary>
		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			SetTrackingOff();
			base.OnLostMouseCapture(e);
		}
		#endregion
	}
}
