/*
 * Minimal named item: a display name with change notification.
 */
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface INamedItemBase : INotifyPropertyChanged
    {
        string DisplayName { get; }
    }
}
