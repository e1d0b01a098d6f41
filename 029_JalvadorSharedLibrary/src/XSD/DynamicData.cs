/*
 * Defines the XmlSerializer object model for controller dynamic data: a root Controller element in
 * the dynamicData namespace built on baseController_t, plus configuration blocks in the commonData
 * namespace for axes, drives, memory, I/O, communications, programs, robots, soft features and
 * system loading. Nearly every value has a paired bool XSpecified property. XmlSerializer reads
 * that flag to decide whether to write the element, and sets it to true when the element is read.
 * Constructors load the same defaults that the DefaultValue attributes name, so a missing element
 * and a freshly built object agree. No logic runs in these types; schema checking and reading
 * happen in dynamicDataHelper.
 */
namespace Jalvador.SharedLibrary.XSD {

/// <summary>
/// Holds the axis count limits. Only FirstAssignableAxis has a DefaultValue. Each other value is
/// written whenever its Specified flag is true, even when it is zero. An absent element leaves the
/// int at 0 with its flag false, so callers must use the flag, not the value, to tell "absent" from
/// "zero".
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class axesConfig_t {
    
    /// <summary>
    /// Each value field is paired with a Specified field. This pair is the XmlSerializer convention
    /// for an optional element of a value type, which cannot use null to show that it is absent.
    /// </summary>
    private int maxAxesField;
    /// <summary>
    /// The MaxAxes setter does not touch this flag. Code that builds the object in memory must also
    /// set MaxAxesSpecified to true, or the serializer leaves MaxAxes out of the output.
    /// </summary>
    private bool maxAxesFieldSpecified;
    
    private int firstAssignableAxisField;
    private bool firstAssignableAxisFieldSpecified;
    
    private int maxPhysicalAxesField;
    private bool maxPhysicalAxesFieldSpecified;
    
    private int moduleAxesField;
    private bool moduleAxesFieldSpecified;
    
    private int maxAxisIndexField;
    private bool maxAxisIndexFieldSpecified;
    
    /// <summary>
    /// Sets the one field that has a DefaultValue to that same value. XmlSerializer calls this
    /// constructor before reading, so an absent FirstAssignableAxis comes back as 0. Keeping this
    /// literal equal to the attribute keeps reading and writing symmetric.
    /// </summary>
    public axesConfig_t() {
        this.firstAssignableAxisField = 0;
    }
    
    /// <summary>
    /// MaxAxes has no default attribute, so a value of 0 with MaxAxesSpecified true is still
    /// written as an element.
    /// </summary>
    public int MaxAxes {
        get {
            return this.maxAxesField;
        }
        set {
            this.maxAxesField = value;
        }
    }
    
    /// <summary>
    /// XmlIgnore keeps the flag itself out of the XML. XmlSerializer still finds it by its name,
    /// the property name plus Specified, so renaming either half breaks the pairing without any
    /// error.
    /// </summary>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxAxesSpecified {
        get {
            return this.maxAxesFieldSpecified;
        }
        set {
            this.maxAxesFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// With DefaultValue 0, XmlSerializer omits FirstAssignableAxis on write when it holds 0, even
    /// if its Specified flag is true. On read, the constructor restores the 0.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int FirstAssignableAxis {
        get {
            return this.firstAssignableAxisField;
        }
        set {
            this.firstAssignableAxisField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool FirstAssignableAxisSpecified {
        get {
            return this.firstAssignableAxisFieldSpecified;
        }
        set {
            this.firstAssignableAxisFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// MaxPhysicalAxes, ModuleAxes and MaxAxisIndex are plain ints whose setters do no range check.
    /// No relation between them and MaxAxes is enforced in this type.
    /// </summary>
    public int MaxPhysicalAxes {
        get {
            return this.maxPhysicalAxesField;
        }
        set {
            this.maxPhysicalAxesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxPhysicalAxesSpecified {
        get {
            return this.maxPhysicalAxesFieldSpecified;
        }
        set {
            this.maxPhysicalAxesFieldSpecified = value;
        }
    }
    
    public int ModuleAxes {
        get {
            return this.moduleAxesField;
        }
        set {
            this.moduleAxesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ModuleAxesSpecified {
        get {
            return this.moduleAxesFieldSpecified;
        }
        set {
            this.moduleAxesFieldSpecified = value;
        }
    }
    
    public int MaxAxisIndex {
        get {
            return this.maxAxisIndexField;
        }
        set {
            this.maxAxisIndexField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxAxisIndexSpecified {
        get {
            return this.maxAxisIndexFieldSpecified;
        }
        set {
            this.maxAxisIndexFieldSpecified = value;
        }
    }
    
}

/// <summary>
/// Holds three boolean drive capabilities, all false by default. The constructor sets false and
/// each property has DefaultValue(false), so a false value is never written. Only a true value with
/// its Specified flag set appears in the XML.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class driveSupportConfig_t {
    
    private bool usesOnBoardCANField;
    private bool usesOnBoardCANFieldSpecified;
    
    private bool hasDriveMonitorField;
    private bool hasDriveMonitorFieldSpecified;
    
    private bool usesLowLevelSLMCommandsField;
    private bool usesLowLevelSLMCommandsFieldSpecified;
    
    /// <summary>
    /// These assignments repeat the bool language default explicitly, so the constructor, the
    /// attributes and the absent-element case all read as false.
    /// </summary>
    public driveSupportConfig_t() {
        this.usesOnBoardCANField = false;
        this.hasDriveMonitorField = false;
        this.usesLowLevelSLMCommandsField = false;
    }
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool UsesOnBoardCAN {
        get {
            return this.usesOnBoardCANField;
        }
        set {
            this.usesOnBoardCANField = value;
        }
    }
    
    /// <summary>
    /// On read, XmlSerializer sets this flag to true whenever a UsesOnBoardCAN element is present,
    /// including one that holds false. The flag therefore tells an explicit false apart from an
    /// absent element.
    /// </summary>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool UsesOnBoardCANSpecified {
        get {
            return this.usesOnBoardCANFieldSpecified;
        }
        set {
            this.usesOnBoardCANFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// HasDriveMonitor follows the same false-default rule, so writing a true value also needs
    /// HasDriveMonitorSpecified set to true.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool HasDriveMonitor {
        get {
            return this.hasDriveMonitorField;
        }
        set {
            this.hasDriveMonitorField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool HasDriveMonitorSpecified {
        get {
            return this.hasDriveMonitorFieldSpecified;
        }
        set {
            this.hasDriveMonitorFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// UsesLowLevelSLMCommands is independent of the other two flags; nothing here requires the
    /// on-board CAN or drive monitor flag to be set along with it.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool UsesLowLevelSLMCommands {
        get {
            return this.usesLowLevelSLMCommandsField;
        }
        set {
            this.usesLowLevelSLMCommandsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool UsesLowLevelSLMCommandsSpecified {
        get {
            return this.usesLowLevelSLMCommandsFieldSpecified;
        }
        set {
            this.usesLowLevelSLMCommandsFieldSpecified = value;
        }
    }
    
}

/// <summary>
/// Parameter block for a PCI link, chosen when commsParameters_t.Item holds this type under the PCI
/// element name. Its single board number defaults to 0, and a 0 is not written.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class pciParameters_t {
    
    private int boardNumberField;
    private bool boardNumberFieldSpecified;
    
    public pciParameters_t() {
        this.boardNumberField = 0;
    }
    
    /// <summary>
    /// A BoardNumber of 0 is dropped on write even with BoardNumberSpecified true, then rebuilt as
    /// 0 by the constructor on read.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int BoardNumber {
        get {
            return this.boardNumberField;
        }
        set {
            this.boardNumberField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool BoardNumberSpecified {
        get {
            return this.boardNumberFieldSpecified;
        }
        set {
            this.boardNumberFieldSpecified = value;
        }
    }
}

/// <summary>
/// Parameter block for the USB choice of commsParameters_t. Its sequence number follows the same
/// default-0 rule as BoardNumber, so it is omitted on write when it is 0.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class usbParameters_t {
    
    private int sequenceNumberField;
    private bool sequenceNumberFieldSpecified;
    
    public usbParameters_t() {
        this.sequenceNumberField = 0;
    }
    
    /// <summary>
    /// Only non-zero sequence numbers reach the XML; for example, 2 with SequenceNumberSpecified
    /// true is written, while 0 is not.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int SequenceNumber {
        get {
            return this.sequenceNumberField;
        }
        set {
            this.sequenceNumberField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SequenceNumberSpecified {
        get {
            return this.sequenceNumberFieldSpecified;
        }
        set {
            this.sequenceNumberFieldSpecified = value;
        }
    }
}

/// <summary>
/// Network settings for the Ethernet choice of commsParameters_t. Addresses are held as plain
/// strings with no format check, and the three ports are ints with no range check. ModbusTcpMode
/// and DataConfiguration have no default and depend only on their Specified flags.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class ethernetParameters_t {
    
    /// <summary>
    /// A string could use null to show absence, but this type still pairs each string with a
    /// Specified flag. A string is therefore written only when its flag is true and it differs from
    /// its default.
    /// </summary>
    private string iPAddressField;
    private bool iPAddressFieldSpecified;
    
    private string subnetMaskField;
    private bool subnetMaskFieldSpecified;
    
    private string defaultGatewayField;
    private bool defaultGatewayFieldSpecified;
    
    private int mPLinkPortField;
    private bool mPLinkPortFieldSpecified;
    
    private int tokenLinkPortField;
    private bool tokenLinkPortFieldSpecified;
    
    private int modbusTcpPortField;
    private bool modbusTcpPortFieldSpecified;
    
    private modbusTcpMode_t modbusTcpModeField;
    private bool modbusTcpModeFieldSpecified;
    
    private dataArea_t dataConfigurationField;
    private bool dataConfigurationFieldSpecified;
    
    /// <summary>
    /// Each literal here equals the DefaultValue of its property, so change them together. A value
    /// equal to the attribute is omitted on write and rebuilt from this constructor on read. For
    /// example, reading an Ethernet element that contains only IPAddress keeps the other two
    /// addresses and all three ports at these values.
    /// </summary>
    public ethernetParameters_t() {
        this.iPAddressField = "192.168.0.250";
        this.subnetMaskField = "255.255.255.0";
        this.defaultGatewayField = "192.168.0.225";
        this.mPLinkPortField = 23;
        this.tokenLinkPortField = 3240;
        this.modbusTcpPortField = 502;
    }
    
    /// <summary>
    /// Because IPAddress has a default, writing an address equal to that default produces no
    /// element, even with IPAddressSpecified true.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute("192.168.0.250")]
    public string IPAddress {
        get {
            return this.iPAddressField;
        }
        set {
            this.iPAddressField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool IPAddressSpecified {
        get {
            return this.iPAddressFieldSpecified;
        }
        set {
            this.iPAddressFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute("255.255.255.0")]
    public string SubnetMask {
        get {
            return this.subnetMaskField;
        }
        set {
            this.subnetMaskField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SubnetMaskSpecified {
        get {
            return this.subnetMaskFieldSpecified;
        }
        set {
            this.subnetMaskFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute("192.168.0.225")]
    public string DefaultGateway {
        get {
            return this.defaultGatewayField;
        }
        set {
            this.defaultGatewayField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DefaultGatewaySpecified {
        get {
            return this.defaultGatewayFieldSpecified;
        }
        set {
            this.defaultGatewayFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// Port defaults follow the same pattern: 23, 3240 and 502 are each omitted on write while
    /// unchanged.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(23)]
    public int MPLinkPort {
        get {
            return this.mPLinkPortField;
        }
        set {
            this.mPLinkPortField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MPLinkPortSpecified {
        get {
            return this.mPLinkPortFieldSpecified;
        }
        set {
            this.mPLinkPortFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(3240)]
    public int TokenLinkPort {
        get {
            return this.tokenLinkPortField;
        }
        set {
            this.tokenLinkPortField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool TokenLinkPortSpecified {
        get {
            return this.tokenLinkPortFieldSpecified;
        }
        set {
            this.tokenLinkPortFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// 502 is the registered Modbus TCP port, so the default uses the standard port unless the XML
    /// overrides it.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(502)]
    public int ModbusTcpPort {
        get {
            return this.modbusTcpPortField;
        }
        set {
            this.modbusTcpPortField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ModbusTcpPortSpecified {
        get {
            return this.modbusTcpPortFieldSpecified;
        }
        set {
            this.modbusTcpPortFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// ModbusTcpMode has no constructor value or DefaultValue, so an absent element leaves the enum
    /// at its zero value with ModbusTcpModeSpecified false.
    /// </summary>
    public modbusTcpMode_t ModbusTcpMode {
        get {
            return this.modbusTcpModeField;
        }
        set {
            this.modbusTcpModeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ModbusTcpModeSpecified {
        get {
            return this.modbusTcpModeFieldSpecified;
        }
        set {
            this.modbusTcpModeFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// DataConfiguration is a dataArea_t written only when DataConfigurationSpecified is true.
    /// Nothing here ties it to ModbusTcpMode or to the port numbers.
    /// </summary>
    public dataArea_t DataConfiguration {
        get {
            return this.dataConfigurationField;
        }
        set {
            this.dataConfigurationField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DataConfigurationSpecified {
        get {
            return this.dataConfigurationFieldSpecified;
        }
        set {
            this.dataConfigurationFieldSpecified = value;
        }
    }
}

/// <summary>
/// Serial line settings for the Serial choice of commsParameters_t. Only DataBits has a default.
/// Every other member is written according to its Specified flag alone, and when absent on read it
/// keeps the zero or null value of its type.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class serialParameters_t {
    
    private serialBaudeRate_t speedField;
    private bool speedFieldSpecified;
    
    private serialDataBits_t dataBitsField;
    private bool dataBitsFieldSpecified;
    
    private serialParity_t parityField;
    private bool parityFieldSpecified;
    
    private serialStopBits_t stopBitsField;
    private bool stopBitsFieldSpecified;
    
    private int portNumberField;
    private bool portNumberFieldSpecified;
    
    private serialPortMode_t operatingModeField;
    private bool operatingModeFieldSpecified;
    
    private serialPortMode_t[] allowedPortModesField;
    private bool allowedPortModesFieldSpecified;
    
    private dataArea_t modbusTargetField;
    private bool modbusTargetFieldSpecified;
    
    private int timeout_msField;
    private bool timeout_msFieldSpecified;
    
    private serialLine_t lineTypeField;
    private bool lineTypeFieldSpecified;
    
    /// <summary>
    /// Only DataBits gets a starting value here. Speed, Parity, StopBits, OperatingMode and
    /// LineType keep their enums' zero values until they are set or read.
    /// </summary>
    public serialParameters_t() {
        this.dataBitsField = serialDataBits_t._8;
    }
    
    /// <summary>
    /// Speed has no DefaultValue, so any speed, including the enum's zero member, is written once
    /// SpeedSpecified is true.
    /// </summary>
    public serialBaudeRate_t Speed {
        get {
            return this.speedField;
        }
        set {
            this.speedField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SpeedSpecified {
        get {
            return this.speedFieldSpecified;
        }
        set {
            this.speedFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// The enum member used as the default must match the constructor assignment exactly, or an _8
    /// value would be written and then read back differently.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(serialDataBits_t._8)]
    public serialDataBits_t DataBits {
        get {
            return this.dataBitsField;
        }
        set {
            this.dataBitsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DataBitsSpecified {
        get {
            return this.dataBitsFieldSpecified;
        }
        set {
            this.dataBitsFieldSpecified = value;
        }
    }
    
    public serialParity_t Parity {
        get {
            return this.parityField;
        }
        set {
            this.parityField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ParitySpecified {
        get {
            return this.parityFieldSpecified;
        }
        set {
            this.parityFieldSpecified = value;
        }
    }
    
    public serialStopBits_t StopBits {
        get {
            return this.stopBitsField;
        }
        set {
            this.stopBitsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool StopBitsSpecified {
        get {
            return this.stopBitsFieldSpecified;
        }
        set {
            this.stopBitsFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// PortNumber is a plain int with no range check, and no default, so 0 with its flag set is
    /// written.
    /// </summary>
    public int PortNumber {
        get {
            return this.portNumberField;
        }
        set {
            this.portNumberField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PortNumberSpecified {
        get {
            return this.portNumberFieldSpecified;
        }
        set {
            this.portNumberFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// OperatingMode is not checked against AllowedPortModes; code that sets one must keep the
    /// other consistent itself.
    /// </summary>
    public serialPortMode_t OperatingMode {
        get {
            return this.operatingModeField;
        }
        set {
            this.operatingModeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool OperatingModeSpecified {
        get {
            return this.operatingModeFieldSpecified;
        }
        set {
            this.operatingModeFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// Serialised as an AllowedPortModes wrapper element with one SerialPortMode child per entry.
    /// On read, the whole array is replaced by the entries found.
    /// </summary>
    [System.Xml.Serialization.XmlArrayItemAttribute("SerialPortMode", IsNullable=false)]
    public serialPortMode_t[] AllowedPortModes {
        get {
            return this.allowedPortModesField;
        }
        set {
            this.allowedPortModesField = value;
        }
    }
    
    /// <summary>
    /// This flag controls the whole wrapper element. An array whose flag is false is not written at
    /// all, whatever it contains.
    /// </summary>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool AllowedPortModesSpecified {
        get {
            return this.allowedPortModesFieldSpecified;
        }
        set {
            this.allowedPortModesFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// ModbusTarget uses the same dataArea_t type as ethernetParameters_t.DataConfiguration and is
    /// written only when ModbusTargetSpecified is true.
    /// </summary>
    public dataArea_t ModbusTarget {
        get {
            return this.modbusTargetField;
        }
        set {
            this.modbusTargetField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ModbusTargetSpecified {
        get {
            return this.modbusTargetFieldSpecified;
        }
        set {
            this.modbusTargetFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// Timeout_ms has no default, so an absent element reads as 0 with the flag false. The unit in
    /// the name is the only statement of scale in this type.
    /// </summary>
    public int Timeout_ms {
        get {
            return this.timeout_msField;
        }
        set {
            this.timeout_msField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool Timeout_msSpecified {
        get {
            return this.timeout_msFieldSpecified;
        }
        set {
            this.timeout_msFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// LineType is a serialLine_t enum written only through its flag, with no default to suppress
    /// any value.
    /// </summary>
    public serialLine_t LineType {
        get {
            return this.lineTypeField;
        }
        set {
            this.lineTypeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LineTypeSpecified {
        get {
            return this.lineTypeFieldSpecified;
        }
        set {
            this.lineTypeFieldSpecified = value;
        }
    }
}

/// <summary>
/// Holds one of four link-specific parameter blocks in a single object-typed Item. On read, the XML
/// element name chooses the type; on write, the runtime type of Item chooses the element name.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class commsParameters_t {
    
    /// <summary>
    /// Item has no Specified partner, so null alone marks that no parameter block is present.
    /// </summary>
    private object itemField;
    
    /// <summary>
    /// For example, an element named Serial inside DefaultParameters is read into a new
    /// serialParameters_t, and writing that object back produces a Serial element again. Assigning
    /// any type other than the four listed makes XmlSerializer throw on write. A null Item writes
    /// no child element.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("Ethernet", typeof(ethernetParameters_t))]
    [System.Xml.Serialization.XmlElementAttribute("PCI", typeof(pciParameters_t))]
    [System.Xml.Serialization.XmlElementAttribute("Serial", typeof(serialParameters_t))]
    [System.Xml.Serialization.XmlElementAttribute("USB", typeof(usbParameters_t))]
    public object Item {
        get {
            return this.itemField;
        }
        set {
            this.itemField = value;
        }
    }
}

/// <summary>
/// Describes one communications interface: its name, link type, support flag, slot and optional
/// default parameter block. Arrays of it appear as SysLoadInterfaces in systemSoftwareConfig_t and
/// as BuiltInInterfaces in communicationsConfig_t, with each entry written as an Interface element.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class commsInterface_t {
    
    private string nameField;
    private bool nameFieldSpecified;
    
    private commsLink_t typeField;
    private bool typeFieldSpecified;
    
    private bool supportedField;
    private bool supportedFieldSpecified;
    
    private int commsSlotField;
    private bool commsSlotFieldSpecified;
    
    private commsParameters_t defaultParametersField;
    private bool defaultParametersFieldSpecified;
    
    /// <summary>
    /// Supported starts true and CommsSlot starts at -1, matching their DefaultValue attributes. An
    /// interface entry that omits them is read as supported with slot -1, and those values are not
    /// written back out.
    /// </summary>
    public commsInterface_t() {
        this.supportedField = true;
        this.commsSlotField = -1;
    }
    
    /// <summary>
    /// Name has no default, so an entry read without a Name element has a null Name and
    /// NameSpecified false.
    /// </summary>
    [ParameterRepository.KeyAttribute()]
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool NameSpecified {
        get {
            return this.nameFieldSpecified;
        }
        set {
            this.nameFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// Type and the element chosen inside DefaultParameters are independent members. Code that
    /// changes one must keep the other consistent itself.
    /// </summary>
    public commsLink_t Type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool TypeSpecified {
        get {
            return this.typeFieldSpecified;
        }
        set {
            this.typeFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// A false Supported is written only when SupportedSpecified is true; a true value is always
    /// dropped as the default.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool Supported {
        get {
            return this.supportedField;
        }
        set {
            this.supportedField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SupportedSpecified {
        get {
            return this.supportedFieldSpecified;
        }
        set {
            this.supportedFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// CommsSlot is written only when it differs from -1 and its flag is set; for example, slot 2
    /// appears in the XML, while slot -1 does not.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(-1)]
    public int CommsSlot {
        get {
            return this.commsSlotField;
        }
        set {
            this.commsSlotField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CommsSlotSpecified {
        get {
            return this.commsSlotFieldSpecified;
        }
        set {
            this.commsSlotFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// DefaultParameters is a reference written only when DefaultParametersSpecified is true. If
    /// that flag is set while the reference is null, no element is produced.
    /// </summary>
    public commsParameters_t DefaultParameters {
        get {
            return this.defaultParametersField;
        }
        set {
            this.defaultParametersField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DefaultParametersSpecified {
        get {
            return this.defaultParametersFieldSpecified;
        }
        set {
            this.defaultParametersFieldSpecified = value;
        }
    }
}

/// <summary>
/// Groups the settings used for system loading: permitted interfaces, file naming, a servo-period
/// restriction, a minimum version and optional FTP details. The constructor and the DefaultValue
/// attributes agree for the cancel flag, the servo period and the version.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class systemSoftwareConfig_t {
    
    private bool allowCancelDuringLoadSystemField;
    private bool allowCancelDuringLoadSystemFieldSpecified;
    
    private commsInterface_t[] sysLoadInterfacesField;
    private bool sysLoadInterfacesFieldSpecified;
    
    private string systemFileExtensionField;
    private bool systemFileExtensionFieldSpecified;
    
    private string systemFilePrefixField;
    private bool systemFilePrefixFieldSpecified;
    
    private string altSystemFilePrefixesField;
    private bool altSystemFilePrefixesFieldSpecified;
    
    private servoPeriodRestriction_t downloadAtServoPeriodField;
    private bool downloadAtServoPeriodFieldSpecified;
    
    private double minimumSupportedVersionField;
    private bool minimumSupportedVersionFieldSpecified;
    
    private bool useFtpField;
    private bool useFtpFieldSpecified;
    
    private string ftpUserField;
    private bool ftpUserFieldSpecified;
    
    private string ftpPasswordField;
    private bool ftpPasswordFieldSpecified;
    
    private string ftpDirectoryField;
    private bool ftpDirectoryFieldSpecified;
    
    /// <summary>
    /// AllowCancelDuringLoadSystem starts true, DownloadAtServoPeriod starts at All, and
    /// MinimumSupportedVersion starts at the same double literal as its attribute. Each is omitted
    /// on write while it equals that default. UseFtp starts false through the language default,
    /// which also matches its attribute.
    /// </summary>
    public systemSoftwareConfig_t() {
        this.allowCancelDuringLoadSystemField = true;
        this.downloadAtServoPeriodField = servoPeriodRestriction_t.All;
        this.minimumSupportedVersionField = 2.0177D;
    }
    
    /// <summary>
    /// Only an explicit false with its flag set is written for AllowCancelDuringLoadSystem; a true
    /// value is treated as the default.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool AllowCancelDuringLoadSystem {
        get {
            return this.allowCancelDuringLoadSystemField;
        }
        set {
            this.allowCancelDuringLoadSystemField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool AllowCancelDuringLoadSystemSpecified {
        get {
            return this.allowCancelDuringLoadSystemFieldSpecified;
        }
        set {
            this.allowCancelDuringLoadSystemFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// Each entry becomes an Interface element under a SysLoadInterfaces wrapper. The list is
    /// written only when SysLoadInterfacesSpecified is true.
    /// </summary>
    [System.Xml.Serialization.XmlArrayItemAttribute("Interface", IsNullable=false)]
    public commsInterface_t[] SysLoadInterfaces {
        get {
            return this.sysLoadInterfacesField;
        }
        set {
            this.sysLoadInterfacesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SysLoadInterfacesSpecified {
        get {
            return this.sysLoadInterfacesFieldSpecified;
        }
        set {
            this.sysLoadInterfacesFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// SystemFileExtension and SystemFilePrefix have no defaults, so they read as null when absent
    /// and are written whenever their flags are set.
    /// </summary>
    public string SystemFileExtension {
        get {
            return this.systemFileExtensionField;
        }
        set {
            this.systemFileExtensionField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SystemFileExtensionSpecified {
        get {
            return this.systemFileExtensionFieldSpecified;
        }
        set {
            this.systemFileExtensionFieldSpecified = value;
        }
    }
    
    public string SystemFilePrefix {
        get {
            return this.systemFilePrefixField;
        }
        set {
            this.systemFilePrefixField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SystemFilePrefixSpecified {
        get {
            return this.systemFilePrefixFieldSpecified;
        }
        set {
            this.systemFilePrefixFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// AltSystemFilePrefixes holds one string despite its plural name, and this type does no
    /// splitting of it.
    /// </summary>
    public string AltSystemFilePrefixes {
        get {
            return this.altSystemFilePrefixesField;
        }
        set {
            this.altSystemFilePrefixesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool AltSystemFilePrefixesSpecified {
        get {
            return this.altSystemFilePrefixesFieldSpecified;
        }
        set {
            this.altSystemFilePrefixesFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// The All member is the default, so only a more restrictive servo-period choice appears in the
    /// XML.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(servoPeriodRestriction_t.All)]
    public servoPeriodRestriction_t DownloadAtServoPeriod {
        get {
            return this.downloadAtServoPeriodField;
        }
        set {
            this.downloadAtServoPeriodField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DownloadAtServoPeriodSpecified {
        get {
            return this.downloadAtServoPeriodFieldSpecified;
        }
        set {
            this.downloadAtServoPeriodFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// The default is compared as a double. Only a value exactly equal to the literal counts as the
    /// default and is omitted; a value that differs even in the last digit is written.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(2.0177D)]
    public double MinimumSupportedVersion {
        get {
            return this.minimumSupportedVersionField;
        }
        set {
            this.minimumSupportedVersionField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MinimumSupportedVersionSpecified {
        get {
            return this.minimumSupportedVersionFieldSpecified;
        }
        set {
            this.minimumSupportedVersionFieldSpecified = value;
        }
    }

    /// <summary>
    /// UseFtp and the three FTP strings are independent members. Nothing here requires the strings
    /// to be set when UseFtp is true.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool UseFtp {
        get {
            return this.useFtpField;
        }
        set {
            this.useFtpField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool UseFtpSpecified {
        get {
            return this.useFtpFieldSpecified;
        }
        set {
            this.useFtpFieldSpecified = value;
        }
    }

    [System.ComponentModel.DefaultValueAttribute("")]
    public string FtpUser {
        get {
            return this.ftpUserField;
        }
        set {
            this.ftpUserField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool FtpUserSpecified {
        get {
            return this.ftpUserFieldSpecified;
        }
        set {
            this.ftpUserFieldSpecified = value;
        }
    }

    [System.ComponentModel.DefaultValueAttribute("")]
    public string FtpPassword {
        get {
            return this.ftpPasswordField;
        }
        set {
            this.ftpPasswordField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool FtpPasswordSpecified {
        get {
            return this.ftpPasswordFieldSpecified;
        }
        set {
            this.ftpPasswordFieldSpecified = value;
        }
    }

    [System.ComponentModel.DefaultValueAttribute("")]
    public string FtpDirectory {
        get {
            return this.ftpDirectoryField;
        }
        set {
            this.ftpDirectoryField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool FtpDirectorySpecified {
        get {
            return this.ftpDirectoryFieldSpecified;
        }
        set {
            this.ftpDirectoryFieldSpecified = value;
        }
    }
}

/// <summary>
/// One optional feature entry identified by Number, with a description, a product code, a
/// visibility flag and, in Dependency, a list of other feature numbers. Lists of it appear as
/// SoftFeature elements in softFeaturesConfig_t.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class softFeature_t {
    
    private int numberField;
    private bool numberFieldSpecified;
    
    private string descriptionField;
    private bool descriptionFieldSpecified;
    
    private string productCodeField;
    private bool productCodeFieldSpecified;
    
    private bool isVisibleField;
    private bool isVisibleFieldSpecified;
    
    /// <summary>
    /// Dependency has no Specified partner. A null array writes nothing, and an absent list reads
    /// back as null rather than as an empty array.
    /// </summary>
    private int[] dependencyField;
    
    /// <summary>
    /// IsVisible starts true but has no DefaultValue. With IsVisibleSpecified true it is written
    /// whether true or false, and an entry read without IsVisible stays visible.
    /// </summary>
    public softFeature_t() {
        this.isVisibleField = true;
    }
    
    /// <summary>
    /// Number has no default, so a feature read without a Number element reports 0 with
    /// NumberSpecified false.
    /// </summary>
    [ParameterRepository.KeyAttribute()]
    public int Number {
        get {
            return this.numberField;
        }
        set {
            this.numberField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool NumberSpecified {
        get {
            return this.numberFieldSpecified;
        }
        set {
            this.numberFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// Description and ProductCode are free strings with no defaults and no format rules in this
    /// type.
    /// </summary>
    public string Description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DescriptionSpecified {
        get {
            return this.descriptionFieldSpecified;
        }
        set {
            this.descriptionFieldSpecified = value;
        }
    }
    
    public string ProductCode {
        get {
            return this.productCodeField;
        }
        set {
            this.productCodeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ProductCodeSpecified {
        get {
            return this.productCodeFieldSpecified;
        }
        set {
            this.productCodeFieldSpecified = value;
        }
    }
    
    public bool IsVisible {
        get {
            return this.isVisibleField;
        }
        set {
            this.isVisibleField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool IsVisibleSpecified {
        get {
            return this.isVisibleFieldSpecified;
        }
        set {
            this.isVisibleFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// There is no wrapper element, so each number is a separate Dependency element directly inside
    /// the feature. For example, dependencies 3 and 7 are written as two sibling Dependency
    /// elements holding 3 and 7, and reading them yields a two-entry array.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("Dependency")]
    public int[] Dependency {
        get {
            return this.dependencyField;
        }
        set {
            this.dependencyField = value;
        }
    }
}

/// <summary>
/// Top-level switch and lists for soft features. HasSoftFeatures defaults to false and is omitted
/// while false. NoCodeFeatures lists feature numbers as Number items, and SoftFeatures holds the
/// full feature entries.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class softFeaturesConfig_t {
    
    private bool hasSoftFeaturesField;
    private bool hasSoftFeaturesFieldSpecified;
    
    private int[] noCodeFeaturesField;
    private bool noCodeFeaturesFieldSpecified;
    
    private softFeature_t[] softFeaturesField;
    private bool softFeaturesFieldSpecified;
    
    public softFeaturesConfig_t() {
        this.hasSoftFeaturesField = false;
    }
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool HasSoftFeatures {
        get {
            return this.hasSoftFeaturesField;
        }
        set {
            this.hasSoftFeaturesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool HasSoftFeaturesSpecified {
        get {
            return this.hasSoftFeaturesFieldSpecified;
        }
        set {
            this.hasSoftFeaturesFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// NoCodeFeatures is a wrapped list: each int becomes a Number element inside NoCodeFeatures.
    /// Nothing checks that these numbers match a SoftFeature entry.
    /// </summary>
    [System.Xml.Serialization.XmlArrayItemAttribute("Number", IsNullable=false)]
    public int[] NoCodeFeatures {
        get {
            return this.noCodeFeaturesField;
        }
        set {
            this.noCodeFeaturesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool NoCodeFeaturesSpecified {
        get {
            return this.noCodeFeaturesFieldSpecified;
        }
        set {
            this.noCodeFeaturesFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// Each softFeature_t becomes a SoftFeature element under the SoftFeatures wrapper. The list is
    /// written whatever HasSoftFeatures holds, as long as SoftFeaturesSpecified is true.
    /// </summary>
    [System.Xml.Serialization.XmlArrayItemAttribute("SoftFeature", IsNullable=false)]
    public softFeature_t[] SoftFeatures {
        get {
            return this.softFeaturesField;
        }
        set {
            this.softFeaturesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SoftFeaturesSpecified {
        get {
            return this.softFeaturesFieldSpecified;
        }
        set {
            this.softFeaturesFieldSpecified = value;
        }
    }
}

/// <summary>
/// Unsigned axis limits and three capability flags. No member has a default or a constructor value,
/// so every member is written according to its Specified flag alone, and an absent element reads as
/// 0 or false.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class fecInfo_t {
    
    /// <summary>
    /// Using uint rules out negative counts at the type level. XML text with a minus sign fails to
    /// parse into these members on read.
    /// </summary>
    private uint maxOnboardServoAxesField;
    private bool maxOnboardServoAxesFieldSpecified;
    
    private uint maxOnboardStepperAxesField;
    private bool maxOnboardStepperAxesFieldSpecified;
    
    private uint maxRemoteAxesField;
    private bool maxRemoteAxesFieldSpecified;
    
    private uint maxAnalogeAxesField;
    private bool maxAnalogeAxesFieldSpecified;
    
    private bool hasIECField;
    private bool hasIECFieldSpecified;
    
    private bool hasKinematicsField;
    private bool hasKinematicsFieldSpecified;
    
    private bool hasRoboticsField;
    private bool hasRoboticsFieldSpecified;
    
    /// <summary>
    /// The empty constructor leaves every field at its language default of 0 or false.
    /// </summary>
    public fecInfo_t() {
    }
    
    public uint MaxOnboardServoAxes {
        get {
            return this.maxOnboardServoAxesField;
        }
        set {
            this.maxOnboardServoAxesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxOnboardServoAxesSpecified {
        get {
            return this.maxOnboardServoAxesFieldSpecified;
        }
        set {
            this.maxOnboardServoAxesFieldSpecified = value;
        }
    }
    
    public uint MaxOnboardStepperAxes {
        get {
            return this.maxOnboardStepperAxesField;
        }
        set {
            this.maxOnboardStepperAxesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxOnboardStepperAxesSpecified {
        get {
            return this.maxOnboardStepperAxesFieldSpecified;
        }
        set {
            this.maxOnboardStepperAxesFieldSpecified = value;
        }
    }
    
    public uint MaxRemoteAxes {
        get {
            return this.maxRemoteAxesField;
        }
        set {
            this.maxRemoteAxesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxRemoteAxesSpecified {
        get {
            return this.maxRemoteAxesFieldSpecified;
        }
        set {
            this.maxRemoteAxesFieldSpecified = value;
        }
    }
    
    public uint MaxAnalogeAxes {
        get {
            return this.maxAnalogeAxesField;
        }
        set {
            this.maxAnalogeAxesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxAnalogeAxesSpecified {
        get {
            return this.maxAnalogeAxesFieldSpecified;
        }
        set {
            this.maxAnalogeAxesFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// HasIEC, HasKinematics and HasRobotics have no default, so an explicit false with its flag
    /// set is still written.
    /// </summary>
    public bool HasIEC {
        get {
            return this.hasIECField;
        }
        set {
            this.hasIECField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool HasIECSpecified {
        get {
            return this.hasIECFieldSpecified;
        }
        set {
            this.hasIECFieldSpecified = value;
        }
    }
    
    public bool HasKinematics {
        get {
            return this.hasKinematicsField;
        }
        set {
            this.hasKinematicsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool HasKinematicsSpecified {
        get {
            return this.hasKinematicsFieldSpecified;
        }
        set {
            this.hasKinematicsFieldSpecified = value;
        }
    }
    
    public bool HasRobotics {
        get {
            return this.hasRoboticsField;
        }
        set {
            this.hasRoboticsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool HasRoboticsSpecified {
        get {
            return this.hasRoboticsFieldSpecified;
        }
        set {
            this.hasRoboticsFieldSpecified = value;
        }
    }
}

/// <summary>
/// Memory capacities and capabilities. Every member has a constructor value that matches its
/// DefaultValue, so a file needs to list only the values that differ from these defaults.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class memoryConfig_t {
    
    private bool hasBB_RAMField;
    private bool hasBB_RAMFieldSpecified;
    
    private bool supportsSDMemoryCardField;
    private bool supportsSDMemoryCardFieldSpecified;
    
    private int maxVRsField;
    private bool maxVRsFieldSpecified;
    
    private uint maxTableEntriesField;
    private bool maxTableEntriesFieldSpecified;
    
    private bool hasAutoEPROMField;
    private bool hasAutoEPROMFieldSpecified;
    
    private int maxGTAsField;
    private bool maxGTAsFieldSpecified;
    
    /// <summary>
    /// For example, reading a memory element that lists only MaxVRs of 2048 yields HasBB_RAM true,
    /// MaxVRs 2048, MaxTableEntries 16000 and MaxGTAs 1000, with only MaxVRsSpecified set.
    /// </summary>
    public memoryConfig_t() {
        this.hasBB_RAMField = true;
        this.supportsSDMemoryCardField = false;
        this.maxVRsField = 1024;
        this.maxTableEntriesField = 16000;
        this.hasAutoEPROMField = false;
        this.maxGTAsField = 1000;
    }
    
    /// <summary>
    /// HasBB_RAM is the one flag here that defaults to true, so only a false value with its flag
    /// set is written.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool HasBB_RAM {
        get {
            return this.hasBB_RAMField;
        }
        set {
            this.hasBB_RAMField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool HasBB_RAMSpecified {
        get {
            return this.hasBB_RAMFieldSpecified;
        }
        set {
            this.hasBB_RAMFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool SupportsSDMemoryCard {
        get {
            return this.supportsSDMemoryCardField;
        }
        set {
            this.supportsSDMemoryCardField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SupportsSDMemoryCardSpecified {
        get {
            return this.supportsSDMemoryCardFieldSpecified;
        }
        set {
            this.supportsSDMemoryCardFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// MaxVRs is an int with no range check; a value of 1024 is dropped on write as the default.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(1024)]
    public int MaxVRs {
        get {
            return this.maxVRsField;
        }
        set {
            this.maxVRsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxVRsSpecified {
        get {
            return this.maxVRsFieldSpecified;
        }
        set {
            this.maxVRsFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// The type-and-string form builds the default as a uint of 16000, which matches the property's
    /// type.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(typeof(uint), "16000")]
    public uint MaxTableEntries {
        get {
            return this.maxTableEntriesField;
        }
        set {
            this.maxTableEntriesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxTableEntriesSpecified {
        get {
            return this.maxTableEntriesFieldSpecified;
        }
        set {
            this.maxTableEntriesFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// HasAutoEPROM and SupportsSDMemoryCard both default to false and appear in the XML only when
    /// true.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool HasAutoEPROM {
        get {
            return this.hasAutoEPROMField;
        }
        set {
            this.hasAutoEPROMField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool HasAutoEPROMSpecified {
        get {
            return this.hasAutoEPROMFieldSpecified;
        }
        set {
            this.hasAutoEPROMFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// MaxGTAs here and MaxGTAs in robotConfig_t both default to 1000, but they are separate
    /// members and nothing links the two values.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(1000)]
    public int MaxGTAs {
        get {
            return this.maxGTAsField;
        }
        set {
            this.maxGTAsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxGTAsSpecified {
        get {
            return this.maxGTAsFieldSpecified;
        }
        set {
            this.maxGTAsFieldSpecified = value;
        }
    }
}

/// <summary>
/// I/O capabilities: a CANopen flag that defaults to true, plus nested analogue and digital blocks,
/// each optional through its Specified flag. The nested classes are declared inside this type, so
/// outside code refers to them as ioConfig_t.Analogue_t and ioConfig_t.Digital_t.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class ioConfig_t {
    
    private bool supportsCANopenIOField;
    private bool supportsCANopenIOFieldSpecified;
    
    private Analogue_t analogueField;
    private bool analogueFieldSpecified;
    
    private Digital_t digitalField;
    private bool digitalFieldSpecified;
    
    public ioConfig_t() {
        this.supportsCANopenIOField = true;
    }
    
    /// <summary>
    /// SupportsCANopenIO is written only as an explicit false, because true matches both the
    /// constructor and the attribute.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool SupportsCANopenIO {
        get {
            return this.supportsCANopenIOField;
        }
        set {
            this.supportsCANopenIOField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SupportsCANopenIOSpecified {
        get {
            return this.supportsCANopenIOFieldSpecified;
        }
        set {
            this.supportsCANopenIOFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// Analogue and Digital start null. An ioConfig_t created in code has no channel blocks until
    /// they are assigned, and reading fills them only when the elements are present.
    /// </summary>
    public Analogue_t Analogue {
        get {
            return this.analogueField;
        }
        set {
            this.analogueField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool AnalogueSpecified {
        get {
            return this.analogueFieldSpecified;
        }
        set {
            this.analogueFieldSpecified = value;
        }
    }
    
    public Digital_t Digital {
        get {
            return this.digitalField;
        }
        set {
            this.digitalField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DigitalSpecified {
        get {
            return this.digitalFieldSpecified;
        }
        set {
            this.digitalFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// AnonymousType marks the schema type as defined inline in its element rather than as a named
    /// type, so the class name does not appear in the XML.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="belladex:controllers:commonData")]
    public class Analogue_t {
        
        private int totalChannelsField;
        private bool totalChannelsFieldSpecified;
        
        private int builtInInputsField;
        private bool builtInInputsFieldSpecified;
        
        private int builtInOutputsField;
        private bool builtInOutputsFieldSpecified;
        
        /// <summary>
        /// All four type members use the analogueInput_t enum, including the two output types.
        /// </summary>
        private analogueInput_t builtInInputTypeField;
        private bool builtInInputTypeFieldSpecified;
        
        private analogueInput_t builtInOutputTypeField;
        private bool builtInOutputTypeFieldSpecified;
        
        private analogueInput_t externalInputTypeField;
        private bool externalInputTypeFieldSpecified;
        
        private analogueInput_t externalOutputTypeField;
        private bool externalOutputTypeFieldSpecified;
        
        /// <summary>
        /// Starts with 36 total channels, no built-in inputs or outputs, and every input and output
        /// type at None. All of these match the attributes, so a default block writes no child
        /// elements.
        /// </summary>
        public Analogue_t() {
            this.totalChannelsField = 36;
            this.builtInInputsField = 0;
            this.builtInOutputsField = 0;
            this.builtInInputTypeField = analogueInput_t.None;
            this.builtInOutputTypeField = analogueInput_t.None;
            this.externalInputTypeField = analogueInput_t.None;
            this.externalOutputTypeField = analogueInput_t.None;
        }
        
        [System.ComponentModel.DefaultValueAttribute(36)]
        public int TotalChannels {
            get {
                return this.totalChannelsField;
            }
            set {
                this.totalChannelsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalChannelsSpecified {
            get {
                return this.totalChannelsFieldSpecified;
            }
            set {
                this.totalChannelsFieldSpecified = value;
            }
        }
        
        /// <summary>
        /// BuiltInInputs and BuiltInOutputs are not checked against TotalChannels. For example, 40
        /// built-in inputs with 36 total channels is accepted as is.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int BuiltInInputs {
            get {
                return this.builtInInputsField;
            }
            set {
                this.builtInInputsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BuiltInInputsSpecified {
            get {
                return this.builtInInputsFieldSpecified;
            }
            set {
                this.builtInInputsFieldSpecified = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int BuiltInOutputs {
            get {
                return this.builtInOutputsField;
            }
            set {
                this.builtInOutputsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BuiltInOutputsSpecified {
            get {
                return this.builtInOutputsFieldSpecified;
            }
            set {
                this.builtInOutputsFieldSpecified = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(analogueInput_t.None)]
        public analogueInput_t BuiltInInputType {
            get {
                return this.builtInInputTypeField;
            }
            set {
                this.builtInInputTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BuiltInInputTypeSpecified {
            get {
                return this.builtInInputTypeFieldSpecified;
            }
            set {
                this.builtInInputTypeFieldSpecified = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(analogueInput_t.None)]
        public analogueInput_t BuiltInOutputType {
            get {
                return this.builtInOutputTypeField;
            }
            set {
                this.builtInOutputTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BuiltInOutputTypeSpecified {
            get {
                return this.builtInOutputTypeFieldSpecified;
            }
            set {
                this.builtInOutputTypeFieldSpecified = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(analogueInput_t.None)]
        public analogueInput_t ExternalInputType {
            get {
                return this.externalInputTypeField;
            }
            set {
                this.externalInputTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExternalInputTypeSpecified {
            get {
                return this.externalInputTypeFieldSpecified;
            }
            set {
                this.externalInputTypeFieldSpecified = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(analogueInput_t.None)]
        public analogueInput_t ExternalOutputType {
            get {
                return this.externalOutputTypeField;
            }
            set {
                this.externalOutputTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExternalOutputTypeSpecified {
            get {
                return this.externalOutputTypeFieldSpecified;
            }
            set {
                this.externalOutputTypeFieldSpecified = value;
            }
        }
    }
    
    /// <summary>
    /// Digital I/O block, also an anonymous schema type nested in ioConfig_t.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="belladex:controllers:commonData")]
    public class Digital_t {

        private int totalChannelsField;
        private bool totalChannelsFieldSpecified;
        
        private int firstExternalChannelField;
        private bool firstExternalChannelFieldSpecified;
        
        private int numBanksToFetchAtOnceField;
        private bool numBanksToFetchAtOnceFieldSpecified;
        
        private digitalIOConfiguration_t configurationField;
        private bool configurationFieldSpecified;
        
        private extraDigitalIOConfiguration_t extraConfigurationField;
        private bool extraConfigurationFieldSpecified;
        
        /// <summary>
        /// Defaults are 1024 total channels, external channels starting at 16, 4 banks per fetch,
        /// Normal configuration and Linked extra configuration. FirstExternalChannel is not checked
        /// against TotalChannels.
        /// </summary>
        public Digital_t() {
            this.totalChannelsField = 1024;
            this.firstExternalChannelField = 16;
            this.numBanksToFetchAtOnceField = 4;
            this.configurationField = digitalIOConfiguration_t.Normal;
            this.extraConfigurationField = extraDigitalIOConfiguration_t.Linked;
        }
        
        [System.ComponentModel.DefaultValueAttribute(1024)]
        public int TotalChannels {
            get {
                return this.totalChannelsField;
            }
            set {
                this.totalChannelsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalChannelsSpecified {
            get {
                return this.totalChannelsFieldSpecified;
            }
            set {
                this.totalChannelsFieldSpecified = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(16)]
        public int FirstExternalChannel {
            get {
                return this.firstExternalChannelField;
            }
            set {
                this.firstExternalChannelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstExternalChannelSpecified {
            get {
                return this.firstExternalChannelFieldSpecified;
            }
            set {
                this.firstExternalChannelFieldSpecified = value;
            }
        }
        
        /// <summary>
        /// NumBanksToFetchAtOnce is a plain int; nothing here rejects 0 or negative values.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(4)]
        public int NumBanksToFetchAtOnce {
            get {
                return this.numBanksToFetchAtOnceField;
            }
            set {
                this.numBanksToFetchAtOnceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumBanksToFetchAtOnceSpecified {
            get {
                return this.numBanksToFetchAtOnceFieldSpecified;
            }
            set {
                this.numBanksToFetchAtOnceFieldSpecified = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(digitalIOConfiguration_t.Normal)]
        public digitalIOConfiguration_t Configuration {
            get {
                return this.configurationField;
            }
            set {
                this.configurationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConfigurationSpecified {
            get {
                return this.configurationFieldSpecified;
            }
            set {
                this.configurationFieldSpecified = value;
            }
        }
        
        /// <summary>
        /// ExtraConfiguration defaults to Linked independently of Configuration, so each enum is
        /// written only when it leaves its own default.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(extraDigitalIOConfiguration_t.Linked)]
        public extraDigitalIOConfiguration_t ExtraConfiguration {
            get {
                return this.extraConfigurationField;
            }
            set {
                this.extraConfigurationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExtraConfigurationSpecified {
            get {
                return this.extraConfigurationFieldSpecified;
            }
            set {
                this.extraConfigurationFieldSpecified = value;
            }
        }
    }
}

/// <summary>
/// Comms bus and slot counts. Defaults are 0 slots, no bus parameter, no external slots, 1 bus and
/// 1 internal slot. With matching DefaultValue attributes, only values that differ from these are
/// written.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class commsbusConfig_t {
    
    private int commsSlotsField;
    private bool commsSlotsFieldSpecified;
    
    private bool hasCommsBusParameterField;
    private bool hasCommsBusParameterFieldSpecified;
    
    private bool hasExternalSlotsField;
    private bool hasExternalSlotsFieldSpecified;
    
    private int commsBussesField;
    private bool commsBussesFieldSpecified;
    
    private int internalCommsSlotsField;
    private bool internalCommsSlotsFieldSpecified;
    
    /// <summary>
    /// CommsSlots starts at 0 while InternalCommsSlots starts at 1, so the two counts are
    /// independent defaults, and no relation between them is enforced here.
    /// </summary>
    public commsbusConfig_t() {
        this.commsSlotsField = 0;
        this.hasCommsBusParameterField = false;
        this.hasExternalSlotsField = false;
        this.commsBussesField = 1;
        this.internalCommsSlotsField = 1;
    }
    
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int CommsSlots {
        get {
            return this.commsSlotsField;
        }
        set {
            this.commsSlotsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CommsSlotsSpecified {
        get {
            return this.commsSlotsFieldSpecified;
        }
        set {
            this.commsSlotsFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool HasCommsBusParameter {
        get {
            return this.hasCommsBusParameterField;
        }
        set {
            this.hasCommsBusParameterField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool HasCommsBusParameterSpecified {
        get {
            return this.hasCommsBusParameterFieldSpecified;
        }
        set {
            this.hasCommsBusParameterFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool HasExternalSlots {
        get {
            return this.hasExternalSlotsField;
        }
        set {
            this.hasExternalSlotsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool HasExternalSlotsSpecified {
        get {
            return this.hasExternalSlotsFieldSpecified;
        }
        set {
            this.hasExternalSlotsFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// CommsBusses defaults to 1, so a controller with one bus writes no CommsBusses element.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(1)]
    public int CommsBusses {
        get {
            return this.commsBussesField;
        }
        set {
            this.commsBussesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CommsBussesSpecified {
        get {
            return this.commsBussesFieldSpecified;
        }
        set {
            this.commsBussesFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(1)]
    public int InternalCommsSlots {
        get {
            return this.internalCommsSlotsField;
        }
        set {
            this.internalCommsSlotsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool InternalCommsSlotsSpecified {
        get {
            return this.internalCommsSlotsFieldSpecified;
        }
        set {
            this.internalCommsSlotsFieldSpecified = value;
        }
    }
}

/// <summary>
/// Program and process limits and language capabilities. MaxPrograms, MaxProcesses and
/// FirstProcessIndex have no DefaultValue and are written whenever their flags are set. The other
/// seven members are omitted while they equal their constructor values.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class programsConfig_t {
    
    private int maxProgramsField;
    private bool maxProgramsFieldSpecified;
    
    private int maxProcessesField;
    private bool maxProcessesFieldSpecified;
    
    private int firstProcessIndexField;
    private bool firstProcessIndexFieldSpecified;
    
    private bool supportsGCodesField;
    private bool supportsGCodesFieldSpecified;
    
    private bool supportsIEC_61131Field;
    private bool supportsIEC_61131FieldSpecified;
    
    private bool canFastLoadProjectField;
    private bool canFastLoadProjectFieldSpecified;
    
    private bool canEditWhenProgramsRunningField;
    private bool canEditWhenProgramsRunningFieldSpecified;
    
    private int maxProgramNameLengthField;
    private bool maxProgramNameLengthFieldSpecified;
    
    private int maxVariableNameLengthField;
    private bool maxVariableNameLengthFieldSpecified;
    
    private int maxCharsPerLineField;
    private bool maxCharsPerLineFieldSpecified;
    
    /// <summary>
    /// FirstProcessIndex starts at 0 like the other zero fields. Because it has no attribute, a 0
    /// with FirstProcessIndexSpecified true is still written. By contrast, MaxProgramNameLength is
    /// dropped when it equals 32.
    /// </summary>
    public programsConfig_t() {
        this.firstProcessIndexField = 0;
        this.supportsGCodesField = false;
        this.supportsIEC_61131Field = false;
        this.canFastLoadProjectField = true;
        this.canEditWhenProgramsRunningField = false;
        this.maxProgramNameLengthField = 32;
        this.maxVariableNameLengthField = 32;
        this.maxCharsPerLineField = 120;
    }
    
    /// <summary>
    /// MaxPrograms and MaxProcesses start at 0 and have no range check; an absent element gives 0
    /// with the flag false.
    /// </summary>
    public int MaxPrograms {
        get {
            return this.maxProgramsField;
        }
        set {
            this.maxProgramsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxProgramsSpecified {
        get {
            return this.maxProgramsFieldSpecified;
        }
        set {
            this.maxProgramsFieldSpecified = value;
        }
    }
    
    public int MaxProcesses {
        get {
            return this.maxProcessesField;
        }
        set {
            this.maxProcessesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxProcessesSpecified {
        get {
            return this.maxProcessesFieldSpecified;
        }
        set {
            this.maxProcessesFieldSpecified = value;
        }
    }
    
    public int FirstProcessIndex {
        get {
            return this.firstProcessIndexField;
        }
        set {
            this.firstProcessIndexField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool FirstProcessIndexSpecified {
        get {
            return this.firstProcessIndexFieldSpecified;
        }
        set {
            this.firstProcessIndexFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool SupportsGCodes {
        get {
            return this.supportsGCodesField;
        }
        set {
            this.supportsGCodesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SupportsGCodesSpecified {
        get {
            return this.supportsGCodesFieldSpecified;
        }
        set {
            this.supportsGCodesFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool SupportsIEC_61131 {
        get {
            return this.supportsIEC_61131Field;
        }
        set {
            this.supportsIEC_61131Field = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SupportsIEC_61131Specified {
        get {
            return this.supportsIEC_61131FieldSpecified;
        }
        set {
            this.supportsIEC_61131FieldSpecified = value;
        }
    }
    
    /// <summary>
    /// CanFastLoadProject is the one capability here that defaults to true, so only an explicit
    /// false is written.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool CanFastLoadProject {
        get {
            return this.canFastLoadProjectField;
        }
        set {
            this.canFastLoadProjectField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CanFastLoadProjectSpecified {
        get {
            return this.canFastLoadProjectFieldSpecified;
        }
        set {
            this.canFastLoadProjectFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool CanEditWhenProgramsRunning {
        get {
            return this.canEditWhenProgramsRunningField;
        }
        set {
            this.canEditWhenProgramsRunningField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CanEditWhenProgramsRunningSpecified {
        get {
            return this.canEditWhenProgramsRunningFieldSpecified;
        }
        set {
            this.canEditWhenProgramsRunningFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// The length limits are counts of characters held as ints, and nothing here checks that they
    /// are positive.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(32)]
    public int MaxProgramNameLength {
        get {
            return this.maxProgramNameLengthField;
        }
        set {
            this.maxProgramNameLengthField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxProgramNameLengthSpecified {
        get {
            return this.maxProgramNameLengthFieldSpecified;
        }
        set {
            this.maxProgramNameLengthFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(32)]
    public int MaxVariableNameLength {
        get {
            return this.maxVariableNameLengthField;
        }
        set {
            this.maxVariableNameLengthField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxVariableNameLengthSpecified {
        get {
            return this.maxVariableNameLengthFieldSpecified;
        }
        set {
            this.maxVariableNameLengthFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(120)]
    public int MaxCharsPerLine {
        get {
            return this.maxCharsPerLineField;
        }
        set {
            this.maxCharsPerLineField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxCharsPerLineSpecified {
        get {
            return this.maxCharsPerLineFieldSpecified;
        }
        set {
            this.maxCharsPerLineFieldSpecified = value;
        }
    }
}

/// <summary>
/// Lists the built-in interfaces as Interface elements under a BuiltInInterfaces wrapper, and holds
/// one Ethernet TCP acknowledgement timeout. There is no constructor, so the array starts null and
/// the timeout starts at 0. Neither member has a default attribute.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class communicationsConfig_t {
    
    private commsInterface_t[] builtInInterfacesField;
    private bool builtInInterfacesFieldSpecified;
    
    private int ethernetTCP_ACKTimeout_msField;
    private bool ethernetTCP_ACKTimeout_msFieldSpecified;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("Interface", IsNullable=false)]
    public commsInterface_t[] BuiltInInterfaces {
        get {
            return this.builtInInterfacesField;
        }
        set {
            this.builtInInterfacesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool BuiltInInterfacesSpecified {
        get {
            return this.builtInInterfacesFieldSpecified;
        }
        set {
            this.builtInInterfacesFieldSpecified = value;
        }
    }
    
    /// <summary>
    /// The timeout is written whenever its flag is set, including a value of 0.
    /// </summary>
    public int EthernetTCP_ACKTimeout_ms {
        get {
            return this.ethernetTCP_ACKTimeout_msField;
        }
        set {
            this.ethernetTCP_ACKTimeout_msField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool EthernetTCP_ACKTimeout_msSpecified {
        get {
            return this.ethernetTCP_ACKTimeout_msFieldSpecified;
        }
        set {
            this.ethernetTCP_ACKTimeout_msFieldSpecified = value;
        }
    }
}

/// <summary>
/// Robot-related limits with public constants for their defaults. The constructor uses
/// DefaultMaxGTAs by name but the other five by literal, and the DefaultValue attributes also use
/// literals.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
public class robotConfig_t {
    
    private int maxRobotsField;
    private bool maxRobotsFieldSpecified;
    
    private int maxRobotFramesField;
    private bool maxRobotFramesFieldSpecified;
    
    private int maxObjectFramesField;
    private bool maxObjectFramesFieldSpecified;
    
    private int maxCollisionObjectsField;
    private bool maxCollisionObjectsFieldSpecified;
    
    private int maxToolsField;
    private bool maxToolsFieldSpecified;
    
    private int maxGTAsField;
    private bool maxGTAsFieldSpecified;
    
    /// <summary>
    /// Changing a default means editing three places together: the constant, the constructor
    /// assignment and the DefaultValue attribute. For example, if the constructor set 16 while the
    /// attribute said 8, a value of 8 would be dropped on write and then read back as 16.
    /// </summary>
    public const int DefaultMaxRobots = 8;
    
    public const int DefaultMaxRobotFrames = 32;
    
    public const int DefaultMaxObjectFrames = 32;
    
    public const int DefaultMaxCollisionObjects = 32;
    
    public const int DefaultMaxTools = 32;
    
    public const int DefaultMaxGTAs = 1000;
    
    public robotConfig_t() {
        this.maxRobotsField = 8;
        this.maxRobotFramesField = 32;
        this.maxObjectFramesField = 32;
        this.maxCollisionObjectsField = 32;
        this.maxToolsField = 32;
        this.maxGTAsField = DefaultMaxGTAs;
    }
    
    /// <summary>
    /// With all six members defaulted, a robotConfig_t left at its constructor values writes no
    /// child elements even if every flag is true.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(8)]
    public int MaxRobots {
        get {
            return this.maxRobotsField;
        }
        set {
            this.maxRobotsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxRobotsSpecified {
        get {
            return this.maxRobotsFieldSpecified;
        }
        set {
            this.maxRobotsFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(32)]
    public int MaxRobotFrames {
        get {
            return this.maxRobotFramesField;
        }
        set {
            this.maxRobotFramesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxRobotFramesSpecified {
        get {
            return this.maxRobotFramesFieldSpecified;
        }
        set {
            this.maxRobotFramesFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(32)]
    public int MaxObjectFrames {
        get {
            return this.maxObjectFramesField;
        }
        set {
            this.maxObjectFramesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxObjectFramesSpecified {
        get {
            return this.maxObjectFramesFieldSpecified;
        }
        set {
            this.maxObjectFramesFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(32)]
    public int MaxCollisionObjects {
        get {
            return this.maxCollisionObjectsField;
        }
        set {
            this.maxCollisionObjectsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxCollisionObjectsSpecified {
        get {
            return this.maxCollisionObjectsFieldSpecified;
        }
        set {
            this.maxCollisionObjectsFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(32)]
    public int MaxTools {
        get {
            return this.maxToolsField;
        }
        set {
            this.maxToolsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxToolsSpecified {
        get {
            return this.maxToolsFieldSpecified;
        }
        set {
            this.maxToolsFieldSpecified = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(1000)]
    public int MaxGTAs {
        get {
            return this.maxGTAsField;
        }
        set {
            this.maxGTAsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaxGTAsSpecified {
        get {
            return this.maxGTAsFieldSpecified;
        }
        set {
            this.maxGTAsFieldSpecified = value;
        }
    }
}

/// <summary>
/// Root of a dynamic data file. The document element is Controller in the dynamicData namespace,
/// while the other types here use commonData. It adds no members, so every child element comes from
/// baseController_t. dynamicDataHelper.ReadControllerData deserialises files into this type.
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:controllers:dynamicData")]
[System.Xml.Serialization.XmlRootAttribute("Controller", Namespace="belladex:controllers:dynamicData", IsNullable=false)]
public class controllerDynamicData_t : baseController_t {
}

}
