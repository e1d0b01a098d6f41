/*
 * Concrete functionality item that keeps its settings and UI components in observable collections,
 * so bound views track changes. It answers accessibility queries by key and applies stored order
 * and group to created UI elements. It merges accessibility and visual order from another item,
 * and reads and writes both lists as XML with the FunctionalitiesConfigurationBase helpers.
 */
#region using


using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

#endregion

namespace Jalvador.SharedLibrary.Functionalities
{
    public class FunctionalityItem : FunctionalityItemBase
    {
        #region Fields

        private readonly ObservableCollection<IFunctionalitySettings> _settings = new ObservableCollection<IFunctionalitySettings>();
        private readonly ObservableCollection<IFunctionalityUIComponent> _uiComponents = new ObservableCollection<IFunctionalityUIComponent>();

        private const string XmlName_UIComponents = "UIComponents";
        private const string XmlName_UIComponent = "UIComponent";
        private const string XmlName_Functionalities = "Functionalities";
        private const string XmlName_Functionality = "Functionality";

        #endregion

        /// <summary>
        /// The base properties are pointed at the observable collections once, so bindings to
        /// Settings and UIComponents see later additions and clears.
        /// </summary>
        public FunctionalityItem()
        {
            UIComponents = _uiComponents;
            Settings = _settings;
        }

        #region FunctionalitiesConfigurationBase

        /// <summary>
        /// Unlike the base class, an unknown key here means not accessible; the first component
        /// with the key decides.
        /// </summary>
        public override bool IsUIElementAccessible(string key)
        {
            bool returnValue = false;
            IFunctionalityUIComponent uiComponent = _uiComponents.FirstOrDefault(item => item.Key == key);

            if (uiComponent != null)
                returnValue = uiComponent.IsAccessible;

            return returnValue;
        }

        /// <summary>
        /// Only components that implement IVisualOrder carry order data. For other components, or
        /// for an unknown key, the element is left untouched.
        /// </summary>
        public void ApplyUIElementSettings(string key, UIElement uiElement)
        {
            var uiComponent = _uiComponents.FirstOrDefault(item => item.Key == key) as IVisualOrder;

            if (uiComponent != null)
            {
                uiElement.SetOrder(uiComponent.OrderId);
                uiElement.SetVisualGroup(uiComponent.VisualGroup);
            }
        }

        /// <summary>
        /// Uses the same lookup as IsUIElementAccessible, but over the settings list.
        /// </summary>
        public override bool IsFunctionalityAccessible(string key)
        {
            bool returnValue = false;
            IFunctionalitySettings uiComponent = _settings.FirstOrDefault(item => item.Key == key);

            if (uiComponent != null)
                returnValue = uiComponent.IsAccessible;

            return returnValue;
        }

        public override void AddUIComponent(IFunctionalityUIComponent uiComponent)
        {
            _uiComponents.Add(uiComponent);
        }

        public override void AddSetting(IFunctionalitySettings setting)
        {
            _settings.Add(setting);
        }

        /// <summary>
        /// Each list is read in full before that list is cleared, so a failure while reading leaves
        /// that list unchanged. The collections are emptied and refilled rather than replaced,
        /// which keeps existing bindings attached.
        /// </summary>
        public override void FromXml(XElement element)
        {
            IEnumerable<FunctionalityUIComponentItem> uiComponents =
                DeserializeCollection<FunctionalityUIComponentItem>(XmlName_UIComponents, XmlName_UIComponent, element);
            _uiComponents.Clear();
            foreach (FunctionalityUIComponentItem item in uiComponents)
                _uiComponents.Add(item);

            IEnumerable<FunctionalitySettingItem> functionalities =
                DeserializeCollection<FunctionalitySettingItem>(XmlName_Functionalities, XmlName_Functionality, element);
            _settings.Clear();
            foreach (FunctionalitySettingItem item in functionalities)
                _settings.Add(item);
        }

        public override XElement ToXml(string elementName)
        {
            return ToXml(elementName, false);
        }

        public override XElement ToXml(string elementName, bool onlySettings)
        {
            // The settings list is written under Functionalities and Functionality, the same names
            // FromXml reads back.
            var result = new XElement(elementName,
                SerializeCollection(XmlName_UIComponents, XmlName_UIComponent, _uiComponents, onlySettings),
                SerializeCollection(XmlName_Functionalities, XmlName_Functionality, _settings, onlySettings)
            );

            return result;
        }

        /// <summary>
        /// Only entries that already exist here are updated, each from the first entry in settings
        /// with the same key. Entries found only in settings are ignored, and unmatched entries
        /// keep their values. Example: here keys A, B and settings keys B, C; only B takes
        /// accessibility, plus order and group for UI components.
        /// </summary>
        public override void ApplySettings(FunctionalityItem settings)
        {
            foreach (IFunctionalityUIComponent item in UIComponents)
            {
                IFunctionalityUIComponent settingItem = settings.UIComponents.FirstOrDefault(uic => uic.Key == item.Key);

                if (settingItem != null)
                {
                    item.IsAccessible = settingItem.IsAccessible;
                    UpdateVisulOrder(settingItem as IVisualOrder, item as IVisualOrder);
                }
            }

            foreach (IFunctionalitySettings functionalitySetting in Settings)
            {
                IFunctionalitySettings functionalitySettingItem =
                    settings.Settings.FirstOrDefault(item => item.Key == functionalitySetting.Key);

                if (functionalitySettingItem != null)
                    functionalitySetting.IsAccessible = functionalitySettingItem.IsAccessible;
            }
        }

        /// <summary>
        ///     Clears the UI element and the settings.
        /// </summary>
        public override void ClearSettings()
        {
            // Entries are kept and only marked inaccessible, so the lists and their order data
            // remain.
            foreach (IFunctionalityUIComponent item in UIComponents)
                item.IsAccessible = false;

            foreach (IFunctionalitySettings functionalitySetting in Settings)
                functionalitySetting.IsAccessible = false;
        }

        #endregion

        /// <summary>
        /// Copies the order id and the visual group from source to target.
        /// </summary>
        private static void UpdateVisulOrder(IVisualOrder source, IVisualOrder target)
        {
            target.OrderId = source.OrderId;
            target.VisualGroup = source.VisualGroup;
        }
    }
}
