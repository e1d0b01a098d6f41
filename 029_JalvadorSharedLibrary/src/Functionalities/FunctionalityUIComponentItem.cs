/*
 * Configuration entry for one UI component: a key, descriptive texts, an order id, a visual group,
 * an accessibility flag and a list of functionality names. It is read from and written to XML
 * attributes. OrderId, VisualGroup and IsAccessible raise change notifications through the base
 * class, and the XML attribute constants double as the property names for those notifications.
 * CreateDefault builds an entry from the order and visual group attached to a UI element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary.Functionalities
{
    public class FunctionalityUIComponentItem : FunctionalitiesConfigurationBase, IFunctionalityUIComponent, IVisualOrder, System.ICloneable
    {
        #region FIELDS

        private uint _orderId;
        private string _visualGroup;
        private readonly System.Collections.ObjectModel.ObservableCollection<string> _functionalities = new();

        /// <summary>
        /// Constructed entries start accessible unless the private constructor is given false;
        /// FromXml defaults this to false when the attribute is missing.
        /// </summary>
        bool _isAccessible = true;

        #endregion FIELDS

        #region CONST

        const string XmlAttribute_Key = "Key";
        const string XmlAttribute_Target = "Target";
        const string XmlAttribute_Text = "Text";
        const string XmlAttribute_Description = "Description";
        const string XmlAttribute_OrderId = "OrderId";
        const string XmlAttribute_VisualGroup = "VisualGroup";
        const string XmlAttribute_Accessible = "Accessible";
        const string XmlAttribute_Functionalities = "Functionalities";
        const string XmlAttribute_FN = "fn";

        #endregion CONST

        #region CONSTRUCTORS

        public FunctionalityUIComponentItem()
        {
            try
            {
                // Starts from the order attached property's default. If that default is not a
                // boxed uint or the lookup fails, uint.MaxValue is used instead.
                this._orderId = (uint)UIExtensions.OrderProperty.DefaultMetadata.DefaultValue;
            }
            catch
            {
                this._orderId = uint.MaxValue;
            }
        }

        /// <summary>
        /// Used by the public constructor and by CreateDefault.
        /// </summary>
        FunctionalityUIComponentItem(string key, bool isAccessibleDefault) : this()
        {
            this.Key = key;
            this._isAccessible = isAccessibleDefault;
        }

        public FunctionalityUIComponentItem(string key, string text, string target, string description, FrameworkElement uiElement, IEnumerable<string> functionalities) : this(key, true)
        {
            // Names are copied in order, duplicates included; a null or empty sequence leaves the
            // list empty.
            if (functionalities != null) if (functionalities.Any()) foreach (var fn in functionalities) this._functionalities.Add(fn);

            this.Key = key;
            this.Text = text;
            this.Target = target;
            this.Description = description;
            this.UIElement = uiElement;
        }

        #endregion CONSTRUCTORS

        #region PROPERTIES

        /// <summary>
        /// Key, Target, Text and Description are set only by the constructors and FromXml.
        /// </summary>
        public string Key { get; private set; }
        public string Target { get; private set; }
        public string Text { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// UIElement is not written to XML.
        /// </summary>
        public FrameworkElement UIElement { get; set; }
        public uint OrderId
        {
            get { return this._orderId; }
            set
            {
                // Notifies only on an actual change.
                if (this._orderId != value)
                {
                    this._orderId = value;
                    NotifyPropertyChanged(XmlAttribute_OrderId);
                }
            }
        }
        public string VisualGroup
        {
            get { return this._visualGroup; }
            set
            {
                if (this._visualGroup != value)
                {
                    this._visualGroup = value;
                    NotifyPropertyChanged(XmlAttribute_VisualGroup);
                }
            }
        }
        public bool IsAccessible
        {
            get { return this._isAccessible; }
            set
            {
                if (this._isAccessible != value)
                {
                    this._isAccessible = value;
                    NotifyPropertyChanged(nameof(IsAccessible));
                }
            }
        }
        /// <summary>
        /// Returns the internal collection itself as a read-only sequence.
        /// </summary>
        public IEnumerable<string> Functionalities { get { return this._functionalities; } }

        #endregion PROPERTIES

        #region METHODS

        #region ICLONE INTERFACE METHODS

        /// <summary>
        /// The clone gets its own copy of the functionality names but shares the same UIElement
        /// reference.
        /// </summary>
        public FunctionalityUIComponentItem Clone()
        {
            return new FunctionalityUIComponentItem(this.Key, Text, this.Target, this.Description, this.UIElement, this._functionalities) { OrderId = this.OrderId, VisualGroup = this.VisualGroup, IsAccessible = this.IsAccessible };
        }
        object System.ICloneable.Clone() { return this.Clone(); }

        #endregion ICLONE INTERFACE METHODS

        #region FROM/TO XML

        public override void FromXml(XElement element)
        {
            // Cleared even when element is null, which leaves the other properties unchanged.
            this._functionalities.Clear();

            if (element != null)
            {
                this.Key = element.GetAttributeValueOrDefault(XmlAttribute_Key, string.Empty);
                this.Target = element.GetAttributeValueOrDefault(XmlAttribute_Target, string.Empty);
                this.Text = element.GetAttributeValueOrDefault(XmlAttribute_Text, string.Empty);
                this.Description = element.GetAttributeValueOrDefault(XmlAttribute_Description, string.Empty);
                // A missing OrderId becomes 0, not the constructor's default.
                this.OrderId = element.GetAttributeValueOrDefault<uint>(XmlAttribute_OrderId, 0);
                this.VisualGroup = element.GetAttributeValueOrDefault(XmlAttribute_VisualGroup, string.Empty);
                this.IsAccessible = element.GetAttributeValueOrDefault(XmlAttribute_Accessible, false);

                // Functionality names are appended in the order the base deserializer returns
                // them.
                foreach (var fn in FunctionalitiesConfigurationBase.DeserializeCollection(XmlAttribute_Functionalities, XmlAttribute_FN, element))
                    this._functionalities.Add(fn);
            }
        }

        public override XElement ToXml(string elementName) { return this.ToXml(elementName, false); }
        /// <summary>
        /// Key, OrderId, VisualGroup, Accessible and the functionalities are always written;
        /// Target, Text and Description are written only when onlySettings is false. Key must not
        /// be null, because XAttribute rejects a null value; the other strings fall back to empty.
        /// </summary>
        public override XElement ToXml(string elementName, bool onlySettings)
        {
            var root = new XElement(elementName,
                 new XAttribute(XmlAttribute_Key, this.Key),
                 new XAttribute(XmlAttribute_OrderId, this.OrderId),
                 new XAttribute(XmlAttribute_VisualGroup, this.VisualGroup ?? string.Empty),
                 new XAttribute(XmlAttribute_Accessible, this.IsAccessible),
                 FunctionalitiesConfigurationBase.SerializeCollection(XmlAttribute_Functionalities, XmlAttribute_FN, this.Functionalities, onlySettings));

            if (!onlySettings) root.Add(
                   new XAttribute(XmlAttribute_Target, this.Target ?? string.Empty),
                   new XAttribute(XmlAttribute_Text, this.Text ?? string.Empty),
                   new XAttribute(XmlAttribute_Description, this.Description ?? string.Empty));

            return root;
        }

        #endregion FROM/TO XML

        #region STATIC

        public static FunctionalityUIComponentItem CreateDefault(UIElement uIElement, string key, bool isAccessibleDefault)
        {
            // Takes OrderId and VisualGroup from the element's attached values; Text, Target and
            // Description stay null.
            return new FunctionalityUIComponentItem(key, isAccessibleDefault) { OrderId = uIElement.GetOrder(), VisualGroup = uIElement.GetVisualGroup() };
        }

        /// <summary>
        /// Helper method in order to support even the UIElement as generic object, but avoiding the explicit call to UIExtension method
        /// </summary>
        public static FunctionalityUIComponentItem CreateDefault(object uIElement, string key, bool isAccessibleDefault)
        {
            // A non-UIElement argument is passed on as null.
            return CreateDefault(uIElement as UIElement, key, isAccessibleDefault);
        }


        #endregion STATIC

        #endregion METHODS
    }
}
