/*
 * Wraps a WPF Pen with a solid-color brush as an editable model with bindable Color and Thickness.
 * ApplyChanges writes both values into the target pen, passes the result to each ITarget (a
 * reflected property or a resource dictionary entry) and raises the refresh callback. When
 * IsHotTrack is on, each property change applies at once without adding a history entry. History
 * holds pen clones, newest first, and never repeats a color-and-thickness pair. LoadHistoryItem
 * copies a stored pen back into the two properties.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Jalvador.SharedLibrary.ColorTuner
{
	public class PenModel : ItemModel
	{
		private List<ITarget>	_targetApplicators;

		private Color	_color;
		public Color	Color
		{
			get { return _color; }
			set
			{
				if (_color != value)
				{
					_color = value;
					NotifyPropertyChanged("Color");
					if (IsHotTrack)
					{
						this.ApplyChanges(false);
					}
				}
			}
		}

		private double _thickness;
		public double Thickness
		{
			get { return _thickness; }
			set
			{
				if (_thickness != value)
				{
					_thickness = value;
					NotifyPropertyChanged("Thickness");
					if (IsHotTrack)
					{
						this.ApplyChanges(false);
					}
				}
			}
		}

		public PenModel(Pen pen, object container, System.Reflection.PropertyInfo pi, UpdateVisualsNotifier toRefresh) : this(pen, pi.Name, new List<ITarget>() { new PropertyTarget(container, pi) }, toRefresh)
		{
		}
		public PenModel(Pen pen, System.Windows.ResourceDictionary container, object key, UpdateVisualsNotifier toRefresh) : this(pen, key.ToString(), new List<ITarget>() { new ResourceItemTarget(container, key) }, toRefresh)
		{
		}

		/// <summary>
		/// Pens whose brush is not a SolidColorBrush are rejected first, since ApplyToTarget and
		/// the constructor both cast the brush. Color and Thickness are copied from the pen through
		/// their setters, and the starting state is then stored as the first history entry.
		/// </summary>
		private PenModel(Pen pen, string name, List<ITarget> targetApplicatos, UpdateVisualsNotifier toRefresh) : base(pen, name, toRefresh)
		{
			if (!(pen.Brush is SolidColorBrush))
			{
				throw new ArgumentException(Properties.Localizable.StrOnlyPenWithSolidColorBrushIfSupportedSoFar);
			}

			_targetApplicators = targetApplicatos ?? new List<ITarget>();

			SolidColorBrush brush = (SolidColorBrush)pen.Brush;
			this.Color = brush.Color;
			this.Thickness = pen.Thickness;
			this.PushCurrentToHistory();
		}

		/// <summary>
		/// Frozen brushes and pens cannot be changed, so each is cloned first and the clone is
		/// returned in result while the original stays as it was. For example, if only Thickness
		/// differs, the brush is reused unchanged and only the pen is cloned (when frozen) before
		/// its thickness is set.
		/// </summary>
		protected bool ApplyToTarget(out Pen result)
		{
			bool applyChanges = false;
			Pen targetPen = (Pen)Target;
			SolidColorBrush targetBrush = (SolidColorBrush)targetPen.Brush;

			if (targetBrush.Color != this.Color)
			{
				if (targetBrush.IsFrozen)
				{
					targetBrush = targetBrush.Clone();
				}
				targetBrush.Color = this.Color;
				applyChanges = true;
			}
			if (targetPen.Thickness != this.Thickness)
			{
				applyChanges = true;
			}
			if (applyChanges)
			{
				if (targetPen.IsFrozen)
				{
					targetPen = targetPen.Clone();
				}
				targetPen.Thickness = this.Thickness;
				targetPen.Brush = targetBrush;

				_toRefresh?.Invoke(this);
			}
			result = targetPen;
			return applyChanges;
		}

		public override string ApplyChanges(bool addToHistory)
		{
			if (ApplyToTarget(out Pen result))
			{
				// Target is replaced before the applicators run, so they receive the possibly
				// cloned pen rather than the frozen original.
				Target = result;
				foreach (var item in _targetApplicators)
				{
					item.ApplyTarget(Target);
				}
				_toRefresh?.Invoke(this);
			}
			if (addToHistory)
			{
				this.PushCurrentToHistory();
			}
			return null;
		}

		public override void PushCurrentToHistory()
		{
			Pen current = (Pen)Target;
			SolidColorBrush colorBrush = current.Brush as SolidColorBrush;
			if (colorBrush == null)
			{
				return;
			}

			// An entry counts as a duplicate only when both thickness and color match; entries
			// whose brush is not solid are skipped.
			foreach (var hist_item_brush in History)
			{
				Pen historyPen = (Pen)hist_item_brush;

				if (current.Thickness != historyPen.Thickness)
				{
					continue;
				}

				SolidColorBrush historyBrush = historyPen.Brush as SolidColorBrush;
				if (historyBrush == null)
				{
					continue;
				}

				if (historyBrush.Color.Equals(colorBrush.Color))
				{
					return;
				}
			}

			History.Insert(0, current.Clone());
		}

		public override void LoadHistoryItem(object item)
		{
			Pen pen = (Pen)item;
			if (pen != null)
			{
				SolidColorBrush brush = pen.Brush as SolidColorBrush;
				if (brush != null)
				{
					// Only differing values are set, and Color is set before Thickness, so with
					// hot tracking each setter may apply its own change separately.
					if (brush.Color != this.Color || pen.Thickness != this.Thickness)
					{
						this.Color = brush.Color;
						this.Thickness = pen.Thickness;
					}
				}
			}
		}
	}
}
