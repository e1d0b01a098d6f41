/*
 * Models one numbered I/O line that belongs to a Bank and gives it a display label built from an
 * optional friendly name plus the index. It raises change notifications for that label so bound
 * views refresh when the friendly name changes.
 */
using System;
using System.Diagnostics;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.IOSPACE;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The debugger shows the line's label together with the direction and hardware fields of its
    /// bank.
    /// </summary>
    [DebuggerDisplay("{NameOrIndex},{Bank.direction},{Bank.hardware}")]
    public class IOLine : NotifyPropertyChangedBase, IIOLine
    {
        private string _friendlyName;

        public int Index { get; private set; }

        public Bank Bank { get;  private set; }

        public string FriendlyName 
        {
            get => _friendlyName;
            set
            {
                // Setting the same value again does nothing. A real change raises FriendlyName and
                // then rebuilds NameOrIndex, which raises its own notification.
                if ( _friendlyName != value) 
                {
                    _friendlyName = value;
                    NotifyPropertyChanged(nameof(FriendlyName));
                    UpdateNameOrIndex(value);
                }
            }
        }

        public string NameOrIndex { get; private set; }

        public IOLine(int index, Bank bank)
        {
            // Every line must belong to a bank, so a null bank is rejected before any state is
            // set.
            if ( bank == null)
            {
                throw new ArgumentNullException(nameof(bank));
            }
            Index= index;
            Bank = bank;
            UpdateNameOrIndex(null);
        }

        private void UpdateNameOrIndex(string value)
        {
            // For example, index 3 with name "Pump" gives "Pump (3)", while a null, empty or
            // whitespace name gives just "3".
            NameOrIndex = string.IsNullOrWhiteSpace(value) ? Index.ToString() : string.Format("{0} ({1})", value, Index);
            NotifyPropertyChanged(nameof(NameOrIndex));
        }
    }

    /// <summary>
    /// Carries no data; only the event itself matters.
    /// </summary>
    public class IOMapEventArgs : EventArgs
    {
    }
}
