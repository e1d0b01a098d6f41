using System.Windows;
using Jalvador.PlugIns.HMIDesigner.Modbus;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Chooses tree view item styles by the item's runtime type.
    /// </summary>
    public class DeviceSubItemStyleSelector : MultiSelectTreeViewItemStyleSelector
    {
        public DeviceSubItemStyleSelector()
            : base(true)
        {
        }

        /// <summary>
        /// There is one instance per thread, so each thread keeps its own cache of styles.
        /// </summary>
        public static DeviceSubItemStyleSelector Instance
        {
            get
            {
                return SingletonPerThread<DeviceSubItemStyleSelector>.Instance;
            }
        }

        /// <summary>
        /// Each style is fetched from HMIResourceDictionary by key the first time it is needed and
        /// cached in a field. If the resource is not a Style, the cache stays null and the lookup
        /// is repeated next time. Every result, including a null base style for unrecognised items,
        /// passes through UpgradeToMultiSelectStyle.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is PageItem)
            {
                if (_pageItemStyle == null)
                    _pageItemStyle = HMIResourceDictionary.Instance["PageTreeViewItemStyle"] as Style;
                return UpgradeToMultiSelectStyle(_pageItemStyle, container);
            }
            else if (item is ImageItemCollection)
            {
                if (_imagesItemStyle == null)
                    _imagesItemStyle = HMIResourceDictionary.Instance["ImageFolderTreeViewItemStyle"] as Style;
                return UpgradeToMultiSelectStyle(_imagesItemStyle, container);
            }
            else if(item is HmiModbusModelVM)
            {
                if (_modbusCollectionsItemStyle == null)
                    _modbusCollectionsItemStyle = HMIResourceDictionary.Instance["ModbusModelTreeViewItemStyle"] as Style;
                return UpgradeToMultiSelectStyle(_modbusCollectionsItemStyle, container);
            }
            else if (item is LibraryReferences)
            {
                if (_externalsItemStyle == null)
                    _externalsItemStyle = HMIResourceDictionary.Instance["ExternalsFolderTreeViewItemStyle"] as Style;
                return UpgradeToMultiSelectStyle(_externalsItemStyle, container);
            }
            else
            {
                return UpgradeToMultiSelectStyle(null, container);
            }
        }

        private Style _pageItemStyle;
        private Style _imagesItemStyle;
        private Style _externalsItemStyle;
        private Style _modbusCollectionsItemStyle;
    }
}
