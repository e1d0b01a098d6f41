namespace Jalvador.EtherCATLib.EC_EXTEND {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("EtherCAT", Namespace="", IsNullable=false)]
    public partial class EtherCAT_t {
        public string Version;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Vendor", IsNullable=false)]
        public Vendor_t[] Vendors;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Profile", IsNullable=false)]
        public Profile_t[] Profiles;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("SlvCfg", IsNullable=false)]
        public SlvCfg_t[] SlvCfgs;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("EscCfg", IsNullable=false)]
        public EscCfg_t[] EscCfgs;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("SdoInitCmd", IsNullable=false)]
        public SdoInitCmd_t[] SdoInitCmds;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("RxPdo", IsNullable=false)]
        public Pdo_t[] RxPdos;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("TxPdo", IsNullable=false)]
        public Pdo_t[] TxPdos;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Vendor_t {
        public string Vid;
        
        public string Name;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Profile_t {
        public string Index;
        
        public string ProfileIndex;
        
        public string Name;
        
        public string Vid;
        
        public string Pid;
        
        public string Rev;
        
        public string Atype;
        
        public string SlvCfgIndex;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SlvCfg_t {
        [System.Xml.Serialization.XmlElementAttribute("Ain", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("Aout", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("Axes", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("Controlword", typeof(Controlword_t))]
        [System.Xml.Serialization.XmlElementAttribute("CycData", typeof(CycData_t))]
        [System.Xml.Serialization.XmlElementAttribute("Dc", typeof(Dc_t))]
        [System.Xml.Serialization.XmlElementAttribute("Din", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("Dout", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("EscCfgIndex", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("IdentificationReg134", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Index", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MbxProtocols", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MbxRate", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MbxStartupProtocol", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("RxPdoIndex", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("SdoInitCmdIndex", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("SlaveType", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("TxPdoIndex", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Vr", typeof(Vr_t))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items;
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType[] ItemsElementName;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CycData_t {
        public string Atype;
        
        public string CtrlMode;
        
        public string UseLrdLwr;
        
        public string Cmd;
        
        public string State;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Dc_t {
        public string Mode;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Controlword_t {
        public string Enabled;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Vr_t {
        public VrAddress_t Input;
        
        public VrAddress_t Output;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class VrAddress_t {
        public string Address;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AddressSpecified;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EscCfg_t {
        public string Index;
        
        [System.Xml.Serialization.XmlElementAttribute("Sm")]
        public Sm_t[] Sm;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Sm_t {
        public string Index;
        
        public string Startaddress;
        
        public string Size;
        
        public string Controlbyte;
        
        public string Enable;
        
        public SmFunction_t Function;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SdoInitCmd_t {
        public string Index;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IndexSpecified;
        
        public string Name;
        
        public string Base;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaseSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("Entry")]
        public SdoInitCmdEntry_t[] Entry;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SdoInitCmdEntry_t {
        public string Index;
        
        public string SubIndex;
        
        public string Data;
        
        public string Length;
        
        public string Flags;
        
        public string Transition;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class InitCmds_t {
        [System.Xml.Serialization.XmlElementAttribute("SdoInitCmd")]
        public SdoInitCmd_t[] SdoInitCmd;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Pdo_t {
        public string Index;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IndexSpecified;
        
        public string Name;
        
        public string Base;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaseSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("Entry")]
        public PdoEntry_t[] Entry;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class PdoEntry_t {
        public string Name;
        
        public string Length;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LengthSpecified;
        
        public string Flags;
        
        public int AxisOffset;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AxisOffsetSpecified;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum SmFunction_t {
        MBoxOut,
        
        MBoxIn,
        
        OUTPUTS,
        
        INPUTS,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false)]
    public enum ItemsChoiceType {
        Ain,
        
        Aout,
        
        Axes,
        
        Controlword,
        
        CycData,
        
        Dc,
        
        Din,
        
        Dout,
        
        EscCfgIndex,
        
        IdentificationReg134,
        
        Index,
        
        MbxProtocols,
        
        MbxRate,
        
        MbxStartupProtocol,
        
        RxPdoIndex,
        
        SdoInitCmdIndex,
        
        SlaveType,
        
        TxPdoIndex,
        
        Vr,
    }
}
