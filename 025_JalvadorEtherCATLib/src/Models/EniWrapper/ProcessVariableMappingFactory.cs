/*
 * Turns either a PDO entry plus a target keyword, or a full variable-name string, into a concrete
 * ProcessVariableMapping subclass. A static keyword table gives each target name a category bit, a
 * usual direction and, for suffixed targets, NeedIndex. Nine private sub-factories, one per
 * category plus padding, each hold a creator delegate and two compiled regexes built from that
 * table, one for Rx and one for Tx. Both public entry points ask the sub-factories in a fixed
 * order (axis, digital, analogue, VR, DV, Sys, padding) and return the first non-null mapping.
 * Both paths may add axes to the ControllerResourceManager while resolving axis targets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class ProcessVariableMappingFactory : IProcessVariableMappingFactory
    {
        /// <summary>
        /// Bits 0x001 to 0x080 are categories, and All sets all eight of them. 0x100 and 0x200 give
        /// the Rx or Tx direction, and 0x400 marks targets that take a numeric suffix. Tests in
        /// this file use (value &amp; m) == m, so a combined mask matches only when every one of
        /// its bits is present.
        /// </summary>
        [Flags]
        public enum Mask
        {
            None = 0x000,
            Axis = 0x001,
            Din = 0x002,
            Dout = 0x004,
            Ain = 0x008,
            Aout = 0x010,
            Vr = 0x020,
            Dv = 0x040,
            Sys = 0x080,
            All = 0x0FF,
            Rx = 0x100,
            Tx = 0x200,
            NeedIndex = 0x400,
            // Other names the older ESI model's views use for the masks above.
            DigitalInput = Din,
            DigitalOutput = Dout,
            AnalogueInput = Ain,
            AnalogueOutput = Aout,
            SN_VR = Vr,
            SN_DV = Dv,
            System = Sys,
            RxPdo = Rx,
            TxPdo = Tx
        }

        ControllerResourceManager _resourceManager;
        /// <summary>
        /// Searched by device object on the default path and by auto-increment address on the name
        /// path.
        /// </summary>
        IEnumerable<Slave> _slaves;
        /// <summary>
        /// One sub-factory per category; the padding one requires only a direction bit, so on the
        /// default path it accepts any known keyword that the earlier ones declined.
        /// </summary>
        ProcessVariableMappingFactoryBase _factoryAxis;
        ProcessVariableMappingFactoryBase _factoryDIN;
        ProcessVariableMappingFactoryBase _factoryDOUT;
        ProcessVariableMappingFactoryBase _factoryAIN;
        ProcessVariableMappingFactoryBase _factoryAOUT;
        ProcessVariableMappingFactoryBase _factoryVR;
        ProcessVariableMappingFactoryBase _factoryDV;
        ProcessVariableMappingFactoryBase _factorySys;
        ProcessVariableMappingFactoryBase _factoryPadding;

        public ProcessVariableMappingFactory(ControllerResourceManager resourceManager, IEnumerable<Slave> slaves)
        {
            _resourceManager = resourceManager;
            _slaves = slaves;

            // Each sub-factory gets its category combined with Rx for one direction and with Tx
            // for the other. These masks both choose the keywords in its regexes and gate which
            // keyword masks it accepts.
            _factoryAxis = new ProcessVariableMappingFactoryImpl(CreateMappingAXIS, Mask.Axis | Mask.Rx, Mask.Axis | Mask.Tx);
            _factoryDIN = new ProcessVariableMappingFactoryImpl(CreateMappingDIN, Mask.Din | Mask.Rx, Mask.Din | Mask.Tx);
            _factoryDOUT = new ProcessVariableMappingFactoryImpl(CreateMappingDOUT, Mask.Dout | Mask.Rx, Mask.Dout | Mask.Tx);
            _factoryAIN = new ProcessVariableMappingFactoryImpl(CreateMappingAIN, Mask.Ain | Mask.Rx, Mask.Ain | Mask.Tx);
            _factoryAOUT = new ProcessVariableMappingFactoryImpl(CreateMappingAOUT, Mask.Aout | Mask.Rx, Mask.Aout | Mask.Tx);
            _factoryVR = new ProcessVariableMappingFactoryImpl(CreateMappingVR, Mask.Vr | Mask.Rx, Mask.Vr | Mask.Tx);
            _factoryDV = new ProcessVariableMappingFactoryImpl(CreateMappingDV, Mask.Dv | Mask.Rx, Mask.Dv | Mask.Tx);
            _factorySys = new ProcessVariableMappingFactoryImpl(CreateMappingSys, Mask.Sys | Mask.Rx, Mask.Sys | Mask.Tx);
            _factoryPadding = new ProcessVariableMappingFactoryImpl(CreateMappingPadding, ProcessVariableMappingFactory.Mask.Rx, ProcessVariableMappingFactory.Mask.Tx);
        }

        /// <summary>
        /// Returns null for an empty target, a PDO configuration without a device, or a device that
        /// no slave given at construction holds. Otherwise the first sub-factory that accepts the
        /// keyword wins. The keyword's own direction is replaced by isRx, and DOUT and AOUT are
        /// tried only for Rx while DIN and AIN are tried only for Tx. Example: "DIN" with isRx true
        /// fails every category check and ends as a padding mapping. The dictionary lookup is
        /// case-sensitive, so an unknown or differently cased keyword yields null.
        /// </summary>
        public Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping CreateDefaultMapping(Pdo pdo, string target, bool isRx)
        {
            if(string.IsNullOrEmpty(target))
            {
                return null;
            }

            if(pdo.Config.Device == null)
            {
                return null;
            }

            var deviceProxy = _slaves.FirstOrDefault(s => s.Device == pdo.Config.Device);
            if(deviceProxy == null)
            {
                return null;
            }

            Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping mapping;

            // check AXIS
            mapping = _factoryAxis.CreateDefaultMapping(_resourceManager, deviceProxy, pdo, target, isRx);
            if(mapping != null)
            {
                return mapping;
            }

            // check DIN or DOUT
            if(isRx)
            {
                mapping = _factoryDOUT.CreateDefaultMapping(_resourceManager, deviceProxy, pdo, target, isRx);
            }
            else
            {
                mapping = _factoryDIN.CreateDefaultMapping(_resourceManager, deviceProxy, pdo, target, isRx);
            }
            if (mapping != null) 
            {
                return mapping;
            }

            // check AIN or AOUT
            if(isRx)
            {
                mapping = _factoryAOUT.CreateDefaultMapping(_resourceManager, deviceProxy, pdo, target, isRx);
            }
            else
            {
                mapping = _factoryAIN.CreateDefaultMapping(_resourceManager, deviceProxy, pdo, target, isRx);
            }
            if (mapping != null) 
            {
                return mapping;
            }

            // check VR 
            mapping = _factoryVR.CreateDefaultMapping(_resourceManager, deviceProxy, pdo, target, isRx);
            if (mapping != null) 
            {
                return mapping;
            }

            // check DV
            mapping = _factoryDV.CreateDefaultMapping(_resourceManager, deviceProxy, pdo, target, isRx);
            if (mapping != null) 
            {
                return mapping;
            }

            // check Sys
            mapping = _factorySys.CreateDefaultMapping(_resourceManager, deviceProxy, pdo, target, isRx);
            if (mapping != null) 
            {
                return mapping;
            }

            return _factoryPadding.CreateDefaultMapping(_resourceManager, deviceProxy, pdo, target, isRx);
       }

        /// <summary>
        /// Parses a variable name through the same fixed order, with each sub-factory applying its
        /// own regex for the requested direction. A name that matches no pattern, or that names a
        /// node with no slave, returns null.
        /// </summary>
        public Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping CreateMapping(string variableName, bool isRx)
        {
            Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping mapping;

            // check AXIS
            mapping = _factoryAxis.CreateMapping(_resourceManager, _slaves, variableName, isRx);
            if (mapping != null)
            {
                return mapping;
            }

            // check DIN or DOUT
            if (isRx)
            {
                mapping = _factoryDOUT.CreateMapping(_resourceManager, _slaves, variableName, isRx);
            }
            else
            {
                mapping = _factoryDIN.CreateMapping(_resourceManager, _slaves, variableName, isRx);
            }
            if (mapping != null)
            {
                return mapping;
            }

            // check AIN or AOUT
            if(isRx)
            {
                mapping = _factoryAOUT.CreateMapping(_resourceManager, _slaves, variableName, isRx);
            }
            else
            {
                mapping = _factoryAIN.CreateMapping(_resourceManager, _slaves, variableName, isRx);
            }
            if (mapping != null)
            {
                return mapping;
            }

            // check VR 
            mapping = _factoryVR.CreateMapping(_resourceManager, _slaves, variableName, isRx);
            if (mapping != null)
            {
                return mapping;
            }

            // check DV
            mapping = _factoryDV.CreateMapping(_resourceManager, _slaves, variableName, isRx);
            if (mapping != null)
            {
                return mapping;
            }

            // check Sys
            mapping = _factorySys.CreateMapping(_resourceManager, _slaves, variableName, isRx);
            if (mapping != null)
            {
                return mapping;
            }

            return _factoryPadding.CreateMapping(_resourceManager, _slaves, variableName, isRx);
        }

        /// <summary>
        /// Yields every keyword whose table mask contains all bits of mask. Mask.None yields all
        /// keywords. Mask.All yields none, because each keyword carries at most one category bit.
        /// </summary>
        public static IEnumerable<string> ListTargets(Mask mask)
        {
            return _keywords.Keys.Where(k => { return (_keywords[k] & mask) == mask; });
        }

        #region # Private
        /// <summary>
        /// Builds an unanchored pattern of the form NODE&lt;n&gt;.&lt;slave
        /// type&gt;.[AXIS&lt;i&gt;.&lt;mode&gt;.]&lt;CoE index&gt;.&lt;keyword&gt;[&lt;index&gt;],
        /// where the AXIS segment is required when mask includes Axis and optional otherwise.
        /// Example: with Dout|Rx, "NODE2.IO_8.0x7000:01.DOUT5" gives node_index 2, slave_type IO_8,
        /// coe_index 0x7000:01, target DOUT and index 5.
        /// </summary>
        private static string BuildProcessVariableMappingRegex(Mask mask)
        {
            var builder = new StringBuilder();

            // NODE
            builder.Append(@"NODE(?<node_index>[\d]+)\.(?<slave_type>[_\w]+)\."); // always exist
            
            // AXIS
            if((mask & Mask.Axis) == Mask.Axis)
            {
                builder.Append(@"AXIS(?<axis_index>[\d-]+)\.(?<control_mode>[_\w]+)\."); // always exist
            }
            else
            {
                builder.Append(@"(?<optional_axis>AXIS(?<axis_index>[\d-]+)\.(?<control_mode>[_\w]+)\.)?");
            }

            // COE 
            string keywordAlternatives = Jalvador.BaseLib.EnumerableToStringFormatter.Format(_keywords.Where(k => { return (k.Value & mask) == mask; }).Select(k => { return k.Key; }), "|");

            // The CoE index admits digits, x, colon and hex letters, in either case under
            // IgnoreCase.
            builder.Append(@"(?<coe_index>[\d:xabcdef]+)\.(?<target>");
            builder.Append(keywordAlternatives);
            builder.Append(@")(?<index>\d+)?");

            return builder.ToString();
        }

        /// <summary>
        /// All creators share one signature so that any of them can serve as a sub-factory
        /// delegate; only this one uses the axis argument, and the others drop it.
        /// </summary>
        private static Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping CreateMappingAXIS(ControllerResourceManager resourceManager, Slave slave, Axis axis, string coe_address, string pdo, Mask mask)
        {
            return new ProcessVariableMappingAXIS(resourceManager, slave, axis, coe_address, pdo, mask);
        }

        private static Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping CreateMappingDIN(ControllerResourceManager resourceManager, Slave slave, Axis axis, string coe_address, string pdo, Mask mask)
        {
            return new ProcessVariableMappingDigitalInput(resourceManager, slave, coe_address, pdo, mask);
        }

        private static Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping CreateMappingDOUT(ControllerResourceManager resourceManager, Slave slave, Axis axis, string coe_address, string pdo, Mask mask)
        {
            return new ProcessVariableMappingDigitalOutput(resourceManager, slave, coe_address, pdo, mask);
        }

        private static Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping CreateMappingAIN(ControllerResourceManager resourceManager, Slave slave, Axis axis, string coe_address, string pdo, Mask mask)
        {
            return new ProcessVariableMappingAnalogueInput(resourceManager, slave, coe_address, pdo, mask);
        }

        private static Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping CreateMappingAOUT(ControllerResourceManager resourceManager, Slave slave, Axis axis, string coe_address, string pdo, Mask mask)
        {
            return new ProcessVariableMappingAnalogueOutput(resourceManager, slave, coe_address, pdo, mask);
        }

        private static Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping CreateMappingVR(ControllerResourceManager resourceManager, Slave slave, Axis axis, string coe_address, string pdo, Mask mask)
        {
            return new ProcessVariableMappingVR(resourceManager, slave, coe_address, pdo, mask);
        }

        private static Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping CreateMappingDV(ControllerResourceManager resourceManager, Slave slave, Axis axis, string coe_address, string pdo, Mask mask)
        {
            return new ProcessVariableMappingDV(resourceManager, slave, coe_address, pdo, mask);
        }

        private static Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping CreateMappingSys(ControllerResourceManager resourceManager, Slave slave, Axis axis, string coe_address, string pdo, Mask mask)
        {
            return new ProcessVariableMappingSys(resourceManager, slave, coe_address, pdo, mask);
        }

        private static Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping CreateMappingPadding(ControllerResourceManager resourceManager, Slave slave, Axis axis, string coe_address, string pdo, Mask mask)
        {
            return new ProcessVariableMappingPadding(resourceManager, slave, coe_address, pdo, mask);
        }

        /// <summary>
        /// Maps each target name to its category bit, its usual direction and, for names that take
        /// a numeric suffix, NeedIndex. PADDING has no category and both directions, so it appears
        /// in the Rx and Tx lists alike. Both creation paths replace the stored direction with the
        /// requested one.
        /// </summary>
        private static Dictionary<string, Mask> _keywords = new Dictionary<string, Mask>()
        {
            { "PADDING", Mask.Rx | Mask.Tx },
            { "AOUT", Mask.Aout | Mask.Rx | Mask.NeedIndex },
            { "CTRL_WORD", Mask.Axis | Mask.Rx },
            { "DOUT", Mask.Dout | Mask.Rx | Mask.NeedIndex },
            { "MAX_PROFILE_VELOCITY", Mask.Axis | Mask.Rx },
            { "NEGATIVE_TORQUE_LIMIT", Mask.Axis | Mask.Rx },
            { "POSITIVE_TORQUE_LIMIT", Mask.Axis | Mask.Rx },
            { "PROBE_CONFIG", Mask.Axis | Mask.Rx },
            { "PROBE_ENABLE", Mask.Axis | Mask.Rx },
            { "PTR_RX", Mask.Sys | Mask.Rx | Mask.NeedIndex },
            { "SOE_CTRL_WORD", Mask.Axis | Mask.Rx },
            { "TARGET_CTRL_MODE", Mask.Axis | Mask.Rx },
            { "TARGET_CURRENT", Mask.Axis | Mask.Rx },
            { "TARGET_DPOS", Mask.Axis | Mask.Rx },
            { "TARGET_DRIVE_PARAM", Mask.Axis | Mask.Rx },
            { "TARGET_FE", Mask.Axis | Mask.Rx },
            { "TARGET_MAX_CURRENT", Mask.Axis | Mask.Rx },
            { "TARGET_MAX_TORQUE", Mask.Axis | Mask.Rx },
            { "TARGET_MAX_SPEED", Mask.Axis | Mask.Rx },
            { "TARGET_MIN_SPEED", Mask.Axis | Mask.Rx },
            { "TARGET_POS", Mask.Axis | Mask.Rx },
            { "TARGET_PROFILE_ACCEL", Mask.Axis | Mask.Rx },
            { "TARGET_PROFILE_SPEED", Mask.Axis | Mask.Rx },
            { "TARGET_SLV_PARAM", Mask.Sys | Mask.Rx },
            { "TARGET_SPEED", Mask.Axis | Mask.Rx },
            { "TARGET_TORQUE", Mask.Axis | Mask.Rx },
            { "TARGET_TOUCH_PROBE_CMD", Mask.Axis | Mask.Rx },
            { "TARGET_VR_FLOAT32", Mask.Vr | Mask.Rx | Mask.NeedIndex },
            { "TARGET_VR_FLOAT64", Mask.Vr | Mask.Rx | Mask.NeedIndex },
            { "TARGET_VR_BIT", Mask.Vr | Mask.Rx | Mask.NeedIndex },
            { "TARGET_VR_INT", Mask.Vr | Mask.Rx | Mask.NeedIndex },
            { "TARGET_VR_MAPPED", Mask.Vr | Mask.Rx | Mask.NeedIndex },
            { "TARGET_VR_UINT", Mask.Vr | Mask.Rx | Mask.NeedIndex },
            { "TARGET_WRITE_ESC", Mask.Sys | Mask.Rx },
            { "TOUCH_PROBE_FUNCTION", Mask.Axis | Mask.Rx },
            { "TARGET_DV_CH", Mask.Dv | Mask.Rx | Mask.NeedIndex },
            { "NODE_CTRL_WORD", Mask.Dv | Mask.Rx | Mask.NeedIndex },

            { "ACTUAL_CTRL_MODE", Mask.Axis | Mask.Tx },
            { "ACTUAL_CURRENT", Mask.Axis | Mask.Tx },
            { "ACTUAL_DRIVE_PARAM", Mask.Axis | Mask.Tx },
            { "ACTUAL_FE", Mask.Axis | Mask.Tx },
            { "ACTUAL_POS_ENC", Mask.Axis | Mask.Tx },
            { "ACTUAL_POS", Mask.Axis | Mask.Tx },
            { "ACTUAL_SLV_PARAM", Mask.Sys | Mask.Tx },
            { "ACTUAL_SPEED", Mask.Axis | Mask.Tx },
            { "ACTUAL_TORQUE", Mask.Axis | Mask.Tx },
            { "ACTUAL_TOUCH_PROBE_CMD", Mask.Axis | Mask.Tx },
            { "ACTUAL_VR_FLOAT32", Mask.Vr | Mask.Tx | Mask.NeedIndex },
            { "ACTUAL_VR_FLOAT64", Mask.Vr | Mask.Tx | Mask.NeedIndex },
            { "ACTUAL_VR_BIT", Mask.Vr | Mask.Tx | Mask.NeedIndex },
            { "ACTUAL_VR_INT", Mask.Vr | Mask.Tx | Mask.NeedIndex },
            { "ACTUAL_VR_MAPPED", Mask.Vr | Mask.Tx | Mask.NeedIndex },
            { "ACTUAL_VR_UINT", Mask.Vr | Mask.Tx | Mask.NeedIndex },
            { "ACTUAL_AIN", Mask.Ain | Mask.Tx | Mask.NeedIndex },
            { "DIN", Mask.Din | Mask.Tx | Mask.NeedIndex },
            { "ERR_STATUS", Mask.Sys | Mask.Tx },
            { "PTR_TX", Mask.Sys | Mask.Tx | Mask.NeedIndex },
            { "READ_ESC", Mask.Sys | Mask.Tx },
            { "SOE_STATUS_WORD", Mask.Axis | Mask.Tx },
            { "STATUS_WORD", Mask.Axis | Mask.Tx },
            { "TOUCH_PROBE_STATUS", Mask.Axis | Mask.Tx },
            { "TOUCH_PROBE1_POS1", Mask.Axis | Mask.Tx },
            { "TOUCH_PROBE1_POS2", Mask.Axis | Mask.Tx },
            { "TOUCH_PROBE2_POS1", Mask.Axis | Mask.Tx },
            { "TOUCH_PROBE2_POS2", Mask.Axis | Mask.Tx },
            { "ACTUAL_DV_CH_STATUS_WORD", Mask.Dv | Mask.Tx | Mask.NeedIndex },
            { "ACTUAL_DV_CH", Mask.Dv | Mask.Tx | Mask.NeedIndex },
            { "NODE_STATUS_WORD", Mask.Dv | Mask.Tx | Mask.NeedIndex }
        };

        /// <summary>
        /// Sub-factory for one category: holds the creator delegate, the category mask for each
        /// direction and one compiled, case-insensitive regex per direction built from those masks.
        /// </summary>
        private class ProcessVariableMappingFactoryImpl : ProcessVariableMappingFactoryBase
        {
            Func<ControllerResourceManager, Slave, Axis, string, string, ProcessVariableMappingFactory.Mask, Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping> _creator;
            Regex _regexRx;
            Regex _regexTx;
            Mask _maskRx;
            Mask _maskTx;

            public ProcessVariableMappingFactoryImpl(Func<ControllerResourceManager, Slave, Axis, string, string, ProcessVariableMappingFactory.Mask, Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping> creator, Mask maskRx, Mask maskTx)
            {
                _creator = creator;
                _maskRx = maskRx;
                _maskTx = maskTx;

                _regexRx = new Regex(ProcessVariableMappingFactory.BuildProcessVariableMappingRegex(_maskRx), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
                _regexTx = new Regex(ProcessVariableMappingFactory.BuildProcessVariableMappingRegex(_maskTx), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
            }

            /// <summary>
            /// Accepts the keyword only if the table holds it in exact case and, once the direction
            /// bit is forced to match isRx, its mask contains every bit of this factory's mask for
            /// that direction. Example: ACTUAL_POS (Axis|Tx) with isRx true becomes Axis|Rx and
            /// passes the axis factory's Rx check.
            /// </summary>
            public override ProcessVariableMapping CreateDefaultMapping(ControllerResourceManager resourceManager, Slave slave, Pdo pdo, string mapping, bool isRx)
            {
                var mask = Mask.None;
                if(!_keywords.TryGetValue(mapping, out mask))
                {
                    return null;
                }

                if(isRx)
                {
                    mask |= Mask.Rx;
                    mask &= ~Mask.Tx;

                    if((mask & _maskRx) != _maskRx)
                    {
                        return null;
                    }
                }
                else
                {
                    mask |= Mask.Tx;
                    mask &= ~Mask.Rx;

                    if((mask & _maskTx) != _maskTx)
                    {
                        return null;
                    }
                }

                // For axis keywords, the PDO's AxisOffset picks one of the axes the resource
                // manager holds for the slave's device; a negative offset returns null, and
                // int.Parse throws on an offset that is not an integer.
                Axis axis = null;
                if((mask & Mask.Axis) == Mask.Axis)
                {
                    var axisOffset = int.Parse(pdo.AxisOffset);
                    if(axisOffset < 0)
                    {
                        return null;
                    }

                    var axesCollection = resourceManager.GetAxesFor(slave.Device);
                    // Adds axes until the offset fits. For example, offset 2 with one axis listed
                    // takes element 2 once two more axes are counted. The loop ends only when
                    // axesCollection, read once before it, reports more than axisOffset entries.
                    while(axis == null)
                    {
                        if(axisOffset >= 0 && axisOffset < axesCollection.Count())
                        {
                            axis = axesCollection.ElementAt(axisOffset);
                        }
                        else
                        {
                            resourceManager.AddAxis(-1, slave.Device.ControlMode, slave.Device);
                        }
                    }
                }

                // The PDO's effective address becomes the mapping's CoE address, and the keyword
                // becomes its target.
                var address = pdo.AddressEffective;

                return _creator(resourceManager, slave, axis, address, mapping, mask);
            }

            public override Jalvador.EtherCATLib.Models.EniWrapper.ProcessVariableMapping CreateMapping(ControllerResourceManager resourceManager, IEnumerable<Slave> slaves, string variableName, bool isRx)
            {
                // Match searches rather than anchors, so text before NODE or after the index does
                // not stop a match.
                var match = (isRx ? _regexRx : _regexTx).Match(variableName);

                if(!match.Success)
                {
                    return null;
                }

                if(!match.Groups["node_index"].Success)
                {
                    return null;
                }

                var nodeIndex = int.Parse(match.Groups["node_index"].Value);
                // Node numbers are negated auto-increment addresses: NODE3 selects the slave whose
                // AutoIncAddr is -3.
                var slave = slaves.FirstOrDefault(s => -(s.AutoIncAddr) == nodeIndex);
                if(slave == null)
                {
                    return null;
                }

                if(!match.Groups["slave_type"].Success)
                {
                    return null;
                }

                var slaveType = match.Groups["slave_type"].Value;

                // Writes the parsed slave type onto the device as a side effect, before the rest
                // of the name is resolved.
                slave.Device.SlaveType = slaveType;

                if(!match.Groups["target"].Success)
                {
                    return null;
                }

                var target = match.Groups["target"].Value;

                var mask = isRx ? _maskRx : _maskTx;
                // Because the regex ignores case, the matched target is mapped back to its table
                // spelling to look up the mask, and the direction bit is then forced to the
                // requested one. The creator still receives the target text as written in the
                // name.
                var keyword = _keywords.Keys.FirstOrDefault(k => string.Equals(k, target, StringComparison.OrdinalIgnoreCase)) ?? target;
                _keywords.TryGetValue(keyword, out mask);
                if(isRx)
                {
                    mask |= Mask.Rx;
                    mask &= ~Mask.Tx;
                }
                else
                {
                    mask |= Mask.Tx;
                    mask &= ~Mask.Rx;
                }

                if(!match.Groups["coe_index"].Success)
                {
                    return null;
                }

                var coeIndex = match.Groups["coe_index"].Value;

                Axis axis = null;
                // An axis segment, required for axis names and optional for the others, passes its
                // index and control mode to AddAxis for the slave's device, and the returned axis
                // is used. The index group admits minus signs, so AXIS-1 parses as -1.
                if(match.Groups["axis_index"].Success && match.Groups["control_mode"].Success)
                {
                    var axisIndex = int.Parse(match.Groups["axis_index"].Value);
                    var controlMode = match.Groups["control_mode"].Value;
                    axis = resourceManager.AddAxis(axisIndex, controlMode, slave.Device);
                }

                // A trailing number is stored only on mappings whose mask has NeedIndex; otherwise
                // Index stays -1. Example: DOUT5 sets Index 5, while TARGET_POS7 keeps -1.
                var index = -1;
                if(match.Groups["index"].Success)
                {
                    index = int.Parse(match.Groups["index"].Value);
                }
          
                var mapping = _creator(resourceManager, slave, axis, coeIndex, target, mask);
                if(mapping != null && index >= 0 && mapping.NeedsIndex)
                {
                    mapping.Index = index;
                }

                return mapping;
            }
        }
        #endregion # Private
    }
}
