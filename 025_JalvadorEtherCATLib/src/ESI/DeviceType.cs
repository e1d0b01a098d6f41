namespace Jalvador.EtherCATLib.ESI {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SubItemType {
        public string SubIdx;
        
        public string Name;
        
        [System.Xml.Serialization.XmlElementAttribute("DisplayName", typeof(NameType))]
        public NameType[] DisplayName;
        
        public string Type;
        
        [System.Xml.Serialization.XmlElementAttribute("Comment", typeof(NameType))]
        public NameType[] Comment;
        
        public int BitSize;
        
        public int BitOffs;
        
        [System.Xml.Serialization.XmlElementAttribute("DefaultData", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlElementAttribute("DefaultString", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("DefaultValue", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MaxValue", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MinValue", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items;
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType[] ItemsElementName;
        
        public SubItemTypeFlags Flags;
        
        [System.Xml.Serialization.XmlElementAttribute("Property", typeof(PropertyType))]
        public PropertyType[] Property;
        
        public SubItemTypeXml Xml;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class AccessType {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public AccessTypeReadRestrictions ReadRestrictions;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReadRestrictionsSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public AccessTypeWriteRestrictions WriteRestrictions;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WriteRestrictionsSpecified;

        [System.Xml.Serialization.XmlTextAttribute(DataType="NMTOKEN")]
        public string Value;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ObjectType {
        
        public ObjectTypeIndex Index;
        
        [System.Xml.Serialization.XmlElementAttribute("Name", typeof(NameType))]
        public NameType[] Name;
        
        [System.Xml.Serialization.XmlElementAttribute("Comment", typeof(NameType))]
        public NameType[] Comment;
        
        public string Type;
        
        public int BitSize;
        
        public ObjectInfoType Info;
        
        public ObjectTypeFlags Flags;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Property", IsNullable=false)]
        public PropertyType[] Properties;
        
        public ObjectTypeXml Xml;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ObjectInfoType {
        
        [System.Xml.Serialization.XmlElementAttribute("DefaultData", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlElementAttribute("DefaultString", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("DefaultValue", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MaxData", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlElementAttribute("MaxValue", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MinData", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlElementAttribute("MinValue", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("SubItem", typeof(ObjectInfoTypeSubItem))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items;
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType1[] ItemsElementName;
        
        public string DisplayName;
        
        public string Unit;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ObjectTypeFlags {
        
        public ObjectTypeFlagsAccess Access;
        
        public ObjectTypeFlagsCategory Category;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CategorySpecified;
        
        public ObjectTypeFlagsPdoMapping PdoMapping;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PdoMappingSpecified;
        
        public ObjectTypeFlagsSafetyMapping SafetyMapping;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SafetyMappingSpecified;
        
        public string Attribute;
        
        public ObjectTypeFlagsTransition Transition;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransitionSpecified;
        
        public ObjectTypeFlagsSdoAccess SdoAccess;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SdoAccessSpecified;
        
        public int Backup;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BackupSpecified;
        
        public int Setting;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SettingSpecified;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DiagnosticsType {
        
        [System.Xml.Serialization.XmlElementAttribute("DiagReset")]
        public EnumInfoType[] DiagReset;
        
        [System.Xml.Serialization.XmlElementAttribute("DiagReaction")]
        public EnumInfoType[] DiagReaction;
        
        [System.Xml.Serialization.XmlElementAttribute("DiagType")]
        public EnumInfoType[] DiagType;
        
        [System.Xml.Serialization.XmlElementAttribute("DiagMessage")]
        public DiagnosticsTypeDiagMessage[] DiagMessage;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DiagnosticsTypeDiagMessage {
        
        public string TextId;
        
        [System.Xml.Serialization.XmlElementAttribute("MessageText", typeof(NameType))]
        public NameType[] MessageText;
        
        [System.Xml.Serialization.XmlElementAttribute("Description", typeof(NameType))]
        public NameType[] Description;
        
        public DiagnosticsTypeDiagMessageFlags Flags;
        
        [System.Xml.Serialization.XmlElementAttribute("CauseRemedy")]
        public DiagnosticsTypeDiagMessageCauseRemedy[] CauseRemedy;
        
        [System.Xml.Serialization.XmlElementAttribute("Info", typeof(NameType))]
        public NameType[] Info;
        
        [System.Xml.Serialization.XmlElementAttribute("Hint", typeof(NameType))]
        public NameType[] Hint;
        
        [System.Xml.Serialization.XmlElementAttribute("URL", typeof(NameType))]
        public NameType[] URL;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class EepromType {
        
        [System.Xml.Serialization.XmlElementAttribute("BootStrap", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlElementAttribute("ByteSize", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("Category", typeof(EepromTypeCategory))]
        [System.Xml.Serialization.XmlElementAttribute("ConfigData", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlElementAttribute("Data", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items;
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType2[] ItemsElementName;
        
        public VendorSpecificType VendorSpecific;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class EepromTypeCategory {
        
        public EepromTypeCategoryCatNo CatNo;
        
        [System.Xml.Serialization.XmlElementAttribute("Data", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlElementAttribute("DataString", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("DataUDINT", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("DataUINT", typeof(int))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType4 ItemElementName;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PreserveOnlineData;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PreserveOnlineDataSpecified;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SlotType {
        
        [System.Xml.Serialization.XmlElementAttribute("Name", typeof(NameType))]
        public NameType[] Name;
        
        [System.Xml.Serialization.XmlElementAttribute("ModuleClass", typeof(SlotTypeModuleClass))]
        [System.Xml.Serialization.XmlElementAttribute("ModuleIdent", typeof(SlotTypeModuleIdent))]
        public object[] Items;
        
        [System.Xml.Serialization.XmlElementAttribute("Image16x14", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("ImageData16x14", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlElementAttribute("ImageFile16x14", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType3 ItemElementName;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SlotGroup;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MinInstances;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxInstances;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SlotPdoIncrement;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SlotGroupPdoIncrement;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SlotIndexIncrement;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SlotGroupIndexIncrement;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SlotTypeTreeView TreeView;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TreeViewSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Default;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Fallback;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class SlotTypeModuleClass {
        
        public string Class;
        
        public string VendorId;
        
        [System.Xml.Serialization.XmlElementAttribute("Name", typeof(NameType))]
        public NameType[] Name;
        
        [System.Xml.Serialization.XmlElementAttribute("Image16x14", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("ImageData16x14", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlElementAttribute("ImageFile16x14", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType2 ItemElementName;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class InfoType {
        
        public InfoTypeElectrical Electrical;
        
        public InfoTypeStateMachine StateMachine;
        
        public InfoTypeMailbox Mailbox;
        
        public InfoTypeEtherCATController EtherCATController;
        
        [System.Xml.Serialization.XmlElementAttribute("Port")]
        public InfoTypePort[] Port;
        
        [System.Xml.Serialization.XmlElementAttribute("ExecutionUnit")]
        public InfoTypeExecutionUnit[] ExecutionUnit;
        
        public VendorSpecificType VendorSpecific;
        
        public InfoTypeStationAliasSupported StationAliasSupported;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StationAliasSupportedSpecified;
        
        public string IdentificationAdo;
        
        public bool IdentificationReg134;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdentificationReg134Specified;
        
        [System.Xml.Serialization.XmlElementAttribute("DeviceFeature")]
        public InfoTypeDeviceFeature[] DeviceFeature;
    }
}
