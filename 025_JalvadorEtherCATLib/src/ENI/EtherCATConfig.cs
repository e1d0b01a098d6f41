namespace Jalvador.EtherCATLib.ENI {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class MailboxCmdType {
        
        [System.Xml.Serialization.XmlElementAttribute("Transition", IsNullable=false)]
        public TransitionType[] Transition;
        
        public string Comment;
        
        public int Timeout;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="hexBinary")]
        public byte[] Data;
        
        public bool Disabled;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisabledSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Fixed;
        
        public MailboxCmdType() {
            this.Fixed = false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class NameType {
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        [System.ComponentModel.DefaultValueAttribute("1033")]
        public string LcId;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
        
        public NameType() {
            this.LcId = "1033";
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EntryType {
        
        public EntryTypeIndex Index;
        
        public string SubIndex;
        
        public int BitLen;
        
        [System.Xml.Serialization.XmlElementAttribute("Name", IsNullable=false)]
        public NameType[] Name;
        
        public string Comment;
        
        public EntryTypeDataType DataType;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class PdoType {
        
        public PdoTypeIndex Index;
        
        [System.Xml.Serialization.XmlElementAttribute("Name", IsNullable=false)]
        public NameType[] Name;
        
        [System.Xml.Serialization.XmlElementAttribute("Exclude", IsNullable=false)]
        public PdoTypeExclude[] Exclude;
        
        [System.Xml.Serialization.XmlElementAttribute("Entry", IsNullable=false)]
        public PdoTypeEntry[] Entry;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Fixed;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FixedSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Mandatory;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MandatorySpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Virtual;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VirtualSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Sm;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SmSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Su;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SuSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PdoOrder;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PdoOrderSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int OSFac;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OSFacSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int OSMin;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OSMinSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int OSMax;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OSMaxSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int OSIndexInc;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OSIndexIncSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OverwrittenByModule;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OverwrittenByModuleSpecified;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SyncManagerSettings {
        
        public SyncManagerSettingsType Type;
        
        public int MinSize;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinSizeSpecified;
        
        public int MaxSize;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxSizeSpecified;
        
        public int DefaultSize;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DefaultSizeSpecified;
        
        public int StartAddress;
        
        public int ControlByte;
        
        public bool Enable;
        
        public bool Virtual;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VirtualSpecified;
        
        public int Watchdog;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WatchdogSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("Pdo")]
        public int[] Pdo;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ECatCmdType {
        
        [System.Xml.Serialization.XmlElementAttribute("Transition", IsNullable=false)]
        public TransitionType[] Transition;
        
        public bool BeforeSlave;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BeforeSlaveSpecified;
        
        public string Comment;
        
        public ECatCmdTypeRequires Requires;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RequiresSpecified;
        
        public int Cmd;
        
        [System.Xml.Serialization.XmlElementAttribute("Addr", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("Ado", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("Adp", typeof(int))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public int[] Items;
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType[] ItemsElementName;
        
        [System.Xml.Serialization.XmlElementAttribute("Data", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlElementAttribute("DataLength", typeof(int))]
        public object Item;
        
        public int Cnt;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CntSpecified;
        
        public int Retries;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RetriesSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("Timeout", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("Validate", typeof(ECatCmdTypeValidate))]
        public object Item1;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ECatCmdTypeValidate {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="hexBinary")]
        public byte[] Data;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="hexBinary")]
        public byte[] DataMask;
        
        public int Timeout;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(ECatCmdTypeValidateType.EQ)]
        public ECatCmdTypeValidateType Type;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Signed;
        
        public ECatCmdTypeValidate() {
            this.Type = ECatCmdTypeValidateType.EQ;
            this.Signed = false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlaveProcessData {
        
        [System.Xml.Serialization.XmlElementAttribute("Send")]
        public EtherCATConfigConfigSlaveProcessDataSend[] Send;
        
        [System.Xml.Serialization.XmlElementAttribute("Recv")]
        public EtherCATConfigConfigSlaveProcessDataRecv[] Recv;
        
        public SyncManagerSettings Sm0;
        
        public SyncManagerSettings Sm1;
        
        public SyncManagerSettings Sm2;
        
        public SyncManagerSettings Sm3;
        
        public SyncManagerSettings Sm4;
        
        public SyncManagerSettings Sm5;
        
        public SyncManagerSettings Sm6;
        
        public SyncManagerSettings Sm7;
        
        public SyncManagerSettings Sm8;
        
        public SyncManagerSettings Sm9;
        
        public SyncManagerSettings Sm10;
        
        public SyncManagerSettings Sm11;
        
        public SyncManagerSettings Sm12;
        
        public SyncManagerSettings Sm13;
        
        public SyncManagerSettings Sm14;
        
        public SyncManagerSettings Sm15;
        
        [System.Xml.Serialization.XmlElementAttribute("RxPdo", typeof(PdoType))]
        [System.Xml.Serialization.XmlElementAttribute("TxPdo", typeof(PdoType))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public PdoType[] Items;
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType1[] ItemsElementName;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlaveMailboxCoEInitCmd {
        
        [System.Xml.Serialization.XmlElementAttribute("Transition")]
        public TransitionType[] Transition;
        
        public string Comment;
        
        public int Timeout;
        
        public int Ccs;
        
        public int Index;
        
        public int SubIndex;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="hexBinary")]
        public byte[] Data;
        
        public bool Disabled;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisabledSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Fixed;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FixedSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CompleteAccess;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompleteAccessSpecified;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlaveMailboxSoEInitCmd {
        
        [System.Xml.Serialization.XmlElementAttribute("Transition")]
        public EtherCATConfigConfigSlaveMailboxSoEInitCmdTransition[] Transition;
        
        public string Comment;
        
        public int Timeout;
        
        public int OpCode;
        
        public int DriveNo;
        
        public int IDN;
        
        public int Elements;
        
        public int Attribute;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="hexBinary")]
        public byte[] Data;
        
        public bool Disabled;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisabledSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Fixed;
        
        public EtherCATConfigConfigSlaveMailboxSoEInitCmd() {
            this.Fixed = false;
        }
    }
}
