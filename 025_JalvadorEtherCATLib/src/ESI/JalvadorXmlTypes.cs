namespace Jalvador.EtherCATLib.ESI {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DeviceTypeMailboxCoE {
        
        [System.Xml.Serialization.XmlElementAttribute("Object")]
        public DeviceTypeMailboxCoEObject[] Object;
        
        [System.Xml.Serialization.XmlElementAttribute("InitCmd")]
        public DeviceTypeMailboxCoEInitCmd[] InitCmd;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SdoInfo;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SdoInfoSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PdoAssign;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PdoAssignSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PdoConfig;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PdoConfigSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PdoUpload;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PdoUploadSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CompleteAccess;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompleteAccessSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EdsFile;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DS402Channels;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DS402ChannelsSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SegmentedSdo;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SegmentedSdoSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool DiagHistory;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiagHistorySpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SdoUploadWithMaxLength;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool TimeDistribution;

        public DeviceTypeMailboxCoE() {
            this.SdoUploadWithMaxLength = false;
            this.TimeDistribution = false;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DeviceTypeMailboxCoEInitCmd {
        
        [System.Xml.Serialization.XmlElementAttribute("Transition")]
        public DeviceTypeMailboxCoEInitCmdTransition[] Transition;
        
        public string Index;
        
        public string SubIndex;
        
        public DeviceTypeMailboxCoEInitCmdData Data;
        
        public string Comment;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Fixed;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FixedSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CompleteAccess;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompleteAccessSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OverwrittenByModule;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OverwrittenByModuleSpecified;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DeviceTypeMailboxSoE {
        
        [System.Xml.Serialization.XmlElementAttribute("InitCmd")]
        public DeviceTypeMailboxSoEInitCmd[] InitCmd;
        
        [System.Xml.Serialization.XmlElementAttribute("DiagFile", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("DiagMessages", typeof(DiagnosticsType))]
        public object[] Items;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ChannelCount;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChannelCountSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool DriveFollowsBit3Support;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DriveFollowsBit3SupportSpecified;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DeviceTypeDC {
        
        [System.Xml.Serialization.XmlElementAttribute("OpMode")]
        public DeviceTypeDCOpMode[] OpMode;
        
        public VendorSpecificType VendorSpecific;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UnknownFRMW;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnknownFRMWSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Unknown64Bit;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Unknown64BitSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ExternalRefClock;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExternalRefClockSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PotentialReferenceClock;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PotentialReferenceClockSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool TimeLoopControlOnly;

        public DeviceTypeDC() {
            this.TimeLoopControlOnly = false;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DeviceTypeDCOpModeShiftTimeSync0 {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Factor;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FactorSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Input;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InputSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int OutputDelayTime;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OutputDelayTimeSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int InputDelayTime;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InputDelayTimeSpecified;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public int Value;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DeviceTypeDCOpModeShiftTimeSync1 {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Factor;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FactorSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Input;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InputSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int OutputDelayTime;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OutputDelayTimeSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int InputDelayTime;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InputDelayTimeSpecified;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public int Value;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DeviceTypeSlots {
        
        [System.Xml.Serialization.XmlElementAttribute("Slot")]
        public SlotType[] Slot;
        
        [System.Xml.Serialization.XmlElementAttribute("SlotGroupData")]
        public DeviceTypeSlotsSlotGroupData[] SlotGroupData;
        
        [System.Xml.Serialization.XmlElementAttribute("ModulePdoGroup")]
        public DeviceTypeSlotsModulePdoGroup[] ModulePdoGroup;
        
        [System.Xml.Serialization.XmlElementAttribute("SlotSelections")]
        public DeviceTypeSlotsSlotSelections[] SlotSelections;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool DownloadModuleIdentList;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DownloadModuleIdentListSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool DownloadModuleAddressList;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DownloadModuleAddressListSpecified;

        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NMTOKEN")]
        [System.ComponentModel.DefaultValueAttribute("PS")]
        public string DownloadModuleListTransition;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxSlotCount;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxSlotGroupCount;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SlotPdoIncrement;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SlotGroupPdoIncrement;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SlotIndexIncrement;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SlotGroupIndexIncrement;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DeviceTypeSlotsIdentifyModuleBy IdentifyModuleBy;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdentifyModuleBySpecified;

        public DeviceTypeSlots() {
            this.DownloadModuleListTransition = "PS";
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GroupType {
        
        public string Type;
        
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        public NameType[] Name;
        
        [System.Xml.Serialization.XmlElementAttribute("Comment")]
        public NameType[] Comment;
        
        [System.Xml.Serialization.XmlElementAttribute("Image16x14", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("ImageData16x14", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlElementAttribute("ImageFile16x14", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType1 ItemElementName;
        
        public VendorSpecificType VendorSpecific;
    }
}
