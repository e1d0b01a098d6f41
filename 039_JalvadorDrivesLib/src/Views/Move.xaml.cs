/*
 * Builds a tab control with one tab per jog and PJog view of a drive module, and shows an error
 * report when that module's drive enters an error state. Assigning ViewModel sets the DataContext,
 * subscribes to the drive's PropertyChanged and appends jog tabs before PJog tabs, built from
 * CreateJogView and CreatePJogView. MoveViewModel gathers supported components from the module and
 * its direct submodules and keeps the highest-priority ones. One view model per module is cached
 * in a static list. An ERROR_REPORTED attached object on the drive is checked before a report is
 * queued and reset to 0 after it, so pending reports do not pile up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using System.ComponentModel;
using Jalvador.DrivesLib.Themes;

namespace Jalvador.DrivesLib.Views
{
    /// <summary>
    /// Interaction logic for Move.xaml
    /// </summary>
    public partial class Move : UserControl, IDisposable
    {
        #region Fields

        private MoveViewModel _viewModel;

        #endregion Fields

        #region Public properties

        /// <summary>
        /// Assigning a different instance runs InitializeViewModel, which appends tabs and adds a
        /// handler; assigning the instance already held does nothing.
        /// </summary>
        public MoveViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                if (_viewModel != value)
                {
                    _viewModel = value;
                    InitializeViewModel();
                }
            }
        }

        /// <summary>
        /// Set only at the end of InitializeViewModel and raises no change notification, so read it
        /// after ViewModel is assigned.
        /// </summary>
        public bool HasAnyVisibleContent { get; set; }

        #endregion Public properties

        #region Constructor

        public Move()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Disposes any IDisposable held by each tab's ContentControl, then detaches the handler
        /// and disposes the view model found through DataContext, so DataContext must still be set
        /// when this runs.
        /// </summary>
        public void Dispose()
        {
            foreach (object item in __tcMove.Items)
            {
                if (item is TabItem tabItem && tabItem.Content is ContentControl)
                {
                    IDisposable disposable = (tabItem.Content as ContentControl).Content as IDisposable;
                    disposable?.Dispose();
                }
            }

            if (this.DataContext is MoveViewModel moveViewModel)
            {
                moveViewModel.Module.Drive.PropertyChanged -= OnDrivePropertyChanged;
                // MoveViewModel.Dispose empties the static cache shared by every module, not only
                // this one.
                moveViewModel.Dispose();
            }

            this.DataContext = null;
        }

        #endregion Public methods

        #region Private methods

        private void OnDrivePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Drive.HasError))
            {
                var hasError = _viewModel.Module.Drive.HasError;
                if (hasError)
                {
                    // While a report is pending, the exchange on ERROR_REPORTED keeps further
                    // HasError notifications from queuing another; a null or 0 result counts as no
                    // report pending.
                    var res = _viewModel.Module.Drive.CompareExchangeAttachedObject(Known.DriveAttachedObjectNames.ERROR_REPORTED,
                                                                                    0, 1) as int?;
                    if (res == null || res.Value == 0)
                    {
                        // Queued on the control's dispatcher rather than shown inside the handler;
                        // ReportError later sets the flag back to 0.
                        this.Dispatcher.BeginInvoke(new System.Action(ReportError));
                    }
                }
            }
        }

        /// <summary>
        /// Shows the drive's errors in an ErrorContent that is disposed afterwards; an exception
        /// while reporting is pushed onto the drive as an error.
        /// </summary>
        private void ReportError()
        {
            Drive drive = _viewModel?.Module?.Drive;
            try
            {
                using (ErrorContent errorContent = new ErrorContent(drive))
                {
                    MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, errorContent);
                }
            }
            catch (Exception ex)
            {
                drive.PushError(ex);
            }
            finally
            {
                // Runs whether or not the report succeeded, so errors are cleared and
                // ERROR_REPORTED returns to 0, letting the next HasError change to true report
                // again.
                drive?.ClearErrors();
                _viewModel.Module.Drive.SetAttachedObject(Known.DriveAttachedObjectNames.ERROR_REPORTED, 0);
            }
        }

        /// <summary>
        /// Tabs are appended, jog tabs first and PJog tabs after, so the index copied to
        /// SelectedIndex counts across both groups; e.g. two jogs and one PJog give the PJog tab
        /// index 2.
        /// </summary>
        private void InitializeViewModel()
        {
            this.DataContext = _viewModel;
            _viewModel.Module.Drive.PropertyChanged += OnDrivePropertyChanged;

            foreach (var jog in _viewModel.CreateJogView())
            {
                StackPanel headerStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                headerStackPanel.Children.Add(new AutoGreyableImage
                {
                    Source = ImageHelper.LoadCurrentImageFromResources(IconSet.JogArrows_16)
                });
                headerStackPanel.Children.Add(new TextBlock { Text = jog.Key, Margin = new Thickness(4.0, 0.0, 0.0, 0.0) });
                // Each view sits in a ContentControl, the exact spot where Dispose looks for an
                // IDisposable.
                __tcMove.Items.Add(new TabItem
                {
                    Header = headerStackPanel,
                    Content = new ContentControl { Content =  jog.Value  }
                });
            }

            foreach (var pjog in _viewModel.CreatePJogView())
            {
                StackPanel headerStackPanel = new StackPanel {Orientation = Orientation.Horizontal};
                headerStackPanel.Children.Add(new AutoGreyableImage
                {
                    Source = ImageHelper.LoadCurrentImageFromResources(IconSet.PJogArrows_16)
                });
                headerStackPanel.Children.Add(new TextBlock { Text = pjog.Key, Margin = new Thickness(4.0, 0.0, 0.0, 0.0) });
                __tcMove.Items.Add(new TabItem
                {
                    Header = headerStackPanel,
                    Content = new ContentControl { Content = pjog.Value }
                });
            }

            HasAnyVisibleContent = _viewModel.JogTabVisibility || _viewModel.PJogTabVisibility;
        }

        /// <summary>
        /// Skipped while no view model is assigned.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_viewModel != null)
                _viewModel.SelectedIndex = __tcMove.SelectedIndex;
        }

        #endregion Private methods

        #region Inner classes

        /// <summary>
        /// Holds the filtered jog and PJog components of one module; the private constructor fills
        /// both lists once, so later changes to the module's components are not picked up.
        /// </summary>
        public class MoveViewModel : NotifyPropertyChangedBase, IDisposable
        {
            #region Public properties

            public Module Module { get; }

            public IEnumerable<Component_Jog> Jogs { get { return _jogs; } }

            public IEnumerable<Component_PJog> PJogs { get { return _pJogs; } }

            public bool JogTabVisibility => Jogs != null && Jogs.Any();

            public bool PJogTabVisibility => PJogs != null && PJogs.Any();

            public int SelectedIndex
            {
                get => _selectedIndex;
                set
                {
                    if (_selectedIndex != value)
                    {
                        _selectedIndex = value;
                        NotifyPropertyChanged(nameof(SelectedIndex));
                    }
                }
            }

            #endregion Public properties

            #region Private properties

            private IViewFactory ViewFactory { get; }

            #endregion Private properties

            #region Fields

            private List<Component_Jog> _jogs = new List<Component_Jog>();

            private List<Component_PJog> _pJogs = new List<Component_PJog>();

            #endregion

            #region Constructor

            /// <summary>
            /// Each list is filled before its notification so listeners read the final visibility
            /// value.
            /// </summary>
            private MoveViewModel(Module module, IViewFactory viewFactory)
            {
                ViewFactory = viewFactory;
                Module = module;


                AddJogs(Module);
                NotifyPropertyChanged(nameof(JogTabVisibility));

                AddPJogs(Module);
                NotifyPropertyChanged(nameof(PJogTabVisibility));
            }

            #endregion Constructor

            #region Factory

            /// <summary>
            /// Returns the cached instance for model.Module, creating it on first request; matching
            /// uses == on Module, and a viewFactory passed on later calls for the same module is
            /// ignored.
            /// </summary>
            public static MoveViewModel CreateMoveViewModel(DriveComponent model, IViewFactory viewFactory)
            {
                if (!_moveViewModels.Any(vm => vm.Module == model.Module))
                {
                    _moveViewModels.Add(new MoveViewModel(model.Module, viewFactory));
                }

                return _moveViewModels.First(vm => vm.Module == model.Module);
            }

            #endregion Factory

            #region Internal methods

            /// <summary>
            /// Creates a fresh view per jog on every call; keys are the jog's display name, with
            /// the module name appended in parentheses when the jogs come from differently named
            /// modules, e.g. "Axis (M1)" and "Axis (M2)". Two jogs giving the same key make
            /// Dictionary.Add throw.
            /// </summary>
            internal IDictionary<string, UIElement> CreateJogView()
            {
                Dictionary<string, UIElement> groupViews = new Dictionary<string, UIElement>();

                // On an empty list firstJog is null, but All returns true without calling the
                // lambda, so an empty dictionary results.
                var firstJog = _jogs.FirstOrDefault();
                bool isEAll = _jogs.All(jog => jog.Module.DisplayName == firstJog.Module.DisplayName);
                foreach (Component_Jog jog in _jogs)
                {
                    string key = isEAll ? jog.DisplayName : jog.DisplayName + " (" + jog.Module.DisplayName + ")";
                    groupViews.Add(key, ViewFactory.CreateView(jog, null));
                }

                return groupViews;
            }

            /// <summary>
            /// Same keying rule and per-call view creation as CreateJogView, for PJog components.
            /// </summary>
            internal IDictionary<string, UIElement> CreatePJogView()
            {
                Dictionary<string, UIElement> groupViews = new Dictionary<string, UIElement>();

                var firstPJog = _pJogs.FirstOrDefault();
                bool isEAll = _pJogs.All(pjog => pjog.Module.DisplayName == firstPJog.Module.DisplayName);
                foreach (var pjog in _pJogs)
                {
                    string key = isEAll ? pjog.DisplayName : pjog.DisplayName + " (" + pjog.Module.DisplayName + ")";
                    groupViews.Add(key, ViewFactory.CreateView(pjog, null));
                }
                return groupViews;
            }

            #endregion Internal methods

            #region Private methods

            /// <summary>
            /// Reads the module's own jogs, then those of its direct submodules only, not deeper
            /// levels; a null module leaves the list empty.
            /// </summary>
            private void AddJogs(Module module)
            {
                if (module == null)
                    return;
                var jogs = module.GetComponents<Component_Jog>();
                if (jogs != null && jogs.Any())
                {
                    foreach (Component_Jog jog in jogs)
                    {
                        AddJog(_jogs, jog);
                    }
                }
                
                var submodules = module.Modules;
                if (submodules != null && submodules.Any())
                {
                    foreach (Module submodule in submodules)
                    {
                        var subjogs = submodule.GetComponents<Component_Jog>();
                        if (subjogs != null && subjogs.Any())
                        {
                            foreach (Component_Jog jog in subjogs)
                            {
                                AddJog(_jogs, jog); 
                            }
                        }
                    }
                }
            }


            private void AddJog(List<Component_Jog> jogs, Component_Jog jog)
            {
                if (jog.IsSupported && !jog.IsOverriden(jogs, typeof(Component_Jog)))
                {
                    // Adding a supported jog drops every kept jog of lower priority, and a jog below
                    // a kept one is not added, so only the highest priority seen survives, ties
                    // included; e.g. priorities 1, 3, 3, 2 leave both 3s.
                    jogs.RemoveAll(j => j.Priority < jog.Priority);
                    jogs.Add(jog);
                }
            }

            /// <summary>
            /// Applies AddJog's support, override and priority rule to PJog components.
            /// </summary>
            private void AddPJog(List<Component_PJog> jogs, Component_PJog jog)
            {
                if (jog.IsSupported && !jog.IsOverriden(jogs, typeof(Component_PJog)))
                {
                    jogs.RemoveAll(j => j.Priority < jog.Priority);
                    jogs.Add(jog);
                }
            }

            private void AddPJogs(Module module)
            {
                if (module == null)
                    return;
                var pjogs = module.GetComponents<Component_PJog>();
                if (pjogs != null && pjogs.Any())
                {
                    foreach (Component_PJog pjog in pjogs)
                    {
                        AddPJog(_pJogs, pjog);
                    }
                }

                var submodules = module.Modules;
                if (submodules != null && submodules.Any())
                {
                    foreach (Module submodule in submodules)
                    {
                        var subpjogs = submodule.GetComponents<Component_PJog>();
                        if (subpjogs != null && subpjogs.Any())
                        {
                            foreach (Component_PJog pjog in subpjogs)
                            {
                                AddPJog(_pJogs, pjog);
                            }
                        }
                    }
                }
            }
            #endregion Private methods

            /// <summary>
            /// Clears the static cache for every module, so the next CreateMoveViewModel builds a
            /// new instance; this instance's lists stay as they are.
            /// </summary>
            public void Dispose()
            {
                _moveViewModels.Clear();
            }

            #region classMembers
            /// <summary>
            /// Static, so shared by all Move controls; at most one entry per module, since
            /// CreateMoveViewModel adds only when no match exists.
            /// </summary>
            private static List<MoveViewModel> _moveViewModels = new List<MoveViewModel>();

            #endregion
            private int _selectedIndex;
        }

        #endregion Inner classes
    }
}
