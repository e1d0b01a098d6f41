using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

using Pelrorix.Windows.Controls;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Editor.BAS.Toolbox;
using Jalvador.MotionPerfect.StartupProgram;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.MotionPerfect.Editor;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for ProgramEditorControl.xaml
	/// </summary>
	public partial class ProgramEditorControl : UserControl, INotifyPropertyChanged,
		IDocumentControl, IHelp, ITextEditorControl, IRunnableDocumentEditor, IDocumentEditor,
		INavigator<IRunningProcess>, INavigator<CodeLocation>, IToolBoxContentProvider, IToolWithSelectablePresenter
	{
		#region [Methods: Static]

		/// <summary>
		/// Registers the singleton HibernationManager with the host under the item kind "Program";
		/// that manager turns saved XML, an open control or a program item into a Hibernated record
		/// that can later be woken into this control.
		/// </summary>
		public static void Install(IComponentHost host)
		{
			host.InstallComponent("App.ProjectItemHibernation", "Program", TextEditorHibernationManager);
		}

		#endregion

		#region [Properties: ProgramEditor]

		/// <summary>
		/// Resolves to the static main window instance on every read, so command handlers can reach
		/// the main window without holding a reference to it.
		/// </summary>
		private MainWindow MainWindow
		{
			get { return MainWindow.Instance; }
		}

		/// <summary>
		/// The toggle button is shown when any one of the three breakpoint functionalities is
		/// available, so a setup that only allows deleting breakpoints still shows it.
		/// </summary>
		public bool ShowToggleBreakpointButton
		{
			get
			{
				return IsFunctionalityEnable("MP.DebugBreakpoint.Toggle") ||
					   IsFunctionalityEnable("MP.DebugBreakpoint.Enable_Disable") ||
					   IsFunctionalityEnable("MP.DebugBreakpoint.Delete");
			}
		}

		public bool ShowBreakpointsToolButton
		{
			get { return IsFunctionalityEnable("MP.DebugBreakpoint.Manager"); }
		}

		public bool ShowDeleteAllBreakpointButton
		{
			get { return IsFunctionalityEnable("MP.DebugBreakpoint.Delete"); }
		}

		private MPTextEditorOptions _options = new MPTextEditorOptions();
		/// <summary>
		/// The position of each presenter in this list is the number stored in the PresentValueAs
		/// setting (see the constructor and CurrentValuePresenter), so a saved index only selects
		/// the same presenter while the list keeps the same order.
		/// </summary>
		private List<IToolValueConverter> _valuePresenters = new List<IToolValueConverter>(ToolValueConverterResourceDictionary.EnumValuePresenters(
							ValuePresenterMask.HexValue | ValuePresenterMask.DecValue | ValuePresenterMask.BoolValue | ValuePresenterMask.AsciiValue));

		#endregion

		#region [Constructors]

		public ProgramEditorControl()
		{
			// Settings are created before InitializeComponent, but the serializer callbacks only
			// read __Editor when they run, so folding state can be saved or restored only after
			// the XAML part exists.
			_settings = new DocumentControlSettingsBase(null,
								new DocumentControlSettingsSerializer(
									x => { FromXml(x); },
									n => { return ToXml(n); }
									)
								);

			InitializeComponent();

			DataContext = this;
			// The saved PresentValueAs setting is used directly as a list index; a stored value
			// outside 0..Count-1 makes the indexer throw ArgumentOutOfRangeException here.
			CurrentValuePresenter = _valuePresenters[SharedLib_SettingsProxy.Default.PresentValueAs];
			__Editor.UpdateRuntimeValues(CurrentValuePresenter);

			// Each presenter's own shortcut is bound to its converter command, with this control
			// as the command parameter, so the command knows which editor it applies to.
			foreach (IToolValueConverter presenter in this.ValuePresenters)
			{
				InputBinding binding = new InputBinding(presenter.ConverterCommand, presenter.Shortcut);
				binding.CommandParameter = this;
				this.InputBindings.Add(binding);
			}
		}

		/// <summary>
		/// Editor options are set here instead of in the constructor. Indentation width comes from
		/// TabWidth and first-level indentation from CodeStartColumn. Later changes to either reach
		/// the same _options object through OnEditorSettingsPropertyChanged.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			__Editor.StatusMessage += this.OnStatusMessage;

			_options.ConvertTabsToSpaces = true;
			_options.IndentationSize = SharedLib_SettingsProxy.Default.TabWidth;
			_options.FirstIndentationSize = SharedLib_SettingsProxy.Default.CodeStartColumn;
			_options.AllowScrollBelowDocument = true;
			_options.PasteWholeLine = false;
			__Editor.Options = _options;

			// Removing the handler before adding it keeps a single subscription if the template is
			// applied more than once. OnClosingEventHandler removes both subscriptions when the
			// document closes.
			EditorColorScheme.Instance.SchemeChanged -= this.OnColorSchemeChanged;
			EditorColorScheme.Instance.SchemeChanged += this.OnColorSchemeChanged;

			SharedLib_SettingsProxy.Default.PropertyChanged -= this.OnEditorSettingsPropertyChanged;
			SharedLib_SettingsProxy.Default.PropertyChanged += this.OnEditorSettingsPropertyChanged;

			LoadCommonColors();
			// NavigateTo reads this flag and forces a layout pass while it is still false, so the
			// caret can be moved before the control is first shown.
			_templateApplied = true;
		}

		#endregion

		#region [Properties: Program]

		/// <summary>
		/// Set only by AttachProgram and cleared by DetachProgram. A null value means no program is
		/// attached, which several CanExecute handlers and the supported-feature properties check.
		/// </summary>
		public Program Program { get; private set; }

		#endregion

		#region [Methods: Program]

		/// <summary>
		/// The process id goes to the inner editor's AttachToProcess. InstallInDocumentContent
		/// passes -1 or an index it has looked up, and CreateInstace passes 0.
		/// </summary>
		public void AttachProgram(Program program, int processID)
		{
			// Attaching a second program without a DetachProgram call in between throws, so one
			// control never holds two sets of program subscriptions.
			if (Program != null)
				throw new InvalidOperationException(StringTable.StrProgramAlreadyAttachedCannotChangeIt);

			Program = program;

			// Attach control to program 
			__Editor.LoadContent(program);

			// BuildTitle reads __Editor.Program, so the title can only be built after the content
			// has been loaded into the inner editor.
			Title = BuildTitle();

			__Editor.ControllerProcessDied += this.OnControllerProcessDied;
			__Editor.PropertyChanged += this.OnEditorPropertyChanged;
			__Editor.ProcessPaused += this.OnProcessPaused;
			program.PropertyChanged += this.OnProgramPropertyChanged;
			// The project's item collection is watched for removals so the editor closes when its
			// program is removed (see OnProgramsCollectionChanging). Collections that do not raise
			// CollectionChanging are skipped by the as-cast and null check.
			var notify = program.Project.Items as INotifyCollectionChanging;
			if (notify != null)
				notify.CollectionChanging += this.OnProgramsCollectionChanging;
			// A switch to any connection state other than ConnSync closes this editor (see
			// OnControllerConnectionStateChanging).
			program.Controller.ConnectionStateChanging += this.OnControllerConnectionStateChanging;

			// Update GUI
			__Editor.AttachToProcess(processID);

			// Programs that implement ISingleEditorEditable keep a back-reference to this control;
			// DetachProgram sets it back to null.
			ISingleEditorEditable singleEditor = program as ISingleEditorEditable;
			if (singleEditor != null)
				singleEditor.Editor = this;

			// StepInSupported, BreakpointsSupported and WatchVariablesSupported all depend on the
			// program and its controller, so bindings are told to read them again.
			this.NotifyPropertyChanged(nameof(Program));
			this.NotifyPropertyChanged(nameof(StepInSupported));
			this.NotifyPropertyChanged(nameof(BreakpointsSupported));
			this.NotifyPropertyChanged(nameof(WatchVariablesSupported));
		}

		/// <summary>
		/// Reverses AttachProgram. When no program is attached it does nothing, so the second call
		/// made during closing (first from OnClosingEventHandler, then from
		/// DeinistallFromDocumentContent) has no effect.
		/// </summary>
		public void DetachProgram()
		{
			if (Program != null)
			{
				Program.PropertyChanged -= this.OnProgramPropertyChanged;
				var notify = Program.Project.Items as INotifyCollectionChanging;
				if (notify != null)
					notify.CollectionChanging -= this.OnProgramsCollectionChanging;
				// The controller subscription is removed only when the program still has a
				// controller.
				if (Program.Controller != null)
					Program.Controller.ConnectionStateChanging -= this.OnControllerConnectionStateChanging;

				ISingleEditorEditable singleEditor = Program as ISingleEditorEditable;
				if (singleEditor != null)
				{
					singleEditor.Editor = null;
				}

				__Editor.UnloadContent();
				__Editor.ControllerProcessDied -= this.OnControllerProcessDied;
				__Editor.PropertyChanged -= this.OnEditorPropertyChanged;
				__Editor.ProcessPaused -= this.OnProcessPaused;
				__Editor.DetachFromProcess();

				Program = null;

				NotifyPropertyChanged(nameof(Program));
			}
		}

		/// <summary>
		/// Moves to the given line at column 0 with no previous location, unlike NavigateTo, which
		/// passes the current CodeLocation to GotoPosition.
		/// </summary>
		public void GotoLine(int line, bool setFocus)
		{
			__Editor.GotoPosition(new CaretPos() { Line = line, Column = 0 }, null);
			if (setFocus)
				this.__Editor.Focus();
		}

		#endregion

		#region [Properties: Status text]

		/// <summary>
		/// The text is cleared again by OnMainWindowActiveDocumentChanged when another document
		/// becomes active, and by OnToolsRegistryToolUnregistered.
		/// </summary>
		public void SetStatusText(string text)
		{
			this.__Message.Text = text;
		}

		void OnStatusMessage(object sender, string message)
		{
			SetStatusText(message);
		}

		#endregion

		#region [Methods: Close/Unloaded]

		/// <summary>
		/// Toolbox content is deactivated first, even when the close is then cancelled. The inner
		/// editor may set e.Cancel; in that case the program stays attached and nothing is disposed
		/// or unsubscribed.
		/// </summary>
		public void OnClosingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
		{
			DeactivateToolboxContent();
			__Editor.OnClose(e);
			if (e.Cancel)
				return;

			DetachProgram();
			__Editor.Dispose();

			// Removes the color scheme and settings subscriptions that OnApplyTemplate added.
			EditorColorScheme.Instance.SchemeChanged -= this.OnColorSchemeChanged;

			SharedLib_SettingsProxy.Default.PropertyChanged -= this.OnEditorSettingsPropertyChanged;
		}


		/// <summary>
		/// Runs only after the container has actually closed, and undoes the container and
		/// main-window wiring made by InstallInDocumentContent.
		/// </summary>
		void OnClosedEventHandler(object sender, EventArgs e)
		{
			DeinistallFromDocumentContent();
		}

		void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// The result of the save is not checked, so a failed save does not stop the control
			// from unloading.
			if (IsModified)
			{
				//AvalonDock docking manage save document when hide we should call save document when document is ready to unload.
				SaveDocument(true);
			}
		}
		#endregion

		#region [Methods: Editor and program events]

		/// <summary>
		/// The editor closes when the controller process it is attached to dies.
		/// </summary>
		void OnControllerProcessDied(object sender, EventArgs e)
		{
			MainWindow.CloseProgramEditor(this, true);
		}

		/// <summary>
		/// When the attached process pauses, the caret follows the step line through the shared
		/// Cmd_GotoStepLine command, targeted at this control.
		/// </summary>
		void OnProcessPaused(object sender, EventArgs e)
		{
			Cmd_GotoStepLine.Execute(null, this);
		}

		/// <summary>
		/// Only DisplayName changes affect the title; BuildTitle also adds the process id when one
		/// is attached.
		/// </summary>
		void OnProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DisplayName")
				Title = BuildTitle();
		}

		/// <summary>
		/// Passes inner editor changes on under this control's property names: RunningProcess
		/// becomes Process and also rebuilds the title, IsReadOnly becomes IsLocked, and
		/// EnableFolding becomes CodeCollapsingSupported. IsModified and Program keep their names.
		/// </summary>
		void OnEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IsModified":
				case "Program":
					NotifyPropertyChanged(e.PropertyName);
					break;
				case "RunningProcess":
					NotifyPropertyChanged(nameof(Process));
					Title = BuildTitle();
					break;
				case "IsReadOnly":
					NotifyPropertyChanged(nameof(IsLocked));
					break;
				case "IsIncludedByRunningProgram":
					NotifyPropertyChanged(nameof(IsIncludedByRunningProgram));
					break;
				case "EnableFolding":
					NotifyPropertyChanged(nameof(CodeCollapsingSupported));
					break;
			}
		}

		/// <summary>
		/// For example, a program shown as "MAIN" attached to process 3 gets the title "MAIN 3";
		/// without a process the title is just "MAIN".
		/// </summary>
		string BuildTitle()
		{
			if (__Editor.RunningProcess != null)
				return string.Format("{0} {1}", __Editor.Program.DisplayName, __Editor.RunningProcess.ProcessID);
			return __Editor.Program.DisplayName;
		}

		#endregion

		#region [Properties/Methods: Pause or step]

		/// <summary>
		/// When a process is found, the process-level pause-or-step command decides. Otherwise the
		/// program-level command decides, with the main window as its target.
		/// </summary>
		private void Cmd_ProgramPauseOrStep_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (__Editor == null)
			{
				e.CanExecute = false;
				return;
			}
			IRunningProcess process = GetRunningProcess(e.Parameter);
			if (process != null)
				e.CanExecute = StaticCommands.Cmd_ProcessPauseOrStep.CanExecute(process, this);
			else
				e.CanExecute = (__Editor.RunningProcess == null && StaticCommands.Cmd_ProgramPauseOrStep.CanExecute(Program, MainWindow.Instance));
		}

		/// <summary>
		/// Follows the same choice as the CanExecute handler above, then gives keyboard focus back
		/// to the editor.
		/// </summary>
		private void Cmd_ProgramPauseOrStep_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IRunningProcess process = GetRunningProcess(e.Parameter);
			if (process != null)
				StaticCommands.Cmd_ProcessPauseOrStep.Execute(process, this);
			else if (__Editor.RunningProcess == null)
				StaticCommands.Cmd_ProgramPauseOrStep.Execute(Program, MainWindow.Instance);
			this.EnsureFocus();
		}

		#endregion

		#region [Properties/Methods: StepIn]

		/// <summary>
		/// Step-in is a controller feature, found by asking the controller for the
		/// "STEPINTO_Supported" feature name; without a program or controller it reports false.
		/// </summary>
		public bool StepInSupported
		{
			get { return this.Program != null && this.Program.Controller != null && this.Program.Controller.SupportsFeature("STEPINTO_Supported"); }
		}

		private void Cmd_ProgramStepIn_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IRunningProcess process = GetRunningProcess(e.Parameter);
			// Step-in is offered only while the process is halted in step mode and the controller
			// supports it.
			e.CanExecute = (__Editor != null && process != null && process.InStepMode && StepInSupported);
		}

		private void Cmd_ProgramStepIn_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IRunningProcess process = GetRunningProcess(e.Parameter);
			// Step-in is sent to the process's main module. The caret update is posted to the
			// dispatcher, so it runs after this handler returns, and errors there are only logged
			// at debug level. An ApplicationException is shown to the user as a warning; other
			// exceptions are only logged.
			if (process != null && process.InStepMode)
			{
				try
				{
					(process.MainModule as IRunnableItem).StepIn(process.ProcessID);
					this.Dispatcher.BeginInvoke(new Action(() =>
					{
						try
						{
							Cmd_GotoStepLine.Execute(null, this);
						}
						catch (Exception ex)
						{
							Logger.LogMessage(LogMessageType.Debug, ex.Message, ex);
						}
					}));
				}
				catch (ApplicationException ex)
				{
					string errMsg = String.Format(StringTable.ErrCannotStepIn0, process.MainModule.DisplayName);
					MPErrorReport.DisplayWarning(MainWindow.Instance, errMsg, ex);
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Debug, ex.Message, ex);
				}
			}
			this.EnsureFocus();
		}

		#endregion

		#region [Properties/Methods: SetLine]

		public bool SetLineSupported
		{
			get { return this.Program != null && this.Program.Controller != null && this.Program.Controller.SupportsFeature("SETLINE_Supported"); }
		}

		/// <summary>
		/// Set-line needs a process in step mode. When the step module is known it must be this
		/// editor's program, compared by display name, because the target line is read from this
		/// editor's caret.
		/// </summary>
		private void Cmd_ProgramSetLine_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IRunningProcess process = GetRunningProcess(e.Parameter);
			e.CanExecute = (__Editor != null && process != null && (process.StepModule == null || __Editor.Program.DisplayName == process.StepModule.DisplayName) && process.InStepMode && SetLineSupported);
		}

		private void Cmd_ProgramSetLine_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IRunningProcess process = GetRunningProcess(e.Parameter);
			if (process != null && process.InStepMode)
			{
				try
				{
					(process.MainModule as IRunnableItem).SetLine(string.Empty, process.ProcessID, __Editor.TextArea.Caret.Line - 1);
				}
				catch (ApplicationException ex)
				{
					string errMsg = String.Format(StringTable.ErrCannotSetLine, process.MainModule.DisplayName);
					MPErrorReport.DisplayWarning(MainWindow.Instance, errMsg, ex);
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Debug, ex.Message, ex);
				}
			}
			this.EnsureFocus();
		}

		#endregion

		#region [Properties/Methods: Start from line]

		private void Cmd_ProgramStartfromLine_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IRunningProcess process = GetRunningProcess(e.Parameter);
			// Start-from-line is offered only when no process is attached to this editor, the
			// controller supports set-line, and the program can run.
			e.CanExecute = (SetLineSupported && __Editor != null && process == null && __Editor.Program.CanRun);
		}

		private void Cmd_ProgramStartLineFrom_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				(__Editor.Program.RemoteState as ProgramRemoteState).StartFromLine(__Editor.Program.DisplayName, __Editor.TextArea.Caret.Line - 1);
			}
			catch (ApplicationException ex)
			{
				string errMsg = String.Format(StringTable.ErrCannotStartFromLine, __Editor.Program.DisplayName);
				MPErrorReport.DisplayWarning(MainWindow.Instance, errMsg, ex);
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Debug, ex.Message, ex);
			}
			this.EnsureFocus();
		}
		#endregion

		#region [Properties/Methods: Pause]

		private void Cmd_ProgramPause_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IRunningProcess process = GetRunningProcess(e.Parameter);
			// Pause is offered only for a process that is running and not already halted in step
			// mode.
			e.CanExecute = (process != null && !process.InStepMode);
		}

		private void Cmd_ProgramPause_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IRunningProcess process = GetRunningProcess(e.Parameter);
			// The pattern match both checks that the main module is a ProgramRemoteState and binds
			// it for the pause call. An ApplicationException is logged as a warning with the
			// program name; other exceptions are ignored.
			if (process != null && process.InStepMode == false && process.MainModule is ProgramRemoteState mainModule)
			{
				Controller controller = this.Program.Controller as Controller;
				try
				{
					controller.ProgramPause(mainModule, process.ProcessID);
				}
				catch (ApplicationException ex)
				{
					Logger.LogMessage(LogMessageType.Warning
									, String.Format(StringTable.StrCouldNotPause_0_1_, this.Program.DisplayName, ex.Message)
									, ex);
				}
				catch (Exception)
				{
				}
			}
		}
		#endregion

		#region [Properties/Methods: Continue/Run]
		/// <summary>
		/// With a process, the process-continue command decides; without one, the static
		/// program-run check decides for the attached program.
		/// </summary>
		private void Cmd_ProgramRunOrContinue_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (__Editor == null)
			{
				e.CanExecute = false;
				return;
			}
			IRunningProcess process = GetRunningProcess(e.Parameter);
			if (process != null)
			{
				e.CanExecute = (process != null && StaticCommands.Cmd_ProcessContinue.CanExecute(process, this));
			}
			else
				e.CanExecute = (__Editor.RunningProcess == null && StaticCommands.ProgramRun_CanExecute(Program));
		}

		/// <summary>
		/// Continues a found process, or starts the program when no process is attached.
		/// </summary>
		private void Cmd_ProgramRunOrContinue_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IRunningProcess process = GetRunningProcess(e.Parameter);
			if (process != null)
			{
				StaticCommands.Cmd_ProcessContinue.Execute(process, this);
			}
			else
			{
				if (__Editor.RunningProcess == null)
					StaticCommands.ProgramRun_Execute(this, Program);
			}
		}

		void Cmd_ProgramStop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			IRunningProcess process = GetRunningProcess(e.Parameter);
			// Stop is enabled whenever a process can be resolved, whether from the parameter or
			// from the editor.
			e.CanExecute = (process != null);
		}

		/// <summary>
		/// An IRunningProcess passed as the command parameter is used directly. Any other
		/// parameter, null included, falls back to the process attached to the inner editor, which
		/// may itself be null; so a toolbar button with no parameter acts on the editor's own
		/// process.
		/// </summary>
		IRunningProcess GetRunningProcess(object cmdParam)
		{
			IRunningProcess process = cmdParam as IRunningProcess;
			if (!(cmdParam is IRunningProcess) && __Editor != null)
				process = __Editor.RunningProcess;
			return process;
		}

		/// <summary>
		/// Stops the main module of the process, then asks the controller to refresh its process
		/// list. Any failure is only logged as a warning naming the program.
		/// </summary>
		void Cmd_ProgramStop_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			IRunningProcess process = GetRunningProcess(e.Parameter);
			if (process != null && Program != null)
			{
				Controller controller = this.Program.Controller as Controller;
				try
				{
					controller.StopProgram(process.MainModule, process.ProcessID);
					controller.UpdateProcesses();
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Warning, string.Format(StringTable.ErrStopXErrorY, this.Program.DisplayName, ex.Message), ex);
				}
			}
		}
		#endregion
	}
	#region [Implements: IDocumentControl]

	public partial class ProgramEditorControl : IDocumentControl
	{
		#region ++Fields++

		/// <summary>
		/// Backing field for Title; InstallInDocumentContent binds the container's title to that
		/// property.
		/// </summary>
		string _title;
		bool _templateApplied;
		/// <summary>
		/// Set by InstallInDocumentContent and cleared by DeinistallFromDocumentContent. Container,
		/// ThreadSafeClose and the GotoStepLine activation check read it.
		/// </summary>
		private DocumentContainer _container;
		/// <summary>
		/// The same keys are used to register toolbars in InstallInDocumentContent and to
		/// unregister them in DeinistallFromDocumentContent, so both sides must use these
		/// constants.
		/// </summary>
		private const string _keyToolBarEdit = "ToolBarEdit";
		private const string _keyToolBarDebug = "ToolBarDebug";
		/// <summary>
		/// Created only by InstallInDocumentContent. A control built by CreateInstace has no
		/// container toolbars, so ToolBars returns null for it.
		/// </summary>
		private ToolBarContainerBase _toolBarContainer;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName supplies the calling member's name when no name is passed, as the Title
		/// setter relies on.
		/// </summary>
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#region ++Settings++

		/// <summary>
		/// Created in the constructor. Its serializer saves and restores only the folding state,
		/// through FromXml and ToXml.
		/// </summary>
		private IDocumentControlSettings _settings;
		#endregion

		#region [IDocumentControl]

		/// <summary>
		/// Change notification is raised only when the value really changes, which keeps the bound
		/// container title from refreshing needlessly.
		/// </summary>
		public string Title
		{
			get { return _title; }
			set
			{
				if (value != _title)
				{
					_title = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		public IDocumentControlSettings Settings
		{
			get { return _settings; }
		}

		public IToolBarContainer ToolBars
		{
			get { return _toolBarContainer; }
		}

		/// <summary>
		/// Yields the program's group and then the program, leaving out nulls; with no program
		/// attached the sequence is empty.
		/// </summary>
		public IEnumerable DataPath
		{
			get
			{
				return new object[] { Program != null ? Program.Group : null, Program }.Where(p => p != null);
			}
		}

		#endregion
		#region ++private++

		/// <summary>
		/// Only removals are checked. The removed range given by StartIndex and Count is searched
		/// for this editor's program, and a result of 0 or more closes the editor.
		/// </summary>
		private void OnProgramsCollectionChanging(object sender, NotifyCollectionChangingEventArgs e)
		{
			if (e.Action == NotifyCollectionChangingAction.Remove)
			{
				var items = sender as System.Collections.Generic.IEnumerable<IProjectItem>;
				if (items.ContainsInRange(Program, e.StartIndex, e.Count) >= 0)
					ThreadSafeClose();
			}
		}

		/// <summary>
		/// Every state other than ConnSync closes the editor, including disconnects and any other
		/// state change.
		/// </summary>
		private void OnControllerConnectionStateChanging(object sender, ConnectionStateChangeArgs e)
		{
			if (e.NewState != ConnectionState.ConnSync)
			{
				ThreadSafeClose();
			}
		}

		/// <summary>
		/// Connection and collection events may arrive on another thread, so the close runs through
		/// ExecuteInUIContext. If the container has already been released, nothing is closed.
		/// </summary>
		private void ThreadSafeClose()
		{
			this.ExecuteInUIContext(() =>
			{
				if (_container != null)
				{
					_container.Close();
				}
			});
		}

		void EnsureFocus()
		{
			if (__Editor != null)
			{
				__Editor.Focus();
			}
		}

		/// <summary>
		/// Reloads the common colors, then redraws the text view so the new scheme is visible at
		/// once.
		/// </summary>
		void OnColorSchemeChanged(object sender, EventArgs args)
		{
			LoadCommonColors();
			__Editor.TextArea.TextView.Redraw();
		}

		/// <summary>
		/// A brush is applied only when the scheme defines one for "Common" Background or Text;
		/// otherwise the editor keeps its current background or foreground.
		/// </summary>
		void LoadCommonColors()
		{
			HighlightingColor c = EditorColorScheme.Instance.GetColor("Common", "Background");
			if (c != null && c.Background != null && c.Background.GetBrush(null) != null)
				__Editor.Background = c.Background.GetBrush(null);
			c = EditorColorScheme.Instance.GetColor("Common", "Text");
			if (c != null && c.Foreground != null && c.Foreground.GetBrush(null) != null)
				__Editor.Foreground = c.Foreground.GetBrush(null);
		}

		/// <summary>
		/// Only changes from the shared settings instance are handled. Tab width and code start
		/// column update the live options object. ShowValueInText is applied only while a process
		/// is attached. Section folding is refreshed only when a folding provider exists.
		/// </summary>
		void OnEditorSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender != SharedLib_SettingsProxy.Default)
				return;
			if (e.PropertyName == "TabWidth")
				this._options.IndentationSize = SharedLib_SettingsProxy.Default.TabWidth;
			if (e.PropertyName == nameof(SharedLib_SettingsProxy.CodeStartColumn))
				this._options.FirstIndentationSize = SharedLib_SettingsProxy.Default.CodeStartColumn;
			if (e.PropertyName == nameof(SharedLib_SettingsProxy.ShowValueInText) && this.__Editor.RunningProcess != null)
			{
				if (SharedLib_SettingsProxy.Default.ShowValueInText)
					this.__Editor.Context.EnableShowValuesInText();
				else
					this.__Editor.Context.DisableShowValuesInText();
			}
			if (e.PropertyName == nameof(SharedLib_SettingsProxy.EnableSectionsFolding) && this.__Editor.FoldingProvider != null)
			{
				this.__Editor.FoldingProvider.UpdateSections();
			}
		}
		#endregion
	}

	#endregion

	#region [Command section]
	public partial class ProgramEditorControl
	{
		#region [Command: Add commands]

		/// <summary>
		/// Saves pending edits without an error message, closes this container and opens the same
		/// program in the alternate editor. If an ApplicationException occurs after the program was
		/// captured, the error is reported and the program is reopened in this text editor, so it
		/// still has an editor. Other exceptions are only logged.
		/// </summary>
		private void Cmd_SwitchToAlternateEditor_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var newEditor = __Editor.Context.AlternateEditor;
			Program editedProg = null;
			if (newEditor != null)
			{
				try
				{
					if (IsModified)
						SaveDocument(false);
					editedProg = Program;
					Container.Close();
					IHibernatedContent content = newEditor.CreateHibernation(editedProg, null);
					if (content != null)
					{
						MainWindow.Instance.OpenDocumentContent(content, true, false);
					}
				}
				catch (ApplicationException ex)
				{
					// Something wrong happened 
					MPErrorReport.ReportError(sender, Localizable.StrError, ex);
					if (editedProg != null)
					{
						IHibernatedContent fallbackSource = TextEditorHibernationManager.CreateHibernation(editedProg, null);
						if (fallbackSource != null)
						{
							MainWindow.Instance.OpenDocumentContent(fallbackSource, true, false);
						}
					}
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Debug, ex.Message, ex);
				}
			}
		}

		#region [ToggleBookmark]

		private void Cmd_ToggleBookmark_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter != null)
				__Editor.ToggleBookmark((int)e.Parameter);
			else
				__Editor.ToggleBookmark(__Editor.TextArea.Caret.Line - 1);
		}

		private void Cmd_GotoBookmarkForward_Execute(object sender, RoutedEventArgs e)
		{
			__Editor.GotoBookmark(System.Windows.Documents.LogicalDirection.Forward);
		}

		private void Cmd_GotoBookmarkBackward_Execute(object sender, RoutedEventArgs e)
		{
			__Editor.GotoBookmark(System.Windows.Documents.LogicalDirection.Backward);
		}

		/// <summary>
		/// Clears every bookmark of the program, not only those near the caret.
		/// </summary>
		private void Cmd_ClearBookmarks_Execute(object sender, RoutedEventArgs e)
		{
			__Editor.Program.Bookmarks.Clear();
		}
		#endregion

		#region [Expand/Collapse all sections]
		/// <summary>
		/// Code folding commands need an inner editor, a folding provider and folding turned on;
		/// OnEditorPropertyChanged refreshes this when EnableFolding changes.
		/// </summary>
		public bool CodeCollapsingSupported
		{
			get
			{
				return __Editor != null && __Editor.FoldingProvider != null && __Editor.EnableFolding;
			}
		}

		private void Cmd_ExpandAllSections_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CodeCollapsingSupported;
		}

		private void Cmd_ExpandAllSections_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var f = __Editor.FoldingProvider;
			if (f != null)
				f.ExpandAllSections();
		}

		private void Cmd_CollapseAllSections_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CodeCollapsingSupported;
		}

		private void Cmd_CollapseAllSections_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var f = __Editor.FoldingProvider;
			if (f != null)
				f.CollapseAllSections();
		}
		#endregion

		#region [Insert controller data]
		private void Cmd_InsertControllerData_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Inserting controller data is allowed only for BASIC programs that are not running.
			e.CanExecute = __Editor?.Program != null && __Editor.Program.Type == ProgramType_t.basic && __Editor.Program.IsRunning == false;
		}

		private void Cmd_InsertControllerData_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			// The edit helper is disposed on every path. Changes are saved only when the dialog
			// returns true, so a cancelled or closed dialog leaves the program unchanged. The
			// dialog offers the VR and TABLE sections and receives the caret line.
			using (IProgramSectionEditHelper editHelper = __Editor.Context.CreateProgramSectionEditHelper())
			{
				StartupProgramGenerationDlg.Section types = StartupProgramGenerationDlg.Section.VR | StartupProgramGenerationDlg.Section.TABLE;
				var dlg = new StartupProgramGenerationDlg(MainWindow, editHelper, types, TextEditor.CaretPosition.Line);
				if (MPSingletons.MainWindow.ShowChildDialog(this, dlg, true, WindowLocation.CenterOwner) != true)
					return;
				editHelper.SaveChanges();
			}
		}
		#endregion

		#region [Breakpoints: ToggleBreakpoint, ClearBreakpoints, ClearAllBreakpoints]

		/// <summary>
		/// Breakpoints need a program of an executable type that also reports breakpoint support.
		/// </summary>
		public bool BreakpointsSupported
		{
			get
			{
				return __Editor != null && __Editor.Program != null && __Editor.Program.IsExecutableType && __Editor.Program.BreakpointsSupported;
			}
		}

		private void Cmd_ToggleBreakpoint_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Besides program support, at least one of the breakpoint functionalities must be
			// enabled (see ShowToggleBreakpointButton).
			e.CanExecute = BreakpointsSupported && ShowToggleBreakpointButton;
		}
		/// <summary>
		/// The line is resolved as for bookmarks. An ApplicationException is shown as a warning box
		/// with its own message; other exceptions become an error report. Cancel exceptions are
		/// silent in both cases.
		/// </summary>
		private void Cmd_ToggleBreakPoint_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (e.Parameter != null)
					__Editor.ToggleBreakPoint((int)e.Parameter);
				else
					__Editor.ToggleBreakPoint(__Editor.TextArea.Caret.Line - 1);
			}
			catch (ApplicationException ex)
			{
				if (ex.IsCancel() == false)
					MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), Title, ex.Message, true);
			}
			catch (Exception ex)
			{
				if (ex.IsCancel() == false)
					MPErrorReport.ReportError(Window.GetWindow(this), Localizable.StrError, ex);
			}
		}

		private void Cmd_ToggleBreakPointEnabled_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = BreakpointsSupported;
		}

		/// <summary>
		/// Flips the enabled flag of the breakpoint on the resolved line; the -1 start value is
		/// always replaced. A line without a breakpoint is left alone.
		/// </summary>
		private void Cmd_ToggleBreakPointEnabled_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				int line = -1;
				if (e.Parameter != null)
					line = (int)e.Parameter;
				else
					line = __Editor.TextArea.Caret.Line - 1;

				ProgramBreakpoint bkp = Program.Breakpoints.GetAtLine(line);
				if (bkp != null)
				{
					bkp.IsBkpEnabled = bkp.IsBkpEnabled == false;
				}
			}
			catch (Exception ex)
			{
				if (ex.IsCancel() == false)
					MPErrorReport.ReportError(Window.GetWindow(this), Localizable.StrError, ex);
			}
		}

		private void Cmd_ClearBreakpoints_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Clearing breakpoints also needs the delete functionality to be enabled.
			e.CanExecute = BreakpointsSupported && IsFunctionalityEnable("MP.DebugBreakpoint.Delete");
		}

		/// <summary>
		/// The program is captured before the lambda runs, and the removal goes through the
		/// controller inside the main window's RunTryCatchBlock.
		/// </summary>
		private void Cmd_ClearBreakPoints_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var program = __Editor.Program;
			MainWindow.Instance.RunTryCatchBlock(() =>
			{
				program.Controller.RemoveAllBreakpoints(program);
			});
		}

		#endregion

		#region [Save]

		private void Cmd_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Save is enabled from IsProgramDirty, not from IsModified, which OnUnloaded and
			// PrepareForRun use.
			e.CanExecute = (__Editor != null && __Editor.IsProgramDirty);
		}

		void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			SaveDocument(true);
		}
		#endregion

		#region [Compile]
		void Cmd_ProgramCompile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = StaticCommands.ProgramCompile_CanExecute(this.Program);
		}

		/// <summary>
		/// An ApplicationException is logged as a warning with the program name; other exceptions
		/// are ignored.
		/// </summary>
		void Cmd_ProgramCompile_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				StaticCommands.ProgramCompile_Execute(this.Program);
			}
			catch (ApplicationException ex)
			{
				Logger.LogMessage(LogMessageType.Warning, String.Format(StringTable.ErrCompileProgramXErrorY, __Editor.Program.DisplayName, ex.Message), ex);
			}
			catch
			{
			}
		}
		#endregion

		#region [GotoStepLine]
		private void Cmd_GotoStepLine_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Going to the step line needs a process that is halted in step mode.
			e.CanExecute = (__Editor != null && __Editor.RunningProcess != null && __Editor.RunningProcess.InStepMode);
		}

		/// <summary>
		/// Shared static command, also run from OnProcessPaused, after step-in, from the process
		/// navigator and from GoToStepLine.
		/// </summary>
		public static RoutedUICommand Cmd_GotoStepLine = new RoutedUICommand(LocalResources.StringTable.CmdGotToDebugLine, "Cmd_GotoStepLine", typeof(ProgramEditorControl));
		/// <summary>
		/// When the process is halted in another module, that module's editor is opened attached to
		/// the same process and its caret is moved. Otherwise this document is activated if it is
		/// not already active. The target line always comes from this editor's
		/// RunningProcess.StepLine.
		/// </summary>
		private void Cmd_GotoStepLine_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var editor = __Editor;
			if (__Editor.Program.RemoteState != __Editor.RunningProcess.StepModule && __Editor.RunningProcess.StepModule != null)
			{
				var step = Program.Controller.FindItemByName<Program>(__Editor.RunningProcess.StepModule.ItemName);
				if (step != null)
				{
					var child = MainWindow.OpenProgramEditor(step, new DebuggerEditorOpenArgs(__Editor.RunningProcess.ProcessID), null) as ProgramEditorControl;
					if (child != null)
						editor = child.__Editor;
				}
			}
			else if (MainWindow.ActiveDocument != this.Container)
			{
				ActivateAndUpdateLayout(this.Container);
			}
			editor.GotoPosition(new CaretPos()
			{
				Line = __Editor.RunningProcess.StepLine,
				Column = 0
			}, null);

		}
		#endregion

		#region [Debug: Show values in text]
		public static RoutedUICommand Cmd_ToggleShowValuesInText = new RoutedUICommand(StringTable.Cmd_ToggleShowValuesInText, "Cmd_ToggleShowValuesInText", typeof(ProgramEditorControl));

		void Cmd_ToggleShowValuesInText_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.__Editor != null;
		}

		/// <summary>
		/// Turning the feature on shows a warning first, unless it was suppressed; declining leaves
		/// the setting unchanged and stops. The inner context is then switched according to the old
		/// setting value, and only after that is the setting flipped, saved and propagated, so the
		/// switch and the stored value agree.
		/// </summary>
		void Cmd_ToggleShowValuesInText_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				SharedLib_SettingsProxy settings = SharedLib_SettingsProxy.Default;

				if (!settings.ShowValueInText && settings.ShowWarningShowValueInText)
				{
					MessageWithCheckBox msg = new MessageWithCheckBox(Localizable.StrWarningEnableShowValueInText___);
					msg.IsChecked = false; //Default do not show message again
					var button = MPMessageBox.Show(MPMessageBox.Outlook.Warning, MainWindow, Localizable.StrEnableShowValueInText
														, msg, TaskDialogButton.OKCancel, settings.ShowValueInText ? TaskDialogResult.OK : TaskDialogResult.Cancel
														, true);
					if (button != TaskDialogResult.OK)
					{
						// Cancel due to warning message not accepted
						settings.ShowValueInText = settings.ShowValueInText;
						return;
					}
					// The checkbox means "do not show again", so its value is stored inverted: a
					// checked box sets ShowWarningShowValueInText to false.
					settings.ShowWarningShowValueInText = !msg.IsChecked;
					settings.EditorSettings_Save();

					MPSingletons.App.PropagateSettingsChangesCrossDomains<Properties.Settings>();
				}

				if (settings.ShowValueInText == false)
					this.__Editor.Context.EnableShowValuesInText();
				else
					this.__Editor.Context.DisableShowValuesInText();
				e.Handled = true;

				settings.ShowValueInText = !settings.ShowValueInText;
				settings.EditorSettings_Save();

				Solution.PropagateSettingsChangesCrossDomains(SharedLib_SettingsProxy.EditorSettingsInstance);
			}
			catch (Exception ex)
			{
				if (ex.IsCancel() == false)
					MPErrorReport.ReportError(this.MainWindow, ex.Message, ex);
			}
		}
		#endregion
		#region [Debug: Highlight execution lines]
		public static RoutedUICommand Cmd_ToggleHighlightExecutionLine = new RoutedUICommand(StringTable.Cmd_ToggleHighlightExecutionLine, "Cmd_ToggleHighlightExecutionLine", typeof(ProgramEditorControl));

		void Cmd_ToggleHighlightExecutionLine_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.__Editor != null;
		}

		/// <summary>
		/// The inner editor's HighlightCurrentExecutionLine flag decides which of the two editor
		/// calls runs.
		/// </summary>
		void Cmd_ToggleHighlightExecutionLine_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (__Editor.HighlightCurrentExecutionLine)
				__Editor.EnableHighlightCurrentExecutionLine();
			else
				__Editor.DisableHighlightCurrentExecutionLine();
		}
		#endregion
		#endregion

		#region [Watch variables]

		/// <summary>
		/// Watch support needs a program of an executable type that also reports watch support.
		/// </summary>
		public bool WatchVariablesSupported
		{
			get
			{
				return __Editor != null && __Editor.Program != null && __Editor.Program.IsExecutableType && __Editor.Program.WatchVariablesSupported;
			}
		}

		private void Cmd_WatchVariable_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = __Editor != null;
			// Marking the query handled stops it from routing further up the tree.
			e.Handled = true;
		}

		/// <summary>
		/// The parameter picks the watch window: "2", "3" or "4" select the numbered windows, and
		/// anything else, whether missing, unparsable or another number, uses the first. The
		/// variable comes from the selection first, then from the word under the caret, and nothing
		/// is added when both are empty or the opened tool is not an IWatchTool.
		/// </summary>
		private void Cmd_WatchVariable_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			this.MainWindow.RunTryCatchBlock(() =>
			{
				string toolId = "tool_WatchVariablesControl";
				string strIndex = e.Parameter != null ? e.Parameter.ToString() : string.Empty;
				int index = 1;
				if (!string.IsNullOrWhiteSpace(strIndex) && int.TryParse(strIndex, out index))
				{
					switch (index)
					{
						case 2:
							toolId = "tool_WatchVariablesControl_2";
							break;
						case 3:
							toolId = "tool_WatchVariablesControl_3";
							break;
						case 4:
							toolId = "tool_WatchVariablesControl_4";
							break;
						default:
							break;
					}
				}

				IToolControl toolCtrl = this.MainWindow.OpenToolWindow(toolId, true);
				if (toolCtrl == null || toolCtrl.Tool == null)
					return;
				if (!(toolCtrl.Tool is IWatchTool))
					return;
				var tool = toolCtrl.Tool as IWatchTool;

				string variableName = this.__Editor.VariableFromSelection();
				if (string.IsNullOrWhiteSpace(variableName))
					variableName = this.__Editor.VariableUnderCaret();

				if (string.IsNullOrEmpty(variableName) == false)
					tool.AddVariable(variableName, null);
			});
		}
		#endregion

		#region [Go To Definition]
		/// <summary>
		/// Bound to F12 by default.
		/// </summary>
		readonly static public RoutedUICommand Cmd_GoToDefinition = new RoutedUICommand(StringTable.StrGoToDefinition, "Cmd_GoToDefinition", typeof(ProgramEditorControl),
															new InputGestureCollection() { new KeyGesture(Key.F12) });

		public bool CodeLabelsSupported
		{
			get { return this.__Editor != null && this.__Editor.Context.CanExtractLabels; }
		}

		/// <summary>
		/// The symbol at the caret is looked up again on every query, and the command is enabled
		/// only when it resolves to a line of 0 or more.
		/// </summary>
		private void Cmd_GoToDefinition_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			MainWindow.RunTryCatchBlock(() =>
			{
				CodeLocation loc = null;
				string label = string.Empty;
				CodeLabel sym = (this.__Editor != null && this.__Editor.Context != null)
								? this.__Editor.Context.SymbolAtLocation(false, ref loc, out label) : null;
				e.CanExecute = (sym != null && sym.Line >= 0);
			}, false);
			e.Handled = true;
		}

		/// <summary>
		/// Opens the editor of the program that holds the symbol, attached to this editor's process
		/// or to -1 when none. It then navigates there, passing loc as the current location so
		/// NavigateTo can skip a move to the same line.
		/// </summary>
		private void Cmd_GoToDefinition_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindow.RunTryCatchBlock(() =>
			{
				if (this.__Editor != null && this.__Editor.Context != null)
				{
					CodeLocation loc = null;
					string label = string.Empty;
					CodeLabel sym = this.__Editor.Context.SymbolAtLocation(false, ref loc, out label);
					if (sym != null && sym.Line >= 0)
					{
						var target = MainWindow.OpenProgramEditor(sym.Location, new DebuggerEditorOpenArgs(this.__Editor.RunningProcess != null ? this.__Editor.RunningProcess.ProcessID : -1), null) as INavigator<CodeLocation>;
						if (target != null)
							target.NavigateTo(sym, loc);
					}
				}
			}, ex => ex.IsCancel());
		}
		#endregion

		#region [Format]

		void Cmd_TextFormat_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Formatting is disabled while the inner editor is read-only.
			e.CanExecute = IsLocked == false;
		}

		/// <summary>
		/// Without a selection, the whole document is formatted from 0 to LineCount after an
		/// optional confirmation; a 120-line program gives FormatProgramText(0, 120). Answering No
		/// stops, and Yes stores the inverted "do not ask" checkbox. With a selection, only the
		/// selected lines are formatted. An ApplicationException is logged as a warning; other
		/// exceptions are ignored.
		/// </summary>
		void Cmd_TextFormat_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				int lineFrom = 0;
				int lineTo = 0;
				if (__Editor.SelectionLength == 0)
				{
					SharedLib_SettingsProxy settings = SharedLib_SettingsProxy.Default;
					if (settings.ShowMessageReformatWholeProgram == true)
					{
						MessageWithCheckBox msg = new MessageWithCheckBox(Localizable.StrNoSelectionFormatWholeDocument)
													{
														CheckText = Localizable.StrDoNotAskMeInTheFeature,
														IsChecked = false //Default do not show message again
													};

						if (MPMessageBox.Show(MPMessageBox.Outlook.Question, MainWindow,
														Localizable.CmdReformat
														, msg
														, TaskDialogButton.YesNo
														, TaskDialogResult.Yes, true) == TaskDialogResult.No)
						{
							return;
						}
						else
						{
							settings.ShowMessageReformatWholeProgram = !msg.IsChecked;
							settings.EditorSettings_Save();
						}
					}
					lineFrom = 0;
					lineTo = __Editor.Document.LineCount;
				}
				else
				{
					__Editor.GetSelectedLines(true, out lineFrom, out lineTo);
				}

				__Editor.FormatProgramText(lineFrom, lineTo);
			}
			catch (ApplicationException ex)
			{
				Logger.LogMessage(LogMessageType.Warning, String.Format(StringTable.StrCannotFormatProgram_0_Text_1_, __Editor.Program.DisplayName, ex.Message), ex);
			}
			catch
			{
			}
		}
		#endregion

		#region [Selection Comment/Uncomment]

		/// <summary>
		/// Comment and uncomment share this check: both are disabled while the editor is locked.
		/// </summary>
		void SelectionComment_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLocked == false;
		}

		private void Cmd_SelectionComment_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			SelectionComment_CanExecute(sender, e);
		}
		/// <summary>
		/// Adds or removes comments on the lines covered by the selection; addComment chooses
		/// which. Errors are handled as in formatting.
		/// </summary>
		void SelectionComment_Execute(bool addComment)
		{
			try
			{
				int lineFrom = 0;
				int lineTo = 0;
				__Editor.GetSelectedLines(true, out lineFrom, out lineTo);

				__Editor.CommentProgramText(lineFrom, lineTo, addComment);
			}
			catch (ApplicationException ex)
			{
				Logger.LogMessage(LogMessageType.Warning,
					   String.Format(StringTable.StrCannotPutremoveCommentInProgram_0_Text_1_,
					   __Editor.Program.DisplayName, ex.Message), ex);
			}
			catch
			{
			}
		}

		void Cmd_SelectionComment_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			SelectionComment_Execute(true);
		}

		private void Cmd_SelectionUnComment_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			SelectionComment_CanExecute(sender, e);
		}

		void Cmd_SelectionUnComment_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			SelectionComment_Execute(false);
		}
		#endregion

		#region [Match Scope: Select enclosing blocks]

		private void Cmd_MatchScope_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			Program prg = Program;
			// Scope matching is enabled whenever a program is attached.
			e.CanExecute = (prg != null);
		}

		private void Cmd_MatchScope_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				__Editor.JumpToScopeKeyword();
			}
			catch (ApplicationException ex)
			{
				Logger.LogMessage(LogMessageType.Warning,
				  String.Format(StringTable.StrCannotMatchScopeKeywordInProgram_0_Error_1_,
				  __Editor.Program.DisplayName, ex.Message), ex);
			}
			catch
			{
			}
		}
		#endregion

		#region [Debug: program editor]
		public static RoutedUICommand Cmd_DebugTest = new RoutedUICommand();

		private void Cmd_DebugTest_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Makes the highlighter service, when present, recompute highlighting for the whole
		/// document.
		/// </summary>
		private void Cmd_DebugTest_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			DocumentHighlighter highlighter = this.__Editor.TextArea.GetService(typeof(DocumentHighlighter)) as DocumentHighlighter;
			if (highlighter != null)
			{
				highlighter.InvalidateHighlighting();
			}
		}

		public static RoutedUICommand Cmd_DebugCompareProgram = new RoutedUICommand();

		/// <summary>
		/// Compares the project copy with the controller copy by CRC. On a mismatch, the controller
		/// copy is downloaded to the project file path with ".dbg" appended, so "main.bas" is saved
		/// as "main.bas.dbg".
		/// </summary>
		private void Cmd_DebugCompareProgram_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!Program.Controller.ProgramCRCCheck(this.Program))
			{
				Logger.LogMessage(LogMessageType.Info, StringTable.StrProgramInProjectAndControllerDIFFER_);
				Program.Controller.TransferFromController(Program.FileNameAndPath + ".dbg", this.Program.ItemName, this.Program.Type, this.Program.Storage);
			}
			else
			{
				Logger.LogMessage(LogMessageType.Info, StringTable.StrProgramInProjectAndControllerMatch_);
			}
		}
		#endregion

		#region [Print]
		/// <summary>
		/// Each print action reports its failure under its own message through the window that
		/// hosts this control.
		/// </summary>
		private void Cmd_Print_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				__Editor.PrintDialog();
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(Window.GetWindow(this), Localizable.StrPrintFailed, ex);
			}
		}

		private void Cmd_PrintDirect_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				__Editor.PrintDirect();
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(Window.GetWindow(this), Localizable.StrPrintFailed, ex);
			}
		}

		private void Cmd_PrintPreview_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				__Editor.PrintPreviewDialog();
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(Window.GetWindow(this), Localizable.StrPrintPreviewFailed, ex);
			}
		}

		private void Cmd_PrintPageSetup_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				__Editor.PageSetupDialog();
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(Window.GetWindow(this), Localizable.StrPageSetupFailed, ex);
			}
		}
		#endregion

		#region [Select none]
		private void Cmd_SelectNone_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// Sets the selection length to zero at the selection's start, dropping the
				// selection; any exception is ignored.
				__Editor.Select(__Editor.SelectionStart, 0);
			}
			catch
			{
			}
		}
		#endregion

		#region [ToolBox]
		private void Cmd_OpenToolbox_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Program != null;
		}

		private void Cmd_OpenToolbox_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			// Opens the toolbox tool window; its content comes from ToolBoxContent.
			IMainWindow main = MainWindow;
			if (main != null)
				main.OpenToolWindow("tool_ToolBoxControl", true);
		}
		#endregion

		#region ++UI Private Functions Helper++

		/// <summary>
		/// Asks the application's functionalities manager whether the feature key is available; the
		/// breakpoint buttons and commands use it.
		/// </summary>
		private static bool IsFunctionalityEnable(string key)
		{
			return ((App)App.Current).FunctionalitiesManager.IsAvailable(key);
		}

		#endregion
	}
	#endregion

	#region [Includes]

	public partial class ProgramEditorControl
	{
		/// <summary>
		/// Shows a message box listing this program's includes, each with its line number, followed
		/// by the project items that include it.
		/// </summary>
		private void DeveloperTestButton_Click(object sender, RoutedEventArgs e)
		{
			Program test = Program;

			StringBuilder txt = new StringBuilder(255);
			txt.Append("Included programs:\r\n");
			foreach (Include include in test.Includes)
			{
				txt.AppendFormat("{0}: {1}\r\n", include.Line, include.IncludedProgram);
			}
			txt.Append("\r\nIncluded by:\r\n");
			// A null list of includers is skipped, leaving the "Included by" section empty.
			List<IProjectItem> list = test.Project.GetIncludersOf(test.ItemName);
			if (list != null)
			{
				foreach (IProjectItem item in list)
				{
					txt.AppendFormat("{0}\r\n", item.ItemName);
				}
			}
			MessageBox.Show(txt.ToString(), "Includes");
		}
	}
	#endregion

	#region [Serialization Helpers]

	public partial class ProgramEditorControl
	{
		#region [Settings serialization]
		/// <summary>
		/// Only the folding state is saved and restored; without a folding provider, FromXml does
		/// nothing and ToXml returns null.
		/// </summary>
		void FromXml(XElement element)
		{
			FoldingProvider f = __Editor.FoldingProvider;
			if (f != null)
				f.FromXml(element);
		}

		XElement ToXml(string elementName)
		{
			FoldingProvider f = __Editor.FoldingProvider;
			return f?.ToXml(elementName);
		}
		#endregion
	}
	#endregion

	#region [Navigators]

	public partial class ProgramEditorControl
	{
		/// <summary>
		/// The container is ignored; only the process attached to this editor is a target.
		/// </summary>
		bool INavigator<IRunningProcess>.IsTarget(object container, IRunningProcess target)
		{
			return __Editor != null && target == __Editor.RunningProcess;
		}

		/// <summary>
		/// Only the process attached to this editor is handled; the caret then moves to its step
		/// line, and any other process returns false.
		/// </summary>
		bool INavigator<IRunningProcess>.NavigateTo(IRunningProcess target)
		{
			if (__Editor != null && __Editor.RunningProcess == target)
			{
				Cmd_GotoStepLine.Execute(null, this);
				return true;
			}
			return false;
		}

		bool INavigator<IRunningProcess>.NavigateTo(IRunningProcess target, object parameter)
		{
			return ((INavigator<IRunningProcess>)this).NavigateTo(target);
		}

		bool INavigator<CodeLocation>.IsTarget(object container, CodeLocation target)
		{
			// A code location is a target when its Location equals this control's Program
			// according to ==.
			return __Editor != null && target.Location == Program;
		}

		bool INavigator<CodeLocation>.NavigateTo(CodeLocation target)
		{
			return ((INavigator<CodeLocation>)this).NavigateTo(target, null);
		}

		/// <summary>
		/// Returns false without moving when the current location has the same line and location as
		/// the target. Otherwise the document is activated, a layout pass is forced if the template
		/// has not been applied yet, and the caret moves to the target's line and column.
		/// </summary>
		bool INavigator<CodeLocation>.NavigateTo(CodeLocation target, object parameter)
		{
			CodeLocation current = parameter as CodeLocation;
			if (current == null || target.Line != current.Line || target.Location != current.Location)
			{
				Container.Activate();
				if (!_templateApplied)
					this.UpdateLayout();
				__Editor.GotoPosition(new CaretPos() { Line = target.Line, Column = target.Column }, current);
				__Editor.SetFocus();
				return true;
			}
			return false;
		}
	}

	#endregion

	#region Hibernation Support
	public partial class ProgramEditorControl
	{

		#region [Hibernation stuff]
		/// <summary>
		/// Used for creating empty / temporary hibernated content or for creating 
		/// document container for hibernation.
		/// </summary>
		private class HibernationManager : IHibernationManager
		{
			public string EditorTitle
			{
				get { return StringTable.StrTextEditor; }
			}

			public ResourceKey EditorIconKey
			{
				get { return Jalvador.SharedLibrary.Themes.IconSet.ProgramBASIC; }
			}

			/// <summary>
			/// Restores a record from saved layout XML.
			/// </summary>
			public IHibernatedContent CreateHibernation(XElement element)
			{
				return new Hibernated(element);
			}

			/// <summary>
			/// Only this control type can be hibernated by this manager; any other control gives
			/// null.
			/// </summary>
			public IHibernatedContent CreateHibernation(IDocumentControl parameter)
			{
				if (!(parameter is ProgramEditorControl))
					return null;
				return new Hibernated((ProgramEditorControl)parameter);
			}

			/// <summary>
			/// Non-debugger open arguments leave the process id at -1. Items this manager cannot
			/// edit give null.
			/// </summary>
			public IHibernatedContent CreateHibernation(IItemBase program, EditorOpenArgs args)
			{
				int processID;
				DebuggerEditorOpenArgs debugArgs = args as DebuggerEditorOpenArgs;
				processID = debugArgs != null ? debugArgs.ProcessID : -1;

				if (!this.IsEditorFor(program))
					return null;

				return new Hibernated(program.ItemName, processID);
			}

			public bool IsHibernatorOf(IDocumentControl doc)
			{
				return doc is ProgramEditorControl;
			}

			/// <summary>
			/// The default editor for every item it can edit, except Program_MC_CONFIG items.
			/// </summary>
			public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args) => this.IsEditorFor(item) && !(item is Program_MC_CONFIG);

			/// <summary>
			/// An item can be edited here only if its descriptor is a project item descriptor with
			/// the UserCanEdit capability.
			/// </summary>
			public bool IsEditorFor(IItemDescriptorBase item) => item is IProjectItemDescriptor projItem && projItem.Capabilities.HasFlag(ProjectItemTypeCapabilities.UserCanEdit);

			public bool IsTextEditor => true;

			private ItemPreviewFactoryBaseT<Editor.ProgramPreviewControl, NoOpItemEditor> _previewFactory = new ItemPreviewFactoryBaseT<Editor.ProgramPreviewControl, NoOpItemEditor>();

			/// <summary>
			/// The serializer key "Program" is the same as Hibernated.s_keyObj, so saved records
			/// and their serializer share a name.
			/// </summary>
			public IDocumentContentSerializer GetSerializer() => Singleton<Serializer>.Instance;

			public IItemViewFactory ItemPreviewFactory => _previewFactory;

			private class Serializer : DocumentContentSerializerBase
			{
				public Serializer() : base("Program")
				{
				}
			}
		}
		#endregion

		#region [Hibernation: first try to find open document container, otherwise create new one]
		/// <summary>
		/// The same HibernationManager instance is returned on every read; Install registers it and
		/// the alternate-editor fallback uses it.
		/// </summary>
		public static IHibernationManager TextEditorHibernationManager
		{
			get
			{
				return Singleton<HibernationManager>.Instance;
			}
		}

		private static void GoToStepLine(IDocumentContainer dc)
		{
			ProgramEditorControl dlg = dc.Content as ProgramEditorControl;
			if (dlg != null)
			{
				Cmd_GotoStepLine.Execute(null, dlg);
			}
		}

		private static void ActivateAndUpdateLayout(IDocumentContainer doc)
		{
			doc.Activate();
			UIElement uiElement = doc.Content as UIElement;
			uiElement?.UpdateLayout();
		}
		/// <summary>
		/// Moving to the step line only happens when a process index of 0 or more was given.
		/// </summary>
		private static void ActivateAndGoToStepLine(IDocumentContainer doc, int processID)
		{
			ActivateAndUpdateLayout(doc);
			if (processID >= 0)
				GoToStepLine(doc);
		}

		/// <summary>
		/// Returns the new control only when it was installed into the passed container. It returns
		/// null when the program is missing or not editable, when an open editor is reused or
		/// activated instead, when the user keeps another editor, when the download fails, or when
		/// a better matching empty container received the control. AwakeIn closes the passed
		/// container whenever null comes back.
		/// </summary>
		internal static ProgramEditorControl InstallInDocumentContent(DocumentContainer container, Hibernated hibernated, bool activate)
		{
			MainWindow main = MainWindow.Instance;
			Program program = main.Controller.FindItemByName<Program>(hibernated._programName);
			if (program == null)
				return null;
			if (program.IsEditableType == false)  // To be here, program needs to be valid.
				return null;
			if (program.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit) == false)
				return null;
			// The stored process index is passed by ref to FindProcessOrDefault, which may replace
			// it with an index found on the controller.
			int processIndex = hibernated._process;
			var remoteState = program.RemoteState;
			if (processIndex >= 0 && remoteState != null)
			{
				program.Controller.FindProcessOrDefault(ref processIndex, remoteState);
			}

			//Check if program running in controller finding process id of program:
			if (processIndex < 0 && remoteState != null && remoteState.IsRunning)
			{
				// When no process was requested but the program is running on the controller, a
				// second lookup lets the editor open attached to that process.
				program.Controller.FindProcessOrDefault(ref processIndex, remoteState);
			}

			Controller controller = main.Controller;
			bool siblingWithoutContent = false;
			// Scans loaded containers for an editor already showing this program; finding one sets
			// siblingWithoutContent to true, which later skips both the duplicate prompt and the
			// download.
			foreach (DocumentContainer item in main.DocumentContainers)
			{
				if (item.Content != null) //Content loaded
				{
					var content = item.Content as ProgramEditorControl;
					if (content != null && item.DataContext == program)
					{
						//This is same container as hibernated we can install content right now
						siblingWithoutContent = true;

						// The open editor is reused when no process is wanted, when it has no
						// process, or when its process is the wanted one. Nothing new is installed
						// in these cases, and the method returns null.
						if (processIndex < 0 //Edit not connected to process remote or local
							|| content.__Editor.RunningProcess == null
							|| content.__Editor.RunningProcess.ProcessID == processIndex) 
						{
							//hibernated program item is running or connected to controller (etc: Edit from before process start)  and incoming parameter is same process or local edit.
							if (activate)
							{
								// We need to open RunningProcess Only
								// But Context is linked to RunningProcess because only attached edit can modify controller state.
								var runningSibling = false;
								// When a process is wanted but the open editor is local, another
								// open editor of the same program attached to that process is
								// activated if one exists; otherwise the local editor is attached
								// to the process.
								if (processIndex >= 0 //Only check neighbor if processindex is >=0 meaning we want a no process (local) editor.
									&& content.__Editor.RunningProcess == null) //And we want a non-process (local) editor but there is a process editor
								{ //So look for the editor that has the position
									foreach (var neighborContainer in main.DocumentContainers) //Try to find neighbor editor.
									{
										var neighbor = neighborContainer.Content as ProgramEditorControl;
										if (neighbor != null && neighbor != content && neighbor.DataContext == program
											&& neighbor.__Editor.RunningProcess != null
											&& neighbor.__Editor.RunningProcess.ProcessID == processIndex)
										{
											//We found the other process neigboor
											runningSibling = true;
											if (!activate)
												break; //Should not be here at all the document is not active or we are not allowed to change the active document.

											ActivateAndGoToStepLine(neighborContainer, processIndex); // activate neigbor instead...
											break;
										}
									}
									if (!runningSibling)
									{
										//We want to open the editor to make local edits. Reconnect differed program.
										content.__Editor.AttachToProcess(processIndex);
									}
								}
								if (!runningSibling)
									ActivateAndGoToStepLine(item, processIndex);
							}
							return null; // Do not install on document
						}

					}
				}
			}

			if (!siblingWithoutContent)
			{
				// Another open document for the same program, for example in a different editor,
				// makes the user choose: Yes closes it and continues; No activates it and abandons
				// the install.
				IDocumentContainer polemic = main.HasOpenedDocumentFor(program);
				if (polemic != null)
				{
					if (MPMessageBox.Show(MPMessageBox.Outlook.Question, main.Window
						, StringTable.StrItemAlreadyEditedHeader
						, StringTable.StrItemAlreadyEditedPrompt
						, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) == TaskDialogResult.Yes)
					{
						polemic.Close();
					}
					else
					{

						if (activate)
							ActivateAndGoToStepLine(polemic, processIndex);
						return null;
					}
				}
			}

			// Downloads the program when no matching editor is open and the project file is
			// missing or its CRC differs from the controller copy; a failed download is reported
			// and ends with null.
			if (siblingWithoutContent == false
				&& (File.Exists(program.FileNameAndPath) == false || controller.ProgramCRCCheck(program) == false)
				)
			{
				if (controller.TransferFromController(program) == false)
				{
					MPErrorReport.ReportError(main, Localizable.ErrProgramDownloadError,
						new Exception(String.Format(Localizable.StrCannotDownload_0_ProgramFromController, program.DisplayName)));
					return null;
				}
			}

			// Find the best place to put the new editor
			DocumentContainer newContainer = container;
			// Prefers an empty, still-hibernated container whose record matches exactly, with the
			// same name and process; otherwise the passed container is used.
			var newHibernated = new Hibernated(program.ItemName, processIndex);
			foreach (DocumentContainer item in main.DocumentContainers)
			{
				if (item.Content == null)
				{
					bool exactMatch;
					if (item.MatchContained(newHibernated, out exactMatch))
					{
						if (exactMatch)
						{
							newContainer = item;
							break;
						}
					}
				}
			}

			// Create all stuff and switch it
			var target = new ProgramEditorControl();
			// The container's previous content and data context are kept so the catch block can
			// put them back.
			IDocumentControl previousContent = newContainer.Content;
			object previousDataContext = newContainer.DataContext;
			try
			{
				// Toolbars are keyed by the program's item type and registered with the main
				// window's toolbar manager.
				target._toolBarContainer = new ToolBarContainerBase(program.Descriptor.ItemType);
				target._toolBarContainer.RegisterToolbar(_keyToolBarDebug, target.__toolbarDebug, main.ToolBarManager);
				target._toolBarContainer.RegisterToolbar(_keyToolBarEdit, target.__toolbarEdit, main.ToolBarManager);

				main.ToolsRegistry.ToolUnregistered += target.OnToolsRegistryToolUnregistered;
				main.ActiveDocumentChanged += target.OnMainWindowActiveDocumentChanged;
				// Binds the container's title to this control's Title, so later title rebuilds
				// show in the tab.
				var binding = new Binding("Title") { Source = target };
				newContainer.SetTitleBinding(binding);
				// The program is attached before the control becomes the container's content.
				target.AttachProgram(program, processIndex);
				// Removing the handlers before adding them keeps a single subscription if this
				// container was wired before.
				newContainer.Closing -= target.OnClosingEventHandler;
				newContainer.Closing += target.OnClosingEventHandler;
				newContainer.Closed -= target.OnClosedEventHandler;
				newContainer.Closed += target.OnClosedEventHandler;
				var docList = main.DocumentContainers;
				if (!docList.Contains(newContainer))
					docList.Add(newContainer);

				newContainer.DataContext = program;
				newContainer.Content = target;
				target._container = newContainer;
				// When the container is already the active document, the main window is asked to
				// raise the active-document change again, since its content was just replaced.
				if (main.ActiveDocument == newContainer)
					main.ForceActiveDocumentChanged();
				if (activate)
					ActivateAndGoToStepLine(newContainer, processIndex);
			}
			catch (Exception)
			{
				// Removes the close handlers, puts back the previous content and data context,
				// then rethrows to the caller.
				newContainer.Closing -= target.OnClosingEventHandler;
				newContainer.Closed -= target.OnClosedEventHandler;
				newContainer.Content = previousContent;
				newContainer.DataContext = previousDataContext;
				throw;
			}
			// A control placed in a different container makes this return null, so AwakeIn closes
			// the passed container.
			if (newContainer != container)
				return null;

			return target;
		}

		/// <summary>
		/// Builds a control with no container, toolbars or main-window handlers, attached to
		/// process 0; attach errors go to the caller.
		/// </summary>
		internal static ProgramEditorControl CreateInstace(Hibernated hibernated)
		{
			MainWindow main = MainWindow.Instance;
			Program program = main.Controller.FindItemByName<Program>(hibernated._programName);
			if (program == null)
				return null;

			ProgramEditorControl editorControl = new ProgramEditorControl();
			try
			{
				editorControl.AttachProgram(program, 0);
			}
			catch (Exception)
			{
				// throw exception so caller can handle exception.
				throw;
			}

			return editorControl;
		}

		void OnMainWindowActiveDocumentChanged(object sender, ActiveDocumentChangedEventArgs e)
		{
			// Status text is cleared whenever a different document becomes active.
			if (e.New != _container)
				SetStatusText(null);
		}

		/// <summary>
		/// Reverses InstallInDocumentContent and needs both _container and _toolBarContainer to be
		/// set. The container's content is cleared and disposed when it implements IDisposable, and
		/// command bindings are removed so the control no longer answers commands.
		/// </summary>
		internal void DeinistallFromDocumentContent()
		{
			_toolBarContainer.UnregisterToolbar(_keyToolBarDebug);
			_toolBarContainer.UnregisterToolbar(_keyToolBarEdit);
			BindingOperations.ClearBinding(_container, DocumentContainer.TitleProperty);
			DetachProgram();
			_container.Closing -= this.OnClosingEventHandler;
			_container.Closed -= this.OnClosedEventHandler;
			_container.DataContext = null;
			if (_container.Content != null)
			{
				var content = _container.Content;
				_container.Content = null;
				(content as IDisposable)?.Dispose();
			}
			_container = null;

			MainWindow.Instance.ToolsRegistry.ToolUnregistered -= this.OnToolsRegistryToolUnregistered;
			MainWindow.Instance.ActiveDocumentChanged -= this.OnMainWindowActiveDocumentChanged;
			this.CommandBindings.Clear();
		}

		void OnToolsRegistryToolUnregistered(object sender, ToolsRegistry.ToolRegistryEventArgs e)
		{
			SetStatusText(null);
		}
		#endregion
		#region [Hibernated content]

		/// <summary>
		/// A saved editor state made of just a program name and a process id, written as a
		/// "Program" element with "Name" and "Process" attributes.
		/// </summary>
		internal class Hibernated : IHibernatedContent
		{
			#region ++Serialization++

			internal const string s_keyObj = "Program";

			private const string s_keyProcess = "Process";
			private const string s_keyProgName = "Name";

			#endregion

			#region ++Constructors++

			internal Hibernated(XElement content)
			{
				FromXml(content);
			}

			internal Hibernated(ProgramEditorControl source)
			{
				// Process is -1 when the control has no attached process.
				_process = source.Process;
				this._programName = source.Program.ItemName;
			}

			internal Hibernated(string programName, int processID)
			{
				_process = processID;
				this._programName = programName;
			}

			#endregion

			#region ++Private members++

			internal string _programName;
			internal int _process;

			#endregion

			#region ++IHibernatedContent++
			/// <summary>
			/// A missing Process attribute gives -1, and a missing Name attribute throws a
			/// NullReferenceException.
			/// </summary>
			public void FromXml(XElement node)
			{
				_process = node.GetAttributeValueOrDefault(s_keyProcess, -1);
				_programName = node.Attribute(s_keyProgName).Value;
			}

			public XElement ToXml()
			{
				XElement result = new XElement(s_keyObj, new[] { new XAttribute(s_keyProgName, _programName), new XAttribute(s_keyProcess, _process.ToString()) });
				return result;
			}

			/// <summary>
			/// With a container, the control is installed there, and the container is closed when
			/// install returns null; without one, a free-standing control is created.
			/// </summary>
			public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
			{
				if (container != null)
				{
					ProgramEditorControl result = ProgramEditorControl.InstallInDocumentContent(container as DocumentContainer, this, activate);
					if (result == null)
						container.Close();
					return result;
				}
				else
					return ProgramEditorControl.CreateInstace(this);
			}

			/// <summary>
			/// Returns true for the same program name; completeMatch also needs equal process ids.
			/// For example, ("MAIN", -1) against ("MAIN", 2) returns true with completeMatch false.
			/// </summary>
			public bool Match(IHibernatedContent obj, out bool completeMatch)
			{
				if (obj == null)
				{
					completeMatch = false;
					return false;
				}

				var hibernated = obj as Hibernated;
				if (hibernated == null)
				{
					completeMatch = false;
					return false;
				}

				if (hibernated._programName != this._programName)
				{
					completeMatch = false;
					return false;
				}

				completeMatch = hibernated._process == this._process;
				return true;
			}

			internal static bool MatchKey(string objKey)
			{
				return objKey == s_keyObj;
			}
			#endregion
		}
		#endregion

		#region [Constructor: breakpoint navigator]
		public class BreakpointNavigator : Singleton<BreakpointNavigator>, INavigator<IBreakpoint>
		{
			#region [Methods: Supports INavigator contract]
			/// <summary>
			/// True only for a program breakpoint and a document container whose editor shows that
			/// breakpoint's program.
			/// </summary>
			public bool IsTarget(object container, IBreakpoint target)
			{
				ProgramBreakpoint bkp = target as ProgramBreakpoint;
				if (bkp == null)
				{
					return false;
				}
				var dc = container as DocumentContainer;
				if (dc == null)
				{
					return false;
				}

				var pec = (dc.Content as ProgramEditorControl);
				if (pec != null && pec.Program == bkp.Program)
				{
					return true;
				}
				return false;
			}

			/// <summary>
			/// Searches open editors for the breakpoint's program and moves to its line. When none
			/// is found and the program has a remote state, the program's editor is opened and the
			/// search runs again; without a remote state the method returns false.
			/// </summary>
			public bool NavigateTo(IBreakpoint target)
			{
				ProgramBreakpoint bkp = target as ProgramBreakpoint;
				if (bkp == null)
				{
					return false;
				}

				bool result = false;
				while (result == false)
				{
					foreach (var item in MainWindow.Instance.DocumentContainers)
					{
						var pec = (item.Content as ProgramEditorControl);
						if (pec != null && pec.Program == bkp.Program)
						{
							ProgramEditor Editor = (item.Content as ProgramEditorControl).__Editor;
							item.Activate();
							Editor.GotoPosition(new CaretPos
							{
								Line = bkp.Line,
								Column = 0
							}, null);
							Editor.SetFocus();
							result = true;
							break;
						}
					}

					if (result)
						return true;

					if (bkp.Program != null && bkp.Program.RemoteState != null)
					{
						MainWindow.Instance.OpenProgramEditor(bkp.Program, null, null);
					}
					else
						return false;
				}
				return true;
			}

			public bool NavigateTo(IBreakpoint target, object parameter) => this.NavigateTo(target);
			#endregion
		}

		#endregion

		#region [Manage HelpKeyword property introduced by IHelp]

		/// <summary>
		/// Uses the inner editor's keyword while the text area has keyboard focus; otherwise, or
		/// when that keyword is null, the "MotionPerfect/Program_Editor" topic.
		/// </summary>
		public string HelpKeyword
		{
			get
			{
				string keyword = TextEditor.TextArea.IsKeyboardFocused ? __Editor.HelpKeyword : null;
				return keyword ?? "MotionPerfect/Program_Editor";
			}
		}
		#endregion

	}

	#endregion

	#region [ITextEditorControl, IRunnableDocumentEditor]

	public partial class ProgramEditorControl
	{
		public IDocumentContainer Container
		{
			get { return _container; }
		}

		public IInputElement DefaultFocusedElement => this.TextEditor.TextArea;

		/// <summary>
		/// Reports success when there is no inner editor.
		/// </summary>
		public bool SaveDocument(bool messageOnError)
		{
			return (__Editor == null || __Editor.SaveProgram(messageOnError));
		}

		public bool IsModified
		{
			get
			{
				if (__Editor == null)
					return false;
				return __Editor.IsModified;
			}
		}

		public bool IsLocked
		{
			get
			{
				if (__Editor == null)
					return false;
				return __Editor.IsReadOnly;
			}
		}

		public bool IsIncludedByRunningProgram
		{
			get
			{
				if (__Editor == null)
					return false;
				return __Editor.IsIncludedByRunningProgram;
			}
		}

		public IProjectItem Document => __Editor?.Program;

		/// <summary>
		/// Gives -1 when no process is attached; it reads __Editor without a null check, so the
		/// inner editor must exist.
		/// </summary>
		public int Process
		{
			get { return (__Editor.RunningProcess != null) ? __Editor.RunningProcess.ProcessID : -1; }
		}

		/// <summary>
		/// A local editor, one with process -1, applies pending controller-proxy edits first. A
		/// save is needed only when the document is modified, so an unmodified editor returns true.
		/// </summary>
		public bool PrepareForRun(bool messageOnError)
		{
			if (Process == -1)
				__Editor?.ControllerProxy?.ApplyEdits();
			return (IsModified == false || SaveDocument(messageOnError));
		}

		public TextProjectItemEditorBase TextEditor
		{
			get { return __Editor; }
		}

	}
	#endregion

	#region [IToolBoxContentProvider Members]
	public partial class ProgramEditorControl : IToolBoxContentProvider
	{
		public UIElement ToolBoxContent => DefaultToolBoxContent.Content;

		protected BASToolBoxContent _toolboxContent;
		private static object _lockDefaultToolBoxContent = new object();
		/// <summary>
		/// Created on first read with the inner editor's snippets, then activated for the current
		/// program on every read. The lock is static, so first reads are serialized across
		/// controls, but the field belongs to each control, so each control gets its own content.
		/// </summary>
		public BASToolBoxContent DefaultToolBoxContent
		{
			get
			{
				// We do not actually need to use Singleton blah blah
				// because we only want to make sure there is only one instance of BASToolBoxContent
				// we don't get one advantage where the singleton is for
				if (_toolboxContent == null)
				{
					lock (_lockDefaultToolBoxContent)
					{
						if (_toolboxContent == null)
						{
							_toolboxContent = new Editor.BAS.Toolbox.BASToolBoxContent(__Editor?.Context?.Snippets);
							_toolboxContent.PropertyChanged += BASToolboxContent_PropertyChanged;
						}
					}
				}
				if (Program != null)
					_toolboxContent.Activate(Program);
				return _toolboxContent;
			}
		}

		private void BASToolboxContent_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A change in the toolbox's Content is passed on as a change in ToolBoxContent.
			if (e.PropertyName == nameof(BASToolBoxContent.Content))
			{
				NotifyPropertyChanged(nameof(ToolBoxContent));
			}
		}

		public string ToolBoxId => @"BASEditor";

		public void ResetToolBox()
		{
		}

		/// <summary>
		/// Called from OnClosingEventHandler, and only when toolbox content was ever created.
		/// </summary>
		private void DeactivateToolboxContent()
		{
			if (_toolboxContent != null)
				_toolboxContent.Deactivate(Program);
		}
		#endregion
	}

	#region [Implements: IToolWithSelectablePresenter]
	public partial class ProgramEditorControl : IToolWithSelectablePresenter
	{
		public IEnumerable<IToolValueConverter> ValuePresenters => _valuePresenters;

		private IToolValueConverter _currentValuePresenter;
		/// <summary>
		/// A new presenter is pushed to the inner editor, and its list index is saved as
		/// PresentValueAs so the next editor starts with it.
		/// </summary>
		public IToolValueConverter CurrentValuePresenter
		{
			get { return _currentValuePresenter; }
			set
			{
				if (_currentValuePresenter != value)
				{
					_currentValuePresenter = value;
					NotifyPropertyChanged(nameof(CurrentValuePresenter));
					__Editor.UpdateRuntimeValues(_currentValuePresenter);
					SharedLib_SettingsProxy.Default.PresentValueAs = _valuePresenters.IndexOf(this.CurrentValuePresenter);
					SharedLib_SettingsProxy.Default.EditorSettings_Save();
				}

			}
		}
	}
	#endregion
	public partial class ProgramEditorControl
	{
		/// <summary>
		/// Works as a binding converter: the parameter must be a ProjectItemTypeCapabilities value,
		/// and any value that is not a Program gives false. Boxed bool constants are returned.
		/// </summary>
		static object CheckCapabilityConverter_Forward(object value, object parameter)
		{
			bool show = false;
			Program item = value as Program;
			if (item != null)
			{
				ProjectItemTypeCapabilities cap = (ProjectItemTypeCapabilities)parameter;
				show = item.Descriptor.IsCapabilityEnabled(cap);
			}
			return show ? BoxedBool.True : BoxedBool.False;
		}

		public static FunctionConverter CheckCapabilityConverter = new FunctionConverter() { Forward = CheckCapabilityConverter_Forward };
	}
}
