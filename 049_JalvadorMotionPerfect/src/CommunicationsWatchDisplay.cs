/*
 * Draws the curve of one watch view model and serves both as the large view and as a thumbnail.
 * Its DataContext is the view model: the curve source it draws comes from that model, and it
 * redraws when the context changes or the model reports a CurveSource change. It plugs into the
 * curve viewer base with settings that take colors from the watch settings and show every element,
 * and with a mode factory that supplies no modes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Views;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.Properties;
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Live trace viewer.
    /// </summary>
    public class CommunicationsWatchDisplay : CurveViewBase<CommunicationsWatchDisplay>
    {
        #region Constructor ================================================================================

        /// <summary>
        /// Constructor.
        /// </summary>
        public CommunicationsWatchDisplay()
            : base(new CommunicationsWatchViewSettings())
        {
            // The navigator gets this display as both arguments, plus a mode factory that yields
            // no viewer modes.
            Navigator = new CommunicationsWatchNavigator(this, this, new CommunicationsWatchModeFactory());
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }

        #endregion Constructor ================================================================================

        #region Private members ============================================================================

        private void Update()
        {
            try
            {
                // Redraw failures are logged as warnings and not rethrown, so they do not
                // propagate out of the event handlers that call this.
                this.UpdateAndRedraw(false);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Update();
            // The subscription moves from the old model to the new one, so only the bound model's
            // changes cause redraws.
            if (e.NewValue is CommunicationsWatchControl.CommunicationsWatchViewModel viewModel)
                viewModel.PropertyChanged += OnContextPropertyChanged;
            if (e.OldValue is CommunicationsWatchControl.CommunicationsWatchViewModel oldValue)
                oldValue.PropertyChanged -= OnContextPropertyChanged;
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CurveSource changes redraw here; new samples arrive through the control's
            // Redraw, which calls Invalidate.
            if (e.PropertyName == "CurveSource")
                Update();
        }

        private void OnContextUpdated(object sender, EventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Mode factory that provides no viewer modes.
        /// </summary>
        private class CommunicationsWatchModeFactory : IViewerModeFactory<CommunicationsWatchDisplay>
        {
            public ViewerModes ToEnum(IViewMode viewMode)
            {
                // Every mode maps to -1 cast to ViewerModes.
                return unchecked((ViewerModes)(-1));
            }

            public IViewMode FromEnum(ViewerModes viewMode, CurveViewNavigator<CommunicationsWatchDisplay> navigator)
            {
                return null;
            }
        }

        private class CommunicationsWatchViewSettings : IViewSettings
        {
            public Color GetColor(string colorName)
            {
                return CommunicationsWatchSettings.GetColor(colorName);
            }

            public bool GetVisibility(string propertyName)
            {
                // Every element is visible.
                bool visible = true;
                return visible;
            }

            public event System.Configuration.SettingsLoadedEventHandler SettingsLoaded
            {
                // Empty accessors accept handlers and drop them, so these events never reach
                // subscribers.
                add { }
                remove { }
            }

            public event PropertyChangedEventHandler PropertyChanged
            {
                add { }
                remove { }
            }
        }
        #endregion Private members ===============================================================================

        public override string HorizontalDimension { get; }

        private ICurveSource Source
        {
            get
            {
                // Null when the DataContext is not a watch view model, for example after Dispose.
                return (DataContext as CommunicationsWatchControl.CommunicationsWatchViewModel)?.CurveSource;
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event fired to indicate that a property has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed event
        /// </summary>
        /// <param name="propertyName">The property that has changed</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged Members

        public override ICurveSource CurvesSource
        {
            get
            {
                return Source;
            }
        }

        public override void Dispose()
        {
            // Clearing the context first raises DataContextChanged, which unsubscribes from the
            // model before the base cleanup.
            this.DataContext = null;
            base.Dispose();
        }

    }
}
