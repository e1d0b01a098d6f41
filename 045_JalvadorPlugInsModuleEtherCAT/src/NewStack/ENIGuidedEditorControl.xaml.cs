/*
 * Provides a guided, tree-based editor for the project's ENI file item, and the host plumbing that
 * lets that editor be reopened. Hibernated and HibernationManager let the host recreate the editor
 * from saved state or an open request; AwakeIn finds the project's ENIFileItem and builds the
 * control. The control loads the item's model and wraps its root in a TopologyTreeViewModel. Tree
 * commands, toolbox drops and double-clicks all end in Model.Root calls, after which
 * TraverseTreeAndSelect selects the new slave. Adding through the wizard uses an
 * ENIGenerateContext whose FirstDevice, Target and Port settings filter the offered devices.
 * Leaving edit mode, closing, or switching to text saves the model and transfers it to the
 * controller; closing also detaches every subscription.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Xml.Linq;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.IO;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib;
using Jalvador.EtherCATLib.Interfaces;
using Jalvador.EtherCATLib.Models;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.PlugIns.ModuleEtherCAT.ESI.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ToolBox;
using Jalvador.Themes;

using Properties = Jalvador.SharedLibrary.Properties;
using EniSlave = Jalvador.EtherCATLib.Models.EniWrapper.Slave;
using System.Windows.Threading;
using static Jalvador.SharedLibrary.UIExtensions;
using System.Windows.Interop;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
	#region ToolBox config subclass

	public partial class ENIGuidedEditorControl
	{
		/// <summary>
		/// Stores the toolbox layout for this editor as a string in the plug-in's application
		/// settings, under the "ENI" config name.
		/// </summary>
		internal class ENIToolBoxConfig : ToolBoxContentControlEx.ToolBoxContentConfig
		{
			public ENIToolBoxConfig()
				: base("ENI")
			{ }

			public override string ConfigString {
				get { return Jalvador.PlugIns.ModuleEtherCAT.Properties.Settings.Default.ENIToolBoxConfig; }
				set { Jalvador.PlugIns.ModuleEtherCAT.Properties.Settings.Default.ENIToolBoxConfig = value; }
			}

			/// <summary>
			/// Saves the whole Settings.Default instance, so any other pending setting values, such
			/// as ENIToolBoxOpenOnce, are written at the same time.
			/// </summary>
			protected override void CommitChanges()
			{
				Jalvador.PlugIns.ModuleEtherCAT.Properties.Settings.Default.Save();
			}
		}
	}

	#endregion

	#region Hibernation content and manager classes

	public partial class ENIGuidedEditorControl
	{
		/// <summary>
		/// Minimal recreatable state for the editor: it keeps only an optional location, and its
		/// XML form carries no data.
		/// </summary>
		public class Hibernated : IHibernatedContent
		{
			public Hibernated(ENIGuidedEditorControl editor)
			{ }

			public Hibernated(XElement content)
			{
				((IHibernatedContent)this).FromXml(content);
			}

			/// <summary>
			/// Only a location from the open arguments is kept; AwakeIn later forwards it to the
			/// control's constructor.
			/// </summary>
			public Hibernated(IItemBase item, EditorOpenArgs args)
			{
				if (null != args && args.Location.HasValue)
					_line = args.Location.Value;
			}

			public void FromXml(XElement node)
			{ }

			/// <summary>
			/// The element name is the same string as HibernationManager.ItemTypeKey, and FromXml
			/// reads nothing back from it.
			/// </summary>
			public XElement ToXml() => new XElement("ENI_Guided");

			/// <summary>
			/// Every early exit closes the supplied container and returns null, so the host never
			/// keeps an empty document for an editor that could not be built.
			/// </summary>
			public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
			{
				// When the descriptor does not have the MultipleInstancesAllowed capability
				// enabled, the editor is not opened at all.
				if (!(ENIFileItemDescriptor.Instance).IsCapabilityEnabled(ProjectItemTypeCapabilities.MultipleInstancesAllowed))
				{
					container.Close();
					return null;
				}

				var mainWindow = MPSingletons.MainWindow;
				// A loaded project is required because the item is looked up in its Items.
				if (null == mainWindow.Project || !mainWindow.Project.IsProject)
				{
					container.Close();
					return null;
				}

				// Only the first ENIFileItem found in the project's items is used; later ones are
				// ignored.
				ENIFileItem item = null;
				foreach (var candidate in mainWindow.Project.Items)
				{
					item = candidate as ENIFileItem;
					if (null != item)
						break;
				}

				if (null == item)
				{
					// the file is gone
					container.Close();
					return null;
				}

				// If the item is already shown by another guided editor, that one is activated
				// instead. If it is shown by a different kind of editor, the user must confirm
				// closing it before this one opens.
				var existingDocumentContainer = mainWindow.HasOpenedDocumentFor(item);
				if (null != existingDocumentContainer)
				{
					if (Singleton<HibernationManager>.Instance.IsHibernatorOf(existingDocumentContainer.Content))
					{
						container.Close();
						if (activate)
							existingDocumentContainer.Activate();

						return null;
					}

					// The dialog defaults to No, and any answer other than Yes cancels the open.
					var result = MPMessageBox.Show(MPMessageBox.Outlook.Default, mainWindow.Window,
						string.Format(Properties::Localizable.Str_0_AlreadyOpenInAnotherEditor, "EC_ENI"),
						string.Format(Properties::Localizable.Str_0_FileIsAlreadyOpenInAnotherEditor___, "EC_ENI", Singleton<HibernationManager>.Instance.EditorTitle),
						TaskDialogButton.YesNo, TaskDialogResult.No, true);
					
					if (TaskDialogResult.Yes != result)
					{
						container.Close();
						return null;
					}

					existingDocumentContainer.Close();
				}

				// The match is made on the container's DataContext, which the editor constructor
				// sets to the item.
				foreach (var c in MPSingletons.MainWindow.OpenDocuments)
				{
					if (c.DataContext == item)
					{
						if (activate)
							c.Activate();

						// already opened in the meantime
						container.Close();
						return null;
					}
				}

				// The constructor already installs the control in the container and subscribes to
				// project, controller and registry events. If activation throws, DetachItem undoes
				// those subscriptions before the exception is rethrown.
				var result_ = new ENIGuidedEditorControl(item, container, _line);
				try
				{
					if (activate)
						container.Activate();
					else
						container.Install();
				}
				catch
				{
					result_.DetachItem();
					throw;
				}

				return result_;
			}

			/// <summary>
			/// Any two Hibernated instances match completely, because there is no per-instance
			/// state to compare.
			/// </summary>
			public bool Match(IHibernatedContent obj, out bool completeMatch)
			{
				return (completeMatch = obj is Hibernated);
			}

			/// <summary>
			/// Location taken from EditorOpenArgs; null when none was given.
			/// </summary>
			private int? _line;
		}
		
		/// <summary>
		/// Registers the guided editor with the host: it supplies the title, icon and serializer,
		/// and it creates Hibernated objects only for ENIFileItemDescriptor items.
		/// </summary>
		public class HibernationManager : Singleton<HibernationManager>, IHibernationManager
		{
			public const string ItemTypeKey = "ENI_Guided";

			public string EditorTitle {
				get { return Properties::Localizable.StrGuidedEditor; }
			}

			public ResourceKey EditorIconKey {
				get { return Jalvador.SharedLibrary.Themes.IconSet.ProgramEC_EXTEND; }
			}

			public IHibernatedContent CreateHibernation(XElement element)
			{
				return new Hibernated(element);
			}

			/// <summary>
			/// Returns null for any document control that is not this editor, so the host can try
			/// other managers.
			/// </summary>
			public IHibernatedContent CreateHibernation(IDocumentControl parameter)
			{
				if (!(parameter is ENIGuidedEditorControl))
					return null;

				return new Hibernated(parameter as ENIGuidedEditorControl);
			}

			public IHibernatedContent CreateHibernation(IItemBase item, EditorOpenArgs args)
			{
				if (!this.IsEditorFor(item))
					return null;

				return new Hibernated(item, args);
			}

			public bool IsHibernatorOf(IDocumentControl doc)
			{
				return doc is ENIGuidedEditorControl;
			}

			public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args)
			{
				return this.IsEditorFor(item);
			}

			public bool IsEditorFor(IItemDescriptorBase item)
			{
				return item is ENIFileItemDescriptor;
			}

			public bool IsTextEditor
			{
				get { return false; }
			}

			public IDocumentContentSerializer GetSerializer()
			{
				return Singleton<Serializer>.Instance;
			}

			public IItemViewFactory ItemPreviewFactory
			{
				get { return null; }
			}

			/// <summary>
			/// Serializer keyed by ItemTypeKey, so saved documents of this type are routed back to
			/// this manager.
			/// </summary>
			private class Serializer : DocumentContentSerializerBase
			{
				public Serializer() : base(ItemTypeKey) { }
			}
		}
	}

	#endregion

	#region ENI generation context implementation

	public partial class ENIGuidedEditorControl
	{
		/// <summary>
		/// Import context used by the add-device wizard to attach new slaves to an existing
		/// configuration. It overrides PassDeviceFilter so the device list depends on FirstDevice,
		/// Target and Port, and each of those setters re-runs FilterDevices.
		/// </summary>
		public class ENIGenerateContext : ESIImportContext
		{
			/// <summary>
			/// Target defaults to the last configured slave. With an empty config Target is null
			/// and FirstDevice is forced on, so the wizard offers devices without a parent.
			/// FilterDevices(null) then builds the initial list.
			/// </summary>
			public ENIGenerateContext(IProject project, Config config)
				: base(project, false, true, null, null, null, null, null, false, 1000)
			{
				Slaves = config.SlaveConfigs;
				Target = Slaves.LastOrDefault();
				if (!Slaves.Any())
					FirstDevice = true;

				FilterDevices(null);
			}

			private bool _firstDevice;
			public bool FirstDevice {
				get { return _firstDevice; }
				// Turning first-device mode off restores a Target when none is set, so the port
				// filter has something to match against.
				set {
					if (_firstDevice != value)
					{
						_firstDevice = value;
						NotifyPropertyChanged("FirstDevice");
						if (!value && null == Target)
							Target = Slaves.LastOrDefault();
						FilterDevices(null);
					}
				}
			}

			public IEnumerable<EniSlave> Slaves { get; }

			private EniSlave _target;
			public EniSlave Target {
				get { return _target; }
				// A new non-null target selects its first destination port through the Port
				// property, which filters once. The final FilterDevices call then runs with both
				// values current. Setting Target to null leaves Port unchanged.
				set {
					if (_target != value)
					{
						_target = value;
						NotifyPropertyChanged("Target");
						if (null != _target)
							Port = _target.Device.Ports.DestinationPorts.FirstOrDefault()?.Name;
						FilterDevices(null);
					}
				}
			}

			private string _port;
			public string Port {
				get { return _port; }
				set {
					if (_port != value)
					{
						_port = value;
						NotifyPropertyChanged("Port");
						FilterDevices(null);
					}
				}
			}

			private int _numDevices = 1;
			/// <summary>
			/// Number of copies AddSlaveCore asks Model.Root.AddSlave to create; it does not affect
			/// filtering and starts at 1.
			/// </summary>
			public int NumDevices {
				get { return _numDevices; }
				set {
					if (_numDevices != value)
					{
						_numDevices = value;
						NotifyPropertyChanged("NumDevices");
					}
				}
			}

			/// <summary>
			/// In first-device mode every device passes. Otherwise a device passes only when the
			/// target has a destination port named _port and that port's Physics equals the
			/// device's port A Physics. With no port chosen, or a name the target lacks, nothing
			/// passes.
			/// </summary>
			protected override bool PassDeviceFilter(Device dev)
			{
				if (FirstDevice)
					return true;	// the main container will show only generic devices

				if (!string.IsNullOrWhiteSpace(_port))
				{
					// the main container will show only devices compatible with the selected port
					var p = Target?.Device.Ports.DestinationPorts.FirstOrDefault(port => port.Name == _port);
					if (null == p)
						return false;

					return dev.Ports.A.Physics == p.Physics;
				}

				return false;
			}
		}
	}

	#endregion

	#region Main control

	public partial class ENIGuidedEditorControl : UserControl, IDocumentControl, IHelp, INotifyPropertyChanged, IToolBoxContentProvider
	{
		#region Local fields

		/// <summary>
		/// Created lazily by ToolBoxContent; while it is null the registry handlers skip
		/// rebuilding, since the first access builds from the registry anyway.
		/// </summary>
		private ToolBoxContentControlEx _toolboxContent;
		/// <summary>
		/// Categories currently shown in the toolbox; RebuildToolBox empties them and disposes
		/// their components before regrouping.
		/// </summary>
		private ObservableCollectionEx<ToolBoxCategory> _categories = new ObservableCollectionEx<ToolBoxCategory>();
		/// <summary>
		/// Holds every component currently in the toolbox; RebuildToolBox keeps it in step with
		/// _categories.
		/// </summary>
		private ToolBoxComponentListener _toolboxListener = new ToolBoxComponentListener();

		private IDocumentContainer _container;
		private IDocumentControlSettings _settings;

		/// <summary>
		/// Tree view model over Model.Root; DetachItem disposes it and sets it to null.
		/// </summary>
		private TopologyTreeViewModel _viewModel;

		/// <summary>
		/// Source of Model through MainModel; DetachItem clears it when the item has a project,
		/// after which Model and IsModified fall back to null and false.
		/// </summary>
		private ENIFileItem _item;

		#endregion

		#region Class initialization

		/// <summary>
		/// Both arguments are required. The constructor installs itself as the container's content
		/// and subscribes to container, project, controller and static registry events, all of
		/// which DetachItem later removes.
		/// </summary>
		public ENIGuidedEditorControl(ENIFileItem item, IDocumentContainer container, int? line)
		{
			if (null == item)
				throw new ArgumentNullException("item");

			if (null == container)
				throw new ArgumentNullException("container");

			_item = item;
			_container = container;
			// Must run before any use of Model, which is read from the item's MainModel.
			_item.LoadModelAndValidate(null);
			Model.PropertyChanged += OnModel_PropertyChanged;
			Model.UndoStack.PropertyChanged += OnModelUndoStack_PropertyChanged;
			// The editor always opens locked; the user has to enable editing explicitly.
			Model.IsEditing = false;
			Model.UndoStack.Clear();	// discard any changes that might have occurred during model building phase

			_viewModel = new TopologyTreeViewModel(Model.Root, Item.Project);
			_viewModel.DeviceAddRequested += OnDeviceAddRequested;

			// XAML bindings resolve against the control's own properties, such as ViewModel,
			// IsEditing and ShowEditingHint.
			DataContext = this;
			_settings = new DocumentControlSettingsBase(null, new DocumentControlSettingsSerializer(x => FromXml(x), n => ToXml(n)));
			container.Content = this;
			container.Title = item.DisplayName;
			container.DataContext = item;
			// Each event is unsubscribed before being subscribed, so handing the same container or
			// registry in again leaves one handler rather than two.
			container.Closing -= OnContainer_Closing;
			container.Closing += OnContainer_Closing;
			container.Closed -= OnContainer_Closed;
			container.Closed += OnContainer_Closed;

			if (null != item.Project)
			{
				if (item.Project.Items is INotifyCollectionChanging changingCollec)
				{
					changingCollec.CollectionChanging -= OnProgramsCollectionChanging;
					changingCollec.CollectionChanging += OnProgramsCollectionChanging;
				}
				if (null != item.Project.Controller)
				{
					item.Project.Controller.ConnectionStateChanging -= OnControllerConnectionStateChanging;
					item.Project.Controller.ConnectionStateChanging += OnControllerConnectionStateChanging;
				}
			}

			// These are static events, so the registry keeps a reference to this control until
			// DetachItem removes the handlers.
			EtherCATSlaveInformationRegistry.DeviceAdded -= EtherCATSlaveInformationRegistry_DeviceAdded;
			EtherCATSlaveInformationRegistry.DeviceAdded += EtherCATSlaveInformationRegistry_DeviceAdded;
			EtherCATSlaveInformationRegistry.DeviceRemoved -= EtherCATSlaveInformationRegistry_DeviceRemoved;
			EtherCATSlaveInformationRegistry.DeviceRemoved += EtherCATSlaveInformationRegistry_DeviceRemoved;

			InitializeComponent();

			// When UserCanEdit is off, the IsEditing setter can only switch editing off, never on.
			CanEdit = ENIFileItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit);

			// open the toolbox on first use
			if (!(Jalvador.PlugIns.ModuleEtherCAT.Properties.Settings.Default.ENIToolBoxOpenOnce))
			{
				Cmd_OpenToolBox_Execute(null, null);
				Jalvador.PlugIns.ModuleEtherCAT.Properties.Settings.Default.ENIToolBoxOpenOnce = true;
			}
		}

		/// <summary>
		/// Any change to the slave information registry regroups the whole toolbox, but only once
		/// the toolbox has been created.
		/// </summary>
		private void EtherCATSlaveInformationRegistry_DeviceRemoved(object sender, IEtherCATSlaveInformation e)
		{
			if (null != _toolboxContent)
				RebuildToolBox();
		}

		private void EtherCATSlaveInformationRegistry_DeviceAdded(object sender, IEtherCATSlaveInformation e)
		{
			if (null != _toolboxContent)
				RebuildToolBox();
		}

		/// <summary>
		/// Raised by the tree view model. A sender that is not an EniSlave becomes null, which puts
		/// AddSlaveCore in first-device mode. Errors are shown to the user instead of propagating
		/// into the view model's event.
		/// </summary>
		private void OnDeviceAddRequested(object sender, string portDisplayName)
		{
			try
			{
				AddSlaveCore(sender as EniSlave, portDisplayName);
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(sender, Properties::Localizable.StrError, ex);
			}
		}

		#endregion

		#region ViewModel construction

		/// <summary>
		/// Keeps a PDO mapping node's children in step with its assignment collection. Only
		/// assignments that have at least one channel get a child. Replace and Move actions match
		/// no case and leave children unchanged.
		/// </summary>
		private void UpdateSlaveDevicePdoMappingsViewModel(object sender, NotifyCollectionChangedEventArgs e,
			ObservableCollection<ENIElementViewModel> children, ResourceDictionary resources)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:

					foreach (PDOAssignment pa in e.NewItems.OfType<PDOAssignment>())
					{
						if (pa.Channels.Any())
						{
							children.Add(new ENIElementViewModel(
								dataContext => (dataContext as PDOAssignment).DisplayName,
								pa, null, null, null, () => new PDOAssignmentView(), Jalvador.PlugIns.ModuleEtherCAT.Themes.IconSet.PDOMapping_24, null, null));
						}
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					// Matches are collected first and removed afterwards, because removing from
					// children while enumerating it would invalidate the enumerator.
					List<ENIElementViewModel> toDelete = new List<ENIElementViewModel>();
					foreach (var el in children)
					{
						if (e.OldItems.Contains(el.DataContext))
							toDelete.Add(el);
					}
					foreach (var el in toDelete)
					{
						el.Dispose();
						children.Remove(el);
					}
					break;

				case NotifyCollectionChangedAction.Reset:
					// On Reset every old node is disposed before the list is rebuilt from the
					// sender, which is the assignment collection itself.
					foreach (var el in children)
						el.Dispose();
					children.Clear();
					if (sender is IEnumerable<PDOAssignment>)
					{
						foreach (PDOAssignment pa in sender as IEnumerable<PDOAssignment>)
						{
							if (pa.Channels.Any())
							{
								children.Add(new ENIElementViewModel(
									dataContext => (dataContext as PDOAssignment).DisplayName,
									pa, null, null, null, () => new PDOAssignmentView(), Jalvador.PlugIns.ModuleEtherCAT.Themes.IconSet.PDOMapping_24, null, null));
							}
						}
					}
					// populate with all items that satisfy conditions
					break;
			}
		}

		/// <summary>
		/// Builds the fixed sub-nodes of a slave node. A PDO mapping node is added when any
		/// assignment has a first channel, and UpdateSlaveDevicePdoMappingsViewModel keeps its
		/// children synced with slave.PDOAssignments. A modules node is added only for modular
		/// devices.
		/// </summary>
		private IEnumerable<ENIElementViewModel> ProduceDeviceChildrenElements(EniSlave slave)
		{
			List<ENIElementViewModel> c = new List<ENIElementViewModel>();
			if (null != slave.PDOAssignments &&
				slave.PDOAssignments.FirstOrDefault(pdo => (pdo.Channels?.FirstOrDefault() != null)) != null)
			{
				// PDOAssignemnet View
				c.Add(new ENIElementViewModel(
					n => Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrPDOMapping,
					slave, slave.PDOAssignments, null, UpdateSlaveDevicePdoMappingsViewModel,
					() => new Slave(), null, null, Resources));
			}

			if (slave.Device.IsModular)
				c.Add(new ENIElementViewModel(n => Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrModules, slave.Device, null, null, null, () => new SlotView(), Jalvador.SharedLibrary.Themes.IconSet.Slot_16, null, Resources));
			return c;
		}

		/// <summary>
		/// Same add, remove and reset pattern as the PDO updater, but for slaves. On Reset it
		/// rebuilds from Model.Root.SlaveConfigs rather than from the sender, and does nothing when
		/// the model is gone.
		/// </summary>
		private void UpdateSlaveViewModels(object sender, NotifyCollectionChangedEventArgs e,
			ObservableCollection<ENIElementViewModel> children, ResourceDictionary resources)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (EniSlave slave in e.NewItems.OfType<EniSlave>())
					{
						children.Add(new ENIElementViewModel(dataContext => (dataContext as EniSlave).DisplayName, slave, null,
							ProduceDeviceChildrenElements(slave), null, () => new Slave(), null, slave.DeviceIcon, Resources));
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					List<ENIElementViewModel> toDelete = new List<ENIElementViewModel>();
					foreach (var el in children)
					{
						if (e.OldItems.Contains(el.DataContext))
							toDelete.Add(el);
					}
					foreach (var el in toDelete)
					{
						el.Dispose();
						children.Remove(el);
					}
					break;

				case NotifyCollectionChangedAction.Reset:
					foreach (var el in children)
						el.Dispose();
					children.Clear();
					if (null != Model?.Root?.SlaveConfigs)
					{
						foreach (EniSlave slave in Model.Root.SlaveConfigs)
						{
							children.Add(new ENIElementViewModel(dataContext => (dataContext as EniSlave).DisplayName, slave, null,
								ProduceDeviceChildrenElements(slave), null, () => new Slave(), null, slave.DeviceIcon, Resources));
						}
					}
					break;
			}
		}

		/// <summary>
		/// Cyclic entries get leaf nodes without children or views. The label lambda reads
		/// children.Count each time it is evaluated. Reset only clears the list without
		/// repopulating it.
		/// </summary>
		private void UpdateCyclicConfigViewModels(object sender, NotifyCollectionChangedEventArgs e,
			ObservableCollection<ENIElementViewModel> children, ResourceDictionary resources)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (Cyclic cyclic in e.NewItems.OfType<Cyclic>())
					{
						children.Add(new ENIElementViewModel(dataContext => string.Format(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrCyclic_0_, children.Count), cyclic, null,
							null, null, null, Jalvador.PlugIns.ModuleEtherCAT.Themes.IconSet.PDOMapping_24, null, null));
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					List<ENIElementViewModel> toDelete = new List<ENIElementViewModel>();
					foreach (var el in children)
					{
						if (e.OldItems.Contains(el.DataContext))
							toDelete.Add(el);
					}
					foreach (var el in toDelete)
					{
						el.Dispose();
						children.Remove(el);
					}
					break;

				case NotifyCollectionChangedAction.Reset:
					foreach (var el in children)
						el.Dispose();
					children.Clear();
					break;
			}
		}

		#endregion

		#region PropertyChanged notifications

		/// <summary>
		/// Re-raises model changes as the control's own notifications so bindings on IsModified,
		/// IsEditing and IsLocked refresh; other model properties are ignored.
		/// </summary>
		private void OnModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IsModified":
					NotifyPropertyChanged(e.PropertyName);
					break;

				case "IsEditing":
					// notify IsEditing and inverse IsLocked as well
					NotifyPropertyChanged("IsEditing");
					NotifyPropertyChanged("IsLocked");
					break;
			}
		}

		/// <summary>
		/// Undo and Redo availability is computed in CanExecute handlers, so WPF has to be told to
		/// query them again when the stack changes.
		/// </summary>
		private void OnModelUndoStack_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "CanUndo":
				case "CanRedo":
					CommandManager.InvalidateRequerySuggested();
					break;
			}
		}

		#endregion

		#region Public members

		public string HelpKeyword {
			get { return "MotionPerfect/EtherCAT_EC_EXTEND_Editor"; }
		}

		public IDocumentContainer Container {
			get { return _container; }
		}

		/// <summary>
		/// The toolbar element named in XAML receives focus when the document is activated.
		/// </summary>
		public IInputElement DefaultFocusedElement {
			get { return (IInputElement)__toolbar; }
		}

		public IToolBarContainer ToolBars {
			get { return null; }
		}

		public IDocumentControlSettings Settings {
			get { return _settings; }
		}

		private void FromXml(XElement element)
		{
		}

		private XElement ToXml(string elementName)
		{
			return null;
		}

		/// <summary>
		/// Path shown by the host for the document: the item's group followed by the item, or just
		/// the item when it has no group or the item is gone.
		/// </summary>
		public System.Collections.IEnumerable DataPath {
			get {
				if (null == Item || null == Item.Group)
					return new object[] { Item };
				else
					return new object[] { Item.Group, Item };
			}
		}

		#endregion

		#region ToolBox operations

		/// <summary>
		/// Builds the toolbox the first time the host asks for it and returns the same instance
		/// afterwards. Dragging components out is enabled, while dropping into the toolbox is not.
		/// </summary>
		public UIElement ToolBoxContent
		{
			get {
				if (null == _toolboxContent)
				{
					_toolboxContent = new ToolBoxContentControlEx();
					_toolboxContent.AllowDrag = true;
					_toolboxContent.AllowDrop = false;	// no internal support for now
					_toolboxContent.ShowDetails = true;
					_toolboxContent.ShowInfoPanel = true;
					_toolboxContent.Config = new ENIToolBoxConfig();
					_toolboxContent.ComponentListener = _toolboxListener;

					RebuildToolBox();
				}

				return _toolboxContent;
			}
		}

		public string ToolBoxId
		{
			get { return "ENI editor"; }
		}

		public void ResetToolBox()
		{
			RebuildToolBox();
		}

		/// <summary>
		/// Disposes and unregisters the current components, then with clearOnly false regroups
		/// every device of every registry entry. Each device gets one category from ChooseCategory,
		/// created as needed, and the saved layout is then reapplied through LoadConfig. For
		/// example, sorting by vendor with two devices of one vendor and one of another gives two
		/// categories.
		/// </summary>
		void RebuildToolBox(bool clearOnly = false)
		{
			foreach (var cat in _categories)
			{
				foreach (var component in cat.Components)
				{
					_toolboxListener.Components.Remove(component);
					if (component is IDisposable)
						(component as IDisposable).Dispose();
				}
				cat.Components.Clear();
			}
			_categories.Clear();

			if (clearOnly)
				return;

			Dictionary<string, ObservableCollectionEx<IToolBoxComponent>> groups = new Dictionary<string, ObservableCollectionEx<IToolBoxComponent>>();
			foreach (var info in EtherCATSlaveInformationRegistry.SlaveInformation)
			{
				foreach (var dev in info.Devices)
				{
					// Uses the toolbox control's resources, so this path requires _toolboxContent
					// to exist.
					var newDev = new ENIToolBoxComponentDevice(dev, _toolboxContent.Resources);
					EnsureCategory(ChooseCategory(dev), groups).Add(newDev);
					_toolboxListener.Components.Add(newDev);
				}
			}

			foreach (var key in groups.Keys)
			{
				_categories.Add(new ToolBoxCategory(key, groups[key]));
			}

			_toolboxContent.Config.LoadConfig(_toolboxContent, _categories, Environment.TickCount);
		}

		/// <summary>
		/// Category key follows the user's ESI sort setting; any value not handled below falls back
		/// to the localized general category.
		/// </summary>
		private string ChooseCategory(Device device)
		{
			switch (SharedLib_SettingsProxy.Default.SortEsiDevicesBy)
			{
				case SortEsiDevicesBy.Vendor:
					return device.VendorName;

				case SortEsiDevicesBy.FileName:
					return device.Esi.FileName;

				case SortEsiDevicesBy.Group:
					return device.Group.DisplayName;
			}

			return Properties::Localizable.StrGeneral;
		}

		/// <summary>
		/// Get-or-create: the first device of a category creates its collection, and later devices
		/// reuse it.
		/// </summary>
		private ObservableCollectionEx<IToolBoxComponent> EnsureCategory(string categoryName, Dictionary<string, ObservableCollectionEx<IToolBoxComponent>> container)
		{
			ObservableCollectionEx<IToolBoxComponent> result = null;
			if (!container.TryGetValue(categoryName, out result))
				return (container[categoryName] = new ObservableCollectionEx<IToolBoxComponent>());

			return result;
		}

		#endregion

		#region ScaleTransform property

		/// <summary>
		/// Zoom for the editor view, starting at 1:1; replacing the instance raises a change so
		/// bindings pick up the new transform.
		/// </summary>
		private ScaleTransform _zoomTransform = new ScaleTransform(1.0, 1.0);
		public ScaleTransform ScaleTransform
		{
			get { return _zoomTransform; }
			set
			{
				if (_zoomTransform != value)
				{
					_zoomTransform = value;
					NotifyPropertyChanged("ScaleTransform");
				}
			}
		}

		#endregion

		#region Item property

		public ENIFileItem Item {
			get { return _item; }
		}

		public ENIContentModel Model {
			get { return _item?.MainModel; }
		}

		public TopologyTreeViewModel ViewModel {
			get { return _viewModel; }
		}

		#endregion
		
		#region IsModified property

		public bool IsModified {
			get { return Model?.IsModified ?? false; }
		}

		#endregion

		#region IsLocked property

		public bool IsLocked {
			get { return !IsEditing; }
		}

		#endregion
		
		#region IsEditing property

		/// <summary>
		/// Acts only when a model exists and the value actually changes. With CanEdit, the value is
		/// applied and switching off saves the content. Without CanEdit, only switching an editing
		/// model off is applied, and nothing is saved. IsEditing and IsLocked notifications come
		/// from OnModel_PropertyChanged.
		/// </summary>
		public bool IsEditing {
			get { return Model?.IsEditing ?? false; }
			private set	{
				if (null != Model)
				{
					if (null != Model && Model.IsEditing != value)
					{
						if (CanEdit)
						{
							Model.IsEditing = value;
							if (!value)
								SaveContent();
							NotifyPropertyChanged("ShowEditingHint");
						}
						else if (Model.IsEditing)
						{
							Model.IsEditing = false;
							NotifyPropertyChanged("ShowEditingHint");
						}
					}
				}
			}
		}

		private bool _canEdit = true;
		/// <summary>
		/// Changing CanEdit also changes ShowEditingHint, so both are raised; the first call gets
		/// the name CanEdit from CallerMemberName.
		/// </summary>
		public bool CanEdit {
			get { return _canEdit; }
			set {
				if (_canEdit != value)
				{
					_canEdit = value;
					NotifyPropertyChanged();
					NotifyPropertyChanged("ShowEditingHint");
				}
			}
		}

		/// <summary>
		/// True when editing is allowed but not active, e.g. CanEdit true and IsEditing false.
		/// </summary>
		public bool ShowEditingHint {
			get { return CanEdit && !IsEditing; }
		}

		#endregion

		#region Change notifications

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Closes the editor when a removal from the project's items covers this item; a
		/// non-negative result from ContainsInRange counts as a hit.
		/// </summary>
		private void OnProgramsCollectionChanging(object sender, NotifyCollectionChangingEventArgs e)
		{
			if (NotifyCollectionChangingAction.Remove == e.Action &&
				0 <= (sender as IEnumerable<IProjectItem>).ContainsInRange(_item, e.StartIndex, e.Count))
			{
				ThreadSafeClose();
			}
		}

		/// <summary>
		/// Any state other than Connected, including transitions away from it, closes the editor.
		/// </summary>
		private void OnControllerConnectionStateChanging(object sender, ConnectionStateChangeArgs e)
		{
			if (e.NewState != ConnectionState.Connected)
			{
				ThreadSafeClose();
			}
		}

		/// <summary>
		/// Project and controller events may arrive off the UI thread, so the close is marshalled
		/// to it. The null check covers a container that has already been detached.
		/// </summary>
		private void ThreadSafeClose()
		{
			this.ExecuteInUIContext(() => { if (null != _container) _container.Close(); });
		}

		#endregion

		#region Content cleanup

		/// <summary>
		/// Reverses the constructor's subscriptions, empties the container and disposes the view
		/// model. Project events are removed while _item is still set, because its Project is
		/// needed to reach them.
		/// </summary>
		private void DetachItem()
		{
			if (null == _item)
				return;

			if (null != _item.Project)
			{
				if (_item.Project.Items is INotifyCollectionChanging changingCollec)
					changingCollec.CollectionChanging -= OnProgramsCollectionChanging;
				if (null != _item.Project.Controller)
					_item.Project.Controller.ConnectionStateChanging -= OnControllerConnectionStateChanging;
				_item = null;
			}

			EtherCATSlaveInformationRegistry.DeviceAdded -= EtherCATSlaveInformationRegistry_DeviceAdded;
			EtherCATSlaveInformationRegistry.DeviceRemoved -= EtherCATSlaveInformationRegistry_DeviceRemoved;
			_container.Closing -= OnContainer_Closing;
			_container.Closed -= OnContainer_Closed;
			_container.DataContext = null;
			_container.Content = null;
			_container = null;

			if (null != _viewModel)
				_viewModel.Dispose();
			_viewModel = null;
		}

		/// <summary>
		/// Does nothing unless the model reports changes. Otherwise it writes the file and
		/// transfers the item to the controller. A failed transfer is logged, using the context's
		/// error text when present, and any exception is handled by RunTryCatchBlock.
		/// </summary>
		public void SaveContent()
		{
			MPSingletons.MainWindow.RunTryCatchBlock(() =>
			{
				// Fields are copied to locals so a detach during the call cannot null them between
				// the check and their use.
				var item = _item;
				var model = Model;
				if (item != null && model != null && model.IsModified)
				{
					model.Save(item.FileNameAndPath);
					TransferToControllerContext context = new TransferToControllerContext(
						TransferToControllerFlags.ExposeModuleEnvironment, null);
					if (!MPSingletons.Controller.TransferToController(item, context))
					{
						Logger.LogMessage(LogMessageType.Error,
							context.error?.ErrorString ??
											 string.Format(Properties::Localizable.StrFailedToTransfer_0_ToController, item.ItemName));
					}
				}
			});
		}

		/// <summary>
		/// Replaces the in-memory model with the file's content; unsaved changes are lost.
		/// </summary>
		public void ReloadContent()
		{
			var model = Model;
			if (null != model)
				model.Load(this.Item.FileNameAndPath);
		}

		/// <summary>
		/// Saving on close never cancels the close, even when saving or transfer fails.
		/// </summary>
		void OnContainer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			SaveContent();
		}

		void OnContainer_Closed(object sender, EventArgs e)
		{
			DetachItem();
		}

		#endregion

		#region Commands

		private void Cmd_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// command is available when item has unsaved changes
			e.CanExecute = IsModified;
		}

		private void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			SaveContent();
		}

		/// <summary>
		/// Handled is set so the host's own Undo and Redo bindings do not also act on this editor.
		/// </summary>
		private void Cmd_Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = Model.UndoStack.CanUndo;
		}

		private void Cmd_Undo_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			Model.UndoStack.UndoLast();
		}

		private void Cmd_Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = Model.UndoStack.CanRedo;
		}

		private void Cmd_Redo_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			Model.UndoStack.RedoLast();
		}

		/// <summary>
		/// Saves first so the text editor opens the current file. This container is closed before
		/// the text editor opens, and nothing happens when the text editor declines the item.
		/// </summary>
		private void Cmd_SwitchToText_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			MPSingletons.MainWindow.RunTryCatchBlock(() =>
			{
				SaveContent();
				var hib = Singleton<ENIXmlTextEditorControl.HibernationManager>.Instance.CreateHibernation(_item, null);
				if (null != hib)
				{
					_container.Close();
					MPSingletons.MainWindow.OpenDocumentContent(hib, true);
				}
			});
		}

		public static readonly RoutedCommand Cmd_Save = new RoutedUICommand(Properties::Localizable.CmdSave, "Cmd_Save", typeof(ENIGuidedEditorControl));

		/// <summary>
		/// Toggles edit mode; switching it off saves through the IsEditing setter.
		/// </summary>
		private void OnEnableEditing_Click(object sender, RoutedEventArgs e)
		{
			IsEditing = !IsEditing;
		}

		#endregion

		#region Context menu handlers

		private void Cmd_MoveSlave_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = __tree.SelectedItem is TopologyTreeViewModel.TreeNodeViewModel;
		}

		/// <summary>
		/// The port is passed as the first character of its name, or a space when no port is given;
		/// for example a port named "B" is passed as 'B'. moveBranch selects whether downstream
		/// slaves move along with the device.
		/// </summary>
		private void MoveCore(TopologyTreeViewModel.TreeNodeViewModel selected, EniSlave destination, DevicePort port, bool moveBranch)
		{
			if (null != selected && null != selected.Device)
			{
				try
				{
					ViewModel.Config.MoveSlave(selected.Device, destination, port?.Name[0] ?? ' ', moveBranch);
				}
				catch (Exception ex_)
				{
					MPErrorReport.ReportError(Window.GetWindow(this), Properties::Localizable.StrError, ex_);
				}
			}
		}

		/// <summary>
		/// The command parameter is expected to be a destination slave and port pair; anything else
		/// becomes nulls.
		/// </summary>
		private void Cmd_MoveBranch_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var parameters = e.Parameter as Tuple<EniSlave, DevicePort>;
			MoveCore(__tree.SelectedItem as TopologyTreeViewModel.TreeNodeViewModel, parameters?.Item1, parameters?.Item2, true);
		}

		private void Cmd_MoveSlave_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var parameters = e.Parameter as Tuple<EniSlave, DevicePort>;
			MoveCore(__tree.SelectedItem as TopologyTreeViewModel.TreeNodeViewModel, parameters?.Item1, parameters?.Item2, false);
		}

		private void Cmd_DeleteSlave_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = __tree.SelectedItem is TopologyTreeViewModel.TreeNodeViewModel;
		}

		private void Cmd_DeleteSlave_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			TopologyTreeViewModel.TreeNodeViewModel selected = __tree.SelectedItem as TopologyTreeViewModel.TreeNodeViewModel;
			if (null != selected && null != selected.Device)
			{
				try
				{
					Model.Root.RemoveSlave(selected.Device);
				}
				catch (Exception ex_)
				{
					MPErrorReport.ReportError(Window.GetWindow(this), Properties::Localizable.StrError, ex_);
				}
			}
		}

		public static readonly RoutedCommand Cmd_MoveSlave = new RoutedUICommand("Move device", "Cmd_MoveSlave", typeof(ENIGuidedEditorControl));
		public static readonly RoutedCommand Cmd_MoveBranch = new RoutedUICommand("Move branch", "Cmd_MoveBranch", typeof(ENIGuidedEditorControl));
		public static readonly RoutedCommand Cmd_DeleteSlave = new RoutedUICommand("Delete device", "Cmd_DeleteSlave", typeof(ENIGuidedEditorControl));

		/// <summary>
		/// Enabled only when another configured slave has the same vendor ID and product code as
		/// the selected one. The variable holds a boolean, not a count.
		/// </summary>
		private void Cmd_CopyPDO_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var selected = __tree.SelectedItem as TopologyTreeViewModel.TreeNodeViewModel;
			var negotiationDevice = selected?.Device;
			var countOtherDevicesWithSameIds = null != negotiationDevice && ViewModel?.Config?.MasterConfig?.Slaves?.FirstOrDefault(s => s != negotiationDevice && s.VendorId == negotiationDevice.VendorId && s.ProductCode == negotiationDevice.ProductCode) != null;

			e.CanExecute = null != negotiationDevice && countOtherDevicesWithSameIds;
		}

		/// <summary>
		/// Offers the matching slaves in a popup at the mouse position; the popup performs the
		/// copy.
		/// </summary>
		private void Cmd_CopyPDO_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var selected = __tree.SelectedItem as TopologyTreeViewModel.TreeNodeViewModel;
			var negotiationDevice = selected?.Device;
			if (null != negotiationDevice)
			{
				var candidates = ViewModel.Config.MasterConfig.Slaves.Where(s => s != negotiationDevice && s.VendorId == negotiationDevice.VendorId && s.ProductCode == negotiationDevice.ProductCode);
				if (candidates.Any())
				{
					Popup popup = new CopySlavePDOPopup(candidates, negotiationDevice);
					popup.PlacementTarget = this;
					popup.Placement = PlacementMode.Mouse;
					popup.IsOpen = true;
				}
			}
		}

		/// <summary>
		/// In-process clipboard for Copy/Paste Device; it is not the system clipboard and lives
		/// only as long as this control.
		/// </summary>
		private Device _clipboardDevice;

		private void Cmd_CopyDevice_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var selected = __tree.SelectedItem as TopologyTreeViewModel.TreeNodeViewModel;
			var negotiationDevice = selected?.Device;

			e.CanExecute = null != negotiationDevice;
		}

		/// <summary>
		/// The copied device's DC reference-clock flag is cleared, so a pasted copy does not also
		/// act as reference clock.
		/// </summary>
		private void Cmd_CopyDevice_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var selected = __tree.SelectedItem as TopologyTreeViewModel.TreeNodeViewModel;
			var negotiationDevice = selected?.Device;
			if (null != negotiationDevice)
			{
				_clipboardDevice = negotiationDevice.Device.Clone(true, false);
				if (null != _clipboardDevice.DCSettings)
					_clipboardDevice.DCSettings.IsReferenceClock = false;
			}
		}

		private void Cmd_PasteDevice_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = null != _clipboardDevice;
		}

		/// <summary>
		/// Each paste clones the clipboard device again so every pasted slave is a separate
		/// instance. It is attached to the first destination port of the selected slave whose
		/// Physics matches the copy's port A. If no port matches, the exception is reported to the
		/// user.
		/// </summary>
		private void Cmd_PasteDevice_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				var selected = __tree.SelectedItem as TopologyTreeViewModel.TreeNodeViewModel;
				var negotiationDevice = selected?.Device;
				if (null != negotiationDevice)
				{
					var copyDevice = _clipboardDevice;
					if (null != copyDevice)
					{
						// create copy
						var ccopyDevice = copyDevice.Clone(true, true);
						if (null != ccopyDevice)
						{
							// discover what parent port should be used
							char? parentPort = null;
							foreach (var p in negotiationDevice.Device.Ports.DestinationPorts)
							{
								if (p.Physics == ccopyDevice.Ports.A.Physics)
								{
									parentPort = p.Name[0];
									break;
								}
							}

							if (null == parentPort)
								throw new ApplicationException("No suitable port to attach device to.");

							var dev = Model.Root.AddSlave(ccopyDevice, negotiationDevice, parentPort.Value, 1);
							if (dev != null)
							{
								// Discover and select the device if needed
								foreach (var child in _viewModel.RootNodes)
									TraverseTreeAndSelect(child, dev);
							}
						}
					}
				}
			}
			catch (Exception ex_)
			{
				MPErrorReport.ReportError(sender, Properties::Localizable.StrError, ex_);
			}
		}

		private void Cmd_AddSlave_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// The context is disposed once the wizard closes. A null device means first-device mode
		/// with no parent. A port display name is translated to the matching port's Name. On
		/// success NumDevices copies are added under Target, or under no parent in first-device
		/// mode, using a space when no port is set, and the new slave is selected.
		/// </summary>
		private void AddSlaveCore(EniSlave device, string portDisplayName)
		{
			using (var cxt = CreateGenerateContext())
			{
				if (null != device)
				{
					cxt.Target = device;
					if (!string.IsNullOrEmpty(portDisplayName))
					{
						// pre-select the port as requested
						foreach (var port in device.Device.Ports.Ports)
						{
							if (port.DisplayName == portDisplayName)
							{
								cxt.Port = port.Name;
								break;
							}
						}
					}
				}
				else
				{
					cxt.FirstDevice = true;
				}

				var wizard = ESIImportWizard.CreateWizard_ENI(cxt, Window.GetWindow(this), true);

				bool? result = Item.Project.MainWindow.ShowChildDialog(this, wizard, true, WindowLocation.CenterScreen);
				if (true == result && null != cxt.Device)
				{
					var dev = Model.Root.AddSlave(cxt.Device, cxt.FirstDevice ? null : cxt.Target, string.IsNullOrWhiteSpace(cxt.Port) ? ' ' : cxt.Port[0], cxt.NumDevices);
					if (dev != null)
					{
						// Discover and select the device if needed
						foreach (var child in _viewModel.RootNodes)
							TraverseTreeAndSelect(child, dev);
					}
				}
			}
		}

		/// <summary>
		/// Selects only nodes for the given slave, skipping port and placeholder nodes for it, and
		/// deselects every other node. Callers run it from each root node so the whole tree ends
		/// with only the new slave selected.
		/// </summary>
		void TraverseTreeAndSelect(TopologyTreeViewModel.TreeNodeViewModel node, EniSlave toSelect)
		{
			if (!node.IsConnectionPlaceholder &&
				!node.IsPort &&
				null != node.Device &&
				ReferenceEquals(node.Device, toSelect))
			{
				node.IsSelected = true;
			}
			else
			{
				node.IsSelected = false;
			}

			if (null != node.Children)
			{
				foreach (var child in node.Children)
					TraverseTreeAndSelect(child, toSelect);
			}
		}

		/// <summary>
		/// Adds below the selected slave, or as a first device when nothing suitable is selected.
		/// </summary>
		private void Cmd_AddSlave_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				AddSlaveCore(((__tree.SelectedItem as TopologyTreeViewModel.TreeNodeViewModel)?.Device), null);
			}
			catch (Exception ex_)
			{
				MPErrorReport.ReportError(sender, Properties::Localizable.StrError, ex_);
			}
		}

		public static readonly RoutedCommand Cmd_CopyPDO = new RoutedUICommand("Copy configuration to...", "Cmd_CopyPDO", typeof(ENIGuidedEditorControl));
		public static readonly RoutedCommand Cmd_AddSlave = new RoutedUICommand("Add new device...", "Cmd_AddSlave", typeof(ENIGuidedEditorControl));

		/// <summary>
		/// Unlike the toggle handler, this only switches editing on.
		/// </summary>
		private void OnEnableEditingClick(object sender, RoutedEventArgs e)
		{
			IsEditing = true;
		}

		/// <summary>
		/// The click source may be a content element such as text inside the template, hence the
		/// second DataContext lookup. Only placeholder nodes that are not ports start an add,
		/// pre-selecting the placeholder's port.
		/// </summary>
		private void __tree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			TopologyTreeViewModel.TreeNodeViewModel node = (e.OriginalSource as FrameworkElement)?.DataContext as TopologyTreeViewModel.TreeNodeViewModel;
			if (null == node)
				node = (e.OriginalSource as FrameworkContentElement)?.DataContext as TopologyTreeViewModel.TreeNodeViewModel;

			if (null != node && node.IsConnectionPlaceholder && !node.IsPort)
			{
				try
				{
					AddSlaveCore(node.Device, node.ConnectionPortName);
				}
				catch(Exception ex_)
				{
					MPErrorReport.ReportError(__tree, Properties::Localizable.StrError, ex_);
				}
			}
		}

		private void Cmd_OpenToolBox_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Container.MainWindow.RunTryCatchBlock(() =>
			{
				Container.MainWindow.OpenToolWindow("tool_ToolBoxControl", true);
			});
		}

		#endregion

		/// <summary>
		/// Handles devices dragged from the toolbox. The payload text holds vendor ID, product code
		/// and revision separated by colons. The matching registry device is cloned and added under
		/// the drop target's slave, at the placeholder's port when the drop lands on one. Failures,
		/// including an unknown device, are reported to the user.
		/// </summary>
		private void TreeViewItem_PreviewDrop(object sender, DragEventArgs e)
		{
			try
			{
				if (e.Data.GetDataPresent(ENIToolBoxComponentDevice.CLIPBOARD_FORMAT))
				{
					using (StreamReader sr = new StreamReader(e.Data.GetData(ENIToolBoxComponentDevice.CLIPBOARD_FORMAT) as MemoryStream))
					{
						var content = sr.ReadToEnd();
						if (!string.IsNullOrEmpty(content))
						{
							e.Handled = true;
							// got something to attempt deserialize

							uint vendorId = 0;
							uint productCode = 0;
							uint revision = 0;

							var parts = content.Split(':');
							if (parts.Length > 1)
							{
								vendorId = Device.ParseHexDecValue(parts[0]);
								productCode = Device.ParseHexDecValue(parts[1]);
								revision = Device.ParseHexDecValue(parts[2]);

								// find destination device
								var dest = (sender as FrameworkElement).DataContext as TopologyTreeViewModel.TreeNodeViewModel;
								string parentPortName = string.Empty;
								if (dest.IsConnectionPlaceholder)
								{
									parentPortName = dest.ConnectionPortName;
								}

								var destDevice = dest.Device;

								// find a device by the given vendorId, productCode and revision number
								Device copyDevice = null;
								// The loop does not stop at a match, so when several registry
								// devices match, the last one in registry order is used.
								foreach (var ie in EtherCATSlaveInformationRegistry.SlaveInformation)
								{
									foreach (var candidate in ie.Devices)
									{
										if (Device.ParseHexDecValue(candidate.VendorID) == vendorId &&
											Device.ParseHexDecValue(candidate.ProductCode) == productCode &&
											Device.ParseHexDecValue(candidate.Revision) == revision)
										{
											copyDevice = candidate.Clone(true, false);
										}
									}
								}

								if (null == copyDevice)
									throw new ApplicationException("Device not found.");

								// discover parent port name
								string parentPort = string.Empty;
								// Converts the placeholder's port display name to the port's Name;
								// without a match the device is attached with a space as port.
								if (null != destDevice && !string.IsNullOrEmpty(parentPortName))
								{
									foreach (var port in destDevice.Device.Ports.Ports)
									{
										if (port.DisplayName == parentPortName)
										{
											parentPort = port.Name;
											break;
										}
									}
								}

								var dev = Model.Root.AddSlave(copyDevice, destDevice, string.IsNullOrWhiteSpace(parentPort) ? ' ' : parentPort[0], 1);
								if (dev != null)
								{
									// Discover and select the device if needed
									foreach (var child in _viewModel.RootNodes)
										TraverseTreeAndSelect(child, dev);
								}
							}
						}
					}
				}
			}
			catch (Exception ex_)
			{
				MPErrorReport.ReportError(sender, Properties::Localizable.StrError, ex_);
			}
		}

		/// <summary>
		/// Passes the model root as the configuration whose slaves the context offers as targets.
		/// </summary>
		private ENIGenerateContext CreateGenerateContext()
		{
			return new ENIGenerateContext(Item.Project, Model.Root);
		}
	}

	#endregion
}
