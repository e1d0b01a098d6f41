/*
 * Runs an editing mode in the 3D view where the user builds and changes a robot's joint tree and
 * kinematic groups on the CAD robot visual. Start walks the render scene, wraps each joint render
 * target in a JointModifier, detaches the original joint visuals and records part visibility.
 * While the mode runs, commands bound on Visualization3DToolControl go through Cmd_Execute and
 * Cmd_CanExecute to the RoboEdit found on the mode stack. Pick and edit sub-modes are bracketed by
 * OnSubModeStart and OnSubModeEnd, which zero joint movement and then restore it. End either
 * restores the saved visuals, part associations, visibility and cube map on cancel, or applies the
 * modifiers to the model, disposes orphaned original joints and copies the environment map next to
 * the model file.
 */
using SharpDX;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Model.KinematicGroup;
using Jalvador.Lib3D.Render;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.MPMessageBox;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
	/// <summary>
	/// Mode that hosts object pickers
	/// </summary>
#pragma warning disable 0669
	// ReSharper disable once RedundantExtendsListEntry
	internal class RoboEdit : ViewModeBase<ViewNavigator3D>, ICadRoboEditContext
	{
		/// <summary>
		/// Setting a different value notifies listeners and pushes the map to the engine; setting
		/// the current value does nothing.
		/// </summary>
		public bool UseEnvironmentMap
		{
			get { return _useEnvironmentMap; }
			set
			{
				if (_useEnvironmentMap != value)
				{
					_useEnvironmentMap = value;
					NotifyPropertyChanged(nameof(UseEnvironmentMap));
					UpdateCubeMapInEngine();

				}
			}
		}

		/// <summary>
		/// EnvironmentMapName is derived from this path, so it is notified here as well.
		/// </summary>
		public string EnvironmentMap
		{
			get { return _environmentMap; }
			set
			{
				if (_environmentMap != value)
				{
					_environmentMap = value;
					NotifyPropertyChanged(nameof(EnvironmentMap));
					NotifyPropertyChanged(nameof(EnvironmentMapName));
					UpdateCubeMapInEngine();
				}
			}
		}

		public string EnvironmentMapName
		{
			get
			{
				// Returns only the file part, so "maps\sky.png" shows as "sky.png"; a null path
				// gives null.
				return Path.GetFileName(_environmentMap);
			}
		}

		/// <summary>
		/// Nothing happens while the engine is null. When the map is switched off the engine gets
		/// null, but _environmentMap keeps its path so switching it back on restores the same
		/// image.
		/// </summary>
		private void UpdateCubeMapInEngine()
		{
			var engine = _owner.ToolInstance.Engine;
			if (engine != null)
			{
				if (_useEnvironmentMap)
					engine.CubeMap = _environmentMap;
				else
					engine.CubeMap = null;
			}
		}

		/// <summary>
		/// Lets the user pick an image file. Cancelling the dialog changes nothing.
		/// </summary>
		public void SelectEnvironmentImage()
		{
			var dlg = new FileOpenDialog("EVN_IMG")
			{
				Filter = "Image files|*.png;*.jpg;*.bmp",
				Title = Properties.Localizable.StrSelectEnvironmentMapImage,
				DefaultExt = "png",
				FileName = EnvironmentMap,
				Multiselect = false
			};
			// ShowDialog returns a nullable bool, so both null and false count as cancel.
			if (dlg.ShowDialog(_panel) == true)
			{
				// The path is set before the flag. If the map is already on, the EnvironmentMap
				// setter pushes the new image; if it is off, the UseEnvironmentMap setter turns it
				// on and pushes it.
				EnvironmentMap = dlg.FileName;
				UseEnvironmentMap = true;
			}
		}

		static readonly Type MyType = typeof(RoboEdit);
		/// <summary>
		/// The owner's label manager as it was before Start replaced it with _labelDisplay; End
		/// puts it back.
		/// </summary>
		IJointDisplay _originalLabelManager;
		Visualization3DToolControl _owner;
		/// <summary>
		/// Model parts found by Start, each tied to its parent visual; on cancel End re-associates
		/// them to their original parent.
		/// </summary>
		List<JointModifier.Assoc> _allAssociations = new List<JointModifier.Assoc>();
		/// <summary>
		/// Visibility of every part as it was at Start, which End writes back on cancel.
		/// </summary>
		List<Tuple<JointModifier.Assoc, bool>> _visibilityMemo;
		RoboEditPanel _panel;
		ObservableCollectionEx<IKinematicGroupModifier> _allKinematicGroupModifiers = new ObservableCollectionEx<IKinematicGroupModifier>();
		long _visibilityMask;
		// ReSharper restore BitwiseOperatorOnEnumWithoutFlags
		RoboEditJointDisplay _labelDisplay;
		PickPartInfo _defaultMode;
		RoboEditorNode _dataNode;
		/// <summary>
		/// Each original joint render target with its parent visual, detached in Start. On cancel
		/// they are reattached; on apply, orphaned ones are disposed.
		/// </summary>
		List<ParentChild<IRenderTarget, IRenderTarget>> _originalJointVisuals = new List<ParentChild<IRenderTarget, IRenderTarget>>();
		/// <summary>
		/// Kinematic groups referenced by the original joints, each listed only once.
		/// </summary>
		List<IKinematicGroup> _originalKinematicGroups = new List<IKinematicGroup>();
		const int hitArea = 10;

		/// <summary>
		/// Finds the render target whose DataOrigin is a CadRobo and throws ApplicationException if
		/// there is none. The environment map settings are loaded from that model, and the original
		/// path is kept so a cancel can restore it.
		/// </summary>
		public RoboEdit(Visualization3DToolControl owner, MouseButton defaultTrackBtn, long visibilityMask) : base(owner.Navigator, (ComponentResourceKey)null, defaultTrackBtn)
		{
			_owner = owner;
			AllJoints = new ObservableCollectionEx<JointModifier>();
			// The handler hooks each added joint and unhooks each removed one, so every entry in
			// AllJoints has a label and the selection handler attached.
			AllJoints.CollectionChanging += OnJointCollectionChanging;

			_panel = new RoboEditPanel(this);

			_visibilityMask = visibilityMask;

			EndOnCompletion = true;

			EngineBase.TraverseNode(owner.Navigator.Engine.RenderScene, (p, c) =>
			{
				if (c.DataOrigin is CadRobo)
				{
					CadRoboVisual = c;
					return false;
				}
				return true;
			});
			if (CadRoboVisual == null)
				throw new ApplicationException(Properties.Localizable.StrCannotFindCadRoboVisualizationNode);

			CadRobo cad = CadRoboVisual?.DataOrigin as CadRobo;
			if (cad != null)
			{
				_environmentMapOriginal = _environmentMap = cad.EnvironmentMap;
				// The map counts as on whenever the model holds any non-null path.
				_useEnvironmentMap = _environmentMap != null;
				NotifyPropertyChanged(nameof(UseEnvironmentMap));
				NotifyPropertyChanged(nameof(EnvironmentMap));
				NotifyPropertyChanged(nameof(EnvironmentMapName));
			}

			LMBHint = string.Empty;

			_labelDisplay = new RoboEditJointDisplay(this);
			CancelKey = Key.None;
		}

		/// <summary>
		/// The PickPartInfo mode is created on the first call and reused on later ones. It is
		/// flagged ExclusiveTask, which is the flag OnSubModeStart checks before collapsing the
		/// panel.
		/// </summary>
		void StartDefaultMode()
		{
			if (_defaultMode == null)
			{
				_defaultMode = new PickPartInfo(Navigator, MouseButton.Left, this);
				_defaultMode.Behaviour = ViewModeBehaviour.ExclusiveTask;
			}

			_nav.ModeManager.StartMode(_defaultMode, MouseButton.Left);
		}

		/// <summary>
		/// Walks every item in the changed range. An Add gets the selection handler and a new
		/// label; any other action removes both. Any change sets _dataModified, which is why Start
		/// and End reset that flag after their own Clear and Add calls.
		/// </summary>
		void OnJointCollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
		{
			var c = (ObservableCollectionEx<JointModifier>) sender;
			for (int i = 0; i < args.Count; ++i)
			{
				if (args.Action == NotifyCollectionChangingAction.Add)
				{
					var newItem = c[args.StartIndex + i];
					newItem.PropertyChanged += OnJointPropertyChanged;
					_labelDisplay.AddLabel(new RoboEditJointLabel(newItem));
				}
				else
				{
					var removedItem = c[args.StartIndex + i];
					removedItem.PropertyChanged -= OnJointPropertyChanged;
					_labelDisplay.RemoveLabelFor(removedItem);
				}
			}

			_dataModified = true;
		}

		/// <summary>
		/// Keeps selection single. When one joint becomes selected, every other joint is
		/// deselected. Those deselections fire this handler again, but it ignores them because
		/// IsSelected is false. Deselecting a joint leaves nothing selected.
		/// </summary>
		void OnJointPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsSelected")
			{
				var jm = sender as JointModifier;
				if (jm != null && jm.IsSelected)
				{
					foreach (var p in AllJoints)
						p.IsSelected = p == jm;
				}
			}
		}

		/// <summary>
		/// JointModifier collection bound to the panel. Its CollectionChanging event drives the
		/// labels and the modified flag.
		/// </summary>
		public ObservableCollectionEx<JointModifier> AllJoints { get; private set; }

		public IEnumerable<JointModifier.Assoc> AllParts
		{
			get { return _allAssociations; }
		}

		public IEnumerable<IKinematicGroupModifier> AllKinematicGroups
		{
			get { return _allKinematicGroupModifiers; }
		}

		public IRenderTarget CadRoboVisual { get; private set; }

		/// <summary>
		/// The mode itself, exposed to sub-modes through ICadRoboEditContext.
		/// </summary>
		public IViewMode Mode
		{
			get { return this;}
		}

		public ISpatialObject DataObject
		{
			get {
				return _dataNode;
			}
		}

		/// <summary>
		/// Collapses the panel only for sub-modes flagged ExclusiveTask, then zeroes all joint
		/// movement. It must be paired with OnSubModeEnd, which undoes both.
		/// </summary>
		public void OnSubModeStart(IViewMode subMode)
		{
			if (_panel != null && subMode.Behaviour.HasFlag(ViewModeBehaviour.ExclusiveTask))
				_panel.IsExpanded = false;
			ResetAllJointMovement();
		}

		public void OnSubModeEnd(IViewMode subMode)
		{
			if (_panel != null)
				_panel.IsExpanded = true;
			RevertAllJointMovement();
		}

		void ResetAllJointMovement()
		{
			// When there are any kinematic groups, their edited objects are locked together so
			// group updates are held back while joints are zeroed. The lock lasts until
			// RevertAllJointMovement disposes it.
			var kgs = _allKinematicGroupModifiers.Count > 0 ? AllKinematicGroups.Select(kgm => kgm.Edited as KinematicGroupBase).ToArray() : null;
			if (kgs == null || kgs.Length == 0)
				_kinematicGroupsLock = null;
			else
				_kinematicGroupsLock = new KinematicGroupBase.LockMultipleKinematicGroupUpdateHelper(kgs);

			var allJoints = AllJoints;
			// Saves each joint's zero position and movement, then sets them to "0" and 0, so the
			// sub-mode works on the rest pose.
			_jointOffsetMemo = new JointOffsetMemo[allJoints.Count];
			for (int i = 0; i < allJoints.Count; ++i)
			{
				var j = allJoints[i];
				_jointOffsetMemo[i] = new JointOffsetMemo(j);
				j.ZeroPos = "0";
				j.Movement = 0;
			}
		}

		/// <summary>
		/// Both fields are cleared before the old values are used, so a second call finds nothing
		/// to restore or dispose.
		/// </summary>
		void RevertAllJointMovement()
		{
			JointOffsetMemo[] jp = _jointOffsetMemo;
			_jointOffsetMemo = null;
			if (jp != null)
			{
				foreach (var j in jp)
					j.Restore();
			}

			var tmp = _kinematicGroupsLock;
			_kinematicGroupsLock = null;
			tmp?.Dispose();
		}

		JointOffsetMemo[] _jointOffsetMemo;
		IDisposable _kinematicGroupsLock;
		bool _useEnvironmentMap;
		string _environmentMap;
		string _environmentMapOriginal;

		/// <summary>
		/// Snapshot of one joint's zero position and movement, taken by ResetAllJointMovement.
		/// </summary>
		struct JointOffsetMemo
		{
			private JointModifier _joint;
			private string _zeroOffset;
			private float _offset;
			

			public JointOffsetMemo(JointModifier joint)
			{
				_joint = joint;
				_zeroOffset = joint?.ZeroPos;
				// A null joint records a movement of 0, and its Restore does nothing.
				_offset = joint?.Movement ?? 0;
			}

			public void Restore()
			{
				if (_joint != null)
				{
					_joint.ZeroPos = _zeroOffset;
					_joint.Movement = _offset;
					_joint = null;
				}
			}
		}

		JointModifier.Assoc _selectedPart;
		/// <summary>
		/// Bit 8 of CustomState marks the selected part: it is cleared on the old part and set on
		/// the new one. Start and End clear bit 8 across the scene.
		/// </summary>
		public JointModifier.Assoc SelectedPart
		{
			get { return _selectedPart; }
			set
			{
				if (_selectedPart != value)
				{
					if (_selectedPart != null)
						_selectedPart.CustomState &= ~8L;
					_selectedPart = value;
					if (_selectedPart != null)
						_selectedPart.CustomState |= 8L;
					NotifyPropertyChanged("SelectedPart");
				}
			}
		}

		string _suggestedModifier;
		/// <summary>
		/// Only the joint name is kept, so the suggestion still resolves after a joint object is
		/// replaced.
		/// </summary>
		public void SetSuggestedJointModifier(JointModifier jm)
		{
			_suggestedModifier = jm == null ? null : jm.JointName;
		}

		/// <summary>
		/// Finds the first joint whose name matches by ordinal comparison. Returns null when no
		/// name is stored or no joint matches.
		/// </summary>
		public JointModifier GetSuggestedJointModifier()
		{
			if (!string.IsNullOrEmpty(_suggestedModifier))
				return AllJoints.FirstOrDefault(x => string.CompareOrdinal(x.JointName, _suggestedModifier) == 0);
			return null;
		}

		private class PVD
		{
			public ISpatialObject _data;
			public IRenderTarget _visual;
			public IRenderTarget _parentVisual;

			public PVD(IRenderTarget parentVisual, IRenderTarget visual, ISpatialObject data)
			{
				_data = data;
				_visual = visual;
				_parentVisual = parentVisual;
			}
		}

		#region Command Handlers

		// ReSharper disable InconsistentNaming

		public static RoutedUICommand Cmd_RemoveJoint = new RoutedUICommand(Jalvador.PlugIns.Visualization3D.Properties.Localizable.CmdRemoveJoint, "Cmd_RemoveJoint", MyType);
		public static RoutedUICommand Cmd_RemoveKinematicGroup = new RoutedUICommand(Jalvador.PlugIns.Visualization3D.Properties.Localizable.StrRemoveKinematicGroup, "Cmd_RemoveKinematicGroup", MyType);
		public static RoutedUICommand Cmd_EditKinematicGroup = new RoutedUICommand(Jalvador.PlugIns.Visualization3D.Properties.Localizable.StrEditKinematicGroup, "Cmd_EditKinematicGroup", MyType);

		public static RoutedUICommand Cmd_ShowHideJoint = new RoutedUICommand(Jalvador.PlugIns.Visualization3D.Properties.Localizable.CmdShowHideJoint, "Cmd_ShowHideJoint", MyType);
		public static RoutedUICommand Cmd_AddJoint = new RoutedUICommand(Jalvador.PlugIns.Visualization3D.Properties.Localizable.CmdAddJoint, "Cmd_AddJoint", MyType);
		public static RoutedUICommand Cmd_AddDelta3AxisRobot = new RoutedUICommand(Jalvador.PlugIns.Visualization3D.Properties.Localizable.StrAdd3AxisDeltaRobot, "Cmd_AddDelta3AxisRobot", MyType);
		public static RoutedUICommand Cmd_AddParallelRobot = new RoutedUICommand("Add parallel robot", "Cmd_AddParallelRobot", MyType);
		public static RoutedUICommand Cmd_AddCardanShaft = new RoutedUICommand(Jalvador.PlugIns.Visualization3D.Properties.Localizable.StrAddCardanShaft, "Cmd_AddCardanShaft", MyType);
		public static RoutedUICommand Cmd_AddUniversalJoint = new RoutedUICommand(Jalvador.PlugIns.Visualization3D.Properties.Localizable.StrAddUniversalJoint, "Cmd_AddUniversalJoint", MyType);

		// ReSharper restore InconsistentNaming
		#endregion

		delegate bool ExecuteForDelegate<TModifier>(TModifier j, RoboEdit This) where TModifier : class;

		/// <summary>
		/// Enables the command only if the sender is a Visualization3DToolControl, a RoboEdit is on
		/// its mode stack and the handler agrees. A parameter of another type reaches the handler
		/// as null.
		/// </summary>
		static void Cmd_CanExecute<TModifier>(object sender, CanExecuteRoutedEventArgs e, ExecuteForDelegate<TModifier> handler) where TModifier : class
		{
			var c = sender as Visualization3DToolControl;
			if (c == null)
			{
				e.CanExecute = false;
				return;
			}

			RoboEdit ctx = c.Navigator?.ModeManager.GetStackMode<RoboEdit>();
			e.CanExecute = ctx != null && handler((e.Parameter as TModifier) , ctx);
		}

		/// <summary>
		/// Only JointModifier has a fallback to the current selection. Any other type gets null
		/// here, so kinematic-group commands act only on an explicit parameter.
		/// </summary>
		TModifier Selected<TModifier>() where TModifier : class
		{
			if (typeof(TModifier) == typeof(JointModifier))
				return SelectedJoint as TModifier;

			return null;
		}
		
		/// <summary>
		/// Uses the command parameter, or the selected item when there is none. Any exception
		/// thrown by the handler is caught and dropped.
		/// </summary>
		static void Cmd_Execute<TModifier>(object sender, ExecutedRoutedEventArgs e, ExecuteForDelegate<TModifier> handler)
			where TModifier : class
		{
			var c = sender as Visualization3DToolControl;
			if (c == null)
				return;

			RoboEdit ctx = c.Navigator.ModeManager.GetStackMode<RoboEdit>();
			TModifier y = e.Parameter as TModifier;
			if (y == null && ctx != null)
				y = ctx.Selected<TModifier>();
			try
			{
				handler(y, ctx);
			}
			catch (Exception)
			{
				// ignored
			}
		}

		/// <summary>
		/// Enabled when a joint is passed explicitly or some joint is selected.
		/// </summary>
		static void Cmd_CanExecute_IfSelectedOrExplicit(object sender, CanExecuteRoutedEventArgs e)
		{
			Cmd_CanExecute<JointModifier>(sender, e, (j, This) => j != null || This.AllJoints.Any(x => x.IsSelected));
		}

		/// <summary>
		/// Binds each command once for the whole Visualization3DToolControl type, so the handlers
		/// run for every instance of that control.
		/// </summary>
		static RoboEdit()
		{
			CommandManager.RegisterClassCommandBinding(typeof(Visualization3DToolControl), new CommandBinding(Cmd_RemoveJoint, Cmd_RemoveJoint_Execute, Cmd_CanExecute_IfSelectedOrExplicit));
			CommandManager.RegisterClassCommandBinding(typeof(Visualization3DToolControl), new CommandBinding(Cmd_ShowHideJoint, Cmd_ShowHideJoint_Execute, Cmd_CanExecute_IfSelectedOrExplicit));
			CommandManager.RegisterClassCommandBinding(typeof(Visualization3DToolControl), new CommandBinding(Cmd_AddJoint, Cmd_AddJoint_Execute));
			CommandManager.RegisterClassCommandBinding(typeof(Visualization3DToolControl), new CommandBinding(Cmd_AddDelta3AxisRobot, Cmd_AddDelta3AxisRobot_Execute));
			CommandManager.RegisterClassCommandBinding(typeof(Visualization3DToolControl), new CommandBinding(Cmd_AddParallelRobot, Cmd_AddParallelRobot_Execute));
			CommandManager.RegisterClassCommandBinding(typeof(Visualization3DToolControl), new CommandBinding(Cmd_AddCardanShaft, Cmd_AddCardanShaft_Execute));
			CommandManager.RegisterClassCommandBinding(typeof(Visualization3DToolControl), new CommandBinding(Cmd_AddUniversalJoint, Cmd_AddUniversalJoint_Execute));
			CommandManager.RegisterClassCommandBinding(typeof(Visualization3DToolControl), new CommandBinding(Cmd_EditKinematicGroup, Cmd_EditKinematicGroup_Execute));
			CommandManager.RegisterClassCommandBinding(typeof(Visualization3DToolControl), new CommandBinding(Cmd_RemoveKinematicGroup, Cmd_RemoveKinematicGroup_Execute, Cmd_RemoveKinematicGroup_CanExecute));
		}

		/// <summary>
		/// Removal goes through RemoveJoint with the confirmation dialog turned on.
		/// </summary>
		static void Cmd_RemoveJoint_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Cmd_Execute<JointModifier>(sender, e, (j, This) =>
			{
				if (j != null)
					This.RemoveJoint(j, true);
				return true;
			});
		}

		static void Cmd_RemoveKinematicGroup_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Cmd_Execute<IKinematicGroupModifier>(sender, e, (kg, This) =>
			{
				if (kg != null)
					This.RemoveKinematicGroup(kg, true);
				return true;
			});
		}

		static void Cmd_RemoveKinematicGroup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Only groups with no owning group can be removed.
			Cmd_CanExecute<IKinematicGroupModifier>(sender, e, (kg, This) => kg != null && kg.Target.Owner == null);
		}

		static void Cmd_EditKinematicGroup_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Cmd_Execute<IKinematicGroupModifier>(sender, e, (kg, This) =>
			{
				if (kg != null)
					This.EditKinematicGroup(kg);
				return true;
			});
		}

		#region Show/Hide

		static void Cmd_ShowHideJoint_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Cmd_Execute<JointModifier>(sender, e, (j, This) =>
			{
				if (j != null)
					j.IsVisible = !j.IsVisible;
				return true;
			});
		}
		#endregion

		#region Add new joint

		/// <summary>
		/// Creates a joint under the given or selected joint, or at the top level if neither
		/// exists. It then expands and scrolls to the new list item. ContainerFromItem returns null
		/// while the item's container has not been generated, and in that case nothing is expanded.
		/// </summary>
		private static void Cmd_AddJoint_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Cmd_Execute<JointModifier>(sender, e, (j, This) =>
			{
				JointModifier j1 = This.CreateNewJoint(j);
				if (j1 != null)
				{
					// Try to expand
					var av = This._panel.__labelList.ItemContainerGenerator.ContainerFromItem(j1) as JointListItem;
					if (av != null)
					{
						av.IsExpanded = true;
						av.BringIntoView();
					}
				}
				return true;
			});
		}

		private static void Cmd_AddDelta3AxisRobot_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Cmd_Execute<JointModifier>(sender, e, (j, This) =>
			{
				This.AddNewDelta3AxisRobot();
				return true;
			});
		}

		/// <summary>
		/// Each pick mode gets a free name prefix such as "delta1" and shares the same Ended
		/// handler. OnSubModeStart runs after StartMode so joints are zeroed for the new sub-mode.
		/// </summary>
		void AddNewDelta3AxisRobot()
		{
			var px = new PickDelta3AxisRobot(this, null) { RobotNamePrefix = CreateKinematicGroupPrefixName("delta") };
			px.Ended += OnPickKinematicGroupModeEnded;
			this.Navigator.ModeManager.StartMode(px);
			OnSubModeStart(px);
		}

		static void Cmd_AddParallelRobot_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Cmd_Execute<JointModifier>(sender, e, (j, This) =>
			{
				This.AddNewParallelRobot();
				return true;
			});
		}

		void AddNewParallelRobot()
		{
			var px = new PickParallelRobot(this, null) { RobotNamePrefix = CreateKinematicGroupPrefixName("parallel") };
			px.Ended += OnPickKinematicGroupModeEnded;
			this.Navigator.ModeManager.StartMode(px);
			OnSubModeStart(px);
		}

		static void Cmd_AddCardanShaft_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Cmd_Execute<JointModifier>(sender, e, (j, This) =>
			{
				This.AddNewCardanShaft();
				return true;
			});
		}

		private bool AddNewCardanShaft()
		{
			var px = new PickCardanShaft(this, null) { NamePrefix = CreateKinematicGroupPrefixName("cardan") };
			px.Ended += OnPickKinematicGroupModeEnded;
			this.Navigator.ModeManager.StartMode(px);
			OnSubModeStart(px);
			return true;
		}

		private static void Cmd_AddUniversalJoint_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Cmd_Execute<JointModifier>(sender, e, (j, This) =>
			{
				This.AddNewUniversalJoint();
				return true;
			});
		}

		private void AddNewUniversalJoint()
		{
			var codedUj = new PickUniversalJoint(this, null, null) { NamePrefix = CreateKinematicGroupPrefixName("universal") };
			codedUj.Ended += OnPickKinematicGroupModeEnded;
			this.Navigator.ModeManager.StartMode(codedUj);
			OnSubModeStart(codedUj);
		}

		/// <summary>
		/// A pick sub-mode's changes are applied when it ends unless it was cancelled, as in
		/// KinematicGroupEditMode_Ended.
		/// </summary>
		void OnPickKinematicGroupModeEnded(object sender, EventArgs e)
		{
			// OnSubModeEnd runs first, so the saved joint offsets and the group lock are restored
			// before the new group's changes are applied. The mode is then disposed.
			var gola = sender as IKinematiGroupEditMode;
			OnSubModeEnd(gola);
			if (!gola.IsCanceled)
				gola.ApplyChanges();
			gola.Dispose();
		}

		/// <summary>
		/// Creates a render target for the group's root and wraps it in a modifier under
		/// CadRoboVisual; parentJm stays null, so the CadRoboVisual branch is always taken. It then
		/// walks the new render joint and adds a modifier for each joint that has none, registers
		/// the group's modifier and expands the new list item.
		/// </summary>
		public void CreateJointModifiersForKinematicGroup(IKinematicGroup kg)
		{
			JointModifier parentJm = null;
			JointModifier newJm = null;

			RenderJoint renderJoint = ((SpatialObject)kg.Root).CreateRenderTarget(Engine) as RenderJoint;
			if (parentJm != null)
				newJm = new JointModifier(renderJoint, parentJm.TargetParentVisual, this, Engine);
			else
				newJm = new JointModifier(renderJoint, CadRoboVisual, this, Engine);
			newJm.SetParent(parentJm ?? CadRoboVisual);
			AllJoints.Add(newJm);

			EngineBase.TraverseNode(renderJoint, (prt, rt) =>
			{
				RenderJoint renderJointT = JointModifier.IsRenderJoint(rt);
				if (renderJointT != null)
				{
					Joint tgt = rt.DataOrigin as Joint;
					var existingJMAtThisJoint = AllJoints.Any(x => x.Target == tgt);
					if (!existingJMAtThisJoint)
					{
						IRenderTarget usePrt = renderJoint;
						// A joint whose parent is a Joint is attached to that joint's modifier;
						// otherwise it is attached to the group's root render joint.
						if (tgt.Parent is Joint)
							usePrt = AllJoints.FirstOrDefault(d => d.Target == tgt.Parent);
						var jm = new JointModifier(renderJointT, prt, this, Engine);
						jm.SetParent(usePrt);
						AllJoints.Add(jm);
					}
				}
				return true;
			});

			GetOrCreateKinematicGroupModifier((IKinematicGroup)kg);

			if (newJm != null)
			{
				// Try to expand
				var av = _panel.__labelList.ItemContainerGenerator.ContainerFromItem(newJm) as JointListItem;
				if (av != null)
				{
					av.IsExpanded = true;
					av.BringIntoView();
				}
			}
		}

		#endregion Add new joint

		#region Properties

		/// <summary>
		/// First selected joint, or null. OnJointPropertyChanged keeps the selection to one joint.
		/// </summary>
		public JointModifier SelectedJoint => AllJoints.FirstOrDefault(j => j.IsSelected);

		#endregion

		/// <summary>
		/// Asks for a name, which CheckJointName validates. On OK it builds a type R joint oriented
		/// along Z and places it under the parent's TargetParentVisual and parent modifier, or
		/// under CadRoboVisual. Returns null if the dialog is cancelled.
		/// </summary>
		JointModifier CreateNewJoint(JointModifier parent)
		{
			JointModifier newJm = null;
			var nameDlg = new NameDialog(null, CheckJointName)
			{ CharacterCasing = CharacterCasing.Normal, ItemTitle = Properties.Localizable.StrJointName, Title = Properties.Localizable.StrCreateJoint, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Window.GetWindow(_panel), ItemName = CreateJointName(), WindowStyle = WindowStyle.ToolWindow, MinWidth = 300};
			if (nameDlg.ShowDialog()==true)
			{
				RenderJoint renderJoint = new Joint(Joint.JointType.R, 60f, -60f).CreateRenderTarget(Engine) as RenderJoint;
				if (parent != null)
					newJm = new JointModifier(renderJoint, parent.TargetParentVisual, this, Engine);
				else
					newJm = new JointModifier(renderJoint, CadRoboVisual, this, Engine);
				newJm.JointOrientation = Vector3.UnitZ;
				newJm.JointName = nameDlg.ItemName;
				newJm.SetParent(parent ?? CadRoboVisual);
				AllJoints.Add(newJm);
			}

			return newJm;
		}

		/// <summary>
		/// Starts at the joint count plus one and counts up until the name is free, ignoring case.
		/// With three joints "j1", "j2" and "J4" it tries "j4", finds "J4", and returns "j5".
		/// </summary>
		string CreateJointName()
		{
			var suff = AllJoints.Count+1;
			for (;;)
			{
				string testName = string.Format("j{0}", suff);
				if (AllJoints.All(x => string.Compare(x.JointName, testName, StringComparison.OrdinalIgnoreCase) != 0))
					return testName;
				suff++;
			}
		}
		
		/// <summary>
		/// Adapter for NameDialog: null means the name is valid, otherwise the error text is shown.
		/// </summary>
		string CheckJointName(object sender, string name)
		{
			return JointNameCheck(name, null);
		}

		static char[] s_nameInvalidChars = new char[] { '#', '|' };
		
		/// <summary>
		/// Returns null for a valid name, otherwise a localized message. It checks in this order:
		/// empty or whitespace, a case-insensitive clash with any joint except `exclude` (so a
		/// joint keeps its own name when renamed), then the '#' and '|' characters.
		/// </summary>
		public string JointNameCheck(string name, JointModifier exclude)
		{
			if (string.IsNullOrWhiteSpace(name))
				return Jalvador.SharedLibrary.Properties.Localizable.StrNameCannotBeEmpty;

			if (AllJoints.Any(x => x != exclude && string.Compare(x.JointName, name, true) == 0))
				return Properties.Localizable.StrJointNameClash;

			foreach (var ch in s_nameInvalidChars)
			{
				if (name.Contains(ch))
					return String.Format(Properties.Localizable.StrInvalidCharacterX, ch);
			}
			return null;
		}

		/// <summary>
		/// Same rules as JointNameCheck, but the clash test runs against the names of the kinematic
		/// groups' targets.
		/// </summary>
		public string CheckKinematicGroupPrefixName(string name, IKinematicGroupModifier exclude)
		{
			if (string.IsNullOrWhiteSpace(name))
				return Jalvador.SharedLibrary.Properties.Localizable.StrNameCannotBeEmpty;

			if (AllKinematicGroups.Any(x => x != exclude && string.Equals(x.Target.Name, name, StringComparison.OrdinalIgnoreCase)))
				return Properties.Localizable.StrConstructWithThatNameExists;

			foreach (var ch in s_nameInvalidChars)
			{
				if (name.Contains(ch))
					return String.Format(Properties.Localizable.StrInvalidCharacterX, ch);
			}
			return null;
		}

		/// <summary>
		/// The candidate is tested against joint names, not group names, using a case-insensitive
		/// prefix match. For "delta", a joint named "delta12" blocks "delta1", so the next
		/// candidate "delta2" is tried.
		/// </summary>
		public string CreateKinematicGroupPrefixName(string prefix)
		{
			int suff = 1;
			for (;;)
			{
				string testName = string.Format("{0}{1}", prefix, suff);
				if (AllJoints.All(x => !x.JointName.StartsWith(testName, StringComparison.OrdinalIgnoreCase)))
					return testName;
				suff++;
			}
		}
		/// <summary>
		/// Set by any change to AllJoints and cleared at the end of Start and End.
		/// </summary>
		private bool _dataModified = false;

		public bool GetModifiedState()
		{
			// Also reports edits that live only in individual joint or group modifiers.
			return _dataModified || AllJoints.Any(j => j.IsModified) || AllKinematicGroups.Any(kg => kg.IsModified);
		}

		/// <summary>
		/// The first traversal collects model parts as associations; the parent visual counts as
		/// the original parent only when it is CadRoboVisual. It also clears the selection bit 8
		/// everywhere. The second traversal wraps each joint render target exactly once.
		/// </summary>
		public override void Start(MouseButton? track)
		{
			AllJoints.Clear();
			_allAssociations.Clear();

			var engine = _nav.Engine;
			AllJoints.Clear();
			EngineBase.TraverseNode(engine.RenderScene, (prt, rt) =>
			{
				if (JointModifier.IsModelPart(rt))
					_allAssociations.Add(new JointModifier.Assoc(prt,prt == CadRoboVisual ? prt : null, rt));
				rt.CustomState &= ~8L; // Clear CS
				return true;
			});

			// Load up all joint rendertargets and replace with dummy joints
			EngineBase.TraverseNode(engine.RenderScene, (prt, rt) =>
			{
				RenderJoint renderJoint = JointModifier.IsRenderJoint(rt);
				if (renderJoint != null)
				{
					Joint tgt = rt.DataOrigin as Joint;
					var existingJMAtThisJoint = AllJoints.Any(x => x.Target == tgt);
					if (!existingJMAtThisJoint)
					{
						var usePrt = CadRoboVisual;
						if (tgt.Parent is Joint)
							usePrt = AllJoints.FirstOrDefault(d => d.Target == tgt.Parent);
						var jm = new JointModifier(renderJoint, prt, this, Engine);
						AllJoints.Add(jm);

						// The original visual and its parent are saved so End can reattach or
						// dispose it.
						_originalJointVisuals.Add(new ParentChild<IRenderTarget, IRenderTarget>(prt, rt));
						var kg = rt.DataOrigin.KinematicGroup;
						if (kg != null && !_originalKinematicGroups.Contains(kg))
							_originalKinematicGroups.Add(kg);
					}
				}
				return true;
			});

			// Detaching happens after the traversal so the tree is not changed while it is walked.
			foreach (var oj in _originalJointVisuals)
				oj.Parent.RemoveChild(oj.Child);

			// Links each modifier to the modifier that wraps its target's parent, or to
			// CadRoboVisual. Modified flags are cleared afterwards so this setup does not count as
			// an edit.
			foreach (var jm in AllJoints)
			{
				IRenderTarget f = AllJoints.FirstOrDefault(d => d.Target == ((SpatialObject)jm.Target).Parent);
				if (f == null)
					f = CadRoboVisual;
				jm.SetParent(f);
				jm.ClearModifiedState();
			}

			foreach (var js in _originalKinematicGroups)
				GetOrCreateKinematicGroupModifier(js);

			// Link up each kinematic group modifier to it's owner
			foreach (var kgm in _allKinematicGroupModifiers)
			{
				if (kgm.Target.Owner != null)
					kgm.Owner = GetOrCreateKinematicGroupModifier(kgm.Target.Owner);
			}


			_visibilityMemo = new List<Tuple<JointModifier.Assoc, bool>>(AllParts.Count());
			foreach (var assoc in AllParts)
				_visibilityMemo.Add(new Tuple<JointModifier.Assoc, bool>(assoc, assoc.IsVisible));

			base.Start(track);

			NotifyPropertyChanged("AllParts");
			NotifyPropertyChanged("AllJoints");

			// The panel is shown and joint labels take over from the owner's label manager.
			// _dataModified is reset because the Adds above set it.
			_nav.UIHolder.Children.Add(_panel);

			_originalLabelManager = _owner.LabelManager;
			_owner.LabelManager = _labelDisplay;

			_dataModified = false;
			// Hidden node that cannot be hit-tested, exposed as DataObject. End or Dispose removes
			// and disposes it.
			_dataNode = new RoboEditorNode(this) {Name= "RoboEditorNode", Hidden = true, HitTestVisible = false, PropagatedStateMask = 64L };
			engine.Scene.AddChild(_dataNode);

			StartDefaultMode();

			_owner.ToolInstance.IsInRoboEditMode = true;
		}

		/// <summary>
		/// Returns the existing modifier for this group if there is one. Otherwise it creates one
		/// for the four supported group types; any other type gets null and nothing is added.
		/// </summary>
		public IKinematicGroupModifier GetOrCreateKinematicGroupModifier(IKinematicGroup kg)
		{
			var autoKgm = _allKinematicGroupModifiers.FirstOrDefault(kgm_ => kgm_.Target == kg);
			if (autoKgm == null)
			{
				if (kg is Delta3AxisRobot)
					autoKgm = new Delta3AxisRobotModifier(((Delta3AxisRobot)kg), this);
				else if (kg is ParallelRobot)
					autoKgm = new ParallelRobotModifier(((ParallelRobot)kg), this);
				else if (kg is UniversalJoint)
					autoKgm = new UniversalJointModifier(((UniversalJoint)kg), this);
				else if (kg is CardanShaft)
					autoKgm = new CardanShaftModifier(((CardanShaft)kg), this);
				
				if (autoKgm != null)
					_allKinematicGroupModifiers.Add(autoKgm);
			}
			return autoKgm;
		}

		public override void End(bool cancel)
		{
			bool anyMod = false;
			long aliveFlag = 0;
			
			var engine = _nav.Engine;
			// Child modes end before anything is torn down, so their Ended handlers still see the
			// joint modifiers.
			Navigator.ModeManager.EndChildModesOf(this, cancel, true);

			if(_dataNode != null)
			{
				engine.Scene.RemoveChild(_dataNode);
				_dataNode.Dispose();
				_dataNode = null;
			}

			if (cancel)
			{
				// Cancel: every modifier is detached from the render tree and from its data
				// parent, the original joint visuals are reattached, parts go back to their
				// original parents, and visibility and the original cube map are restored.
				foreach (var jm in AllJoints)
				{
					var prt = jm.Parent ?? CadRoboVisual;
					prt.RemoveChild(jm);
					jm.DataOrigin.Parent = null;
				}
				foreach (var oj in _originalJointVisuals)
					oj.Parent.AddChild(oj.Child);
				foreach (var oa in _allAssociations)
					oa.AssociateTo(oa.OriginalParentVisual);
				foreach (var vis in _visibilityMemo)
					vis.Item1.IsVisible = vis.Item2;
				this.Engine.CubeMap = _environmentMapOriginal;
			}
			else
			{
				// Apply: a freshly allocated flag bit is cleared on the robot's subtree. The
				// traversal collects only the modifiers still attached under CadRoboVisual, and
				// only those are applied.
				aliveFlag = EntityFlags.AllocFlag();

				var allLocalJoints = new List<JointModifier>(AllJoints.Count);
				EngineBase.TraverseNode(CadRoboVisual, (p, c) =>
				{
					c.CustomState &= ~aliveFlag;
					var jm = c as JointModifier;
					if (jm != null)
						allLocalJoints.Add(jm);
					return true;
				});

				// Prepare the answer for tool control
				foreach (var jm in allLocalJoints)
				{
					anyMod |= jm.IsModified;
					jm.Apply();
				}

				// Apply all modifications to the model
				foreach (var kgm in _allKinematicGroupModifiers)
					kgm.ApplyToTarget();

				// After this point, an original joint visual whose combined state carries the flag
				// is kept. Any other is treated as an orphan: its data children move up to its
				// data parent, it is detached, its flagged or model-part render children are
				// removed, and it is disposed.
				foreach (var oj_ in _originalJointVisuals)
					oj_.Child.CustomState &= ~aliveFlag;

				foreach (var joint in AllJoints)
				{
					joint.Parent.RemoveChild(joint);
					joint.SetCustomState(aliveFlag, 0);
					joint.DataOrigin.Parent = null;
				}

				// Clean up any orphans
				foreach (var oj_ in _originalJointVisuals)
				{
					var pvd = oj_;

					if (EntityFlags.IsOn(pvd.Child.CombinedCustomState, aliveFlag))
						continue;

					// Rearrange children
					if (pvd.Child.DataOrigin.HasChildren)
					{
						// The children are copied to a list first, because reparenting them
						// changes the collection being walked.
						foreach (var c in new List<ISpatialObject>(pvd.Child.DataOrigin.Children))
							c.Parent = pvd.Child.DataOrigin.Parent;
					}
					pvd.Child.DataOrigin.Parent = null;

					// Remove render children
					if (pvd.Child.HasChildren)
					{
						foreach (var c in new List<IRenderTarget>(pvd.Child.Children))
							if (EntityFlags.IsOn(c.CombinedCustomState, aliveFlag) || JointModifier.IsModelPart(c.DataOrigin))
								pvd.Child.RemoveChild(c);
					}

					// Reclaim the visuals
					pvd.Child.Dispose();
				}

				// An existing map file outside the model's folder (compared ignoring case) is
				// copied there, overwriting any file of the same name. The model then stores the
				// new path, so "maps\sky.png" becomes "sky.png" in the model's folder. A missing
				// file keeps its path unchanged.
				var cadRobo = CadRoboVisual.DataOrigin as CadRobo;
				if (cadRobo != null)
				{
					if (UseEnvironmentMap)
					{
						var orig = EnvironmentMap;
						if (!string.IsNullOrEmpty(orig) && File.Exists(orig))
						{
							var dir = Path.GetDirectoryName(_owner.ToolInstance.ToolSettings.ModelPath);
							var origDir = Path.GetDirectoryName(orig);
							if (!string.Equals(origDir, dir, StringComparison.OrdinalIgnoreCase))
							{
								var newLoc = Path.Combine(dir, Path.GetFileName(orig));
								File.Copy(orig, newLoc, true);
								orig = newLoc;
							}
						}
						this.Engine.CubeMap = cadRobo.EnvironmentMap = orig;
					}
					else
						this.Engine.CubeMap = cadRobo.EnvironmentMap = (string)null;
				}
			}

			// Runs for both cancel and apply: the panel is removed and closed.
			if (_panel != null)
			{
				_nav.UIHolder.Children.Remove(_panel);
				_panel.Close();
			}
			// Clears the alive flag and the selection bit 8 across the engine; on cancel aliveFlag
			// is 0, so only bit 8 is cleared.
			engine.TraverseModifyCustomState(0, aliveFlag | 8L);
			_visibilityMemo.Clear();
			foreach (var jm in AllJoints)
			{
				// Each modifier's associated visuals are detached before it is disposed, so
				// disposing the modifier does not take the visuals with it.
				foreach (var renderChild in jm.Associations.ToArray())
				{
					jm.RemoveChild(renderChild.Visual);
				}
				jm.Dispose();
			}
			AllJoints.Clear();

			_owner.LabelManager = _originalLabelManager;

			EntityFlags.ReleaseFlag(aliveFlag);
			aliveFlag = 0;

			_allAssociations.Clear();
			_originalJointVisuals.Clear();
			_labelDisplay.Clear();

			base.End(cancel);

			// Only an applied edit marks the robot modified and rebinds the joint map. The flag is
			// combined with OR, so an earlier modification stays set.
			if (!cancel)
			{
				_owner.ToolInstance.IsRobotModified |= _dataModified || anyMod;
				_owner.ToolInstance.BindJointMap();
			}

			_owner.ToolInstance.IsInRoboEditMode = false;
			_dataModified = false;
		}

		protected override void EndTracking(bool apply)
		{
			base.EndTracking(apply);
		}

		public override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
		}

		public override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Answers only "HasJoints" (ordinal match) with a boxed bool; any other name gives null.
		/// </summary>
		public override object GetNamedValue(string name)
		{
			if (string.CompareOrdinal(name, "HasJoints") == 0)
				return BoxedBool.Box(AllJoints.Any());
			return null;
		}

		public ISpatialObject SceneRoot
		{
			get { return _nav.Engine.Scene; }
		}

		public IRenderTarget SceneRootVisual
		{
			get { return _nav.Engine.RenderScene; }
		}

		public Visualization3DToolControl Owner
		{
			get { return _owner; }
		}

		/// <summary>
		/// Disposes the data node when End has not already done so.
		/// </summary>
		public override void Dispose()
		{
			if (_dataNode != null)
			{
				_dataNode.Dispose();
				_dataNode = null;
			}
			base.Dispose();
		}

		/// <summary>
		/// Passes straight through to the engine's visibility mask.
		/// </summary>
		public long EngineVisibilityMask
		{
			get { return _nav.Engine.VisibilityMask; }
			set { _nav.Engine.VisibilityMask = value; }
		}

		public Engine Engine => _nav.Engine;

		/// <summary>
		/// The checkbox is embedded in the confirmation dialog. Without a warning it stays
		/// unchecked, so only the joint itself is removed. With removal of children, descendants
		/// found by the traversal are pushed after the joint and popped first. Every removed joint
		/// hands its parts and child modifiers to the original joint's parent.
		/// </summary>
		internal void RemoveJoint(JointModifier jm, bool warnUser)
		{
			if (jm == null)
				return;

			var removeChildrenAswell = new CheckBox { Content = Properties.Localizable.StrRemoveChildrenAsWell_, VerticalContentAlignment = VerticalAlignment.Center };
			if (warnUser && MPMessageBox.Show(Outlook.OK_CANCEL, Window.GetWindow(_panel), Properties.Localizable.StrRemoveJoint,
				string.Format(Properties.Localizable.StrDoYouWantRemoveJointX, jm.JointName), null, removeChildrenAswell, TaskDialogIcon.Info, TaskDialogButton.Cancel, TaskDialogResult.Cancel, true) != TaskDialogResult.Ok)
				return;

			var parent = jm.Parent ?? CadRoboVisual;
			if (removeChildrenAswell.IsChecked == true)
			{
				Stack<JointModifier> toRemove = new Stack<JointModifier>(AllJoints.Count);
				toRemove.Push(jm);
				EngineBase.TraverseNode(
					jm,
					(pr, rt) =>
					{
						var jmc = rt as JointModifier;
						if (jmc != null)
							toRemove.Push(jmc);
						return true;
					}
					);

				while (toRemove.Any())
				{
					var j = toRemove.Pop();
					RemoveJointCore(j, parent);
				}
			}
			else
				RemoveJointCore(jm, parent);
		}

		/// <summary>
		/// The joint's parts are re-associated to `parent` before it leaves AllJoints, and its
		/// child modifiers are moved to the same parent, so nothing is left pointing at the
		/// disposed modifier.
		/// </summary>
		void RemoveJointCore(JointModifier jm, IRenderTarget parent)
		{
			// Remove the render targets
			foreach (var a in jm.Associations.ToArray())
			{
				a.AssociateTo(parent);
			}

			AllJoints.Remove(jm);
			// redirect any joint modifier that points to this joint just removed to the same parent
			foreach (var jmc in AllJoints)
			{
				if (jmc.Parent == jm)
					jmc.SetParent(parent);
			}
			jm.SetParent(null);
			jm.Associations.Clear();
			jm.Dispose();
		}

		/// <summary>
		/// The checkbox starts checked, so without a warning the group's joints are removed too.
		/// Joints are removed in reverse of the group's order, all handing their parts to the
		/// root's parent or CadRoboVisual.
		/// </summary>
		public void RemoveKinematicGroup(IKinematicGroupModifier kgm, bool warnUser)
		{
			if (kgm == null)
				return;

			var removeJointsAswell = new CheckBox { Content = Properties.Localizable.StrRemoveJointsAsWell_, VerticalContentAlignment = VerticalAlignment.Center, IsChecked = true };
			if (warnUser && MPMessageBox.Show(Outlook.OK_CANCEL, Window.GetWindow(_panel), Properties.Localizable.StrRemoveKinematicGroup,
				string.Format(Properties.Localizable.StrDoYouWantToRemoveKinematicGroup_0_, kgm.Edited.Name), null, removeJointsAswell, TaskDialogIcon.Info, TaskDialogButton.Cancel, TaskDialogResult.Cancel, true)
				!= TaskDialogResult.Ok)
				return;

			var parent = kgm.Root.Parent ?? CadRoboVisual;
			if (removeJointsAswell.IsChecked == true)
			{
				foreach (var jm in kgm.JointsEnum.Reverse())
				{
					RemoveJointCore(jm, parent);
				}
			}
			_allKinematicGroupModifiers.Remove(kgm);
			kgm.Dispose();
		}

		/// <summary>
		/// The group's own modifier creates the edit mode; the mode starts before OnSubModeStart
		/// zeroes the joints.
		/// </summary>
		internal void EditKinematicGroup(IKinematicGroupModifier kgm)
		{
			if (kgm == null)
				return;

			var editer = kgm.CreateEditMode();

			editer.Ended += KinematicGroupEditMode_Ended;
			Navigator.StartMode(editer);
			OnSubModeStart(editer);
		}

		private void KinematicGroupEditMode_Ended(object obj, EventArgs args)
		{
			// The handler unsubscribes itself, restores joint offsets, and applies the changes
			// unless the edit was cancelled.
			IKinematiGroupEditMode em = obj as IKinematiGroupEditMode;
			if (em != null)
			{
				OnSubModeEnd(em);
				if (em != null)
				{
					em.Ended -= KinematicGroupEditMode_Ended;
					if (!em.IsCanceled)
						em.ApplyChanges();
				}
			}
		}

		/// <summary>
		/// Explicit ICadRoboEditContext member that exposes the base class navigator.
		/// </summary>
		ViewNavigator3D ICadRoboEditContext.Navigator => base.Navigator;
	}
}
