using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    using SharedLibrary;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// Items control that hosts its joints in joint list items
    /// </summary>
    internal class JointListControl : ItemsControl
    {
        /// <summary>
        /// Instantiates the containers for this list control
        /// </summary>
        /// <returns></returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every item that is not already a JointListItem gets wrapped in a new JointListItem.
            return new JointListItem();
        }
        /// <summary>
        /// Checks if the given item is a valid container for this control
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are JointListItem are used directly as their own container.
            return item is JointListItem;
        }
    }
}
