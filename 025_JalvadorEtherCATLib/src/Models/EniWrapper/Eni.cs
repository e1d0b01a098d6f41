/*
 * Builds the ordered lists of EtherCAT initialization commands for a master and for each slave.
 * Each command carries the state transitions it belongs to, an address pair (Adp, Ado), hex data
 * and retry, timeout or validation settings. The master list is fixed and marked BeforeSlave. The
 * slave list is built from the slave's auto-increment and physical addresses, identity values,
 * sync managers, distributed-clock mode, PDO assignments and the FMMU layout the master computes.
 * Commands go into each list in the order they are added, so for a given transition a state
 * request always comes before its matching state check.
 */
namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jalvador.EtherCATLib.Properties;

    /// <summary>Initialization command helper template.</summary>
    internal class InitCommandsTemplate
    {
        /// <summary>
        /// FMMU entries are 0x10 bytes apart from this base, so entry j sits at 0x600 + 0x10 * j;
        /// for example, j = 2 gives 0x620. The master list clears 256 bytes starting here.
        /// </summary>
        public const int FMMU_FIRST_REGISTER_ADDRESS = 0x600; // begin address of first Fmmu structure element
        /// <summary>
        /// Sync manager entries are 8 bytes apart from this base, so index 3 sits at 0x800 + 3 * 8
        /// = 0x818. The master list clears 256 bytes from here, while each slave command addresses
        /// a single 8-byte entry.
        /// </summary>
        public const int SM_FIRST_REGISTER_ADDRESS = 0x800; // begin address of first SyncManager structure element

        /// <summary>Prepares a sync manager part of the enidata variable.</summary>
        /// <param name="sm">Sync manager configuration.</param>
        /// <param name="size">Size of the sync manager.</param>
        /// <returns>Hexadecimal representation of the sync manager.</returns>
        private static string FormatSMData(SyncManager sm, int size)
        {
            // Holds one 8-byte sync manager entry: a 2-byte start address, a 2-byte length, the
            // control byte and three fixed trailing bytes. The index i advances through the array
            // as each field is written.
            var controlbyte = new byte[8];
            var i = 0;

            // The parsed start address is cut to 16 bits, so anything above 0xFFFF keeps only its
            // low word. BitConverter emits the bytes in the host's byte order, which is low byte
            // first on little-endian machines, so 0x1000 gives 00 10.
            foreach (var b in BitConverter.GetBytes((ushort)Device.ParseHexDecValue(sm.Startaddress)))
            {
                controlbyte[i++] = b;
            }

            // The length is also cut to 16 bits. Callers pass either the configured Size, for
            // mailbox sync managers, or a byte count computed from PDO bits, for process data. For
            // example, a length of 128 gives 80 00 on a little-endian host.
            foreach (var b in BitConverter.GetBytes((ushort)size))
            {
                controlbyte[i++] = b;
            }

            // Only the low 8 bits of the parsed control value are kept, at offset 4.
            controlbyte[i++] = (byte)Device.ParseHexDecValue(sm.Controlbyte);
            // Offsets 5 and 7 are always zero and offset 6 is always 0x01, whatever the
            // configuration holds.
            controlbyte[i++] = 0x00;
            controlbyte[i++] = 0x01;
            controlbyte[i++] = 0x00;

            // With start 0x1000, length 128 and control byte c, the array is 00 10 80 00 c 00 01
            // 00 before it is turned into text.
            return Device.ByteArrToString(controlbyte, false, true);
        }

        /// <summary>
        /// Generates master calculated backend commands.
        /// </summary>
        /// <param name="master">Master object to generate the commands for.</param>
        /// <returns>List commands.</returns>
        public static IEnumerable<InitCommand> GenerateInitCommandsFor(Master master)
        {
            // Returns a new list of twelve commands on each call, all with BeforeSlave set and Adp
            // 0. The first two entries have Retries 0 and the rest have 3. Only the FMMU clear
            // also runs on PI, BI, SI and OI; all the others run on IP alone. The FMMU clear, the
            // sync manager clear and the DC system time clear give a DataLength (256, 256 and 32
            // bytes) instead of literal Data.
            return new List<InitCommand>
            {
                new InitCommand
                {
                    Comment = Localizable.StrReadSlaveCount,
                    BeforeSlave = true,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 7,
                    Adp = 0,
                    Ado = 0x0130,
                    Data = "0000",
                    Retries = 0
                },
                new InitCommand
                {
                    Comment = Localizable.StrReadSlaveCount,
                    BeforeSlave = true,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 7,
                    Adp = 0,
                    Ado = 0x0130,
                    Data = "0000",
                    Retries = 0
                },
                new InitCommand
                {
                    Comment = Localizable.StrEnableECATIRQ,
                    BeforeSlave = true,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 8,
                    Adp = 0,
                    Ado = 0x0200,
                    Data = "0400",
                    Retries = 3
                },
                new InitCommand
                {
                    Comment = Localizable.StrClearConfiguredAddresses,
                    BeforeSlave = true,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 8,
                    Adp = 0,
                    Ado = 0x0010,
                    Data = "0000",
                    Retries = 3
                },
                new InitCommand
                {
                    Comment = Localizable.StrClearCrcRegister,
                    BeforeSlave = true,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 8,
                    Adp = 0,
                    Ado = 0x0300,
                    Data = "0000000000000000",
                    Retries = 3
                },
                new InitCommand
                {
                    Comment = Localizable.StrClearFmmu,
                    BeforeSlave = true,
                    Transitions = "IP,PI,BI,SI,OI",
                    RequiresFrame = false,
                    Cmd = 8,
                    Adp = 0,
                    Ado = FMMU_FIRST_REGISTER_ADDRESS,
                    DataLength = 256,
                    Retries = 3
                },
                new InitCommand
                {
                    Comment = Localizable.StrClearSm,
                    BeforeSlave = true,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 8,
                    Adp = 0,
                    Ado = SM_FIRST_REGISTER_ADDRESS,
                    DataLength = 256,
                    Retries = 3
                },
                new InitCommand
                {
                    Comment = Localizable.StrClearDcSystemTime,
                    BeforeSlave = true,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 8,
                    Adp = 0,
                    Ado = 0x0910,
                    DataLength = 32,
                    Retries = 3
                },
                new InitCommand
                {
                    Comment = Localizable.StrClearDcCycleCfg,
                    BeforeSlave = true,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 8,
                    Adp = 0,
                    Ado = 0x0981,
                    Data = "00",
                    Retries = 3
                },
                new InitCommand
                {
                    Comment = Localizable.StrResetDcSpeed,
                    BeforeSlave = true,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 8,
                    Adp = 0,
                    Ado = 0x0930,
                    Data = "0010",
                    Retries = 3
                },
                new InitCommand
                {
                    Comment = Localizable.StrConfigureDcFilter,
                    BeforeSlave = true,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 8,
                    Adp = 0,
                    Ado = 0x0934,
                    Data = "000c",
                    Retries = 3
                },
                new InitCommand
                {
                    Comment = Localizable.StrEn_DisableSecondPhysicalAddress,
                    BeforeSlave = true,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 8,
                    Adp = 0,
                    Ado = 0x0103,
                    Data = "00",
                    Retries = 3
                },
            };
        }

        /// <summary>
        /// Generates commands for the requested slave.
        /// </summary>
        /// <param name="slave">Slave to generate the commands for</param>
        /// <returns>List of backend orders</returns>
        public static IEnumerable<InitCommand> GenerateInitCommandsFor(Slave slave)
        {
            // The slave list is built in sections in this order: identification and addressing,
            // mailbox sync managers, distributed clocks, the PreOp request, process data sync
            // managers, setting FMMUs, the SafeOp request, clearing FMMUs, and then the state
            // requests and checks. A command whose Transitions string lists several codes is
            // tagged for each of them.
            var initCommands = new List<InitCommand>();

            // Device Identification
            initCommands.Add(new InitCommand
            {
                Comment = Localizable.StrSetDeviceStateToINIT,
                Transitions = "PI,BI,SI,OI",
                RequiresFrame = false,
                Cmd = 2,
                Adp = slave.AutoIncAddr,
                Ado = 0x0120,
                Data = "0100",
                Retries = 3,
                Timeout = 5000
            });

            // This check matches the one after it except for the transition set and the timeout.
            // PI, SI and OI wait 5000 here, while BI gets its own entry with 10000. Both expect 01
            // in the low nibble kept by the 0f mask.
            initCommands.Add(new InitCommand
            {
                Comment = Localizable.StrCheckDeviceStateForINIT,
                Transitions = "PI,SI,OI",
                RequiresFrame = false,
                Cmd = 1,
                Adp = slave.AutoIncAddr,
                Ado = 0x0130,
                Data = "0000",
                Retries = 3,
                Validation = new CommandValidationData
                {
                    Data = "0100",
                    DataMask = "0f00",
                    Timeout = 5000
                }
            });

            initCommands.Add(new InitCommand
            {
                Comment = Localizable.StrCheckDeviceStateForINIT,
                Transitions = "BI",
                RequiresFrame = false,
                Cmd = 1,
                Adp = slave.AutoIncAddr,
                Ado = 0x0130,
                Data = "0000",
                Retries = 3,
                Validation = new CommandValidationData
                {
                    Data = "0100",
                    DataMask = "0f00",
                    Timeout = 10000
                }
            });

            // The IP and IB paths address the slave by AutoIncAddr up to the physical-address
            // write further down. From that point on, their commands use PhysAddr.
            initCommands.Add(new InitCommand
            {
                Comment = Localizable.StrSetDeviceStateToINIT,
                Transitions = "IP,IB",
                RequiresFrame = false,
                Cmd = 2,
                Adp = slave.AutoIncAddr,
                Ado = 0x0120,
                Data = "0100",
                Cnt = 1,
                Retries = 3,
                Timeout = 3000
            });

            // Confirms the INIT request just above, on the same IP,IB transitions and with the
            // same 3000 timeout. Cnt = 1 here as on the request.
            initCommands.Add(new InitCommand
            {
                Comment = Localizable.StrCheckDeviceStateForINIT,
                Transitions = "IP,IB",
                RequiresFrame = false,
                Cmd = 1,
                Adp = slave.AutoIncAddr,
                Ado = 0x0130,
                Data = "0000",
                Cnt = 1,
                Retries = 3,
                Validation = new CommandValidationData
                {
                    Data = "0100",
                    DataMask = "0f00",
                    Timeout = 3000
                }
            });

            // Register 0x0500 gets 00 on IP before the identity reads through 0x0502/0x0508 that
            // follow. Later commands write 01 on IP,IB and 00 again on II and on IP,BI.
            initCommands.Add(new InitCommand
            {
                Comment = Localizable.StrAssignEEPROMToECAT,
                Transitions = "IP",
                RequiresFrame = false,
                Cmd = 2,
                Adp = slave.AutoIncAddr,
                Ado = 0x0500,
                Data = "00",
                Cnt = 1,
                Retries = 3
            });

            // This write differs from the product-code request below only in its third byte (08
            // against 0a). RequiresFrame is not set here, so it keeps the InitCommand default, as
            // in the product-code write.
            initCommands.Add(new InitCommand
            {
                Comment = Localizable.StrCheckVendorId,
                Transitions = "IP",
                Cmd = 2,
                Adp = slave.AutoIncAddr,
                Ado = 0x0502,
                Data = "000108000000",
                Cnt = 1,
                Retries = 3
            });

            // The read is validated against the slave's VendorId bytes, with no mask and a 100 ms
            // timeout. For example, a 32-bit VendorId of 2 becomes 02 00 00 00 on a little-endian
            // host.
            initCommands.Add(new InitCommand
            {
                Comment = Localizable.StrCheckVendorId,
                Transitions = "IP",
                RequiresFrame = false,
                Cmd = 1,
                Adp = slave.AutoIncAddr,
                Ado = 0x0508,
                Data = "00000000",
                Cnt = 1,
                Retries = 3,
                Validation = new CommandValidationData
                {
                    Data = Device.ByteArrToString(BitConverter.GetBytes(slave.VendorId), false, true),
                    Timeout = 100
                }
            });

            // Same pattern as the vendor check: this write selects what the following read at
            // 0x0508 returns, and that read is checked against ProductCode.
            initCommands.Add(new InitCommand
            {
                Comment = Localizable.StrCheckProductCode,
                Transitions = "IP",
                Cmd = 2,
                Adp = slave.AutoIncAddr,
                Ado = 0x0502,
                Data = "00010a000000",
                Cnt = 1,
                Retries = 3
            });

            // Expected data is the ProductCode bytes as BitConverter gives them, again with no
            // mask and a 100 ms timeout.
            initCommands.Add(new InitCommand
            {
                Comment = Localizable.StrCheckProductCode,
                Transitions = "IP",
                RequiresFrame = false,
                Cmd = 1,
                Adp = slave.AutoIncAddr,
                Ado = 0x0508,
                Data = "00000000",
                Cnt = 1,
                Retries = 3,
                Validation = new CommandValidationData
                {
                    Data = Device.ByteArrToString(BitConverter.GetBytes(slave.ProductCode), false, true),
                    Timeout = 100
                }
            });
            
            // Writes the physical address, cut to 16 bits, into the same register the master list
            // clears to 0000. Every later IP or IB command addressed by PhysAddr depends on this
            // write coming first.
            initCommands.Add(new InitCommand
            {
                Comment = Localizable.StrSetPhysicalAddress,
                Transitions = "IP,IB",
                RequiresFrame = false,
                Cmd = 2,
                Adp = slave.AutoIncAddr,
                Ado = 0x0010,
                Data = Device.ByteArrToString(BitConverter.GetBytes((ushort)slave.PhysAddr), false, true),
                Cnt = 1,
                Retries = 3
            });

            // Mailbox sync managers
            if (slave.Device?.SyncManagers != null)
            {
                // Each sync manager whose Function is MBOXIN or MBOXOUT, ignoring case, gets four
                // commands. Function must not be null, since Equals is called on it directly.
                foreach (var sm in slave.Device.SyncManagers)
                {
                    if (sm.Function.Equals("MBOXIN", StringComparison.OrdinalIgnoreCase) ||
                        sm.Function.Equals("MBOXOUT", StringComparison.OrdinalIgnoreCase))
                    {
                        // Clears the 8-byte entry on IP, IB, PI, SI and OI by physical address.
                        // The BI clear that follows uses the auto-increment address instead.
                        initCommands.Add(new InitCommand
                        {
                            Comment = string.Format(Localizable.StrClearSm_0_1_, sm.Index, sm.Function),
                            Transitions = "IP,IB,PI,SI,OI",
                            Cmd = 5,
                            Adp = slave.PhysAddr,
                            Ado = SM_FIRST_REGISTER_ADDRESS + (sm.Index * 0x8),
                            Data = "0000000000000000",
                            Retries = 3
                        });

                        // On BI the same entry is cleared through AutoIncAddr. No later command in
                        // this list rewrites the physical address on the BI path.
                        initCommands.Add(new InitCommand
                        {
                            Comment = string.Format(Localizable.StrClearSm_0_1_, sm.Index, sm.Function),
                            Transitions = "BI",
                            Cmd = 2,
                            Adp = slave.AutoIncAddr,
                            Ado = SM_FIRST_REGISTER_ADDRESS + (sm.Index * 0x8),
                            Data = "0000000000000000",
                            Retries = 3
                        });

                        // Sets the mailbox entry on IP using the configured Size. For example,
                        // index 1 targets 0x808.
                        initCommands.Add(new InitCommand
                        {
                            Comment = string.Format(Localizable.StrSetSm_0_1_, sm.Index, sm.Function),
                            Transitions = "IP",
                            Cmd = 5,
                            Adp = slave.PhysAddr,
                            Ado = SM_FIRST_REGISTER_ADDRESS + (sm.Index * 0x8),
                            Data = FormatSMData(sm, (int)Device.ParseHexDecValue(sm.Size)),
                            Cnt = 1,
                            Retries = 3
                        });

                        // The IB version writes the same data to the same address as the IP entry
                        // above. Only its comment text differs, using the bootstrap string.
                        initCommands.Add(new InitCommand
                        {
                            Comment = string.Format(Localizable.StrSetSm_0_bootstrap_1_, sm.Index, sm.Function),
                            Transitions = "IB",
                            Cmd = 5,
                            Adp = slave.PhysAddr,
                            Ado = SM_FIRST_REGISTER_ADDRESS + (sm.Index * 0x8),
                            Data = FormatSMData(sm, (int)Device.ParseHexDecValue(sm.Size)),
                            Cnt = 1,
                            Retries = 3
                        });
                    }
                }
            }

                // Distributed clocks register
            if (slave.Device?.DCSettings?.SelectedMode != null && slave.Device.DCSettings.SelectedMode.IsDCUsed)
            {
                // Distributed-clock commands are added only when a selected mode exists and
                // IsDCUsed is true. Five of them run on PS; the last one clears activation on IP
                // and PP. The SYNC0 cycle time is computed from the slave's master by
                // CalculateSync0CycleTime.
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrSetSYNC0CycleTime,
                    Transitions = "PS",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x09A0,
                    Data = Device.ByteArrToString(BitConverter.GetBytes(slave.Device.DCSettings.SelectedMode.CalculateSync0CycleTime(slave.Master)), false, true),
                    Cnt = 1,
                    Retries = 3
                });

                // The SYNC1 value comes from CalculateSync1CycleTime, with the same master, and is
                // written 4 bytes after SYNC0 (0x09A4 against 0x09A0).
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrSetSYNC1CycleTime,
                    Transitions = "PS",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x09A4,
                    Data = Device.ByteArrToString(BitConverter.GetBytes(slave.Device.DCSettings.SelectedMode.CalculateSync1CycleTime(slave.Master)), false, true),
                    Cnt = 1,
                    Retries = 3
                });

                // The start time is always written as eight zero bytes, whatever the selected
                // mode.
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrSetDCStartTime,
                    Transitions = "PS",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x0990,
                    Data = "0000000000000000",
                    Cnt = 1,
                    Retries = 3
                });

                // AssignActivate is written, in its BitConverter bytes, to 0x0980. This is the
                // same register the IP,PP command below resets to 0000.
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrSetDCActivation,
                    Transitions = "PS",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x0980,
                    Data = Device.ByteArrToString(BitConverter.GetBytes(slave.Device.DCSettings.SelectedMode.AssignActivate), false, true),
                    Cnt = 1,
                    Retries = 3
                });

                // Latch 0/1 configuration
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrSetDCLatchCfg,
                    Transitions = "PS",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x09A8,
                    Data = "0000",
                    Retries = 3
                });

                // Clear the activation register
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrClearDCActivation,
                    Transitions = "IP,PP",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x0980,
                    Data = "0000",
                    Retries = 3
                });
            }

                // Request PreOp state
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrSetDeviceStateToPREOP,
                    Transitions = "SP,OP",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x0120,
                    Data = "0200",
                    Retries = 300,
                    Timeout = 5000
                });

                // Process data sync managers
                if (slave.Device?.SyncManagers != null)
                {
                    // Second pass over the same sync managers, this time handling only the ones
                    // whose Function is INPUTS or OUTPUTS, ignoring case.
                    foreach (var sm in slave.Device.SyncManagers)
                    {
                        // Mailbox sync managers were handled in the first pass; any other Function
                        // value gets no command in either pass.
                        if (sm.Function.Equals("INPUTS", StringComparison.OrdinalIgnoreCase) ||
                            sm.Function.Equals("OUTPUTS", StringComparison.OrdinalIgnoreCase))
                        {
                            // This clear gives DataLength 8, a byte count, rather than literal
                            // zero data. It runs on IP, SP, SI, OP and OI.
                            initCommands.Add(new InitCommand
                            {
                                Comment = string.Format(Localizable.StrClearSm_0_1_, sm.Index, sm.Function),
                                Transitions = "IP,SP,SI,OP,OI",
                                Cmd = 5,
                                Adp = slave.PhysAddr,
                                Ado = SM_FIRST_REGISTER_ADDRESS + (sm.Index * 0x8),
                                DataLength = 8,
                                Retries = 3
                            });

                            // Collects every used channel, across all of the slave's PDO
                            // assignments, that is mapped to this sync manager index. The bit
                            // lengths of these channels set the length written below.
                            var pdomappings = new List<PDOMapping>();

                            // PDOAssignments and each assignment's Channels are iterated with no
                            // null check, so both must be present.
                            foreach (var pdoass in slave.PDOAssignments)
                            {
                                foreach (var mapping in pdoass.Channels)
                                {
                                    // Channels with IsUsed false add nothing to the length, even
                                    // when they belong to this sync manager.
                                    if (mapping.SyncManager == sm.Index && mapping.IsUsed)
                                    {
                                        pdomappings.Add(mapping);
                                    }
                                }
                            }

                            // When no used channel maps here, no set command is added, and the
                            // entry stays as the clear above left it.
                            if (pdomappings.Any())
                            {
                                // Length is the channels' bits rounded up to whole bytes, so three
                                // 1-bit channels give a 1-byte area and 12 bits give 2; Math.Max
                                // keeps it at least 1. OpOnly sync managers are set on SO instead
                                // of PS.
                                initCommands.Add(new InitCommand
                                {
                                    Comment = string.Format(Localizable.StrSetSm_0_1_, sm.Index, sm.Function),
                                    Transitions = sm.OpOnly ? "SO" : "PS",
                                    Cmd = 5,
                                    Adp = slave.PhysAddr,
                                    Ado = SM_FIRST_REGISTER_ADDRESS + (sm.Index * 0x8),
                                    Data = FormatSMData(sm, Math.Max(1, (pdomappings.Aggregate(0, (c, p) => c + p.BitLengthLocal) + 7) / 8)),
                                    Cnt = 1,
                                    Retries = 3
                                });
                            }
                        }
                    }
                }

                // Each FMMU in the slave's device list gets one set command here. A matching clear
                // command is added in a later loop.
                if (slave.Device?.FMMUs != null)
                {
                    var j = 0;

                    // Set the FMMUs
                    j = 0;
                    // j counts FMMUs in list order and picks the register slot: the third FMMU in
                    // the list targets 0x620.
                    foreach (var fmmu in slave.Device.FMMUs)
                    {
                        var bitstart = 0;
                        var bitend = 0;
                        var logsize = 0;
                        var physaddr = 0;
                        var physbit = 0;
                        var type = 0;
                        // The master supplies the logical start and fills the out values from the
                        // slave and the FMMU's Function. The zero initial values above are always
                        // overwritten, because out parameters must be assigned.
                        var logstart = slave.Master.GetFmmuConfiguration(slave, fmmu.Function, out bitstart, out bitend, out logsize, out physaddr, out physbit, out type);

                        // Fields go in this order: logical start, 2-byte logical length, start
                        // bit, end bit, 2-byte physical address, physical start bit, type, then 01
                        // 00 00 00.
                        var bits = new byte[16];
                        var bindex = 0;

                        foreach (var b in BitConverter.GetBytes(logstart))
                        {
                            bits[bindex++] = b;
                        }

                        foreach (var b in BitConverter.GetBytes((ushort)logsize))
                        {
                            bits[bindex++] = b;
                        }

                        // Start and end bits are cut to one byte each.
                        bits[bindex++] = (byte)bitstart;
                        bits[bindex++] = (byte)bitend;
                        // The physical address is cut to 16 bits and written low byte first on
                        // little-endian hosts.
                        foreach (var b in BitConverter.GetBytes((ushort)physaddr))
                        {
                            bits[bindex++] = b;
                        }

                        bits[bindex++] = (byte)physbit;
                        bits[bindex++] = (byte)type;
                        // The closing bytes are always 01 followed by three zeros, independent of
                        // the FMMU's configuration.
                        bits[bindex++] = 0x01;
                        bits[bindex++] = 0x00;
                        bits[bindex++] = 0x00;
                        bits[bindex++] = 0x00;

                        // FMMUs with IsMboxState are set on IP and IB. All others are set on PS,
                        // along with the process data sync managers.
                        initCommands.Add(new InitCommand
                        {
                            Comment = string.Format(Localizable.StrSetFmmu_0_1_, j, fmmu.Function),
                            Transitions = fmmu.IsMboxState ? "IP,IB" : "PS",
                            Cmd = 5,
                            Adp = slave.PhysAddr,
                            Ado = FMMU_FIRST_REGISTER_ADDRESS + (0x10 * j),
                            Data = Device.ByteArrToString(bits, false, true),
                            Cnt = 1,
                            Retries = 3
                        });

                        j++;
                    }
                }

                // Request SafeOp state
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrSetDeviceStateToSAFEOP,
                    Transitions = "OS",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x0120,
                    Data = "0400",
                    Retries = 3,
                    Timeout = 200
                });

                // Clearing restarts j at 0, so each clear hits the same slot its set command used,
                // and writes 16 zero bytes there.
                if (slave.Device?.FMMUs != null)
                {
                    var j = 0;

                    // Clear the FMMUs
                    foreach (var fmmu in slave.Device.FMMUs)
                    {
                        // The clear transitions follow the set split: mailbox FMMUs are cleared on
                        // PI, BI, SI and OI, and the others on SP, SI, OP and OI.
                        initCommands.Add(new InitCommand
                        {
                            Comment = string.Format(Localizable.StrClearFmmu_0_1_, j, fmmu.Function),
                            Transitions = fmmu.IsMboxState ? "PI,BI,SI,OI" : "SP,SI,OP,OI",
                            Cmd = 5,
                            Adp = slave.PhysAddr,
                            Ado = FMMU_FIRST_REGISTER_ADDRESS + (0x10 * j),
                            Data = "00000000000000000000000000000000",
                            Retries = 3
                        });

                        j++;
                    }
                }

                // Confirms the PreOp request on SP and OP by reading 6 bytes from 0x0130 by
                // physical address. The first byte is expected to be 02 under mask 0f, within
                // 5000.
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrCheckDeviceStateForPREOP,
                    Transitions = "SP,OP",
                    RequiresFrame = false,
                    Cmd = 4,
                    Adp = slave.PhysAddr,
                    Ado = 0x0130,
                    Data = "000000000000",
                    Retries = 3,
                    Validation = new CommandValidationData
                    {
                        Data = "020000000000",
                        DataMask = "0f0000000000",
                        Timeout = 5000
                    }
                });

                // Assign EEPROM to PDI
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrAssignEEPROMToPDI,
                    Transitions = "IP,IB",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x0500,
                    Data = "01",
                    Cnt = 1,
                    Retries = 3
                });

                // On II, 00 goes back to 0x0500 by auto-increment address. The IP PreOp request
                // after this writes 1200, which differs from the SP,OP request's 0200 only in the
                // 0x10 bit. Its check uses mask 1f, so that bit is compared as well.
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrAssignEEPROMBackToECAT,
                    Transitions = "II",
                    RequiresFrame = false,
                    Cmd = 2,
                    Adp = slave.AutoIncAddr,
                    Ado = 0x0500,
                    Data = "00",
                    Retries = 3
                });

                // Request PreOp state
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrSetDeviceStateToPREOP,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x0120,
                    Data = "1200",
                    Cnt = 1,
                    Retries = 300,
                    Timeout = 3000
                });

                // Check the state
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrCheckDeviceStateForPREOP,
                    Transitions = "IP",
                    RequiresFrame = false,
                    Cmd = 4,
                    Adp = slave.PhysAddr,
                    Ado = 0x0130,
                    Data = "000000000000",
                    Cnt = 1,
                    Retries = 3,
                    Validation = new CommandValidationData
                    {
                        Data = "020000000000",
                        DataMask = "1f0000000000",
                        Timeout = 3000
                    }
                });

                // Assign EEPROM back to ECAT
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrAssignEEPROMBackToECAT,
                    Transitions = "IP,BI",
                    RequiresFrame = false,
                    Cmd = 2,
                    Adp = slave.AutoIncAddr,
                    Ado = 0x0500,
                    Data = "00",
                    Retries = 3
                });

                // Request BootStrap state
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrSetDeviceStateToBOOT,
                    Transitions = "IB",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x0120,
                    Data = "1300",
                    Cnt = 1,
                    Retries = 3,
                    Timeout = 3000
                });

                // Check the state
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrCheckDeviceStateForBOOT,
                    Transitions = "IB",
                    RequiresFrame = false,
                    Cmd = 4,
                    Adp = slave.PhysAddr,
                    Ado = 0x0130,
                    Data = "000000000000",
                    Cnt = 1,
                    Retries = 3,
                    Validation = new CommandValidationData
                    {
                        Data = "030000000000",
                        DataMask = "1f0000000000",
                        Timeout = 3000
                    }
                });

                // PS asks for SafeOp with a 10000 timeout, and its check uses mask 1f. The OS
                // request earlier uses a 200 timeout, and so does the OS check below, but that
                // check uses mask 0f.
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrSetDeviceStateToSAFEOP,
                    Transitions = "PS",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x0120,
                    Data = "0400",
                    Cnt = 1,
                    Retries = 3,
                    Timeout = 10000
                });

                // Expects 04 in the first byte under mask 1f, within the same 10000 allowed for
                // the PS request.
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrCheckDeviceStateForSAFEOP,
                    Transitions = "PS",
                    RequiresFrame = false,
                    Cmd = 4,
                    Adp = slave.PhysAddr,
                    Ado = 0x0130,
                    Data = "000000000000",
                    Cnt = 1,
                    Retries = 3,
                    Validation = new CommandValidationData
                    {
                        Data = "040000000000",
                        DataMask = "1f0000000000",
                        Timeout = 10000
                    }
                });

                // OS has no Cnt set, unlike the PS check, and keeps the 200 timeout of the OS
                // SafeOp request.
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrCheckDeviceStateForSAFEOP,
                    Transitions = "OS",
                    RequiresFrame = false,
                    Cmd = 4,
                    Adp = slave.PhysAddr,
                    Ado = 0x0130,
                    Data = "000000000000",
                    Retries = 3,
                    Validation = new CommandValidationData
                    {
                        Data = "040000000000",
                        DataMask = "0f0000000000",
                        Timeout = 200
                    }
                });

                // Request Op state
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrSetDeviceStateToOP,
                    Transitions = "SO",
                    RequiresFrame = false,
                    Cmd = 5,
                    Adp = slave.PhysAddr,
                    Ado = 0x0120,
                    Data = "0800",
                    Cnt = 1,
                    Retries = 3,
                    Timeout = 10000
                });

                // Check the state
                initCommands.Add(new InitCommand
                {
                    Comment = Localizable.StrCheckDeviceStateForOP,
                    Transitions = "SO",
                    RequiresFrame = false,
                    Cmd = 4,
                    Adp = slave.PhysAddr,
                    Ado = 0x0130,
                    Data = "000000000000",
                    Cnt = 1,
                    Retries = 3,
                    Validation = new CommandValidationData
                    {
                        Data = "080000000000",
                        DataMask = "1f0000000000",
                        Timeout = 10000
                    }
                });

                // Hands back the list built above in insertion order, with no sorting or grouping
                // by transition.
                return initCommands;
        }
    }

    /// <summary>
    /// Defines two abstract factory methods that derived classes must implement. CreateMapping
    /// takes a set of slaves and a variable name; CreateDefaultMapping takes one slave, a Pdo and a
    /// mapping string. Both take a resource manager and an isRx flag.
    /// </summary>
    public abstract class ProcessVariableMappingFactoryBase
    {
        public abstract ProcessVariableMapping CreateMapping(ControllerResourceManager resourceManager, IEnumerable<Slave> slaves, string variableName, bool isRx);

        /// <summary>
        /// Unlike CreateMapping, this method is given one slave and a specific Pdo instead of a
        /// variable name.
        /// </summary>
        public abstract ProcessVariableMapping CreateDefaultMapping(ControllerResourceManager resourceManager, Slave slave, Pdo pdo, string mapping, bool isRx);
    }
}
