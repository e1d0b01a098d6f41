using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModulePanasonicRTEX.DeviceDialog;
using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
	/// <summary>
	/// Tool window of one RTEX drive; its reference name is made from the drive's serial number.
	/// </summary>
	public partial class PanasonicRTEXDriveControl : IToolControl
	{
		#region tool factory

		/// <summary>
		/// Creates a <see cref="PanasonicRTEXDriveControl"/> for a drive serial number.
		/// </summary>
		public class MyToolFactory : ToolFactoryWithParam<PanasonicRTEXDriveControl, string>
		{
			public MyToolFactory()
				: base(_defaultPosition, (serialNo) => new PanasonicRTEXDriveControl(serialNo))
			{
			}
		}

		private static readonly ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 400, fheight = 300 };

		public static MyToolFactory Factory { get; } = new MyToolFactory();

		#endregion tool factory

		private MyTool _tool;

		public PanasonicRTEXDriveControl(string serialNo)
		{
			_tool = new MyTool(this, serialNo);
			InitializeComponent();
		}

		#region IToolControl

		public ITool Tool => _tool;

		public IInputElement DefaultFocusedElement => null;

		public string HelpKeyword => "MotionPerfect/Intelligent_Drives_RTEX";

		#endregion IToolControl

		#region pages

		/// <summary>
		/// One tab per page: the drive's status, monitors and parameters, then the status, monitors and
		/// parameters of each of its axes. Each entry keeps the page's update calls.
		/// </summary>
		private readonly List<Tuple<Func<ICommunicationsContext, bool, bool>, Action>> _pages = new List<Tuple<Func<ICommunicationsContext, bool, bool>, Action>>();

		private void AddPage(string header, UIElement page, Func<ICommunicationsContext, bool, bool> updateStatus, Action updateValuesVisibility)
		{
			__tabPages.Items.Add(new TabItem { Header = header, Content = page, Tag = _pages.Count });
			_pages.Add(Tuple.Create(updateStatus, updateValuesVisibility));
		}

		/// <summary>
		/// Rebuilds the tabs for the tool's current drive; no drive leaves no page.
		/// </summary>
		private void OnDriveChanged()
		{
			__tabPages.Items.Clear();
			_pages.Clear();
			if (_tool.Drive == null) { return; }

			var driveStatus = new PanasonicRTEXDriveControl_Status(_tool);
			AddPage(Localizable.StrDrive, driveStatus, driveStatus.UpdateStatus, driveStatus.UpdateValuesVisibility);
			var driveMonitors = new PanasonicRTEXDriveControl_Monitors(_tool);
			AddPage("Monitors", driveMonitors, driveMonitors.UpdateStatus, driveMonitors.UpdateValuesVisibility);
			var driveParams = new PanasonicRTEXDriveControl_Parameters(_tool);
			AddPage(Localizable.StrAllParameters, driveParams, driveParams.UpdateStatus, driveParams.UpdateValuesVisibility);

			foreach (var axis in _tool.Axes)
			{
				var name = string.Format(Localizable.Str_0_Axis_1_, Localizable.StrDrive, axis.Axis.Axis.Index);
				var axisStatus = new PanasonicRTEXAxisControl_Status(axis);
				AddPage(name, axisStatus, axisStatus.UpdateStatus, axisStatus.UpdateValuesVisibility);
				var axisMonitors = new PanasonicRTEXAxisControl_Monitors(axis);
				AddPage(name + " Monitors", axisMonitors, axisMonitors.UpdateStatus, axisMonitors.UpdateValuesVisibility);
				var axisParams = new PanasonicRTEXAxisControl_Parameters(axis);
				AddPage(name + " " + Localizable.StrAllParameters, axisParams, axisParams.UpdateStatus, axisParams.UpdateValuesVisibility);
			}
			__tabPages.SelectedIndex = 0;
		}

		/// <summary>
		/// Index of the selected tab in <see cref="_pages"/>, or -1.
		/// </summary>
		private int SelectedPageIndex => (__tabPages.SelectedItem as TabItem)?.Tag as int? ?? -1;

		private void UpdateValuesVisibility()
		{
			var index = SelectedPageIndex;
			if (index >= 0) { _pages[index].Item2(); }
		}

		/// <summary>
		/// Updates the selected page only; runs on the tool's worker thread.
		/// </summary>
		private void SyncUpdate(ICommunicationsContext context, bool fullUpdate)
		{
			var index = Dispatcher.Invoke(() => SelectedPageIndex);
			if (index >= 0) { _pages[index].Item1(context, fullUpdate); }
		}

		private void Pages_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.OriginalSource == __tabPages)
			{
				_tool.AsyncUpdate(true);
			}
		}

		/// <summary>
		/// Shows the description of the one selected drive value in the browser, as the drive pages do
		/// for their own grids.
		/// </summary>
		public static void SetHTMLDescription(DataGrid dg, WebBrowser browser)
		{
			if (browser == null) { return; }

			var values = dg == null ? null : dg.SelectedItems;
			var value = values != null && values.Count == 1 ? values[0] as ParamDriveValue : null;

			var content = value == null || value.Info == null || value.Info.description == null
				? values == null || values.Count <= 1 ? null : Localizable.StrMultipleItemsSelected
				: value.Info.description.Item;
			var descriptionStr = new StringBuilder();
			descriptionStr.Append("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.1 Strict//EN\">\n");
			descriptionStr.Append("  <html>\n");
			descriptionStr.Append("    <head>\n");
			descriptionStr.Append("      <meta content=\"text/html; charset=utf-8\"\n");
			descriptionStr.Append("http-equiv=\"content-type\">\n");
			descriptionStr.Append("      <title>Parameter Information</title>\n");
			descriptionStr.Append("      <style type=\"text/css\">\n");
			descriptionStr.Append(ParameterStyle);
			descriptionStr.Append("      </style>\n");
			descriptionStr.Append("    </head>\n");
			descriptionStr.Append("  <body>\n");
			var str = content as string;
			if (str != null)
			{
				descriptionStr.Append(str);
			}
			else
			{
				var xhtml = content as xhtmlDescription_t;
				if (xhtml != null && xhtml.Any != null)
				{
					foreach (XmlElement xml in xhtml.Any)
					{
						descriptionStr.Append(xml.OuterXml);
					}
				}
			}
			descriptionStr.Append("  </body>\n");
			descriptionStr.Append("</html>\n");

			browser.NavigateToString(descriptionStr.ToString());
		}

		private static string _parameterStyle;

		/// <summary>
		/// The style sheet the drive pages read; empty when the resource is missing.
		/// </summary>
		private static string ParameterStyle
		{
			get
			{
				if (_parameterStyle == null)
				{
					_parameterStyle = string.Empty;
					var stylestream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.PlugIns.ModulePanasonicRTEX.XMLData.RefStyles.DriveParamStyle.css");
					if (stylestream != null)
					{
						using (var sr = new StreamReader(stylestream))
						{
							_parameterStyle = sr.ReadToEnd();
						}
					}
				}
				return _parameterStyle;
			}
		}

		#endregion pages

		#region tool

		/// <summary>
		/// Tool side of the window: it finds the drive with its serial number among the RTEX
		/// modules of the controller each time it wakes up, and then refreshes the selected page
		/// every 250 ms. The drive pages act on the drive's first axis; each axis has its own
		/// <see cref="AxisModel"/>.
		/// </summary>
		public class MyTool : ToolWithPeriodicUpdate<PanasonicRTEXDriveControl>
		{
			private PanasonicRTEXDrive _drive;

			internal MyTool(PanasonicRTEXDriveControl control, string serialNo)
				: base(control, PanasonicRTEXDriveControl.Factory, PanasonicRTEXDriveControl.Factory.CreateRefName(serialNo))
			{
				SerialNo = serialNo;
				Title = $"{Properties.Localizable.StrDrive} {serialNo}";
				PeriodicUpdateRateMS = 250; // ms
			}

			public string SerialNo { get; }

			/// <summary>
			/// The drive; null while no RTEX module of the controller lists it. Setting it makes
			/// one <see cref="AxisModel"/> per axis of the drive and rebuilds the pages.
			/// </summary>
			public PanasonicRTEXDrive Drive
			{
				get => _drive;
				private set
				{
					if (_drive != value)
					{
						_drive = value;
						Axes = _drive?.Children?.Select(a => new AxisModel(this, a)).ToList() ?? new List<AxisModel>();
						NotifyPropertyChanged(nameof(Drive));
						NotifyPropertyChanged(nameof(Params));
						NotifyPropertyChanged(nameof(Monitors));
						_control.Dispatcher.BeginInvoke((Action)_control.OnDriveChanged);
					}
				}
			}

			/// <summary>
			/// One model per axis of the drive.
			/// </summary>
			public IList<AxisModel> Axes { get; private set; } = new List<AxisModel>();

			/// <summary>
			/// The drive pages act on the first axis of the drive.
			/// </summary>
			private AxisModel MainAxis => Axes.FirstOrDefault();

			public IList<ParamValue> Params => MainAxis?.Params;

			public IList<MonitorValue> Monitors => MainAxis?.Monitors;

			public bool PendingWritesToEEPROM
			{
				get => MainAxis?.PendingWritesToEEPROM ?? false;
				set
				{
					if (MainAxis != null && MainAxis.PendingWritesToEEPROM != value)
					{
						MainAxis.PendingWritesToEEPROM = value;
						NotifyPropertyChanged(nameof(PendingWritesToEEPROM));
					}
				}
			}

			private bool _displayChangedValuesOnly;
			public bool DisplayChangedValuesOnly
			{
				get => _displayChangedValuesOnly;
				set
				{
					if (_displayChangedValuesOnly != value)
					{
						_displayChangedValuesOnly = value;
						NotifyPropertyChanged(nameof(DisplayChangedValuesOnly));
					}
				}
			}

			protected override void OnWakeUp()
			{
				base.OnWakeUp();
				Drive = Controller?.Modules?
					.Select(m => m.Control)
					.OfType<PanasonicRTEXModuleControl>()
					.SelectMany(mc => mc.Children ?? Enumerable.Empty<PanasonicRTEXDrive>())
					.FirstOrDefault(d => d.SerialNo == SerialNo);
				if (Drive != null)
				{
					ActivatePeriodicUpdate();
					AsyncUpdate(true);
				}
			}

			protected override void OnHibernate()
			{
				DeactivatePeriodicUpdate();
				AsyncHelper.ClearActionList();
				Drive = null;
				base.OnHibernate();
			}

			public override void AsyncUpdate(bool fullUpdate)
			{
				if (Drive != null)
				{
					_control.UpdateValuesVisibility();
					// A full update is queued with value 0 and a periodic one with -1.
					AsyncHelper.AddAction(ctx => _control.SyncUpdate(ctx, fullUpdate), fullUpdate ? 0 : -1);
				}
			}

			public void UpdateStatus(ICommunicationsContext context, bool fullUpdate) => MainAxis?.UpdateStatus(context, fullUpdate);

			public void UpdateValues(IEnumerable<DriveValue> values, bool allValues, ICommunicationsContext context) => MainAxis?.UpdateValues(values, allValues, context);

			public void UpdateNonDefaultFlags(bool all) => MainAxis?.UpdateNonDefaultFlags(all);

			public void SetValuesToDefault(bool all) => MainAxis?.SetValuesToDefault(all);

			public void UnselectAllParams() => MainAxis?.UnselectAllParams();

			public void ApplyEditedValue(ParamValue value) => MainAxis?.ApplyEditedValue(value);

			public void ExecuteAxisCommand(string axisCommand) => MainAxis?.ExecuteAxisCommand(axisCommand);

			/// <summary>
			/// The parameters, monitors and alarms of one axis of the drive, as the drive data lists
			/// them, and the commands on them.
			/// </summary>
			public class AxisModel : Jalvador.BaseLib.NotifyPropertyChangedBase
			{
				public AxisModel(MyTool tool, PanasonicRTEXAxis axis)
				{
					Tool = tool;
					Axis = axis;
					var parameters = tool.Drive?.DriveData?.parameters ?? new deviceParameter_t[0];
					Params = parameters.Where(p => p.type == deviceParameterType_t.parameter).Select(p => new ParamValue(p)).ToList();
					Monitors = parameters.Where(p => p.type == deviceParameterType_t.monitor).Select(p => new MonitorValue(p)).ToList();
					Alarms = Enumerable.Range(0, (int)AlarmValue._maxAlarms).Select(i => new AlarmValue((uint)i)).ToList();
				}

				public MyTool Tool { get; }

				public PanasonicRTEXAxis Axis { get; }

				public IList<ParamValue> Params { get; }

				public IList<MonitorValue> Monitors { get; }

				public IList<AlarmValue> Alarms { get; }

				private bool _pendingWritesToEEPROM;
				/// <summary>
				/// True after a parameter changed and until the parameters are stored in EEPROM.
				/// </summary>
				public bool PendingWritesToEEPROM
				{
					get => _pendingWritesToEEPROM;
					set
					{
						if (_pendingWritesToEEPROM != value)
						{
							_pendingWritesToEEPROM = value;
							NotifyPropertyChanged(nameof(PendingWritesToEEPROM));
						}
					}
				}

				/// <summary>
				/// Has the values read at the next update whether they are shown or not.
				/// </summary>
				public static void ForceValuesUpdate(IEnumerable<DriveValue> values)
				{
					foreach (var value in values)
					{
						value.ForceUpdate = true;
					}
				}

				/// <summary>
				/// Reads the shown values from the drive: with allValues on every update, else only
				/// those not read yet. Values forced by <see cref="ForceValuesUpdate"/> are read either way.
				/// </summary>
				public void UpdateValues(IEnumerable<DriveValue> values, bool allValues, ICommunicationsContext context)
				{
					if (values == null) { return; }

					var queue = Tool.Controller.CommandQueue;
					foreach (var value in values)
					{
						if (value.ForceUpdate || (value.IsVisible && (allValues || string.IsNullOrEmpty(value.Value))))
						{
							value.ForceUpdate = false;
							value.ReadValue(queue, Axis.Axis.Index, context);
						}
					}
				}

				/// <summary>
				/// A full update reads the alarms again.
				/// </summary>
				public void UpdateStatus(ICommunicationsContext context, bool fullUpdate)
				{
					if (fullUpdate)
					{
						ForceValuesUpdate(Alarms);
					}
				}

				/// <summary>
				/// Reads again the parameters whose default flag may be out of date: all of them, or
				/// only the selected ones.
				/// </summary>
				public void UpdateNonDefaultFlags(bool all)
				{
					ForceValuesUpdate(Params.Where(p => all || p.IsSelected));
					Tool.AsyncUpdate(false);
				}

				/// <summary>
				/// Writes the default value to all parameters, or only to the selected ones, on the
				/// tool's worker thread.
				/// </summary>
				public void SetValuesToDefault(bool all)
				{
					var values = Params.Where(p => (all || p.IsSelected) && p.DefaultValue != null && !p.IsValueDefault).ToList();
					Tool.AsyncHelper.AddAction(context =>
					{
						foreach (var value in values)
						{
							value.EditValue = value.DefaultValue;
							value.WriteAndUpdateValue(Tool.Controller.CommandQueue, Axis.Axis.Index, context);
						}
						if (values.Count > 0)
						{
							PendingWritesToEEPROM = true;
						}
					});
				}

				public void UnselectAllParams()
				{
					foreach (var value in Params)
					{
						value.IsSelected = false;
					}
				}

				/// <summary>
				/// Writes the edited value of a parameter to the drive and reads it back.
				/// </summary>
				public void ApplyEditedValue(ParamValue value)
				{
					CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
					{
						value.WriteAndUpdateValue(Tool.Controller.CommandQueue, Axis.Axis.Index, oc);
					}, new SimpleCommunicationsContext(), 500);
				}

				public void ExecuteAxisCommand(string axisCommand) => Axis.ExecuteAxisCommand(axisCommand);
			}
		}

		#endregion tool
	}
}
