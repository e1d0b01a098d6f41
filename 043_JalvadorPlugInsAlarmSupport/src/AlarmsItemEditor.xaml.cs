/*
 * Hosts a WPF editor for an alarms project item. It loads the item's alarm data from its local
 * file, first downloading that file from the controller when it is missing or fails the CRC check.
 * It then builds a view model over the data and routes save, undo/redo, CSV import/export, row and
 * column insert/delete and server-program generation to that model or to the data. A nested
 * Hibernated record stores only the item name, so AwakeIn and InstallInDocumentContent can rebuild
 * the editor through CreateFromHibernation, which defers the sync check and LoadData onto the
 * dispatcher. The constructor and property setters subscribe to item, metadata, settings,
 * controller and server-program events, and container_Closed saves pending changes and undoes
 * those subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.AlarmSupport.BAS;
using Jalvador.PlugIns.AlarmSupport.Views.ViewModels;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.DataGridTools;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.XSD;
using System.Windows.Documents;
using System.Windows.Controls;
using Jalvador.PlugIns.AlarmSupport.Views;
using System.Windows.Media;
using System.Xml.Linq;

namespace Jalvador.PlugIns.AlarmSupport
{
    /// <summary>
    /// Interaction logic for AlarmsItemEditor.xaml
    /// </summary>
    public partial class AlarmsItemEditor: UserControl, IDocumentControl, IHelp, IDocumentEditor, INotifyPropertyChanged
    {
        /// <summary>
        /// Placeholder that stands for the editor while no editor instance exists. Its only state
        /// is the item name, which is both what ToXml writes and what Match compares, so two
        /// records for the same name are treated as the same document.
        /// </summary>
        internal class Hibernated : IHibernatedContent
        {
            /// <summary>
            /// Element name written by ToXml and tested by MatchKey. Changing it means elements
            /// written with the old name no longer match.
            /// </summary>
            internal const string s_keyObj  = "AlarmsItem";
            /// <summary>
            /// Attribute that carries the item name inside the element.
            /// </summary>
            const string s_keyName  = "Name";

            internal Hibernated(XElement content)
            {
                FromXml(content);
            }

            internal Hibernated(AlarmsItem item)
            {
                _Name = item.ItemName;
            }

            /// <summary>
            /// Reads the name through the editor's Item, so it must be used before container_Closed
            /// sets Item to null.
            /// </summary>
            internal Hibernated(AlarmsItemEditor source)
            {
                _Name = source.Item.ItemName;
            }

            internal Hibernated(string programName)
            {
                _Name = programName;
            }

            internal string _Name;

            public void FromXml(XElement node)
            {
                // A missing attribute falls back to string.Empty instead of throwing.
                _Name = node.GetAttributeValueOrDefault(s_keyName, string.Empty);
            }

            public XElement ToXml()
            {
                return new XElement(s_keyObj, new XAttribute(s_keyName, _Name));
            }

            /// <summary>
            /// Rebuilds the editor for the stored name. The container is closed and null is
            /// returned when the project no longer has the item or its descriptor denies viewing.
            /// An item that can be viewed but not edited gets an editor with IsEnabled false, which
            /// disables the whole control.
            /// </summary>
            public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
            {
                var item = MPSingletons.MainWindow.Project.FindItemByName<AlarmsItem>(_Name);
				if (item == null)
				{
					container.Close();
					return null;
				}
                if (!item.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanView))
                {
                    container.Close();
                    return null;
                }
                // InstallInDocumentContent returns null when CreateFromHibernation refuses, for
                // example because an editor for the same item name is already open; the container
                // is closed in that case.
                var editor = InstallInDocumentContent(container, this, activate);
                if (editor == null)
                {
                    container.Close();
                }

                // The type pattern also filters out a null editor, so the edit-capability check
                // only runs when something was installed.
                if (editor is AlarmsItemEditor ae)
                {
                    if (!item.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit))
                    {
                        ae.IsEnabled = false;
                    }
                }

                return editor;
            }

            /// <summary>
            /// Matches only another Hibernated record with an identical name, compared with
            /// ordinal, case-sensitive string equality. Because the name is the whole state, a
            /// match is always reported as complete.
            /// </summary>
            public bool Match(IHibernatedContent obj, out bool completeMatch)
            {
                completeMatch = false;

                if (obj == null)
                    return false;
                if (!(obj is AlarmsItemEditor.Hibernated init))
                    return false;

                if (init._Name != _Name)
                    return false;

                // Don't match the data now, as we still need to load and parse it to compare
                completeMatch = true;
                return true;
            }

            /// <summary>
            /// Lets callers recognise saved elements produced by ToXml before constructing a record
            /// from them.
            /// </summary>
            internal static bool MatchKey(string objKey)
            {
                return (objKey == s_keyObj);
            }
        }

        /// <summary>
        /// Fixed help topic key returned through IHelp.
        /// </summary>
        public string HelpKeyword { get => "MotionPerfect/Alarm_Support"; }

        /// <summary>
        /// Connects this editor type to alarms items for the document framework. It creates
        /// Hibernated records from XML, from an open editor or from an item, and tells whether a
        /// document or descriptor belongs to this editor.
        /// </summary>
        public class HibernationManager : IHibernationManager
        {
            #region Implementation of IHibernationManager

            /// <summary>
            /// Return the common default title for editors associated with this manager.
            /// MUST be the same string as that used when calling
            /// <see cref="IItemDescriptorBase.GetDefaultEditorTitle"/>
            /// </summary>
            public string EditorTitle => Jalvador.PlugIns.AlarmSupport.Properties.Localizable.StrEditor;

            /// <summary>
            /// Return the resource id for the common default icon for editors associated with this manager.
            /// MUST be the same as that used when calling <see cref="IItemDescriptorBase.GetDefaultEditorIconResId"/>
            /// </summary>
            public ResourceKey EditorIconKey => IconSet.ProgramAlarms;

            /// <summary>
            /// Create a hibernation item to match this document type, loading from an xml node.
            /// </summary>
            /// <param name="element">XML node that has content matching control type</param>
            /// <returns>the hibernation item</returns>
            public IHibernatedContent CreateHibernation(XElement element) { return new Hibernated(element); }


            /// <summary>
            /// Create a hibernation object to match this document type.  If the <paramref name="parameter"/> is the
            /// incorrect type, or null, return null.
            /// </summary>
            /// <param name="parameter">control from which to get data (e.g. to get program name) when hibernation</param>
            /// <returns>the hibernation item; null if parameter==null or is not correct type.</returns>
            public IHibernatedContent CreateHibernation(IDocumentControl parameter)
            {
                // A null or foreign control fails the type test, so no record is created for it.
                if (!(parameter is AlarmsItemEditor))
                    return null;
                return new Hibernated(parameter as AlarmsItemEditor);
            }

            /// <summary>
            /// Create a hibernation object to match this document type. If the <paramref name="program"/> is the
            /// incorrect type, or null, return null.
            /// </summary>
            /// <param name="program">program to use in creating new item</param>
            /// <param name="args">arguments that on input describe how to create the editor (not used in the function, just passed along)</param>
            /// <returns>the hibernation item; null if program==null or is not correct type.</returns>
            public IHibernatedContent CreateHibernation(IItemBase program, EditorOpenArgs args)
            {
                // Returns null unless IsEditorFor accepts the item; args is not used.
                if (!this.IsEditorFor(program))
                    return null;
                return new Hibernated(program.ItemName);
            }

            /// <summary>
            /// Return true if the <paramref name="doc"/> is created by this hibernation manager, false if not.
            /// </summary>
            /// <param name="doc">document control to test</param>
            /// <returns>true if it is one of my documents, false if not.</returns>
            public bool IsHibernatorOf(IDocumentControl doc) { return doc is AlarmsItemEditor; }

            /// <summary>
            /// Return true if <paramref name="item"/> and <paramref name="args"/> the type of object that should be used when editing this type of item
            /// </summary>
            /// <param name="item">item to open in editor</param>
            /// <param name="args">arguments that on input describe how to create the editor (not used in the function, just passed along)</param>
            /// <returns>true if the default editor is for this file type</returns>
            public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args)
            {
                // The default-editor decision is the same type test as IsEditorFor, and args is
                // not consulted.
                return this.IsEditorFor(item);
            }

            /// <summary>
            /// Return true if the descriptor describes an alarms item.
            /// </summary>
            /// <param name="item">the descriptor</param>
            /// <returns>true if the descriptor is an alarms item descriptor, false if not.</returns>
            public bool IsEditorFor(IItemDescriptorBase item)
            {
                // Only AlarmsItemDescriptor instances qualify; derived descriptor types pass the
                // is test as well.
                return item is AlarmsItemDescriptor;
            }

            /// <summary>
            /// Specifies if this hibernator is a text editor.  Use to know what item to send, and what item to register with the undo queue.
            /// </summary>
            public  bool IsTextEditor => false;

            /// <summary>
            /// Return a serializer for the editor or null if no serializer desired.
            /// </summary>
            /// <returns></returns>
            public  IDocumentContentSerializer GetSerializer()
            {
                // No content serializer is supplied for this editor.
                return null;
            }

            /// <summary>
            /// Return an item view factory if one is to be used, null otherwise.
            /// </summary>
            public  IItemViewFactory ItemPreviewFactory => null;

            #endregion
        }

        /// <summary>
        /// Minimal ICommand built from two delegates. CanExecuteChanged is a plain event not tied
        /// to any automatic requery, so every state change that affects CanExecute must call
        /// RaiseCanExecuteChanged, as OnAlarmsItem_PropertyChanged and OnUndoStack_StateChanged do.
        /// </summary>
        public class MyRelayCommand : ICommand
        {
            private Func<object, bool> _canExecute;
            private Action<object> _execute;

            public MyRelayCommand(Func<object, bool> canExecute, Action<object> execute)
            {
                // execute is required; a null canExecute is accepted and makes CanExecute always
                // return true.
                _execute = execute ?? throw new ArgumentNullException(nameof(execute));
                _canExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged;

            public void RaiseCanExecuteChanged()
            {
                // Raised with this command as sender, so WPF sources bound to it requery
                // CanExecute.
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }

            public bool CanExecute(object parameter)
            {
                if (_canExecute == null)
                    return true;
                return _canExecute(parameter);
            }

            public void Execute(object parameter)
            {
                _execute(parameter);
            }
        }

        public IToolBarContainer ToolBars { get => null; }
        public IDocumentControlSettings Settings
        {
            get 
            {
                return null;
            }
        }
        
        /// <summary>
        /// Lists the item's group followed by the item, dropping nulls: with no group it holds only
        /// the item, and after close, when Item is null, it is empty.
        /// </summary>
        public IEnumerable DataPath 
        {
            get => 
                 new object[] { Item?.Group, Item }.Where(p => p != null);

        }

        /// <summary>
        /// document item value
        /// </summary>
        /// <remarks>
        /// Non-null value set in ctor, allows cast to AlarmsItem
        /// </remarks>
        public AlarmsItem Item
        {
            get { return (AlarmsItem)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
        /// <summary>
        /// Any change of Item, including the null assignment on close, drops the current view
        /// model. A new model only appears later, when the item's Data changes and SelectModel
        /// runs.
        /// </summary>
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register("Item", typeof(AlarmsItem), typeof(AlarmsItemEditor), new FrameworkPropertyMetadata()
        {
            PropertyChangedCallback = (sender, e) =>
            {
                AlarmsItemEditor _this = (AlarmsItemEditor)sender;
                // Setting Model runs the deactivation of the old model through the Model setter.
                _this.Model = null;
            }
        });

        private Views.ViewModels.Base_VM _model;
        /// <summary>
        /// Switching models deactivates the old one first, stores the new one, notifies listeners
        /// and only then activates it. Assigning the same instance does nothing, so no
        /// deactivate/activate pair runs.
        /// </summary>
        public Views.ViewModels.Base_VM Model
        {
            get
            {
                return _model;
            }
            set
            {
                if (_model != value)
                {
                    _model?.Deactivate();

                    _model = value;

                    NotifyPropertyChanged();

                    _model?.Activate();
                }
            }
        }

        /// <summary>
        /// True while SelectModel has queued a view-model creation that has not finished; cleared
        /// in a finally block.
        /// </summary>
        public static readonly DependencyProperty IsLoadingDataProperty = DependencyProperty.Register("IsLoadingData", typeof(Boolean), typeof(AlarmsItemEditor), new UIPropertyMetadata(false));
        public bool IsLoadingData
        {
            get { return (Boolean)GetValue(IsLoadingDataProperty); }
            set { SetValue(IsLoadingDataProperty, value); }
        }
        /// <summary>
        /// Row the grid treats as selected; AddNewDataGridRow sets it to a new row and checks it
        /// again before starting name editing.
        /// </summary>
        public static readonly DependencyProperty SelectedRowProperty = DependencyProperty.Register("SelectedRow", typeof(object), typeof(AlarmsItemEditor), new UIPropertyMetadata(null));

        public object SelectedRow
        {
            get { return (object)GetValue(SelectedRowProperty); }
            set { SetValue(SelectedRowProperty, value); }

        }

        // Defines if the UI shows "Alarms" column, or "ID" column.
        public static readonly DependencyProperty DisplayFieldIdProperty = DependencyProperty.Register("DisplayFieldId", typeof(bool), typeof(AlarmsItemEditor), new PropertyMetadata(false));

        public bool DisplayFieldId
        {
            get { return (bool)GetValue(DisplayFieldIdProperty); }
            set { SetValue(DisplayFieldIdProperty, value); }

        }

        private bool _isOutOfSync;
        public bool IsOutOfSync
        {
            get => _isOutOfSync;
            set 
            {
                // Only real changes store and notify, so a repeated true from another Download
                // raises nothing.
                if (_isOutOfSync != value)
                {
                    _isOutOfSync = value;
                    if (IsOutOfSync && Item.Data != null) // Since controller is leading, don't tease the user with false prompt to save.
                        Item.Data.IsModified = false;

					NotifyPropertyChanged();
                }
            }
        }

        private IProjectItem _alarmsServerProgram;
        internal IProjectItem AlarmsServerProgram
        {
            get => _alarmsServerProgram;
            // Moves the PropertyChanged subscription from the old server program to the new one,
            // so autorun edits on the tracked program keep being mirrored into the metadata.
            // Setting null, on close or when the controller reports deletion, only unsubscribes.
            private set
            {
                if (_alarmsServerProgram != value)
                {
                    if (_alarmsServerProgram != null)
                        _alarmsServerProgram.PropertyChanged -= OnAlarmServerProgram_PropertyChanged;
                    _alarmsServerProgram = value;
					if (_alarmsServerProgram != null)                      
                        _alarmsServerProgram.PropertyChanged += OnAlarmServerProgram_PropertyChanged;

					NotifyPropertyChanged();
				}
            }
        }

        /// <summary>
        /// Built once in the constructor from the controller's static program list;
        /// OnDropDownOpened refreshes the in-use state and program name of each entry in place.
        /// </summary>
        public ProcessAffinityItem[] ProcessAffinities { get; private set; }

        public static readonly DependencyProperty ContinuousAlarmWatchProperty = DependencyProperty.Register("ContinuousAlarmWatch", typeof(bool), typeof(AlarmsItemEditor), new PropertyMetadata(false));
        public bool ContinuousAlarmWatch
        {
            get { return (bool)GetValue(ContinuousAlarmWatchProperty); }
            set { SetValue(ContinuousAlarmWatchProperty, value); }
        }

        /// <summary>
        /// Default of 500 applies until something sets the property.
        /// </summary>
        public static readonly DependencyProperty WatchIntervalMsProperty = DependencyProperty.Register("WatchIntervalMs", typeof(uint), typeof(AlarmsItemEditor), new PropertyMetadata((uint)500));
        public uint WatchIntervalMs
        {
            get { return (uint)GetValue(WatchIntervalMsProperty); }
            set { SetValue(WatchIntervalMsProperty, value); }
        }

        #region IDocumentControl imp

        /// <summary>
        /// Delegates to Save and reports true in every case; Save logs transfer errors itself.
        /// </summary>
        public bool SaveDocument(bool messageOnError)
        {
            Save();
            return true;
        }

        public bool IsModified
        {
            // Reads false when Item is null, which is the state after container_Closed.
            get => Item?.IsModified ?? false;
        }

        public bool IsLocked => false;

        public bool IsIncludedByRunningProgram => false;

        public IDocumentContainer Container { get => _container; }

        public IInputElement DefaultFocusedElement { get => __Editor; }

        public IProjectItem Document { get => Item; }
        #endregion

        /// <summary>
        /// Container given to the constructor; container_Closed detaches its Closed handler through
        /// the Container property.
        /// </summary>
        private IDocumentContainer _container;
        /// <summary>
        /// Created for this item and controller in the constructor and disposed in
        /// container_Closed.
        /// </summary>
        private ControllerFileStateTrackIgnore _trackFileStateIgnore;
        /// <summary>
        /// Lets LoadData re-raise value changes for erroneous data fields only during the first
        /// deferred validation pass of this editor instance.
        /// </summary>
        private bool _veryFirstLoad = true;

        /// <summary>
        /// Data object whose undo stack this editor is subscribed to. It is kept so the handler can
        /// be removed from the old stack when Item.Data is replaced.
        /// </summary>
        private AlarmsItemData _currentData;

        /// <summary>
        /// Both arguments are required and throw when null. Data is not loaded here;
        /// CreateFromHibernation queues the sync check and LoadData after construction. The
        /// handlers attached here are removed again in container_Closed.
        /// </summary>
        public AlarmsItemEditor(IDocumentContainer container, AlarmsItem item)
        {
            _container = container ?? throw new ArgumentNullException("container");
            Item = item ?? throw new ArgumentNullException(nameof(item));
            Item.PropertyChanged += OnAlarmsItem_PropertyChanged;

            IController controller = item.Project.Controller;
            // The process list is fixed at construction; later program changes on the controller
            // only show through the per-entry refresh.
            ProcessAffinities = ProcessAffinityItem.GenerateProcessList(controller.StaticData.Programs, null);

            InitializeComponent();

            Properties.Settings.Default.PropertyChanged += OnSettingsDefault_PropertyChanged;

            Item.MetaData.PropertyChanged += OnAlarmServerMetadata_PropertyChanged;
			// Resolves the existing server program from the program name and target type stored in
			// the metadata. OnGeneratorPanel_TargetTypeChanged resolves it again when the type
			// changes.
			AlarmsServerProgram = AlarmServerGenerator.GetAlarmServerProgram(Item.MetaData.AlarmServerProgram, Item.MetaData.TargetProgramType, false, Item.Project);
            controller.FileStateChanged += OnControllerFileStateChanged;
            _trackFileStateIgnore = new ControllerFileStateTrackIgnore(controller, Item);
        }

        /// <summary>
        /// Counts Change events for this item's file since the last Download. A Download with a
        /// positive count resets it and sets IsOutOfSync. For example, Change, Change, Download
        /// gives 1, 2, then 0 with IsOutOfSync true, while a Download at 0 leaves the flag alone.
        /// </summary>
        private int _changesOutOfSync;


        #region Undo/Redo

        public static readonly RoutedUICommand Cmd_ExportCSV = new RoutedUICommand();
        public static readonly RoutedUICommand Cmd_ImportCSV = new RoutedUICommand();

        /// <summary>
        /// Static, so one instance serves every open editor. The editor itself is the command
        /// parameter, and any other parameter makes CanExecute false. OnAlarmsItem_PropertyChanged
        /// raises CanExecuteChanged whenever IsModified changes.
        /// </summary>
        public static MyRelayCommand Cmd_Save = new MyRelayCommand(
           (parameter) =>
           {
               if (!(parameter is AlarmsItemEditor _this))
                   return false;
               return _this.IsModified;
           },
           (parameter) =>
           {
               var _this = parameter as AlarmsItemEditor;
               _this?.Save();
               var data = _this.Item.Data;
               // After saving, the server program is regenerated only when the metadata asks for
               // it and the data is loaded without alarm errors. The returned program replaces the
               // tracked one through the AlarmsServerProgram setter.
               if(_this.Item.MetaData.GenerateServerProgram && data != null && !data.HasAlarmError)
                _this.AlarmsServerProgram = _this.Item.MetaData.GetServerGenerator().UpdateAlarmServerProgram(true, _this.Item, _this);
           });

        public static readonly RoutedUICommand Cmd_InsertColumn = new RoutedUICommand();
        public static readonly RoutedUICommand Cmd_Rename = new RoutedUICommand();
        public static readonly RoutedUICommand Cmd_CopyId = new RoutedUICommand();
        public static readonly RoutedUICommand Cmd_Delete = new RoutedUICommand();

        public static readonly RoutedUICommand Cmd_InsertRow = new RoutedUICommand();
        public static readonly RoutedUICommand Cmd_InsertRowCopy = new RoutedUICommand();
        /// <summary>
        /// Picks the undo stack by the selected tab. A tab whose Tag is the Alarm type uses the
        /// alarm data stack; any other tab, or no selection, uses the classes stack. Without loaded
        /// data it cannot execute.
        /// </summary>
        public static MyRelayCommand Cmd_Undo = new MyRelayCommand(
           (parameter) =>
           {
               var _this = parameter as AlarmsItemEditor;
               var tag = (_this?.__tabControl?.SelectedItem as TabItem)?.Tag;
               if (_this?.Item?.Data != null)
               {
                   if(tag == typeof(Alarm))
                       return _this.Item.Data.UndoStack.CanUndo;
                   else
                       return _this.Item.Data.Classes.UndoStack.CanUndo;
               }
               return false;
           },
           (parameter) =>
           {
               var _this = parameter as AlarmsItemEditor;
               var tag = (_this?.__tabControl?.SelectedItem as TabItem)?.Tag;
               if (_this?.Item?.Data != null)
               {
                   if(tag == typeof(Alarm))
                       _this.Item.Data.UndoStack.UndoLast();
                   else
                       _this.Item.Data.Classes.UndoStack.UndoLast();
               }
           });
        /// <summary>
        /// Uses the same tab rule as Cmd_Undo, so undo and redo always act on the same stack.
        /// </summary>
        public static MyRelayCommand Cmd_Redo = new MyRelayCommand(
           (parameter) =>
           {
               var _this = parameter as AlarmsItemEditor;
               var tag = (_this?.__tabControl?.SelectedItem as TabItem)?.Tag;
               if (_this?.Item?.Data != null)
               {
                   if(tag == typeof(Alarm))
                       return _this.Item.Data.UndoStack.CanRedo;
                   else
                       return _this.Item.Data.Classes.UndoStack.CanRedo;
               }
               return false;
           },
           (parameter) =>
           {
               var _this = parameter as AlarmsItemEditor;
               var tag = (_this?.__tabControl?.SelectedItem as TabItem)?.Tag;
                    if (_this?.Item?.Data != null)
               {
                   if(tag == typeof(Alarm))
                       _this.Item.Data.UndoStack.RedoLast();
                   else
                       _this.Item.Data.Classes.UndoStack.RedoLast();
               }
           });

        public static readonly RoutedUICommand Cmd_GenerateServerProgram = new RoutedUICommand();

        #endregion

        #region Public 
        /// <summary>
        /// Refresh the can-execute state of the undo and redo commands.
        /// </summary>
        /// <param name="sender">event source</param>
        /// <param name="e">event arguments</param>
        public static void OnUndoStack_StateChanged(object sender, EventArgs e)
        {
            // Static and shared by all editors, so a state change in any editor's stack requeries
            // both commands everywhere; each CanExecute then reads the stacks of its own
            // parameter.
            Cmd_Undo.RaiseCanExecuteChanged();
            Cmd_Redo.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Row under the drag gripper when a drag starts, read from the model by the row index at
        /// the pointer.
        /// </summary>
        private ValueSetBase initialRowAlarmColumn;

        public static bool IsInTestApp;
        #endregion

        #region private

        /// <summary>
        /// An IsModified change refreshes the save command and this control's IsModified. A Data
        /// change moves the undo-stack subscription to the new data and rebuilds the view model.
        /// </summary>
        private void OnAlarmsItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Item.IsModified))
            {
                Cmd_Save.RaiseCanExecuteChanged();
                NotifyPropertyChanged(nameof(IsModified));
            }
            else if (e.PropertyName == nameof(Item.Data))
            {
                if (_currentData != null)
                {
                    // Unsubscribing the old stack stops a replaced data object, after CSV import
                    // or a reload, from still driving undo/redo state.
                    _currentData.UndoStack.StateUpdated -= OnUndoStack_StateChanged;
                }
                _currentData = Item.Data;

                if (_currentData != null)
                {
                    _currentData.UndoStack.StateUpdated += OnUndoStack_StateChanged;
                }

                // A null Data clears the model at once; otherwise the model is rebuilt later on
                // the dispatcher.
                SelectModel(_currentData);
            }
        }

        /// <summary>
        /// Controller events can arrive on another thread. They are re-posted to this control's
        /// dispatcher and handled there, so the counter and properties are only touched on the UI
        /// thread.
        /// </summary>
        private void OnControllerFileStateChanged(object controller, ControllerFileStateEventArgs e)
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => OnControllerFileStateChanged(controller, e)));
                return;
            }

            if (Item != null)
            {
                // Events are matched to this editor by comparing the event's file name with the
                // item name.
                if (e.FileName == Item.ItemName)
                {
                    if (e.FileState == ControllerFileStateEventArgs.State.Change)
                        _changesOutOfSync++;
                    else if (e.FileState == ControllerFileStateEventArgs.State.Download && _changesOutOfSync > 0)
                    {
                        _changesOutOfSync = 0;
                        IsOutOfSync = true;
                    }
                }
                else if(AlarmsServerProgram?.ItemName == e.FileName)
                {
                    // A deleted server program on the controller drops the reference and, through
                    // the setter, its subscription.
                    if (e.FileState == ControllerFileStateEventArgs.State.Delete)
                        AlarmsServerProgram = null;
                }

            }

        }

        /// <summary>
        /// With data, creation is deferred to Background priority, after higher-priority dispatcher
        /// work. IsLoadingData is cleared in finally even if the model constructor throws.
        /// </summary>
        private void SelectModel(AlarmsItemData data)
        {
            if (data != null)
            {
                IsLoadingData = true;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Always the horizontal alarm view model, built over this editor.
                        Model = new VM_HorizontalAlarm(this);
                    }
                    finally
                    {
                        IsLoadingData = false;
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            else
                Model = null;
        }


        private void OnSettingsDefault_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
 
        }

        /// <summary>
        /// Opens an editor by handing a name-only Hibernated record to the main window instead of
        /// constructing the editor directly.
        /// </summary>
        internal static void RequestOpenEditor(IMainWindow mw, AlarmsItem si)
        {
            var content = new AlarmsItemEditor.Hibernated(si);
            mw.OpenDocumentContent(content, true, false);
        }

        /// <summary>
        /// Construct the item editor based on the name that is stored in the hibernated item. 
        /// This returns an IDocumentControl to remove dependency on this assembly.
        /// </summary>
        /// <param name="h">the hibernated values.  This should only be created in the Controller_Plugin class.</param>
        /// <returns>the instiatiated item editor, or null if it could not be created.</returns>
        internal static AlarmsItemEditor CreateFromHibernation(IDocumentContainer container, AlarmsItemEditor.Hibernated h)
        {
            // Returns null when there is no main window, when the item is missing, or when an
            // editor for the same name is already open.
            AlarmsItemEditor retVal = null;
            var mw = MPSingletons.MainWindow;
            if (mw != null)
            {
				// make sure we don't re-open an active editor
				foreach (var dc in mw.OpenDocuments)
                {
                    // Comparison is by item name only, through a fresh record of each open alarms
                    // editor.
                    if ((dc.Content is AlarmsItemEditor vs) &&
                        (new Hibernated(dc.Content as AlarmsItemEditor).Match(h, out bool _)))
                    {
                        return null;
                    }
                }

                var item = mw.Project.FindItemByName<AlarmsItem>(h._Name);

                if (item != null)
                {
                    // The editor is returned before its data exists. The sync check and load run
                    // later on the window dispatcher, and if either fails the container is closed;
                    // by then the caller already holds the editor, so failure is signalled only by
                    // that close.
                    retVal = new AlarmsItemEditor(container, item);
					mw.Window.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The sync check runs before LoadData, so the editor data is loaded from
                        // the local file after any transfer from the controller.
                        if (!retVal.EnsureInSyncWithController())
                            retVal = null;
                        else if (!retVal.LoadData())
                            retVal = null;
                        if (retVal == null)
                        {
                            container.Close();
                        }
				   }),System.Windows.Threading.DispatcherPriority.Normal);
				}
            }
            return retVal;
        }
        
        /// <summary>
        /// Downloads the item when the local file is missing or the controller's CRC check fails,
        /// then reloads the item content. A failed transfer is reported and returns false. A
        /// missing file skips the CRC check by short-circuit, and a present, matching file
        /// transfers nothing.
        /// </summary>
        private bool EnsureInSyncWithController()
        {
            IController controller = Item.Project.Controller;
            if (!File.Exists(Item.FileNameAndPath) || !controller.ProgramCRCCheck(Item))
            {
                if (!controller.TransferFromController(Item))
                {
                    MPErrorReport.ReportError(MPSingletons.MainWindow, Jalvador.SharedLibrary.Properties.Localizable.ErrProgramDownloadError, new Exception(string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrCannotDownload_0_ProgramFromController, Item.DisplayName)));
                    return false;
                }
                // Reloads the item from the freshly downloaded file before LoadData reads it.
                Item.LoadContent();
            }
            return true;
        }

        /// <summary>
        /// Depending on this editor Hibernator to go and create an editor to a document content,
        /// install it in a document content, and then activate the document content.
        /// </summary>
        /// <param name="container">container to install the editor's IDocumentControl into</param>
        /// <param name="hibernated">Hibernation item to use to create the editor</param>
        /// <param name="activate">true to activate the document container after installing it, false to just install (deactivate then)</param>
        /// <returns>The editor create, or null on error.</returns>
        internal new static IDocumentControl InstallInDocumentContent(IDocumentContainer container, AlarmsItemEditor.Hibernated hibernated, bool activate)
        {
            // On success the container gets the item's display name as title, the editor as
            // content and the item as DataContext. Its Closed event is hooked for cleanup, and
            // activate chooses between Activate and a plain Install.
            var retVal = AlarmsItemEditor.CreateFromHibernation(container, hibernated);
            if (retVal == null)
            {
                return null;
            }
            container.Title = retVal.Item.DisplayName;
            container.Content = retVal;
            container.DataContext = retVal.Item;
            // This subscription is what runs container_Closed; the handler removes it again
            // through Container.
            container.Closed += retVal.container_Closed;
            if (activate)
                container.Activate();
            else
                container.Install();
            return retVal;
        }

        /// <summary>
        /// Tear-down order matters. Metadata is unsubscribed, pending data saved and metadata saved
        /// while Item is still set; then the server program and file-state tracker are released and
        /// the remaining events unhooked. Model and Item are cleared last, because the handlers and
        /// setters before them read Item.
        /// </summary>
        void container_Closed(object sender, EventArgs e)
        {
            Item.MetaData.PropertyChanged -= OnAlarmServerMetadata_PropertyChanged;
            if (Container != null)
			    Container.Closed -= container_Closed;
            // Pending edits are saved, and through Save transferred to the controller,
            // automatically on close without asking the user.
            if (IsModified)
            {
                SaveDocument(true);
            }
            Item.SaveMetaData();
            AlarmsServerProgram = null;
            _trackFileStateIgnore?.Dispose();

            Properties.Settings.Default.PropertyChanged -= OnSettingsDefault_PropertyChanged;

            Item.PropertyChanged -= OnAlarmsItem_PropertyChanged;
            var controller = Item.Project?.Controller;
            if(controller != null)
                controller.FileStateChanged -= OnControllerFileStateChanged;

            Model = null;
            // Must come after every use of Item above. Afterwards IsModified reads false and
            // DataPath is empty, and the Item callback clears Model again.
            Item = null;

            // Detaching the grid's items and columns drops its references to the closed data.
            if(__dgAlarms != null)
            {
                __dgAlarms.ItemsSource = null;
                __dgAlarms.Columns.Clear();
            }

        }
        
        /// <summary>
        /// Load in the item's data.
        /// </summary>
        /// <returns>True if success, false if it failed.</returns>
        public bool LoadData()
        {
            // Reads the data from the local file, loads metadata, queues a validation pass, adds
            // mandatory data fields, enables undo collection and publishes the result through
            // Item.Data, which triggers SelectModel. A cancel returns false silently; any other
            // exception shows a warning and returns false.
            AlarmsItemData data;
            try
            {
                data = AlarmsItemData.LoadData(Item.FileNameAndPath, Item.Controller);
                Item.LoadMetaData();

                // ContextIdle is a lower priority than Background, so this pass runs after the
                // model creation that SelectModel queues when Item.Data is set below.
                Dispatcher.BeginInvoke(new Action(() => {

                    data.AlarmNames.ValidationEnabled = true;
                    data.DataFieldNames.ValidationEnabled = true;

                    foreach (ValueSetBase set in data.Alarms)
                    {
                        set.ValidationEnabled = true;
                    }

                    foreach (ValueSetBase set in data.DataFields)
                    {
                        // Only fields whose validation was already on before this pass get an
                        // explicit ValidateAll.
                        bool wasEnabled = set.ValidationEnabled;
                        set.ValidationEnabled = true;

						if (wasEnabled)
							set.ValidateAll();

						// On this editor's first load, every value with errors re-raises its
						// raw-value change.
						if (set.HasValueError && _veryFirstLoad)
						{
							foreach (var dv in set.Values)
							{
								if (dv.HasErrors)
								{
									dv.Raise_RawValueChanged();
								}
							}
						}
					}

					_veryFirstLoad = false;
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);

                // Returning false here leaves Item.Data unchanged, though the validation pass
                // queued above still runs against this data.
                if (!(data.AddMissingMandatoryDataFields(this)))
                    return false;

                // Both the alarm stack and the classes stack start collecting only after the
                // mandatory fields are added.
                data.UndoStack.IsCollecting = true;
                data.Classes.UndoStack.IsCollecting = true;
                Item.Data = data;
                // Cleared after publishing so freshly loaded data, including fields added above,
                // does not count as an unsaved edit.
                Item.Data.IsModified = false;
            }
            catch (CancelableOperationException)
            {
                return false;
            }
            catch (Exception e)
            {
                string info = string.Format(Jalvador.SharedLibrary.Properties.Localizable.Str0LoadFailed, Item.DisplayName);
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), Jalvador.SharedLibrary.Properties.Localizable.StrError, info, e.Message, null, TaskDialogIcon.Error, TaskDialogButton.OK, TaskDialogResult.OK, true);

                return false;
            }
            return true;
        }
        

        /// <summary>
        /// Walks the visual tree depth-first from obj. Every validation error on an element is
        /// cleared and marked again on its binding, re-raising the validation state. The errors are
        /// copied to a list first because ClearInvalid changes the collection being enumerated.
        /// </summary>
        public static void ReMarkInvalid(DependencyObject obj)
        {
            if (Validation.GetHasError(obj))
            {
                var errorList = new List<ValidationError>(Validation.GetErrors(obj));
                foreach (ValidationError err in errorList)
                {
					Validation.ClearInvalid((System.Windows.Data.BindingExpressionBase)err.BindingInError);
					Validation.MarkInvalid((System.Windows.Data.BindingExpressionBase)err.BindingInError, err);
				}
            }
            int childCount = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < childCount; i++)
            {
                var subObj = VisualTreeHelper.GetChild(obj, i);
                ReMarkInvalid(subObj);
            }
        }

        /// <summary>
        /// If data has changed, save to disk, transfer to the controller and notify it that the alarm definitions changed.
        /// </summary>
        void Save()
        {
            // Nothing happens unless the item is modified. The file is written, then transferred
            // with a CRC-check flag. A failed transfer is only logged, and the item is still
            // marked unmodified, so the save command is disabled until the next edit.
            if (Item.IsModified)
            {
                Item.SaveData();
                IController controller = Item.Controller;
                TransferToControllerContext ctx = new TransferToControllerContext(TransferToControllerFlags.CRCCheck, null);
                bool success = controller.TransferToController(Item, ctx);
                if (!success)
                {
                    Logger.LogMessage(LogMessageType.Error, ctx.error?.ErrorString ?? string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrFailedToTransfer_0_ToController, Item.ItemName));
                }
                Item.IsModified = false;
                Item.SaveMetaData();

                if (success)
                {
                    try
                    {
                        // Runs only after a successful transfer, sending a fixed notification
                        // string on the controller's command queue inside a cancelable background
                        // operation. A cancel is ignored here, while other exceptions reach the
                        // caller.
                        CancelableOperation.ExecuteInThread(new Action<SimpleCommunicationsContext>((oc) =>
                        {
                            string notification = "%[ALARM DEFCHANGE]";
                            CHANNEL9.SendNotification(controller.CommandQueue, notification, oc);
                        }), new SimpleCommunicationsContext(), 200);

                    }
                    catch (CancelableOperationException)
                    {
                        // swallow if cancel was serviced
                    }

                }
            }

        }

        #region Event Handlers



        #region Undo/Redo

        private void Cmd_ExportCSV_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Export is enabled only when loaded data has at least one data field; for example,
            // zero fields disables it.
            e.CanExecute = (Item?.Data?.DataFields != null && Item.Data.DataFields.Count > 0);
        }

        private void Cmd_ExportCSV_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Item.Data.ExportCSVFile(this);
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
            }
        }

        private void Cmd_ImportCSV_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
           e.CanExecute = true;
        }

        /// <summary>
        /// When alarms exist the user must confirm losing them. On OK the CSV is parsed with the
        /// current classes, mandatory fields are added, and the result replaces Item.Data, which
        /// rebuilds the model. A null result or a failed mandatory-field step keeps the current
        /// data, and exceptions are shown as warnings.
        /// </summary>
        private void Cmd_ImportCSV_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (Item?.Data?.Alarms?.Count > 0)
                if (MPMessageBox.Show(MPMessageBox.Outlook.OKCancel, this, Jalvador.SharedLibrary.Properties.Localizable.StrWarning, Jalvador.PlugIns.AlarmSupport.Properties.Localizable.StrTheCurrentAlarmDefinitionsWillBeLost_, TaskDialogButton.Cancel, TaskDialogResult.Cancel, true) != TaskDialogResult.OK)
                    return;            

            try
            {
               AlarmsItemData newData = AlarmsItemData.ImportCSVFile(this, Item, Item?.Data?.Classes);
               if(newData != null)
                {
                    if ((newData.AddMissingMandatoryDataFields(this)))
                    {
                        Item.Data = newData;
                    }
                }
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
            }
        }

        private void Cmd_InsertColumn_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Column insertion needs a model, because AddNewDataGridColumn calls it without a null
            // check.
            e.CanExecute = Model != null;
        }

        private void Cmd_InsertColumn_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // optionally, column at selected position at insertAt

            int insertAt = -1;             // default to "at end"
            // An InsertInfo parameter supplies the position; -1 means append at the end.
            InsertInfo info = e.Parameter as InsertInfo;
            if (info != null)
            {
                insertAt = info.InsertPos;
            }
            AddNewDataGridColumn(insertAt, false, e.OriginalSource);
        }

        private void AddNewDataGridColumn(int insertAt, bool isAttribute, object uiSender)
        {
            // The model can refuse depending on the UI element that raised the command.
            if (!Model.CanAddColumn(uiSender))
                return;

            Model.AddNewDataGridColumn(insertAt, isAttribute);
        }


        private void Cmd_Rename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
           // Renaming is offered only for data fields that are neither mandatory nor protected
           // from deletion.
           e.CanExecute = (e.Parameter is NameValue nv) && !nv.DataField.IsMandatory && nv.DataField.CanDelete;
        }

        private void Cmd_Rename_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is NameValue nv)
            {
                // The same rule is reapplied, so a request on a protected field switches editing
                // off rather than on.
                nv.IsEditing = !nv.DataField.IsMandatory && nv.DataField.CanDelete;
            };
        }

        private void Cmd_CopyId_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is DataValue;
        }

        private void Cmd_CopyId_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var dataVal = e.Parameter as DataValue;
            if (dataVal != null)
            {
                // Copies the value's raw text to the clipboard.
                Clipboard.SetText(dataVal.RawValue);
            }
        }

        private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Accepts a value set directly, or a NameValue through its owner. A NameValue without
            // an owner, or any other parameter, disables the command.
            if (e.Parameter is ValueSetBase vs)
            {
                e.CanExecute = vs.CanDelete;
                return;
            }
            else if (e.Parameter is NameValue nv)
            {
                e.CanExecute = nv.Owner?.CanDelete ?? false;
                return;
            }
            e.CanExecute = false;
        }

        private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ValueSetBase vs = e.Parameter as ValueSetBase;
            if (vs == null)
            {
                if (e.Parameter is NameValue nv)
                {
                    vs = nv.Owner;
                }
            }
            // Execution also rejects mandatory sets, which CanExecute does not test.
            if (vs != null && !vs.IsMandatory && vs.CanDelete)
            {
                Model.DeleteDataGridColumn(vs);
            }

        }

        /// <summary>
        /// Selects the new row at once and then, at Background priority, starts editing its name
        /// only if the selection is still that row. Returns null when the model refuses or creates
        /// nothing.
        /// </summary>
        private ValueSetBase AddNewDataGridRow(int insertAt, bool isAttribute, bool insertCopy, object uiSender)
        {
            if (!Model.CanAddRow(uiSender))
                return null;

            ValueSetBase newRow = Model.AddNewDataGridRow(insertAt, isAttribute, insertCopy);

            if (newRow != null)
            {
                SelectedRow = newRow;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (SelectedRow == newRow)
                    {
                        // Name editing starts only after the grid has processed the selection
                        // change.
                        newRow.Name.IsEditing = true;
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }

            return newRow;
        }

        private void Cmd_InsertRow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Row insertion needs a model, because AddNewDataGridRow calls it without a null
            // check.
            e.CanExecute = (Model != null);
        }
        private void Cmd_InsertRow_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // optionally, row at selected position at insertAt

            int insertAt = -1;             // default to "at end"
            InsertInfo info = e.Parameter as InsertInfo;
            if (info != null)
            {
                insertAt = info.InsertPos;
                bool insertCopy = info.InsertCopy;
                if (insertCopy)
                {
                    // A copy request is forwarded with the same arguments, and the copy handler
                    // reads position and copy flag again from the InsertInfo.
                    Cmd_InsertRowCopy_Execute(sender, e);
                    return;
                }
            }
            AddNewDataGridRow(insertAt, false, false, sender);
        }

        private void Cmd_InsertRowCopy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (Item?.Data != null && Model != null);
        }

        private void Cmd_InsertRowCopy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Without an InsertInfo a copy is always made, placed after the selected alarm. For
            // example, a selection at index 2 gives insertAt 3, and a selected alarm not in the
            // list gives Count, the end. With no alarm selected the value stays -1, append.
            int insertAt = -1; // Default to "at end"
            bool insertCopy = false;
            InsertInfo info = e.Parameter as InsertInfo;
            if (info != null)
            {
                insertAt = info.InsertPos;
                insertCopy = info.InsertCopy;
            }
            else
            {
                insertCopy = true;
                if (__dgAlarms.SelectedItem is Alarm selAlarm)
                {
                    if((insertAt = Item.Data.Alarms.IndexOf(selAlarm)) >= 0)
                        insertAt++; // Insert at next row after selected item
                    else
                        insertAt = Item.Data.Alarms.Count;
                }
            }
            AddNewDataGridRow(insertAt, false, insertCopy, sender);

        }

        private void Cmd_GenerateServerProgram_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Generation is enabled only for loaded data without alarm errors.
            e.CanExecute = (Item?.Data != null && !Item.Data.HasAlarmError);
        }

        /// <summary>
        /// Saves pending changes first, then replaces the tracked server program with the one the
        /// item returns, moving the autorun subscription. Unlike Cmd_Save it does not check the
        /// metadata's GenerateServerProgram flag.
        /// </summary>
        public void UpdateServerProgram()
        {
			if (IsModified)
				SaveDocument(true);
			AlarmsServerProgram = Item.UpdateServerProgram(this);
		}

        private void Cmd_GenerateServerProgram_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (Item?.Data != null)
            {
                UpdateServerProgram();
            }
        }


        #endregion

        #region INotifyPropertyChanged impl

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Shared add/delete button. With a value-set data context it deletes that row; without one
        /// it appends a new row.
        /// </summary>
        private void ButtonDeleteAdd_Click(object sender, RoutedEventArgs e)
        {
            var ctrl = sender.GetDataContext<ValueSetBase>();
            if (ctrl == null)
            {
                // Holding Ctrl when clicking makes the appended row a copy.
                AddNewDataGridRow(-1, false, ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control), sender);
                return;
            }
            Model.DeleteDataGridRow(ctrl);
        }

        /// <summary>
        /// Column reordering is forwarded to the model only while one exists.
        /// </summary>
        private void __dgAlarms_ColumnReordering(object sender, DataGridColumnReorderingEventArgs e)
        {
            if (Model != null)
            {
                Model.ColumnReordering(sender, e);
            }
        }
        private void __dgAlarms_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            if (Model != null)
            {
                Model.ColumnReordered(sender as DataGrid, e);
            }
        }

        /// <summary>
        /// Records the row under the pointer before the drag starts, so the model's row data is
        /// captured first.
        /// </summary>
        private void AlarmDragGripper_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int rowIndex = DragAndMoveManager<ValueSetBase>.GetContainerCurrentRowIndex(e.GetPosition, __dgAlarms);
            initialRowAlarmColumn = Model.GetRowData(rowIndex);
            DragAndMoveManager<ValueSetBase>.StartDragging(__dgAlarms, e);

        }

        /// <summary>
        /// Drops are forwarded to the model when one exists.
        /// </summary>
        private void AlarmRows_Drop(object sender, DragEventArgs e)
        {
            Model?.AlarmRows_Drop(sender, e);
        }

        /// <summary>
        /// Converts the pointer to screen coordinates so both insert bars place their buttons in
        /// one shared coordinate space.
        /// </summary>
        private void On__dgAlarms_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            IInputElement ie = sender as IInputElement;
            if (ie != null)
            {
                System.Windows.Media.Visual visual = sender as System.Windows.Media.Visual;
                if (visual != null)
                {
                    Point p = visual.PointToScreen(e.GetPosition(ie));
                    __TopInsertBar.SetInsertBtnPosFromScreenPoint(p);
					__LeftInsertbar.SetInsertBtnPosFromScreenPoint(p);
				}
            }
        }

        /// <summary>
        /// Without a model every column-insert candidate is rejected.
        /// </summary>
        private void OnTopControlBar_Filter(object sender, InsertColumnControlBar.IFilterCheckArgs e)
        {
            if (Model != null)
                Model.FillInsertColumnFilter(e);
            else
                e.Reject = true;
        }

        /// <summary>
        /// Without a model every row-insert candidate is rejected.
        /// </summary>
        private void OnLeftControlBar_Filter(object sender, InsertRowControlBar.IFilterCheckArgs e)
        {
            if (Model != null)
                Model.FillInsertRowFilter(e);
            else
                e.Reject = true;
        }

        public void DbgClear()
        {
        }

        /// <summary>
        /// A header double-click starts renaming only for deletable sets and leaves a name that is
        /// already being edited alone.
        /// </summary>
        private void OnColumnHeader_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var ctrl = sender.GetDataContext<ValueSetBase>();
            if (ctrl != null && !ctrl.Name.IsEditing)
            {
                ctrl.Name.IsEditing = ctrl.CanDelete;
            }
        }

        /// <summary>
        /// Losing focus commits by leaving edit mode; shared by both lost-focus handlers below.
        /// </summary>
        private void OnNameEditorLostFocus(object sender, RoutedEventArgs e)
        {
            NameValue ns = sender.GetDataContext<NameValue>();
            if (ns != null && ns.IsEditing)
            {
                ns.IsEditing = false;
            }
        }

        private void OnNameEditor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OnNameEditorLostFocus(sender, e);
        }

        public void OnNameEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            OnNameEditorLostFocus(sender, e);
        }

        /// <summary>
        /// Escape cancels the edit through CancelEdit, and Return commits by leaving edit mode.
        /// </summary>
        private void OnNameEditor_KeyDown(object sender, KeyEventArgs e)
        {
            NameValue ns = sender.GetDataContext<NameValue>();
            if (ns != null)
            {
                if (e.Key == Key.Escape)
                    ns.CancelEdit();
                else if (e.Key == Key.Return)
                    ns.IsEditing = false;
            }
        }
        #endregion

        private void OnValueNameEdit_Click(object sender, RoutedEventArgs e)
        {

            ValueSetBase set = sender.GetDataContext<ValueSetBase>();
            // Editing is turned on only for deletable sets; otherwise the value is set to false.
            if (set != null)
            {
                set.Name.IsEditing = set.CanDelete;
            }
        }


        /// <summary>
        /// Moves focus to the next cell with an error; needs a model.
        /// </summary>
        private void OnBtnFocusNextError_Click(object sender, RoutedEventArgs e)
        {
            Model.FocusNextErrorCell();
        }

        /// <summary>
        /// The result of the item's SuggestAddPackage call for this editor.
        /// </summary>
        private bool EnsureEditingPrerequisites()
        {
            return Item.SuggestAddPackage(this);
        }

        /// <summary>
        /// Deactivates the current model, syncs with the controller and reloads. If loading fails
        /// the container is closed when it allows it. IsOutOfSync is cleared only when the sync
        /// step succeeds.
        /// </summary>
        private void OnBtnResync_Click(object sender, RoutedEventArgs e)
        {
            Model?.Deactivate();

            if (this.EnsureInSyncWithController())
            {
                if (!LoadData())
                {
                    if (Container.CanClose)
                        Container.Close();
                }

                IsOutOfSync = false;
            }
        }

        /// <summary>
        /// Mirrors the autorun process and the autorun flag from the tracked server program into
        /// the item's metadata.
        /// </summary>
        private void OnAlarmServerProgram_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(IRunnableItem.AutorunProcess))
            {
  				Item.MetaData.AutoRunOnProcess = ((IRunnableItem)AlarmsServerProgram).AutorunProcess;
			}
            else if (e.PropertyName == nameof(IRunnableItem.IsAutorun))
            {
				Item.MetaData.AutoRunEnabled = ((IRunnableItem)AlarmsServerProgram).IsAutorun;
			}
        }

		/// <summary>
		/// Pushes metadata changes to the server program. A process change applies only while
		/// autorun is on, and enabling autorun writes the process before the flag. Writes happen
		/// only when values differ, which stops the echo with OnAlarmServerProgram_PropertyChanged.
		/// </summary>
		private void OnAlarmServerMetadata_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (!(AlarmsServerProgram is IRunnableItem ri))
				return; // Shouldn't happen here ever

            if (AlarmsServerProgram != null)
            {

                if (e.PropertyName == nameof(Item.MetaData.AutoRunOnProcess))
                {
					if (ri.AutorunProcess != Item.MetaData.AutoRunOnProcess && ri.IsAutorun)
					{
						ri.AutorunProcess = Item.MetaData.AutoRunOnProcess;
					}
				}
                else if (e.PropertyName == nameof(Item.MetaData.AutoRunEnabled))
                {
					if (ri.IsAutorun != Item.MetaData.AutoRunEnabled)
					{
                        if(Item.MetaData.AutoRunEnabled)
							ri.AutorunProcess = Item.MetaData.AutoRunOnProcess;
						ri.IsAutorun = Item.MetaData.AutoRunEnabled;
					}
				}
			}
		}

		/// <summary>
		/// Looks the process up by number on the controller. A local copy is passed by ref so the
		/// entry's ProcessNum is not altered; no process means unused with an empty program name.
		/// </summary>
		private void UpdateComboListItem(ProcessAffinityItem ppai)
        {
            // Find process status
            int procNum = ppai.ProcessNum;      
            var process = Item.Project.Controller.FindProcessOrDefault(ref procNum, null);
            ppai.IsUsed = process != null;
            ppai.ProgramName = process != null ? process.MainModule.ItemName : string.Empty;
        }

        /// <summary>
        /// Entries are refreshed each time the drop-down opens, so they show the controller's
        /// current state.
        /// </summary>
        private void OnDropDownOpened(object sender, EventArgs e)
        {
            foreach (ProcessAffinityItem ppai in ProcessAffinities)
            {
                UpdateComboListItem(ppai);
            }
        }

        /// <summary>
        /// Holding either Ctrl key switches row insertion to copy mode, and releasing it in
        /// OnEditor_PreviewKeyUp switches it back.
        /// </summary>
        private void OnEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.LeftCtrl ||
                e.Key == Key.RightCtrl) && Model?.RowInsertInfo != null)
                Model.RowInsertInfo.InsertCopy = true;
        }

        private void OnEditor_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.LeftCtrl ||
                e.Key == Key.RightCtrl) && Model?.RowInsertInfo != null)
                Model.RowInsertInfo.InsertCopy = false;
        }

        /// <summary>
        /// Switches the generation panel's template by the program type in the selected item's Tag;
        /// other types keep the current template. The server program is then resolved again from
        /// the metadata.
        /// </summary>
        private void OnGeneratorPanel_TargetTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && Item != null)
            {
                if (cb.SelectedItem is ComboBoxItem cbi)
                {
                    switch ((ProgramType_t)cbi.Tag)
                    {
                        case ProgramType_t.basic:
                            __GenerationPanel.ContentTemplate = Resources["dtGeneratopPanel_BAS"] as DataTemplate;
                            break;
                        case ProgramType_t.basicLibrary:
                            __GenerationPanel.ContentTemplate = Resources["dtGeneratopPanel_BASLIB"] as DataTemplate;
                            break;
                    }
                }
                AlarmsServerProgram = AlarmServerGenerator.GetAlarmServerProgram(Item.MetaData.AlarmServerProgram, Item.MetaData.TargetProgramType, false, Item.Project);
            }
        }

        private void OnTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fire State change for UI state CanExecute updates of Undo/Redo buttons etc..
            OnUndoStack_StateChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only a string tooltip is shown, in the help popup resource placed below the button; any
        /// other tooltip does nothing.
        /// </summary>
        private void OnBtnInfo_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement) is FrameworkElement btn)
            {
                if (btn.ToolTip != null)
                {
                    if (btn.ToolTip is String text)
                    {
                        ErrorTooltip popup = btn.TryFindResource("helpPopup") as ErrorTooltip;
                        popup?.Show(btn, text, true, true, 0, System.Windows.Controls.Primitives.PlacementMode.Bottom);
                    }
                }
            }
        }
        #endregion
    }
}
