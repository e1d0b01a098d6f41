/*
 * WPF curve view for scope captures that follows its DataContext, a ScopeView.ScopeViewModel, and
 * draws that model's CurveSource. Update runs when the context is replaced, when the model reports
 * a CurveSource or DisplayInTimeDomain change, and when it raises Updated. Each Update cancels any
 * active navigator mode, resets the horizontal axis label, zooms to fit and redraws. A nested
 * factory maps navigation modes to and from the ViewerModes enum. View settings (colours,
 * visibility and their events) are taken from the shared ElbeNor_ScopeSettings.Default. Dispose
 * clears DataContext first, so the handlers on the old model are removed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Views;
using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Properties;
using Microsoft.Win32;
using System.Configuration;
using System.Drawing;
using static Jalvador.DrivesLib.Models.Component_Scope;

namespace Jalvador.DrivesLib.Views.Scope
{
    public class ScopeDisplay : CurveViewBase<ScopeDisplay>, INotifyPropertyChanged
    {
        /// <summary>
        /// The time label is the default until a view model selects the frequency domain.
        /// </summary>
        private string _horizontalDimension = Localizable.StrTime_ms_;

        public ScopeDisplay()
            : base(new ScopeViewSettings())
        {
            Navigator = new ScopeViewNavigator(this, this, new ScopeNavigatorModeFactory());
            // Subscribed last, so the first DataContext change already finds Navigator set up.
            DataContextChanged += OnDataContextChanged;
        }

        private void Update()
        {
            if (Navigator != null)
            {
                // Ends any interaction mode in progress before the zoom and data are reset
                // underneath it.
                Navigator.CancelCurrentMode();
            }

            var vm = DataContext as ScopeView.ScopeViewModel;
            // When the context is not a ScopeViewModel (for example null during Dispose), the
            // label keeps its last value, but zoom and redraw still run.
            if (vm != null)
            {
                _horizontalDimension = vm.DisplayInTimeDomain ? Localizable.StrTime_ms_ : Localizable.StrFrequency_Hz_;
                NotifyPropertyChanged("HorizontalDimension");
            }
            
            // ZoomAll refits the viewport, so any user zoom is lost on every Update.
            Root.Viewport.ZoomAll();
            try
            {
                // Errors from the redraw are logged and not rethrown, so they do not propagate out
                // of the event handlers that call Update.
                UpdateAndRedraw(false);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex); ;
            }
        }

        #region Properties

        ICurveSource Source
        {
            // The null-conditional makes this null whenever DataContext is not a ScopeViewModel.
            get { return ((DataContext as ScopeView.ScopeViewModel)?.CurveSource); }
        }

        /// <summary>
        /// Gets the Horizontal axis dimension.
        /// </summary>
        public override string HorizontalDimension
        {
            // Read-only here; changes are announced from Update through NotifyPropertyChanged.
            get { return _horizontalDimension; }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged Members

        #region Event Handlers
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs while the new DataContext is already set, before the handlers are moved to the
            // new model.
            Update();

            var scopeViewModelNew = e.NewValue as ScopeView.ScopeViewModel;
            if (scopeViewModelNew != null)
            {
                scopeViewModelNew.PropertyChanged += OnContextPropertyChanged;
                scopeViewModelNew.Updated += OnContextUpdated;
            }
            // Detaching from the old model stops its PropertyChanged and Updated events from
            // redrawing this view after it has been replaced.
            var scopeViewModelOld = e.OldValue as ScopeView.ScopeViewModel;
            if (scopeViewModelOld != null)
            {
                scopeViewModelOld.PropertyChanged -= OnContextPropertyChanged;
                scopeViewModelOld.Updated -= OnContextUpdated;
            }
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two property names trigger a redraw; every other model change is ignored.
            if(e.PropertyName == "CurveSource" || e.PropertyName == "DisplayInTimeDomain")
            {
                Update();
            }
          }

        private void OnContextUpdated(object sender, EventArgs e)
        {
            Update();
        }

        #endregion

        public override ICurveSource CurvesSource
        {
            get { return Source; }
        }

        #region IDisposable overrides
        public override void Dispose()
        {
            // Setting DataContext to null raises DataContextChanged, which detaches the old
            // model's handlers and runs Update once more before the base disposal.
            DataContext = null;
            base.Dispose();
        }
        #endregion

        /// <summary>
        /// Converts between the navigator's mode objects and ViewerModes values; the two methods
        /// are inverses for Pan, Zoom, ZoomRect and Cursor1.
        /// </summary>
        private class ScopeNavigatorModeFactory : IViewerModeFactory<ScopeDisplay>
        {
            public ViewerModes ToEnum(IViewMode viewMode)
            {
                if (viewMode is ViewMode_ZoomRect<ScopeDisplay>)
                {
                    return ViewerModes.ZoomRect;
                }
                else if (viewMode is ViewMode_Zoom<ScopeDisplay>)
                {
                    return ViewerModes.Zoom;
                }
                else if (viewMode is ViewMode_Pan<ScopeDisplay>)
                {
                    return ViewerModes.Pan;
                }
                else if (viewMode is ViewMode_MoveCursor)
                {
                    return ViewerModes.Cursor1;
                }

                // Modes not matched above map to the cast value -1 rather than to a named member.
                return (ViewerModes)(-1);
            }

            public IViewMode FromEnum(ViewerModes viewMode, CurveViewNavigator<ScopeDisplay> navigator)
            {
                switch (viewMode)
                {
                    case ViewerModes.Pan:
                        return new ViewMode_Pan<ScopeDisplay>(navigator, MouseButton.Left);
                    case ViewerModes.Zoom:
                        return new ViewMode_Zoom<ScopeDisplay>(navigator, MouseButton.Left, false);
                    case ViewerModes.ZoomRect:
                        return new ViewMode_ZoomRect<ScopeDisplay>(navigator, MouseButton.Left, false);
                    case ViewerModes.Cursor1:
                        // Cursor1 creates a move-cursor mode with a null second argument; ToEnum
                        // maps any ViewMode_MoveCursor back to Cursor1.
                        return new ViewMode_MoveCursor(navigator, null);
                }

                // Any other ViewerModes value yields no mode.
                return null;
            }
        }
        /// <summary>
        /// Forwards every query and event to the shared ElbeNor_ScopeSettings.Default. Subscribers
        /// are attached to that application-wide object and must be removed through the same event.
        /// </summary>
        private class ScopeViewSettings : IViewSettings, INotifyPropertyChanged
        {
            public System.Drawing.Color GetColor(string colorName)
            {
                // Colour and visibility lookups go through static helpers on the settings class,
                // not through the Default instance that the events use.
                return Properties.ElbeNor_ScopeSettings.GetColor(colorName);
            }

            public bool GetVisibility(string propertyName)
            {
                return Properties.ElbeNor_ScopeSettings.GetVisibility(propertyName);
            }

            public event SettingsLoadedEventHandler SettingsLoaded
            {
                add { Properties.ElbeNor_ScopeSettings.Default.SettingsLoaded += value; }
                remove { Properties.ElbeNor_ScopeSettings.Default.SettingsLoaded -= value; }
            }

            public event PropertyChangedEventHandler PropertyChanged
            {
                add { Properties.ElbeNor_ScopeSettings.Default.PropertyChanged += value; }
                remove { Properties.ElbeNor_ScopeSettings.Default.PropertyChanged -= value; }
            }
        }
    }
}
