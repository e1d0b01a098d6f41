using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;
using System.CodeDom.Compiler;

namespace Jalvador.EtherCATLib.ESI {


    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [Serializable()]
    public class VendorType {
        /// <remarks/>
        public string Id;

        /// <remarks/>
        [XmlElementAttribute("Name")]
        public NameType[] Name;

        /// <remarks/>
        [XmlElementAttribute("Comment")]
        public NameType[] Comment;

        /// <remarks/>
        [XmlElementAttribute("URL")]
        public NameType[] URL;

        /// <remarks/>
        public string DescriptionURL;

        /// <remarks/>
        [XmlElementAttribute("Image16x14", typeof(string))]
        [XmlElementAttribute("ImageData16x14", typeof(byte[]), DataType="hexBinary")]
        [XmlElementAttribute("ImageFile16x14", typeof(string))]
        [XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName;

        /// <remarks/>
        public VendorSpecificType VendorSpecific;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string UniqueName;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [Serializable()]
    public class NameType {
        /// <remarks/>
        [XmlAttributeAttribute(DataType="integer")]
        [DefaultValueAttribute("1033")]
        public string LcId;

        /// <remarks/>
        [XmlTextAttribute()]
        public string Value;

        /// <remarks/>
        public NameType() {
            this.LcId = "1033";
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [Serializable()]
    public class ModuleType {
        /// <remarks/>
        public ModuleTypeType Type;

        /// <remarks/>
        [XmlElementAttribute("Name")]
        public NameType[] Name;

        /// <remarks/>
        [XmlElementAttribute("RxPdo")]
        public PdoType[] RxPdo;

        /// <remarks/>
        [XmlElementAttribute("TxPdo")]
        public PdoType[] TxPdo;

        /// <remarks/>
        [XmlElementAttribute("SafetyParaMapping")]
        public PdoType[] SafetyParaMapping;

        /// <remarks/>
        public ModuleTypeMailbox Mailbox;

        /// <remarks/>
        public ProfileType Profile;

        /// <remarks/>
        public string DcOpModeName;

        /// <remarks/>
        [XmlElementAttribute("Image16x14", typeof(string))]
        [XmlElementAttribute("ImageData16x14", typeof(byte[]), DataType="hexBinary")]
        [XmlElementAttribute("ImageFile16x14", typeof(string))]
        [XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public ItemChoiceType6 ItemElementName;

        /// <remarks/>
        public VendorSpecificType VendorSpecific;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [Serializable()]
    public class PdoType {
        /// <remarks/>
        public PdoTypeIndex Index;

        /// <remarks/>
        [XmlElementAttribute("Name")]
        public NameType[] Name;

        /// <remarks/>
        [XmlElementAttribute("Exclude")]
        public PdoTypeExclude[] Exclude;

        /// <remarks/>
        [XmlElementAttribute("Entry")]
        public PdoTypeEntry[] Entry;

        /// <remarks/>
        [XmlElementAttribute("ExcludedSm")]
        public int[] ExcludedSm;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool Fixed;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool FixedSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool Mandatory;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool MandatorySpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool Virtual;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool VirtualSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public int Sm;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool SmSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public int Su;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool SuSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public int PdoOrder;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool PdoOrderSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public int OSFac;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool OSFacSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public int OSMin;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool OSMinSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public int OSMax;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool OSMaxSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public int OSIndexInc;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool OSIndexIncSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool OverwrittenByModule;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool OverwrittenByModuleSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool SRA_Parameter;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool SRA_ParameterSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string SafetyPdoType;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public int SafetyConnNumber;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool SafetyConnNumberSpecified;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [Serializable()]
    public class EntryType {
        /// <remarks/>
        public EntryTypeIndex Index;

        /// <remarks/>
        public string SubIndex;

        /// <remarks/>
        public int BitLen;

        /// <remarks/>
        [XmlElementAttribute("Name")]
        public NameType[] Name;

        /// <remarks/>
        public string Comment;

        /// <remarks/>
        public EntryTypeDataType DataType;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [Serializable()]
    [XmlTypeAttribute(AnonymousType=true)]
    public class ModuleTypeMailboxCoE {
        /// <remarks/>
        [XmlElementAttribute("InitCmd")]
        public ModuleTypeMailboxCoEInitCmd[] InitCmd;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool SdoInfo;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool SdoInfoSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool PdoAssign;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool PdoAssignSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool PdoConfig;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool PdoConfigSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool PdoUpload;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool PdoUploadSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool CompleteAccess;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool CompleteAccessSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string EdsFile;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool SegmentedSdo;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool SegmentedSdoSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool ModuleOD;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool ModuleODSpecified;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [Serializable()]
    public class ProfileType {
        /// <remarks/>
        public int ProfileNo;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool ProfileNoSpecified;

        /// <remarks/>
        public int AddInfo;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool AddInfoSpecified;

        /// <remarks/>
        public int SubAddInfo;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool SubAddInfoSpecified;

        /// <remarks/>
        [XmlElementAttribute("ChannelCount", typeof(int))]
        [XmlElementAttribute("ChannelInfo", typeof(ProfileTypeChannelInfo))]
        public object[] Items;

        /// <remarks/>
        [XmlElementAttribute("Dictionary", typeof(DictionaryType))]
        [XmlElementAttribute("DictionaryFile", typeof(string))]
        public object Item;

        /// <remarks/>
        [XmlElementAttribute("DiagFile", typeof(string))]
        [XmlElementAttribute("DiagMessages", typeof(DiagnosticsType))]
        public object[] Items1;

        /// <remarks/>
        public VendorSpecificType VendorSpecific;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [Serializable()]
    [XmlTypeAttribute(AnonymousType=true)]
    public class ProfileTypeChannelInfo {
        /// <remarks/>
        public int ProfileNo;

        /// <remarks/>
        public int AddInfo;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool AddInfoSpecified;

        /// <remarks/>
        public int SubAddInfo;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool SubAddInfoSpecified;

        /// <remarks/>
        [XmlElementAttribute("DisplayName")]
        public NameType[] DisplayName;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool OverwrittenByModule;

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool OverwrittenByModuleSpecified;

        /// <remarks/>
        [XmlAttributeAttribute(DataType="integer")]
        public string ChannelGroup;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [Serializable()]
    public class DictionaryType {
        /// <remarks/>
        [XmlArrayItemAttribute("UnitType", IsNullable=false)]
        public UnitTypeType[] UnitTypes;

        /// <remarks/>
        [XmlArrayItemAttribute("DataType", IsNullable=false)]
        public DataTypeType[] DataTypes;

        /// <remarks/>
        [XmlArrayItemAttribute("Object", IsNullable=false)]
        public ObjectType[] Objects;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [Serializable()]
    public class DataTypeType {
        /// <remarks/>
        public string Index;

        /// <remarks/>
        public string Name;

        /// <remarks/>
        public string BaseType;

        /// <remarks/>
        [XmlElementAttribute("Comment")]
        public NameType[] Comment;

        /// <remarks/>
        public int BitSize;

        /// <remarks/>
        [XmlElementAttribute("ArrayInfo", typeof(ArrayInfoType))]
        [XmlElementAttribute("EnumInfo", typeof(EnumInfoType))]
        [XmlElementAttribute("SubItem", typeof(SubItemType))]
        public object[] Items;

        /// <remarks/>
        [XmlArrayItemAttribute("Property", IsNullable=false)]
        public PropertyType[] Properties;

        /// <remarks/>
        public DataTypeTypeXml Xml;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [Serializable()]
    public class ArrayInfoType {
        /// <remarks/>
        [XmlElementAttribute(DataType="integer")]
        public string LBound;

        /// <remarks/>
        [XmlElementAttribute(DataType="integer")]
        public string Elements;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [Serializable()]
    public class EnumInfoType {
        /// <remarks/>
        [XmlElementAttribute("Text")]
        public NameType[] Text;

        /// <remarks/>
        public string Enum;

        /// <remarks/>
        [XmlElementAttribute("Comment")]
        public NameType[] Comment;
    }
}
