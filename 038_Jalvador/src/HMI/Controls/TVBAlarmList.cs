/*
 * Holds the settings of an alarm view on top of the data grid: the alarm file, view mode, date and
 * time format, the selected recipe index and name, the log capacity and the selected data item.
 * Each setter stores a new value and raises that property's changed event only when the value
 * actually differs. No alarm data is loaded or drawn here; other code reacts to the events.
 */
using System;
using System.ComponentModel;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls {
	public	class	TVBAlarmList : TVBDataGrid {
		/// <summary>
		/// Default format string. DateTimeFormat compares strings by content, so assigning an equal
		/// string raises nothing.
		/// </summary>
		private		string				_dateTimeFormat = "yyyy-MM-dd HH:mm:ss";
		private		string				_alarmFile;
		/// <summary>
		/// Both selection indices start at -1 rather than 0.
		/// </summary>
		private		int					_selectedRecipeIndex = -1;
		private		int					_selectedDataItem = -1;

		[Description("Alarm file on the controller.")]
		[DefaultValue(null)]
		public string AlarmFile {
			get {
				return _alarmFile;
			}
			set {
				// String != compares contents, so setting "a" again after "a" does nothing and
				// raises no AlarmFileChanged; null to null also does nothing.
				if (value != _alarmFile) {
					_alarmFile = value;
					// The delegate is copied to a local before the null check, so a handler
					// removed between the check and the call cannot leave a null to invoke. Every
					// setter below repeats this pattern.
					EventHandler handler = AlarmFileChanged;
					if (handler != null) {
						handler(this, EventArgs.Empty);
					}
				}
			}
		}

		private		AlarmDataViewMode			_viewMode;

		[Description("Data display mode.")]
		[DefaultValue(AlarmDataViewMode.AlarmList)]
		public AlarmDataViewMode ViewMode {
			get {
				return _viewMode;
			}
			set {
				// Enum values compare by their underlying number, so only a real change of mode
				// fires ViewModeChanged.
				if (_viewMode != value) {
					_viewMode = value;
					EventHandler handler = ViewModeChanged;
					if (handler != null) {
						handler(this, EventArgs.Empty);
					}
				}
			}
		}

		[Description("Date and time format.")]
		[DefaultValue("yyyy-MM-dd HH:mm:ss")]
		public string DateTimeFormat {
			get {
				return _dateTimeFormat;
			}
			set {
				if (value != _dateTimeFormat) {
					_dateTimeFormat = value;
					EventHandler handler = DateTimeFormatChanged;
					if (handler != null) {
						handler(this, EventArgs.Empty);
					}
				}
			}
		}

		[DefaultValue(-1)]
		[Description("Selected recipe index.")]
		public int SelectedRecipeIndex {
			get {
				return _selectedRecipeIndex;
			}
			set {
				if (value != _selectedRecipeIndex) {
					_selectedRecipeIndex = value;
					EventHandler handler = SelectedRecipeIndexChanged;
					if (handler != null) {
						handler(this, EventArgs.Empty);
					}
				}
			}
		}

		private		string				_selectedRecipeName;

		[Description("Selected recipe name.")]
		[DefaultValue(null)]
		public string SelectedRecipeName {
			get {
				return _selectedRecipeName;
			}
			set {
				if (value != _selectedRecipeName) {
					_selectedRecipeName = value;
					EventHandler handler = SelectedRecipeNameChanged;
					if (handler != null) {
						handler(this, EventArgs.Empty);
					}
				}
			}
		}

		private		int					_logCapacity;

		[Description("Alarm log capacity.")]
		[DefaultValue(0)]
		public int LogCapacity {
			get {
				return _logCapacity;
			}
			set {
				// Any integer other than the current value is stored as given, including zero or
				// negatives; no range check is applied.
				if (_logCapacity != value) {
					_logCapacity = value;
					EventHandler handler = LogCapacityChanged;
					if (handler != null) {
						handler(this, EventArgs.Empty);
					}
				}
			}
		}

		[Description("Alarm log capacity.")]
		[DefaultValue(0)]
		public int SelectedDataItem {
			get {
				return _selectedDataItem;
			}
			set {
				if (_selectedDataItem != value) {
					_selectedDataItem = value;
					EventHandler handler = SelectedDataItemChanged;
					if (handler != null) {
						handler(this, EventArgs.Empty);
					}
				}
			}
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
		}

		[Description("Event raised when AlarmFile changed.")]
		public event EventHandler AlarmFileChanged;
		[Description("Event raised when DisplayMode changed.")]
		public event EventHandler ViewModeChanged;
		[Description("Event raised when DateTimeFormat changed.")]
		public event EventHandler DateTimeFormatChanged;
		[Description("Event raised when SelectedRecipeIndex changed.")]
		public event EventHandler SelectedRecipeIndexChanged;
		[Description("Event raised when SelectedRecipeName changed.")]
		public event EventHandler SelectedRecipeNameChanged;
		[Description("Event raised when LogCapacity changed.")]
		public event EventHandler LogCapacityChanged;
		[Description("Event raised when SelectedDataItem changed.")]
		public event EventHandler SelectedDataItemChanged;
	}
}
