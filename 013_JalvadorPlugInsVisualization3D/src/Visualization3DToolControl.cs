/*
 * Hosts a WPF 3D view of a machine model. It loads, saves, imports and edits that model and moves
 * its joints from live motion-controller data. The static factory registers the menu, toolbar and
 * help entries, and each control creates one MyTool. MyTool builds the render device, scene,
 * engine and navigator when it wakes. Once the work overlay has loaded, it reloads the model
 * recorded in ToolSettings and hooks the per-frame rendering event. Each frame then queues
 * SyncUpdate on the async action helper, which reads samples from a SCOPE table, a FIFO stream or
 * periodic axis parameters and applies them to joints. ToolSettings keeps the model path plus raw
 * XML for engine configuration, joint maps and label layouts keyed by model ID. Project saves
 * write that XML, and UnloadRobot flushes the model and joint map before disposing the model.
 */
namespace Jalvador.PlugIns.Visualization3D
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Text;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Interop;
	using System.Windows.Threading;
	using System.Xml.Linq;
	using BaseLib;
	using CommunicationsLibrary;
	using Lib3D;
	using Lib3D.Model;
	using Lib3D.Model.KinematicGroup;
	using Lib3D.Render;
	using SharedLibrary;
	using Functionalities = Jalvador.SharedLibrary.Functionalities;
	using SharedLibrary.Functionalities;
	using Pelrorix.Windows.Controls;

	public partial class Visualization3DToolControl : UserControl, IToolControl, IHelp
	{
		#region Factory

		/// <summary>
		/// Default floating-window placement for the tool: manual sizing at 800 by 480, handed to
		/// the single factory below.
		/// </summary>
		private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual)
																{ fwidth = 800, fheight = 480 };
		/// <summary>
		/// One factory is shared by every instance of the control. MyTool passes it to its base
		/// constructor and uses it for the read-only check, and InstallUIComponents registers UI
		/// creators on it.
		/// </summary>
		private static Visualization3DToolFactory _factory = new Visualization3DToolFactory(_defaultPosition);
		
		/// <summary>
		/// Exposes the shared factory through the base ToolFactory type so the host can register
		/// the tool without knowing the nested factory class.
		/// </summary>
		public static ToolFactory Factory
		{
			get
			{
				return _factory;
			}
		}

		/// <summary>
		/// Factory for this tool. The constructor registers the functionality under the Tools path
		/// with its localized name, description and 16-pixel icon, so it appears in the host's
		/// functionality lists.
		/// </summary>
		public class Visualization3DToolFactory : ToolFactory<Visualization3DToolControl>
		{
			public Visualization3DToolFactory(ToolPositionSettings defaultPosition) : base(defaultPosition, KnownFunctionalities.Tools)
			{
				this.RegisterFunctionality(this.CreateToolName(),
				Properties.Localizable.FriendlyName,
				   Properties.Localizable.DescriptionID,
				   Visualization3D.Themes.IconSet.Visualization3DTool_16,
				   FunctionalityPath.Tools);
			}

			/// <summary>
			/// Called when a configuration is applied for a key. Nothing is installed when no
			/// settings tuple is stored for that key; otherwise the configuration and accessibility
			/// check are forwarded to InstallUIComponents.
			/// </summary>
			protected override void OnApplyConfiguration(string key)
			{
				var settings = this.GetFunctionalitySettings(key);
				if (settings != null)
					Visualization3DToolControl.InstallUIComponents(settings.Item1, settings.Item2);
			}

			#region Descriptor Methods

			/// <summary>
			/// Extends the base description with three UI components taken from the plug-in
			/// resource dictionary: the Tools menu item, a toolbar button that reuses the menu
			/// item's Text as its label, and the Help menu item. The host keys passed here must
			/// match those used in InstallUIComponents.
			/// </summary>
			protected override Functionalities.FunctionalityItem CreateDescription(string functionalityKey)
			{
				Functionalities.FunctionalityItem desc = base.CreateDescription(functionalityKey);
				var miItem = desc.AddUIComponent(MenuToolsVisualization3DKey, null, Visualization3DResourceDictionary.Instance[MenuItemToolsResourceKey] as MenuItem, "MainWindow.Menu.Tools");
				desc.AddUIComponent(ToolbarVisualization3DKey, miItem.Text, Visualization3DResourceDictionary.Instance[ToolbarButtonResourceKey] as Button, "MainWindow.ToolBar");
				desc.AddUIComponent(MenuHelpVisualization3DHelpKey, null, Visualization3DResourceDictionary.Instance[MenuItemHelpRespurceKey] as MenuItem, "MainWindow.Help.Help");
				return desc;
			}

			#endregion
		}

		/// <summary>
		/// Registers lazy creators for the same three resources at the same host locations. Each
		/// lambda looks the resource up only when the host asks for the element, and each creator
		/// receives the configuration and accessibility check so the host can decide whether to
		/// show it.
		/// </summary>
		public static void InstallUIComponents(IFunctionalityConfiguration fConfiguration ,IFunctionalityAccessibilityCheck settings)
		{
			_factory.AddUICreator("MainWindow.Menu.Tools", Visualization3DToolControl.MenuToolsVisualization3DKey, () => Visualization3DResourceDictionary.Instance[MenuItemToolsResourceKey] , fConfiguration , settings);
			_factory.AddUICreator("MainWindow.ToolBar", Visualization3DToolControl.ToolbarVisualization3DKey, () => Visualization3DResourceDictionary.Instance[ToolbarButtonResourceKey] , fConfiguration, settings);
			_factory.AddUICreator("MainWindow.Help.Help", Visualization3DToolControl.MenuHelpVisualization3DHelpKey, () => Visualization3DResourceDictionary.Instance[MenuItemHelpRespurceKey], fConfiguration, settings);
		}

		#endregion
        
        
		#region Constants

		/// <summary>
		/// XML names used by ToolSettings. _keyModelPath is also the property name ToolSettings
		/// raises for ModelPath, which is why MyTool compares change notifications against it.
		/// </summary>
		private const string _keyJointMaps = "JointMaps";
		private const string _keyJointMap = "JointMap";
		private const string _keyModelPath = "ModelPath";
		private const string _keyModelID = "ModelID";
		/// <summary>
		/// Host UI keys made of the host container path plus this tool's own segment. The factory
		/// description and InstallUIComponents both depend on these exact strings.
		/// </summary>
		private const string MenuToolsVisualization3DKey = "MainWindow.Menu.Tools.Visualization3D";
		private const string ToolbarVisualization3DKey = "MainWindow.ToolBar.Visualization3D";
		private const string MenuHelpVisualization3DHelpKey = "MainWindow.Help.Help.Visualization3DHelp";
		/// <summary>
		/// Keys of the resources in the plug-in resource dictionary. They are shared by
		/// CreateDescription and InstallUIComponents, so renaming a resource means changing both
		/// through these constants.
		/// </summary>
		private const string MenuItemToolsResourceKey = "miVisualization3D";
		private const string ToolbarButtonResourceKey = "btnVisualization3D";
		private const string MenuItemHelpRespurceKey = "miVisualization3DHelp";

		private static readonly Type ThisType = typeof(Visualization3DToolControl);
		/// <summary>
		/// Routed commands handled by the Cmd_*_Execute and Cmd_*_CanExecute methods below. Their
		/// text is empty except for the two display toggles, which carry localized captions.
		/// </summary>
		public static RoutedUICommand Cmd_SetView = new RoutedUICommand(String.Empty, "Cmd_SetView", ThisType);
		public static RoutedUICommand Cmd_CorrectVerticalAxis = new RoutedUICommand(String.Empty, "Cmd_CorrectVerticalAxis", ThisType);
		public static RoutedUICommand Cmd_CorrectHorizontalAxis = new RoutedUICommand(String.Empty, "Cmd_CorrectHorizontalAxis", ThisType);
		public static RoutedUICommand Cmd_ZoomAll = new RoutedUICommand(String.Empty, "Cmd_ZoomAll", ThisType);
		public static RoutedUICommand Cmd_PanMode = new RoutedUICommand(String.Empty, "Cmd_PanMode", ThisType);
		public static RoutedUICommand Cmd_ZoomMode = new RoutedUICommand(String.Empty, "Cmd_ZoomMode", ThisType);
		public static RoutedUICommand Cmd_RotateMode = new RoutedUICommand(String.Empty, "Cmd_RotateMode", ThisType);
		public static RoutedUICommand Cmd_ZoomRectMode = new RoutedUICommand(String.Empty, "Cmd_ZoomRectMode", ThisType);
		/// <summary>
		/// Joins every Assimp-supported format into one dialog pattern, putting "*" before the
		/// first entry and ";*" before each later one; for example, entries "a" and "b" give
		/// "*a;*b". The result is inserted into the "all supported" filter.
		/// </summary>
		private static string s_AllAssimpFormats = Lib3D.AssimpImport.SupportedFormats.Aggregate("", (t, s) => t + (String.IsNullOrEmpty(t) ? "*" : ";*") + s);
		/// <summary>
		/// Lazily built filter strings, one for each state of the Assimp OBJ/STL option, cached by
		/// GetAllSupportedFormatsFilter so the long concatenation runs at most once per variant.
		/// </summary>
		private static string s_AllSupportedFormatsFilterCoreAssimpObjStl = null;
		private static string s_AllSupportedFormatsFilterCoreNoAssimpObjStl = null;
		public static RoutedUICommand Cmd_LoadRobot = new RoutedUICommand(String.Empty, "Cmd_LoadRobot", ThisType);
		public static RoutedUICommand Cmd_LoadSampleRobot = new RoutedUICommand(String.Empty, "Cmd_LoadSampleRobot", ThisType);
		public static RoutedUICommand Cmd_SaveRobot = new RoutedUICommand(String.Empty, "Cmd_SaveRobot", ThisType);
		public static RoutedUICommand Cmd_EditRobot = new RoutedUICommand(String.Empty, "Cmd_EditRobot", ThisType);
		public static RoutedUICommand Cmd_NewRobot = new RoutedUICommand(String.Empty, "Cmd_NewRobot", ThisType);
		public static RoutedUICommand Cmd_UnloadRobot = new RoutedUICommand(String.Empty, "Cmd_UnloadRobot", ThisType);
		public static RoutedUICommand Cmd_AttachTool = new RoutedUICommand(String.Empty, "Cmd_AttachTool", ThisType);
		public static RoutedUICommand Cmd_DetachTool = new RoutedUICommand(String.Empty, "Cmd_DetachTool", ThisType);
		public static RoutedUICommand Cmd_PinAllLabels = new RoutedUICommand(String.Empty, "Cmd_PinAllLabels", ThisType);
		public static RoutedUICommand Cmd_RenderJointPositions = new RoutedUICommand(String.Empty, "Cmd_RenderJointPositions", ThisType);
		public static RoutedUICommand Cmd_DisplaySkeletonAndPointers = new RoutedUICommand(Properties.Localizable.StrDisplayJointHierarchy, "Cmd_DisplaySkeletonAndPointers", ThisType);
		public static RoutedUICommand Cmd_DisplayLabels = new RoutedUICommand(Properties.Localizable.StrDisplayJointLabels, "Cmd_DisplayLabels", ThisType);
		public static RoutedUICommand Cmd_BindRobotFromController = new RoutedUICommand(String.Empty, "Cmd_BindRobotFromController", ThisType);
		public static RoutedUICommand Cmd_ImportGeometry = new RoutedUICommand(String.Empty, "Cmd_ImportGeometry", ThisType);
		/// <summary>
		/// LabelManager holds the active joint display. Its change callback deactivates the old
		/// display and syncs and activates the new one.
		/// </summary>
		public static readonly DependencyProperty LabelManagerProperty = DependencyProperty.Register("LabelManager", typeof(Modes.IJointDisplay), ThisType, new PropertyMetadata(OnLabelManagerChanged));
		public static Visibility DbgVisible = Visibility.Collapsed;
		/// <summary>
		/// Dependency property holding this control's MyTool, so the XAML can bind to the tool's
		/// state.
		/// </summary>
		public static readonly DependencyProperty ToolInstanceProperty = DependencyProperty.Register("ToolInstance", typeof(MyTool), ThisType);
		
        /// <summary>
        /// Builds the dialog filter as description|pattern pairs. Their order fixes the 1-based
        /// FilterIndex used by FilterIndexToSourceType: 1 all supported, 2 mprobo, 3 tbg3d, 4 OBJ,
        /// 5 STL, 6 STEP, 7 IGES, 8 3dm, 9 3ds, 10 dxf, 11 fbx, 12 dae, 13 ply, 14 xml. After that
        /// come 15 and 16 for Assimp OBJ/STL when allowed, and finally All files. Inserting or
        /// reordering a pair shifts every later index.
        /// </summary>
        private static string GetAllSupportedFormatsFilterCore(bool allowAssimpObjStl)
        {
            return Properties.Localizable.StrAllSupportedFormats + " (*.mprobo;*.tbg3d;*.xml;*.obj;*.stl;*.step;*.stp;*.iges;*.igs;*.3dm;*.3ds;*.dxf;*.fbx;*.dae;*.ply...)|*.mprobo;*.tbg3d;*.obj;*.stl;*.step;*.stp;*.iges;*.igs;*.3dm;" + s_AllAssimpFormats + ";*.xml|" + Properties.Localizable.StrMPROBOMotionPerfectMachineFiles + "|*.mprobo|Jalvador Binary Geometry 3D|*.tbg3d|" + Properties.Localizable.StrOBJFiles + "|*.obj|" + Properties.Localizable.StrSTLFiles + " |*.stl|STEP Files|*.step;*.stp|IGES Files|*.iges;*.igs|Rhino3D Files|*.3dm|Autodesk 3DS Max Files|*.3ds|Autodesk DXF Files|*.dxf|Autodesk FBX Files|*.fbx|Collada DAE Files|*.dae|Stanford PLY Files|*.ply|" + Properties.Localizable.StrRoKiSimXMLFiles + "|*.xml|" + (allowAssimpObjStl ? "OBJ Files (Assimp Library)|*.obj|STL Files (Assimp Library) |*.stl|" : "") + Properties.Localizable.StrAllFiles + "|*.*";
        }
        /// <summary>
        /// Returns the cached filter for the requested variant, building it on the first request.
        /// Only two distinct strings ever exist, so a caller may compare or reuse them freely.
        /// </summary>
        private static string GetAllSupportedFormatsFilter(bool allowAssimpObjStl)
        {
            if (allowAssimpObjStl)
            {
                if (s_AllSupportedFormatsFilterCoreAssimpObjStl == null)
                    s_AllSupportedFormatsFilterCoreAssimpObjStl = GetAllSupportedFormatsFilterCore(true);
                return s_AllSupportedFormatsFilterCoreAssimpObjStl;
            }
            else
            {
                if (s_AllSupportedFormatsFilterCoreNoAssimpObjStl == null)
                    s_AllSupportedFormatsFilterCoreNoAssimpObjStl = GetAllSupportedFormatsFilterCore(false);
                return s_AllSupportedFormatsFilterCoreNoAssimpObjStl;
            }
        }

        /// <summary>
        /// Maps the filter the user chose back to the loader type. Indexes 1 and 2 (all supported,
        /// mprobo) and anything unknown give Undefined, leaving the type to the loader. For
        /// example, with the Assimp entries present, picking "STL Files (Assimp Library)" yields 16
        /// and therefore Assimp, while the ordinary STL filter yields 5 and therefore STL.
        /// </summary>
        private static CadRobo.GeometrySourceType FilterIndexToSourceType(int filterIndex , bool allowAssimpObjStl)
        {
            switch (filterIndex)
            {
                case 3: // *.tbg3d
                    return CadRobo.GeometrySourceType.Tbg3d;
                case 4: // *.obj
                    return CadRobo.GeometrySourceType.Obj;
                case 5: // *.stl
                    return CadRobo.GeometrySourceType.STL;
                case 6: // *.step;*.stp
                case 7: // *.iges;*.igs
                    return CadRobo.GeometrySourceType.Step;
                case 8: // *.3dm
                    return CadRobo.GeometrySourceType.Raw3dm;
                case 9: // *.3ds
                case 10: // *.dxf
                case 11: // *.fbx
                case 12: // *.dae
                case 13: // *.ply
                    return CadRobo.GeometrySourceType.Assimp;
                case 14: // *.xml
                    return CadRobo.GeometrySourceType.RoKiSim;
                // Index 15 is "All files" when the Assimp entries are absent, which gives
                // Undefined. When they are present it is the Assimp OBJ entry.
                case 15: // OBJ (Assimp) or all files
                    if (!allowAssimpObjStl)
                        return CadRobo.GeometrySourceType.Undefined;
                    else
                        return CadRobo.GeometrySourceType.Assimp;
                case 16: // STL (Assimp)
                    if (!allowAssimpObjStl)
                        return CadRobo.GeometrySourceType.STL;
                    else
                        return CadRobo.GeometrySourceType.Assimp;
                default:
                    return CadRobo.GeometrySourceType.Undefined;
            }
        }

		#endregion

		#region Control

		/// <summary>
		/// Error list panel, created only while _errors has entries and removed again when the
		/// collection empties.
		/// </summary>
		private ErrorListControl _errorListControl;
		/// <summary>
		/// Errors keyed by origin. RegisterError keeps only the first message for each origin, so
		/// the list holds at most one entry per ErrorOrigin value.
		/// </summary>
		private ObservableCollection<Tuple<ErrorOrigin, string>> _errors = new ObservableCollection<Tuple<ErrorOrigin, string>>();

		/// <summary>
		/// Initialize runs before InitializeComponent so that ToolInstance and its event
		/// subscriptions already exist when the XAML content is created.
		/// </summary>
		public Visualization3DToolControl()
		{
			Initialize();
			InitializeComponent();
		}

		public ITool Tool
		{
			get
			{
				return this.ToolInstance;
			}
		}

		/// <summary>
		/// Keyboard focus goes to the 3D surface when the tool is activated.
		/// </summary>
		public IInputElement DefaultFocusedElement
		{
			get
			{
				return this.__D3DControl;
			}
		}

		public string HelpKeyword
		{
			get
			{
				return "Vizualization3D/Visualizer_Main_Window";
			}
		}

		public bool IsLocked
		{
			get
			{
				return false;
			}
		}

		internal MyTool ToolInstance
		{
			get
			{
				return (MyTool)this.GetValue(ToolInstanceProperty);
			}
			set
			{
				this.SetValue(ToolInstanceProperty, value);
			}
		}

		/// <summary>
		/// Shortcut to the tool's navigator. It is null until Load3DEngine has run and again after
		/// Unload3DEngine, and the camera and mode command handlers dereference it directly.
		/// </summary>
		internal ViewNavigator3D Navigator
		{
			get
			{
				return this.ToolInstance.Navigator;
			}
		}

		public Modes.IJointDisplay LabelManager
		{
			get
			{
				return (Modes.IJointDisplay)this.GetValue(LabelManagerProperty);
			}
			set
			{
				this.SetValue(LabelManagerProperty, value);
			}
		}

		/// <summary>
		/// Creates the tool and subscribes to its robot lifecycle events, so that labels and the
		/// title follow every load and unload. It also watches _errors so the error panel appears
		/// and disappears with the list.
		/// </summary>
		private void Initialize()
		{
			MyTool tool = new MyTool(this);
			this.ToolInstance = tool;
			tool.RobotLoaded += OnRobotLoaded;
			tool.PreUnloadRobot += OnPreRobotUnload;
			tool.RobotUnloaded += OnRobotUnloaded;
			UpdateTitle();
			this._errors.CollectionChanged += OnErrorListChanged;
		}

		/// <summary>
		/// Sets the tool title to the plain tool name without a model, or to the name plus the
		/// model's file name when one is loaded. For example, ModelPath "cells\arm.mprobo" gives
		/// "&lt;name&gt; - arm.mprobo".
		/// </summary>
		internal void UpdateTitle()
		{
			if (!this.ToolInstance.HasRobotModel)
			{
				this.ToolInstance.Title = Properties.Localizable.StrVisualization3D;
				return;
			}
			this.ToolInstance.Title = Properties.Localizable.StrVisualization3D + " - " + Path.GetFileName(this.ToolInstance.ToolSettings.ModelPath);
		}

		/// <summary>
		/// Deactivates the outgoing display before the incoming one is prepared. The new display is
		/// synced to the current model tree and given the tool's current label flag. Its pointer
		/// and hierarchy flags both follow DisplaySkeletonAndPointers, and it is activated only
		/// after that.
		/// </summary>
		private static void OnLabelManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var oldDisplay = e.OldValue as Modes.IJointDisplay;
			var newDisplay = e.NewValue as Modes.IJointDisplay;
			var control = (Visualization3DToolControl)d;
			if (oldDisplay != null)
			{
				oldDisplay.Deactivate();
			}
			if (newDisplay != null)
			{
				newDisplay.SyncTree();
				newDisplay.DisplayLabels = control.ToolInstance.DisplayLabels;
				newDisplay.DisplayPointers = newDisplay.DisplayHierarchy = control.ToolInstance.DisplaySkeletonAndPointers;
				newDisplay.Activate();
			}
		}

		public IRenderTarget GetCadRoboVisual()
		{
			return this.ToolInstance.GetCadRoboVisual();
		}

		/// <summary>
		/// Re-syncs the label tree to the newly loaded model before refreshing the title.
		/// </summary>
		private void OnRobotLoaded(object sender, EventArgs e)
		{
			if (this.LabelManager != null)
			{
				this.LabelManager.SyncTree();
			}
			UpdateTitle();
		}

		/// <summary>
		/// PreUnloadRobot fires while the model is still in the scene, so labels are cleared before
		/// the nodes they refer to are disposed.
		/// </summary>
		private void OnPreRobotUnload(object sender, EventArgs e)
		{
			if (this.LabelManager != null)
			{
				this.LabelManager.Clear();
			}
		}

		private void OnRobotUnloaded(object sender, EventArgs e)
		{
			UpdateTitle();
		}

		/// <summary>
		/// Ignores a second error from an origin that is already listed; otherwise adding it
		/// triggers OnErrorListChanged, which shows the panel.
		/// </summary>
		private void RegisterError(ErrorOrigin origin, string error)
		{
			if (this._errors.Any(x => x.Item1 == origin))
			{
				return;
			}
			this._errors.Add(new Tuple<ErrorOrigin, string>(origin, error));
		}

		private void OnEngineError(object sender, string error)
		{
			RegisterError(ErrorOrigin.Engine, error);
		}

		/// <summary>
		/// On the first error, creates the list control bound to _errors and places it in row 1 of
		/// the split area, spanning 10 columns. When the list becomes empty the control is removed
		/// and the field reset, so the next error creates a fresh one.
		/// </summary>
		private void OnErrorListChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (this._errors.Any())
			{
				if (this._errorListControl == null)
				{
					this._errorListControl = new ErrorListControl() { DataContext = this._errors };
					Grid.SetColumnSpan(this._errorListControl, 10);
					Grid.SetRow(this._errorListControl, 1);
					this.__SplitArea.Children.Add(this._errorListControl);
				}
			}
			else if (this._errorListControl != null)
			{
				this.__SplitArea.Children.Remove(this._errorListControl);
				this._errorListControl = null;
			}
		}

		/// <summary>
		/// Shows the model save dialog owned by this window. It returns null when the user cancels,
		/// and every caller treats null as "abort".
		/// </summary>
		public string ChooseSaveFileName(string title)
		{
			FileSaveDialog dlg = new FileSaveDialog("3DVIEWER");
			dlg.Filter = Properties.Localizable.StrRobotFileFilter;
			dlg.Title = title;
			if (dlg.ShowDialog(Window.GetWindow(this)) != true)
			{
				return null;
			}
			return dlg.FileName;
		}

		/// <summary>
		/// Blocks model and file commands while the RoboEdit mode runs: it shows a warning and
		/// returns false, leaving the command to return without doing anything.
		/// </summary>
		private bool EnsureNotInRoboEditMode()
		{
			if (this.ToolInstance.IsInRoboEditMode)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this),
					Properties.Localizable.StrCannotProceed,
					Properties.Localizable.StrCompleteTheEditing,
					true);
				return false;
			}
			return true;
		}

		/// <summary>
		/// A sample robot must be saved under a new name before it can be edited or extended. The
		/// user either picks Save As, which prompts for a file, or cancels. Cancel, or closing the
		/// save dialog, returns false. An exception while saving is reported and the method then
		/// falls through to true; for a non-sample model it returns true immediately.
		/// </summary>
		private bool SavingSampleRobot()
		{
			if (this.ToolInstance.IsSampleRobot)
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this),
					Properties.Localizable.StrVisualization3D,
					Properties.Localizable.StrSaveSampleRobot,
					new string[] { Properties.Localizable.StrSaveAs_, Jalvador.SharedLibrary.Properties.Localizable.StrCancel },
					TaskDialogResult.Custom1,
					true) != TaskDialogResult.Custom1)
				{
					return false;
				}
				try
				{
					if (!this.ToolInstance.SaveRobot(null))
					{
						return false;
					}
				}
				catch (Exception ex)
				{
					MPErrorReport.ReportError(Window.GetWindow(this), Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
				}
			}
			return true;
		}

		/// <summary>
		/// Creates a new empty model file and makes it current. UnloadRobot first saves the
		/// outgoing model and joint map. An empty CadRobo is then written to the chosen file and
		/// loaded back with the camera reset. Any failure is reported and returns false.
		/// </summary>
		private bool AskForNameAndCreateNewRobot()
		{
			string file = ChooseSaveFileName(Properties.Localizable.StrSaveNewRobot);
			if (file == null)
			{
				return false;
			}
			try
			{
				this.ToolInstance.UnloadRobot();
				new CadRobo().SaveRobot(file, true);
				this.ToolInstance.LoadRobot(file, true, null);
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(Window.GetWindow(this), Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Prefers the "HasJoints" value published through the navigator's mode manager. It falls
		/// back to the loaded model's ModelHasJoints when there is no navigator or no such value.
		/// </summary>
		private bool GetHasJoints()
		{
			object hasJoints = this.ToolInstance.Navigator != null ? this.ToolInstance.Navigator.ModeManager.GetModeNamedValue("HasJoints", true) : null;
			if (hasJoints == null)
			{
				return this.ToolInstance.ModelHasJoints;
			}
			return (bool)hasJoints;
		}

		/// <summary>
		/// Joins integers with commas by appending "value," for each one and then dropping the
		/// final comma; for example, {1,3,5} gives "1,3,5". Both callers pass only non-empty
		/// arrays.
		/// </summary>
		private static string IntArrayToString(int[] arr)
		{
			StringBuilder sb = new StringBuilder(arr.Length * 3 + 1);
			foreach (int value in arr)
			{
				sb.Append(value);
				sb.Append(',');
			}
			sb.Length = sb.Length - 1;
			return sb.ToString();
		}

		/// <summary>
		/// Looks up the robot service attached to the controller. It returns null when none is
		/// attached, which makes the bind command return early.
		/// </summary>
		private IRobotService GetRobotService()
		{
			return MPSingletons.Controller.GetAttachedObject("IRobotService") as IRobotService;
		}

		/// <summary>
		/// Returns the controller axes from mcAxes that some entry of the current joint map already
		/// uses, or null when none match (never an empty array). For example, joint map axes
		/// {0,1,2} and mcAxes {2,3} give {2}.
		/// </summary>
		private int[] GetBoundAxes(int[] mcAxes)
		{
			int[] boundAxes = null;
			if (this.ToolInstance.JointMap != null)
			{
				List<int> axes = new List<int>(this.ToolInstance.JointMap.Count);
				foreach (JointToAxisMap jm in this.ToolInstance.JointMap)
				{
					if (mcAxes.Contains(jm.Axis))
					{
						axes.Add(jm.Axis);
					}
				}
				if (axes.Count > 0)
				{
					boundAxes = axes.ToArray();
				}
			}
			return boundAxes;
		}

		#endregion

		#region Commands

		/// <summary>
		/// The command parameter must be a Camera.View; a null parameter is ignored.
		/// </summary>
		private void Cmd_SetView_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter != null)
			{
				Lib3D.Camera.View view = (Lib3D.Camera.View)e.Parameter;
				this.Navigator.Camera.SetView(view);
			}
		}

		private void Cmd_SetView_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Cmd_CorrectVerticalAxis_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			this.Navigator.Camera.CorrectVerticalAxis();
		}

		private void Cmd_CorrectHorizontalAxis_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			this.Navigator.Camera.CorrectHorizontalAxis();
		}

		private void Cmd_ZoomAll_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			this.Navigator.Camera.ZoomAll();
		}

		private void Cmd_ZoomAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Cmd_PanMode_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			this.Navigator.StartStockMode(ViewNavigator3D.NavigationMode.Pan);
		}

		private void Cmd_PanMode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Cmd_ZoomMode_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			this.Navigator.StartStockMode(ViewNavigator3D.NavigationMode.Zoom);
		}

		private void Cmd_ZoomMode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Cmd_RotateMode_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			this.Navigator.StartStockMode(ViewNavigator3D.NavigationMode.Rotate);
		}

		private void Cmd_RotateMode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Cmd_ZoomRectMode_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			this.Navigator.StartStockMode(ViewNavigator3D.NavigationMode.ZoomRect);
		}

		private void Cmd_ZoomRectMode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Loads a model chosen by the user. Loader problems are collected and shown as one warning
		/// after a successful load, while exceptions are reported as errors.
		/// </summary>
		private void Cmd_LoadRobot_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!EnsureNotInRoboEditMode())
			{
				return;
			}
			Window ownerWnd = Window.GetWindow(this);
			FileOpenDialog dlg = new FileOpenDialog("3DVIEWER");
			// HasFlag with the combined value is true only when Alt, Ctrl and Shift are all held,
			// which adds the Assimp OBJ/STL entries and shifts the last filter index.
			bool allowAssimpObjStl = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift);
			dlg.Filter = GetAllSupportedFormatsFilter(allowAssimpObjStl);
			dlg.Title = Properties.Localizable.StrLoadRobot;
			dlg.Multiselect = false;
			if (dlg.ShowDialog(ownerWnd) == true)
			{
				try
				{
					List<string> problems = new List<string>();
					this.ToolInstance.LoadRobot(dlg.FileName, true, problems, FilterIndexToSourceType(dlg.FilterIndex, allowAssimpObjStl));
					if (problems.Count > 0)
					{
						MPMessageBox.Show(MPMessageBox.Outlook.Warning, ownerWnd,
							Properties.Localizable.StrProblemsLoadingModel,
							string.Format(Properties.Localizable.StrFollowingProblemsOccurredWhileLoading___0_1_, Path.GetFileName(dlg.FileName), string.Join("\n", problems)),
							true);
					}
				}
				catch (Exception ex)
				{
					MPErrorReport.ReportError(ownerWnd, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
				}
			}
		}

		private void Cmd_LoadRobot_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// The parameter is the SampleMachineInfo of the chosen sample menu entry; any other
		/// parameter does nothing.
		/// </summary>
		private void Cmd_LoadSampleRobot_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!EnsureNotInRoboEditMode())
			{
				return;
			}
			SampleMachineInfo sample = e.Parameter as SampleMachineInfo;
			if (sample != null)
			{
				try
				{
					this.ToolInstance.LoadSampleRobot(sample.File);
				}
				catch (Exception ex)
				{
					MPErrorReport.ReportError(Window.GetWindow(this), Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
				}
			}
		}

		/// <summary>
		/// Passing null makes SaveRobot prompt for a file name.
		/// </summary>
		private void Cmd_SaveRobot_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!EnsureNotInRoboEditMode())
			{
				return;
			}
			try
			{
				this.ToolInstance.SaveRobot(null);
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(Window.GetWindow(this), Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
			}
		}

		private void Cmd_SaveRobot_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Cmd_EditRobot_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			// The same guards as CanExecute, minus the read-only check. A sample robot must first
			// be saved elsewhere. The edit mode starts modal on the left mouse button, and
			// IsInRoboEditMode then blocks the other model commands.
			if (this.ToolInstance != null && this.Navigator != null && this.Navigator.GetStartedMode<Modes.RoboEdit>() == null && this.ToolInstance.HasRobotModel)
			{
				if (!SavingSampleRobot())
				{
					return;
				}
				Modes.RoboEdit mode = new Modes.RoboEdit(this, MouseButton.Left, 0L);
				mode.Behaviour = ViewModeBehaviour.Modal;
				this.Navigator.StartMode(mode, null);
			}
		}

		private void Cmd_EditRobot_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Disabled when the tool is read-only, no model is loaded, there is no navigator, or
			// RoboEdit is already running.
			e.CanExecute = this.ToolInstance != null && !this.ToolInstance.IsReadOnly && this.Navigator != null && this.Navigator.GetStartedMode<Modes.RoboEdit>() == null && this.ToolInstance.HasRobotModel;
		}

		private void Cmd_NewRobot_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!EnsureNotInRoboEditMode())
			{
				return;
			}
			// With a model loaded the user must confirm replacing it; the dialog's default button
			// is Cancel.
			if (this.ToolInstance.HasRobotModel &&
				MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this),
					Properties.Localizable.StrNewMachine,
					Properties.Localizable.StrNewMachineMsg,
					TaskDialogButton.OkCancel, TaskDialogResult.Cancel,
					true) != TaskDialogResult.Ok)
			{
				return;
			}
			AskForNameAndCreateNewRobot();
		}

		private void Cmd_UnloadRobot_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!EnsureNotInRoboEditMode())
			{
				return;
			}
			// After unloading (which already saved the model and joint map under the old path)
			// ModelPath is cleared. The next wake-up therefore finds no file to reload.
			if (this.ToolInstance.HasRobotModel)
			{
				this.ToolInstance.UnloadRobot();
				this.ToolInstance.ToolSettings.ModelPath = null;
			}
		}

		private void Cmd_UnloadRobot_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.ToolInstance.HasRobotModel;
		}

		private void Cmd_AttachTool_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!EnsureNotInRoboEditMode())
			{
				return;
			}
			// Falls back to the main window as dialog owner when this control is not yet in a
			// window.
			Window ownerWnd = Window.GetWindow(this) ?? MPSingletons.MainWindow.Window;
			FileOpenDialog dlg = new FileOpenDialog("3DVIEWER");
			// Tool geometry can come from .tool, OBJ or STL files; LoadMachineTool decides how to
			// read each one by extension.
			dlg.Filter = Properties.Localizable.StrSupportedFiles + "|*.tool;*.obj;*.stl|" + Properties.Localizable.StrRoKiSimToolFiles + "|*.tool|" + Properties.Localizable.StrOBJFiles + "|*.obj|" + Properties.Localizable.StrSTLFiles + "|*.stl|" + Properties.Localizable.StrAllFiles + "|*.*";
			dlg.Title = Properties.Localizable.StrLoadTool;
			dlg.Multiselect = false;
			if (dlg.ShowDialog(ownerWnd) == true)
			{
				try
				{
					this.ToolInstance.LoadMachineTool(dlg.FileName);
				}
				catch (Exception ex)
				{
					MPErrorReport.ReportError(ownerWnd, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
				}
			}
		}

		private void Cmd_AttachTool_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.ToolInstance.HasRobotModel && !this.ToolInstance.IsInRoboEditMode;
		}

		private void Cmd_DetachTool_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!EnsureNotInRoboEditMode())
			{
				return;
			}
			this.ToolInstance.DetachMachineTool();
		}

		private void Cmd_DetachTool_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.ToolInstance.HasRobotModel && this.ToolInstance.HasTool && !this.ToolInstance.IsInRoboEditMode;
		}

		private void Cmd_PinAllLabels_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			// Converts the work overlay's top-left corner into canvas coordinates so the rectangle
			// passed on covers exactly the visible overlay. Labels are pinned inside that area.
			System.Windows.Point origin = this.__WorkOverlay.TransformToVisual(this.__canvas).Transform(new System.Windows.Point(0, 0));
			this.LabelManager.PinAllLabels(new System.Windows.Rect(origin.X, origin.Y, this.__WorkOverlay.RenderSize.Width, this.__WorkOverlay.RenderSize.Height));
		}

		private void Cmd_PinAllLabels_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Pinning needs a label manager that shows labels, a model with joints, and no running
			// edit mode.
			e.CanExecute = this.LabelManager != null && this.LabelManager.DisplayLabels && GetHasJoints() && !this.ToolInstance.IsInRoboEditMode;
		}

		private void Cmd_RenderJointPositions_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			// Each toggle only flips the tool property; the property setters push the change to
			// the engine or label manager.
			this.ToolInstance.RenderJointPositions = !this.ToolInstance.RenderJointPositions;
		}

		private void Cmd_RenderJointPositions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = GetHasJoints();
		}

		private void Cmd_DisplaySkeletonAndPointers_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = GetHasJoints();
		}

		private void Cmd_DisplaySkeletonAndPointers_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			this.ToolInstance.DisplaySkeletonAndPointers = !this.ToolInstance.DisplaySkeletonAndPointers;
		}

		private void Cmd_DisplayLabels_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = GetHasJoints();
		}

		private void Cmd_DisplayLabels_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			this.ToolInstance.DisplayLabels = !this.ToolInstance.DisplayLabels;
		}

		private void Cmd_BindRobotFromController_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!EnsureNotInRoboEditMode())
			{
				return;
			}
			// Binding flow: get the robot service, make sure it is synchronized, list the
			// controller's robots, and mark those whose axes are already used by the joint map.
			// The user then picks one, confirms rebinding if needed, and BindExistingRobot runs
			// under the main window's try/catch wrapper.
			IRobotService robotService = GetRobotService();
			if (robotService == null)
			{
				return;
			}

			RobotDefinitionData[] robots = null;
			try
			{
				// When synchronization fails the command returns silently. Exceptions from the
				// service are both reported and logged.
				if (!robotService.EnsureSynchronized())
				{
					return;
				}
				robots = robotService.GetRobots();
			}
			catch (Exception ex)
			{
				// Uses the command's sender to find the owning window, because this handler can be
				// invoked from a different element than the control.
				MPErrorReport.ReportError(Window.GetWindow(sender as DependencyObject), Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
				return;
			}

			if (robots.Length == 0)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Warning, sender,
					Properties.Localizable.StrRobotsDefinedOnTheController,
					Properties.Localizable.StrNoRobotsDefinedOnTheController,
					true);
				return;
			}

			RobotDefinitionData selectedRobot = null;
			int[] boundAxes = null;
			ObservableCollection<SelectExistingItemWnd.Item> items = new ObservableCollection<SelectExistingItemWnd.Item>();
			foreach (RobotDefinitionData r in robots)
			{
				// Computes each robot's overlap with the current joint map once, before the
				// dialog, so the list can show it.
				int[] axes = GetBoundAxes(r.MCAxes);
				SelectExistingItemWnd.Item item = new SelectExistingItemWnd.Item()
				{
					Name = string.Format("#{0} {1}", r.Index, r.Name),
					ImageKey = null,
					Element = r,
					IsEnabled = true
				};
				if (axes != null && axes.Length != 0)
				{
					// Shown beside the robot in the dialog, for example "axes 2,4" style text
					// built from IntArrayToString.
					item.Comment = string.Format(Properties.Localizable.StrAxes0AlreadyBound, IntArrayToString(axes));
				}
				// The Tag carries the overlap array through the dialog, so the confirmation below
				// uses the same axes that were displayed.
				item.Tag = axes;
				items.Add(item);
			}

			SelectExistingItemWnd dlg = new SelectExistingItemWnd(items, SelectionMode.Single, Properties.Localizable.StrRobotsDefinedOnTheController);
			// A single robot is preselected, so the user only has to confirm.
			if (items.Count == 1)
			{
				dlg.SelectedItem = items[0];
			}
			if (MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, dlg, true, Jalvador.Themes.WindowLocation.CenterParent) != true)
			{
				return;
			}
			if (dlg.SelectedItem == null)
			{
				return;
			}
			selectedRobot = dlg.SelectedItem.Element as RobotDefinitionData;
			boundAxes = dlg.SelectedItem.Tag as int[];
			if (selectedRobot == null)
			{
				return;
			}
			// Rebinding axes already used by the joint map requires explicit OK; Cancel is the
			// default.
			if (boundAxes != null && boundAxes.Length != 0)
			{
				string msg = string.Format(Properties.Localizable.StrAxesAlreadyBoundAsk, IntArrayToString(boundAxes));
				if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, sender,
					Properties.Localizable.StrAxesAlreadyBound,
					msg,
					TaskDialogButton.OkCancel, TaskDialogResult.Cancel,
					true) != TaskDialogResult.Ok)
				{
					return;
				}
			}
			MPSingletons.MainWindow.RunTryCatchBlock(() => this.ToolInstance.BindExistingRobot(selectedRobot));
		}

		private void Cmd_BindRobotFromController_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only while a controller exists and reports synchronized; a missing
			// controller counts as false.
			e.CanExecute = MPSingletons.Controller?.IsSynchronized ?? false;
		}

		private void Cmd_ImportGeometry_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!EnsureNotInRoboEditMode())
			{
				return;
			}
			// A sample robot must be saved under a new name before geometry is added to it.
			if (!SavingSampleRobot())
			{
				return;
			}
			Window ownerWnd = Window.GetWindow(this) ?? MPSingletons.MainWindow.Window;
			FileOpenDialog dlg = new FileOpenDialog("3DVIEWER");
			bool allowAssimpObjStl = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift);
			dlg.Filter = GetAllSupportedFormatsFilter(allowAssimpObjStl);
			dlg.Title = Properties.Localizable.StrImport3DGeometry;
			// Several files may be selected; all of them use the single filter index chosen in the
			// dialog.
			dlg.Multiselect = true;
			if (dlg.ShowDialog(ownerWnd) == true)
			{
				// Geometry needs a model to go into. Without one, the user is asked to create a
				// new model first, and declining either question aborts the import.
				if (!this.ToolInstance.HasRobotModel)
				{
					if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, ownerWnd,
						Properties.Localizable.StrCreateNewMachineModel,
						Properties.Localizable.StrMachineModelHasToBeCreatedBefore___,
						TaskDialogButton.OkCancel, TaskDialogResult.Ok,
						true) != TaskDialogResult.Ok)
					{
						return;
					}
					if (!AskForNameAndCreateNewRobot())
					{
						return;
					}
				}
				try
				{
					// Imports files one by one inside a cancelable operation. A cancel request
					// stops before the next file. A failing file is reported (unless the exception
					// is a cancellation) and the loop continues with the remaining files.
					CancelableOperation.ExecuteInUIContext((ICommunicationsContext oc) =>
					{
						foreach (string file in dlg.FileNames)
						{
							try
							{
								if (oc.Cancel)
								{
									break;
								}
								this.ToolInstance.ImportGeometry(sender as FrameworkElement, file, FilterIndexToSourceType(dlg.FilterIndex, allowAssimpObjStl));
							}
							catch (Exception ex)
							{
								if (!ex.IsCancel())
								{
									MPErrorReport.ReportError(ownerWnd, Properties.Localizable.StrGeometryImportFailed, ex);
								}
							}
						}
					}, 500);
				}
				catch (Exception ex)
				{
					MPErrorReport.ReportError(ownerWnd, Properties.Localizable.StrGeometryImportFailed, ex);
				}
			}
		}

		private void Cmd_ImportGeometry_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		#endregion

		#region UI events

		private void OnTreeView_Click(object sender, RoutedEventArgs e)
		{
			// Opens a non-modal tree window owned by the control's window and hidden from the
			// taskbar; several can be open at once.
			Window wnd = new TreeViewWindow(this);
			wnd.Owner = Window.GetWindow(this);
			wnd.ShowInTaskbar = false;
			wnd.Show();
		}

		private void OnModeTree_Click(object sender, RoutedEventArgs e)
		{
			// Shows the navigator's current mode stack in a non-modal owned window.
			Window wnd = new ModeStackWindow(this.Navigator);
			wnd.Owner = Window.GetWindow(this);
			wnd.ShowInTaskbar = false;
			wnd.Show();
		}

		private void OnFormView_Click(object sender, RoutedEventArgs args)
		{
		}

		/// <summary>
		/// Debug action that writes the loaded model's geometry in the binary format; it does
		/// nothing without a model.
		/// </summary>
		private void OnDbg_SaveBinaryGeometry_Click(object sender, RoutedEventArgs e)
		{
			if (!this.ToolInstance.HasRobotModel)
			{
				return;
			}
			Window ownerWnd = Window.GetWindow(this) ?? MPSingletons.MainWindow.Window;
			FileSaveDialog dlg = new FileSaveDialog("3DVIEWER");
			dlg.Filter = "Jalvador Binary Geometry 3D|*.tbg3d|" + Properties.Localizable.StrAllFiles + "|*.*";
			dlg.Title = Properties.Localizable.StrSaveAs_;
			if (dlg.ShowDialog(ownerWnd) == true)
			{
				try
				{
					this.ToolInstance.SaveBinary(dlg.FileName);
				}
				catch (Exception ex)
				{
					MPErrorReport.ReportError(ownerWnd, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
				}
			}
		}

		private void OnIsAnimating_Click(object sender, RoutedEventArgs e)
		{
			this.ToolInstance.IsAnimating = !this.ToolInstance.IsAnimating;
		}

		private void OnRemoveJointMap_Click(object sender, EventArgs e)
		{
			// The sender's data context is the model ID string of a stored joint map; removing it
			// raises JointMapNames so lists refresh.
			string modelID = sender.GetDataContext<string>();
			if (modelID != null)
			{
				this.ToolInstance.ToolSettings.RemoveJointMap(modelID);
			}
		}

		private void Settings_Click(object sender, RoutedEventArgs e)
		{
			this.ToolInstance.ChangeSettings();
		}

		#endregion

		/// <summary>
		/// Origins used as keys in _errors. RegisterError compares them by equality, so each value
		/// holds at most one listed error.
		/// </summary>
		[Flags]
		public enum ErrorOrigin
		{
			Load3DEngine = 0,
			LoadRobot = 1,
			Engine = 2,
		}

		/// <summary>
		/// Per-tool persisted settings. ModelPath is a typed property. Engine configuration, joint
		/// maps and label layouts are kept as raw XML elements, replaced per model ID and written
		/// back unchanged for models not currently loaded.
		/// </summary>
		public class ToolSettings : NotifyPropertyChangedBase
		{
			const string JointMapNames_PropertyName = "JointMapNames";

			/// <summary>
			/// Table size comes from the controller's maximum table entries and is fixed for the
			/// tool's lifetime.
			/// </summary>
			public ToolSettings(int tableSize)
			{
				this.TableSize = tableSize;
			}

			public readonly int TableSize;

			private string _modelPath;
			public string ModelPath
			{
				get
				{
					return _modelPath;
				}
				// Raises the change notification under _keyModelPath, which MyTool watches to
				// refresh the window title.
				set
				{
					if (this._modelPath != value)
					{
						this._modelPath = value;
						NotifyPropertyChanged(_keyModelPath);
					}
				}
			}

			private XElement _xeEngine;
			private XElement _xeJointMaps;
			private XElement _xeStandardJointDisplay;

			/// <summary>
			/// Writes ModelPath (an empty element when null) and whichever XML blocks exist. Joint
			/// maps and label layouts are added as new copies, so later edits to the held elements
			/// do not alter content already written. The method always returns true.
			/// </summary>
			public bool ToXML(XElement xeContent)
			{
				xeContent.Add(new XElement(_keyModelPath, _modelPath));
				if (_xeEngine != null)
				{
					xeContent.Add(_xeEngine);
				}
				if (_xeJointMaps != null)
				{
					xeContent.Add(new XElement(_xeJointMaps));
				}
				if (this._xeStandardJointDisplay != null)
				{
					xeContent.Add(new XElement(this._xeStandardJointDisplay));
				}
				return true;
			}

			/// <summary>
			/// Loads all four values from the tool's XML; any missing element becomes null.
			/// Exceptions are swallowed, leaving the fields that were assigned before the failure.
			/// Assigning ModelPath here also refreshes the title through the change notification.
			/// </summary>
			public void FromXML(XElement xeToolContent)
			{
				try
				{
					this.ModelPath = xeToolContent.GetValueOrDefault<string>(_keyModelPath, null);
					this._xeEngine = xeToolContent.Element("Engine3D");
					this._xeJointMaps = xeToolContent.Element(_keyJointMaps);
					this._xeStandardJointDisplay = xeToolContent.Element("StandardJointDisplay");
				}
				catch (Exception)
				{ }
			}


			/// <summary>
			/// Returns the first stored JointMap element whose ModelID attribute equals modelID
			/// exactly (ordinal, case-sensitive), or null when nothing is stored.
			/// </summary>
			public XElement GetJointMap(string modelID)
			{
				if (this._xeJointMaps != null)
				{
					return this._xeJointMaps.Elements(_keyJointMap).
							FirstOrDefault(xe => modelID == (string)xe.Attribute(_keyModelID));
				}
				return null;
			}

			/// <summary>
			/// Returns false when no map is stored for the ID; otherwise it removes the element and
			/// notifies JointMapNames listeners.
			/// </summary>
			public bool RemoveJointMap(string modelID)
			{
				XElement xeJM = GetJointMap(modelID);
				if(xeJM == null)
				{
					return false;
				}
				xeJM.Remove();
				NotifyPropertyChanged(JointMapNames_PropertyName);
				return true;
			}

			/// <summary>
			/// Yields the ModelID attribute of each stored joint map lazily, in document order. An
			/// element without the attribute yields null.
			/// </summary>
			public IEnumerable<string> JointMapNames
			{
				get
				{
					if (_xeJointMaps == null)
						yield break;
					foreach (var xeJM in _xeJointMaps.Elements(_keyJointMap))
					{
						yield return (string)xeJM.Attribute(_keyModelID);
					}
				}
			}
			/// <summary>
			/// Looks up, by ModelID, the child elements named StandardJointDisplay inside the
			/// container of the same name.
			/// </summary>
			public XElement GetStandardJointDisplay(string modelID)
			{
				if (this._xeStandardJointDisplay != null)
				{
					return this._xeStandardJointDisplay.Elements("StandardJointDisplay").
							FirstOrDefault(xe => modelID == (string)xe.Attribute(_keyModelID));
				}
				return null;
			}
			/// <summary>
			/// An empty joint map deletes the stored entry rather than saving an empty one.
			/// Otherwise the map is serialized, tagged with the model ID, and then either becomes
			/// the first entry of a new container, is appended, or replaces the entry with the same
			/// ID. Saving twice for one ID therefore keeps one element.
			/// </summary>
			public void SaveJointMap(JointMap jointMap, string modelID)
			{
				if (jointMap.Count == 0)
				{
					var xe = GetJointMap(modelID);
					if (xe != null)
					{
						xe.Remove();
					}
					return;
				}

				XElement newXE = jointMap.ToXML();
				newXE.SetAttributeValue(_keyModelID, modelID);

				if (this._xeJointMaps == null)
				{
					this._xeJointMaps = new XElement(_keyJointMaps, newXE);
				}
				else
				{
					var xe = GetJointMap(modelID);
					if(xe == null)
					{
						this._xeJointMaps.Add(newXE);
					}
					else
					{
						xe.ReplaceWith(newXE);
					}
				}
			}

			internal void SaveStandardJointDisplay(StandardJointDisplay display, string modelID)
			{
				// Same replace-or-remove pattern as SaveJointMap, keyed on whether the display has
				// any labels.
				if (!display.HasLabels)
				{
					var xe = GetStandardJointDisplay(modelID);
					if (xe != null)
					{
						xe.Remove();
					}
					return;
				}

				XElement newXE = display.StoreLayout();
				newXE.SetAttributeValue(_keyModelID, modelID);

				if (this._xeStandardJointDisplay== null)
				{
					this._xeStandardJointDisplay = new XElement("StandardJointDisplay", newXE);
				}
				else
				{
					var xe = GetStandardJointDisplay(modelID);
					if (xe == null)
					{
						this._xeStandardJointDisplay.Add(newXE);
					}
					else
					{
						xe.ReplaceWith(newXE);
					}
				}
			}

			/// <summary>
			/// Captures the engine's current configuration. It is called before the engine is
			/// disposed and before project saves, so the next Load3DEngine can restore it.
			/// </summary>
			public void GetConfigFromEngine(Engine engine)
			{
				_xeEngine = engine.ToXml();
			}

			/// <summary>
			/// Restores the last captured engine configuration; on a fresh tool this element may
			/// still be null.
			/// </summary>
			public void SetConfigToEngine(Engine engine)
			{
				engine.FromXml(_xeEngine);
			}
		}

		/// <summary>
		/// Tool object behind the control. It owns the render device, scene, engine, navigator,
		/// loaded model, attached machine tool, label display and joint map, plus all state of the
		/// live capture.
		/// </summary>
		internal class MyTool : Tool<Visualization3DToolControl>, I3DEngineProvider
		{

			/// <summary>
			/// Background action queue. InitCapture, ResetCapture and SyncUpdate are queued here
			/// with _initPriority or _syncPriority, and each receives a communications context.
			/// </summary>
			private AsyncActionHelper _actionHelper = new AsyncActionHelper();
			/// <summary>
			/// Host clock for playback timing. It runs between OnWakeUp and OnHibernate and is read
			/// in InitCapture and SyncUpdate.
			/// </summary>
			private Stopwatch _stopwatch = new Stopwatch();

			/// <summary>
			/// Render override for x-ray mode: blending on, depth writes and culling off, ghost
			/// material. The selection override below uses the same device state with the selection
			/// material and differs in its first boolean.
			/// </summary>
			private RenderParamsOverride _orpTransparent = new RenderParamsOverride(
				DeviceState.EnableBlend | DeviceState.DepthWriteDisable | DeviceState.DisableCulling,
				false, true, true, Colors3D.GhostMaterial,
				Material.Component.All,
				DeviceState.None);

			private RenderParamsOverride _orpSelected = new RenderParamsOverride(
				DeviceState.EnableBlend | DeviceState.DepthWriteDisable | DeviceState.DisableCulling,
				true, true, true, Colors3D.SelectionMaterial,
				Material.Component.All,
				DeviceState.None);
			/// <summary>
			/// Model path for which the edit-model suggestion was turned off; empty means no
			/// suppression.
			/// </summary>
			private string _suppressedSuggestEditModel = string.Empty;

			private const int _syncPriority = 0;
			private const int _initPriority = 1;

			private Jalvador.Lib3D.Render.RenderDevice _device;
			private ToolSettings _settings;
			private Engine _engine;
			private ViewNavigator3D _navigator;
			private Lib3D.Model.Scene _scene;
			private CadRobo _cadRobo;
			private IRenderTarget _cadRoboVisual;
			private Node _tool;
			private IRenderTarget _toolVisual;
			private StandardJointDisplay _standardJointDisplay;
			private JointMap _jointMap;

			public Jalvador.Lib3D.Render.RenderDevice Device
			{
				get
				{
					return this._device;
				}
			}

			public ToolSettings ToolSettings
			{
				get
				{
					return this._settings;
				}
			}

			public Engine Engine
			{
				get
				{
					return this._engine;
				}
				private set
				{
					if (this._engine != value)
					{
						this._engine = value;
						NotifyPropertyChanged("Engine");
					}
				}
			}

			Jalvador.Lib3D.I3DEngine I3DEngineProvider.Engine
			{
				get
				{
					return this._engine;
				}
			}

			public ViewNavigator3D Navigator
			{
				get
				{
					return this._navigator;
				}
				private set
				{
					if (this._navigator != value)
					{
						this._navigator = value;
						NotifyPropertyChanged("Navigator");
					}
				}
			}

			public string CadRoboPath
			{
				get;
				private set;
			}

			/// <summary>
			/// Moves the Changed subscription from the old map to the new one, so only the current
			/// map can restart capture.
			/// </summary>
			public JointMap JointMap
			{
				get
				{
					return this._jointMap;
				}
				set
				{
					if( this._jointMap != value)
					{
						if(_jointMap != null)
						{
							this._jointMap.Changed -=new EventHandler(OnJointMapChanged);
						}
						this._jointMap = value;
						if( this._jointMap != null)
						{
							this._jointMap.Changed += new EventHandler(OnJointMapChanged);
						}
						NotifyPropertyChanged(_keyJointMap);
					}
				}
			}

			private void OnJointMapChanged(object sender, EventArgs e)
			{
				AsyncRestartCaptureIfActive();
			}

			/// <summary>
			/// Queues InitCapture only while animating. InitCapture resets first, so a restart
			/// reapplies the new joint map or settings.
			/// </summary>
			private void AsyncRestartCaptureIfActive()
			{
				if (this.IsAnimating)
				{
					_actionHelper.AddAction(new AsyncActionHelper.CancelableAction(this.InitCapture), _initPriority);
				}
			}

			/// <summary>
			/// Called from the constructor once _settings exists: it watches ModelPath for title
			/// updates and scans the sample model folder.
			/// </summary>
			private void Initialize()
			{
				this._settings.PropertyChanged += OnSettings_PropertyChanged;
				EnumSampleRobots();
			}

			private void OnSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (String.CompareOrdinal(e.PropertyName, _keyModelPath) == 0)
				{
					this._control.UpdateTitle();
				}
			}

			/// <summary>
			/// Engine setup in dependency order: device on the given window handle, empty scene,
			/// engine initialized on the device, render hooks, then the Engine property and the 3D
			/// control. After that come the render override callback, the navigator, the saved
			/// engine configuration, attaching the scene and finally the label display. Each -=
			/// before += keeps a single subscription if this runs again.
			/// </summary>
			internal void Load3DEngine(IntPtr hWnd, Jalvador.Lib3D.Render.RenderDevice.Settings settings)
			{
				_device = Lib3D.Render.RenderDevice.Create(hWnd, settings);

				_scene = new Lib3D.Model.Scene();

				Engine engine = new Engine();
				engine.Initialize(_device);

				// Starting mask value 17 includes the bit with value 16, which
				// RenderJointPositions sets when off and clears when on.
				engine.VisibilityMask = 17L;

				engine.FrameRendered -= OnFrameRendered;
				engine.FrameRendered += OnFrameRendered;

				engine.PreRender = OnPreRender;

				this.Engine = engine;

				_control.__D3DControl.Engine = _engine;

				_engine.OverrideRenderParametersCallbackChanged -= OnEngineOverrideRenderParametersCallbackChanged;
				_engine.OverrideRenderParametersCallbackChanged += OnEngineOverrideRenderParametersCallbackChanged;
				_engine.OverrideRenderParametersCallback = OverrideRenderParametersSkeleton;

				Navigator = new ViewNavigator3D(_control, _engine);

				_settings.SetConfigToEngine(_engine);

				_engine.Scene = _scene;

				// Assigning LabelManager runs OnLabelManagerChanged, which syncs and activates the
				// display. Setting DisplaySkeletonAndPointers afterwards pushes false to it only
				// if the property was true before.
				_control.LabelManager = this._standardJointDisplay = new StandardJointDisplay(_control);
				this.DisplaySkeletonAndPointers	= false;
			}

			private void OnFrameRendered(Lib3D.EngineBase sender, IFrameParameters parms)
			{
			}

			/// <summary>
			/// LoadRobot adds the object-count flag to the propagated state mask of the model and
			/// every spatial child. When the flag shows up on the model root, it is cleared on
			/// every node and on the root, and the render volume is recomputed once for that frame.
			/// </summary>
			private void OnPreRender(Lib3D.EngineBase engine)
			{
				if( this._cadRobo != null && (this._cadRobo.CustomState & (long)Lib3D.EntityFlags.Reserved.CountObjectChanged) != 0)
				{
					this._cadRobo.TraverseNode<Lib3D.ISpatialObject>((o, c) => { c.CustomState &= ~(long)Lib3D.EntityFlags.Reserved.CountObjectChanged; return true; }, true);
					this._cadRobo.CustomState &= ~(long)Lib3D.EntityFlags.Reserved.CountObjectChanged;

					this.RecalculateAndSetSceneExtents(this._engine);
				}
			}

			/// <summary>
			/// Computes the model's bounds and widens any axis thinner than float.Epsilon to one
			/// unit around the center. For example, a flat plate centered at z = 5 gets z from 4.5
			/// to 5.5. The result goes to the engine with the 1.4 factor.
			/// </summary>
			private void RecalculateAndSetSceneExtents(Engine engine)
			{
				Lib3D.Extents3D extents = new Lib3D.Extents3D();
				this._cadRobo.AddExtents(ref extents);

				var vol = extents.Volume;
				var center = extents.Center;
				const float MinSceneVolume = 1.0f;
				if (vol.X < float.Epsilon)
				{
					extents.Update(center.X - MinSceneVolume / 2, center.Y, center.Z);
					extents.Update(center.X + MinSceneVolume / 2, center.Y, center.Z);
				}
				if (vol.Y < float.Epsilon)
				{
					extents.Update(center.X, center.Y - MinSceneVolume / 2, center.Z);
					extents.Update(center.X, center.Y + MinSceneVolume / 2, center.Z);
				}
				if (vol.Z < float.Epsilon)
				{
					extents.Update(center.X, center.Y, center.Z - MinSceneVolume / 2);
					extents.Update(center.X, center.Y, center.Z + MinSceneVolume / 2);
				}

				this._engine.SetRenderVolume(extents, 1.4f);
			}

			/// <summary>
			/// Tears down in reverse dependency order: navigator, then engine (scene detached and
			/// configuration saved into settings before disposal), then device, the 3D control's
			/// engine reference and the scene. Every step checks for null, so calling it twice does
			/// nothing the second time.
			/// </summary>
			internal void Unload3DEngine()
			{
				if (this._navigator != null)
				{
					this._navigator.Dispose();
					this._navigator = null;
				}

				if (this._engine != null)
				{
					this._engine.Scene = null;
					this._settings.GetConfigFromEngine(_engine);

					_engine.OverrideRenderParametersCallbackChanged -= OnEngineOverrideRenderParametersCallbackChanged;
					_engine.FrameRendered -= OnFrameRendered;
					this._engine.Dispose();
					this._engine = null;
				}
				if (this._device != null)
				{
					this._device.Dispose();
					this._device = null;
				}
				if (this._control != null)
				{
					this._control.__D3DControl.Engine = null;
				}
				if (this._scene != null)
				{
					this._scene.Dispose();
					this._scene = null;
				}
			}
			private bool _isRobotModified;
			public bool IsRobotModified
			{
				get
				{
					return this._isRobotModified;
				}
				set
				{
					if (this._isRobotModified != value)
					{
						this._isRobotModified = value;
						NotifyPropertyChanged("IsRobotModified");
					}
				}
			}

			bool _isLoadingRobot;
			/// <summary>
			/// Loads a model file and makes it current. A reentrancy flag makes nested calls return
			/// immediately. If anything fails after the previous model was unloaded, the partially
			/// loaded model is unloaded again and the exception rethrown; the flag is cleared in
			/// every case.
			/// </summary>
			internal void LoadRobot(string file , bool resetCameraView , List<string> problemLog, CadRobo.GeometrySourceType srcType = CadRobo.GeometrySourceType.Undefined)
			{
				if (this._isLoadingRobot)
					return;

				try
				{
					this._isLoadingRobot = true;

					// Unloading first saves a modified previous model and its joint map under the
					// previous path before they are replaced.
					this.UnloadRobot();


					try
					{
						this._cadRobo = CadRobo.FromFile(file , problemLog , false ,srcType);

						this._cadRobo.PropagatedStateMask |= (long)EntityFlags.Reserved.CountObjectChanged;
						this._cadRobo.TraverseNode<ISpatialObject>((o, c) => { c.PropagatedStateMask |= (long)EntityFlags.Reserved.CountObjectChanged; return true; }, true);

						this._cadRobo.JointCollectionChanged += OnJointCollectionChanged;

						string newModelFileName = file;
						// A source that is not an .mprobo file is recorded under a free .mprobo
						// name beside it. For example, "C:\m\arm.stl" becomes "C:\m\arm.mprobo",
						// or "arm1.mprobo" if that already exists.
						if (!IsRobotFileName(newModelFileName))
						{
							newModelFileName = GetUnusedRobotFileName(newModelFileName);
						}
						if (this.JointMap == null)
						{
							this.JointMap = new JointMap();
						}


						string modelFileMayRelative = newModelFileName;
						// Settings store project-relative paths where possible, so a project
						// folder can be moved with its models.
						this.TryToMakeAbsoluteRoboFileRelativeToProject(ref modelFileMayRelative);

						this.JointMap.Clear();
						// Stored joint maps are looked up under the project-relative key first,
						// then under the absolute path.
						var xeJM = this._settings.GetJointMap(modelFileMayRelative) ?? this._settings.GetJointMap(newModelFileName);
						if (xeJM != null)
						{
							this._jointMap.LoadFromXML(xeJM);
						}
						// Binds the map entries to the new model's joints.
						this.BindJointMap();

						if (this._engine != null)
						{
							// The model is added to the scene only when an engine exists; its
							// render target and environment map are taken from the engine after
							// adding.
							if (this._cadRobo != null)
							{
								this._engine.Scene.AddChild(this._cadRobo);

								this._cadRoboVisual = RenderTarget.FindVisual(_engine.RenderScene, this._cadRobo);
								this._engine.CubeMap = this._cadRobo.EnvironmentMap;
							}
							
							RecalculateAndSetSceneExtents(_engine);

							// Only user-initiated loads reset the camera; restoring the saved
							// model at startup keeps the configured view.
							if (resetCameraView)
							{
								var cam = this._engine.Camera;
								cam.SetView(Jalvador.Lib3D.Camera.View.Isometric);
								cam.ZoomAll();
								cam.Update();
							}
						}

						// ModelPath keeps the possibly renamed, project-relative .mprobo path,
						// while CadRoboPath keeps the file actually opened.
						this._settings.ModelPath = modelFileMayRelative;
						this.CadRoboPath = file; //original (absolute) path
						NotifyPropertyChanged("CadRoboPath");
						NotifyPropertyChanged("HasRobotModel");
						NotifyPropertyChanged("ModelHasJoints");
						NotifyPropertyChanged(nameof(IsSampleRobot));
						NotifyPropertyChanged(nameof(SuggestEditModelEnabled));

						SafeFireEvent(RobotLoaded);

						// A stored label layout is restored only when the joint map has entries
						// and a layout exists under the relative or absolute key.
						if (this._jointMap != null && this._jointMap.Any())
						{
							var xeStandardJointDisplay = this._settings.GetStandardJointDisplay(modelFileMayRelative) ?? this._settings.GetStandardJointDisplay(newModelFileName);
							if(xeStandardJointDisplay != null)
							{
								this._standardJointDisplay.LoadLayout(xeStandardJointDisplay);

								this.DisplayLabels = this._standardJointDisplay.DisplayLabels;

								this.DisplaySkeletonAndPointers = this._standardJointDisplay.DisplayHierarchy && this._standardJointDisplay.DisplayPointers;
							}
						}
						
						this.DisplaySkeletonAndPointers = this._standardJointDisplay.DisplayLabels && this._standardJointDisplay.DisplayPointers;

						// The loaded model counts as unmodified.
						this.IsRobotModified = false;
					}
					catch
					{
						this.UnloadRobot();
						throw;
					}
				}
				finally
				{
					this._isLoadingRobot = false;
				}
			}

			/// <summary>
			/// Binding is skipped without a joint map; the map decides how its entries attach to
			/// the model.
			/// </summary>
			public void BindJointMap()
			{
				if (this._jointMap != null)
				{
					this._jointMap.BindToModel(this._cadRobo);
				}
			}

			/// <summary>
			/// Case-insensitive test for the .mprobo extension.
			/// </summary>
			private static bool IsRobotFileName(string file)
			{
				return file.EndsWith(".mprobo", StringComparison.OrdinalIgnoreCase);
			}

			/// <summary>
			/// Returns the first free .mprobo path beside the given file: the same base name, then
			/// base name plus 1, 2 and so on. For example, "D:\x\part.step" gives
			/// "D:\x\part.mprobo" or "D:\x\part1.mprobo". Null or empty input throws.
			/// </summary>
			private static string GetUnusedRobotFileName(string fileAndPath)
			{
				fileAndPath.ThrowOnNullOrEmpty("fileAndPath");
				string sanitizedPath = Path.Combine(Path.GetDirectoryName(fileAndPath), Path.GetFileNameWithoutExtension(fileAndPath));
				string file = sanitizedPath + ".mprobo";
				int index = 0;

				while (File.Exists(file))
				{
					file = sanitizedPath + (++index) + ".mprobo";
				}
				return file;
			}

			/// <summary>
			/// Stops animation (which queues ResetCapture), saves a modified model together with
			/// the joint map and label layout, and clears the map. With an engine present it then
			/// fires PreUnloadRobot, removes and disposes the model, and fires RobotUnloaded. The
			/// path and dependent properties are cleared afterwards and the edit suggestion is
			/// re-enabled.
			/// </summary>
			internal void UnloadRobot()
			{
				this.IsAnimating = false;

				this.SaveRobotAndSettings(true);

				if (this._engine != null)
				{
					SafeFireEvent(PreUnloadRobot);
					if (this._cadRobo != null)
					{
						this._cadRobo.JointCollectionChanged -= OnJointCollectionChanged;
					}

					if (this._cadRobo != null)
					{
						this._scene.RemoveChild(this._cadRobo);

						this._cadRobo.Dispose();
						this._cadRobo = null;
						this._cadRoboVisual = null;
					}
					this.IsRobotModified = false;
					SafeFireEvent(RobotUnloaded);
				}

				this.CadRoboPath = null;
				NotifyPropertyChanged("CadRoboPath");
				NotifyPropertyChanged("HasRobotModel");
				NotifyPropertyChanged("ModelHasJoints");
				NotifyPropertyChanged(nameof(IsSampleRobot));
				SuggestEditModelEnabled = true;
			}

			/// <summary>
			/// Ends a modified RoboEdit session first. A model with unsaved changes is written to
			/// the absolute form of ModelPath, renamed to .mprobo if needed. Write errors are
			/// logged rather than thrown, and the path is stored back in relative form. The joint
			/// map and label layout are then saved under ModelPath, and clearJointMap releases the
			/// map for unloading.
			/// </summary>
			private void SaveRobotAndSettings(bool clearJointMap)
			{
				if(this._navigator!= null)
				{
					var roboEdit = this._navigator.ModeManager.GetStartedMode<Modes.RoboEdit>();
					if( roboEdit != null && roboEdit.GetModifiedState())
					{
						roboEdit.End(false);
					}
				}

				if (this.IsRobotModified)
				{
					string modelFileMayRelative = this._settings.ModelPath;
					TryToMakeRelativeRoboFileAbsoluteToProject(ref modelFileMayRelative);
					if (modelFileMayRelative != null && !IsRobotFileName(modelFileMayRelative))
					{
						modelFileMayRelative = GetUnusedRobotFileName(modelFileMayRelative);
					}

					try
					{
						this.SaveRobot(modelFileMayRelative);
					}
					catch (Exception x)
					{
						// Ignore write errors
						Logger.LogMessage(LogMessageType.Error, Properties.Localizable.Str3DToolError_ + x.Message, x);
					}

					this.TryToMakeAbsoluteRoboFileRelativeToProject(ref modelFileMayRelative);
					this._settings.ModelPath = modelFileMayRelative;
				}

				if (this.JointMap != null)
				{
					string modelFile = this._settings.ModelPath;
					// Without a model path there is no key to store the joint map under, so it is
					// not saved.
					if (!string.IsNullOrEmpty(modelFile))
					{
						this._settings.SaveJointMap(this._jointMap, modelFile);
						this._settings.SaveStandardJointDisplay(this._standardJointDisplay, modelFile);
					}

					if (clearJointMap)
					{
						this.JointMap.Clear();
						this.JointMap = null;
					}
				}
			}

			/// <summary>
			/// Loads tool geometry and hangs it under the model's last joint. A .tool file is read
			/// with its own STL options and also picks up sibling files named like "gripper-*.STL"
			/// for "gripper.tool". Unknown extensions leave _tool null and show an error. Loader
			/// problems ask whether to continue, with No as the default.
			/// </summary>
			internal void LoadMachineTool(string fileName)
			{
				if (this._cadRobo == null)
				{
					return;
				}

				// Any previously attached tool is removed before the new one is built.
				this.DetachMachineTool();

				var fileSet = new Jalvador.Lib3D.DataFileSet(fileName);
				List<string> problemLog = new List<string>();
				if (fileName.EndsWith(".obj", StringComparison.OrdinalIgnoreCase))
				{
					this._tool = new Node();
					foreach (var toolMesh in Jalvador.Lib3D.OBJImport.FromOBJ(fileName, fileSet, problemLog))
					{
						this._tool.AddChild(toolMesh);
					}
				}
				if (fileName.EndsWith(".stl", StringComparison.OrdinalIgnoreCase))
				{
					this._tool = new Node();
					var toolMesh = STLImport.FromSTL(fileName, null, problemLog);
					this._tool.AddChild(toolMesh);
				}
				if (fileName.EndsWith(".tool", StringComparison.OrdinalIgnoreCase))
				{
					this._tool = new Node();
					var options = new CadRobo.STLOptionsRoKiSimTool();
					var toolMesh = STLImport.FromSTL(fileName, options, problemLog);
					this._tool.AddChild(toolMesh);

					foreach (string toolAddOn in Directory.GetFiles(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "-*.STL"))
					{
						var toolMesh2 = STLImport.FromSTL(toolAddOn, options, problemLog);
						this._tool.AddChild(toolMesh2);

						fileSet.AddDataName(toolAddOn, problemLog);
					}
				}

				var ownerWnd = Window.GetWindow(this._control) ?? this.MainWindow.Window;
				if (this._tool == null)
				{
					MPMessageBox.Show(MPMessageBox.Outlook.Error, ownerWnd,
						Properties.Localizable.StrGeometryImportFailed,
						string.Format(Properties.Localizable.StrUnableToImportAnyGeometryDataFrom_0_, Path.GetFileName(fileName)),
						true);
					return;
				}

				if (problemLog.Count > 0 &&
					MPMessageBox.Show(MPMessageBox.Outlook.Warning, ownerWnd,
						Properties.Localizable.StrProblemsImportingGeometry,
						string.Format(Properties.Localizable.StrFollowingProblemsOccurredWhileImporting___0_1____, Path.GetFileName(fileName), string.Join("\n", problemLog)),
						TaskDialogButton.YesNo, TaskDialogResult.No,
						true) == TaskDialogResult.No)
				{
					this._tool = null;
					return;
				}

				// Starts at the model root, and each joint visited by TraceJoints overwrites the
				// variable, so the last visited joint wins; a model without joints gets the tool
				// on its root.
				Lib3D.Model.Node lastJoint = this._cadRobo;
				Joint.TraceJoints(this._cadRobo, (j) => lastJoint = j);

				var visTool = RenderTarget.FindVisual(this._cadRoboVisual, lastJoint);

				// Starting the tool's movement matrix at the joint's local-to-world matrix places
				// it at the joint before it is added as a child.
				this._tool.MatMovement = lastJoint.MatLocalToWorld;
				lastJoint.AddChild(this._tool);

				this._toolVisual = this._tool.CreateRenderTarget(this.Engine);
				visTool.AddChild(this._toolVisual);
			}

			/// <summary>
			/// Detaches the tool node by clearing its parent and removes its render target from
			/// whichever visual under the model holds it. Both references are cleared, so HasTool
			/// becomes false.
			/// </summary>
			public void DetachMachineTool()
			{
				if (this._tool != null)
				{
					this._tool.Parent = null;
					this._tool = null;
				}
				if (this._toolVisual != null)
				{
					var visParent = RenderTarget.FindParent(this._toolVisual, this._cadRoboVisual);
					if (visParent != null)
					{
						visParent.RemoveChild(this._toolVisual);
					}
					this._toolVisual = null;
				}
			}

			private void OnJointCollectionChanged(object sender, EventArgs e)
			{
				NotifyPropertyChanged("ModelHasJoints");
			}

			#region Events
			/// <summary>
			/// Invoked when <see cref="LoadRobot"/> is successful.
			/// </summary>
			public event EventHandler RobotLoaded;

			/// <summary>
			/// Invoked right before the current Robot is to be unloaded.
			/// </summary>
			public event EventHandler PreUnloadRobot;

			/// <summary>
			/// Invoked after the current Robot has been unloaded.
			/// </summary>
			public event EventHandler RobotUnloaded;

			/// <summary>
			/// Raises an event with empty arguments and swallows any exception from subscribers, so
			/// a failing handler cannot abort a load or unload in progress.
			/// </summary>
			private void SafeFireEvent(EventHandler handler)
			{
				if (handler != null)
				{
					try
					{
						handler(this, EventArgs.Empty);
					}
					catch (Exception)
					{ }
				}
			}
			#endregion

			/// <summary>
			/// Returns true without a model, because there is nothing to save. A null file prompts
			/// the user, and false means the user cancelled. The path is made absolute for writing
			/// and relative for ModelPath, and a successful save clears IsRobotModified.
			/// </summary>
			internal bool SaveRobot(string file)
			{
				if (this._cadRobo == null)
				{
					return true;
				}
				
				if (file == null)
				{
					file = this._control.ChooseSaveFileName(Properties.Localizable.StrSaveRobot);
					if (file == null)
					{
						return false;
					}
				}

				TryToMakeRelativeRoboFileAbsoluteToProject(ref file);

				this._cadRobo.SaveRobot(file , true);

				TryToMakeAbsoluteRoboFileRelativeToProject(ref file);
				this._settings.ModelPath = file;
				
				
				this.IsRobotModified = false;
				NotifyPropertyChanged(nameof(IsSampleRobot));
				return true;
			}

			internal Jalvador.Lib3D.Render.IRenderTarget GetCadRoboVisual()
			{
				return this._cadRoboVisual;
			}

			#region Initialization

			/// <summary>
			/// Hooks or unhooks the overlay's Loaded event; removing before adding keeps at most
			/// one subscription.
			/// </summary>
			private void HookUILoaded(bool hook)
			{
				if (hook)
				{
					this._control.__WorkOverlay.Loaded -= InitializeOnLoad;
					this._control.__WorkOverlay.Loaded += InitializeOnLoad;
				}
				else
				{
					this._control.__WorkOverlay.Loaded -= InitializeOnLoad;
				}
			}

			/// <summary>
			/// Runs once per wake, since it unhooks itself. It starts the per-frame hook, reloads
			/// the model recorded in settings if that file exists, and restarts capture when
			/// animation was left on. A failure is logged and listed under the LoadRobot origin
			/// instead of being thrown.
			/// </summary>
			private void InitializeOnLoad(object sender, EventArgs e)
			{
				// final steps for initialization, once UI has been loaded
				this.HookUILoaded(false);
				System.Windows.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;
				System.Windows.Media.CompositionTarget.Rendering += CompositionTarget_Rendering;

				try
				{
					string modelFileMayRelative = this._settings.ModelPath;
					this.TryToMakeRelativeRoboFileAbsoluteToProject(ref modelFileMayRelative);

					if (File.Exists(modelFileMayRelative))
					{
						this.LoadRobot(modelFileMayRelative, false, null);

						// LoadRobot's unload step sets IsAnimating false, so this flag stays true
						// only if something set it again during the load.
						if (this.IsAnimating)
						{
							_actionHelper.AddAction(new AsyncActionHelper.CancelableAction(this.InitCapture), _initPriority);
						}
					}

					
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Error, Properties.Localizable.Str3DToolError_ + ex.Message, ex);
					this._control.RegisterError(ErrorOrigin.LoadRobot, ex.ToString());
				}
			}


			/// <summary>
			/// Reloaded settings may change capture options, so an active capture restarts.
			/// </summary>
			private void OnSettingsReloaded(object sender, EventArgs args)
			{
				AsyncRestartCaptureIfActive();
			}
			#endregion
			#region Behavior
			/// <summary>
			/// Starts the clock and action queue, subscribes to settings reloads, and remembers
			/// NavInfoExpanded to detect changes at hibernate. It then creates the engine on the
			/// main window's handle. An engine failure is logged, reported asynchronously and
			/// rethrown. After that it waits for the overlay to load and restores the x-ray and
			/// joint-position options.
			/// </summary>
			protected override void OnWakeUp()
			{
				base.OnWakeUp();
				this._stopwatch.Start();
				this._actionHelper.Start();

				Visualization3D.Properties.Settings.Default.SettingsReloaded -= OnSettingsReloaded;
				Visualization3D.Properties.Settings.Default.SettingsReloaded += OnSettingsReloaded;

				this._hadNavInfoExpanded = Visualization3D.Properties.Settings.Default.NavInfoExpanded;

				try
				{
					System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(MPSingletons.MainWindow.Window);


					var settings = Jalvador.Lib3D.Render.RenderDevice.Settings.GetConfiguredDefaults();


					Load3DEngine(wih.Handle, settings);
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Error, Properties.Localizable.Str3DToolError_ + ex.Message, ex);
					this._control.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
						{
							MPErrorReport.ReportError(this.MainWindow.Window, Properties.Localizable.Str3DViewInitializationFailed , ex , Properties.Localizable.Str3DVisualizationFunctionalityMayNotBeAvailable__);
						}));
					throw;
				}

				HookUILoaded(true);

				RenderXRay = Visualization3D.Properties.Settings.Default.DisplayXRay;
				RenderJointPositions = Visualization3D.Properties.Settings.Default.DisplayJointPosition;

				((IFunctionalityProvider)this.Factory).OnFunctionalityConfigurationChanged += this.FunctionalityConfigurationChangeHandler;

			}
			/// <summary>
			/// Unhooks frame updates and queues ResetCapture, waiting up to 200 ms. If it has not
			/// finished by then, the scope lock is released directly so other tools can take it.
			/// The action queue and clock then stop, and the user settings are saved and propagated
			/// only when one of the tracked options changed.
			/// </summary>
			protected override void OnHibernate()
			{
				HookUILoaded(false);
				System.Windows.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;

				if (!this._actionHelper.AddAction(new AsyncActionHelper.CancelableAction(this.ResetCapture), _initPriority).WaitOne(200))
				{
					ReleaseScopeLock();
				}
				this._actionHelper.Stop();

				this._stopwatch.Stop();


				if ( this._hadNavInfoExpanded != Visualization3D.Properties.Settings.Default.NavInfoExpanded
					|| this.RenderXRay != Visualization3D.Properties.Settings.Default.DisplayXRay
					|| this.RenderJointPositions != Visualization3D.Properties.Settings.Default.DisplayJointPosition)
				{
					Visualization3D.Properties.Settings.Default.DisplayXRay = this.RenderXRay;
					Visualization3D.Properties.Settings.Default.DisplayJointPosition = this.RenderJointPositions;
					Visualization3D.Properties.Settings.Default.Save();
					MPSingletons.App.PropagateSettingsChangesCrossDomains<Visualization3D.Properties.Settings>();
				}

				base.OnHibernate();


				((IFunctionalityProvider)this.Factory).OnFunctionalityConfigurationChanged -= this.FunctionalityConfigurationChangeHandler;

			}

			/// <summary>
			/// The model is unloaded (and saved if modified) before the engine it lives in is torn
			/// down; any failure is logged so disposal continues.
			/// </summary>
			protected override void Dispose()
			{
				try
				{
					this.UnloadRobot();
					this.Unload3DEngine();
				}
				catch (Exception x)
				{
					Logger.LogMessage(LogMessageType.Error, Properties.Localizable.Str3DToolShutdownFailed + x.Message , x);
				}
				Jalvador.PlugIns.Visualization3D.Properties.Settings.Default.SettingsReloaded -= OnSettingsReloaded;
				base.Dispose();
			}

			/// <summary>
			/// Recomputes IsReadOnly from the new accessibility data for the Tools functionality
			/// key.
			/// </summary>
			private void FunctionalityConfigurationChangeHandler(object sender, FunctionalityConfigurationEventArgs e)
			{
				ToolFactory toolFactory = sender as ToolFactory;
				this.IsReadOnly = e.FunctionalityAccessibility.IsFunctionalityAccessible(toolFactory.GenerateSettingsKeyByKnownFunctionalities(Functionalities.KnownFunctionalities.Tools));
			}
			#endregion

			#region Save Resurrect
			/// <summary>
			/// Converts the required tool's data into Xml form
			/// </summary>
			protected override bool ToXml(XElement xeContent, bool userSettings)
			{
				// For project data (not user settings), the model and joint map are flushed
				// without clearing the map, and the engine configuration is captured, so
				// ToolSettings holds current values before it is written.
				if (!userSettings)
				{
					this.SaveRobotAndSettings(false);

					if (this._engine != null)
					{
						this._settings.GetConfigFromEngine(_engine);
					}
				}

				bool changed = base.ToXml(xeContent, userSettings);

				if (!userSettings)
				{
					// ToolSettings.ToXML always returns true, so project saves always report a
					// change.
					changed |= this._settings.ToXML(xeContent);
				}

				return changed;
			}

			/// <summary>
			/// Sets the required tool's data from Xml
			/// </summary>
			protected override void FromXML(XElement xeToolContent, bool userSettings)
			{
				base.FromXML(xeToolContent, userSettings);
				if (!userSettings)
				{
					// Only project data carries ToolSettings; user-settings loads leave it
					// untouched.
					_settings.FromXML(xeToolContent);
				}
			}
			#endregion

			#region Animation
			bool _isAnimating;
			/// <summary>
			/// Switching on queues InitCapture and switching off queues ResetCapture, but only once
			/// an engine exists. Before that only the flag changes, and InitializeOnLoad queues the
			/// start later.
			/// </summary>
			public bool IsAnimating
			{
				get
				{
					return this._isAnimating;
				}
				set
				{
					if (this._isAnimating != value)
					{
						this._isAnimating = value;
						NotifyPropertyChanged("IsAnimating");
						if (this._engine != null)
						{ 
							if (value)
							{
								_actionHelper.AddAction(new AsyncActionHelper.CancelableAction(this.InitCapture), _initPriority);
							}
							else
							{
								_actionHelper.AddAction(new AsyncActionHelper.CancelableAction(this.ResetCapture) , _initPriority);
							}
						}
					}
				}
			}

			/// <summary>
			/// Chooses render overrides per target from its combined custom state: selected objects
			/// always use the selection look, x-ray-flagged objects are transparent only while
			/// RenderXRay is on, and null keeps the default rendering.
			/// </summary>
			RenderParamsOverride OverrideRenderParametersSkeleton(IRenderTarget target)
			{
				var tar = target;
				if (tar != null)
				{
					long cumulativeCustomState = tar.CombinedCustomState;
					if (EntityFlags.IsOn(cumulativeCustomState, EntityFlags.Reserved.SelectionState))
					{
						return this._orpSelected;
					}
					if (this.RenderXRay && EntityFlags.IsOn(cumulativeCustomState, EntityFlags.Reserved.TransparentInXRayModus))
					{
						return this._orpTransparent;
					}

				}
				
				return null;
			}

			/// <summary>
			/// If another callback replaces this one, x-ray is switched off because its override is
			/// no longer applied. Delegates compare equal when they have the same target and
			/// method.
			/// </summary>
			private void OnEngineOverrideRenderParametersCallbackChanged(object sender, EventArgs e)
			{
				if (this.Engine.OverrideRenderParametersCallback != new OverrideRenderParametersDelegate(this.OverrideRenderParametersSkeleton))
				{
					// no skeleton
					this.RenderXRay = false;
				}
			}
			bool _hadNavInfoExpanded ;

			private bool _renderXRay;
			/// <summary>
			/// Marks the engine modified so the next frame redraws with or without the transparent
			/// override.
			/// </summary>
			public bool RenderXRay
			{
				get
				{
					return _renderXRay;
				}
				set
				{
					if (_renderXRay != value)
					{
						_renderXRay = value;
						if( this._engine != null)
						{
							this._engine.SetModified();
						}

						NotifyPropertyChanged("RenderXRay");
					}
				}
			}


			private bool _renderJointPositions;
			/// <summary>
			/// When on, clears the bit with value 16 in the engine's visibility mask; when off,
			/// sets it. The engine must already exist, as it does after Load3DEngine in OnWakeUp.
			/// </summary>
			public bool RenderJointPositions
			{
				get
				{
					return this._renderJointPositions;
				}
				set
				{
					if (this._renderJointPositions != value)
					{
						this._renderJointPositions = value;

						NotifyPropertyChanged("RenderJointPositions");

						if (value)
						{
							this.Engine.VisibilityMask &= ~16L;
						}
						else
						{
							this.Engine.VisibilityMask |= 16L;
						}
					}
				}
			}
			

			private bool _displaySkeletonAndPointers;
			/// <summary>
			/// Drives both the hierarchy and pointer flags of the label manager from the one value.
			/// </summary>
			public bool DisplaySkeletonAndPointers
			{
				get
				{
					return this._displaySkeletonAndPointers;
				}
				set
				{
					if (this._displaySkeletonAndPointers != value)
					{
						this._displaySkeletonAndPointers = value;
						NotifyPropertyChanged("DisplaySkeletonAndPointers");
						if (this._control.LabelManager != null)
						{
							this._control.LabelManager.DisplayHierarchy = this._control.LabelManager.DisplayPointers = value;
						}
					}
				}
			}

			private bool _displayLabels;
			/// <summary>
			/// Mirrors the flag to the label manager when one exists; OnLabelManagerChanged copies
			/// it to any later display.
			/// </summary>
			public bool DisplayLabels
			{
				get
				{
					return this._displayLabels;
				}
				set
				{
					if (this._displayLabels != value)
					{
						this._displayLabels = value;
						NotifyPropertyChanged("DisplayLabels");
						if (this._control.LabelManager != null)
						{
							this._control.LabelManager.DisplayLabels = value;
						}
					}
				}
			}

			bool _isInRoboEditMode = false;
			public bool IsInRoboEditMode
			{
				get
				{
					return this._isInRoboEditMode;
				}
				set
				{
					if( this._isInRoboEditMode != value)
					{
						this._isInRoboEditMode = value;
						NotifyPropertyChanged(nameof(IsInRoboEditMode));
					}
				}
			}

			public bool HasRobotModel
			{
				get
				{
					return this._cadRobo != null;
				}
			}
			
			public bool HasTool
			{
				get
				{
					return this._tool != null;
				}
			}

			/// <summary>
			/// Only direct children of the model root are checked for joints.
			/// </summary>
			public bool ModelHasJoints
			{
				get
				{
					return this._cadRobo != null && this._cadRobo.HasChildren
						&& this._cadRobo.Children.Any(x => x is Joint);
				}

			}

			/// <summary>
			/// Enabled unless the suppressed path equals the current ModelPath. Setting false
			/// records the current path and true clears it, so suppressing for "a.mprobo" does not
			/// affect a later "b.mprobo".
			/// </summary>
			public bool SuggestEditModelEnabled
			{
				get
				{
					return string.IsNullOrEmpty(this._suppressedSuggestEditModel) || string.CompareOrdinal(this._suppressedSuggestEditModel, this._settings.ModelPath) != 0;
				}
				set
				{
					this._suppressedSuggestEditModel = value ? string.Empty : this._settings.ModelPath;
					NotifyPropertyChanged(nameof(SuggestEditModelEnabled));
				}
			}

			private static string s_sampleRobotFolder;

			/// <summary>
			/// The "Models" folder beside the plug-in assembly
			/// </summary>
			public static string SampleRobotFolder
			{
				// Built lazily from the plug-in assembly's folder plus "Models" and cached for all
				// instances.
				get
				{
					if (s_sampleRobotFolder == null)
					{
						s_sampleRobotFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(MyTool).Assembly.Location), "Models");
					}
					return s_sampleRobotFolder;
				}
			}

			const string IsSampleRobot_PropertyName = "IsSampleRobot";

			List<SampleMachineInfo> _sampleRobots = new List<SampleMachineInfo>(16);

			public IEnumerable<SampleMachineInfo> SampleRobots => this._sampleRobots;

			/// <summary>
			/// Rebuilds the sample list from every .mprobo file one level below the sample folder,
			/// reading each file's model ID. Files whose ID cannot be read are skipped.
			/// </summary>
			private void EnumSampleRobots()
			{
				this._sampleRobots.Clear();
				foreach (var folder in Directory.GetDirectories(SampleRobotFolder))
				{
					foreach (var file in Directory.GetFiles(folder, "*.mprobo"))
					{
						try
						{
							string modelID = CadRobo.ReadKnownModelId(file);
							this._sampleRobots.Add(new SampleMachineInfo(Path.GetFileNameWithoutExtension(file), file, modelID));
						}
						catch(Exception)
						{
						}
					}
				}
			}

			/// <summary>
			/// A null or missing file is ignored without any message.
			/// </summary>
			public void LoadSampleRobot(string sampleRobotFile)
			{
				if (sampleRobotFile != null && File.Exists(sampleRobotFile))
				{
					this.LoadRobot(sampleRobotFile, true, null, CadRobo.GeometrySourceType.Undefined);
				}
			}

			/// <summary>
			/// True only for a loaded model with geometry whose ModelPath lies under the sample
			/// folder. The folder prefix is compared case-insensitively and a separator must follow
			/// it. For example, with folder "C:\P\Models", "C:\P\Models\Arm\arm.mprobo" matches,
			/// while "C:\P\ModelsOld\x.mprobo" fails the separator check.
			/// </summary>
			public bool IsSampleRobot
			{
				get
				{
					if (this._cadRobo == null || !this._cadRobo.HasGeometry)
						return false;
					string modelPath = this._settings.ModelPath;
					return String.Compare(Path.GetDirectoryName(modelPath), 0, SampleRobotFolder, 0, SampleRobotFolder.Length, StringComparison.OrdinalIgnoreCase) == 0
						&& modelPath.Length > SampleRobotFolder.Length
						&& modelPath[SampleRobotFolder.Length] == Path.DirectorySeparatorChar;
				}
			}

			/// <summary>
			/// Adds a file's geometry to the loaded model; it throws without one. The file must
			/// yield at least one source file, and none of them may already be in the model. Loader
			/// problems ask whether to continue, and name clashes are resolved through a dialog.
			/// Content then moves into the model, and each transferred renderable gets a render
			/// target under the model's visual.
			/// </summary>
			public void ImportGeometry(FrameworkElement sender , string file , CadRobo.GeometrySourceType srcType = CadRobo.GeometrySourceType.Undefined)
			{
				var ownerWnd = Window.GetWindow(this._control) ?? this.MainWindow.Window;
				if (this._cadRobo == null)
				{
					throw new ApplicationException(Properties.Localizable.StrLoadOrCreateMachineModelBeforeImportingGeometryData);
				}

				var fileSet = CadRobo.EnumGeometrySourceFiles(file);
				if( fileSet == null || !fileSet.Any())
				{
					MPMessageBox.Show(MPMessageBox.Outlook.Error, ownerWnd,
						Properties.Localizable.StrGeometryImportFailed,
						string.Format(Properties.Localizable.StrUnableToImportAnyGeometryDataFrom_0_, Path.GetFileName(file)),
						true);
					return;
				}

				foreach( string ff in fileSet)
				{
					if (this._cadRobo.ContainsGeometryFile(ff))
					{
						MPMessageBox.Show(MPMessageBox.Outlook.Error, ownerWnd,
							Properties.Localizable.StrGeometryImportFailed,
							string.Format(Properties.Localizable.StrTheMachineModelAlreadyContainsGeometryDataFrom_0_, Path.GetFileName(file)),
							true);
						return;
					}
				}

				List<string> problems = new List<string>();
				var importedRoboTemplate = CadRobo.FromFile(file , problems , true,srcType);
				if (problems.Count > 0 &&
					MPMessageBox.Show(MPMessageBox.Outlook.Warning, ownerWnd,
						Properties.Localizable.StrProblemsImportingGeometry,
						string.Format(Properties.Localizable.StrFollowingProblemsOccurredWhileImporting___0_1____, Path.GetFileName(file), string.Join("\n", problems)),
						TaskDialogButton.YesNo, TaskDialogResult.No,
						true) == TaskDialogResult.No)
				{
					return;
				}

				// avoid name clashes
				string nameModifier = null;
				bool isPrefix = false;
				if (!this.ResolveNameClashFor(sender, importedRoboTemplate, out nameModifier , out isPrefix))
				{
					return;
				}

				// The chosen modifier goes in as prefix or as suffix depending on the dialog
				// choice; the other slot is null.
				this._cadRobo.TransferContentFrom(importedRoboTemplate, isPrefix ? nameModifier : null, isPrefix ? null : nameModifier,
					(s, c) =>
					{
						var v = c as IRenderable;
						if (v != null)
						{
							var r = v.CreateRenderTarget(this._engine);
							r.BuildRenderObjects();
							this._cadRoboVisual.AddChild(r);
						}
					});

				// Marks the model modified so the next unload or project save writes it.
				this.IsRobotModified = true;
			}

			/// <summary>
			/// Returns the first node whose name, after the modifier, is already taken, or null.
			/// The root's own name is checked unmodified. Returning false from the traversal stops
			/// at the first clash. For example, taken names {"Base","Link1"} with prefix "New_"
			/// turn "Link1" into "New_Link1", which is free.
			/// </summary>
			static ISpatialObject FindNameClashFor(ISpatialObject root , string nameModifier, bool isPrefix , HashSet<string> names)
			{
				if (names.Contains(root.Name))
					return root;
				ISpatialObject clash = null;
				root.TraverseNode<ISpatialObject>((o, c) =>
				{
					string changedName = (nameModifier != null) ? (isPrefix ? nameModifier + c.Name : c.Name + nameModifier) : c.Name;
					
					if (names.Contains(changedName))
					{
						clash = c;
						return false;
					}
					else
					{
						return true;
					}
				}, true);
				return clash;
			}

			/// <summary>
			/// Collects every non-empty name in the current model. Without a clash it returns true
			/// with no modifier. With a clash it shows a name dialog whose validator re-runs the
			/// check using the typed text and the current prefix or suffix choice. Cancel returns
			/// false.
			/// </summary>
			private bool ResolveNameClashFor(FrameworkElement sender ,ISpatialObject root , out string nameModifier , out bool isPrefix)
			{
				HashSet<string> names = new HashSet<string>();
				if (!string.IsNullOrEmpty(_cadRobo.Name))
				{
					names.Add(_cadRobo.Name);
				}
				this._cadRobo.TraverseNode<ISpatialObject>((o, c) => { if (!string.IsNullOrEmpty(c.Name)) { names.Add(c.Name); } return true; }, true);

				if (FindNameClashFor(root , null , false , names) != null)
				{
					ResolveNameClashControl controlContent = new ResolveNameClashControl();

					NameDialog.NameCheckerDelegate uniquenessValidation = (s, n) =>
					{
						if (string.IsNullOrWhiteSpace(n))
						{
							return Properties.Localizable.StrNotWhiteSpaceChIsRequired;
						}
						var found = FindNameClashFor(root, n , controlContent.IsPrefix ,names);
						if (found != null)
							return String.Format(Properties.Localizable.StrXAlreadyExists, found.Name);
						return null;
					};
					NameDialog dlg = new NameDialog(controlContent, uniquenessValidation);
					dlg.Header = new TextBlock()
					{
						Text = Properties.Localizable.StrNameClashMsg,
						VerticalAlignment = VerticalAlignment.Center,
						TextWrapping = TextWrapping.Wrap,
						Width = double.NaN,
						HorizontalAlignment = HorizontalAlignment.Stretch
					};
					dlg.Title = Properties.Localizable.StrResolveNameClash;
					dlg.ItemTitle = controlContent;

					if (MPSingletons.MainWindow.ShowChildDialog(sender, dlg , true, Jalvador.Themes.WindowLocation.CenterParent) != true)
					{
						nameModifier = null;
						isPrefix = false;
						return false;
					}

					nameModifier = dlg.ItemName;
					isPrefix = controlContent.IsPrefix;
					return true;
				}
				nameModifier = null;
				isPrefix = false;
				return true;
			}

			/// <summary>
			/// Loads the sample model whose model ID matches the controller robot's model
			/// reference, then assigns the controller axes to joint map entries in order. For
			/// example, axes {4,5,6} with six map entries set entries 0 to 2; the rest keep their
			/// axes. Failures, including a missing sample, are reported here.
			/// </summary>
			internal void BindExistingRobot(RobotDefinitionData r)
			{
				Window ownerWnd = Window.GetWindow(this.Control);
				try
				{
					var sample = SampleRobots.FirstOrDefault(x => x.MatchModelId(r.ModelRef));
					if (sample == null)
					{
						throw new System.ApplicationException("No model found for this robot");
					}
					else
					{
						List<string> problems = new List<string>();
						this.LoadRobot(sample.File, true, problems, CadRobo.GeometrySourceType.Undefined);

						if (problems.Count > 0 )
						{
							MPMessageBox.Show(MPMessageBox.Outlook.Warning, ownerWnd,
								Properties.Localizable.StrProblemsLoadingModel,
								string.Format(Properties.Localizable.StrFollowingProblemsOccurredWhileLoading___0_1_, Path.GetFileName(sample.File), string.Join("\n", problems)),
								true);
						}

					}

					int[] axes = r.MCAxes;
					int countBind = Math.Min(axes.Length, JointMap.Count);
					for (int i = 0; i < countBind; i++)
					{
						int axis = axes[i];
						this.JointMap[i].Axis = axis;
					}
				}
				catch (Exception ex)
				{
					MPErrorReport.ReportError(ownerWnd, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
				}
			}
			#endregion

			#region Debugging
			internal void SaveBinary(string fileName)
			{
				if (this._cadRobo != null)
				{
					this._cadRobo.WriteBinaryGeometry(fileName);
				}
			}
			#endregion
			/// <summary>
			/// Reads controller features once, since they decide how capture works. The table size
			/// is taken from the controller's static data. The two SCOPE system variables are
			/// prepared for one combined read, cycle count first. Minimum FIFO firmware is taken
			/// from the first version range, or 0 without one.
			/// </summary>
			public MyTool(Visualization3DToolControl control)
				: base(control, Visualization3DToolControl._factory)
			{
				this._canAutoTrigger = this.Controller.SupportsFeature("Auto_TRIGGER");
				this._settings = new ToolSettings((int)((Jalvador.SharedLibrary.XSD.baseController_t)this.Controller.StaticData).Memory.MaxTableEntries);
				this._infoSCOPE_POS = new SystemVariable.Info_t("SCOPE_POS");
				this._infoSCOPE_CYCLE_COUNT = new SystemVariable.Info_t("SCOPE_CYCLE_COUNT");
				this._infos = new SystemVariable.Info_t[] { this._infoSCOPE_CYCLE_COUNT, this._infoSCOPE_POS };

				this._supports_SCOPE_FIFO_ALLOWS_SEND_BACK_CHAR = this.Controller.SupportsFeature("SCOPE_FIFO_ALLOWS_SEND_BACK_CHAR");
				this._canUseFIFO = this.Controller.SupportsFeature("FIFO_SCOPE");
				this._supports_SCOPE_DELAY = this.Controller.SupportsFeature("SCOPE_DELAY");

				var fifoScopeRange = Jalvador.SharedLibrary.XSD.FeaturesHelper.GetFeatureVersionRanges("FIFO_SCOPE", this.Controller.ProductId);
				this.MinFwVerCanUseFIFO = fifoScopeRange == null || fifoScopeRange.Length == 0 ? 0.0000M : fifoScopeRange[0].Min;

				Initialize();

				this.IsReadOnly = _factory.IsSettingsChecked(_factory.CreateToolName(), _factory.GenerateSettingsKeyByKnownFunctionalities(Functionalities.KnownFunctionalities.Tools));
			}

			/// <summary>
			/// Strips the project folder from an absolute path that lies in that folder or below
			/// it. For example, project "C:\Proj\cell.prj" and model "C:\Proj\models\arm.mprobo"
			/// give "models\arm.mprobo". The separator check keeps "C:\Proj2\..." unchanged, as are
			/// paths when no project is open.
			/// </summary>
			public void TryToMakeAbsoluteRoboFileRelativeToProject(ref string modelFile)
			{
				if (modelFile != null && System.IO.Path.IsPathRooted(modelFile))
				{
					var project = this.MainWindow.Project;
					if( project != null && project.IsProject)
					{
						string modelFolder = Path.GetDirectoryName(Path.GetFullPath(modelFile));
						string projectFolder = Path.GetDirectoryName(Path.GetFullPath(project.FileName));
						if( modelFolder.StartsWith(projectFolder, StringComparison.InvariantCultureIgnoreCase)
							&& (modelFolder.Length == projectFolder.Length || modelFolder[projectFolder.Length] == Path.DirectorySeparatorChar))
						{
							modelFile = modelFile.Substring(projectFolder.Length + 1);
						}
					}
				}
			}

			/// <summary>
			/// Inverse of the above: joins a relative path to the open project's folder and leaves
			/// it unchanged without a project.
			/// </summary>
			public void TryToMakeRelativeRoboFileAbsoluteToProject(ref string modelFile)
			{
				if (modelFile != null && !System.IO.Path.IsPathRooted(modelFile))
				{
					var project = this.MainWindow.Project;
					if (project != null && project.IsProject)
					{
						string projectFolder = Path.GetDirectoryName(Path.GetFullPath(project.FileName));
						modelFile = Path.Combine(projectFolder, modelFile);
					}
				}
			}


			/// <summary>
			/// If the version of the controller is not at least <see cref="MinFwVerCanUseFIFO"/> this capture method cannot be used.
			/// </summary>
			public decimal MinFwVerCanUseFIFO
			{
				get;
				private set;
			}

			/// <summary>
			/// Converts servo periods to milliseconds, with 1000 treated as one period per
			/// millisecond. For example, servo period 250 and 8 periods give 2 ms.
			/// </summary>
			private long periods2ms(long periods)
			{
				if (_servoPeriod != 1000)
				{
					return periods * (long)_servoPeriod / 1000;
				}
				else
				{
					return periods;
				}
			}

			/// <summary>
			/// Converts milliseconds to servo periods with integer division. For example, 2 ms at
			/// servo period 250 gives 8, and 3 ms at 2000 gives 1.
			/// </summary>
			private int ms2Periods(int mss)
			{
				if (_servoPeriod != 1000)
				{
					return mss * 1000 / (int)_servoPeriod;
				}
				else
				{
					return mss;
				}
			}
			#region Scope capture/rendering
			/// <summary>
			/// _lockPositionQueue guards the sample queue and the timing fields; _lockFIFO guards
			/// the FIFO stream and reader.
			/// </summary>
			private object _lockPositionQueue = new object();
			private object _lockFIFO = new object();
			/// <summary>
			/// Each entry is one sample holding one double per scope parameter in _paramNames
			/// order. Element 0 is the "Ticks" value used for timing.
			/// </summary>
			private Queue<double[]> _positionQueue = new Queue<double[]>();
			/// <summary>
			/// -1 means no table range is held; ResetCapture returns the range and restores -1.
			/// </summary>
			private int _startAddressScope = -1;
			private int _lastScopePos = -1;
			private int _lastScopeCycleCount = -1;
			private uint _servoPeriod = 1000;
			private int _scopeLockId;
			private int _numSamplesScope;
			private int _capturePeriod;
			/// <summary>
			/// Timing offset: set in InitCapture to host milliseconds plus controller ticks, and
			/// pushed later by buffering in SyncUpdate.
			/// </summary>
			private long _timeDiff;

			/// <summary>
			/// First scope parameter, so every sample carries its own time stamp.
			/// </summary>
			private string[] _Ticks = new string[] { "Ticks" };
			

			/// <summary>
			/// Restarts capture from scratch. With at least one valid joint map entry, it uses
			/// SCOPE when the setting is on and at most 8 parameters are needed (Ticks plus 7
			/// joints). Otherwise it uses periodic axis-parameter updates. It ends with a full
			/// SyncUpdate.
			/// </summary>
			private void InitCapture(Jalvador.CommunicationsLibrary.ICommunicationsContext context)
			{
				this.ResetCapture(context);

				var ctrl = this.Controller;

				try
				{
					// determine travelling directions
					if (this._jointMap != null)
					{
						if (this._jointMap.Any(jm => jm.IsValid))
						{
							this._kinematicGroups = Lib3D.Model.KinematicGroup.KinematicGroupBase.GetKinematicGroups(this._scene);

							string[] paramNames = this._Ticks.Concat(this._jointMap.Where(jm => jm != null && jm.IsValid).Select(jm => jm.ParamAndAxis)).Distinct().ToArray();
							this._useScope = Jalvador.PlugIns.Visualization3D.Properties.Settings.Default.UseScope && (paramNames.Length <= 8);

							if (this._useScope)
							{
								// A zero lock ID means another tool holds SCOPE. The
								// ArgumentException leads to a warning rather than an error report
								// below.
								_scopeLockId = Jalvador.SharedLibrary.ScopeLock.GetLock();
								if (_scopeLockId == 0)
								{
									throw new System.ArgumentException(Jalvador.SharedLibrary.Properties.Localizable.StrSCOPEFunctionalityIsAlreadyInUseByOtherTool);
								}

								// stop any running SCOPE command
								Jalvador.CommunicationsLibrary.CommandQueue queue = base.Controller.CommandQueue;
								// Stops any SCOPE command already running before reprogramming it.
								if (!Jalvador.CommunicationsLibrary.SCOPE.ExecuteOff(queue, context))
								{
									throw new System.ApplicationException(context.Error.ErrorString);
								}

								this._paramNames = paramNames;
								this._numScopeParams = this._paramNames.Length;

								//get the servo period
								this._servoPeriod = ctrl.SysVars.ServoPeriod;

								// determine capture parameters

								this._numSamplesScope = Jalvador.PlugIns.Visualization3D.Properties.Settings.Default.NumSamples;

								// Table entries needed for the capture. For example, 100 samples
								// and 4 parameters need 400 entries.
								int numEntries = this._numSamplesScope * this._numScopeParams;

								// When FIFO is requested but unsupported, the user sees a screen
								// message and capture falls back to the table.
								if( Jalvador.PlugIns.Visualization3D.Properties.Settings.Default.UseFIFO && !this._canUseFIFO)
								{
									this._control.Dispatcher.BeginInvoke((Action)(() => 
									{
										this._navigator.ShowScreenMessage(String.Format(Jalvador.PlugIns.Visualization3D.Properties.Localizable.StrFIFONotSupportedError, MinFwVerCanUseFIFO), 2);
									}));
								}
								this._useFIFO = this._canUseFIFO && Jalvador.PlugIns.Visualization3D.Properties.Settings.Default.UseFIFO;

								if (!this._useFIFO)
								{
									// The table range is either allocated automatically or the
									// configured start address is checked for availability;
									// failing either throws. FIFO capture needs no table range.
									if (Jalvador.PlugIns.Visualization3D.Properties.Settings.Default.AutoStartAddress)
									{
										this._startAddressScope = Jalvador.BaseLib.Singleton<Jalvador.SharedLibrary.TableRangeHeap>.Instance.ProtectOrGetStartIndexOfRange(numEntries, true);
										if (this._startAddressScope < 0)
										{
											throw new System.ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrUnableToAllocateTABLERangeForDataCapture_);
										}
									}
									else
									{
										this._startAddressScope = Jalvador.PlugIns.Visualization3D.Properties.Settings.Default.StartAddress;
										if (!Jalvador.BaseLib.Singleton<Jalvador.SharedLibrary.TableRangeHeap>.Instance.CheckIfAvailable(this._startAddressScope, numEntries, true))
										{
											this._startAddressScope = -1;
											throw new System.ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrInvalidOrOverlappingTABLERangeSelectedForDataCapture_);
										}
									}
								}
								var endAddressScope = this._startAddressScope + numEntries - 1;


								if (this._supports_SCOPE_DELAY)
								{
									// SCOPE_DELAY is set to 0 where the controller supports it.
									var infoSCOPE_DELAY = new SystemVariable.Info_t("SCOPE_DELAY") { value = "0" };
									if (!Jalvador.CommunicationsLibrary.SystemVariable.ExecuteSet(queue, infoSCOPE_DELAY, context))
									{
										throw new System.ApplicationException(context.Error.ErrorString);
									}
								}

								this._capturePeriod = Jalvador.PlugIns.Visualization3D.Properties.Settings.Default.CapturePeriod;

								// When automatic period is on and an estimate exists, the estimate
								// replaces the configured capture period.
								if (Jalvador.PlugIns.Visualization3D.Properties.Settings.Default.AutoPeriod)
								{
									var estimatePeriod = PageSettingsVisualization3D.EstimatedCapturePeriod;
									if (estimatePeriod.HasValue)
									{
										this._capturePeriod = (int)estimatePeriod.Value;

									}
								}

								// Capture period in servo periods, at least 1. For example, 2 ms
								// at servo period 500 gives 4.
								int nrOfBGPeriods = ms2Periods(this._capturePeriod);
								nrOfBGPeriods = Math.Max(nrOfBGPeriods, 1);

								// The FIFO variant names the FIFO, its size and the sample count;
								// the table variant gives the table range instead.
								Jalvador.CommunicationsLibrary.SCOPE.Info_t scopeInfo = _useFIFO ? new Jalvador.CommunicationsLibrary.SCOPE.Info_t(
									nrOfBGPeriods,
									Jalvador.PlugIns.Visualization3D.Properties.Settings.Default.FIFOName,
									Jalvador.PlugIns.Visualization3D.Properties.Settings.Default.FIFOSize,
									this._numSamplesScope,
									this._paramNames)
									:
									new Jalvador.CommunicationsLibrary.SCOPE.Info_t(nrOfBGPeriods, this._startAddressScope, endAddressScope, this._paramNames);

								if (!Jalvador.CommunicationsLibrary.SCOPE.ExecuteOn(queue, ref scopeInfo, context))
								{
									throw new System.ApplicationException(context.Error.ErrorString);
								}

								if(_useFIFO)
								{//this one is going to use FIFO to transfer scope data
									// For FIFO capture, a fetch transfer from the controller's
									// SCOPE FIFO streams into the memory pipe's sender. SyncUpdate
									// reads the receiver through _readerFIFO.
									this._capLockTextFileLoader = ctrl.OpenCapability(Jalvador.CommunicationsLibrary.CommunicationsCapability_t.text_file_loader, context);

									lock (_lockFIFO)
									{
										this._streamFIFO = new Jalvador.SharedLibrary.MemoryPipe(0x10000);
										this._readerFIFO = new StreamReader(this._streamFIFO.Receiver);
									}

									this._contextFIFO = new SimpleCommunicationsContext();
									this._eventFIFO = new System.Threading.ManualResetEvent(false);
									this._lastChunk = null;
									if (!ctrl.TextFileLoader(this._streamFIFO.Sender,
																				TextFileLoaderProtocol.transfer_mc_area.SCOPE_FIFO,
																				Jalvador.PlugIns.Visualization3D.Properties.Settings.Default.FIFOName,
																				TextFileLoaderProtocol.transfer_protocol.TEXT2, false, 0, false, false, 0,
																				TextFileLoaderProtocol.transfer_direction.FETCH,
																				this._supports_SCOPE_FIFO_ALLOWS_SEND_BACK_CHAR,
																				this._contextFIFO,
																				this._eventFIFO
											))
									{
										throw new System.ApplicationException(context.Error.ErrorString);
									}
								}

								// With auto re-arm the scope retriggers itself. Otherwise a single
								// trigger is sent here, and SyncUpdate triggers again whenever the
								// buffer fills.
								if (this._canAutoTrigger)
								{
									if (!Jalvador.CommunicationsLibrary.TRIGGER.ExecuteAutoReArm(queue, 1, context))
									{
										throw new System.ApplicationException(context.Error.ErrorString);
									}
								}
								else if (!Jalvador.CommunicationsLibrary.TRIGGER.Execute(queue, context))
								{
									throw new System.ApplicationException(context.Error.ErrorString);
								}

								// synchronize
								long ticksControl = 0;
								// Reads controller ticks right before the host clock, so the two
								// readings are close.
								if (!Jalvador.CommunicationsLibrary.TICKS.Execute(queue, out ticksControl, context))
								{
									throw new System.ApplicationException(context.Error.ErrorString);
								}
								long ticksHost = this._stopwatch.ElapsedMilliseconds;

								this._timeDiff = ticksHost + ticksControl;
							}
							else
							{
								// Without SCOPE, the joint map's parameter names are registered
								// for periodic fetching. Each mapped axis gets an update lock and
								// a periodic updater is started; OnAxisParamsUpdated then moves
								// the joints.
								this._paramNames = this._jointMap.Where(jm => jm != null && jm.IsValid).Select(jm => jm.ParamName).Distinct().ToArray();

								var axisParams = ctrl.AxisParams;
								lock (axisParams.SyncRoot)
								{
									axisParams.AddParameters(this._paramNames);
									axisParams.ParamsUpdated -= OnAxisParamsUpdated;
									axisParams.ParamsUpdated += OnAxisParamsUpdated;

									this._axesToFetch = this._jointMap.Where(jm => jm != null && jm.IsValid).Select(jm => jm.Axis).Distinct().ToArray();
									this._axisLocks = this._axesToFetch.Select(ai => ((IPeriodicUpdate)ctrl.Axes[ai]).GetUpdateLock()).ToArray();
									this._updaterLock = ctrl.PeriodicUpdater.StartUpdate(50);
								}
							}

							SyncUpdate(context, true);
						}
					}
				}
				catch (ArgumentException ex)
				{
					this.ReleaseScopeLock();
					this._control.Dispatcher.BeginInvoke((Action)(() => { MPErrorReport.DisplayWarning(Window.GetWindow(this._control), Properties.Localizable.StrVisualization3D, ex); }));

					this.IsAnimating = false;
				}
				catch (Exception ex)
				{
					this.ReleaseScopeLock();
					this._control.Dispatcher.BeginInvoke((Action)(() => { MPErrorReport.ReportError(Window.GetWindow(this._control), Properties.Localizable.StrVisualization3D, ex); }));

					this.IsAnimating = false;
				}
			}

			/// <summary>
			/// Undoes every capture resource that was acquired: the table range (only if the heap
			/// says it should go), the scope lock and SCOPE command, the queued samples and timing,
			/// registered parameters, axis and updater locks, the FIFO transfer and reader, and the
			/// loader capability. Each step checks its own field, so calling it with nothing
			/// started does nothing.
			/// </summary>
			private void ResetCapture(Jalvador.CommunicationsLibrary.ICommunicationsContext context)
			{
				if (this._useScope)
				{
					if (this._startAddressScope >= 0)
					{
						if (Jalvador.BaseLib.Singleton<Jalvador.SharedLibrary.TableRangeHeap>.Instance.CheckShouldBeRemoved(
							this._startAddressScope, this._startAddressScope + this._numSamplesScope * this._numScopeParams - 1,
							true)
							)
						{
							Jalvador.BaseLib.Singleton<Jalvador.SharedLibrary.TableRangeHeap>.Instance.RemoveRange(
								this._startAddressScope, this._startAddressScope + this._numSamplesScope * this._numScopeParams - 1);
						}
						this._startAddressScope = -1;
					}

					if (this._scopeLockId != 0)
					{
						this.ReleaseScopeLock();

						if (!Jalvador.CommunicationsLibrary.SCOPE.ExecuteOff(Jalvador.SharedLibrary.MPSingletons.CommandQueue, context))
						{
							Logger.LogMessage(LogMessageType.Error, Properties.Localizable.StrFailedToStopScopeOperation );
						}
					}
				}

				lock (this._lockPositionQueue)
				{
					this._timeDiff = 0L;
					this._localBufferSize = _localBufferStep;
					this._lastScopePos = -1;
					this._lastScopeCycleCount = -1;
					this._positionQueue.Clear();
				}

				if (this._paramNames != null)
				{
					var axisParams = Controller.AxisParams;
					axisParams.RemoveParameters(this._paramNames);
					axisParams.ParamsUpdated -= OnAxisParamsUpdated;
					this._paramNames = null;
				}

				if (this._axisLocks != null)
				{
					foreach (var lck in this._axisLocks)
					{
						lck.Dispose();
					}
					this._axisLocks = null;
				}

				if (this._updaterLock != null)
				{
					this._updaterLock.Dispose();
					this._updaterLock = null;
				}

				if (this._contextFIFO != null && this._eventFIFO != null)
				{
					Controller.AbortTextFileLoader();
					this._contextFIFO = null;
					this._eventFIFO = null;
					
					lock(this._lockFIFO)
					{
						if( this._readerFIFO != null)
						{ 
							this._readerFIFO.Dispose();
							this._readerFIFO = null;
						}
						if (this._streamFIFO != null)
						{
							this._streamFIFO = null;
						}
					}
				}

				if( this._capLockTextFileLoader != null)
				{
					this._capLockTextFileLoader.Dispose();
					this._capLockTextFileLoader = null;
				}
			}
			/// <summary>
			/// Zero means no lock is held, so releasing twice has no effect.
			/// </summary>
			private void ReleaseScopeLock()
			{
				if( this._scopeLockId != 0)
				{
					Jalvador.SharedLibrary.ScopeLock.ReleaseLock(this._scopeLockId);
					this._scopeLockId = 0;
				}
			}

			/// <summary>
			/// Moves each valid joint to the fetched parameter value times Scale plus Offset. For
			/// example, value 90 with scale 0.01745 and offset 0 gives about 1.571. A value that
			/// does not parse ends the whole update without a redraw.
			/// </summary>
			private void OnAxisParamsUpdated(object o, EventArgs e)
			{
				var axisParams = Controller.AxisParams;

				bool needsUpdate = false;

				if (this._jointMap != null)
				{
					foreach (var jm in this._jointMap)
					{
						if (jm.IsValid)
						{
							var pi = axisParams.GetParamInfo(jm.ParamName, jm.Axis);
							if (pi != null)
							{
								double value;
								if (!Double.TryParse(pi.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
								{
									return;
								}
								float newPos = (float)(value * jm.Scale + jm.Offset);

								jm.Joint.MoveTo(newPos);
								needsUpdate = true;
							}
						}
					}
				}

				if (needsUpdate)
				{
					this.Update3DView();
				}
			}

			/// <summary>
			/// Called once per WPF frame. SyncUpdate is queued only when the helper is idle, so at
			/// most one sync is pending and a slow link drops frames rather than piling up work.
			/// </summary>
			private void CompositionTarget_Rendering(object sender, EventArgs e)
			{
				if (!this.IsAnimating)
					return;

				if (!this._actionHelper.IsBusy)
				{
					this._actionHelper.AddAction(new AsyncActionHelper.CancelableAction<bool>(this.SyncUpdate), false , _syncPriority);
				}
			}

			/// <summary>
			/// Collects new samples (parsing FIFO text or fetching table ranges), then picks the
			/// queued sample that matches the host clock and moves the joints to it.
			/// </summary>
			private void SyncUpdate(Jalvador.CommunicationsLibrary.ICommunicationsContext context, bool fullUpdate)
			{
				//don't continue if no longer animating
				if (!IsAnimating)
				{
					return;
				}

				// determine latest position cycle
				if (this._useScope)
				{
					// scope
					int scopePos;
					int scopeCycleCount;

					if (this._scopeLockId == 0)
					{
						return;
					}

					if (this._useFIFO)
					{
						lock(this._lockFIFO)
						{
							if (this._readerFIFO != null)
							{
								// try to fetch all the data from the pipe.
								string readAllChars = this._readerFIFO.ReadToEnd();
								this._lastChunk += readAllChars;
							}
						}	
						

						// FIFO text has one sample per '\r'. Anything up to and including a '\n'
						// in a piece is dropped, fields are comma-separated, and only lines with
						// exactly one field per parameter are queued. The last, possibly partial,
						// piece carries over. For example, "\n10,1.5,2.0\r\n11,1.6" with three
						// parameters queues the first line and keeps "\n11,1.6".
						if ( !string.IsNullOrWhiteSpace(this._lastChunk)){
							var oblectes = this._lastChunk.Split('\r');
							var chunkCorrected = oblectes[oblectes.Length-1];
							int scopeParamCount = this._paramNames.Length;
							for (int a = 0; a < oblectes.Length - 1; a++)
							{
								string cycleStr = oblectes[a];

								var idxDot = cycleStr.IndexOf('\n');

								if (idxDot >= 0)
									cycleStr = cycleStr.Substring(idxDot + 1);

								var cycplet = cycleStr.Split(',');

								if (cycplet.Length == scopeParamCount)
								{
									// convert cycplet to positions
									bool allOk = true;
									double[] cycletPos = new double[scopeParamCount];
									for (int i = 0; i < scopeParamCount; i++)
									{
										double position;

										if (!Double.TryParse(cycplet[i], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out position))
										{
											allOk = false;
											break;
										}

										cycletPos[i] = position;
									}

									if (allOk)
									{
										lock (this._lockPositionQueue)
										{
											this._positionQueue.Enqueue(cycletPos);
										}
									}
								}
								_lastChunk = chunkCorrected;
							}
						}

					}
					else
					{
						// first, figure out axis position and cycle number

						var cmdQueue = Controller.CommandQueue;

						if (!Jalvador.CommunicationsLibrary.SystemVariable.ExecuteGet(this.Controller.CommandQueue, this._infos, null, 0, context))
						{
							return;
						}

						if (this._infoSCOPE_POS.value == null || !int.TryParse(this._infoSCOPE_POS.value, NumberStyles.Float, CultureInfo.InvariantCulture, out scopePos))
						{
							return;
						}
						if (this._infoSCOPE_CYCLE_COUNT.value == null || !int.TryParse(this._infoSCOPE_CYCLE_COUNT.value, NumberStyles.Float, CultureInfo.InvariantCulture, out scopeCycleCount))
						{
							return;
						}

						// fetch data as neccessary 

						int nSamples = this._numSamplesScope;

						// Compares the controller's position and cycle with the last read. For
						// example, with 100 samples and last read cycle 3 at position 40: cycle 3
						// at 70 fetches 40 to 70; cycle 4 at 10 fetches 40 to 100 then 0 to 10;
						// cycle 6 fetches only 0 to position; cycle 4 at 100 counts as cycle 3
						// full.
						if (scopeCycleCount == this._lastScopeCycleCount + 1 && scopePos == nSamples)
						{
							// a full buffer reported with an advanced cycle count is treated as the previous cycle
							scopeCycleCount = this._lastScopeCycleCount;
						}

						if (scopeCycleCount > this._lastScopeCycleCount + 1)
						{
							// too old cycles
							if (scopePos > 0)
							{
								this.FetchRange(0, scopePos, context);
							}
						}
						else if (scopeCycleCount == this._lastScopeCycleCount + 1)
						{
							// 1 cycle missing
							if (this._lastScopePos < nSamples)
							{
								this.FetchRange(this._lastScopePos, nSamples, context);
							}
							if (scopePos > 0)
							{
								this.FetchRange(0, scopePos, context);
							}
						}
						else if (scopeCycleCount == this._lastScopeCycleCount)
						{
							// update
							if (scopePos > this._lastScopePos)
							{
								this.FetchRange(this._lastScopePos, scopePos, context);
							}
							// A full buffer without auto re-arm needs a new trigger to keep
							// capturing.
							if (scopePos == nSamples)
							{
								if (!this._canAutoTrigger)
								{
									if (!Jalvador.CommunicationsLibrary.TRIGGER.Execute(cmdQueue, context))
									{
										Logger.LogMessage(LogMessageType.Error, Properties.Localizable.StrFailedToTriggerScope);
									}
								}
							}
						}

						this._lastScopePos = scopePos;
						this._lastScopeCycleCount = scopeCycleCount;
					}
					// figure out joint positions
					double[] cycletPosition = null;

					long actualTicks ;
					// Samples are timed by their Ticks value converted to milliseconds. Playback
					// stops while the head sample is still ahead of _timeDiff. A single remaining
					// sample is used and the delay grows by 4 capture periods, up to 16 samples. A
					// sample within one capture period is used; older ones are discarded. For
					// example, at 2 ms the first growth adds 8 ms.
					lock (this._lockPositionQueue)
					{
						actualTicks = this._stopwatch.ElapsedMilliseconds;
						if (this._positionQueue.Count == 0)
						{
							return;
						}
						while (this._positionQueue.Count > 0)
						{
							// advance local time by the proper time slots, apply movement up to this point
							cycletPosition = this._positionQueue.Peek();
							long positionTime = this.periods2ms((long)cycletPosition[0]);

							long scopeTicksInHostTime = actualTicks + positionTime;
							if (scopeTicksInHostTime < this._timeDiff)
							{
								return;
							}
							if (this._positionQueue.Count == 1)
							{
								if (this._localBufferSize < _maxLocalBufferSize)
								{
									this._timeDiff = this._timeDiff + _localBufferStep * this._capturePeriod;
									this._localBufferSize += _localBufferStep;
								}
								break;
							}
							if (scopeTicksInHostTime < this._timeDiff + this._capturePeriod)
							{
								break;
							}
							this._positionQueue.Dequeue();
						}

						// Removes the chosen sample, which the loop only peeked at.
						this._positionQueue.Dequeue();
						if (cycletPosition == null)
						{
							return;
						}
					}
					
					if (this._jointMap != null)
					{
						// Locking the kinematic groups batches all joint moves of this sample into
						// one group update.
						using (new KinematicGroupBase.LockMultipleKinematicGroupUpdateHelper(this._kinematicGroups))
						{
							foreach (var jm in this._jointMap)
							{
								if (jm.TrackMovement && jm.IsValid)
								{
									// Index 0 of _paramNames is Ticks, so joint values start at
									// index 1.
									int posIndex = Array.IndexOf(this._paramNames, jm.ParamAndAxis);

									if (posIndex >= 0)
									{
										jm.Joint.MoveTo((float)(cycletPosition[posIndex] * jm.Scale + jm.Offset));
									}
								}
							}
						}
					}

					this.Update3DView();
				}
			}

			private void Update3DView()
			{
				this._control.__D3DControl.Update3DView();
			}

			/// <summary>
			/// Splits the half-open range [startPos, endPos) into requests of at most 4 samples.
			/// For example, 0 to 10 fetches 0 to 4, 4 to 8 and 8 to 10.
			/// </summary>
			private void FetchRange(int startPos, int endPos, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
			{
				while (startPos < endPos)
				{
					//get at most MAXCHUNKSIZE entries at once
					int chunk = Math.Min(endPos - startPos, MAXCHUNKSIZE);
					this.FetchChunk(startPos, startPos + chunk, context);
					//advance
					startPos += chunk;
				}
			}

			const int MAXCHUNKSIZE = 4;
			private int _numScopeParams;
			private Jalvador.CommunicationsLibrary.TABLEVALUES.RangeNullableDouble_t[] _rangesToFetch;
			private Nullable<double>[] _buffer;
			/// <summary>
			/// In the table, each parameter occupies _numSamplesScope consecutive entries. For
			/// example, start 1000, 100 samples and positions 40 to 44 read parameter 1 from 1140
			/// to 1143 into buffer slots 4 to 7. The reusable arrays only grow. After one request
			/// the values are regrouped into per-sample arrays; a failed request queues nothing.
			/// </summary>
			private void FetchChunk(int startPos, int endPos, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
			{
				int count = endPos - startPos;

				//pave old entries for this iteration, only create new entries as necessary
				if (this._rangesToFetch == null || this._rangesToFetch.Length < _numScopeParams)
				{
					Array.Resize<Jalvador.CommunicationsLibrary.TABLEVALUES.RangeNullableDouble_t>(ref this._rangesToFetch, _numScopeParams);
				}
				if (this._buffer == null || this._buffer.Length < _numScopeParams * count)
				{
					Array.Resize<Nullable<double>>(ref this._buffer, _numScopeParams * count);
				}

				for (int i = 0; i < _numScopeParams; i++)
				{
					int startIndex = this._startAddressScope + i * this._numSamplesScope + startPos;
					int endIndex = startIndex + count - 1;

					this._rangesToFetch[i] = new Jalvador.CommunicationsLibrary.TABLEVALUES.RangeNullableDouble_t(startIndex, endIndex, this._buffer, i * count);
				}
				var cmdQueue = Controller.CommandQueue;
				// request data in one chunk
				if (!Jalvador.CommunicationsLibrary.TABLEVALUES.Execute(cmdQueue, this._rangesToFetch, context))
				{
					return;
				}

				lock (this._lockPositionQueue)
				{
					for (int i = 0; i < count; i++)
					{
						double[] cycletPosition = new double[_numScopeParams];
						// add all scope params to cycletPosition
						for (int a = 0; a < this._numScopeParams; a++)
						{
							var value = this._buffer[i + a * count];
							cycletPosition[a] = value.Value;
						}
						this._positionQueue.Enqueue(cycletPosition);
					}
				}
			}


			#endregion

			#region Page Properties

			/// <summary>
			/// Opens this tool's page in the host settings window.
			/// </summary>
			internal void ChangeSettings()
			{
				MPSingletons.MainWindow.DisplaySettingsPage<PageSettingsVisualization3D>();
			}
			#endregion Page Properties

			#region Navigation mode
			/// <summary>
			/// While a modal operation runs, animation is forced on; the previous state is restored
			/// afterwards.
			/// </summary>
			protected override void OnEnableAfterModal()
			{
				base.OnEnableAfterModal();
				this._wasAnimating = this._isAnimating;
				this.IsAnimating = true;
			}

			bool _wasAnimating ;

			protected override void OnRestoreFromEnableAfterModal()
			{
				base.OnRestoreFromEnableAfterModal();
				this.IsAnimating = this._wasAnimating;
			}
			#endregion
			/// <summary>
			/// Kinematic groups found in the scene at capture start, locked together while a sample
			/// is applied.
			/// </summary>
			private IEnumerable<KinematicGroupBase> _kinematicGroups;
			#region Scope configuration
			private readonly bool _canAutoTrigger;
			private string[] _paramNames;
			private int[] _axesToFetch;
			private IDisposable[] _axisLocks;
			private System.IDisposable _updaterLock;
			/// <summary>
			/// Current playback delay in samples: 4 after a reset, growing in steps of 4 up to 16
			/// whenever the queue runs dry.
			/// </summary>
			private int _localBufferSize;
			private const int _localBufferStep = 4;
			private const int _maxLocalBufferSize = 16;
			#endregion

			/// <summary>
			/// Variables read together in one request by the table capture path; _infos lists the
			/// cycle count first, then the position.
			/// </summary>
			private SystemVariable.Info_t _infoSCOPE_POS;
			private SystemVariable.Info_t _infoSCOPE_CYCLE_COUNT;
			private SystemVariable.Info_t[] _infos;
			/// <summary>
			/// Loader capability held for the duration of a FIFO transfer and disposed by
			/// ResetCapture.
			/// </summary>
			private System.IDisposable _capLockTextFileLoader = null;
			private bool _supports_SCOPE_DELAY;

			private bool _supports_SCOPE_FIFO_ALLOWS_SEND_BACK_CHAR;

			/// <summary>
			/// figures out if FIFO can be used according to version and firmware.
			/// </summary>
			private bool _canUseFIFO;

			/// <summary>
			/// try to use FIFO or not.
			/// </summary>
			private bool _useFIFO;

			/// <summary>
			/// try to use scope. if not => use get table
			/// </summary>
			private bool _useScope;

			/// <summary>
			/// used to receive data from motion controller.
			/// </summary>
			private Jalvador.SharedLibrary.MemoryPipe _streamFIFO;

			/// <summary>
			/// Streamreader to stored char from MemoryPipe
			/// </summary>
			private StreamReader _readerFIFO;

			/// <summary>
			/// communication event,  signaled when downloading from FIFO. Must wait until it signals before restarting new fetch request.
			/// </summary>
			private System.Threading.ManualResetEvent _eventFIFO;

			/// <summary>
			/// Fetch content of fifo from motion controller
			/// </summary>
			private SimpleCommunicationsContext _contextFIFO;

			/// <summary>
			/// Last chunk if this doesn't contain a \n \r -- send to next iteration
			/// </summary>
			private string _lastChunk;
		}
	}
}
