/*
 * Backs the update notification shown in a task dialog window and binds it to an update component.
 * The update button queues the component's Update on the dispatcher and closes the window at once.
 * The close button stores whether such notifications should keep appearing and, if the user asked,
 * marks the version as skipped before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect.Updates
{
    public partial class UpdateNotificationControl : UserControl
    {
        private IUpdateComponent _componentUpdaterBase;
        private TaskDialogWindow _parentWindow;
        private Action _ignoreAction;
        
        public UpdateNotificationControl(TaskDialogWindow parentWindow, IUpdateComponent componentUpdaterBase, Action ignoreAction)
        {
            _componentUpdaterBase = componentUpdaterBase;
            _ignoreAction = ignoreAction;
            // Set before InitializeComponent, so the markup's bindings resolve against the
            // component from the start.
            DataContext = _componentUpdaterBase;
            _parentWindow = parentWindow;
            InitializeComponent();

            __btnClose.Click += __btnClose_Click;
            __btnUpdate.Click += __btnUpdate_Click;

            __cbDisableThisTypeOfNotification.IsChecked = false;
            __cbSkipThisVersion.IsChecked = false;
        }

        private void __btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Copied to a local because CloseWindow clears the field before the queued action
            // runs.
            IUpdateComponent updater = _componentUpdaterBase;
            // BeginInvoke defers the update until after this click handler returns and the window
            // is closed; errors are reported unless they are cancellations.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        updater.Update(MPSingletons.MainWindow as Window);
                    }
                    catch (Exception x)
                    {
                        if (!x.IsCancel())
                            MPErrorReport.ReportError(Window.GetWindow(this), Localizable.StrError, x);
                    }
                }));
            CloseWindow();
        }

        private void __btnClose_Click(object sender, RoutedEventArgs e)
        {
            // A checked box turns future notifications off; the setting is saved on every close
            // through this button.
            Settings.Default.ShowUpdateNotificationWindow = !__cbDisableThisTypeOfNotification.IsChecked.Value;
            Settings.Default.Save();

            if (__cbSkipThisVersion.IsChecked.Value)
            {
                _componentUpdaterBase.IgnoreUpdate();
                // The caller's callback runs only after the version has been recorded as ignored.
                _ignoreAction.Invoke();
            }

            CloseWindow();
        }

        /// <summary>
        /// Drops the references to the component, window and callback; after the first call
        /// _parentWindow is null, so calling again closes nothing.
        /// </summary>
        private void CloseWindow()
        {
            _componentUpdaterBase = null;
            
            if (_parentWindow != null)
            {
                TaskDialogWindow parentWindow = _parentWindow;
                _parentWindow = null;
                _ignoreAction = null;
                parentWindow.Close();
            }
        }
    }
}
