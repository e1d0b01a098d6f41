/*
 * An item with an item name and rename support. Rename is started with a UI element as the sender.
 */
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface INamedItem : INamedItemBase, INotifyPropertyChanged
    {
        string ItemName { get; }
        bool IsSupportRename { get; }
        void Rename(System.Windows.FrameworkElement sender);
        bool CanRename { get; }
    }
}
