using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.DiagramWiringAdorner;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
	/// <summary>
	/// Class for handling initialization and States for the Model.
	/// </summary>
	public class PanasonicRTEXModuleControl : ControllerModuleControlBase<PanasonicRTEXDrive, PanasonicRTEXAxis>
	{
		private static InterconnectionInfo iiRX_TX = new(WiringOptions._2ndSubNodeIsTheCenter | WiringOptions._2ndSubNodeHasLeftEdge, "RX", "TX", Colors.Red);
		private static InterconnectionInfo iiTX_RX = new(WiringOptions._2ndSubNodeIsTheCenter | WiringOptions._2ndSubNodeHasLeftEdge, "TX", "RX", Colors.Red);

		/// <summary>
		/// Create an instance of the <see cref="PanasonicRTEXModuleControl"/> class.
		/// </summary>
		/// <param name="module">The module controlled by the instance.</param>
		public PanasonicRTEXModuleControl(ControllerModule module) : base(module)
		{
			var rxConnector = Module.StaticData?.Geometry?.Connectors?.FirstOrDefault(c => c.Name == "RX");
			var txConnector = Module.StaticData?.Geometry?.Connectors?.FirstOrDefault(c => c.Name == "TX");

			//Control up/down based on the RX port read from XML module's geometry tag.
			//RX on the left(X axis) => RX is up; RX on the right(X axis) => RX is down
			var isRXup = rxConnector != null && txConnector != null && rxConnector.Offset.Y == txConnector.Offset.Y && rxConnector.Offset.X > txConnector.Offset.X;
			AddInterconnectionInfo(isRXup ? iiTX_RX : iiRX_TX);

		}

		/// <summary>
		/// Perform actual Initialization!
		/// </summary>
		/// <param name="remote">True for remote initialization, false to use cached values.</param>
		/// <param name="force">True to force initialization.</param>
		/// <param name="childrenNeedInit">Out argument specifying if children need initialization. After return, call child.Initialize()</param>
		/// <param name="context">The communications context.</param>
		/// <returns>False if the network could not be initialized, otherwise true.</returns>
		protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
		{
			childrenNeedInit = false;

			var controller = Module.Controller;
			var uiThread = Application.Current.Dispatcher;

			// Identify Drives
			if (remote)
			{
				// If the module cannot identify its drives, initialization stops here and the
				// existing children are left unchanged.
				if (!DRIVE_INTERFACE.Execute(controller.CommandQueue, Module.Slot, 0, context))
				{
					RaiseError("RTEX Module", Localizable.StrFailedToInitializeRTEXNetwork, context.Error.ErrorString, LogMessageType.Error, true);
					return false;
				}

				// Make sure axis information is current
				controller.UpdateAxes(context);
				controller.UpdateIOLines(context);
			}

			List<PanasonicRTEXDrive> iDrives = null;
			List<PanasonicRTEXAxis> iAxes = null;

			// This query is deferred and is run again by Any, Count and foreach, so it reflects
			// controller.Axes after the remote update above.
			var axes = controller.Axes.Where(axis => axis.Slot == Module.Slot && IsRTEXType(axis.Type));
			if (axes.Any())
			{
				// Initialize Drives
				int iAxesCount = axes.Count();
				double done = 0;
				// Progress rises by an equal share per axis; with 4 axes each step adds 25, ending
				// at 100. axes is non-empty here, so there is no division by zero.
				double addAmount = 100.0 / iAxesCount;

				IProgressIndicator pi = CancelableOperation.Progress;
				using (new SimpleProgressHelper(pi, enable: true, indeterminate: false))
				{
					pi.LogMessage(Localizable.StrInitializingPanasonicDrives);
					iDrives = new List<PanasonicRTEXDrive>();
					iAxes = new List<PanasonicRTEXAxis>();
					var cq = Module.Controller.CommandQueue;
					foreach (var axis in axes)
					{
						int axisIndex = axis.Index;
						var s = "";

						//Fetching Drive specific information from RTEX drive

						if (!AxisManipulate.ExecuteGet(cq, "DRIVE_TYPE", axisIndex, 0, out s, context) || !int.TryParse(s, out int type))
						{
							RaiseError(axis.FriendlyName, Localizable.StrFailedToGetDRIVE_TYPE, context.Error.ErrorString, LogMessageType.Error, true);
							// A drive type that cannot be read or parsed becomes -1, so the axis
							// is still listed and grouped with other axes whose type also failed.
							type = -1;
						}

						uint status = 0;
						if (!AxisManipulate.ExecuteGet(cq, "DRIVE_STATUS", axisIndex, 0, out s, context) || !long.TryParse(s, out long allStsVal))
						{
							RaiseError(axis.FriendlyName, Localizable.StrFailedToGetDRIVE_STATUS, context.Error.ErrorString, LogMessageType.Error, true);
						}
						else
						{
							// Only the low five bits of the status value are kept, so a reading of
							// 0x2B becomes 0x0B; any higher bits are dropped. A failed read leaves
							// status at 0.
							status = (uint)allStsVal & 0x1F; // mask stuff
						}

						if (!SyncFetchInfo(axisIndex, 65824, out string productName, context))
						{
							RaiseError(axis.FriendlyName, Localizable.StrFailedToGetDriveProductName, context.Error.ErrorString, LogMessageType.Error, true);
						}
						if (!SyncFetchInfo(axisIndex, 65840, out string serialNo, context))
						{
							RaiseError(axis.FriendlyName, Localizable.StrFailedToGetDriveSerialNumber, context.Error.ErrorString, LogMessageType.Error, true);
						}
						if (!SyncFetchInfo(axisIndex, 65856, out string fpgaVer, context))
						{
							RaiseError(axis.FriendlyName, Localizable.StrFailedToGetDriveFPGAVersion, context.Error.ErrorString, LogMessageType.Error, true);
						}
						// Axes are grouped by drive identity: two axes that report the same type,
						// product name, serial number and FPGA version share one drive object. If
						// a read fails, its out value takes part in the match as returned.
						PanasonicRTEXDrive? iDrive = iDrives.FirstOrDefault(id => id.Type == type && id.ProductName == productName && id.SerialNo == serialNo && id.FPGAVer == fpgaVer);
						if (iDrive == null)
						{
							iDrive = new PanasonicRTEXDrive(this, type, status, productName, serialNo, fpgaVer);
							iDrive.Initialize(remote, force, context);
							iDrives.Add(iDrive);
						}

						var iAxis = new PanasonicRTEXAxis(iDrive, axis);
						iAxes.Add(iAxis);
						iAxis.Initialize(remote, force, context);

						pi.Percentage = (done += 1.0) * addAmount;
					}

					foreach (var iDrive in iDrives)
					{
						// Perform all children assignments that only references devices that are below or equal.
						iDrive.Children = iAxes.Where(iAxis => iAxis.Drive == iDrive).ToArray();

						// Initialize series data based on type.
						iDrive.InitSeriesAndImages();
					}
					// The log is cleared only after all axes and drives are built, so messages
					// stay visible while the loop runs.
					pi.ClearLog();

				}

			}
			// Assign children
#pragma warning disable VSTHRD101 // Avoid unsupported async delegates
			uiThread.ExecuteInUIContext(() =>
#pragma warning restore VSTHRD101 // Avoid unsupported async delegates
			{
				Children = iDrives;
				Axes = iAxes;
			});

			return true;
		}

		private bool SyncFetchInfo(int axisIndex, int infoId, out string result, ICommunicationsContext context)
		{
			// On failure result keeps whatever DRIVE_READ set; it is not trimmed.
			if (!DRIVE_READ.Execute(Module.Controller.CommandQueue, infoId, axisIndex, 0, out result, context))
			{
				Logger.LogMessage(LogMessageType.Error, Localizable.StrErrorFetchingRTEXDriveInfo + context.Error.ErrorString);
				return false;
			}

			result = GetInfoPart(result);
			return true;
		}

		/// <summary>
		/// Fetch drive information asynchronously in a thread.
		/// </summary>
		/// <param name="axisIndex">Index of the axis whose drive is queried.</param>
		/// <param name="infoId">Identifier of the information to read.</param>
		/// <param name="result">The information read, or null on failure.</param>
		public bool AsyncFetchInfo(int axisIndex, int infoId, out string? result)
		{
			result = null;
			try
			{
				// A null initialization state counts as not initialized, so nothing is sent to the
				// controller before initialization.
				if (!IsInitialized.GetValueOrDefault())
				{
					return false;
				}

				string value = null!;
				// The command runs on a worker thread with a timeout twice the configured command
				// timeout; the value is only published when the call reports success.
				if (!CancelableOperation.ExecuteWithResultInThread(oc => SyncFetchInfo(axisIndex, infoId, out value, oc), new TimeoutCommunicationsContext(Module.Controller.ConnectionSettings.TimeoutCommand * 2), 2000))
				{
					return false;
				}

				result = value;
				return true;
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error, Localizable.StrErrorFetchingRTEXDriveInfo + ex.Message, ex);
				return false;
			}
		}

		/// <summary>
		/// Grab just the information from the result returned by fetching a particular RTEX attribute
		/// </summary>
		/// <param name="value">result returned by fetching RTEX drive attribute - this looks something like 'SSDNetSD-001-N458\r>'</param>
		static string GetInfoPart(string value)
		{
			// Null or empty input is returned unchanged, because Split needs an instance.
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			// Keeps only the text before the first carriage return; a value with no carriage
			// return is returned whole.
			return value.Split(new[] { '\r' })[0];
		}

		private bool IsRTEXType(int type)
		{
			return type is 50 // Dedicated station
						 or 51 // Free station
						 or 52; // Command selection
		}

		/// <summary>
		/// Visual of module can change its STARTUP (is ok to re change).
		/// </summary>
		public override bool CanModifySTARTUP => true;

		#region Restart Devices

		/// <summary>
		/// Action that we want to perform on the button click.
		/// </summary>
		public override string RestartActionDisplayName => Jalvador.SharedLibrary.Properties.Localizable.StrReInitializeDrives;

		/// <summary>
		/// Restart visual underlying device information.
		/// </summary>
		public override string RestartInActionText => Jalvador.SharedLibrary.Properties.Localizable.StrInitializingDrives___;

		#endregion  // Restart Devices

		#region ViewModel

		/// <summary>
		/// Create a UI for the reference.
		/// </summary>
		public override IntelligentDeviceModuleViewModel CreateViewModel()
		{
			var diagmodel = new DiagramViewModel<MyDiagramControl>(this, () => new MyDiagramControl());
			return new IntelligentDeviceModuleViewModel(this, diagmodel, new PanasonicRTEXDrivesListViewModel(this));
		}

		private class MyDiagramControl : DiagramControl
		{
			protected override Adorner? CreateAdorner(UIElement view)
			{
				return new RTEXDiagramWiringAdorner(this, view);
			}

			#region Nested type: RTEXDiagramWiringAdorner

			private class RTEXDiagramWiringAdorner : DiagramWiringAdorner
			{
				public RTEXDiagramWiringAdorner(MyDiagramControl module, UIElement view)
					: base(module, view)
				{
				}
			}

			#endregion
		}

		#endregion
	}

	internal class PanasonicRTEXPlugInInfo : PlugInInfoBase
	{
		public PanasonicRTEXPlugInInfo()
			: base(Localizable.ResourceManager, nameof(Localizable.PlugInFriendlyName), nameof(Localizable.PlugInDescription), () => PanasonicRTEXPlugIn.Instance)
		{
		}

		public override IEnumerable<Block>? Acknowledgements => null;
	}

	internal class PanasonicRTEXPlugIn : PlugInBase
	{
		public const int ID = 37;

		static private PanasonicRTEXPlugIn _instance = new PanasonicRTEXPlugIn();
		public static PanasonicRTEXPlugIn Instance => _instance;

		private PanasonicRTEXDescriptor _descriptor = new PanasonicRTEXDescriptor();

		private PanasonicRTEXPlugIn() : base(new[] { Themes.Theme.Instance }, PanasonicRTEXDriveControl.Factory)
		{
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			// The descriptor is registered after base initialization and removed before base
			// disposal, in mirrored order.
			ModuleDescriptorRegistry.Add(_descriptor);
		}

		protected override void OnDispose()
		{
			ModuleDescriptorRegistry.Remove(_descriptor);
			base.OnDispose();
		}

	}
}
