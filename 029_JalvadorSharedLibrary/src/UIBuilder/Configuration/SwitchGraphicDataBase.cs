/*
 * Builds the bindable state for drawing a switch graphic from a UISetupGraphic configuration and
 * an optional item. The constructor copies the levels, text, orientation and axes flag from the
 * configuration. When an item is given, it asks the item manager for the item's value holder and
 * its min and max, which set the drawn range. If the configuration's change type is not No, it
 * subscribes to the item's value changes so that UpdateSwitchPosition moves the switch as the
 * value changes, and Dispose removes that subscription. Every property raises a change
 * notification only when the new value differs from the old one.
 */
namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Media;

	using BaseLib;
	using View.UIBuilders;

	/// <summary>
	/// Contains data for switch graphic representation.
	/// </summary>
	public abstract class SwitchGraphicDataBase<T> : NotifyPropertyChangedBase, IDisposable
		where T : class
	{
		#region Fields

		/// <summary>
		/// Serves every item query. The constructor dereferences it whenever the parameter is
		/// non-null, so it must be supplied in that case.
		/// </summary>
		private IUIBuilderItemManager<T> _itemManager;
		/// <summary>
		/// Read by UpdateSwitchPosition and the change handler. Dispose sets it to null, so any
		/// later Dispose call skips the detach.
		/// </summary>
		private T _item;

		private int _graphicStart;
		private int _graphicEnd;
		private int _initialLevel;
		private int _endLevel;
		private int _switchPosition;
		private string _text;
		private UISetupGraphic.GraphicOrientation _orientation;
		private bool _showAxes;
		private Brush _curveBrush;
		private Brush _axesBrush;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets the switch graphic configuration.
		/// </summary>
		protected UISetupGraphic Configuration { get; }

		/// <summary>
		/// Gets the item manager.
		/// </summary>
		protected IUIBuilderItemManager<T> ItemManager => this._itemManager;

		#endregion Properties

		#region Construction and Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="SwitchGraphicDataBase{T}"/> class.
		/// </summary>
		/// <param name="configuration">The switch graphic configuration.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="itemManager">The item manager class instance.</param>
		/// <exception cref="ArgumentNullException"><paramref name="configuration"/> is <c>null</c>.</exception>
		protected SwitchGraphicDataBase(UISetupGraphic configuration, T parameter, IUIBuilderItemManager<T> itemManager)
		{
			this.Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

			this.InitialLevel = configuration.InitialLevel;
			this.EndLevel = configuration.EndLevel;
			this.Text = configuration.Text;
			this.Orientation = configuration.Orientation;
			this.ShowAxes = configuration.ShowAxes;
			// Both fields are stored before the item block below, because UpdateSwitchPosition
			// reads them during construction.
			this._item = parameter;
			this._itemManager = itemManager;

			if (parameter != null)
			{
				this.Value = this._itemManager.GetValueHolder(parameter, false);

				// GraphicStart changes only when the manager reports a minimum; otherwise it keeps
				// its default of 0. Taking the smaller of the minimum and SwitchValue keeps the
				// switch point inside the range.
				if (this.ItemManager.GetMinValue(parameter, out var minValue))
				{
					this.GraphicStart = Math.Min(minValue, configuration.SwitchValue);
				}

				// GraphicEnd likewise stays 0 unless a maximum is reported, and it is widened to
				// include SwitchValue.
				if (this.ItemManager.GetMaxValue(parameter, out var maxValue))
				{
					this.GraphicEnd = Math.Max(maxValue, configuration.SwitchValue);
				}

				// Adds a margin of a tenth of the range on each side, truncated toward zero. For
				// example, min 0, max 100 and switch value 50 give range 100, so the graphic spans
				// -10 to 110. A range of 9 gives a margin of 0.
				int range = this.GraphicEnd - this.GraphicStart;
				this.GraphicStart -= (int)(range * 0.1);
				this.GraphicEnd += (int)(range * 0.1);

				// The handler is attached before the first update, so the switch follows the live
				// value from the start.
				if (configuration.Change != UISetupGraphic.ChangeType.No)
				{
					this._itemManager.AttachValueChangeHandler(parameter, this.Value_PropertyChanged);
					this.UpdateSwitchPosition();
				}
				else
				{
					// With ChangeType.No the switch stays fixed at the configured value and no
					// handler is attached.
					this.SwitchPosition = configuration.SwitchValue;
				}
			}

			// Only Trigger selects its own curve brush; Standard and any other value use the
			// standard line brush.
			switch (configuration.Colour)
			{
				case UISetupGraphic.GraphicColours.Standard:
					this.CurveBrush = Application.Current.Resources["brushBasicSetupGraphicsLine"] as Brush;
					break;
				case UISetupGraphic.GraphicColours.Trigger:
					this.CurveBrush = Application.Current.Resources["brushBasicSetupGraphicsLineTrigger"] as Brush;
					break;
				default:
					this.CurveBrush = Application.Current.Resources["brushBasicSetupGraphicsLine"] as Brush;
					break;
			}

			// The axes brush is set for every configuration, whether or not an item was given.
			this.AxesBrush = Application.Current.Resources["brushBasicSetupGraphicsAxes"] as Brush;
		}

		#endregion Construction and Destruction

		#region Events Handling

		/// <summary>
		/// Reacts only when the manager classifies the event as a value change and reports the item
		/// as valid. Other property changes, or invalid values, leave the switch where it is.
		/// </summary>
		private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this._itemManager.IsValueChanged(e))
			{
				if (this._itemManager.IsValid(this._item))
				{
					this.UpdateSwitchPosition();
				}
			}
		}

		#endregion Events Handling

		#region Private methods

		/// <summary>
		/// Updates the switch position.
		/// </summary>
		protected void UpdateSwitchPosition()
		{
			// The item's value arrives as text. If it does not parse as an int, SwitchPosition is
			// left unchanged.
			var parameterValue = this._itemManager.GetItemValue(this._item);
			if (int.TryParse(parameterValue, out var value))
			{
				switch (this.Configuration.Change)
				{
					case UISetupGraphic.ChangeType.No:
						this.SwitchPosition = this.Configuration.SwitchValue;
						break;
					// Zero counts as positive. For example, a value of 30 moves the switch to 30,
					// while -5 puts it back at SwitchValue.
					case UISetupGraphic.ChangeType.WhenPositive:
						this.SwitchPosition = value >= 0 ? value : this.Configuration.SwitchValue;
						break;
					// A value of -5 moves the switch to -5, while 0 or any positive value puts it
					// back at SwitchValue.
					case UISetupGraphic.ChangeType.WhenNegative:
						this.SwitchPosition = value < 0 ? value : this.Configuration.SwitchValue;
						break;
					// Any other change type leaves the switch position unchanged.
					default:
						break;
				}
			}
		}

		#endregion Private methods

		#region IDisposable

		/// <inheritdoc />
		public void Dispose()
		{
			// Takes a local copy and clears the field before detaching. This way the handler,
			// which reads _item, no longer sees a disposed item, and a repeated Dispose does
			// nothing.
			var parameter = this._item;
			this._item = null;

			if (parameter != null)
			{
				this._itemManager.DetachValueChangeHandler(parameter, this.Value_PropertyChanged);
			}
		}

		#endregion IDisposable

		#region Properties

		/// <summary>
		/// Gets the instance of value or value holder.
		/// </summary>
		public object Value { get; }

		/// <summary>
		/// Gets the graphic range start value.
		/// </summary>
		public int GraphicStart
		{
			get => this._graphicStart;
			set
			{
				if (this._graphicStart != value)
				{
					this._graphicStart = value;
					this.NotifyPropertyChanged(nameof(this.GraphicStart));
				}
			}
		}

		/// <summary>
		/// Gets the graphic range end value.
		/// </summary>
		public int GraphicEnd
		{
			get => this._graphicEnd;
			set
			{
				if (this._graphicEnd != value)
				{
					this._graphicEnd = value;
					this.NotifyPropertyChanged(nameof(this.GraphicEnd));
				}
			}
		}

		/// <summary>
		/// Gets the beginning graph level.
		/// </summary>
		public int InitialLevel
		{
			get => this._initialLevel;
			set
			{
				if (this._initialLevel != value)
				{
					this._initialLevel = value;
					this.NotifyPropertyChanged(nameof(this.InitialLevel));
				}
			}
		}

		/// <summary>
		/// Gets the ending graph level.
		/// </summary>
		public int EndLevel
		{
			get => this._endLevel;
			set
			{
				if (this._endLevel != value)
				{
					this._endLevel = value;
					this.NotifyPropertyChanged(nameof(this.EndLevel));
				}
			}
		}

		/// <summary>
		/// Gets switch position value.
		/// </summary>
		public int SwitchPosition
		{
			get => this._switchPosition;
			set
			{
				if (this._switchPosition != value)
				{
					this._switchPosition = value;
					this.NotifyPropertyChanged(nameof(this.SwitchPosition));
				}
			}
		}

		/// <summary>
		/// Gets switch graphic text.
		/// </summary>
		public string Text
		{
			get => this._text;
			set
			{
				if (this._text != value)
				{
					this._text = value;
					this.NotifyPropertyChanged(nameof(this.Text));
				}
			}
		}

		/// <summary>
		/// Gets the graphic orientation.
		/// </summary>
		public UISetupGraphic.GraphicOrientation Orientation
		{
			get => this._orientation;
			set
			{
				if (this._orientation != value)
				{
					this._orientation = value;
					this.NotifyPropertyChanged(nameof(this.Orientation));
				}
			}
		}

		/// <summary>
		/// Gets the flag indicating whether show axes.
		/// </summary>
		public bool ShowAxes
		{
			get => this._showAxes;
			set
			{
				if (this._showAxes != value)
				{
					this._showAxes = value;
					this.NotifyPropertyChanged(nameof(this.ShowAxes));
				}
			}
		}

		/// <summary>
		/// Gets the curve drawing brush.
		/// </summary>
		public Brush CurveBrush
		{
			get => this._curveBrush;
			set
			{
				if (this._curveBrush != value)
				{
					this._curveBrush = value;
					this.NotifyPropertyChanged(nameof(this.CurveBrush));
				}
			}
		}

		/// <summary>
		/// Gets the axes drawing brush.
		/// </summary>
		public Brush AxesBrush
		{
			get => this._axesBrush;
			set
			{
				if (this._axesBrush != value)
				{
					this._axesBrush = value;
					this.NotifyPropertyChanged(nameof(this.AxesBrush));
				}
			}
		}

		#endregion Properties
	}
}
