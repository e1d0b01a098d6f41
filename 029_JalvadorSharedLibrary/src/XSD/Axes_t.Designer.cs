using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD {
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="belladex:axisData")]
    [System.Xml.Serialization.XmlRootAttribute("Axes", Namespace="belladex:axisData", IsNullable=false)]
    public class Axes_t {

        [System.Xml.Serialization.XmlElementAttribute("Axis")]
        public Axes_t.Axis_t[] Axis { get; set; }

        [System.SerializableAttribute()]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="belladex:axisData")]
        public class Axis_t {
            public Axis_t() {
                this.HasRegistration = false;
                this.UsesServoParameter = false;
                this.IsEncoder = false;
            }

            public int ID { get; set; }

            public string Description { get; set; }

            public string ShortDescription { get; set; }

            public axisSelect_t AxisSelectType { get; set; }

            public axisOperatingMode_t OperatingMode { get; set; }

            /// <remarks/>
            [System.ComponentModel.DefaultValueAttribute(false)]
            public bool HasRegistration { get; set; }

            /// <remarks/>
            [System.ComponentModel.DefaultValueAttribute(false)]
            public bool UsesServoParameter { get; set; }

            /// <remarks/>
            [System.ComponentModel.DefaultValueAttribute(false)]
            public bool IsEncoder { get; set; }
        }
    }
}
