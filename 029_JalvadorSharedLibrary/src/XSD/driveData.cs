/*
 * Defines the XML-bound data of a device in the unified drive-parameter namespace. Drive and
 * RTEX-drive variants add fields, and the file also holds image, enumeration and string-list value
 * types. The clone methods form a virtual chain: each level copies its fields and gives the copy
 * freshly cloned parameters, while the other reference members stay shared with the source.
 * enumList_t describes an integer enumeration as text and checks candidate values against it,
 * caching the text it builds.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD
{
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    [System.Xml.Serialization.XmlRootAttribute("deviceData", Namespace = "belladex:driveparams:unified", IsNullable = false)]
    public class deviceData_t
    {
        public string Name { get; set; }

        public string manufacturer { get; set; }

        public string model { get; set; }

        public string series { get; set; }

        /// <summary>
        /// Because of the uint DefaultValue attributes, a value of 0 is left out when serialized,
        /// and a missing element reads back as 0.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(((uint)(0)))]
        public uint vendorID { get; set; }

        [System.ComponentModel.DefaultValueAttribute(((uint)(0)))]
        public uint productID { get; set; }

        [System.ComponentModel.DefaultValueAttribute(((uint)(0)))]
        public uint revision { get; set; }

        /// <summary>
        /// revisionSpecified and firmware_versionSpecified follow the XmlSerializer Specified
        /// pattern. They decide whether revision and firmware_version are written, and they record
        /// whether those values were read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool revisionSpecified { get; set; }

        [System.ComponentModel.DefaultValueAttribute(((double)(0)))]
        public double firmware_version { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool firmware_versionSpecified { get; set; }

        public images_t images { get; set; }

        public deviceType_t Type { get; set; }

        [System.ComponentModel.DefaultValueAttribute(0)]
        public int TypeNumber { get; set; }

        public module_t Module { get; set; }

        /// <summary>
        /// Serialized as a parameters wrapper element that holds one parameter element per entry.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("parameter", IsNullable = false)]
        public deviceParameter_t[] parameters { get; set; }

        public geometry_t geometry { get; set; }

        public deviceData_t()
        {
            this.TypeNumber = ((int)(0));
        }

        /// <summary>
        /// parameters must not be null, because Select is called on it. The copy holds new
        /// parameter objects made by each parameter's clone, while images, Module and geometry are
        /// the same references as in the source, so a change made through one object shows in the
        /// other.
        /// </summary>
        public virtual deviceData_t clone()
        {
            return new deviceData_t
            {
                Name = Name,
                manufacturer = manufacturer,
                model = model,
                series = series,
                vendorID = vendorID,
                productID = productID,
                revision = revision,
                revisionSpecified = revisionSpecified,
                firmware_version = firmware_version,
                firmware_versionSpecified = firmware_versionSpecified,
                images = images,
                Type = Type,
                TypeNumber = TypeNumber,
                Module = Module,
                parameters = parameters.Select(p => p.clone()).ToArray(),
                geometry = geometry
            };
        }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    [System.Xml.Serialization.XmlRootAttribute("driveData", Namespace = "belladex:driveparams:unified", IsNullable = false)]
    public class driveData_t: deviceData_t
    {
        /// <summary>
        /// Repeats the zero that the base constructor has already set.
        /// </summary>
        public driveData_t()
        {
            TypeNumber = 0;
        }

        public driveOperatingModes_t operatingModes { get; set; }

        public driveChecks_t driveChecks { get; set; }

        /// <summary>
        /// extendedComms is written only when extendedCommsSpecified is true, and on reading that
        /// flag records whether the element was present.
        /// </summary>
        public bool extendedComms { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool extendedCommsSpecified { get; set; }

        /// <summary>
        /// A value of 0 is omitted when serialized and reads back as 0 when absent.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int atOffset { get; set; }


        /// <summary>
        /// Builds a driveData_t; rtexDriveData_t overrides this to keep its type and
        /// absoluteEncoderInfoId when cloned.
        /// </summary>
        public override deviceData_t clone()
        {
            // The base fields are listed again rather than calling base.clone, because the base
            // builds a plain deviceData_t. operatingModes and driveChecks are shared with the
            // source, not copied.
            return new driveData_t
            {
                Name = Name,
                manufacturer = manufacturer,
                model = model,
                series = series,
                vendorID = vendorID,
                productID = productID,
                revision = revision,
                revisionSpecified = revisionSpecified,
                firmware_version = firmware_version,
                firmware_versionSpecified = firmware_versionSpecified,
                images = images,
                Type = Type,
                TypeNumber = TypeNumber,
                Module = Module,
                parameters = parameters.Select(p => p.clone()).ToArray(),
                geometry = geometry,
                operatingModes = operatingModes,
                driveChecks = driveChecks,
                extendedComms = extendedComms,
                extendedCommsSpecified = extendedCommsSpecified,
                atOffset = atOffset
            };
        }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    [System.Xml.Serialization.XmlRootAttribute("rtexDriveData", Namespace = "belladex:driveparams:unified", IsNullable = false)]
    public class rtexDriveData_t : driveData_t
    {
        public rtexDriveData_t()
        {
            // Starts at -1. There is no DefaultValue attribute, so the value is always written,
            // including -1.
            absoluteEncoderInfoId = -1;
        }

        public int absoluteEncoderInfoId { get; set; }

        public override deviceData_t clone()
        {
            // MemberwiseClone copies every field, including those declared in the base classes and
            // absoluteEncoderInfoId, and keeps the runtime type. Only the parameters array is then
            // replaced with per-item clones, so every other reference member stays shared.
            rtexDriveData_t copy = (rtexDriveData_t)MemberwiseClone();
            copy.parameters = parameters.Select(p => p.clone()).ToArray();
            return copy;
        }
    }



    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    public class images_t
    {
        public imageData_t image { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    public class imageData_t
    {
        public imageSize_t size { get; set; }

        public imageActualSize_t actualSize { get; set; }

        public string fileName { get; set; }

        public string location { get; set; }

        public intPoint_t inPoint { get; set; }

        public intPoint_t outPoint { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    public class imageActualSize_t
    {
        public uint h { get; set; }

        public uint v { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    public class enumList_t : valueInfo_i, defaultValueInfo_i
    {
        [System.Xml.Serialization.XmlElementAttribute("enum")]
        public enumEntry_t[] @enum { get; set; }

        private string _defaultAsString = null;
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string defaultAsString
        {
            get
            {
                if(_defaultAsString == null)
                {
                    // The first entry flagged default supplies the text. For example, entries 1, 2
                    // (default) and 3 give "2". If no entry is flagged, or the list is null, the
                    // result is the empty string.
                    enumEntry_t defaultValue = @enum?.FirstOrDefault(e => e.@default);
                    _defaultAsString = defaultValue == null ? string.Empty : defaultValue.value.ToString();
                }
                return _defaultAsString;
            }
        }

        private string _rangeAsString = null;
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string rangeAsString
        {
            get
            {
                if (_rangeAsString == null)
                {
                    // isFirst starts false and turns true after the first value, so a separator
                    // goes only between values. Values 1, 2 and 5 give "1, 2, 5", and the result
                    // is cached like the default text.
                    StringBuilder sb = new StringBuilder();
                    bool isFirst = false;
                    foreach (var enumValue in @enum)
                    {
                        if (isFirst)
                            sb.Append(", ");
                        isFirst = true;
                        sb.Append(enumValue.value);
                    }
                    _rangeAsString = sb.ToString();
                }
                return _rangeAsString;
            }
        }

        /// <summary>
        /// The bounds are the first and last entries in list order, not the numerically smallest
        /// and largest.
        /// </summary>
        public string minAsString => @enum.First().value.ToString();
        public string maxAsString => @enum.Last().value.ToString();

        public bool IsValidValue(string value)
        {
            // Accepts only text that parses as an int equal to some entry's value. With entries 1
            // and 2, "2" passes, while "3", "abc" and blank text fail. A null list rejects every
            // value.
            return (@enum != null && !string.IsNullOrWhiteSpace(value) && int.TryParse(value, out int iValue) && @enum.Any(e => e.value == iValue));
        }

        /// <summary>
        /// Always returns false for an enumeration.
        /// </summary>
        public bool IsDefaultRange()
        {
            return false;
        }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    public class enumEntry_t
    {
        public enumEntry_t()
        {
            this.@default = false;
        }

        public int value { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool @default { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    public class stringListValue_t
    {
        public stringListValue_t()
        {
            this.@default = false;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool @default { get; set; }

        /// <summary>
        /// The element's text content becomes Value, and default is read from an attribute on the
        /// same element.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value { get; set; }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    public class stringList_t
    {
        public stringListValue_t value { get; set; }
    }



}
