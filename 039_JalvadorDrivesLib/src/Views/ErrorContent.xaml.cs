/*
 * User control that lists a Drive's error strings in an ObservableCollection, which it sets as its
 * DataContext. Each ErrorPushed event, plus one call from the constructor, queues a rebuild of the
 * list. Dispose unsubscribes from the drive and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Jalvador.DrivesLib.Views
{
    /// <summary>
    /// Interaction logic for ErrorContent.xaml
    /// </summary>
    public partial class ErrorContent : UserControl, IDisposable
    {
        private Models.Drive _drive;

        public ErrorContent(Models.Drive model) {
            _drive = model;
            _drive.ErrorPushed += OnDriveError;
            this.DataContext = _errors;
            InitializeComponent();
            OnDriveError(_drive, EventArgs.Empty);
        }

        public void Dispose() {
            if(_drive != null) {
                _drive.ErrorPushed -= OnDriveError;
                _errors.Clear();
                _drive = null;
            }
        }

        private void OnDriveError(object sender, EventArgs e) {
            // BeginInvoke defers the rebuild, so the collection is changed only on the control's
            // dispatcher thread.
            Dispatcher.BeginInvoke(new Action(UpdateErrors));
        }

        readonly System.Collections.ObjectModel.ObservableCollection<string> _errors = new System.Collections.ObjectModel.ObservableCollection<string>();
        public IEnumerable<string> Errors => _errors;

        private void UpdateErrors() {
            // The list is rebuilt from scratch each time, so errors the drive no longer reports
            // drop out.
            _errors.Clear();
            // After Dispose, _drive is null, so a rebuild that was already queued leaves the list
            // empty.
            if(_drive != null)
                _drive.GetErrors(_errors, true);
        }
    }
}
