/*
 * Abstract base for named setup objects: Text raises a property-change notification only when the
 * new value differs, while LocalizationId is a plain property with no notification.
 */
using System.Xml.Serialization;
using Jalvador.BaseLib;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
    public abstract class BasicSetupObject : NotifyPropertyChangedBase
    {
        private string _text;

        [XmlAttribute("Text")]
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    NotifyPropertyChanged("Text");
                }
            }
        }
        [XmlAttribute("LocalizationId")]
        public string LocalizationId { get; set; }
    }
}
