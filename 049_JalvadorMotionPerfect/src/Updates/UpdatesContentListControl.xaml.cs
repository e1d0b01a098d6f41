/*
 * Lists update components and lets the user update, download, open the download page or ignore
 * each one. A filtered default collection view over the list's items shows the components that
 * need an update, or every component when ShowOnlyUpdates is off. Ignored ones are added when
 * ShowIgnoredUpdates is toggled on. The control is its own DataContext and subscribes to each
 * component's PropertyChanged. Changes to update-related properties are coalesced into one
 * idle-priority dispatcher call that raises UpdatesAvailable and IgnoredUpdates and refilters.
 * Exceptions from the actions are reported unless they are cancellations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;

using Pelrorix.Windows.Controls;

using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Updates
{
    /// <summary>
    /// Interaction logic for UpdatesContentListControl.xaml
    /// </summary>
    public partial class UpdatesContentListControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to false, so all components are listed until a host turns the filter on; a
        /// change refilters through OnShowOnlyUpdatesChanged.
        /// </summary>
        public static readonly DependencyProperty ShowOnlyUpdatesProperty = DependencyProperty.Register("ShowOnlyUpdates", typeof(bool), typeof(UpdatesContentListControl), new FrameworkPropertyMetadata(BoxedBool.False, OnShowOnlyUpdatesChanged));

        public bool ShowOnlyUpdates
        {
            get
            {
                return (bool)GetValue(ShowOnlyUpdatesProperty);
            }
            set
            {
                // Stores the shared BoxedBool values instead of boxing the incoming bool.
                SetValue(ShowOnlyUpdatesProperty, value ? BoxedBool.True : BoxedBool.False);
                return;
            }
        }

        /// <summary>
        /// The static callback routes to the instance; the cast skips any sender that isn't this
        /// control type.
        /// </summary>
        private static void OnShowOnlyUpdatesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var host = sender as UpdatesContentListControl;
            if (host != null)
                host.OnShowOnlyUpdatesChanged();
        }

        private void OnShowOnlyUpdatesChanged()
        {
            RefreshView();
        }

        #endregion

        #region Filtering

        private bool FilterComponent(object component)
        {
            var actionComponent = component as IUpdateComponent;
            // Items that aren't IUpdateComponent are always hidden. For example, with
            // ShowOnlyUpdates on, a component with NeedsUpdate false and UpdateIgnored true shows
            // only while ShowIgnoredUpdates is true.
            return actionComponent != null && (actionComponent.NeedsUpdate || !ShowOnlyUpdates || (actionComponent.UpdateIgnored && ShowIgnoredUpdates));
        }

        private bool _showIgnoredUpdates = false;

        private void RefreshView()
        {
            // __updateActions is the list element from the XAML; until it exists, there is nothing
            // to filter.
            if (__updateActions != null)
            {
                var view = CollectionViewSource.GetDefaultView(__updateActions.Items);
                if (view != null) 
                {
                    // The predicate reads component properties and the two Show flags, none of
                    // which the view watches. That is why the view is refiltered explicitly here.
                    view.Filter = null;
                    view.Filter = new Predicate<object>(FilterComponent);
                    view.Refresh();
                }
                // Selection returns to the first item after every refilter.
                __updateActions.SelectedIndex = 0;
            }
        }

        public bool ShowIgnoredUpdates
        {
            get
            {
                return _showIgnoredUpdates;
            }
            private set
            {
                if (_showIgnoredUpdates != value)
                {
                    _showIgnoredUpdates = value;
                    this.NotifyPropertyChanged("ShowIgnoredUpdates");
                    RefreshView();
                }
            }
        }
        #endregion

        public UpdatesContentListControl()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control's
            // own properties.
            this.DataContext = this;
            InitializeComponent();
        }

        public bool UpdatesAvailable
        {
            get
            {
                if (this.UpdateActions != null)
                    return this.UpdateActions.FirstOrDefault(a => a.NeedsUpdate) != null;
                return false;
            }
        }

        private IEnumerable<IUpdateComponent> _updateActions;
        public IEnumerable<IUpdateComponent> UpdateActions
        {
            get
            {
                return _updateActions;
            }
            set
            {
                // Compared by reference, so assigning the same instance does nothing, including no
                // resubscription.
                if (_updateActions != value)
                {
                    if (_updateActions != null)
                    {
                        // Handlers are removed from the old components, so a replaced list no
                        // longer triggers refreshes here.
                        foreach (IUpdateComponent action in _updateActions)
                            action.PropertyChanged -= OnActionPropertyChanged;
                    }

                    _updateActions = value;
                    if (_updateActions != null)
                    {
                        foreach (IUpdateComponent action in _updateActions)
                            action.PropertyChanged += OnActionPropertyChanged;
                    }

                    this.NotifyPropertyChanged("UpdateActions");
                    this.NotifyPropertyChanged("UpdatesAvailable");

                    // Selection is reset only once the list element exists, that is after
                    // InitializeComponent.
                    if (_updateActions != null && __updateActions != null)
                        __updateActions.SelectedIndex = 0;

                    DeferredUpdateProperties();
                }
            }
        }

        private void OnActionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these three properties drive the filter and the counts; other property changes
            // are ignored.
            if (e.PropertyName == "NeedsUpdate" || e.PropertyName == "UpdateIgnored" || e.PropertyName == "UpdateError")
                DeferredUpdateProperties();
        }

        private bool _updatePropertiesDispatched = false;
        /// <summary>
        /// The flag collapses a burst of change events, such as several properties set in one
        /// callback, into a single UpdateProperties call at ApplicationIdle. It also moves the
        /// refresh onto this control's dispatcher, since components may raise events from a pool
        /// thread, as the software check does.
        /// </summary>
        private void DeferredUpdateProperties()
        {
            if (!_updatePropertiesDispatched)
            {
                _updatePropertiesDispatched = true;
                this.Dispatcher
                    .BeginInvoke(new Action(() => UpdateProperties()), DispatcherPriority.ApplicationIdle);
            }
        }

        private void UpdateProperties()
        {
            // The flag is cleared first, so a change arriving during this refresh schedules
            // another pass.
            _updatePropertiesDispatched = false;
            this.NotifyPropertyChanged("UpdatesAvailable");
            this.NotifyPropertyChanged("IgnoredUpdates");
            RefreshView();
        }

        public int IgnoredUpdates
        {
            get
            {
                if (_updateActions == null)
                    return 0;

                // Counts components that are ignored and are not pending an update, still
                // checking, or in error.
                return _updateActions.Count(c => !c.NeedsUpdate && c.UpdateIgnored && !c.IsCheckingForUpdates && !c.UpdateError);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            // Every caller here passes the property name explicitly, so CallerMemberName is not
            // relied on.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private void OnUpdateClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var src = sender as FrameworkElement;
                if (src != null)
                {
                    var action = src.DataContext as IUpdateComponent;
                    if (action != null)
                    {
                        // Update may block for a prompt and download. Afterwards NeedsUpdate may
                        // have changed, so availability is re-raised and the view refiltered; if
                        // Update throws, both are skipped.
                        action.Update(Window.GetWindow(this));
                        NotifyPropertyChanged("UpdatesAvailable");
                        RefreshView();
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancellations are dropped silently; any other exception is shown in an error
                // report. Handled is set in finally, so the event stops routing in every case.
                if (!ex.IsCancel())
                    MPErrorReport.ReportError(Window.GetWindow(this), Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
            finally
            {
                e.Handled = true;
            }
        }

        private void OnOpenDownloadPageClick(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                var src = sender as Hyperlink;
                if (src != null)
                {
                    var action = src.DataContext as IUpdateComponent;
                    if (action != null)
                        action.OpenDownloadPage();
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                    MPErrorReport.ReportError(Window.GetWindow(this), Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
            finally
            {
                e.Handled = true;
            }
        }

        private void OnDownloadClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var src = sender as FrameworkElement;
                if (src != null)
                {
                    var action = src.DataContext as IUpdateComponent;
                    if (action != null)
                        action.Download(action.DisplayName, Window.GetWindow(this));
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                    MPErrorReport.ReportError(Window.GetWindow(this), Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
            finally
            {
                e.Handled = true;
            }
        }

        private void OnNotInterestedClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var src = sender as FrameworkElement;
                if (src != null)
                {
                    var action = src.DataContext as IUpdateComponent;
                    // Already ignored components are skipped, and the user must confirm with OK
                    // before IgnoreUpdate runs and the view is refiltered.
                    if (action != null && !action.UpdateIgnored)
                    {
                        if (MPMessageBox.Show(default(MPMessageBox.Outlook), Window.GetWindow(this), LocalResources.StringTable.StrDoNotNotifyMyAboutThisUpdate, String.Format(LocalResources.StringTable.StrYouWillNotGetNotificationsForUpdateVersion_0___, action.AvailableVersion), TaskDialogButton.Ok | TaskDialogButton.Cancel, TaskDialogResult.Ok, true) != TaskDialogResult.Ok)
                            return;
                        action.IgnoreUpdate();
                        RefreshView();
                    }
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                    MPErrorReport.ReportError(Window.GetWindow(this), Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
            finally
            {
                e.Handled = true;
            }
        }

        private void OnHyperlinkIgnoredUpdatesClick(object sender, RoutedEventArgs e)
        {
            // Goes through the private setter, which raises the change and refilters only when the
            // value actually flips.
            ShowIgnoredUpdates = !ShowIgnoredUpdates;
        }
    }
}
