/*
 * Holds the list of Modbus configurations belonging to a design, plus an optional active one, and
 * converts them to and from the HmiModbusModelRoot data model. Each method that adds, removes,
 * replaces, clears or switches configurations calls SetContentModified on the design when one is
 * present. Static helpers format and parse register addresses according to the
 * ModbusAddressingMode setting, adding the register-type digit for the prefixed modes. SampleModel
 * builds a small design-free model holding one of each kind of item.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    public class HmiModbusModelVM : NotifyPropertyChangedBase
    {
        ObservableCollectionEx<ModbusConfigVM> _configs =
            new ObservableCollectionEx<ModbusConfigVM>();

        public DesignItem Design { get; }

        private ModbusConfigVM _activeConfig;
        /// <summary>
        /// The field is updated before either config is notified, so when old and new configs
        /// re-read their active state they already see the new value.
        /// </summary>
        public ModbusConfigVM ActiveConfig
        {
            get { return _activeConfig; }
            set
            {
                if (_activeConfig != value)
                {
                    var oldActiveModel = _activeConfig;
                    _activeConfig = value;
                    NotifyPropertyChanged(nameof(ActiveConfig));
                    Design?.SetContentModified();
                    oldActiveModel?.RaiseNotifyIsActiveChanged();
                    value?.RaiseNotifyIsActiveChanged();
                }
            }
        }

        public IEnumerable<ModbusConfigVM> Configs => _configs;
        public ModbusConfigVM AddConfig(string name)
        {
            var newConfig = new ModbusConfigVM(this, name);
            _configs.Add(newConfig);
            Design?.SetContentModified();
            return newConfig;
        }
        /// <summary>
        /// The copy is made by round-tripping the source through its data model into a new
        /// ModbusConfigVM and then renaming it; an empty or null name from the dialog cancels and
        /// returns null without changing the list.
        /// </summary>
        public ModbusConfigVM CopyConfig(System.Windows.FrameworkElement fe, ModbusConfigVM config)
        {
            var newCfgName = ChooseConfigName(fe, config.Name);
            if (string.IsNullOrEmpty(newCfgName))
                return null;
            var newCfg = config.ToDataModel();
            var newCfgVM = new ModbusConfigVM(this, newCfg);
            newCfgVM.Name = newCfgName;
            _configs.Add(newCfgVM);
            Design?.SetContentModified();
            return newCfgVM;
        }

        /// <summary>
        /// Clearing ActiveConfig first ensures the active reference never points at a config that
        /// is no longer in the list; the return value tells whether the config was found and
        /// removed.
        /// </summary>
        public bool RemoveConfig(ModbusConfigVM cfg)
        {
            if (ActiveConfig == cfg)
                ActiveConfig = null;
            Design?.SetContentModified();
            return _configs.Remove(cfg);
        }

        public void Clear()
        {
            ActiveConfig = null;
            _configs.Clear();
            Design?.SetContentModified();
        }

        /// <summary>
        /// The new config takes the old one's position, and the active selection moves with it; an
        /// unknown oldCfg leaves everything untouched and returns false.
        /// </summary>
        public bool ReplaceConfig(ModbusConfigVM oldCfg, ModbusConfigVM newCfg)
        {
            var idx = _configs.IndexOf(oldCfg);
            if (idx >= 0)
            {
                _configs[idx] = newCfg;
                if (ActiveConfig == oldCfg)
                    ActiveConfig = newCfg;
                Design?.SetContentModified();
                return true;
            }
            return false;
        }


        public HmiModbusModelVM(DesignItem design)
        {
            Design = design;
        }

        /// <summary>
        /// A null root, null Configs or empty array yields an empty model. The saved active name is
        /// matched case-insensitively, so "config1" selects "Config1"; no match leaves ActiveConfig
        /// null.
        /// </summary>
        public HmiModbusModelVM(DesignItem design, HmiModbusModelRoot root)
            : this(design)
        {
            if (root != null)
            {
                var configs = root.Configs;
                if (configs != null)
                {
                    if (configs.Configs != null && configs.Configs.Length != 0)
                    {
                        foreach (var cfg in configs.Configs)
                            _configs.Add(new ModbusConfigVM(this, cfg));
                    }
                    if (!string.IsNullOrEmpty(configs.ActiveConfig))
                        ActiveConfig = _configs.FirstOrDefault((c) => string.Equals(c.Name, configs.ActiveConfig, System.StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        /// <summary>
        /// An empty model produces a root whose Configs stays null, which the loading constructor
        /// accepts; otherwise the configs are saved in list order with the active config's name.
        /// </summary>
        public HmiModbusModelRoot ToDataModel()
        {
            var modelClone = new HmiModbusModelRoot();
            if (_configs.Any())
            {
                var configs = modelClone.Configs = new ModbusConfigs();
                configs.Configs = new ModbusConfig[_configs.Count];
                for (int i = 0; i < _configs.Count; i++)
                    configs.Configs[i] = _configs[i].ToDataModel();
                configs.ActiveConfig = ActiveConfig?.Name;
            }
            return modelClone;
        }

        public bool HasContents => _configs.Any();

        /// <summary>
        /// The config being renamed is passed along with its current name, whereas the copy
        /// overload passes null because the new name belongs to no existing item.
        /// </summary>
        public string ChooseConfigName(System.Windows.FrameworkElement sender, ModbusConfigVM config)
        {
            return ModbusNamedBaseVM.ChooseName(sender, _configs, config.Name, config, Localizable.StrRenameModbusConfiguration, Localizable.StrEnterNewConfigurationName);
        }

        public string ChooseConfigName(System.Windows.FrameworkElement sender, string startName)
        {
            return ModbusNamedBaseVM.ChooseName(sender, _configs, startName, null, Localizable.StrRenameModbusConfiguration, Localizable.StrEnterNewConfigurationName);
        }



        #region PDU address helpers: hex or 1-based 4-/5-digit values
        /// <summary>
        /// Each register type maps to its conventional Modbus prefix digit; an unknown type gives
        /// '?', which parsing can never match.
        /// </summary>
        static char AddressPrefix(ModbusRegisterType regType)
        {
            switch (regType)
            {
                case ModbusRegisterType.DiscreteInputs: return '1';
                case ModbusRegisterType.Coils: return '0';
                case ModbusRegisterType.InputRegisters: return '3';
                case ModbusRegisterType.HoldingRegisters: return '4';
                default:
                    return '?';
            }
        }

        /// <summary>
        /// Zero-based register 9 of the holding registers is shown as "4x0009" in hex mode, "40010"
        /// in 4-digit mode, "400010" in 5-digit mode and "9" in plain mode; the decimal modes add 1
        /// because they are one-based.
        /// </summary>
        public static string PDUIndexToString(ushort regIndex, ModbusRegisterType regType)
        {
            switch (Settings.Default.ModbusAddressingMode)
            {
                case ModbusAddressingMode.Hex:
                    return string.Format("{0}x{1:X4}", AddressPrefix(regType), regIndex);
                case ModbusAddressingMode._4d:
                    return string.Format("{0}{1:D4}", AddressPrefix(regType), regIndex + 1);
                case ModbusAddressingMode._5d:
                    return string.Format("{0}{1:D5}", AddressPrefix(regType), regIndex + 1);
                default:
                    break;
            }
            return regIndex.ToString();
        }

        /// <summary>
        /// Parses the formats written by PDUIndexToString and returns a localized message when
        /// parsing fails. The prefix digit must match the register type, so "30010" is rejected
        /// when a holding register is expected. Hex mode needs exactly six characters with 'x' in
        /// either case: "4x00FF" gives 255. The decimal modes subtract 1, so "40010" or "400010"
        /// give 9, while "40000" becomes -1 and is rejected as out of range. Plain mode accepts any
        /// 0 to 65535 value.
        /// </summary>
        public static bool PDUIndexFromString(string strIndex, ModbusRegisterType regType, out ushort value, out string errorMsg)
        {
            switch (Settings.Default.ModbusAddressingMode)
            {
                case ModbusAddressingMode.Hex:
                    if (strIndex.Length == 6 && strIndex[0] == AddressPrefix(regType) && char.ToLower(strIndex[1]) == 'x')
                    {
                        if (ushort.TryParse(strIndex.Substring(2), System.Globalization.NumberStyles.HexNumber,
                                                                   System.Globalization.NumberFormatInfo.InvariantInfo, out value))
                        {
                            errorMsg = null;
                            return true;
                        }
                        errorMsg = Localizable.StrInvalidHexadecimalValue;
                    }
                    else
                    {
                        errorMsg = Localizable.StrExpectingFourDigitHexadecimalValueInFormatTxNNNNWithObjectTypeAsADigitBefore_x_;
                    }
                    break;

                case ModbusAddressingMode._4d:
                    if (strIndex.Length == 5 && strIndex[0] == AddressPrefix(regType) && int.TryParse(strIndex.Substring(1), out int ix4))
                    {
                        ix4--;
                        if (ix4 >= 0)
                        {
                            value = (ushort)ix4;
                            errorMsg = null;
                            return true;
                        }
                        errorMsg = Localizable.StrObjectIndexShouldBeInRange_1_9999_;
                    }
                    else
                    {
                        errorMsg = Localizable.StrInvalidObjectIndexFormat;
                    }
                    break;

                case ModbusAddressingMode._5d:
                    if (strIndex.Length == 6 && strIndex[0] == AddressPrefix(regType) && int.TryParse(strIndex.Substring(1), out int ix5))
                    {
                        ix5--;
                        if (ix5 >= 0 && ix5 < 65536)
                        {
                            value = (ushort)ix5;
                            errorMsg = null;
                            return true;
                        }
                        errorMsg = Localizable.StrObjectIndexShouldBeInRange_1_65536_;
                    }
                    else
                    {
                        errorMsg = Localizable.StrInvalidObjectIndexFormat;
                    }
                    break;

                default: // PDU
                    if (ushort.TryParse(strIndex, out value))
                    {
                        errorMsg = null;
                        return true;
                    }
                    errorMsg = Localizable.StrObjectIndexShouldBeNumberInRange_0_65535_;
                    break;
            }

            // Every failure path reaches this point, so value is reset to 0 even where TryParse
            // had already written it.
            value = 0;
            return false;
        }
        #endregion

        /// <summary>
        /// A null design means none of the calls below report content changes; the server gets ten
        /// coils with one Bool binding at index 1000, and the timer reads a holding register
        /// through the "TcpClient" client.
        /// </summary>
        public static HmiModbusModelVM SampleModel()
        {
            var sampleModel = new HmiModbusModelVM(null);
            var cfg = sampleModel.AddConfig("Config1");
            cfg.AddNewSerialMaster("SerialMaster", null);
            cfg.AddNewSerialSlave("SerialSlave", null);
            cfg.AddNewTcpClient("TcpClient", null);
            var server = cfg.AddNewTcpServer("TcpServer", null);
            server.RegRanges.CountCoils = 10;
            server.AddBinding(ModbusRegisterType.Coils, ModbusValueType.Bool, 0, 1000, 0);
            var timer = cfg.AddNewTimer("Timer", null);
            timer.AddAction("TcpClient", 1, ModbusCommand.Read, ModbusRegisterType.HoldingRegisters, ModbusValueType.Invalid, 0, 1000, 0);
            return sampleModel;
        }

    }
}
