/*
 * Hosts a WPF document editor for a recipe item. It reads the item's file into two cross-linked
 * collections, recipes and ingredients, where each cell is a single RecipeValue held by both one
 * recipe and one ingredient. It then picks a horizontal or vertical view model from a user setting
 * to render them in a data grid. Edits come back through RecipeValueChanged and
 * RecipeNameChanging, which mark the document modified and record undo actions on the editor's
 * UndoStack. Saving rewrites the file with its header values and transfers it to the controller,
 * while controller file-state events and a CRC check decide when the editor must resync.
 * Hibernation types let the host reopen the editor by item name, and CSV import and export carry
 * recipes in and out, with attribute columns marked by a prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections;
using System.ComponentModel;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Windows.Media;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.PlugIns.RecipeSupport.Views.ViewModels;
using Jalvador.SharedLibrary.DataGridTools;
using System.Xml.Linq;

namespace Jalvador.PlugIns.RecipeSupport
{
    public partial class RecipeItemEditor  : UserControl, IDocumentControl, IHelp, IDocumentEditor, INotifyPropertyChanged, IModified
    {
        #region IDocumentControl
        /// <summary>
        /// Fixed help key; it does not depend on which recipe item is open.
        /// </summary>
        public string HelpKeyword { get { return "MotionPerfect/Recipe_Support"; } }
        /// <summary>
        /// Returns null: this editor supplies no toolbars of its own to its container.
        /// </summary>
        public IToolBarContainer ToolBars { get { return null; } }
        public IDocumentControlSettings Settings { get { return null; } }
        /// <summary>
        /// Path from the item's group to the item. The Where drops nulls, so with no item the
        /// sequence is empty, and with an item that has no group it holds only the item.
        /// </summary>
        public System.Collections.IEnumerable DataPath { get { return new object[] { Item != null ? Item.Group : null, Item }.Where(p => p != null); } }
        #endregion

        /// <summary>
        /// Set once in the constructor, which rejects null, so it is non-null for the editor's
        /// lifetime.
        /// </summary>
        public RecipeItem Item { get { return _item; } }
        /// <summary>
        /// Created once in the constructor and cross-linked with Ingredients. LoadData clears and
        /// refills this instance rather than replacing it, so anything bound to it stays attached.
        /// </summary>
        public RecipeCollection<RecipeBase> Recipes { get; private set; }
        public RecipeCollection<RecipeBase> Ingredients { get; private set; }

        /// <summary>
        /// Starts true; Cmd_HideAttributes_Execute passes the current value to the model's
        /// SetAttributesVisible.
        /// </summary>
        private bool _showAll = true;
        public bool ShowAll
        {
            get { return _showAll; }
            set
            {
                // Raises PropertyChanged only on a real change, so setting the same value twice
                // notifies once.
                if (_showAll != value)
                {
                    _showAll = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// The view model that currently owns the grid; SelectModel assigns either _vmHorizontal or
        /// _vmVertical, and LoadData sets it to null before reloading.
        /// </summary>
        private Base_VM _model = null;
        public Base_VM Model
        {
            get { return _model; }
            set
            {
                // Order matters: the old model is deactivated and the grid's columns and items are
                // cleared before the new model is stored, so the incoming model starts from an
                // empty grid. PropertyChanged is raised before Activate runs on the new model.
                if (_model != value)
                {
                    if (_model != null) _model.Deactivate();

                    // Guards the case where the grid field does not exist yet, for example if
                    // Model is assigned before InitializeComponent has created it.
                    if (__dgRecipes!=null)
                    {
                        __dgRecipes.Columns.Clear();
                        __dgRecipes.ItemsSource = null;
                    }
                    _model = value;

                    NotifyPropertyChanged();
                    if (_model != null) _model.Activate();
                }
            }
        }

        /// <summary>
        /// Hash codes passed in through RegisterRecipeError and UnregisterRecipeError. Because it
        /// is a set, registering the same code twice counts once, and a single unregister removes
        /// it.
        /// </summary>
        HashSet<int> _recipesWithErrors = new HashSet<int>();
        public bool HasRecipeError { get { return _recipesWithErrors.Count>0; } }

        #region Undo/Redo support

        /// <summary>
        /// The constructor hooks StateUpdated to refresh Cmd_Undo and Cmd_Redo. Load turns
        /// IsCollecting off while it fills the collections, so loading is never recorded.
        /// </summary>
        public BaseLib.UndoStack UndoStack { get; } = new BaseLib.UndoStack();

        /// <summary>
        /// Undoable rename of a recipe or ingredient. The old name is read from the target when the
        /// action is built, so the action must be created before the new name is applied;
        /// RecipeNameChanging supplies only the new name.
        /// </summary>
        internal class NameChangedUndoAction : Jalvador.BaseLib.IUndoAction, Jalvador.BaseLib.INamed
        {
            RecipeBase _target;
            string _oldValue;
            string _newValue;
            public string Name { get; } = Localizable.StrNameChanged;

            public NameChangedUndoAction(RecipeBase target, string newValue)
            {
                _target = target;
                _oldValue = target.Name;
                _newValue = newValue;
            }

            public void Undo()
            {
                _target.Name = _oldValue;
            }

            public void Redo()
            {
                _target.Name = _newValue;
            }

            /// <summary>
            /// Records nothing unless the stack is collecting. If the action on top of the stack is
            /// already a rename of this same target, only its new value is replaced, so consecutive
            /// edits to one name collapse into a single undo step. For example, renaming to "A",
            /// then "AB", then "ABC" leaves one action whose Undo restores the name held before
            /// "A".
            /// </summary>
            public static void Register(BaseLib.UndoStack stack, RecipeBase target, string newValue)
            {
                if (stack.IsCollecting)
                {
                    NameChangedUndoAction action = stack.FirstToUndo as RecipeItemEditor.NameChangedUndoAction;
                    if (action != null && action._target == target)
                    {
                        action._newValue = newValue;
                    }
                    else
                    {
                        action = new NameChangedUndoAction(target, newValue);
                        stack.AddAction(action);
                    }
                }
            }
        }

        /// <summary>
        /// Undoable change of one cell's raw value. Unlike the rename action, the caller passes the
        /// old value explicitly, because RecipeValueChanged runs after the value has already
        /// changed.
        /// </summary>
        internal class ValueChangedUndoAction : Jalvador.BaseLib.IUndoAction, Jalvador.BaseLib.INamed
        {
            RecipeValue _target;
            string _oldValue;
            string _newValue;
            public string Name { get; } = Localizable.StrValueChanged;

            public ValueChangedUndoAction(RecipeValue target, string oldValue, string newValue)
            {
                _target = target;
                _oldValue = oldValue;
                _newValue = newValue;
            }

            public void Undo()
            {
                _target.RawValue = _oldValue;
            }

            public void Redo()
            {
                _target.RawValue = _newValue;
            }
            /// <summary>
            /// Same merge rule as the rename action: a further change to the cell on top of the
            /// stack only updates that action's new value, and the first recorded old value is
            /// kept. For example, editing "1"→"2"→"3" on one cell gives one action whose Undo
            /// writes "1" back.
            /// </summary>
            public static void Register(BaseLib.UndoStack stack, RecipeValue target, string oldValue, string newValue)
            {
                if (stack.IsCollecting)
                {
                    ValueChangedUndoAction action = stack.FirstToUndo as RecipeItemEditor.ValueChangedUndoAction;
                    if (action != null && action._target == target)
                    {
                        action._newValue = newValue;
                    }
                    else
                    {
                        action = new ValueChangedUndoAction(target, oldValue, newValue);
                        stack.AddAction(action);
                    }
                }
            }
        }

        /// <summary>
        /// Undoable insertion or removal of a recipe or ingredient. It captures the owning
        /// collection and position at construction and replays through the editor's current Model,
        /// so the view model updates the grid along with the data. A Model must therefore be set
        /// whenever Undo or Redo runs.
        /// </summary>
        internal class RecipeAddRemoveUndoAction : BaseLib.IUndoAction, BaseLib.INamed
        {
            RecipeBase _target;
            RecipeCollection<RecipeBase> _collection;
            int _index;
            RecipeItemEditor _editor;
            Action _action;
            public string Name { get; } = Properties.Localizable.StrRecipeDeleted;

            /// <summary>
            /// Names what the recorded action did: for Add, Undo removes the target and Redo
            /// reinserts it; for Remove, the reverse.
            /// </summary>
            public enum Action
            {
                Add,
                Remove
            }

            /// <summary>
            /// The target must currently sit in a collection. An Add action therefore has to be
            /// built after the insertion, and a Remove action before the removal; otherwise the
            /// constructor throws.
            /// </summary>
            public RecipeAddRemoveUndoAction(RecipeBase target, RecipeItemEditor editor, Action action)
            {
                if (target == null) throw new ArgumentNullException("target");
                if (editor == null) throw new ArgumentNullException("editor");
                _target = target;
                _editor = editor;
                _action = action;
                _collection = _target.ContainerCollection;
                if (_collection == null) throw new ApplicationException("Target already detachet");
                _index = _collection.IndexOf(target); //expensive - cannot store - may need proper solution to indexes

                // A target that names a collection but is not found in it is also rejected, so
                // _index is always a valid position at the time of recording.
                if (_index < 0) throw new ApplicationException("Target not in the collection");
            }

            public void Undo()
            {
                if (_action == Action.Add)
                    _editor.Model.Remove(_target, _index, _collection);
                else
                    _editor.Model.Add(_target, _index, _collection);
            }

            public void Redo()
            {
                if (_action == Action.Add)
                    _editor.Model.Add(_target, _index, _collection);
                else
                    _editor.Model.Remove(_target, _index, _collection);
            }

        }

        /// <summary>
        /// Undoable reorder within one collection. It stores both positions and calls Move on the
        /// collection directly rather than going through the Model. Undo moves the item from
        /// newIndex back to oldIndex. The constructor rejects negative indexes but does not check
        /// them against the collection's count.
        /// </summary>
        internal class RecipeMoveUndoAction : BaseLib.IUndoAction, BaseLib.INamed
        {
            RecipeBase _target;
            RecipeCollection<RecipeBase> _collection;
            int _oldIndex;
            int _newIndex;
            RecipeItemEditor _editor;

            public RecipeMoveUndoAction(RecipeBase target, RecipeItemEditor editor, int oldIndex, int newIndex, string name)
            {
                if (target == null) throw new ArgumentNullException("target");
                if (editor == null) throw new ArgumentNullException("editor");

                _target = target;
                _editor = editor;
                _oldIndex = oldIndex;
                _newIndex = newIndex;
                _collection = _target.ContainerCollection;

                if (_oldIndex < 0) throw new IndexOutOfRangeException("oldIndex");
                if (_newIndex < 0) throw new IndexOutOfRangeException("newIndex");

                Name = name;
            }

            public string Name { get; private set; }

            public void Undo()
            {
                _collection.Move(_newIndex, _oldIndex);
            }

            public void Redo()
            {
                _collection.Move(_oldIndex, _newIndex);
            }

        }
        #endregion

        /// <summary>
        /// Returns true once Save has run. Save writes only when IsModified is set, so calling this
        /// on an unchanged document does nothing and still reports true.
        /// </summary>
        public bool SaveDocument(bool messageOnError)
        {
            Save();
            return true;
        }

        public bool IsModified
        {
            // With no item loaded the editor reports itself as modified.
            get { return Item?.IsModified ?? true; }
            set
            {
                // The flag is stored on the item itself. Cmd_Save is static and shared by every
                // open editor, so raising its CanExecuteChanged re-queries the Save state wherever
                // that command is bound.
                if (Item != null
                    && Item.IsModified != value)
                {
                    Item.IsModified = value;
                    NotifyPropertyChanged();
                    Cmd_Save.RaiseCanExecuteChanged();
                }
            }
        }

        public bool IsLocked { get { return false; } }

        public bool IsIncludedByRunningProgram { get { return false; } }

        public IProjectItem Document { get { return Item; } }

        RecipeItem _item;

        /// <summary>
        /// Its Closed event is subscribed in the constructor and released in OnContainer_Closed.
        /// </summary>
        IDocumentContainer _container;



        /// <summary>
        /// Both view models are built once in the constructor and reused; SelectModel only swaps
        /// which one is the current Model.
        /// </summary>
        VM_HorizontalRecipe _vmHorizontal;
        VM_VerticalRecipe _vmVertical;



        /// <summary>
        /// Only during the first Load do values with errors have their change notification
        /// re-raised after validation; later loads skip that step.
        /// </summary>
        bool _veryFirstLoad = true;

        /// <summary>
        /// Key/value pairs read from the file header line in LoadData. Save updates them and writes
        /// them back, so header entries the editor does not use are kept through a save.
        /// </summary>
        List<KeyValuePair<string, string>> _hdrValues;

        /// <summary>
        /// Activate internal resources - call before real usage
        /// </summary>
        /// <param name="container"></param>
        /// <param name="item"></param>
        public RecipeItemEditor(IDocumentContainer container, RecipeItem item)
        {
            // Each collection points at the other as its CrossCollection, pairing the recipe axis
            // with the ingredient axis.
            Recipes = new RecipeCollection<RecipeBase>(this);
            Ingredients = new RecipeCollection<RecipeBase>(this);
            Recipes.CrossCollection = Ingredients;
            Ingredients.CrossCollection = Recipes;

            _vmHorizontal = new VM_HorizontalRecipe(this);
            _vmVertical = new VM_VerticalRecipe(this);

            // Built before the file is read; LoadData later sets its RawValue from the header.
            _recipeIndexTargetValue = new RecipeIndexTargetValue(this);

            // XAML bindings resolve against the editor itself, for example Model, ShowAll and
            // IsModified.
            this.DataContext = this;

            // The null checks run after the collections and view models are built, so a null
            // argument throws from the middle of construction.
            _container = container ?? throw new System.ArgumentNullException("container");
            _container.Closed += OnContainer_Closed;


            _item = item ?? throw new ArgumentNullException("item");


            //We need to initialize independently - we are not created through show dialog.
            InitializeComponent();

            // Settings are process-wide, so every open editor receives orientation changes;
            // OnContainer_Closed removes this handler.
            Properties.Settings.Default.PropertyChanged += OnSettingsDefault_PropertyChanged;

            UndoStack.StateUpdated += delegate (object s, EventArgs e)
            {
                Cmd_Undo.RaiseCanExecuteChanged();
                Cmd_Redo.RaiseCanExecuteChanged();
            };

            // Controller file-state events drive the out-of-sync detection in
            // OnControllerFileStateChanged. Both this subscription and the tracking object are
            // released when the container closes.
            IController fsi = item.Project.Controller;
            fsi.FileStateChanged += OnControllerFileStateChanged;
            _trackFileStateIgnore = new Jalvador.SharedLibrary.ControllerFileStateTrackIgnore(fsi, Item);
        }

        /// <summary>
        /// Undoes every subscription made in the constructor. A second Closed handler,
        /// container_Closed, is attached by InstallInDocumentContent and handles saving.
        /// </summary>
        void OnContainer_Closed(object sender, EventArgs e)
        {
            _container.Closed -= OnContainer_Closed;
            _trackFileStateIgnore?.Dispose();
            Properties.Settings.Default.PropertyChanged -= OnSettingsDefault_PropertyChanged;
            // Uses null-conditional access, so a missing project or controller at close time
            // simply skips the unsubscribe.
            IController fsi = Item?.Project?.Controller;
            if (fsi != null) fsi.FileStateChanged -= OnControllerFileStateChanged;
        }

        ControllerFileStateTrackIgnore _trackFileStateIgnore;
        /// <summary>
        /// Counts Changed events for this file seen since the last Run event.
        /// </summary>
        int _changesOutOfSync = 0;
        /// <summary>
        /// Mark local program changes active untill a run event is detected - so state can be determined
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="e"></param>
        void OnControllerFileStateChanged(object controller, ControllerFileStateEventArgs e)
        {
            // Events for other files are ignored; matching is by the item's name.
            if (e.FileName == Item.ItemName)
            {
                // A Run event after at least one Changed event resets the count and sets
                // IsOutOfSync, which also clears IsModified. For example, Changed, Changed, Run
                // gives a count of 2, then 0 with the flag set. A Run with no prior Changed does
                // nothing.
                if (e.FileState == ControllerFileStateEventArgs.State.Changed)
                    _changesOutOfSync++;
                else if (e.FileState == ControllerFileStateEventArgs.State.Run && _changesOutOfSync > 0)
                {
                    _changesOutOfSync = 0;
                    IsOutOfSync = true;
                }
            }
        }

        void OnSettingsDefault_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the orientation setting matters here; it triggers a rebuild with the other view
            // model.
            if (e.PropertyName == nameof(Properties.Settings.RecipesAreRows))
            {
                SelectModel();
            }
        }

        /// <summary>
        /// Opening goes through a hibernation record instead of building an editor directly. The
        /// host then follows the normal path of AwakeIn, InstallInDocumentContent and
        /// CreateFromHibernation.
        /// </summary>
        internal static void RequestOpenEditor(IMainWindow mw, RecipeItem si)
        {
            Hibernated Hibernated = new Hibernated(si);
            mw.OpenDocumentContent(Hibernated, true);
        }

        /// <summary>
        /// Returns null when there is no main window, when an editor for the same item name is
        /// already open (Match compares names only), or when the project has no recipe item of that
        /// name. Otherwise it returns a new editor whose Load and controller sync are queued on the
        /// dispatcher at Normal priority. If either step fails, the container is closed instead of
        /// the return value changing.
        /// </summary>
        internal static RecipeItemEditor CreateFromHibernation(IDocumentContainer container, Hibernated hibernated)
        {
            RecipeItemEditor editor = null;
            IMainWindow mainWindow = MPSingletons.MainWindow;
            if (mainWindow != null)
            {
                //an editor for this item is already open
                foreach (IDocumentContainer openDocument in mainWindow.OpenDocuments)
                {
                    bool completeMatch;
                    RecipeItemEditor openEditor = openDocument.Content as RecipeItemEditor;
                    if (openEditor != null && new Hibernated(openEditor).Match(hibernated, out completeMatch))
                        return null;
                }

                RecipeItem item = mainWindow.Project.FindItemByName<RecipeItem>(hibernated._Name);
                if (item != null)
                {
                    editor = new RecipeItemEditor(container, item);
                    // Deferral lets the caller finish installing the editor in its container
                    // before the file is read and any message box appears.
                    mainWindow.Window.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!editor.Load())
                            editor = null;
                        else if (!editor.EnsureInSyncWithController())
                            editor = null;

                        if (editor == null)
                            container.Close();
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                }
            }
            return editor;
        }

        /// <summary>
        /// Persistent form of an open editor, holding only the item name. It is written as an
        /// element named by s_keyObj with a single name attribute.
        /// </summary>
        internal class Hibernated : IHibernatedContent
        {
            internal string _Name;

            internal const string s_keyObj = "RecipeItem";
            const string s_keyName = "Name";

            //for pooling
            internal static bool MatchKey(string objKey) { return objKey == s_keyObj; }

            /// <summary>
            /// The several constructors only differ in where the name comes from: XML, an item, an
            /// open editor, or a plain string.
            /// </summary>
            internal Hibernated(XElement content) { this.FromXml(content); }
            internal Hibernated(RecipeItem item) { this._Name = item.ItemName; }
            internal Hibernated(RecipeItemEditor source) { this._Name = source.Item.ItemName; }
            internal Hibernated(string programName) { this._Name = programName; }

            /// <summary>
            /// A missing name attribute yields an empty string, which then fails to find any item
            /// in AwakeIn.
            /// </summary>
            public void FromXml(XElement node)
            {
                _Name = node.GetAttributeValueOrDefault<string>(s_keyName, string.Empty);
            }

            public System.Xml.Linq.XElement ToXml()
            {
                return new XElement(s_keyObj, new XAttribute(s_keyName, _Name));
            }

            /// <summary>
            /// Closes the container and returns null when the item no longer exists or the user may
            /// not view it. If installing the editor fails, the container is closed as well. A user
            /// who may view but not edit gets the editor disabled rather than denied.
            /// </summary>
            public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
            {
                RecipeItem I = MPSingletons.MainWindow.Project.FindItemByName<RecipeItem>(_Name);

                if (I == null)
                {
                    container.Close();
                    return null;
                }

                if (!I.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanView))
                {
                    container.Close();
                    return null;
                }

                IDocumentControl C = RecipeItemEditor.InstallInDocumentContent(container, this, activate);
                if (C == null)
                {
                    container.Close();
                }

                if ((C is RecipeItemEditor) && !I.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit)) //not allowed = deny
                {
                    (C as RecipeItemEditor).IsEnabled = false;
                }

                return C;
            }

            /// <summary>
            /// Only another Hibernated with the same name matches, and then completeMatch is set
            /// true; anything else, including null, returns false with completeMatch false.
            /// </summary>
            public bool Match(IHibernatedContent obj, out bool completeMatch)
            {
                completeMatch = false;
                if (obj == null) return false;

                Hibernated other = obj as Hibernated;
                if (other == null) return false;

                if (other._Name != _Name) return false;

                completeMatch = true;
                return true;
            }

        }

        /// <summary>
        /// Lets the host create hibernation records for this editor from XML, from an open editor,
        /// or from a project item, and decide which items it handles. Recipe item descriptors are
        /// the only items it claims.
        /// </summary>
        public class HibernationManager : IHibernationManager
        {
            public string EditorTitle
            {
                get { return Properties.Localizable.StrEditor; }
            }

            public ResourceKey EditorIconKey
            {
                get { return Jalvador.SharedLibrary.Themes.IconSet.ProgramRecipe; }
            }

            /// <summary>
            /// Rebuilds a record from saved XML; the name is read in the Hibernated constructor
            /// through FromXml.
            /// </summary>
            public IHibernatedContent CreateHibernation(XElement element)
            {
                return new Hibernated(element);
            }

            /// <summary>
            /// Returns null for document controls that are not recipe editors.
            /// </summary>
            public IHibernatedContent CreateHibernation(IDocumentControl parameter)
            {
                RecipeItemEditor recipeEditor = parameter as RecipeItemEditor;
                if (recipeEditor == null) return null;

                return new Hibernated(recipeEditor);
            }

            /// <summary>
            /// Returns null for items IsEditorFor rejects; otherwise the record holds only the
            /// item's name.
            /// </summary>
            public IHibernatedContent CreateHibernation(IItemBase program, EditorOpenArgs args)
            {
                if (!this.IsEditorFor(program)) return null;
                return new Hibernated(program.ItemName);
            }

            public bool IsHibernatorOf(IDocumentControl doc)
            {
                return doc is RecipeItemEditor;
            }

            /// <summary>
            /// Ignores the open arguments: any item this manager edits is also opened by default
            /// with this editor.
            /// </summary>
            public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args)
            {
                return this.IsEditorFor(item);
            }

            public bool IsEditorFor(IItemDescriptorBase item)
            {
                return item is RecipeItemDescriptor;
            }

            public bool IsTextEditor
            {
                get { return false; }
            }

            public IDocumentContentSerializer GetSerializer()
            {
                return null; //serializer - not implemented 
            }

            public IItemViewFactory ItemPreviewFactory { get { return null; } }
        }

        #region Resync
        bool _isOutOfSync;
        /// <summary>
        /// Setting it true clears IsModified. Local edits then no longer count as unsaved, and
        /// container_Closed will not write them back. Setting it false leaves IsModified untouched.
        /// </summary>
        public bool IsOutOfSync
        {
            get { return _isOutOfSync; }
            set
            {
                if (_isOutOfSync != value)
                {
                    _isOutOfSync = value;
                    if (IsOutOfSync)
                        IsModified = false;
                    NotifyPropertyChanged();
                }
            }
        }

        #endregion

        #region Document

        public IDocumentContainer Container { get { return _container; } }

        /// <summary>
        /// __Editor comes from the XAML part of this class.
        /// </summary>
        public IInputElement DefaultFocusedElement { get { return __Editor; } }

        //on success returns the document content, 
        internal static IDocumentControl InstallInDocumentContent(IDocumentContainer container, Hibernated hibernated, bool activate)
        {
            // Returns null without touching the container if another editor already shows the item
            // or the item is missing.
            RecipeItemEditor editor = CreateFromHibernation(container, hibernated);
            if (editor == null) return null;

            container.Title = editor.Item.DisplayName;
            container.Content = editor;
            // This handler saves a modified document when the container closes.
            container.Closed += new System.EventHandler(editor.container_Closed);

            //We want to activate this container as it is only placeholder. 
            //  This is no change with respect of the project.
            if (activate) container.Activate();
            else container.Install();

            return editor;
        }

        /// <summary>
        /// Unsubscribes itself and saves only if there are unsaved changes. Because IsModified
        /// reports true with no item, the no-item case also goes to SaveDocument.
        /// </summary>
        void container_Closed(object sender, EventArgs e)
        {
            if (Container != null) Container.Closed -= container_Closed;
            if (IsModified) SaveDocument(true);
        }

        #endregion

        #region File content

        /// <summary>
        /// Each non-blank line's first character selects its kind: an attribute-recipe line, a
        /// plain recipe line, or the file header. Recipe lines split on the value separator, with
        /// the first field holding the marker plus the name and each further field one value per
        /// ingredient, in ingredient order. Ingredients are created by the first attribute line.
        /// Every later line must carry the same number of values, or ApplicationException is
        /// thrown. For example, a first attribute line with two values creates two ingredients, and
        /// a later line with three values aborts the load.
        /// </summary>
        void LoadData(List<string> lines)
        {
            // The old model drops its data and is detached, which clears the grid, before the
            // collections it was showing are emptied. SelectModel at the end attaches a model
            // again asynchronously.
            if (Model != null)
                Model.ClearData();
            Model = null;

            Recipes.Clear();
            Ingredients.Clear();


            // An empty line list leaves both collections empty; SelectModel still runs.
            if (lines.Count > 0) //Ingredients recipe
            {
                for (int pos = 0; pos < lines.Count; pos++)
                {
                    string line = lines[pos];
                    if (string.IsNullOrWhiteSpace(line)) continue; //we have no plan to deal with this type of inconstencies

                    if (line[0] == (char)RecipeItem.hdr_info_recp)
                    {
                        string[] values = line.Split((char)RecipeItem.val_sep);
                        int paramCount = values.Length - 1;

                        // A count mismatch is only an error once ingredients exist; the first
                        // attribute line defines the count.
                        if (paramCount != Ingredients.Count && Ingredients.Count > 0)
                            throw new ApplicationException("Data corrupted or bad format.");

                        if (Ingredients.Count == 0)
                        {
                            for (int col = 0; col < paramCount; col++)
                            {
                                Ingredient ing = new Ingredient();
                                Ingredients.Add(ing);
                            }
                        }
                        // Drops the one-character line marker to get the recipe name.
                        string recipeName = values[0].Substring(1, values[0].Length - 1);
                        // The title row names the ingredients and creates no recipe.
                        if (recipeName == RecipeItem.keyTitle)
                        {
                            for (int col = 0; col < paramCount; col++)
                                Ingredients[col].Name = (string)values[col + 1];
                        }

                        else
                        {
                            // Attribute recipes know whether their name is mandatory; that flag
                            // comes from RecipeItem.IsMandatoryName.
                            RecipeBase recipe = new AttributeRecipe(recipeName, RecipeItem.IsMandatoryName(recipeName));
                            Recipes.Add(recipe);

                            // The type row is matched case-insensitively. Its cells have RawValue
                            // assigned again after construction, so whatever the RawValue setter
                            // does also runs for type cells.
                            bool isType = string.Compare(recipeName, RecipeItem.keyType, true) == 0;

                            for (int col = 0; col < paramCount; col++)
                            {
                                RecipeValue value = new RecipeValue(Ingredients[col], recipe, values[col + 1]);
                                if (isType)
                                    value.RawValue = (string)values[col + 1];

                                // The same RecipeValue object goes into both the ingredient and
                                // the recipe, so a cell edited along one axis is the same cell
                                // seen along the other.
                                Ingredients[col].AddValue(value);

                                recipe.AddValue(value);
                            }
                        }
                    }

                    else if (line[0] == (char)RecipeItem.hdr_recp)
                    {
                        // Plain recipe lines are parsed like attribute lines, but they never
                        // create ingredients; the values are paired with the existing ingredients
                        // by position.
                        string[] values = line.Split((char)RecipeItem.val_sep);
                        int paramCount = values.Length - 1;

                        if (paramCount != Ingredients.Count && Ingredients.Count > 0)
                            throw new ApplicationException("Data corrupted or bad format.");


                        Recipe recipe = new Recipe(values[0].Substring(1, values[0].Length - 1));
                        for (int col = 1; col < values.Length; col++)
                        {
                            RecipeValue value = new RecipeValue(Ingredients[col - 1], recipe, values[col]);
                            recipe.AddValue(value);

                            Ingredients[col - 1].AddValue(value);
                        }
                        Recipes.Add(recipe);
                    }

                    else if (line[0] == (char)RecipeItem.hdr_fh)
                    {
                        int dummy1, dummy2;

                        // Only the header values are kept; the two integer outputs of ReadHeader
                        // are discarded.
                        if (!RecipeItem.ReadHeader(line, out dummy1, out dummy2, out _hdrValues))
                        {
                            throw new ApplicationException("Data header corrupted or bad format.");
                        }

                        // The applied recipe index target is taken from the header; GetHdrValue
                        // receives the key together with the parsed list.
                        LoadedRecipeIndexTarget.RawValue = RecipeItem.GetHdrValue(RecipeItem.keyHdr_AppliedRecipeIndexTarget, _hdrValues);
                    }
                }
            }

            SelectModel();
        }

        #endregion

        #region CSV support
        ///we could use shared library functionality, but for our needs it is too complicated, and for mass imports too slow...
        ///so we do it our way, identical with library

        /*Rationale: column names
          We want to be able to do bond round trip, export/inport.
          Culprit: attributes column.
           Attributes column names might be confused on import with ingredients (values)
          Attributes names are prefixed with a special character; here it is @.
          This way it is possible to share the attribute name and the value name with string constant.
          At the same time, all attribute names must begin with @, hence reservation of the character.
          This is actually feature - see documentation*/
        const string csvFileExt = "csv";
        /// <summary>
        /// Only the first separator is used, both when writing and when parsing lines.
        /// </summary>
        static readonly char[] csvSep = { ',' };
        /// <summary>
        /// Attribute recipe names carry this prefix in CSV headers, and the title column is the
        /// prefix followed by keyTitle.
        /// </summary>
        static readonly string csvAttributeNamePrefix = "@";

        public static readonly RoutedUICommand Cmd_ExportCSV = new RoutedUICommand("Export to csv file", "ExportCSV", typeof(RecipeItemEditor));
        public static readonly RoutedUICommand Cmd_ImportCSV = new RoutedUICommand("Import from csv file", "ImportCSV", typeof(RecipeItemEditor));
        /// <summary>
        /// Save, Undo and Redo are static relay commands shared by all editors, so the editor must
        /// be passed as the command parameter. CanExecute is false for any other parameter.
        /// </summary>
        public static MyRelayCommand Cmd_Save = new MyRelayCommand(p => (p as RecipeItemEditor)?.IsModified == true, p => (p as RecipeItemEditor)?.Save());
        public static readonly RoutedUICommand Cmd_InsertRecipeColumn = new RoutedUICommand("Insert recipe", "InsertRecipeColumn", typeof(RecipeItemEditor));
        public static readonly RoutedUICommand Cmd_InsertAttributeColumn = new RoutedUICommand("Insert attribute", "InsertAttributeColumn", typeof(RecipeItemEditor));
        public static readonly RoutedUICommand Cmd_InsertRecipeRow = new RoutedUICommand("Insert recipe", "InsertRecipeRow", typeof(RecipeItemEditor));
        public static readonly RoutedUICommand Cmd_InsertAttributeRow = new RoutedUICommand("Insert attribute", "InsertAttributeRow", typeof(RecipeItemEditor));
        /// <summary>
        /// The routed commands are tied to the _CanExecute and _Execute handlers further down in
        /// this class.
        /// </summary>
        public static readonly RoutedUICommand Cmd_ChangeOrientation = new RoutedUICommand("Change orientation", "ChangeOrientation", typeof(RecipeItemEditor));
        public static MyRelayCommand Cmd_Undo = new MyRelayCommand(p => (p as RecipeItemEditor)?.UndoStack.CanUndo == true, p => (p as RecipeItemEditor).UndoStack.UndoLast());
        public static MyRelayCommand Cmd_Redo = new MyRelayCommand(p => (p as RecipeItemEditor)?.UndoStack.CanRedo == true, p => (p as RecipeItemEditor).UndoStack.RedoLast());
        public static readonly RoutedUICommand Cmd_HideAttributes = new RoutedUICommand("Hide Attributes", "HideAttributes", typeof(RecipeItemEditor));

        /// <summary>
        /// Shows a selection dialog first, then writes one header row and one row per ingredient.
        /// In the dialog the type row is forced on and locked, and mandatory attributes start
        /// selected. Nothing is written if the dialog is cancelled or nothing is selected. For
        /// example, ingredients X and Y with a type attribute and recipe R1 selected give the rows
        /// "@&lt;title key&gt;,@&lt;type key&gt;,R1", then "X,&lt;type of X&gt;,&lt;R1 value of
        /// X&gt;", then the same for Y.
        /// </summary>
        void ExportCSV(StreamWriter writer, IEnumerable<RecipeBase> recipes)
        {
            int recipes_cnt = (recipes == null ? 0 : recipes.Count());
            if (recipes_cnt == 0)
                return;

            List<RecipeSelectWindow.Item> itm = new List<RecipeSelectWindow.Item>(recipes_cnt);
            foreach (RecipeBase recipe in recipes)
            {
                // The dialog item keeps the recipe's position and, through Element, the recipe
                // itself, so the write loops can read the values back.
                int idx = recipe.GetIndex();
                RecipeSelectWindow.Item i = new RecipeSelectWindow.Item(recipe.Name, recipe.IsAttributeRecipe, idx, -1, false);

                bool isInvariantType = recipe.Name == RecipeItem.keyType;

                bool isMandatory = RecipeItem.IsMandatoryName(recipe.Name);

                i.IsEnabled = !isInvariantType;
                i.IsSelected = isInvariantType | isMandatory;

                i.Element = recipe;
                itm.Add(i);
            }
            RecipeSelectWindow wnd = new RecipeSelectWindow(itm, Localizable.StrExport, Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrSelectRecipesToExport);
            wnd.NewOnlyOption = false;
            wnd.Title = Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrExportRecipes;
            wnd.__ItemsSelector.ItemCheckBoxSelection = true;
            wnd.DisplayItemStatus = false;
            if (!MPSingletons.MainWindow.ShowChildDialog(this, wnd, true).GetValueOrDefault())
                return;

            if (!itm.Any(x => x.IsSelected))
                return;

            // Every field in a row except the first is preceded by a separator; the "first" flag
            // keeps a separator from appearing after the leading name column.
            writer.Write(csvAttributeNamePrefix);

            writer.Write(RecipeItem.keyTitle);
            writer.Write(csvSep[0]);
            bool first = true;
            foreach (RecipeSelectWindow.Item i in itm)
            {
                if (i.IsSelected)
                {
                    RecipeBase recipe = (RecipeBase)i.Element;
                    string name = recipe.Name;
                    if (recipe.IsAttributeRecipe)
                        name = csvAttributeNamePrefix + name;
                    if (!first)
                        writer.Write(csvSep[0]);
                    first = false;
                    writer.Write(CSVFile.Encode(name, csvSep[0]));
                }
            }

            writer.Write('\n');
            // Ingredient y's value in a recipe is ValueAt(y), which relies on each recipe's values
            // being kept in the same order as Ingredients.
            for (int y = 0; y < Ingredients.Count; y++)
            {
                writer.Write(CSVFile.Encode(Ingredients[y].Name, csvSep[0]));
                writer.Write(csvSep[0]);
                first = true;
                foreach (RecipeSelectWindow.Item i in itm)
                {
                    if (i.IsSelected)
                    {
                        if (!first)
                            writer.Write(csvSep[0]);
                        first = false;
                        RecipeBase recipe = (RecipeBase)i.Element;
                        writer.Write((CSVFile.Encode(recipe.ValueAt(y).RawValue, csvSep[0])));
                    }
                }
                writer.Write('\n');
            }
        }

        /// <summary>
        /// Any failure, including dialog or I/O errors, is shown in a message box and not rethrown.
        /// </summary>
        void ExportCSVFile()
        {
            try
            {
                FileSaveDialog saveDialog = new FileSaveDialog(csvFileExt);
                saveDialog.DefaultExt = csvFileExt;
                saveDialog.Filter = Localizable.FilterTextCSVFiles;
                if (saveDialog.ShowDialog(this) == true)
                {
                    using (StreamWriter writer = new StreamWriter(saveDialog.FileName))
                        ExportCSV(writer, Recipes);
                }
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Localizable.StrError, ex.Message);
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison; returns -1 when the item is absent.
        /// </summary>
        static int IndexOf(string[] array, string item)
        {
            for (int i = 0; i < array.Length; i++)
                if (array[i] == item)
                    return i;
            return -1;
        }

        /// <summary>
        /// Flow: parse the whole CSV, validate the title cell, check the row count and ingredient
        /// types, build a dialog item per column, and then import the chosen columns inside one
        /// undo group so the whole import undoes in one step. When the editor holds no plain
        /// recipes and no ingredients, attributes are always imported and ingredients are created
        /// from the CSV rows. Otherwise the CSV must have exactly one row per existing ingredient
        /// plus the title row.
        /// </summary>
        void ImportCSVFile(bool importAttributes)
        {
            bool openedUndoGroup = false;
            try
            {
                FileOpenDialog openDialog = new FileOpenDialog(csvFileExt);
                openDialog.DefaultExt = csvFileExt;
                openDialog.Filter = Localizable.FilterTextCSVFiles;
                if (openDialog.ShowDialog(this) == true)
                {
                    // Open document
                    string fileName = openDialog.FileName;
                    List<string[]> lines = null;

                    using (StreamReader reader = new StreamReader(fileName))
                        lines = ImportCSV(reader);

                    string TitleFieldName = csvAttributeNamePrefix + RecipeItem.keyTitle;

                    if (lines.Count == 0)
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Information, this, Localizable.StrInformation, string.Format(Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrTheFileHasNoContentToImport_));
                        return;
                    }

                    // The first cell of the first row must be the prefixed title name, which also
                    // confirms the prefix convention is in use.
                    if (lines[0][0] != TitleFieldName)
                        throw new ApplicationException(string.Format(Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrDataCorrupted_0_NotFound, TitleFieldName));

                    string errors = null;

                    if (Recipes.Count(x => x.IsAttributeRecipe == false) == 0 && Ingredients.Count == 0)
                        importAttributes = true;
                    else if (lines.Count != Ingredients.Count + 1) //include '@title' row
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Localizable.StrError, Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrTheImportedRecipeDataHasDifferentNumberOfIngredients_PleaseConsiderImportingItInAnCleanRecipeItem_);
                        return;
                    }

                    string typeRow = csvAttributeNamePrefix + RecipeItem.keyType;

                    // If the CSV has a type column, each existing ingredient's type must equal the
                    // CSV type in the same row position. The first mismatch is kept in errors,
                    // which skips the import and is thrown at the end.
                    int typeRowIdx = IndexOf(lines[0], typeRow);
                    if (typeRowIdx >= 0)
                    {
                        for (int i = 0; i < Ingredients.Count; ++i)
                        {
                            Ingredient ingredient = (Ingredient)Ingredients[i];
                            if (ingredient.ValueType != lines[i + 1][typeRowIdx])
                            {
                                errors = string.Format(Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrIngredient_0_DataTypeOf_1_HasADifferentType_2_InTheImportedData_, ingredient.Name, ingredient.ValueType, lines[i + 1][typeRowIdx]);
                                break;
                            }
                        }
                    }
                    if (errors == null)
                    {
                        List<RecipeSelectWindow.Item> items = new List<RecipeSelectWindow.Item>(lines.Count);

                        // Column 0 holds the ingredient names, so the loop starts at 1. A dialog
                        // item remembers its CSV column in RecipeValuesIndex.
                        for (int i = 1; i < lines[0].Length; ++i)  //title we did
                        {
                            string name = lines[0][i];
                            bool isAttribute = name.StartsWith(csvAttributeNamePrefix);

                            //omit the ignored
                            if (isAttribute && !importAttributes && name != TitleFieldName)
                                continue;
                            if (isAttribute)
                                name = name.Substring(csvAttributeNamePrefix.Length);

                            // A column whose name matches an existing recipe is a candidate
                            // overwrite. If all of its values already equal the CSV values, it is
                            // disabled and left unselected, since importing it would change
                            // nothing.
                            int overwrite_recipe_idx = Recipes.IndexOf(name);

                            bool isEnabled = true;
                            bool isEqual = false;
                            if (overwrite_recipe_idx >= 0)
                            {
                                isEqual = true;
                                RecipeBase recipe = (RecipeBase)Recipes[overwrite_recipe_idx];

                                for (int j = 0; j < recipe.ValueCount; j++)
                                {
                                    if (recipe.ValueAt(j).RawValue != lines[j + 1][i])
                                    {
                                        isEqual = false;
                                        break;
                                    }
                                }
                            }

                            RecipeSelectWindow.Item item = new RecipeSelectWindow.Item(name, isAttribute, i, overwrite_recipe_idx, isEqual)
                            {
                                IsEnabled = isEnabled && !isEqual
                            };
                            item.IsSelected = item.IsEnabled;
                            items.Add(item);
                        }
                        if (items.Any())
                        {
                            RecipeSelectWindow wnd = new RecipeSelectWindow(items, Localizable.StrImport, Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrSelectRecipesToImport);
                            wnd.Title = Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrImportRecipes;
                            wnd.__ItemsSelector.ItemCheckBoxSelection = true;
                            if (!MPSingletons.MainWindow.ShowChildDialog(this, wnd, true).GetValueOrDefault())
                                return;

                            if (!items.Any(x => x.IsSelected))
                                return;
                            // The group is opened only after the user confirms. Its closing in the
                            // finally block covers the early return below as well.
                            openedUndoGroup = UndoStack.OpenGroup(Localizable.StrImportCSV);

                            // New attributes are inserted where the plain recipes begin, and each
                            // insertion moves that point on by one, so imported attributes keep
                            // their CSV order. New plain recipes are appended at the end.
                            int idx_pos_recipes = Recipes.IndexOf(x => !x.IsAttributeRecipe);
                            if (idx_pos_recipes < 0) idx_pos_recipes = (Recipes.Count);

                            // Importing into an editor without ingredients needs the type column.
                            // Each CSV row becomes an ingredient added through the model, and its
                            // values are copied by position from the following CSV columns.
                            if (Ingredients.Count == 0)
                            {
                                if (typeRowIdx < 0)
                                {
                                    MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Localizable.StrError, string.Format(Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrTheImportedRecipeDataDoesNotContain_0_Information_, RecipeItem.keyType));
                                    return;
                                }
                                for (int i = 1; i < lines.Count; ++i)
                                {
                                    //ingredient type col omitted, 1st is title
                                    Ingredient ingredient = new Ingredient(lines[i][0]);
                                    Model.Add(ingredient, Ingredients.Count, Ingredients);
                                    for (int j = 0; j < ingredient.ValueCount; ++j)
                                        ingredient.ValueAt(j).RawValue = lines[i][j + 1];
                                }
                            }
                            for (int i = 0; i < items.Count; i++)
                            {
                                RecipeSelectWindow.Item item = items[i];
                                if (!item.IsSelected)
                                    continue;

                                int idx_override = items[i].Overwrites;
                                // Positions are resolved again by name because earlier insertions
                                // in this loop can shift existing recipes.
                                if (idx_override >= 0) idx_override = Recipes.IndexOf(item.Name);
                                if (idx_override >= 0)
                                {
                                    RecipeBase recipe = Recipes[idx_override];
                                    // Only existing plain recipes are overwritten. An existing
                                    // attribute column that was selected leaves its values as they
                                    // are.
                                    if (recipe.IsAttributeRecipe == false)
                                    {
                                        for (int j = 0; j < Ingredients.Count; j++)
                                            ((Ingredient)Ingredients[j]).ValueAt(idx_override).RawValue = lines[j + 1][item.RecipeValuesIndex];
                                    }
                                }
                                else //new recipe, pos / attribute..
                                {
                                    int idx_set = Recipes.Count;
                                    // An attribute that matched by name when the dialog was built
                                    // but is no longer found is skipped rather than added again.
                                    if (item.IsAttribute && item.Overwrites >= 0)
                                        continue;
                                    if (item.IsAttribute) idx_set = idx_pos_recipes++;

                                    string name = item.Name;
                                    RecipeBase recipe = item.IsAttribute
                                            ? new AttributeRecipe(name, RecipeItem.IsMandatoryName(name))
                                            : (RecipeBase)new Recipe(name);

                                    // Adding through the model gives the new recipe a value per
                                    // ingredient at idx_set; those values are then filled from the
                                    // CSV column.
                                    Model.Add(recipe, idx_set, Recipes);
                                    for (int j = 0; j < Ingredients.Count; j++)
                                        ((Ingredient)Ingredients[j]).ValueAt(idx_set).RawValue = lines[j + 1][item.RecipeValuesIndex];
                                }
                            }
                        }
                    }

                    // Thrown inside the try block, so the type-mismatch message reaches the user
                    // through the same message box as other import errors.
                    if (errors != null) throw new ApplicationException(errors);
                }
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Localizable.StrError, ex.Message);
            }
            finally
            {
                if (openedUndoGroup) UndoStack.CloseGroup();
            }
        }

        /// <summary>
        /// A null result means the line could not be parsed; ImportCSV turns that into an error
        /// naming the line.
        /// </summary>
        internal string[] ImportCSV_Line(string line, char[] sep)
        {
            return CSVFile.ParseCSVLine(line, sep[0]);
        }



        List<string[]> ImportCSV(StreamReader reader)
        {
            List<string[]> lines = new List<string[]>();

            string line;
            int line_count = 1;
            while ((line = reader.ReadLine()) != null)
            {
                string[] values = ImportCSV_Line(line, csvSep);
                if (values == null)
                    throw new ApplicationException(string.Format(Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrDataCorruptedAtLine_0_, line_count));

                if (lines.Count > 0)
                {
                    if (lines[0].Length != values.Length)
                        throw new ApplicationException(string.Format(Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrDataCorruptedAtLine_0_1_, line_count, Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrIngredientCountDiffer));
                }

                if (values.Length == 0)
                    throw new ApplicationException(string.Format(Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrDataCorruptedAtLine_0_1_, line_count, Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrIngredientCountIs0));

                lines.Add(values);

                line_count++;
            }
            return lines;
        }
        #endregion

        /// <summary>
        /// Clears undo history and turns recording off so the load itself is not undoable, then
        /// reads the non-empty lines of the item's file. A missing file gives empty data. After
        /// LoadData, validation is queued at ContextIdle, below the Background priority SelectModel
        /// uses, so it runs after the new model has been attached. Errors are shown and reported as
        /// false, and recording is switched back on in every case.
        /// </summary>
        bool Load()
        {
            try
            {
                UndoStack.Clear();
                UndoStack.IsCollecting = false;
                List<string> file_lines = new List<string>();

                string fileName = Item.FileNameAndPath;
                if (File.Exists(fileName))
                {
                    using (StreamReader reader = File.OpenText(fileName))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (string.IsNullOrEmpty(line))
                                continue;
                            file_lines.Add(line);
                        }
                    }
                }
                LoadData(file_lines);

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (RecipeBase ing in Ingredients)
                        ing.ValidationEnabled = true;

                    foreach (RecipeBase recipe in Recipes)
                    {
                        recipe.ValidationEnabled = true;

                        // Validation is enabled only now, so building the collections did not
                        // validate each cell on the way.
                        recipe.ValidateAll();
                        if (recipe.HasValueError && _veryFirstLoad)
                        {
                            foreach (RecipeValue val in recipe.Values)
                            {
                                if (val.HasErrors)
                                    val.Raise_RawValueChanaged();
                            }
                        }
                    }
                    _veryFirstLoad = false;


                }),
                 System.Windows.Threading.DispatcherPriority.ContextIdle, null);





                // Cleared here, after LoadData has filled the collections.
                IsModified = false;

                // A warning only: loading still succeeds when mandatory attributes are missing.
                var missing_mandatories = GetMissingAttributeNames();
                if (missing_mandatories != null && missing_mandatories.Count > 0)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Localizable.StrMissingData, string.Format(Jalvador.PlugIns.RecipeSupport.Properties.Localizable.StrImportantDataAttributeIsMissing_0_RecipeFunctionsMayNotOperateAsExpected_, string.Join("\r\n", missing_mandatories)));
                }
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Localizable.StrError, ex.Message);
                return false;
            }
            finally
            {
                UndoStack.IsCollecting = true;
            }
            return true;
        }


        #region re-mark updated after changing ForeigCollection

        /// <summary>
        /// This is by all means a rather 'not nice' technique, but ValidationError returns always null.
        /// Everything else seems more complicated, so...
        /// </summary>
        /// <param name="obj"></param>
        public static void ReMarkInvalid(DependencyObject obj)
        {
            // Walks the visual tree depth-first from obj. At each element with validation errors
            // it clears and re-marks every error so the display is refreshed. The error list is
            // copied first because ClearInvalid changes the collection being read.
            if (Validation.GetHasError(obj))
            {
                foreach (ValidationError er in new List<ValidationError>(Validation.GetErrors(obj)))
                {
                    Validation.ClearInvalid((BindingExpressionBase)er.BindingInError);

                    Validation.MarkInvalid((BindingExpressionBase)er.BindingInError, er);
                }
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                ReMarkInvalid(VisualTreeHelper.GetChild(obj, i));
            }
        }
        #endregion

        #region attributes validation
        /// <summary>
        /// Returns null, not an empty list, when nothing is missing, so callers must check for
        /// null. The title is skipped because it is stored as the title row, not as an attribute
        /// recipe.
        /// </summary>
        List<string> GetMissingAttributeNames()
        {
            List<string> mis_names = null;
            foreach (string name in RecipeItem.mandatoryNames)
            {
                if (name == RecipeItem.keyTitle) continue;

                if (!Recipes.Any(x => x.IsAttributeRecipe && x.Name == name))
                {
                    if (mis_names == null)
                        mis_names = new List<string>();
                    mis_names.Add(name);
                }
            }
            return mis_names;
        }
        #endregion

        /// <summary>
        /// Saves into the file.
        /// </summary>
        void Save()
        {
            // Does nothing unless IsModified is set, so an unchanged document is neither written
            // nor transferred.
            if (IsModified)
            {
                //set values of rows that were never modified: this make sense while file is mostly modified outside
                foreach (RecipeBase recipe in Recipes)
                {
                    foreach (RecipeValue value in recipe.Values)
                    {
                        if (value.RawValue == null)
                            value.RawValue = ((Ingredient)value.Ingredient).GetDefaultValue(recipe);
                    }
                }

                // A blank target removes the key from the header instead of storing an empty
                // value.
                if (!string.IsNullOrWhiteSpace(LoadedRecipeIndexTarget.RawValue))
                {
                    RecipeItem.SetHdrValue(RecipeItem.keyHdr_AppliedRecipeIndexTarget, LoadedRecipeIndexTarget.RawValue, ref _hdrValues);
                }
                else
                {
                    //delete the field from header if stored
                    RecipeItem.SetHdrValue(RecipeItem.keyHdr_AppliedRecipeIndexTarget, null, ref _hdrValues);
                }

                RecipeItem.SaveData(Item.FileNameAndPath, Recipes, Ingredients, _hdrValues);

                // Each save is sent to the controller again; a failure is
                // only logged and the item is still marked saved.
                var transferParams = new Jalvador.SharedLibrary.TransferToControllerContext(TransferToControllerFlags.IgnoreRecentTransfer);
                if (!Item.Controller.TransferToController(Item, transferParams))
                {
                    Logger.LogMessage(LogMessageType.Message, transferParams.error?.ErrorString ?? string.Format(Localizable.StrFailedToTransfer_0_ToController, Item.ItemName));
                }

                IsModified = false; //save clears IsModified
            }
        }

        /// <summary>
        /// The routed-command CanExecute handlers in this class always enable their command.
        /// </summary>
        void Cmd_ExportCSV_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void Cmd_ExportCSV_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ExportCSVFile();
        }

        void Cmd_ImportCSV_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void Cmd_ImportCSV_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The toolbar import always offers attribute columns; ImportCSVFile forces this anyway
            // for an empty editor.
            ImportCSVFile(true);
        }
        enum ImportAction
        {
            Ignore = 0, // in import dialog at idx 0 in list
            Replace = 1,  // idx 1 in list
        }

        void Cmd_InsertRecipeColumn_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void Cmd_InsertRecipeColumn_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Without InsertInfo the position stays -1, and the model decides what that means.
            int pos = -1;
            Views.InsertInfo info = e.Parameter as Views.InsertInfo;
            if (info != null) pos = info.InsertPos;
            Model.AddNewDataGridColumn(pos, false);
        }

        void Cmd_InsertAttributeColumn_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void Cmd_InsertAttributeColumn_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            int pos = -1;
            Views.InsertInfo info = e.Parameter as Views.InsertInfo;
            if (info != null) pos = info.InsertPos;

            Model.AddNewDataGridColumn(pos, true);
        }




        /// <summary>
        /// Selects the new row and queues a switch to name editing at Background priority. The edit
        /// starts only if the row is still selected when the queued call runs, so a selection
        /// change in between cancels it.
        /// </summary>
        RecipeBase AddNewDataGridRow(int insertAt, bool isAttribute)
        {
            RecipeBase rec = Model.AddNewDataGridRow(insertAt, isAttribute);
            if (rec != null)
            {
                SelectedRow = rec;
                Dispatcher.BeginInvoke(new Action(() => { if (SelectedRow == rec) rec.IsEditingName = true; })
                                                , System.Windows.Threading.DispatcherPriority.Background, null);
            }
            return rec;
        }


        void Cmd_InsertRecipeRow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void Cmd_InsertRecipeRow_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            int pos = -1;
            Views.InsertInfo info = e.Parameter as Views.InsertInfo;
            if (info != null) pos = info.InsertPos;

            AddNewDataGridRow(pos, false);
        }

        void Cmd_InsertAttributeRow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void Cmd_InsertAttributeRow_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            int pos = -1;
            Views.InsertInfo info = e.Parameter as Views.InsertInfo;
            if (info != null) pos = info.InsertPos;

            AddNewDataGridRow(pos, true);
        }

        void Cmd_ChangeOrientation_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void Cmd_ChangeOrientation_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The setting is saved and propagated across domains. The settings handler therefore
            // also calls SelectModel; the second model swap sets the same model again, which the
            // Model setter ignores.
            Properties.Settings.Default.RecipesAreRows = !Properties.Settings.Default.RecipesAreRows;
            Properties.Settings.Default.Save();
            MPSingletons.App.PropagateSettingsChangesCrossDomains<Jalvador.PlugIns.RecipeSupport.Properties.Settings>();
            SelectModel();
        }
        /// <summary>
        /// True from a SelectModel call until its queued model swap has finished.
        /// </summary>
        public bool IsLoadingData
        {
            get { return (bool)GetValue(IsLoadingDataProperty); }
            set { SetValue(IsLoadingDataProperty, value); }
        }
        public static readonly DependencyProperty IsLoadingDataProperty =
            DependencyProperty.Register(nameof(IsLoadingData), typeof(bool), typeof(RecipeItemEditor), new UIPropertyMetadata(false));


        /// <summary>
        /// The swap is deferred to Background priority, and the finally block clears IsLoadingData
        /// even if activating the model throws. RecipesAreRows selects the horizontal model;
        /// otherwise the vertical one is used.
        /// </summary>
        void SelectModel()
        {
            IsLoadingData = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    //Recipes are rows: horizontal shelfs, ingredient are side
                    if (!Properties.Settings.Default.RecipesAreRows)
                        Model = _vmVertical;
                    else
                        Model = _vmHorizontal;
                }
                finally
                {
                    IsLoadingData = false;
                }
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }


        void Cmd_HideAttributes_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void Cmd_HideAttributes_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (Model != null)
                Model.SetAttributesVisible(ShowAll);
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is given.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        /// <summary>
        /// The same button adds or deletes: with no recipe in its data context it adds a plain
        /// recipe row at position -1, otherwise it deletes that recipe's row.
        /// </summary>
        private void ButtonDeleteAdd_Click(object sender, RoutedEventArgs e)
        {
            RecipeBase recipe = ((Button)sender).GetDataContext<RecipeBase>();
            if (recipe == null)
            {
                AddNewDataGridRow(-1, false);
            }
            else
                Model.DeleteDataGridRow(recipe);  //delete button for row
        }
        void OnRecipeColumnDelete_Cick(object sender, RoutedEventArgs e)
        {
            RecipeBase recipe = ((FrameworkElement)sender).GetDataContext<RecipeBase>();
            if (recipe != null)
                Model.DeleteDataGridColumn(recipe); //cocntext menu
        }

        void __dgRecipes_ColumnReordering(object sender, DataGridColumnReorderingEventArgs e)
        {
            if (Model != null)
                Model.ColumnReordering(sender, e);
        }

        void __dgRecipes_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            if (Model != null)
                Model.ColumnReordered(sender as DataGrid, e);
        }

        /// <summary>
        /// Takes the row under the mouse and records the element it shows, a recipe when recipes
        /// are rows and an ingredient otherwise, before starting the drag.
        /// </summary>
        private void RecipeDragGripper_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int index = DragAndMoveManager<RecipeBase>.GetContainerCurrentRowIndex(e.GetPosition, __dgRecipes);
            initialRowRecipeColumn = (Properties.Settings.Default.RecipesAreRows ? Recipes : Ingredients)[index];
            DragAndMoveManager<RecipeBase>.StartDragging(__dgRecipes, e);
        }

        /// <summary>
        /// Set when a drag starts from the row gripper.
        /// </summary>
        RecipeBase initialRowRecipeColumn = null;

        private void RecipeRows_Drop(object sender, DragEventArgs e)
        {
            if (Model != null)
                Model.RecipeRows_Drop(sender, e);
        }

        /// <summary>
        /// Converts the mouse position to screen coordinates so both insert bars can place their
        /// insert buttons, whatever element they sit in.
        /// </summary>
        private void On__dgRecipes_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            DependencyObject source = (DependencyObject)e.OriginalSource;

            IInputElement senderElement = sender as IInputElement;

            if (senderElement != null)
            {
                Visual parentVisual = sender as Visual;

                if (parentVisual != null)
                {
                    // Point relative to screen
                    Point point = parentVisual.PointToScreen(e.GetPosition(senderElement));

                    ((InsertItemControlBar)__TopInsertBar).SetInsertBtnPosFromScreenPoint(point);
                    ((InsertItemControlBar)__LeftInsertbar).SetInsertBtnPosFromScreenPoint(point);
                }
            }
        }

        /// <summary>
        /// With no model attached every insert position is rejected.
        /// </summary>
        private void OnTopControlBar_Filter(object sender, InsertColumnControlBar.IFilterCheckArgs e)
        {
            if (Model != null)
                Model.FillInsertColumnFilter(e);
            else
                e.Reject = true;
        }

        public static readonly DependencyProperty SelectedRowProperty =
         DependencyProperty.Register("SelectedRow", typeof(object), typeof(RecipeItemEditor));
        public object SelectedRow
        {
            get { return GetValue(SelectedRowProperty); }
            set { SetValue(SelectedRowProperty, value); }
        }

        public static readonly DependencyProperty DisplayFieldIdProperty =
         DependencyProperty.Register("DisplayFieldId", typeof(bool), typeof(RecipeItemEditor));
        public bool DisplayFieldId
        {
            get { return (bool)GetValue(DisplayFieldIdProperty); }
            set { SetValue(DisplayFieldIdProperty, value); }
        }
        /// <summary>
        /// Same rule as the column filter: with no model every insert position is rejected.
        /// </summary>
        private void OnLeftControlBar_Filter(object sender, InsertRowControlBar.IFilterCheckArgs e)
        {
            if (Model != null)
                Model.FillInsertRowFilter(e);
            else
                e.Reject = true;
        }

        #region Working methods - DEBUG TEST
        /// <summary>
        /// Needs a Model to be set, since it is called without a null check.
        /// </summary>
        public void DbgClear()
        {
            Model.ClearData();
        }
        #endregion

        #region Editors focus navigation

        private void OnTextBoxName_TextChanged(object sender, TextChangedEventArgs e)
        {
            //why on earth this is not routed event - there is no need to have handler in 
        }

        /// <summary>
        /// Renaming follows CanDelete: a recipe that cannot be deleted does not enter name editing
        /// on double-click.
        /// </summary>
        private void OnColumnHeader_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RecipeBase _source = ((FrameworkElement)sender).GetDataContext<RecipeBase>();
            if (_source != null && !_source.IsEditingName)
            {
                _source.IsEditingName = _source.CanDelete;
            }
        }

        /// <summary>
        /// Both focus-loss events end name editing through this method; it only acts while editing
        /// is on.
        /// </summary>
        void OnNameEditorLostFocus(object sender, RoutedEventArgs e)
        {
            RecipeBase _source = ((FrameworkElement)sender).GetDataContext<RecipeBase>();
            if (_source != null && _source.IsEditingName)
            {
                _source.IsEditingName = false;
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
        /// Escape abandons the edit through CancelNameEdit; Return keeps the typed name by leaving
        /// edit mode.
        /// </summary>
        private void OnNameEditor_KeyDown(object sender, KeyEventArgs e)
        {
            RecipeBase _source = ((FrameworkElement)sender).GetDataContext<RecipeBase>();
            if (_source != null)
            {
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    _source.CancelNameEdit();
                }
                else if (e.Key == System.Windows.Input.Key.Return)
                {
                    _source.IsEditingName = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Same rule as the header double-click: editing starts only where CanDelete is true.
        /// </summary>
        private void OnRecipeNameEdit_Click(object sender, RoutedEventArgs e)
        {
            RecipeBase _source = ((FrameworkElement)sender).GetDataContext<RecipeBase>();
            if (_source != null)
            {
                _source.IsEditingName = _source.CanDelete;
            }
        }

        /// <summary>
        /// Called after a cell has changed, with its previous value. A change to an ingredient's
        /// type opens an undo group while recording, so the model's follow-up changes and this
        /// value change undo together. A min or max change rebuilds that ingredient's validator and
        /// re-raises every value of the ingredient so all of them are validated again. The value
        /// change itself is then recorded, and the group is closed in finally.
        /// </summary>
        internal void RecipeValueChanged(RecipeValue target, string oldValue)
        {
            //this way we remember it needs saving
            IsModified = true;

            bool actionGroupOpened = false;
            try
            {
                if (target.Recipe.IsAttributeRecipe)
                {
                    Ingredient ing = target.Ingredient as Ingredient;
                    if (ing != null) //  it always is 
                    {
                        if (target.Recipe.Name == RecipeItem.keyType)
                        {
                            actionGroupOpened = UndoStack.IsCollecting ? UndoStack.OpenGroup(Properties.Localizable.StrChangeType) : false;

                            if (Model != null)
                                Model.OnIngredientTypeChanged(target.Ingredient as Ingredient);
                        }
                        else if (target.Recipe.Name == RecipeItem.keyMinValues || target.Recipe.Name == RecipeItem.keyMaxValues)
                        {
                            //If we can afford less reactive solution, this could be done as Model.UpdateValidator instead and remove all the magic
                            ing.UpdateValidator(target.Recipe.Name, target.RawValue);
                            foreach (RecipeValue val in target.Ingredient.Values)
                                val.Raise_RawValueChanaged();
                        }
                    }
                }
                ValueChangedUndoAction.Register(UndoStack, target, oldValue, target.RawValue);
            }
            finally
            {
                if (actionGroupOpened) UndoStack.CloseGroup();
            }
        }

        /// <summary>
        /// Called before the name changes, which lets the undo action read the current name as its
        /// old value.
        /// </summary>
        internal void RecipeNameChanging(RecipeBase target, string newName)
        {
            IsModified = true;
            NameChangedUndoAction.Register(UndoStack, target, newName);
        }

        private void OnBtnFocusNextError_Click(object sender, RoutedEventArgs e)
        {
            Model.FocusNextErrorCell();
        }

        /// <summary>
        /// PropertyChanged fires only when the set goes from empty to non-empty. For example,
        /// registering a first code notifies, while a second code does not.
        /// </summary>
        internal void RegisterRecipeError(int recipeHashCode)
        {
            bool hadErrors = HasRecipeError;
            _recipesWithErrors.Add(recipeHashCode);
            if (hadErrors != HasRecipeError)
                NotifyPropertyChanged(nameof(HasRecipeError));
        }

        /// <summary>
        /// Notifies only when the last registered code is removed.
        /// </summary>
        internal void UnregisterRecipeError(int recipeHashCode)
        {
            bool hadErrors = HasRecipeError;
            _recipesWithErrors.Remove(recipeHashCode);
            if (hadErrors != HasRecipeError)
                NotifyPropertyChanged(nameof(HasRecipeError));
        }

        bool EnsureEditingPrerequisites()
        {
            return this.Item.SuggestAddPackage(this);
        }

        //Re-synchronizing after out-of sync
        private void OnBtnResync_Click(object sender, RoutedEventArgs e)
        {
            // The model is deactivated before the sync attempt. If EnsureInSyncWithController
            // fails, it stays deactivated and IsOutOfSync stays set. On success, Load rebuilds the
            // data and attaches a model again.
            var m = Model;
            if (m != null) m.Deactivate();

            //Reloads from controller if needed; and fire event on exit - to check out this module
            if (EnsureInSyncWithController()) //aka GetFileCrc ask controller to check integrity
            {
                Load();
                IsOutOfSync = false;
            }
        }

        /// <summary>
        /// Downloads the file from the controller when the local copy is missing or fails the
        /// controller's CRC check, then reloads the item's content. Because of short-circuiting,
        /// the CRC check is skipped when the file does not exist. Returns false only when the
        /// download fails, after reporting it; a file that already matches returns true without a
        /// download.
        /// </summary>
        private bool EnsureInSyncWithController()
        {
            IController fsi = Item.Project.Controller;
            if ((!File.Exists(Item.FileNameAndPath) ||
                !fsi.ProgramCRCCheck(Item)))
            {
                if (
                   !fsi.TransferFromController(Item))
                {
                    MPErrorReport.ReportError(MPSingletons.MainWindow, Jalvador.SharedLibrary.Properties.Localizable.ErrProgramDownloadError,
                       new Exception(string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrCannotDownload_0_ProgramFromController, Item.DisplayName)));
                    return false;
                }
                Item.LoadContent();
            }
            return true;
        }

        /// <summary>
        /// The object is created once in the constructor. LoadData fills it from the header, and
        /// Save writes it back or removes it from the header.
        /// </summary>
        public RecipeIndexTargetValue LoadedRecipeIndexTarget { get { return _recipeIndexTargetValue; } }
        RecipeIndexTargetValue _recipeIndexTargetValue;

        /// <summary>
        /// Shows the button's string tooltip in the "helpPopup" ErrorTooltip resource looked up
        /// from the button. It does nothing when there is no string tooltip or no such resource.
        /// </summary>
        private void OnBtnRecipeIndexTargetInfo_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = sender as FrameworkElement;
            if (btn != null && btn.ToolTip != null)
            {
                string txt = btn.ToolTip as string;
                if (txt != null)
                {
                    ErrorTooltip tt = btn.TryFindResource("helpPopup") as ErrorTooltip;
                    if (tt != null)
                    {
                        tt.Show(btn, txt, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// ICommand built from delegates: execute is required, and a null canExecute means always
        /// enabled. CanExecuteChanged fires only when RaiseCanExecuteChanged is called, so the
        /// owner must raise it on state changes, as IsModified and the UndoStack handler do.
        /// </summary>
        public class MyRelayCommand : ICommand
        {
            readonly Func<object, bool> _canExecute;
            readonly Action<object> _execute;

            public MyRelayCommand(Func<object, bool> canExecute, Action<object> execute)
            {
                if (execute == null)
                    throw new ArgumentNullException("execute");

                _execute = execute;
                _canExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged;

            public void RaiseCanExecuteChanged()
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }

            public bool CanExecute(object parameter)
            {
                if (_canExecute == null) return true;
                return _canExecute(parameter);
            }

            public void Execute(object parameter)
            {
                _execute(parameter);
            }
        }
    }

}
