/*
 * Default functionality item with no storage of its own. Every key counts as accessible, and the
 * add, apply, clear and read members do nothing. ToXml returns null, so SerializeCollection writes
 * no element for it.
 */
#region using

using Jalvador.BaseLib;
using System.Collections.Generic;
using System.Xml.Linq;

#endregion

namespace Jalvador.SharedLibrary.Functionalities
{
    public class FunctionalityItemBase : FunctionalitiesConfigurationBase, IFunctionalityAccessibilityCheck
    {
        /// <summary>
        /// The protected setters let FunctionalityItem point these properties at its own
        /// collections.
        /// </summary>
        public IEnumerable<IFunctionalitySettings> Settings { get; protected set; }

        public IEnumerable<IFunctionalityUIComponent> UIComponents { get; protected set; }

        public virtual void AddSetting(IFunctionalitySettings setting)
        {
        }

        public virtual void AddUIComponent(IFunctionalityUIComponent uiComponent)
        {
        }

        public virtual void ApplySettings(FunctionalityItem settings)
        {
        }

        public virtual void ClearSettings()
        {
        }

        public override void FromXml(XElement element)
        {
        }

        public virtual bool IsFunctionalityAccessible(string key)
        {
            return true;
        }

        public virtual bool IsUIElementAccessible(string key)
        {
            return true;
        }

        public override XElement ToXml(string elementName)
        {
            return null;
        }

        public override XElement ToXml(string elementName, bool onlySettings)
        {
            return null;
        }
    }
}
