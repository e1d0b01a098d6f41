using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.ToolBox;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.MotionPerfect.Editor.BAS.Toolbox
{
    /// <summary>
    ///     Class that creates the contents of the BAS toolbox.
    /// </summary>
    public class BASToolBoxContent : NotifyPropertyChangedBase , IDisposable
    {
        private Program _context;
        private LibraryManager _libraryManager;
        
        private readonly List<ProgramType_t> _monitoredTypes = new List<ProgramType_t> {ProgramType_t.basic, ProgramType_t.basicLibrary, ProgramType_t.realtimeBasicLibrary};

        /// <summary>
        /// Custom toolbox component listener
        /// </summary>
        public class BASToolBoxComponentListener : ToolBoxComponentListener
        {
            /// <summary>
            /// The active program context
            /// </summary>
            public Program Context { get; set; }
        }

        /// <summary>
        /// Toolbox configuration kept in the application settings
        /// </summary>
        internal class BASToolBoxConfig : ToolBoxContentControl.ToolBoxContentConfig
        {
            /// <summary>
            /// "BASEditor" is the key this toolbox's saved layout is stored under.
            /// </summary>
            public BASToolBoxConfig() : base("BASEditor")
            {
            }

            /// <summary>
            /// The stored configuration string
            /// </summary>
            public override string ConfigString
            {
                get { return Settings.Default.ToolBoxConfig; }
                set { Settings.Default.ToolBoxConfig = value; }
            }

            /// <summary>
            /// Save the settings
            /// </summary>
            protected override void CommitChanges()
            {
                // Persists ConfigString through the application settings.
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Create the toolbox content from the snippets.
        /// </summary>
        /// <param name="snippets"></param>
        public BASToolBoxContent(Snippets snippets)
        {
            _minoLinStatements = CreateToolboxCategoryFromSnippets(snippets);
            _uiContent = new ToolBoxContentControl
            {
                AllowDrag = true,
                AllowDrop = false,
                ShowInfoPanel = true,
                ShowToolSettingsButton = false,
                LaunchHelpText = LocalResources.StringTable.StrBasicToolboxLaunchHelp,
                Config = new BASToolBoxConfig()
            };
        }

        /// <summary>
        /// Create the <see cref="ToolBoxCategory"/> for the snippet collection
        /// </summary>
        /// <param name="snippets">The snippets collection</param>
        /// <returns>The new category</returns>
        private ToolBoxCategory CreateToolboxCategoryFromSnippets(Snippets snippets)
        {
             // Returns null when there are no snippets, so callers have to allow for a missing
             // statements category.
             if(snippets?.CodeSnippets?.Count() > 0)
             {
                var comps = new List<IToolBoxComponent>();
                // Snippets are listed in title order.
                foreach (var item in snippets.CodeSnippets.OrderBy(item => item.Title))
                {
                    comps.Add(new BASSnippetToolBoxComponent(item) { IsEnabled = true });
                }
                return new ToolBoxCategory(LocalResources.StringTable.StrMinoLinStatements, new ObservableCollectionEx<IToolBoxComponent>(comps), IconSet.ProgramBASIC);
            }
            return null;
        }

        #region Data Members
        /// <summary>
        /// BASIC statements Toolbox category.
        /// </summary>
        private readonly ToolBoxCategory _minoLinStatements;

        /// <summary>
        /// The toolbox component listener.
        /// </summary>
        protected BASToolBoxComponentListener ToolboxListener = null;

        /// <summary>
        /// The Toolbox WPF control.
        /// </summary>
        protected ToolBoxContentControl _uiContent;

        /// <summary>
        /// The contents of this activity.
        /// </summary>
        private UIElement _content;

        /// <summary>
        /// Flag to track initialization
        /// </summary>
        bool _categoriesInitialized = false;

        /// <summary>
        /// The current filler task
        /// </summary>
        private Task _currentTask;
        /// <summary>
        /// Repeat it flag
        /// </summary>
        private bool _repeatTask = false;
        /// <summary>
        /// repeat it for this category
        /// </summary>
        private string _repeateFor;
        /// <summary>
        /// Thread safety locker
        /// </summary>
        private readonly object _taskLock = new object();
        #endregion

        #region Properties


        /// <summary>
        /// Get the UI element.
        /// </summary>
        public UIElement Content {
            get { return _content; }
            private set {
                // Raises a change notification only when the element actually changes.
                if (_content != value)
                {
                    _content = value;
                    NotifyPropertyChanged("Content");
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Initialize for program
        /// </summary>
        /// <param name="program">The program to activate the toolbox for</param>
        public void Activate(Program program)
        {
            // Re-activating the same program is a no-op, so handlers are not added twice.
            if (_context == program)
                return;
            var oldProg = _context;
            // The previous program is detached first, so its project events stop refreshing this
            // toolbox.
            if (oldProg != null)
                Deactivate(oldProg);
            _context = program;
            // Only programs and function types raise code changes that affect library functions.
            if (_monitoredTypes.Contains(_context.Type))
            {
                _context.NotifyCodeFileChanged += Context_NotifyCodeFileChanged;
            }
            program.Project.ProjectItemRenamed += Project_ProjectItemRenamed;
            program.Project.OnProgramsAdded += Project_OnProgramsAdded;
            program.Project.OnProgramsRemoved += Project_OnProgramsRemoved;
            program.Project.PackageChanged += Project_PackageChanged;
            // Always triggers a full fill, even when the categories were already initialized.
            InitializeCategories(program);
        }

        private void Project_OnProgramsRemoved(object sender, IList e)
        {
            // Only monitored program types own a category, so other removed items are ignored.
            List<Program> programs = e?.OfType<Program>().Where(item => _monitoredTypes.Contains(item.Type)).ToList();
            if(programs?.Count > 0)
            {
                programs.ForEach(item => RemoveCategory(item.DisplayName));
            }
        }

        private void Project_OnProgramsAdded(object sender, IList e)
        {
            List<Program> programs = e?.OfType<Program>().Where(item => _monitoredTypes.Contains(item.Type)).ToList();
            if (programs?.Count > 0)
            {
                // Each added program is filled as its own category. Overlapping requests collapse
                // into a full rebuild in StartFillCategory.
                programs.ForEach(item => StartFillCategory(item.DisplayName));
            }
        }

        private void Project_ProjectItemRenamed(IProject project, ProjectItemRenamedEventArgs args)
        {
            if (_monitoredTypes.Contains(args.ProjectItem.Type))
            {
                // A category name follows the program's DisplayName, so a renamed program keeps
                // its category under the new name.
                RenameCategory(args.ProjectItemOldName, args.ProjectItem.DisplayName);
            }
        }

        private void Project_PackageChanged(object sender, EventArgs e)
        {
            // A package change can affect any library location, so every category is rebuilt.
            StartFillCategory(null);
        }

        /// <summary>
        /// Respond to code change events on the editer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="p"></param>
        private void Context_NotifyCodeFileChanged(object sender, TextProjectItemBase p)
        {
            // Only the active program's category is refreshed on an edit.
            StartFillCategory(_context.DisplayName);
        }
        public virtual void Deactivate(Program program)
        {
          // Unhooks the project events that Activate subscribed to. program may be null, and then
          // only the local state is reset.
          if(program?.Project != null)
            {
                program.Project.OnProgramsAdded -= Project_OnProgramsAdded;
                program.Project.OnProgramsRemoved -= Project_OnProgramsRemoved;
                program.Project.PackageChanged -= Project_PackageChanged;
                program.Project.ProjectItemRenamed -= Project_ProjectItemRenamed;
            }
            if (_context != null)
            {
                _context.NotifyCodeFileChanged -= Context_NotifyCodeFileChanged;
                _context = null;
            }
            if(ToolboxListener != null && ToolboxListener.Context == program)
            {
                ToolboxListener.Context = null;
            }
            _uiContent?.OnClosed();
            // Clearing the flag makes the next Activate create a fresh listener and fetch the
            // library manager again.
            _categoriesInitialized = false;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Load the tools collections.
        /// </summary>
        /// <param name="program"></param>
        private void InitializeCategories(Program program)
        {
            // The listener and library manager are created once per activation cycle. A non-null
            // listener is what lets FillCategories proceed.
            if (!_categoriesInitialized)
            {
                ToolboxListener = new BASToolBoxComponentListener();
                _libraryManager = LibraryManager.GetOrCreateManager(program.Project) as LibraryManager;
                
                _categoriesInitialized = true;
            }
            StartFillCategory(null);
        }
        /// <summary>
        /// Rename the existing category
        /// </summary>
        /// <param name="oldName">the old name of the category</param>
        /// <param name="newName">the new name of the category</param>
        private void RenameCategory(string oldName, string newName)
        {
            _uiContent.Dispatcher.ExecuteInUIContext(() =>
            {
                _uiContent.Categories
                    ?.FirstOrDefault(item => item.Name == oldName)?.Rename(newName);
            });
        }
        /// <summary>
        /// Remove the specified category
        /// </summary>
        /// <param name="catName"></param>
        private void RemoveCategory(string catName)
        {
            _uiContent.Dispatcher.ExecuteInUIContext(() =>
            {
                var cat = _uiContent.Categories?.FirstOrDefault(item => item.Name == catName);
                if (cat != null)
                {
                    // The category's components are also dropped from the listener, so it holds no
                    // items the control no longer shows.
                    _uiContent.Categories.Remove(cat);
                    if (ToolboxListener != null)
                    {
                        foreach (var item in cat.Components)
                        {
                            ToolboxListener.Components.Remove(item);
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Merge the new components into the existing list
        /// </summary>
        /// <param name="cat">The category containing the components</param>
        /// <param name="components">The component list to merge to</param>
        /// <param name="listener"></param>
        private static void MergeCategoryComponents(
            ToolBoxCategory cat,
            List<BASFunctionToolBoxComponent> components,
            BASToolBoxComponentListener listener)
        {

            // Existing components whose name is still present are kept as the same instances, so
            // their selection and UI state survive. Only the missing ones are removed and only the
            // new ones are added. For example, old {A,B} and new {B,C} removes A, keeps B and
            // inserts C.
            List<IToolBoxComponent> remove = cat.Components.ToList();
            List<BASFunctionToolBoxComponent> add = components.ToList();

            foreach (IToolBoxComponent catComponent in remove)
            {
                BASFunctionToolBoxComponent comp = add.Find(item => item.Name == catComponent.Name);
                if (comp == null)
                {
                    cat.Components.Remove(catComponent);
                    // The listener's component list is kept in step with the category, since it is
                    // filled from the same instances.
                    listener?.Components?.Remove(catComponent);
                }
                else
                {
                    add.Remove(comp);
                }
            }
            // New items go in by case-insensitive name order, so the category stays sorted without
            // a full re-sort.
            add.ForEach(item => {
                //because this call it catched by the WPF tree function item in the category might be locked, you can't update it
                //you have to wait for a release or you get an exception
                cat.Components.InsertSorted(item, (a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
                listener?.Components?.Add(item);
            });
        }

        /// <summary>
        /// Update the matching category.
        /// </summary>
        /// <param name="categoryName">The category name</param>
        private void UpdateCategory(string categoryName)
        {
            // A null or blank name is ignored here, because FillCategories treats it as a full
            // rebuild instead.
            if (!string.IsNullOrWhiteSpace(categoryName))
            {
                // Categories are matched to library items by the location's display name, which is
                // also the program's DisplayName.
                var items = _libraryManager.CopyItems().Where(item => item.Location.DisplayName == categoryName);
                var itemsInGroup = items.ToList();
                // A program with no library functions left loses its category rather than keeping
                // an empty one.
                if (itemsInGroup.Count > 0)
                {
                    //create the new toolbox components
                    var funcComponents = itemsInGroup.Select(item => new BASFunctionToolBoxComponent(item, IconSet.Function16)
                    {
                        IsEnabled = true
                    }).OrderBy(item => item.Name).ToList();

                    // The components are built on the worker thread, but the category collection
                    // is only touched on the UI thread.
                    _uiContent.Dispatcher.ExecuteInUIContext(() =>
                    {
                        var cat = _uiContent.Categories?.FirstOrDefault(item => item.Name == categoryName);
                        if (cat != null)
                        {
                            MergeCategoryComponents(cat, funcComponents, ToolboxListener);
                        }
                        else
                        {
                            //make a brand new category
                            var location = itemsInGroup.First().Location;
                            var newCat = new ToolBoxCategory(location.DisplayName,
                                new ObservableCollectionEx<IToolBoxComponent>(funcComponents),
                                location.Descriptor?.IconKey);
                            //because this call it catched by the WPF tree function item in the category might be locked, you can't update it
                            //you have to wait for a release or you get an exception
                            _uiContent.Categories.InsertSorted(newCat,
                                (a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
                            
                            if (ToolboxListener != null)
                            {
                                foreach (var item in funcComponents)
                                {
                                    ToolboxListener.Components.Add(item);
                                }
                            }
                        }
                    });
                }
                else
                {
                    RemoveCategory(categoryName);
                }
            }
        }
        /// <summary>
        /// Fill the toolbox categories.
        /// </summary>
        /// <param name="categoryName">optional category name</param>
        private void FillCategories(string categoryName)
        {
            // A null listener means InitializeCategories has not run since the last Deactivate, so
            // there is nothing to fill yet.
            if (ToolboxListener == null)
            {
                return;
            }
            //short cut, just update the category
            if (!string.IsNullOrWhiteSpace(categoryName))
            {
                UpdateCategory(categoryName);
                return;
            }
            //store the selected items
            string[] selected = new string[2];
            // The active category and selected item are read on the UI thread so they can be
            // restored after the categories are rebuilt.
            var activeCategory = _uiContent.Dispatcher.ExecuteWithResultInUIContext(
                () => _uiContent.Categories?.FirstOrDefault(item => item.IsActive));
            if (activeCategory != null)
            {
                selected[0] = activeCategory.Name;
                selected[1] = activeCategory.Components?.FirstOrDefault(item => item.IsSelected)?.Name;
            }

            if (ToolboxListener?.Components?.Count > 0)
            {
                // Iterates over a copy, because removing from the collection while enumerating it
                // directly would throw.
                ToolboxListener.Components.ToList().ForEach(item => ToolboxListener.Components.Remove(item));
            }

            List<ToolBoxCategory> categories = new List<ToolBoxCategory>();
            // The snippet category is null when there were no snippets, and then it is simply left
            // out.
            if (_minoLinStatements != null)
            {
                categories.Add(_minoLinStatements);
            }
            foreach (var group in  _libraryManager.CopyItems().GroupBy(item => item.Location).ToList())
            {
                ObservableCollectionEx<IToolBoxComponent> comps = new ObservableCollectionEx<IToolBoxComponent>(group.Select(
                    item => new BASFunctionToolBoxComponent(item, IconSet.Function16)
                    {
                        IsEnabled = true
                    }).OrderBy(item => item.Name).ToList());
                categories.Add(new ToolBoxCategory(group.Key.DisplayName, comps, group.Key.Descriptor?.IconKey));
            }
            if (categories.Count > 0)
            {
                // Categories are ordered by name, and categories[0] below is the fallback when
                // nothing else matches.
                categories = categories.OrderBy(item => item.Name).ToList();
                // Falls back to the snippet category, then to the first category, when the saved
                // category name no longer exists.
                var activeCat = _minoLinStatements;
                var selCatName = selected[0];
                if (!string.IsNullOrWhiteSpace(selCatName))
                {
                    // The saved category and item names are compared case-insensitively.
                    activeCat = categories.Find(item => string.Compare(item.Name, selCatName, StringComparison.CurrentCultureIgnoreCase) == 0);
                }
                if (activeCat == null)
                {
                    activeCat = categories[0];
                }
                activeCat.IsActive = true;
                var selectedComponent = selected[1];
                if (!string.IsNullOrWhiteSpace(selectedComponent))
                {
                    var comp = activeCat.Components.FirstOrDefault(item => string.Compare(item.Name, selectedComponent, StringComparison.CurrentCultureIgnoreCase) == 0);
                    if (comp != null)
                    {
                        comp.IsSelected = true;
                    }
                }

                categories.ForEach(c => {
                    foreach (var component in c.Components)
                    {
                        ToolboxListener.Components.Add(component);
                    }
                });

                // The new collection is swapped in asynchronously on the UI thread. The saved
                // config is applied afterwards, so it acts on the new categories.
                _uiContent.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _uiContent.Categories = new ObservableCollectionEx<ToolBoxCategory>(categories);
                    _uiContent.ComponentListener = ToolboxListener;

                    _uiContent.Config.LoadConfig(_uiContent);
                    Content = _uiContent;
                }));
            }
            else
            {
                // With no categories at all, the control is hidden by clearing Content.
                _uiContent.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _uiContent.Categories = null; 
                    Content = null;
                }));
            }
        }
        /// <summary>
        /// Start filling the categories
        /// </summary>
        /// <param name="name">Optional category name</param>
        private void StartFillCategory(string name)
        {
            lock (_taskLock)
            {
                if (_currentTask == null)
                {
                    // Runs at most one fill task at a time. A request that arrives while a task
                    // runs is recorded as one pending repeat, so a burst of events ends in a
                    // single extra pass.
                    _currentTask = Task.Run(() => ExecuteFillCategories(name));
                }
                else
                {
                    // Merges the new request into the pending one. A null or blank name means
                    // rebuild every category. Two different single categories also become a full
                    // rebuild. A full rebuild that is already pending is never narrowed back to
                    // one category.
                    if (_repeatTask)
                    {
                        //we are doing the whole group, so extend the repeat to the whole thing
                        if (string.IsNullOrWhiteSpace(name))
                        {
                            _repeateFor = name;
                        }
                        else if (!string.IsNullOrWhiteSpace(_repeateFor) && _repeateFor != name) //add this category, if it is different the existing 
                        {
                            //but if the existing repeat is for the whole thing then don't do anything
                            _repeateFor = null;
                        }

                    }
                    else
                    {
                        // Nothing is pending yet, so this request becomes the repeat.
                        _repeateFor = name;
                        _repeatTask = true;
                    }
                }
            }
        }
        /// <summary>
        /// Execure the category fillers function
        /// </summary>
        /// <param name="name">Optional category name</param>
        private void ExecuteFillCategories(string name)
        {
            // The short delay lets events that arrive together build up in the repeat flags before
            // the fill reads the library.
            Thread.Sleep(100);
            FillCategories(name);
            // Under the lock, either chains the pending repeat as the new current task or clears
            // the current task. Either way StartFillCategory sees a consistent state.
            lock (_taskLock)
            {
                if (_repeatTask)
                {
                    _currentTask = Task.Run(() => ExecuteFillCategories(_repeateFor));
                    _repeatTask = false;
                }
                else
                {
                    _currentTask = null;
                }
                // The pending name is reset so the next merge in StartFillCategory starts fresh.
                _repeateFor = null;
            }
        }
        #endregion
        #region IDisposable Implementation
        /// <summary>
        /// Dispose implementations
        /// </summary>
        public void Dispose()
        {
            // Deactivate also unhooks the project events and resets the initialized state.
            if(_context != null)
            {
                _context.NotifyCodeFileChanged -= Context_NotifyCodeFileChanged;
                Deactivate(_context);
            }
            if(_libraryManager != null)
            {
                // The field is cleared before Dispose, so nothing later in this class reaches a
                // disposed manager through it.
                var lm = _libraryManager;
                _libraryManager = null;
                lm.Dispose();
            }
            _context = null;
        }
        #endregion
    }
}
