/*
 * Builds and maintains the toolbox of function blocks for an IEC editor, grouping them into
 * categories shown by a ToolBoxContentControlEx. InitializeCategories builds the category set once
 * per connection cycle and swaps in the active editor's own control category. Activate then
 * refills the UDFB category from the editor's container and subscribes to that container's UDFB
 * and library collections, and the change handlers keep the category in step as those collections
 * change. Components are always added to or removed from a category and ToolboxListener together.
 * A controller disconnect clears _categoriesInitialized so the next Activate rebuilds everything.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.ToolBox;
#endregion //Using Directives

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class IECToolboxContent
    {
        /// <summary>
        /// Keeps the toolbox layout in the plugin's application settings: every instance reads and
        /// writes the same ToolBoxConfig setting whatever section id it was created with, and
        /// CommitChanges persists it by saving the settings.
        /// </summary>
        internal class IECToolBoxConfig
            : ToolBoxContentControlEx.ToolBoxContentConfig
        {
            public IECToolBoxConfig(string settingsSectionId)
                : base(settingsSectionId)
            {
            }

            public override string ConfigString
            {
                get => Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.ToolBoxConfig; set
                {
                    Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.ToolBoxConfig = value;
                }
            }

            protected override void CommitChanges()
            {
                Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.Save();
            }
        }

        protected ToolBoxContentControlEx _uiContent = new ToolBoxContentControlEx();
        /// <summary>
        /// Holds the container collections currently observed, so Activate can unsubscribe from the
        /// previous container before subscribing to a new one.
        /// </summary>
        protected ObservableCollection<FunctionBlockInfo> _udfbSource;
        protected ObservableCollection<FunctionBlockInfo> _libsSource;

        /// <summary>
        /// A single category holds both user-defined and library blocks; each component keeps its
        /// source collection so the two kinds can be told apart.
        /// </summary>
        protected ToolBoxCategory _udfbCategory;
        protected ToolBoxCategory _controlCategory;

        protected bool _categoriesInitialized = false;

        protected ToolBoxComponentListener ToolboxListener;
        protected ObservableCollection<ToolBoxCategory> AllCategories;

        /// <summary>
        /// Settings section id of the last loaded configuration, compared on each rebuild to detect
        /// a switch to another toolbox id.
        /// </summary>
        protected string LoadedToolBoxContentId;

        public IECToolboxContent()
        {
            _uiContent.AllowDrag = true;
            _uiContent.AllowDrop = false;
            _uiContent.ShowInfoPanel = true;
            _uiContent.ShowToolSettingsButton = true;
            _uiContent.LaunchHelpText = Localizable.StrLaunchHelp;
            ServiceManager.GetService<ApplicationEventsSink>().ControllerStateChanged += OnControllerStateChanged;
        }

        void OnControllerStateChanged(object sender, ConnectionStateChangeArgs e)
        {
            // Only a drop from Connecting or above to below Connecting counts; e.g. Connected to
            // Disconnected resets, Disconnected to Connecting does not.
            if (e.NewState < ControllerConnectionState.Connecting && e.OldState >= ControllerConnectionState.Connecting)
                _categoriesInitialized = false;
        }

        public UIElement Content { get { return _uiContent; } }

        protected virtual void InitializeCategories(IItemView editor, IECContainer context)
        {
            // Rebuilds when blocks have not been read yet or when the configuration's section id
            // differs from the one last loaded; otherwise the existing categories are reused.
            if (!_categoriesInitialized || (LoadedToolBoxContentId == null && _uiContent.Config == null || _uiContent.Config.SettingsSectionId != LoadedToolBoxContentId))
            {
                // Remove Editor's Controls category from toolbox
                ToolBoxCategory activeCategory = null;

                if (_controlCategory != null && AllCategories != null)
                {
                    // The editor's control components leave the listener before their category is
                    // dropped, so the listener keeps no components of a category that is no longer
                    // shown.
                    if (ToolboxListener != null)
                        foreach (IToolBoxComponent cat in _controlCategory.Components)
                            ToolboxListener.Components.Remove(cat);

                    AllCategories.Remove(_controlCategory);
                    _controlCategory = null;
                }

                if (!_categoriesInitialized)
                {
                    // Fill UDFB categories
                    List<ToolBoxCategory> UdfbCats = null;
                    // UdfbCats starts null, and ToolboxListener and _udfbCategory are passed by
                    // ref, so this call can create or replace them; without a container an empty
                    // block list is passed.
                    FunctionBlockToolBoxComponent.FillCategories(ref UdfbCats, ref ToolboxListener, context?.GetAllAvailableBlocks(null, false, true) ?? new List<FunctionBlockInfo>(), false, ref _udfbCategory);
                    if (_udfbCategory == null)
                    {
                        // If no UDFB category resulted, an empty one is created so Activate always
                        // has a category to fill.
                        _udfbCategory = new ToolBoxCategory(FunctionBlockToolBoxComponent.CategoryUdfbsName, new ObservableCollectionEx<IToolBoxComponent>());
                        UdfbCats.Add(_udfbCategory);
                    }

                    // A new collection is built only on full initialization; on an editor switch
                    // only the control category is exchanged in the existing one.
                    AllCategories = new ObservableCollectionEx<ToolBoxCategory>();
                    foreach (ToolBoxCategory cat in UdfbCats)
                        AllCategories.Add(cat);

                    if (UdfbCats.Count > 0)
                        activeCategory = UdfbCats[0];

                    _uiContent.ComponentListener = ToolboxListener;
                    // Without a container no blocks were read, so the next Activate builds them.
                    _categoriesInitialized = context != null;
                }

                if (editor != null)
                {
                    // Create control category from viewer
                    ToolBoxCategory controlCategory = editor.CreateControlToolBoxCategory();
                    if (controlCategory != null)
                    {
                        _controlCategory = controlCategory;
                        AllCategories.Add(_controlCategory);
                        activeCategory = _controlCategory;

                        foreach (IToolBoxComponent cat in _controlCategory.Components)
                            ToolboxListener.Components.Add(cat);
                    }
                }

                AllCategories.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));

                if (activeCategory != null)
                    activeCategory.IsActive = true;

                // The config is created once, from the first editor's toolbox id or else its type
                // name, prefixed with "IEC."; e.g. an editor with ToolBoxId "Ladder" gets section
                // "IEC.Ladder".
                if (_uiContent.Config == null)
                {
                    string toolboxid = (editor as IToolBoxContentProvider)?.ToolBoxId ?? editor.GetType().Name;
                    _uiContent.Config = new IECToolBoxConfig("IEC." + toolboxid);
                }
                _uiContent.Config.LoadConfig(_uiContent, AllCategories, Environment.TickCount);
                LoadedToolBoxContentId = _uiContent.Config.SettingsSectionId;
            }
        }

        public virtual void Activate(IItemView editor)
        {
            // The container may be null; the UDFB category is then emptied and no collections are
            // observed.
            IECContainer context = editor.Model.Container;

            // Initialize Collections
            InitializeCategories(editor, context);

            // Unhook events
            if (_udfbSource != null)
                _udfbSource.CollectionChanged -= OnSourceCollectionChanged;
            if (_libsSource != null)
                _libsSource.CollectionChanged -= OnSourceCollectionChanged;

            // Clear Predefined and Udfb categories
            foreach (IToolBoxComponent component in _udfbCategory.Components)
                ToolboxListener.Components.Remove(component);
            _udfbCategory.Components.Clear();

            if (context != null)
            {
                // Set new udfb categories
                foreach (FunctionBlockInfo udfb in context.UDFBs)
                {
                    FunctionBlockToolBoxComponent component = new FunctionBlockToolBoxComponent(udfb, context.UDFBs);
                    _udfbCategory.Components.Add(component);
                    ToolboxListener.Components.Add(component);
                }

                // Library blocks go into the same category as user-defined ones. Each component
                // receives its source collection, so a Reset of one list leaves the other list's
                // entries alone.
                foreach (FunctionBlockInfo lib in context.LibFBs)
                {
                    FunctionBlockToolBoxComponent component = new FunctionBlockToolBoxComponent(lib, context.LibFBs);
                    _udfbCategory.Components.Add(component);
                    ToolboxListener.Components.Add(component);
                }

                _udfbCategory.Components.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));

                // Hook events
                _udfbSource = context.UDFBs;
                _udfbSource.CollectionChanged += OnSourceCollectionChanged;
                _libsSource = context.LibFBs;
                _libsSource.CollectionChanged += OnSourceCollectionChanged;
            }
        }

        public virtual void Deactivate(IItemView editor)
        {
            _uiContent.OnClosed();
        }

        #region Source Modification Handling

        /// <summary>
        /// Non-Reset actions are handled incrementally, while Reset rebuilds only the entries from
        /// the sending collection. Example: with 3 UDFB and 2 library components, a Reset of UDFBs
        /// now holding 4 items keeps the 2 library entries, removes the 3 old ones and adds 4,
        /// leaving 6.
        /// </summary>
        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ObservableCollection<FunctionBlockInfo> source = sender as ObservableCollection<FunctionBlockInfo>;

            if (e.Action != NotifyCollectionChangedAction.Reset)
                AddRemoveInCategory(_udfbCategory, source, e);
            else
            {
                // Copied to a list first because components are removed from the category inside
                // the loop.
                List<ToolBoxComponentBase> toRemove = _udfbCategory.Components.OfType<ToolBoxComponentBase>().ToList();
                foreach (ToolBoxComponentBase component in toRemove)
                {
                    if (component.Source == source)
                    {
                        ToolboxListener.Components.Remove(component);
                        _udfbCategory.Components.Remove(component);
                    }
                }
                foreach (FunctionBlockInfo udfb in source)
                {
                    FunctionBlockToolBoxComponent component = new FunctionBlockToolBoxComponent(udfb, source);
                    _udfbCategory.Components.Add(component);
                    ToolboxListener.Components.Add(component);
                }
                _udfbCategory.Components.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));
            }
        }

        private void AddRemoveInCategory(ToolBoxCategory category, ObservableCollection<FunctionBlockInfo> source, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled; Replace and Move change nothing in the toolbox.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (FunctionBlockInfo udfb in e.NewItems.OfType<FunctionBlockInfo>())
                    {
                        FunctionBlockToolBoxComponent component = new FunctionBlockToolBoxComponent(udfb, source);
                        category.Components.Add(component);
                        ToolboxListener.Components.Add(component);
                    }
                    category.Components.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // For each removed block, only the first component whose FunctionBlock matches
                    // is removed. The break is needed because the inner loop enumerates
                    // category.Components, which the removal modifies.
                    foreach (FunctionBlockInfo udfb in e.OldItems.OfType<FunctionBlockInfo>())
                        foreach (FunctionBlockToolBoxComponent component in category.Components.OfType<FunctionBlockToolBoxComponent>())
                        {
                            if (component.FunctionBlock == udfb)
                            {
                                ToolboxListener.Components.Remove(component);
                                category.Components.Remove(component);
                                break;
                            }
                        }
                    break;
            }
        }

        #endregion //Source Modification Handling
    }
}
