/*
 * Defines the XML-serializable types of the belladex:driveparams:unified namespace that describe
 * drive parameters. Each deviceParameter_t carries one value descriptor in Item, chosen by element
 * name, plus addressing, version ranges and dependencies. The numeric descriptors share one
 * pattern: min, max and default, their text forms, and a range check on input text. Some
 * properties keep both a number and its XML text, parse the text on first read and cache the
 * result until the text is set again. DefaultValue attributes mirror the constructor values, so
 * XmlSerializer leaves unchanged values out of the output.
 */
namespace Jalvador.SharedLibrary.XSD {
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// One entry of an integer list, with a flag that marks it as the default choice; the default
    /// attribute is written only when true.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class intListValue_t {
        
        private bool defaultField;
        
        private string valueField;
        
        public intListValue_t()
        {
            this.defaultField = false;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }
        
        /// <summary>
        /// Kept as text because the schema type integer has no size limit, so values beyond any
        /// .NET integer still round-trip unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute(DataType="integer")]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <summary>
    /// Holds a single intListValue_t under a value element; it is one entry, not an array.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class intList_t {
        
        private intListValue_t valueField;
        
        public intListValue_t value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <summary>
    /// Limits for a text parameter: the lengths default to 0 and 16, and the default text to null.
    /// It implements only defaultValueInfo_i, not valueInfo_i, so it cannot be a value in
    /// deviceParameter_t's type map.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class stringValue_t : defaultValueInfo_i {
        
        private uint minLengthField;
        
        private uint maxLengthField;
        
        private string defaultField;

        public stringValue_t() {
            this.minLengthField = ((uint)(0));
            this.maxLengthField = ((uint)(16));
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
        public uint minLength {
            get {
                return this.minLengthField;
            }
            set {
                this.minLengthField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "16")]
        public uint maxLength {
            get {
                return this.maxLengthField;
            }
            set {
                this.maxLengthField = value;
            }
        }
        
        public string @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }
        
