namespace Jalvador.EtherCATLib.ENI {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class MailboxRecvInfoType {
        
        public int Start;
        
        public int Length;
        
        public int PollTime;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PollTimeSpecified;
        
        public int StatusBitAddr;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StatusBitAddrSpecified;
    }
}
