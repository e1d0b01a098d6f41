/*
 * Wraps a Solution in an object derived from MarshalByRefObjectWithInfiniteLeasing and turns the
 * solution's item collection changes into a PropertyChanged notification for IsMultiController.
 * Dispose detaches the handler and drops the reference without disposing the solution; the
 * finalizer calls Dispose when that was not done explicitly.
 */
using System;
using System.ComponentModel;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class SolutionWrapper : MarshalByRefObjectWithInfiniteLeasing, INotifyPropertyChanged, IDisposable
    {
        private Solution _instance;

        public Solution Instance => _instance;

        /// <summary>
        /// Read through to the solution on each access; the value is announced as changed whenever
        /// the solution's items change.
        /// </summary>
        public bool IsMultiController => _instance.IsMultiController;

        public SolutionWrapper(Solution solution)
        {
            _instance = solution;
            _instance.ItemsCollectionChanged += OnItemsCollectionChanged;
        }

        ~SolutionWrapper()
        {
            Dispose();
        }

        private void OnItemsCollectionChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged("IsMultiController");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Only the first call does anything; nulling the instance makes later calls, including the
        /// finalizer's, return at once.
        /// </summary>
        public void Dispose()
        {
            if (_instance != null)
            {
                _instance.ItemsCollectionChanged -= OnItemsCollectionChanged;
                _instance = null;
                GC.SuppressFinalize(this);
            }
        }
    }
}
