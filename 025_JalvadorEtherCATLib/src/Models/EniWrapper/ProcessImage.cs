using System.Collections.Generic;
using Jalvador.EtherCATLib.ENI;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    /// <summary>
    /// Contains the process data mapping between a PLC and EtherCAT master
    /// </summary>
    public class ProcessImage : BaseElement<EtherCATConfigConfigProcessImage>
    {
        // Internal Variables
        Master _master;
        IEnumerable<Slave> _slaveConfigs;
        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessImage(Master master, IEnumerable<Slave> slaveConfigs)
        {
            _master = master;
            _slaveConfigs = slaveConfigs;
        }
        /// <summary>
        /// Reset component
        /// </summary>
        public override void Reset()
        {
            ClearErrors();
        }
        /// <summary>
        /// Verify there are no configuration errors
        /// </summary>
        public override void CheckForErrors()
        {
            ClearErrors();
        }

        protected override void RaiseEvents()
        {
        }

        /// <summary>
        /// Load Configuration
        /// </summary>
        /// <param name="config"></param>
        public override void Load(EtherCATConfigConfigProcessImage config)
        {
            // The base loads the config first; the mappings are then set on the slave PDOs.
            base.Load(config);

            // A missing Inputs or Outputs section, or one with no variables, is skipped, so a
            // partial configuration still loads.
            if (config != null && config.Inputs != null && config.Inputs.Variable != null)
            {
                ConfigureMappings(config.Inputs.Variable, _slaveConfigs, true);
            }
            if (config != null && config.Outputs != null && config.Outputs.Variable != null)
            {
                ConfigureMappings(config.Outputs.Variable, _slaveConfigs, false);
            }
            CheckForErrors();
        }

        /// <summary>
        /// Finds a PDO by bit offset
        /// </summary>
        /// <remarks>
        /// Thanks Beckhoff
        /// https://infosys.beckhoff.com/english.php?content=../content/1033/tc3_ethercatconfigurator/11428816011.html&id=
        /// </remarks>
        /// <param name="bitOffset">bit offset of the variable</param>
        /// <param name="processData">List of PDOs</param>
        /// <returns>The resulting PDO if found</returns>
        static Pdo FindPdo(int bitOffset, IEnumerable<Pdo> processData)
        {
            int offset = 0;
            foreach (Pdo pdo in processData)
            {
                // A PDO is only found when bitOffset lands exactly on its start. An offset inside
                // a PDO, or at or past the end of the list, returns null.
                if (offset == bitOffset)
                {
                    return pdo;
                }
                offset += (int)Device.ParseHexDecValue(pdo.BitLenRemote);
            }
            return null;
        }

        /// <summary>
        /// Configures the ProcessImage PLC variable mapping
        /// </summary>
        void ConfigureMappings(VariableType[] variables, IEnumerable<Slave> slaveConfigs, bool inputs)
        {
            foreach (VariableType variable in variables)
            {
                // Break variable name into Master.Slave.Channel.Pdo
                string name = variable.Name;
                // The second argument is true for outputs. A name the factory cannot resolve, or
                // one with no slave or device, is skipped without an error.
                ProcessVariableMapping mapping = _master.PdoMappingFactory.CreateMapping(name, inputs == false);

                // Find mapping
                if (mapping != null && mapping.Slave != null && mapping.Slave.Device != null)
                {
                    // Traverse through process data
                    Pdo correspondingPdo = null;
                    // Inputs are matched against TxPDO channels and outputs against RxPDO
                    // channels. Here, unlike in Save, a null TxPDO or RxPDO is not checked.
                    foreach (PDOMapping channel in inputs ? mapping.Slave.Device.TxPDO.Channels : mapping.Slave.Device.RxPDO.Channels)
                    {
                        if (channel.IsUsed)
                        {
                            foreach (Pdo pdo in channel.Entries)
                            {
                                // The break only leaves this entry loop, so the channel loop goes
                                // on. If a later used channel has the same address, that later PDO
                                // wins.
                                if (pdo.AddressEffective == mapping.CoeAddress)
                                {
                                    correspondingPdo = pdo;
                                    break;
                                }
                            }
                        }
                    }
                    // Set mapping
                    if (correspondingPdo != null)
                    {
                        correspondingPdo.Mapping = mapping;
                    }
                }
            }
        }

        /// <summary>
        /// Mailbox slave data (with AdsOverEtherCAT)
        /// </summary>
        public int MailBoxSlavesByteSize => 2 * ((int)(_master.NumMailboxSlaves + 16) / 16);

        /// <summary>
        /// Mailbox slave data (with AdsOverEtherCAT)
        /// </summary>
        public int MailboxSlaveOffset => DCRegistersOffset + DCRegistersSize;

        /// <summary>
        /// Gets the number of bytes before reaching EtherCAT status word
        /// </summary>
        public int ALStatusOffset => System.Math.Max(_config.Inputs?.ByteSize ?? 0, _config.Outputs?.ByteSize ?? 0) - (ALStatusSize + DCRegistersSize + MailBoxSlavesByteSize);

        /// <summary>
        /// Gets the number of bytes associated with the EtherCAT status
        /// </summary>
        /// <remarks>
        /// Bit 0 - 4 Master STATE
        ///     1 - Init
        ///     2 - Pre-Op
        ///     4 - Safe-Op
        ///     8 - Op
        ///     
        /// Bit 4 Error Ind.
        /// 
        /// Bit 15 Master ready
        ///     0 - Not ready
        ///     1 - Ready
        /// </remarks>
        public int ALStatusSize => 2;

        /// <summary>
        /// Gets the number of bytes before reaching Distributed Clock registers
        /// </summary>
        public int DCRegistersOffset => ALStatusOffset + ALStatusSize;

        /// <summary>
        /// Gets the size of the Distributed Clock status
        /// </summary>
        /// <remarks>
        /// UINT32 - System time difference [ns] --> 4 bytes
        /// UINT32 - smoothed System time difference [ns] --> 4 bytes
        /// UINT16 - Speed counter difference filtered  --> 2 bytes
        /// UINT16 - DC state --> 2 bytes
        /// </remarks>
        public int DCRegistersSize => (_master.IsDcUsed) ? (4 + 4 + 2 + 2) : 0;

        /// <summary>
        /// Gets the number of bytes contained in outputs
        /// </summary>
        public int OutputsActualSize
        {
            get
            {
                int bitSize = 0;
                foreach (VariableType variable in _config.Outputs?.Variable ?? new VariableType[0])
                {
                    // Only the last variable counts: the size is its BitOffs + BitSize, so this
                    // relies on the variables being in ascending offset order, as Save writes
                    // them. The division rounds up, so 1 to 7 trailing bits take a whole byte
                    // (offset 16, size 4 gives 20 bits, 3 bytes).
                    bitSize = (int)(variable.BitOffs + variable.BitSize);
                }
                return (bitSize + 7) / 8;
            }
        }

        /// <summary>
        /// Gets the number of bytes contained in inputs
        /// </summary>
        public int InputsActualSize
        {
            get
            {
                int bitSize = 0;
                foreach (VariableType variable in _config.Inputs?.Variable ?? new VariableType[0])
                {
                    // Only the last variable counts: the size is its BitOffs + BitSize, so this
                    // relies on the variables being in ascending offset order, as Save writes
                    // them. The division rounds up, so 1 to 7 trailing bits take a whole byte.
                    bitSize = (int)(variable.BitOffs + variable.BitSize);
                }
                return (bitSize + 7) / 8;
            }
        }

        /// <summary>
        /// Save configuration
        /// </summary>
        /// <returns></returns>
        public override EtherCATConfigConfigProcessImage Save()
        {
            // Reset Bit Offsets
            int inputBitOffset = 0;
            int outputBitOffset = 0;

            // Create Lists to house PLC Variables
            List<VariableType> inputVariables = new List<VariableType>();
            List<VariableType> outputVariables = new List<VariableType>();

            // Formulate Config
            foreach (Slave slave in _slaveConfigs)
            {
                // Get inputs
                if (slave.Device.TxPDO != null)
                {
                    foreach (PDOMapping channel in slave.Device.TxPDO.Channels)
                    {
                        if (channel.IsUsed)
                        {
                            foreach (Pdo pdo in channel.Entries)
                            {
                                if (pdo.Mapping != null)
                                {
                                    int bitLen = (int)Device.ParseHexDecValue(pdo.BitLenRemote);
                                    VariableType variableType = new VariableType
                                    {
                                        Name = pdo.Mapping.ToString(),
                                        DataType = pdo.DataType,
                                        BitOffs = inputBitOffset,
                                        BitSize = bitLen,
                                    };
                                    inputVariables.Add(variableType);
                                    // Offsets are packed with no gaps in slave, then channel, then
                                    // entry order. A PDO with no mapping takes up no bits.
                                    inputBitOffset += bitLen;
                                }
                            }
                        }
                    }
                }

                // Get Outputs
                if (slave.Device.RxPDO != null)
                {
                    foreach (PDOMapping channel in slave.Device.RxPDO.Channels)
                    {
                        if (channel.IsUsed)
                        {
                            foreach (Pdo pdo in channel.Entries)
                            {
                                if (pdo.Mapping != null)
                                {
                                    int bitLen = (int)Device.ParseHexDecValue(pdo.BitLenRemote);
                                    VariableType variableType = new VariableType
                                    {
                                        Name = pdo.Mapping.ToString(),
                                        DataType = pdo.DataType,
                                        BitOffs = outputBitOffset,
                                        BitSize = bitLen,
                                    };
                                    outputVariables.Add(variableType);
                                    // Outputs keep their own offset counter, apart from the
                                    // inputs.
                                    outputBitOffset += bitLen;
                                }
                            }
                        }
                    }
                }

                // Each slave's data starts on a whole byte, as its FMMU does.
                inputBitOffset = (inputBitOffset + 7) / 8 * 8;
                outputBitOffset = (outputBitOffset + 7) / 8 * 8;
            }

            // Automated Padding,
            // added 2 bytes for EtherCat state
            int byteSize = System.Math.Max(System.Math.Max(1, inputBitOffset / 8) + ALStatusSize + DCRegistersSize + MailBoxSlavesByteSize,
                                           System.Math.Max(1, outputBitOffset / 8) + ALStatusSize + DCRegistersSize + MailBoxSlavesByteSize);

            // Set config
            _config = new EtherCATConfigConfigProcessImage
            {
                Inputs = new EtherCATConfigConfigProcessImageInputs
                {
                    ByteSize = byteSize,
                    Variable = inputVariables.ToArray()
                },
                Outputs = new EtherCATConfigConfigProcessImageOutputs
                {
                    ByteSize = byteSize,
                    Variable = outputVariables.ToArray()
                }
            };

            // Save preferences
            return base.Save();
        }
    }
}
