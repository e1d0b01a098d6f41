/*
 * Exposes a SolidColorBrush's color as a bindable property and writes changes back through one
 * ITarget, which is either a reflected property or a resource dictionary entry. ApplyChanges
 * clones a frozen brush before setting its color, stores the result as Target, hands it to the
 * applicator and calls the refresh callback. With IsHotTrack on, each color change applies
 * immediately. History keeps brush clones, newest first, with no repeated color.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace Jalvador.SharedLibrary.ColorTuner
{
	/// <summary>
	/// Just mini wrapper around SolidColorBrush and basic support for operation with the instance.
	/// </summary>
	public class SolidColorBrushModel : ItemModel
	{
		private ITarget _targetApplicator = null;

		private Color _color;
		public Color Color
		{
			get
			{
				return _color;
			}
			set
			{
				if (_color != value)
				{
					_color = value;
					NotifyPropertyChanged("Color");

					if (this.IsHotTrack)
					{
						this.ApplyChanges(false);
					}
				}
			}
		}
		public SolidColorBrushModel(SolidColorBrush b, object container, PropertyInfo pi, UpdateVisualsNotifier toRefresh) : this(b, pi.Name, toRefresh)
		{
			_targetApplicator = new PropertyTarget(container, pi);
		}
		public SolidColorBrushModel(SolidColorBrush b, ResourceDictionary container, object key, UpdateVisualsNotifier toRefresh) : this(b, key.ToString(), toRefresh)
		{
			_targetApplicator = new ResourceItemTarget(container, key);
		}

		/// <summary>
		/// The Color set here equals the target's own color, so even with hot tracking nothing is
		/// applied before the public constructors assign _targetApplicator after this body runs.
		/// </summary>
		protected SolidColorBrushModel(SolidColorBrush b, string name, UpdateVisualsNotifier toRefresh) : base(b, name, toRefresh)
		{
			this.Color = b.Color;
			this.PushCurrentToHistory();
		}

		protected bool ApplyParametersToTarget(out SolidColorBrush result)
		{
			SolidColorBrush target = (SolidColorBrush)Target;
			if (target.Color != this.Color)
			{
				if (target.IsFrozen)
				{
					target = target.Clone();
				}
				target.Color = this.Color;
				result = target;
				return true;
			}
			result = target;
			return false;
		}

		public override string ApplyChanges(bool addToHistory)
		{
			if (this.ApplyParametersToTarget(out SolidColorBrush result))
			{
				this.Target = result;
				_targetApplicator.ApplyTarget(this.Target);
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
			SolidColorBrush current = Target as SolidColorBrush;
			if(current == null)
				return;

			// Each history entry is cast to SolidColorBrush; a matching color anywhere in the list
			// stops the insert.
			foreach (SolidColorBrush hist_item_brush in History)
			{
				if (current.Color == hist_item_brush.Color)
				{
					return;
				}
			}
			History.Insert(0, current.Clone());
		}

		public override void LoadHistoryItem(object item)
		{
			SolidColorBrush brush = item as SolidColorBrush;
			if (brush != null)
			{
				if (brush.Color != this.Color)
				{
					this.Color = brush.Color;
				}
			}
		}
	}
}
