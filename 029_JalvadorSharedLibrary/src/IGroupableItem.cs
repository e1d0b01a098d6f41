using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interface representing a groupable item
    /// </summary>
    public interface IGroupableItem : INamedItemBase, INotifyPropertyChanged
    {
        /// <summary>
        /// The id of a groundble item
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// The group an item belongs to
        /// </summary>
        IItemGroup Group { get; set; }
    }
}
