/*
 * Declares the routed commands the oscilloscope UI binds to and handles their Executed and
 * CanExecute events. Each handler turns a command into a change on the scope view, on the tool
 * (_tool), or on the trace, cursor or profile info found in the DataContext of the sender or the
 * source. Most handlers check _tool.IsTriggering, so configuration changes are refused while a
 * capture runs. Opening the settings dialog and starting a capture both call
 * _tool.UpdateSamplesRange first and move block ranges on or off the global TABLE exclusion list.
 * The remaining helpers cycle trigger modes, round trace offsets, place the hover marker, and push
 * the scope delay text box into its bindings.
 */
using System;
using System.Diagnostics;
using System.Linq; // for FirstOrDefault()
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input; // for RoutedCommand
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.OscilloscopeTool.Properties;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    public partial class OscilloscopeControl			: IToolControl, IHelp
    {
		#region === commands =======================================================================

		/// <summary>
		/// Owner type passed to every RoutedCommand below, so all of them register against
		/// OscilloscopeControl.
		/// </summary>
		private static readonly Type						_myType					= typeof(OscilloscopeControl);

		/// <summary>
		/// Flips AutoRange on the trace whose TraceInfo is the DataContext of the element that
		/// raised the command (e.OriginalSource, not sender).
		/// </summary>
		public static System.Windows.Input.RoutedCommand	Cmd_ToggleTraceAutoRange=new System.Windows.Input.RoutedUICommand(Properties.Localizable.StrToggleTraceAutoRange, "Cmd_ToggleTraceAutoRange", _myType);
		/// <summary>
		/// Sets AutoRange from a bool command parameter. The handler ignores any parameter that is
		/// not a boxed bool.
		/// </summary>
		public static System.Windows.Input.RoutedCommand	Cmd_SetTraceAutoRange	=new System.Windows.Input.RoutedUICommand(Properties.Localizable.StrSetTraceState, "Cmd_SetTraceAutoRange", _myType);

        /// <summary>
        /// For cursor commands, sender's DataContext supplies the CursorInfo. Select-channel also
        /// reads the TraceInfo of the MenuItem that raised it.
        /// </summary>
        public static readonly System.Windows.Input.RoutedUICommand	Cmd_CursorSelectChannel = new System.Windows.Input.RoutedUICommand(Properties.Localizable.CmdSelectChannel, "CursorSelectChannel", _myType);
		public static readonly System.Windows.Input.RoutedCommand	Cmd_CursorReset			= new System.Windows.Input.RoutedCommand("Cmd_CursorReset", _myType);
		public static readonly System.Windows.Input.RoutedCommand	Cmd_CursorRemove		= new System.Windows.Input.RoutedCommand("Cmd_CursorRemove", _myType);
		public static readonly System.Windows.Input.RoutedCommand	Cmd_CursorCenterInView	= new System.Windows.Input.RoutedCommand("Cmd_CursorCenterInView", _myType);
		public static readonly System.Windows.Input.RoutedCommand	Cmd_CursorGoto			= new System.Windows.Input.RoutedCommand("Cmd_CursorGoto", _myType);

		/// <summary>
		/// Profile selection expects a MenuItem source. Rename, copy and delete expect a Button
		/// source whose DataContext is the ProfileInfo.
		/// </summary>
		public static readonly System.Windows.Input.RoutedUICommand	Cmd_ProfileMenuItemSelected	= new System.Windows.Input.RoutedUICommand(Properties.Localizable.StrProfileMenuItemSelected, "Cmd_ProfileMenuItemSelected", _myType);
		public static readonly System.Windows.Input.RoutedUICommand	Cmd_RenameProfile		= new System.Windows.Input.RoutedUICommand(Properties.Localizable.StrRenameProfile, "Cmd_RenameProfile", _myType);
		public static readonly System.Windows.Input.RoutedUICommand	Cmd_CopyProfile			= new System.Windows.Input.RoutedUICommand(Properties.Localizable.StrCopyProfile, "Cmd_CopyProfile", _myType);
		public static readonly System.Windows.Input.RoutedUICommand	Cmd_DeleteProfile		= new System.Windows.Input.RoutedUICommand(Properties.Localizable.StrDeleteProfile, "Cmd_DeleteProfile", _myType);

		public static readonly System.Windows.Input.RoutedUICommand	Cmd_Settings			= new System.Windows.Input.RoutedUICommand(Properties.Localizable.StrSettings, "Settings", _myType);
		/// <summary>
		/// Trace and settings file commands are plain RoutedCommands with no display text of their
		/// own.
		/// </summary>
		public static readonly System.Windows.Input.RoutedCommand	Cmd_AddNewTrace			= new System.Windows.Input.RoutedCommand("AddNewTrace", _myType);
		public static readonly System.Windows.Input.RoutedCommand	Cmd_SaveTrace			= new System.Windows.Input.RoutedCommand("SaveTrace", _myType);
		public static readonly System.Windows.Input.RoutedCommand	Cmd_LoadTrace			= new System.Windows.Input.RoutedCommand("LoadTrace", _myType);
		public static readonly System.Windows.Input.RoutedCommand	Cmd_ResetTrace			= new System.Windows.Input.RoutedCommand("ResetTrace", _myType);
		public static readonly System.Windows.Input.RoutedCommand	Cmd_RemoveTrace			= new System.Windows.Input.RoutedCommand("RemoveTrace", _myType);
		public static readonly System.Windows.Input.RoutedCommand	Cmd_ExportTraces		= new System.Windows.Input.RoutedCommand("ExportTraces", _myType);
		public static readonly System.Windows.Input.RoutedCommand	Cmd_ExportSettings		= new System.Windows.Input.RoutedCommand("ExportSettings", _myType);
		public static readonly System.Windows.Input.RoutedCommand	Cmd_ImportSettings		= new System.Windows.Input.RoutedCommand("ImportSettings", _myType);
		public static readonly System.Windows.Input.RoutedCommand	Cmd_ResetSettings		= new System.Windows.Input.RoutedCommand("ResetSettings", _myType);

		/// <summary>
		/// Steps the trigger repeat mode forward, or backward while Shift is held.
		/// </summary>
		public static System.Windows.Input.RoutedCommand	Cmd_SetNextTriggerMode	= new System.Windows.Input.RoutedUICommand(Properties.Localizable.StrSetNextTriggerMode, "Cmd_SetNextTriggerMode", _myType);
		/// <summary>
		/// Number of TriggerRepeatMode members, computed once. The next/prev helpers wrap the int
		/// value modulo this count, so they rely on the enum values running 0..n-1 with no gaps.
		/// </summary>
		private static readonly int							_numTriggerRepeatModes	= Enum.GetValues(typeof(TriggerRepeatMode)).Length;
		public static System.Windows.Input.RoutedCommand	Cmd_SetTriggerMode		= new System.Windows.Input.RoutedUICommand(Properties.Localizable.StrSetTriggerMode, "Cmd_SetTriggerMode", _myType);
		/// <summary>
		/// These two commands carry fixed, non-localized text.
		/// </summary>
		public static System.Windows.Input.RoutedCommand	Cmd_SetProgramTriggering= new System.Windows.Input.RoutedUICommand("SetProgramTriggering", "Cmd_SetProgramTriggering", _myType);
		public static System.Windows.Input.RoutedCommand	Cmd_ToggleProgramTriggering= new System.Windows.Input.RoutedUICommand("ToggleProgramTriggering", "Cmd_ToggleProgramTriggering", _myType);
		public static System.Windows.Input.RoutedCommand	Cmd_SetNextViewMode		= new System.Windows.Input.RoutedUICommand(Properties.Localizable.StrSetNextViewMode, "Cmd_SetNextViewMode", _myType);
		public static System.Windows.Input.RoutedCommand	Cmd_SetViewMode			= new System.Windows.Input.RoutedUICommand(Properties.Localizable.StrSetViewMode, "Cmd_SetViewMode", _myType);

		/// <summary>
		/// Descriptions for file dialog filters. Each dialog appends its own "|*.ext" pattern.
		/// </summary>
		static readonly string				_filterTraceFiles						= Properties.Localizable.StrOscilloscopeTraceFiles;
		static readonly string				_filterSettingsFiles					= Properties.Localizable.CmdOscilloscopeSettingsFiles;
		/// <summary>
		/// Extensions without a leading dot. The dialog filters repeat them literally as "*.mpv3ot"
		/// and "*.mpv3os", so renaming one means changing both places.
		/// </summary>
		const string						_extTraceFile							= "mpv3ot";
		const string						_extSettingsFile						= "mpv3os";
		#endregion

		#region === events =========================================================================
		/// <summary>
		/// Applies a parameter picked from a menu. The clicked MenuItem's DataContext names the
		/// parameter, and the trace to change is reached through the MenuItem's Tag (its
		/// ContextMenu) and that menu's PlacementTarget DataContext. Any null link in this chain
		/// leaves every trace unchanged.
		/// </summary>
		private void OnParamSelected(object sender, RoutedEventArgs e)
		{
			// The event is marked handled first, so it stops routing even when nothing matches.
			e.Handled							= true;
			var mi								= e.OriginalSource as System.Windows.Controls.MenuItem;
			var treeParamItem					= mi == null ? null : mi.DataContext as ParamsInfos.TreeParamItem;
			var paramName						= treeParamItem == null ? null : treeParamItem.Name;
			if (null!=paramName)
			{
				// check origination of "rename" menu item call:
				var contextMenu					= mi.Tag as ContextMenu;
				var placementTarget				= contextMenu == null ? null : contextMenu.PlacementTarget as FrameworkElement;
				if (null!=contextMenu && null!=placementTarget)
				{
					var ti						= placementTarget.DataContext as TraceInfo;
					if (null != ti)
					{
						ti.ParamName			= paramName;
						// Records the name in the recent list, whose MaxRecent limit the
						// constructor keeps in step with the NumRecentParamNames scope setting.
						ti.ParamsInfos.AddToRecent(paramName); //update recent param list
					}
				}
			}
		}

		/// <summary>
		/// Does nothing until the scope view exists. Example with three modes: value 0 becomes 1
		/// normally, or 2 with Shift held.
		/// </summary>
		void Cmd_SetNextTriggerMode_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (null == __ScopeView) return;

			__ScopeView.TriggerRepeatMode				= Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)
			? GetPrevTriggerRepeatMode(__ScopeView.TriggerRepeatMode)
			: GetNextTriggerRepeatMode(__ScopeView.TriggerRepeatMode);
		}

		void Cmd_SetNextTriggerMode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Disabled when there is no tool and during capture, because the mode is read when a
			// capture is set up.
			e.CanExecute								= _tool != null && !_tool.IsTriggering;
		}

		/// <summary>
		/// Only a boxed TriggerRepeatMode parameter is applied; anything else, such as a string
		/// from markup, is ignored.
		/// </summary>
		void Cmd_SetTriggerMode_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is TriggerRepeatMode)
			{
				var mode								= (TriggerRepeatMode) e.Parameter;
				__ScopeView.TriggerRepeatMode			= mode;
			}
		}

		void Cmd_SetTriggerMode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute								= _tool != null && !_tool.IsTriggering;
		}

		void Cmd_SetProgramTriggering_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Only a boxed bool parameter is applied.
			if (e.Parameter is bool)
			{
				var pt										= (bool)e.Parameter;
				_tool.IsProgramTriggering					= pt;
			}
		}
		void Cmd_SetProgramTriggering_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute									= _tool != null && !_tool.IsTriggering;
		}

		void Cmd_ToggleProgramTriggering_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Flips program triggering. When it is on, the capture thread skips its own TRIGGER
			// command.
			_tool.IsProgramTriggering					= !_tool.IsProgramTriggering;
		}

		void Cmd_ToggleProgramTriggering_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute								= _tool != null && !_tool.IsTriggering;
		}

		void Cmd_SetNextViewMode_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Shift selects PrevMode instead of NextMode. The scope view's Mode change makes the
			// constructor's handler move focus to the 2D or 3D view.
			__ScopeView.Mode							= Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)
			? __ScopeView.Mode.PrevMode()
			: __ScopeView.Mode.NextMode();
		}

		void Cmd_SetViewMode_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Only a boxed ViewMode parameter is applied.
			if (e.Parameter is ViewMode)
			{
				var mode									= (ViewMode) e.Parameter;
				__ScopeView.Mode							= mode;
			}
		}
		#endregion

		#region === commands implementation ========================================================
		/// <summary>
		/// Returns the TraceInfo bound as the DataContext of sender. Returns null when sender is
		/// not a FrameworkElement or its context holds something else.
		/// </summary>
		private TraceInfo GetTraceInfo(object sender)
		{
			var fe											= sender as FrameworkElement;
			return fe == null ? null : fe.DataContext as TraceInfo;
		}

		void Cmd_Settings_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled										= true;
			OpenSettings();
		}

		/// <summary>
		/// Order matters. First the sample range is refreshed from the view, then block ranges are
		/// taken off the exclusion list, then the capture settings are cloned for the dialog to
		/// edit. On cancel the live CaptureSettings is left as it was. On OK the clone replaces it
		/// and the dependent view values are copied back.
		/// </summary>
		private void OpenSettings()
		{
			_tool.UpdateSamplesRange();
			// The dialog takes its copies of the block ranges off the global exclusion list when it
			// closes, and so the same addresses of these ranges; they go back on when triggering
			// starts.
			_tool.CaptureSettings.RemoveBlockRangesFromGlobalExcludeList();
			var oldValues						= _tool.CaptureSettings.Clone();

			// The clone oldValues is passed into the dialog, and after OK it is the object that
			// becomes CaptureSettings, despite its name.
			var dlg                             = new OscilloscopeSettings(oldValues, __ScopeView.Settings, __ScopeView3D.Settings);
			dlg.CenterWindowOnFrameworkElement(this);

			// ShowChildDialog returns bool?, so both false and null count as cancel.
			if (true != _tool.MainWindow.ShowChildDialog(this, dlg))
				return;

			_tool.CaptureSettings				= oldValues;
			// Tells the parameter infos how many block ranges now exist, so block-indexed
			// parameters match the new settings.
			_tool.ParamsInfos.CIR.UpdateBlockValues(oldValues.BlockDataRanges.Count);
			__ScopeView.PointsPerDivision		= oldValues.PointsPerDivision;
			__ScopeView.FitToDisplay			= oldValues.FitToDisplay;

			var scopeViewerSettings             = dlg.__ViewerSettings.__ScopeView.Settings;
			// The dialog's viewer values are assigned into the live view's own Settings instance;
			// the instance itself is not replaced.
			__ScopeView.Settings.ValueAssign(scopeViewerSettings);

			var sceneViewerSettings             = dlg.__3DViewerSettings.__3DView.Settings;
			__ScopeView3D.Settings.ValueAssign(sceneViewerSettings);
		}

		void Cmd_Settings_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled										= true;
			// Settings can only be opened while no capture runs.
			e.CanExecute									= !_tool.IsTriggering;
		}


		/// <summary>
		/// Starts or stops a capture. Starting in TABLE mode (not FIFO) puts block ranges back on
		/// the exclusion list and, for a fixed start address, verifies the sample range against
		/// TableRangeHeap before anything is toggled. Stopping, and FIFO captures, skip these
		/// checks.
		/// </summary>
		private void IsTriggering_Click(object sender, RoutedEventArgs e)
		{
			// NOTE: We need the latest sample ranges from the view just before an acquisition:
			_tool.UpdateSamplesRange();

			var captureSettings							= _tool.CaptureSettings;
			if (!captureSettings.UseFIFO && !_tool.IsTriggering)
			{
				// The user wants to start triggering
				// We need to allocate a range of table rows for sample data so that it does not
				// conflict with any global blocks that the traces use: 
				captureSettings.AddBlockRangesToGlobalExcludeList();

				if (!captureSettings.IsAutoSamplesDataRangeStartAddress)
				{
					int	tableRangeSize							= captureSettings.SamplesDataRangeSize;

					// The fixed range is not free or overlaps another range. The user can jump to
					// the settings, and the capture stays off whichever button is pressed.
					if (!TableRangeHeap.Instance.CheckIfAvailable(captureSettings.SamplesDataRangeStartAddress, tableRangeSize, true))
					{
						if (MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Jalvador.SharedLibrary.Properties.Localizable.StrInvalidRange, Jalvador.SharedLibrary.Properties.Localizable.StrInvalidOrOverlappingTABLERangeSelectedForDataCapture_,
						new[] { Localizable.StrGoToSettings, Jalvador.SharedLibrary.Properties.Localizable.StrCancel}, TaskDialogResult.Custom5, true) == TaskDialogResult.Custom5)
							OpenSettings();
						return;
					}

					// A negative start address skips this step. Otherwise the range is released
					// from TableRangeHeap's bookkeeping, so the capture thread's own
					// CheckIfAvailable on the same address can pass.
					if (captureSettings.SamplesDataRangeStartAddress >= 0)
					{
						if (TableRangeHeap.Instance.CheckShouldBeRemoved(captureSettings.SamplesDataRangeStartAddress, captureSettings.SamplesDataRangeEndAddress, true))
							TableRangeHeap.Instance.RemoveRange(captureSettings.SamplesDataRangeStartAddress, captureSettings.SamplesDataRangeEndAddress);
					}
				}
			}

			// ToggleCapture blocks until the capture thread signals that it started or ended, or
			// until SetCapture's wait gives up.
			_tool.ToggleCapture();
		}
		#region === traces =========================================================================
		private void Cmd_ToggleTraceAutoRange_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Reads the TraceInfo from the element that raised the command, so the toggle affects
			// the row the user clicked rather than the element holding the binding.
			var fe											= e.OriginalSource as FrameworkElement;
			var ti											= fe == null ? null : fe.DataContext as TraceInfo;
			if (null == ti) return;

			var trace										= ti.Trace;
			trace.AutoRange									= !trace.AutoRange;
		}

		private void Cmd_SetTraceAutoRange_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var fe											= e.OriginalSource as FrameworkElement;
			var ti											= fe == null ? null : fe.DataContext as TraceInfo;
			// Returns quietly if there is no TraceInfo or the parameter is not a bool.
			if (null == ti || !(e.Parameter is bool)) return;

			ti.Trace.AutoRange								= (bool)e.Parameter;
		}

		void Cmd_AddNewTrace_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// IsTriggering is checked here as well as in CanExecute.
			if (_tool.IsTriggering)
				return;

			_tool.AddNewTrace();
		}

		void Cmd_AddNewTrace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Adding traces is blocked during capture, because the capture thread enumerates the
			// trace list.
			e.CanExecute									= !_tool.IsTriggering;
			e.Handled										= true;
		}


		void Cmd_SaveTrace_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var ti											= GetTraceInfo(sender);

			// The filter has the form "description|*.mpv3ot". If the user cancels, nothing is
			// written.
			var dlgSave										= new FileSaveDialog(_extTraceFile) {Filter = _filterTraceFiles + "|*.mpv3ot", DefaultExt = _extTraceFile};
			if (dlgSave.ShowDialog(this) == true)
			{
				try
				{
					// Errors while writing are reported to the user and not rethrown.
					ti.SaveTrace(dlgSave.FileName);
				}
				catch (Exception x)
				{
					MPErrorReport.ReportError(this, Properties.Localizable.StrErrorSavingTrace, x);
				}
			}
		}

		void Cmd_SaveTrace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute									= CanExecuteIfTraceInfoAndNotTriggering(sender);
			e.Handled										= true;
		}


		void Cmd_LoadTrace_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var ti											= GetTraceInfo(sender);

			var dlgOpen										= new FileOpenDialog(_extTraceFile) {Filter = _filterTraceFiles + "|*.mpv3ot", DefaultExt = _extTraceFile};
			if (true == dlgOpen.ShowDialog(this))
			{
				try
				{
					// Load errors are reported to the user, and the trace keeps whatever LoadTrace
					// left in it.
					ti.LoadTrace(dlgOpen.FileName);
				}
				catch (Exception x)
				{
					MPErrorReport.ReportError(this, Properties.Localizable.StrErrorLoadingTrace, x);
				}
			}
		}

		void Cmd_LoadTrace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute									= CanExecuteIfTraceInfoAndNotTriggering(sender);
			e.Handled										= true;
		}


		/// <summary>
		/// The parameter is typed RoutedEventArgs, which still binds as an
		/// ExecutedRoutedEventHandler through delegate parameter contravariance.
		/// </summary>
		void Cmd_ResetTrace_Executed(object sender, RoutedEventArgs e)
		{
			var ti											= GetTraceInfo(sender);

			if (null!=ti && !_tool.IsTriggering)
				ti.ResetTrace(true);
			e.Handled										= true;
		}

		void Cmd_ResetTrace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute									= CanExecuteIfTraceInfoAndNotTriggering(sender);
			e.Handled										= true;
		}


		void Cmd_RemoveTrace_Executed(object sender, RoutedEventArgs e)
		{
			var ti											= GetTraceInfo(sender);
			if (null!=ti && !_tool.IsTriggering)
				_tool.RemoveTrace(ti.Trace.Index);
			e.Handled										= true;
		}

		void Cmd_RemoveTrace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute									= CanExecuteIfTraceInfoAndNotTriggering(sender);
			e.Handled										= true;
		}


		void Cmd_ExportTraces_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Uses the same condition as CanExecute: some trace must hold valid points.
			if (_tool.IsTriggering || !_tool.TraceInfos.Any(ti=>ti!=null && ti.Trace != null && ti.Trace.Values.HasValidPoints)) 
				return;

			var dlg											= new ExportTracesWindow(_tool.TraceInfos) { Owner = Window.GetWindow(this) };
			dlg.ShowDialog();
		}

		void Cmd_ExportTraces_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute									= !_tool.IsTriggering && _tool.TraceInfos.Any(ti=>ti!=null && ti.Trace!=null && ti.Trace.Values.HasValidPoints);
			e.Handled										= true;
		}

		/// <summary>
		/// Shared CanExecute for the save, load, reset and remove commands. These need a trace row
		/// under sender and no running capture.
		/// </summary>
		private bool CanExecuteIfTraceInfoAndNotTriggering(object obj)
		{
			return GetTraceInfo(obj) != null && !_tool.IsTriggering;
		}

		/// <summary>
		/// Takes a GDI snapshot of __expConfiguration. A false result is logged as information with
		/// the failure text. An exception is both logged and shown to the user.
		/// </summary>
		private void Cmd_CopyViewToClipboard_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled										= true;
			try
			{
				bool copied									= global::Windows.Native.GDIWrapper.TakeSnapshotUsingGDI(__expConfiguration);
				Logger.LogMessage(LogMessageType.Info, copied ? Properties.Localizable.StrScopeScreenshotCopiedToTheClipboard : Properties.Localizable.StrFailedToCopyScopeScreenshotToTheClipboard);
			}
			catch (Exception x)
			{
				Logger.LogMessage(LogMessageType.Error, x.Message, x);
				MPErrorReport.ReportError(this, Properties.Localizable.StrFailedToCopyScopeScreenshotToTheClipboard, x);
			}
		}
		#endregion

		#region === cursors ========================================================================

		/// <summary>
		/// Returns the CursorInfo bound as sender's DataContext, or null.
		/// </summary>
		private CursorInfo GetCursorInfo(object sender)
		{
			var fe											= sender as FrameworkElement;
			if (fe == null) return null;

			return fe.DataContext as CursorInfo;
		}



		/// <summary>
		/// Attaches the cursor under sender to the trace of the clicked menu item. A hidden cursor
		/// is also shown and placed at (Index + 1) * 0.2; for example, index 0 goes to 0.2 and
		/// index 2 to 0.6, the same spread used for default cursors.
		/// </summary>
		private void Cmd_CursorSelectChannelExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (!(e.OriginalSource is System.Windows.Controls.MenuItem)) return;

			var ti											= GetTraceInfo(e.OriginalSource);
			if (null == ti) return;
			int traceIndex									= ti.Trace.Index;

			var cursorInfo									= GetCursorInfo(sender);
			// A negative trace index means no usable trace, so nothing changes.
			if (null==cursorInfo || traceIndex<0)
				return;
			
			if (cursorInfo.Cursor.TraceIndex!=traceIndex)
				cursorInfo.Cursor.TraceIndex				= traceIndex;
			if (!cursorInfo.Cursor.IsVisible)
			{
				cursorInfo.Cursor.IsVisible				= true;
				cursorInfo.Cursor.Position				= (cursorInfo.Cursor.Index + 1) * .2;
			}
			e.Handled										= true;
		}

		/// <summary>
		/// CanExecute also sets the menu item's check mark and bold font for the trace the cursor
		/// currently follows. If the source is not a MenuItem or carries no TraceInfo, it returns
		/// early: CanExecute keeps its default false and routing continues.
		/// </summary>
		private void Cmd_CursorSelectChannelCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var mi											= e.OriginalSource as System.Windows.Controls.MenuItem;
			if (null == mi) return;

			var ti											= GetTraceInfo(e.OriginalSource);
			if (null == ti) return;

			int traceIndex									= ti.Trace.Index;

			var cursorInfo									= GetCursorInfo(sender);

			bool canExecute									= null != cursorInfo && traceIndex >= 0;

			mi.IsChecked									= canExecute && cursorInfo.Cursor.TraceIndex == traceIndex;
			mi.FontWeight									= mi.IsChecked ? FontWeights.Bold : FontWeights.Normal;
			e.CanExecute									= canExecute;
			e.Handled										= true;
		}

		private void CursorAddNew_Click(object sender, RoutedEventArgs e)
		{
			// AddNewCursor appends the cursor to both CursorInfos and the scope view.
			// ResetPosition then places it.
			var cursorInfo									= _tool.AddNewCursor();
			cursorInfo.Cursor.ResetPosition();
		}



		void Cmd_CursorReset_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var ci											= GetCursorInfo(sender);
			if (null!=ci) ci.Cursor.ResetPosition();
		}


		void Cmd_CursorRemove_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var ci											= GetCursorInfo(sender);
			if (null!=ci)
				_tool.RemoveCursor(ci.Cursor.Index);
			e.Handled										= true;
		}

		void Cmd_CursorCenterInView_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var ci											= GetCursorInfo(sender);
			if (null!=ci) ci.Cursor.CenterInView();
		}

		void Cmd_CursorGoto_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var ci											= GetCursorInfo(sender);
			if (null!=ci) ci.Cursor.EnsureVisible();
		}
		#endregion

		#region === profile ========================================================================

		/// <summary>
		/// A menu item whose header equals the localized add-profile text prompts for a name. Any
		/// other item selects its ProfileInfo. Clearing the old flag before setting the new one
		/// makes the change handler save the live state into the old profile before loading the new
		/// one.
		/// </summary>
		void Cmd_ProfileMenuItemSelectedExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			var mi											= e.OriginalSource as System.Windows.Controls.MenuItem;
			if (null == mi) return;

			// The header comparison is on exact text, so the add item's Header must be that
			// localized string.
			if(mi.Header as string == Localizable.mhAddNewProfile)
			{
				var dlg										= new NameDialog(Properties.Localizable.MsgEnterNameForNewProfile, NameDialog_NameChecker);
				dlg.Title									= Localizable.mhAddNewProfile;
				dlg.CenterWindowOnFrameworkElement(this);
				dlg.Owner									= Window.GetWindow(this);
				dlg.ItemName								= string.Empty;
				dlg.CharacterCasing							= System.Windows.Controls.CharacterCasing.Normal;

				if (true != dlg.ShowDialog()) return;
				
				// Passing true deselects the current profile, which saves it, and selects the new
				// one, which loads it.
				_tool.AddNewProfile(dlg.ItemName, null, true);
			}
			else
			{
				var newProfile									= mi == null ? null : mi.DataContext as ProfileInfo;

				// SingleOrDefault throws if more than one profile is marked selected, so at most
				// one may be selected at a time.
				var currentProfile								= _tool.ProfileInfos.SingleOrDefault(pr => pr.IsSelectedProfile);
				// Choosing the already selected profile, compared by name, changes nothing.
				if(null!=newProfile && null!=currentProfile && currentProfile.Name != newProfile.Name)
				{
					currentProfile.IsSelectedProfile	= false;
					newProfile.IsSelectedProfile		= true;
				}
			}
		}

		void Cmd_ProfileMenuItemSelectedCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute									= _tool != null && !_tool.IsTriggering && _tool.ProfileInfos != null;
		}




		void Cmd_RenameProfileExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			var button										= e.OriginalSource as System.Windows.Controls.Button;
			var profile										= button == null ? null : button.DataContext as ProfileInfo;
			// Profile_CheckName validates the new name inside the dialog.
			var name										= RenameDlg.ShowRenameDlg(this, profile.Name, Profile_CheckName);

			profile.Rename(name);
		}

		void Cmd_RenameProfileCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute									= _tool != null && !_tool.IsTriggering && _tool.ProfileInfos != null;
		}


		void Cmd_CopyProfileExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			var button										= e.OriginalSource as System.Windows.Controls.Button;
			var profile										= button == null ? null : button.DataContext as ProfileInfo;
			var dlg											= new NameDialog(Properties.Localizable.MsgEnterNameForNewProfile, NameDialog_NameChecker);
			dlg.Title										= Localizable.StrCopyProfile;
			dlg.CenterWindowOnFrameworkElement(this);
			dlg.Owner										= Window.GetWindow(this);
			dlg.ItemName									= string.Empty;
			dlg.CharacterCasing								= System.Windows.Controls.CharacterCasing.Normal;

			if (true != dlg.ShowDialog()) return;

			// Clearing the flag first lets the change handler store the live settings into this
			// profile before its Settings are copied into the new one.
			profile.IsSelectedProfile						= false;
			_tool.AddNewProfile(dlg.ItemName, profile.Settings, true);
		}

		void Cmd_CopyProfileCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute									= _tool != null && !_tool.IsTriggering && _tool.ProfileInfos != null;
		}


		void Cmd_DeleteProfileExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			var button										= e.OriginalSource as System.Windows.Controls.Button;
			var profileToDelete								= button == null ? null : button.DataContext as ProfileInfo;

			if (null == profileToDelete) return;

			// Only an explicit No cancels. Any other result removes the profile.
			if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, Localizable.StrDeleteProfile, string.Format(Localizable.StrWarningDeleteProfile, profileToDelete.Name),
					TaskDialogButton.YesNo, TaskDialogResult.Yes, true) == TaskDialogResult.No) return;

			_tool.RemoveProfile(profileToDelete);
		}

		void Cmd_DeleteProfileCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Disabled while only one profile is left.
			e.CanExecute									= _tool != null && !_tool.IsTriggering && _tool.ProfileInfos != null && _tool.ProfileInfos.Count != 1;
		}

		/// <summary>
		/// Rejects empty names through RenameDlg.CheckNameEmpty. It also rejects any name equal to
		/// an existing profile name after trimming, ignoring case, so "Fast " clashes with "fast".
		/// The profile being renamed is among those compared.
		/// </summary>
		private bool Profile_CheckName(RenameDlg sender, string name)
		{
			if (!RenameDlg.CheckNameEmpty(sender, name))
				return false;

			if (_tool.ProfileInfos.Any(pr => pr.Name.Trim().Equals(name.Trim(), StringComparison.OrdinalIgnoreCase)))
			{
				if (null != sender)
					sender.ShowNameProblemTooltip(Properties.Localizable.StrProfileNameExist);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns an error text for the name dialog, or null when the name is accepted. Uses the
		/// same trim and case-insensitive rules as Profile_CheckName.
		/// </summary>
		private string NameDialog_NameChecker(object sender, string name)
		{
			if (string.IsNullOrEmpty(name.Trim()))
				return Jalvador.SharedLibrary.Properties.Localizable.ErrEmptyName;
			else if (_tool.ProfileInfos.Any(pr => pr.Name.Trim().Equals(name.Trim(), StringComparison.OrdinalIgnoreCase)))
				return Properties.Localizable.StrProfileNameExist;
			return null;
		}
		#endregion

		#region === time ============================================================================

		void IncreaseTimeScale_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// _timeScaleHelper gives the next step on its logarithmic scale. CanExecute disables
			// the command at the Max and Min bounds.
			__ScopeView.TimePerDivision							= _timeScaleHelper.Increase(__ScopeView.TimePerDivision);
			e.Handled											= true;
		}

		void IncreaseTimeScale_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute										= __ScopeView.TimePerDivision < _timeScaleHelper.Max;
			e.Handled										= true;
		}

		void DecreaseTimeScale_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			__ScopeView.TimePerDivision							= _timeScaleHelper.Decrease(__ScopeView.TimePerDivision);
			e.Handled										= true;
		}

		void DecreaseTimeScale_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute										= __ScopeView.TimePerDivision > _timeScaleHelper.Min;
			e.Handled										= true;
		}
		#endregion

		#region === range ==========================================================================
		void IncreaseRangeY_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var ti											= GetTraceInfo(sender);
			if (null!=ti)
			{
				// Range steps come from the view's RangeScaleHelper and apply per trace. Each
				// command is handled only when sender carries a TraceInfo.
				ti.Trace.Range									= __ScopeView.RangeScaleHelper.Increase(ti.Trace.Range);
				e.Handled										= true;
			}
		}

		void IncreaseRangeY_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var ti											= GetTraceInfo(sender);
			if (null != ti)
			{
				e.CanExecute									= ti.Trace.Range < __ScopeView.RangeScaleHelper.Max;
				e.Handled										= true;
			}
		}

		void DecreaseRangeY_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var ti											= GetTraceInfo(sender);
			if (null!=ti)
			{
				ti.Trace.Range									= __ScopeView.RangeScaleHelper.Decrease(ti.Trace.Range);
				e.Handled										= true;
			}
		}

		void DecreaseRangeY_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var ti											= GetTraceInfo(sender);
			if (null != ti)
			{
				e.CanExecute									= ti.Trace.Range > __ScopeView.RangeScaleHelper.Min;
				e.Handled										= true;
			}
		}
		#endregion

		#region === position =======================================================================
		void IncreasePositionY_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var ti											= GetTraceInfo(sender);
			if (null!=ti)
			{
				// One step is a tenth of a grid division. For example, Range 10 with GridCount 10
				// gives 10 / 100 = 0.1. Rounding keeps repeated steps at three digits instead of
				// drifting through binary fractions.
				var val										= ti.Trace.Offset + ti.Trace.Range / (10 * __ScopeView.GridCount);
				ti.Trace.Offset								= Round(val, 3);
				e.Handled									= true;
			}
		}

		void DecreasePositionY_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var ti											= GetTraceInfo(sender);
			if (null!=ti)
			{
				var val										= ti.Trace.Offset - ti.Trace.Range / (10 * __ScopeView.GridCount);
				ti.Trace.Offset								= Round(val, 3);
				e.Handled									= true;
			}
		}

		void ClearPositionY_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var ti											= GetTraceInfo(sender);
			// Reset to zero is enabled only when the offset is not already zero.
			e.CanExecute									= ti != null && ti.Trace.Offset != 0;
			e.Handled										= true;
		}

		void ClearPositionY_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var ti											= GetTraceInfo(sender);
			if (null != ti)
			{
				ti.Trace.Offset								= 0;
				e.Handled									= true;
			}
		}

		/// <summary>
		/// Rounds relative to the value's magnitude. Example: 12.3456 gives exp 1 and factor 100,
		/// so 12.35. 0.123456 truncates exp to 0, factor 1000, so 0.123. -1.2345 gives
		/// floor(-1234.5 + 0.5) / 1000 = -1.234. Zero, infinities and NaN are returned unchanged.
		/// </summary>
		private static double Round(double value, int numDigits)
		{
			if (Math.Abs(value) < double.Epsilon || double.IsInfinity(value) || double.IsNaN(value)) 
				return value;

			// The cast truncates toward zero, so magnitudes between 0.1 and 10 all use exp 0.
			var	exp = (int)Math.Log10(Math.Abs(value));
			var	factor = Math.Pow(10.0, numDigits - exp);
			return Math.Floor(value * factor + 0.5) / factor;
		}
		#endregion
		#endregion
		#region Export Settings


		void Cmd_ExportSettings_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_tool.IsTriggering) return;

			// Writes the same XML that ToXml produces for non-user settings, under a ScopeSettings
			// root. ImportSettingsFromFile reads this format.
			var dlgSave										= new FileSaveDialog(_extSettingsFile) {Filter = _filterSettingsFiles + "|*.mpv3os", DefaultExt = _extSettingsFile};
			if (dlgSave.ShowDialog(this) == true)
			{
				try
				{
					_tool.ExportSettingsToFile(dlgSave.FileName);
				}
				catch (Exception x)
				{
					MPErrorReport.ReportError(this, Properties.Localizable.StrErrorExportingOscilloscopeSettings, x);
				}
			}
		}

		void Cmd_ExportSettings_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute									= !_tool.IsTriggering;
			e.Handled										= true;
		}
		#endregion

		#region Import Settings
		void Cmd_ImportSettings_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_tool.IsTriggering) return;

			// Only an explicit No stops the import.
			if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, Localizable.StrChangeSetting, Localizable.StrWarningOnSettingsChange,
					TaskDialogButton.YesNo, TaskDialogResult.Yes, true) == TaskDialogResult.No) return;

			var dlgOpen										= new FileOpenDialog(_extSettingsFile) { Filter = _filterSettingsFiles + "|*.mpv3os", DefaultExt = _extSettingsFile };
			if (true == dlgOpen.ShowDialog(this))
			{
				try
				{
					// On any failure all settings are reset before the error is shown, so a partly
					// applied file does not remain in effect.
					_tool.ImportSettingsFromFile(dlgOpen.FileName);
				}
				catch (Exception x)
				{
					_tool.ResetAllSettings();
					MPErrorReport.ReportError(this, Properties.Localizable.StrErrorImportingOscilloscopeSettings, x);
				}
			}
		}

		void Cmd_ImportSettings_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute									= !_tool.IsTriggering;
			e.Handled										= true;
		}
		#endregion

		#region Reset settings
		void Cmd_ResetSettings_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_tool.IsTriggering) return;

			if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, Localizable.StrChangeSetting, Localizable.StrWarningOnSettingsChange,
					TaskDialogButton.YesNo, TaskDialogResult.Yes, true) == TaskDialogResult.No) return;

			// FromXML turns the empty root element it is given into a single profile named
			// "Profile 0".
			_tool.ResetAllSettings();
		}

		void Cmd_ResetSettings_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute									= !_tool.IsTriggering;
			e.Handled										= true;
		}
		#endregion

		#region ==== private-static utility methods ==================================================
		private static TriggerRepeatMode GetNextTriggerRepeatMode(TriggerRepeatMode mode)
		{
			// Wraps past the last mode; with three modes, 2 becomes 0.
			return (TriggerRepeatMode)(((int)mode + 1) % _numTriggerRepeatModes);
		}

		private static TriggerRepeatMode GetPrevTriggerRepeatMode(TriggerRepeatMode mode)
		{
			// Adding the count before subtracting keeps the operand non-negative; with three
			// modes, 0 becomes (0 + 3 - 1) % 3 = 2.
			return (TriggerRepeatMode)(((int)mode + _numTriggerRepeatModes - 1) % _numTriggerRepeatModes);
		}

		private void NavigationInfoControl_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
		{
			// Saves application settings when the navigation info binding writes a value, then
			// propagates them to other application domains.
			Properties.Settings.Default.Save();
			MPSingletons.App.PropagateSettingsChangesCrossDomains<Properties.Settings>();
		}

		/// <summary>
		/// Shows the hover text marker and point highlight for the trace under the mouse, and hides
		/// both when the mouse is not over a trace. Navigator coordinates are multiplied by 1/DPI
		/// to get canvas units.
		/// </summary>
		private void Navigation_OnMouseOver(ref MouseOverInfo e)
		{
			if ( ! e.IsOverTrace )
			{
				__gridMarkerView.Visibility					= Visibility.Hidden;
				__ellipsePoint.Visibility					= Visibility.Hidden;
				return;
			}

			double dpiScale									= 1.0 / __ScopeView.DPI;
			var sizeTrace									= Math.Max(__ScopeView.Settings.sizeDataPoint, __ScopeView.Settings.sizeTrace) / 2f;
			var pos2d										= e.OriginalPositionX;

			// marker window position
			var width										= __gridMarkerView.ActualWidth;
			var height										= __gridMarkerView.ActualHeight;
			var margin										= 10;
			// The marker sits below and right of the point, offset by half the larger of
			// data-point and trace size plus 10. For example, DPI 1.5, x 300, size 4: (300 + 2 +
			// 10) / 1.5 = 208.
			var markerLeft									= (pos2d + sizeTrace + margin) * dpiScale;
			var markerTop									= (e.OriginalPositionY + sizeTrace + margin) * dpiScale;
            var markerLeftAlt								= (pos2d - sizeTrace - margin) * dpiScale - width;
			var markerTopAlt								= (e.OriginalPositionY - sizeTrace - margin) * dpiScale - height;

			// If the marker would cross the canvas's right or bottom edge, it flips to the left of
			// or above the point.
			bool rightOverflow								= markerLeft + width > __CanvasView.ActualWidth;
			var left										= rightOverflow ? markerLeftAlt : markerLeft;
			bool bottomOverflow								= markerTop + height > __CanvasView.ActualHeight;
			var top											= bottomOverflow ? markerTopAlt : markerTop;

			Canvas.SetLeft(__gridMarkerView, left);
			Canvas.SetTop(__gridMarkerView, top);
			if (rightOverflow)
				Canvas.SetRight(__gridMarkerView, markerLeft);

			if (bottomOverflow)
				Canvas.SetBottom(__gridMarkerView, markerTop);

			__txtPosition.Text							= e.TextInfo;

			__gridMarkerView.Visibility					= Visibility.Visible;

			// In 3D mode only the text marker is shown.
			if (__ScopeView.Mode.Is3DMode())
			{
				__ellipsePoint.Visibility				= Visibility.Collapsed;
				return;
			}

			double posOnScreenX								= e.OriginalPositionX * dpiScale;
			double posOnScreenY								= e.OriginalPositionY * dpiScale;
			Canvas.SetLeft(__ellipsePoint, posOnScreenX);
			Canvas.SetTop(__ellipsePoint, posOnScreenY);
			// The highlight radius is 3 for traces thinner than 2; otherwise it is half the size
			// plus 1.
			float radiusInDIP								= sizeTrace < 2 ? 3 : sizeTrace + 1;
			__ellipsePoint.Width							= __ellipsePoint.Height = 2 * radiusInDIP * dpiScale;
			__ellipsePoint.Margin							= new Thickness(-radiusInDIP);
			__ellipsePoint.Fill								= new System.Windows.Media.SolidColorBrush(e.TraceColor);
			__ellipsePoint.Visibility						= Visibility.Visible;
		}

		/// <summary>
		/// Called from the capture thread just before ScopeDelay is read, so the work runs through
		/// ExecuteInUIContext. It writes any typed but uncommitted delay text to its Text binding
		/// source, then to its Value binding source.
		/// </summary>
		internal void UpdateScopeDelay()
		{
			this.ExecuteInUIContext(() =>
			{
				var boundTextbox							= __tbScopeDelay.GetBindingExpression(TextBox.TextProperty);
				if (null == boundTextbox)
					return;

				boundTextbox.UpdateSource();
				var boundVariable							= __tbScopeDelay.GetBindingExpression(TextBoxWithUpDownLinearInt.ValueProperty);
				if(null == boundVariable) return;

				boundVariable.UpdateSource();
			});
		}
		
		private void OnBtnClick_TraceAutoScale(object sender, RoutedEventArgs e)
		{
			// Same toggle as Cmd_ToggleTraceAutoRange, but it reads the TraceInfo from sender.
			var ti										= sender.GetDataContext<TraceInfo>();
			if (null != ti)
				ti.Trace.AutoRange						= !ti.Trace.AutoRange;
		}
		#endregion
    }
}
