using System.Linq;
using System.Windows;

using Jalvador.SharedLibrary;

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

		#region tool

		/// <summary>
		/// Tool side of the window: it finds the drive with its serial number among the RTEX
		/// modules of the controller each time it wakes up.
		/// </summary>
		public class MyTool : Tool<PanasonicRTEXDriveControl>
		{
			private PanasonicRTEXDrive _drive;

			internal MyTool(PanasonicRTEXDriveControl control, string serialNo)
				: base(control, PanasonicRTEXDriveControl.Factory, PanasonicRTEXDriveControl.Factory.CreateRefName(serialNo))
			{
				SerialNo = serialNo;
				Title = $"{Properties.Localizable.StrDrive} {serialNo}";
			}

			public string SerialNo { get; }

			/// <summary>
			/// The drive; null while no RTEX module of the controller lists it.
			/// </summary>
			public PanasonicRTEXDrive Drive
			{
				get => _drive;
				private set
				{
					if (_drive != value)
					{
						_drive = value;
						NotifyPropertyChanged(nameof(Drive));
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
			}

			protected override void OnHibernate()
			{
				Drive = null;
				base.OnHibernate();
			}
		}

		#endregion tool
	}
}