        /// <summary>
        /// Returns the default text unchanged, so it is null when no default was given.
        /// </summary>
        public string defaultAsString {
            get {
                return this.@default;
            }
        }
    }

    /// <summary>
    /// Unsigned 64-bit descriptor. The constructor sets min, max and default to 0, ulong.MaxValue
    /// and 0, matching the DefaultValue attributes, so a descriptor left at full range writes no
    /// min or max elements.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class ulongValue_t : valueInfo_i, defaultValueInfo_i, valueRange_i<ulong> {
        
        private ulong minField;
        private ulong maxField;
        private ulong defaultField;

        public ulongValue_t() {
            this.minField = ((ulong)(0));
            this.maxField = ((ulong)(18446744073709551615));
            this.defaultField = ((ulong)(0));
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(ulong), "0")]
        public ulong min {
            get {
                return this.minField;
            }
            set {
                this.minField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(ulong), "18446744073709551615")]
        public ulong max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(ulong), "0")]
        public ulong @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        public string defaultAsString { get { return this.@default.ToString(); } }

        /// <summary>
        /// Cache for rangeAsString; it stays null until the first read.
        /// </summary>
        private string _rangeAsString;

        /// <summary>
        /// Built on first read and then reused, so it keeps the min and max present at that moment,
        /// and later changes to either do not alter it. Example: min 0 and max 100 give "0..100".
        /// </summary>
        public string rangeAsString { 
            get {
                if (this._rangeAsString == null) {
                    this._rangeAsString = string.Format("{0}..{1}", this.min, this.max);
                }
                return this._rangeAsString; 
            } 
        }

        public string minAsString { get { return min.ToString(); } }
        public string maxAsString { get { return max.ToString(); } }

        /// <summary>
        /// Returns false for null, empty or whitespace text, for text ulong.TryParse rejects (a
        /// minus sign or overflow), and for values outside min..max inclusive. Example: min 10, max
        /// 20 accepts "15" and "20" but rejects "21" and "-5". Parsing uses the current culture.
        /// </summary>
        public bool IsValidValue(string value) {
            ulong v;
            return !string.IsNullOrWhiteSpace(value) && ulong.TryParse(value, out v) && v >= min && v <= max;
        }

        /// <summary>
        /// True only when the descriptor spans the whole ulong range. Min cannot be below 0 and max
        /// cannot exceed MaxValue, so the comparisons act as equality tests.
        /// </summary>
        public bool IsDefaultRange()
        {
            return min <= ulong.MinValue && max >= ulong.MaxValue;
        }

    }

    /// <summary>
    /// Signed 64-bit descriptor with the same layout: the default range is
    /// long.MinValue..long.MaxValue and the default value is 0.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class longValue_t : valueInfo_i, defaultValueInfo_i, valueRange_i<long> {
        
        private long minField;
        private long maxField;
        private long defaultField;

        public longValue_t() {
            this.minField = ((long)(-9223372036854775808));
            this.maxField = ((long)(9223372036854775807));
            this.defaultField = ((long)(0));
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(long), "-9223372036854775808")]
        public long min {
            get {
                return this.minField;
            }
            set {
                this.minField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(long), "9223372036854775807")]
        public long max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(long), "0")]
        public long @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        public string defaultAsString { get { return this.@default.ToString(); } }

        private string _rangeAsString;

        /// <summary>
        /// Example: min -5 and max 5 give "-5..5". As with the other descriptors, the text is
        /// cached on first read.
        /// </summary>
        public string rangeAsString { 
            get {
                if (this._rangeAsString == null) {
                    this._rangeAsString = string.Format("{0}..{1}", this.min, this.max);
                }
                return this._rangeAsString; 
            } 
        }

        public string minAsString { get { return min.ToString(); } }
        public string maxAsString { get { return max.ToString(); } }

        /// <summary>
        /// Example: min -5, max 5 accepts "-5" and "0"; "6" fails the range check and "1.5" fails
        /// parsing.
        /// </summary>
        public bool IsValidValue(string value) {
            long v;
            return !string.IsNullOrWhiteSpace(value) && long.TryParse(value, out v) && v >= min && v <= max;
        }

        /// <summary>
        /// True only for the full long range, as for a descriptor read with no min or max elements.
        /// </summary>
        public bool IsDefaultRange()
        {
            return min <= long.MinValue && max >= long.MaxValue;
        }

    }

    /// <summary>
    /// Unsigned 32-bit descriptor with full range 0..4294967295 and default 0.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class uintValue_t : valueInfo_i, defaultValueInfo_i, valueRange_i<uint> {
        
        private uint minField;
        private uint maxField;
        private uint defaultField;

        public uintValue_t() {
            this.minField = ((uint)(0));
            this.maxField = ((uint)(4294967295));
            this.defaultField = ((uint)(0));
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
        public uint min {
            get {
                return this.minField;
            }
            set {
                this.minField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "4294967295")]
        public uint max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
        public uint @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        public string defaultAsString { get { return this.@default.ToString(); } }

        private string _rangeAsString;

        public string rangeAsString { 
            get {
                if (this._rangeAsString == null) {
                    this._rangeAsString = string.Format("{0}..{1}", this.min, this.max);
                }
                return this._rangeAsString; 
            } 
        }

        public string minAsString { get { return min.ToString(); } }
        public string maxAsString { get { return max.ToString(); } }

        /// <summary>
        /// Text above uint.MaxValue, such as "4294967296", fails TryParse, so overflow returns
        /// false rather than wrapping.
        /// </summary>
        public bool IsValidValue(string value) {
            uint v;
            return !string.IsNullOrWhiteSpace(value) && uint.TryParse(value, out v) && v >= min && v <= max;
        }

        public bool IsDefaultRange()
        {
            return min <= uint.MinValue && max >= uint.MaxValue;
        }
    }

    /// <summary>
    /// Signed 32-bit descriptor with full range int.MinValue..int.MaxValue and default 0.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class intValue_t : valueInfo_i, defaultValueInfo_i, valueRange_i<int> {
        
        private int minField;
        private int maxField;
        private int defaultField;

        public intValue_t() {
            this.minField = ((int)(-2147483648));
            this.maxField = ((int)(2147483647));
            this.defaultField = ((int)(0));
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(int), "-2147483648")]
        public int min {
            get {
                return this.minField;
            }
            set {
                this.minField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(int), "2147483647")]
        public int max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(int), "0")]
        public int @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        public string defaultAsString { get { return this.@default.ToString(); } }

        private string _rangeAsString;

        public string rangeAsString { 
            get {
                if (this._rangeAsString == null) {
                    this._rangeAsString = string.Format("{0}..{1}", this.min, this.max);
                }
                return this._rangeAsString; 
            } 
        }
        
        public string minAsString { get { return min.ToString(); } }

        public string maxAsString { get { return max.ToString(); } }

        /// <summary>
        /// The default number style of int.TryParse allows leading and trailing whitespace, so " 7
        /// " passes when 7 lies in range.
        /// </summary>
        public bool IsValidValue(string value)
        {
            int v;
            return !string.IsNullOrWhiteSpace(value) && int.TryParse(value, out v) && v >= min && v <= max;
        }

        /// <summary>
        /// Narrowing either bound, for example setting min to 0, makes this false.
        /// </summary>
        public bool IsDefaultRange()
        {
            return min <= int.MinValue && max >= int.MaxValue;
        }

    }

    /// <summary>
    /// Unsigned 16-bit descriptor with full range 0..65535 and default 0.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class ushortValue_t : valueInfo_i, defaultValueInfo_i, valueRange_i<ushort> {
        
        private ushort minField;
        
        private ushort maxField;
        
        private ushort defaultField;

        public ushortValue_t() {
            this.minField = ((ushort)(0));
            this.maxField = ((ushort)(65535));
            this.defaultField = ((ushort)(0));
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(ushort), "0")]
        public ushort min {
            get {
                return this.minField;
            }
            set {
                this.minField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(ushort), "65535")]
        public ushort max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(ushort), "0")]
        public ushort @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        public string defaultAsString { get { return this.@default.ToString(); } }

        private string _rangeAsString;

        public string rangeAsString { 
            get {
                if (this._rangeAsString == null) {
                    this._rangeAsString = string.Format("{0}..{1}", this.min, this.max);
                }
                return this._rangeAsString; 
            } 
        }

        public string minAsString { get { return min.ToString(); } }
        public string maxAsString { get { return max.ToString(); } }

        /// <summary>
        /// Example: min 0, max 1000 rejects "65536" in TryParse and "1001" in the range check.
        /// </summary>
        public bool IsValidValue(string value) {
            ushort v;
            return !string.IsNullOrWhiteSpace(value) && ushort.TryParse(value, out v) && v >= min && v <= max;
        }

        public bool IsDefaultRange()
        {
            return min <= ushort.MinValue && max >= ushort.MaxValue;
        }
    }

    /// <summary>
    /// Signed 16-bit descriptor with full range -32768..32767 and default 0.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class shortValue_t : valueInfo_i, defaultValueInfo_i, valueRange_i<short> {
        
        private short minField;
        
        private short maxField;
        
        private short defaultField;

        public shortValue_t() {
            this.minField = ((short)(-32768));
            this.maxField = ((short)(32767));
            this.defaultField = ((short)(0));
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(short), "-32768")]
        public short min {
            get {
                return this.minField;
            }
            set {
                this.minField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(short), "32767")]
        public short max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(short), "0")]
        public short @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        public string defaultAsString { get { return this.@default.ToString(); } }

        private string _rangeAsString;

        public string rangeAsString { 
            get {
                if (this._rangeAsString == null) {
                    this._rangeAsString = string.Format("{0}..{1}", this.min, this.max);
                }
                return this._rangeAsString; 
            } 
        }

        public string minAsString { get { return min.ToString(); } }
        public string maxAsString { get { return max.ToString(); } }

        /// <summary>
        /// A value such as "-32769" lies outside short and fails parsing before min is consulted.
        /// </summary>
        public bool IsValidValue(string value) {
            short v;
            return !string.IsNullOrWhiteSpace(value) && short.TryParse(value, out v) && v >= min && v <= max;
        }

        public bool IsDefaultRange()
        {
            return min <= short.MinValue && max >= short.MaxValue;
        }
    }

    /// <summary>
    /// Byte descriptor with full range 0..255 and default 0.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class byteValue_t : valueInfo_i, defaultValueInfo_i, valueRange_i<byte> {
        
        private byte minField;
        
        private byte maxField;
        
        private byte defaultField;

        public byteValue_t() {
            this.minField = ((byte)(0));
            this.maxField = ((byte)(255));
            this.defaultField = ((byte)(0));
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(byte), "0")]
        public byte min {
            get {
                return this.minField;
            }
            set {
                this.minField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(byte), "255")]
        public byte max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(byte), "0")]
        public byte @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        public string defaultAsString { get { return this.@default.ToString(); } }

        private string _rangeAsString;

        public string rangeAsString { 
            get {
                if (this._rangeAsString == null) {
                    this._rangeAsString = string.Format("{0}..{1}", this.min, this.max);
                }
                return this._rangeAsString; 
            } 
        }

        public string minAsString { get { return min.ToString(); } }
        public string maxAsString { get { return max.ToString(); } }

        /// <summary>
        /// Example: min 1, max 100 rejects "0" in the range check and "256" because byte.TryParse
        /// overflows.
        /// </summary>
        public bool IsValidValue(string value) {
            byte v;
            return !string.IsNullOrWhiteSpace(value) && byte.TryParse(value, out v) && v >= min && v <= max;
        }

        public bool IsDefaultRange()
        {
            return min <= byte.MinValue && max >= byte.MaxValue;
        }
    }

    /// <summary>
    /// Signed byte descriptor with full range -128..127 and default 0.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class sbyteValue_t : valueInfo_i, defaultValueInfo_i, valueRange_i<sbyte> {
        
        private sbyte minField;
        
        private sbyte maxField;
        
        private sbyte defaultField;

        public sbyteValue_t() {
            this.minField = ((sbyte)(-128));
            this.maxField = ((sbyte)(127));
            this.defaultField = ((sbyte)(0));
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(sbyte), "-128")]
        public sbyte min {
            get {
                return this.minField;
            }
            set {
                this.minField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(sbyte), "127")]
        public sbyte max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(sbyte), "0")]
        public sbyte @default  {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        public string defaultAsString { get { return this.@default.ToString(); } }

        private string _rangeAsString;

        public string rangeAsString { 
            get {
                if (this._rangeAsString == null) {
                    this._rangeAsString = string.Format("{0}..{1}", this.min, this.max);
                }
                return this._rangeAsString; 
            } 
        }

        public string minAsString { get { return min.ToString(); } }
        public string maxAsString { get { return max.ToString(); } }

        /// <summary>
        /// Follows the same rules as the other integer descriptors, limited to -128..127 at most.
        /// </summary>
        public bool IsValidValue(string value) {
            sbyte v;
            return !string.IsNullOrWhiteSpace(value) && sbyte.TryParse(value, out v) && v >= min && v <= max;
        }

        public bool IsDefaultRange()
        {
            return min <= sbyte.MinValue && max >= sbyte.MaxValue;
        }
    }

    /// <summary>
    /// Single-precision descriptor whose default range is float.MinValue..float.MaxValue. Unlike
    /// the integer types, the DefaultValue attributes on min and max use float literals equal to
    /// those constants.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class floatValue_t : valueInfo_i, defaultValueInfo_i, valueRange_i<float> {
        
        private float minField;
        
        private float maxField;
        
        private float defaultField;

        public floatValue_t() {
            this.minField = float.MinValue;
            this.maxField = float.MaxValue;
            this.defaultField = 0F;
        }
        
        [System.ComponentModel.DefaultValueAttribute(-3.40282347E+38F)]
        public float min {
            get {
                return this.minField;
            }
            set {
                this.minField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(3.40282347E+38F)]
        public float max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(float), "0")]
        public float @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        /// <summary>
        /// ToString uses the current culture, so the decimal separator in this text and in
        /// rangeAsString follows the culture.
        /// </summary>
        public string defaultAsString { get { return this.@default.ToString(); } }

        private string _rangeAsString;

        public string rangeAsString { 
            get {
                if (this._rangeAsString == null) {
                    this._rangeAsString = string.Format("{0}..{1}", this.min, this.max);
                }
                return this._rangeAsString; 
            }
        }

        public string minAsString {
            get { return min.ToString(); }
        }

        public string maxAsString {
            get { return max.ToString(); }
        }

        /// <summary>
        /// Parses with the current culture, so the meaning of "1,5" and "1.5" depends on the
        /// locale. A parsed NaN fails both comparisons and is rejected, and a parsed infinity lies
        /// outside the finite bounds and is rejected as well.
        /// </summary>
        public bool IsValidValue(string value) {
            float v;
            return !string.IsNullOrWhiteSpace(value) && float.TryParse(value, out v) && v >= min && v <= max;
        }

        /// <summary>
        /// True only while min and max sit at the finite float extremes.
        /// </summary>
        public bool IsDefaultRange()
        {
            return min <= float.MinValue && max >= float.MaxValue;
        }
    }

    /// <summary>
    /// Bus address of a parameter, used by the canOpenAddressInfo and modbusAddressInfo members of
    /// deviceParameter_t.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class addressInfo_t { 
        
        /// <summary>
        /// Parsed cache of _indexXml; null means the text has changed and must be parsed on the
        /// next read.
        /// </summary>
        private uint? _index;
        
        /// <summary>
        /// Index text exactly as read from or written to XML.
        /// </summary>
        private string _indexXml;

        /// <summary>
        /// Setting index through its property also sets the text to "0x0". That differs from the
        /// DefaultValue "0" on indexXml, so a new instance writes an explicit index element.
        /// </summary>
        public addressInfo_t() {
            this.index = ((uint)(0));
            this.subIndex = ((uint)(0));
        }

        /// <summary>
        /// Parsed from the text on first access: null or empty text gives 0, a "0x" or "0X" prefix
        /// selects hexadecimal, and anything else is read as decimal. Example: "0x1A00" and "6656"
        /// both give 6656. Malformed or oversized text makes uint.Parse throw here, not during
        /// deserialization. Setting stores hex text, so 4096 becomes "0x1000".
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public uint index {
            get {
                if (this._index.HasValue)
                    return this._index.Value;
                
                if (string.IsNullOrEmpty(this._indexXml)) {
                    this._index = (uint)0;
                    return 0;
                }

                bool hex = this._indexXml.StartsWith("0x", System.StringComparison.InvariantCultureIgnoreCase);

                this._index =
                    hex ?
                        uint.Parse(this._indexXml.Substring(2), System.Globalization.NumberStyles.HexNumber) :
                        uint.Parse(this._indexXml);

                return this._index.Value;
            }
            set {
                this._indexXml = string.Format("0x{0:X}", value);
                this._index = value;
            }
        }

        /// <summary>
        /// Serialized form of index; setting it drops the cached number so the next read of index
        /// parses the text again.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("index")]
        [System.ComponentModel.DefaultValueAttribute("0")]
        public string indexXml {
            get {
                return this._indexXml;
            }
            set {
                this._indexXml = value;
                this._index = null;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
        public uint subIndex {
            get;
            set;
        }
    }

    /// <summary>
    /// One drive parameter as described in the unified XML: identity, value descriptor, access and
    /// display flags, bus addresses, version ranges and dependencies.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class deviceParameter_t {
        
        /// <summary>
        /// Cache of mask parsed from _maskXml, cleared whenever maskXml is set.
        /// </summary>
        private ulong? _mask;

        private string _maskXml;

        /// <summary>
        /// These values match the DefaultValue attributes below, so a parameter left at them
        /// serializes without those elements. The mask is not set here, which leaves maskXml null
        /// and makes mask read as 0.
        /// </summary>
        public deviceParameter_t() {
            this.group = ((uint)(0));
            this.name = string.Empty;
            this.order = ((uint)(0));
            this.index = ((uint)(0));
            this.dataType = paramDataType_t.@uint;
            this.access = readWriteAccess_t.none;
            this.visible = false;
            this.showable = true;
            this.type = deviceParameterType_t.parameter;
            this.requiresReset = false;
            this.canOpenAddressInfo = null;
            this.modbusAddressInfo = null;
            this.presentation = valuePresentation_t.@decimal;
            this.advancedAccessMask = -1;
        }

        /// <summary>
        /// Shallow copy: description, Item, the address infos, the version arrays and Dependencies
        /// stay shared with the original. Copying mask goes through its getter and setter, so the
        /// clone's maskXml is rewritten as hex, e.g. "255" becomes "0xFF", and malformed mask text
        /// throws here.
        /// </summary>
        public deviceParameter_t clone() {
            return new deviceParameter_t {
                group = this.group,
                order = this.order,
                number = this.number,
                index = this.index,
                name = this.name,
                legacy_name = this.legacy_name,
                description = this.description,
                dataType = this.dataType,
                Item = this.Item,
                units = this.units,
                setInPhase = this.setInPhase,
                setInPhaseSpecified = this.setInPhaseSpecified,
                access = this.access,
                visible = this.visible,
                showable = this.showable,
                requiresReset = this.requiresReset,
                mandatory = this.mandatory,
                type = this.type,
                presentation = this.presentation,
                format = this.format,
                isSubParameter = this.isSubParameter,
                childIsTwoDigits = this.childIsTwoDigits,
                isAdvancedParameter = this.isAdvancedParameter,
                advancedAccessMask = this.advancedAccessMask,
                module = this.module,
                mask = this.mask,
                canOpenAddressInfo = this.canOpenAddressInfo,
                modbusAddressInfo = this.modbusAddressInfo,
                Version = this.Version,
                ControllerVersion = this.ControllerVersion,
                Dependencies = this.Dependencies
            };
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
        public uint group {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
        public uint order {
            get;
            set;
        }
        
        public uint number {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
        public uint index {
            get;
            set;
        }
        
        public string name {
            get;
            set;
        }

        public string legacy_name {
            get;
            set;
        }
        
        public anyDescription_t description {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(paramDataType_t.@uint)]
        public paramDataType_t dataType {
            get;
            set;
        }
        
        /// <summary>
        /// Holds exactly one value descriptor. On read, the element name picks the runtime type; on
        /// write, the runtime type picks the element name, so only the listed types can be
        /// serialized here. Item is separate from dataType, which GetDefaultValueInfo uses instead.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("enumList", typeof(enumList_t))]
        [System.Xml.Serialization.XmlElementAttribute("intList", typeof(intList_t))]
        [System.Xml.Serialization.XmlElementAttribute("stringList", typeof(stringList_t))]
        [System.Xml.Serialization.XmlElementAttribute("sbyteValue", typeof(sbyteValue_t))]
        [System.Xml.Serialization.XmlElementAttribute("byteValue", typeof(byteValue_t))]
        [System.Xml.Serialization.XmlElementAttribute("shortValue", typeof(shortValue_t))]
        [System.Xml.Serialization.XmlElementAttribute("ushortValue", typeof(ushortValue_t))]
        [System.Xml.Serialization.XmlElementAttribute("intValue", typeof(intValue_t))]
        [System.Xml.Serialization.XmlElementAttribute("uintValue", typeof(uintValue_t))]
        [System.Xml.Serialization.XmlElementAttribute("longValue", typeof(longValue_t))]
        [System.Xml.Serialization.XmlElementAttribute("ulongValue", typeof(ulongValue_t))]
        [System.Xml.Serialization.XmlElementAttribute("stringValue", typeof(stringValue_t))]
        [System.Xml.Serialization.XmlElementAttribute("floatValue", typeof(floatValue_t))]
        public object Item {
            get;
            set;
        }
        
        public string units {
            get;
            set;
        }
        
        public int setInPhase {
            get;
            set;
        }
        
        /// <summary>
        /// Follows XmlSerializer's Specified convention: setInPhase is written only when this is
        /// true, and the serializer sets it true when it reads a setInPhase element.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool setInPhaseSpecified {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(readWriteAccess_t.none)]
        public readWriteAccess_t access {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool visible {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool showable {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool requiresReset {
            get;
            set;
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool mandatory {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(deviceParameterType_t.parameter)]
        public deviceParameterType_t type {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(valuePresentation_t.@decimal)]
        public valuePresentation_t presentation {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string format {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool isSubParameter {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool childIsTwoDigits {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool isAdvancedParameter {
            get;
            set;
        }
        
        /// <summary>
        /// -1 is both the constructor value and the serializer default, so the attribute is left
        /// out unless changed.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int advancedAccessMask {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(null)]
        public string module {
            get;
            set;
        }
        
        /// <summary>
        /// Uses the same lazy parsing as addressInfo_t.index, but 64-bit: null or empty text gives
        /// 0 and a "0x" prefix selects hexadecimal. Example: "0xFF00" and "65280" both give 65280.
        /// Setting stores hex text, so 65280 is written as mask="0xFF00".
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ulong mask {
            get {
                if (this._mask.HasValue)
                    return this._mask.Value;
                
                if (string.IsNullOrEmpty(this._maskXml)) {
                    this._mask = (ulong)0;
                    return 0;
                }

                bool hex = this._maskXml.StartsWith("0x", System.StringComparison.InvariantCultureIgnoreCase);

                this._mask =
                    hex ?
                        ulong.Parse(this._maskXml.Substring(2), System.Globalization.NumberStyles.HexNumber) :
                        ulong.Parse(this._maskXml);

                return this._mask.Value;
            }
            set {
                this._maskXml = string.Format("0x{0:X}", value);
                this._mask = value;
            }
        }

        /// <summary>
        /// Raw text of the mask attribute; a null value is left out of the output.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("mask")]
        [System.ComponentModel.DefaultValueAttribute("0")]
        public string maskXml {
            get {
                return this._maskXml;
            }
            set {
                this._maskXml = value;
                this._mask = null;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(null)]
        public addressInfo_t canOpenAddressInfo {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(null)]
        public addressInfo_t modbusAddressInfo {
            get;
            set;
        }

        /// <summary>
        /// No wrapper element is used: each range appears as its own Version element directly under
        /// the parameter, and a parameter with none leaves the array null.
        /// </summary>
        [System.Xml.Serialization.XmlElement()]
        public versionRange_t[] Version {
            get;
            set;
        }
        
        /// <summary>
        /// Written the same way as Version, one ControllerVersion element per range.
        /// </summary>
        [System.Xml.Serialization.XmlElement()]
        public versionRange_t[] ControllerVersion {
            get;
            set;
        }
        
        /// <summary>
        /// Dependent parameters, nested as repeated Dependency elements that are each a full
        /// deviceParameter_t.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Dependency")]
        public deviceParameter_t[] Dependencies { get; set; }

        /// <summary>
        /// One shared template instance per numeric or enum data type, created once per process.
        /// Text types and the int and string list types have no entry, so lookups for them find
        /// nothing.
        /// </summary>
        private static IDictionary<paramDataType_t, valueInfo_i> _typeValueObjectMap { get; } = new Dictionary<paramDataType_t, valueInfo_i> {
            { paramDataType_t.enumList, new enumList_t() },
            { paramDataType_t.@sbyte, new sbyteValue_t() },
            { paramDataType_t.@byte, new byteValue_t() },
            { paramDataType_t.@short, new shortValue_t() },
            { paramDataType_t.@ushort, new ushortValue_t() },
            { paramDataType_t.@int, new intValue_t() },
            { paramDataType_t.@uint, new uintValue_t() },
            { paramDataType_t.@long, new longValue_t() },
            { paramDataType_t.@ulong, new ulongValue_t() },
            { paramDataType_t.@float, new floatValue_t() }
        };

        /// <summary>
        /// Instance accessor to the static map, hidden from XML; every parameter returns the same
        /// dictionary.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        internal IDictionary<paramDataType_t, valueInfo_i> TypeValueObjectMap { get { return _typeValueObjectMap; } }
    }

    /// <summary>
    /// Pairs a parameter number with a pattern string, both written as child elements.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class driveCheck_t {
        public uint parameterNumber {
            get;
            set;
        }
        
        public string checkPattern {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds a single check, not a list.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class driveChecks_t {
        
        public driveCheck_t check {
            get;
            set;
        }
    }

    /// <summary>
    /// A drive operating mode: its text is the boolean value, and the default attribute, written
    /// only when true, marks it as the default mode.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class driveOperatingMode_t {

        private bool defaultField;

        public driveOperatingMode_t() {
            this.defaultField = false;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }
        
        /// <summary>
        /// Element text is read as an xs:boolean, so "true", "false", "1" and "0" are accepted.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public bool Value {
            get;
            set;
        }
    }

    /// <summary>
    /// One optional entry per mode; a missing element leaves that property null.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class driveOperatingModes_t {
        
        public driveOperatingMode_t modePosition {
            get;
            set;
        }
        
        public driveOperatingMode_t modeVelocity {
            get;
            set;
        }
        
        public driveOperatingMode_t modeTorque {
            get;
            set;
        }
    }

    /// <summary>
    /// Integer coordinate pair serialized as x and y child elements.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:driveparams:unified")]
    public class intPoint_t {
        
        public int x {
            get;
            set;
        }
        
        public int y {
            get;
            set;
        }
    }
}
