namespace Jalvador.EtherCATLib.ENI {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class EtherCATConfig {
        public EtherCATConfigConfig Config;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfig {
        public EtherCATConfigConfigMaster Master;
        
        [System.Xml.Serialization.XmlElementAttribute("Slave")]
        public EtherCATConfigConfigSlave[] Slave;
        
        [System.Xml.Serialization.XmlElementAttribute("Cyclic")]
        public EtherCATConfigConfigCyclic[] Cyclic;
        
        public EtherCATConfigConfigProcessImage ProcessImage;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigMaster {
        public EtherCATConfigConfigMasterInfo Info;
        
        public EtherCATConfigConfigMasterMailboxStates MailboxStates;
        
        public EtherCATConfigConfigMasterEoE EoE;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("InitCmd", IsNullable=false)]
        public ECatCmdType[] InitCmds;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigMasterInfo {
        public string Name;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="hexBinary")]
        public byte[] Destination;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="hexBinary")]
        public byte[] Source;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="hexBinary")]
        public byte[] EtherType;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigMasterMailboxStates {
        public int StartAddr;
        
        public int Count;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigMasterEoE {
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlave {
        public EtherCATConfigConfigSlaveInfo Info;
        
        public EtherCATConfigConfigSlaveProcessData ProcessData;
        
        public EtherCATConfigConfigSlaveMailbox Mailbox;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("InitCmd", IsNullable=false)]
        public ECatCmdType[] InitCmds;
        
        [System.Xml.Serialization.XmlElementAttribute("PreviousPort")]
        public EtherCATConfigConfigSlavePreviousPort[] PreviousPort;
        
        public EtherCATConfigConfigSlaveDC DC;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlaveInfo {
        public string Name;
        
        public int PhysAddr;
        
        public int AutoIncAddr;
        
        public EtherCATConfigConfigSlaveInfoIdentification Identification;
        
        public string Physics;
        
        public int VendorId;
        
        public int ProductCode;
        
        public int RevisionNo;
        
        public int SerialNo;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlaveInfoIdentification {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Ado;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlaveProcessDataSend {
        public int BitStart;
        
        public int BitLength;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlaveProcessDataRecv {
        public int BitStart;
        
        public int BitLength;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlaveMailbox {
        public MailboxSendInfoType Send;
        
        public MailboxRecvInfoType Recv;
        
        public EtherCATConfigConfigSlaveMailboxBootStrap BootStrap;
        
        [System.Xml.Serialization.XmlElementAttribute("Protocol")]
        public EtherCATConfigConfigSlaveMailboxProtocol[] Protocol;
        
        public EtherCATConfigConfigSlaveMailboxCoE CoE;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool DataLinkLayer;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DataLinkLayerSpecified;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class MailboxSendInfoType {
        public int Start;
        
        public int Length;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlaveMailboxBootStrap {
        public MailboxSendInfoType Send;
        
        public MailboxRecvInfoType Recv;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlaveMailboxCoE {
        [System.Xml.Serialization.XmlArrayItemAttribute("InitCmd", IsNullable=false)]
        public EtherCATConfigConfigSlaveMailboxCoEInitCmd[] InitCmds;
        
        public ProfileType Profile;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ProfileType {
        [System.Xml.Serialization.XmlElementAttribute("ChannelInfo")]
        public ProfileTypeChannelInfo[] ChannelInfo;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ProfileTypeChannelInfo {
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> ProfileNo;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlavePreviousPort {
        public EtherCATConfigConfigSlavePreviousPortPort Port;
        
        public int PhysAddr;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PhysAddrSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Selected;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigSlaveDC {
        public string PotentialReferenceClock;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PotentialReferenceClockSpecified;
        
        public string ReferenceClock;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReferenceClockSpecified;
        
        public int CycleTime0;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CycleTime0Specified;
        
        public int CycleTime1;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CycleTime1Specified;
        
        public int ShiftTime;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShiftTimeSpecified;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigCyclic {
        public int CycleTime;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CycleTimeSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("Frame")]
        public EtherCATConfigConfigCyclicFrame[] Frame;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigCyclicFrame {
        [System.Xml.Serialization.XmlElementAttribute("Cmd")]
        public EtherCATConfigConfigCyclicFrameCmd[] Cmd;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigCyclicFrameCmd {
        [System.Xml.Serialization.XmlElementAttribute("State")]
        public EtherCATConfigConfigCyclicFrameCmdState[] State;
        
        public string Comment;
        
        public int Cmd;
        
        [System.Xml.Serialization.XmlElementAttribute("Addr", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("Ado", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("Adp", typeof(int))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public int[] Items;
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType2[] ItemsElementName;
        
        [System.Xml.Serialization.XmlElementAttribute("Data", typeof(byte[]), DataType="hexBinary")]
        [System.Xml.Serialization.XmlElementAttribute("DataLength", typeof(int))]
        public object Item;
        
        public int Cnt;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CntSpecified;
        
        public int InputOffs;
        
        public int OutputOffs;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigProcessImage {
        public EtherCATConfigConfigProcessImageInputs Inputs;
        
        public EtherCATConfigConfigProcessImageOutputs Outputs;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigProcessImageInputs {
        public int ByteSize;
        
        [System.Xml.Serialization.XmlElementAttribute("Variable")]
        public VariableType[] Variable;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EtherCATConfigConfigProcessImageOutputs {
        public int ByteSize;
        
        [System.Xml.Serialization.XmlElementAttribute("Variable")]
        public VariableType[] Variable;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class VariableType {
        public string Name;
        
        public string DataType;
        
        public int BitSize;
        
        public int BitOffs;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EntryTypeIndex {
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EntryTypeDataType {
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PdoTypeIndex {
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PdoTypeExclude {
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PdoTypeEntry : EntryType {
        
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum TransitionType {
        IP,
        
        PS,
        
        PI,
        
        SP,
        
        SO,
        
        SI,
        
        OS,
        
        OP,
        
        OI,
        
        IB,
        
        BI,
        
        II,
        
        PP,
        
        SS,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum EtherCATConfigConfigSlaveMailboxSoEInitCmdTransition {
        IP,
        
        PS,
        
        PI,
        
        SP,
        
        SO,
        
        SI,
        
        OS,
        
        OP,
        
        OI,
        
        IB,
        
        BI,
        
        II,
        
        PP,
        
        SS,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum ECatCmdTypeRequires {
        frame,
        
        cycle,
        
        cmd,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum ECatCmdTypeValidateType {
        EQ,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ItemsChoiceType {
        Addr,
        
        Ado,
        
        Adp,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ItemsChoiceType1 {
        RxPdo,
        
        TxPdo,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ItemsChoiceType2 {
        Addr,
        
        Ado,
        
        Adp,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum SyncManagerSettingsType {
        Outputs,
        
        Inputs,
        
        MBoxOut,
        
        MBoxIn,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum EtherCATConfigConfigSlaveMailboxProtocol {
        AoE,
        
        EoE,
        
        CoE,
        
        FoE,
        
        SoE,
        
        VoE,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum EtherCATConfigConfigSlavePreviousPortPort {
        B,
        
        C,
        
        D,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum EtherCATConfigConfigCyclicFrameCmdState {
        INIT,
        
        PREOP,
        
        SAFEOP,
        
        OP,
    }
}
