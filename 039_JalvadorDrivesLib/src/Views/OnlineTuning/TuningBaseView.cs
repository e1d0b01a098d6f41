/*
 * Base user control that gives tuning views a PropertyChanged event raised with the caller's
 * member name, and an overridable Dispose that does nothing by default.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    public class TuningBaseView : UserControl, INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Dispose()
        {
        }
    }
}
