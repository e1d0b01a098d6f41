/*
 * Builds or extends an EtherCAT_t XML model from a Device and picks which generator subclass
 * handles a device. Generate creates an EtherCAT_t or reuses a given one, and StoreTo then appends
 * one new entry to each section: ESC config, RxPDO list, TxPDO list, SDO init command list, slave
 * config, vendor and profile. Each new entry takes the lowest unused index from NextFreeIndex, and
 * each section is sorted again afterwards. The slave config links to the ESC config, the PDO lists
 * and the init command list, so those are stored before StoreSlvCfg. The profile links to the
 * slave config index and the vendor list, so it is stored last. PreferredProfileIndex is instance
 * state that StoreProfile advances whenever it finds a clash.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.EC_EXTEND;
using Jalvador.EtherCATLib.Interfaces;
using Jalvador.EtherCATLib.Properties;

namespace Jalvador.EtherCATLib.Models
{
    //! Converts between Device structure and our xml model
    public abstract class ProfileGenerator : NotifyPropertyChangedBase, IDeviceProfileGenerator
    {
        /// <summary>
        /// Backing field for PreferredProfileIndex; StoreProfile increments it through the property
        /// until the profile number is free for this device and AType.
        /// </summary>
        int _preferredProfileIndex;

        public abstract bool CanAutoGenerate(
            Device device,
            IEnumerable<IPDOSimpleSetup> simpleRxPDOSetups,
            IEnumerable<IPDOSimpleSetup> simpleTxPDOSetups);

        /// <summary>
        /// Protected, so only derived generators can create instances.
        /// </summary>
        protected ProfileGenerator()
        {
        }

        // Note this may return instance of derived class
        public static IDeviceProfileGenerator GetProfileGenerator(Device device)
        {
            // Exact, case-sensitive match on the slave type; every other value, including null,
            // falls through to the generic generator.
            if (device.SlaveType == "SERVO")
            {
                // A servo that is either multi-axis or modular uses the multi-axis generator; only
                // a single-axis, non-modular servo gets the plain servo generator.
                if (device.IsMultiAxes || device.IsModular)
                    return Singleton<ProfileGenerator_MultiAxisServo>.Instance;
                else
                    return Singleton<ProfileGenerator_Servo>.Instance;
            }
            else
            {
                return Singleton<ProfileGenerator_Generic>.Instance;
            }
        }

        /// <summary>
        /// Starting number for the ProfileIndex written into each new profile. Because StoreProfile
        /// raises it past clashes, later calls start from the last value used.
        /// </summary>
        public int PreferredProfileIndex
        {
            get { return _preferredProfileIndex; }
            set
            {
                // Raises PropertyChanged only when the value really changes, so repeated
                // assignments of the same number send no notification.
                if (_preferredProfileIndex != value)
                {
                    _preferredProfileIndex = value;
                    this.NotifyPropertyChanged("PreferredProfileIndex");
                }
            }
        }

        /// <summary>
        /// Reacts only to a change of AType and derives ControlMode from it. Any other property
        /// change, or an AType outside the four listed values, leaves ControlMode as it is.
        /// </summary>
        public virtual void ProcessDeviceChange(Device device,  PropertyChangedEventArgs e)
        {
            if (e != null && e.PropertyName == "AType")
            {
                switch (device.AType)
                {
                    case "POSITION":
                        device.ControlMode = "CSP";
                        break;

                    case "SPEED":
                        device.ControlMode = "CSV";
                        break;

                    case "TORQUE":
                        device.ControlMode = "CST";
                        break;

                    // An encoder input has no cyclic control mode, so ControlMode is cleared
                    // rather than left at its previous value.
                    case "ENCODER_INPUT":
                        device.ControlMode = "";
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the list in a fixed order: built-in setups come first, then the predefined ones,
        /// and that order is how callers see them.
        /// </summary>
        public virtual IEnumerable<IPDOSimpleSetup> GetSimplePDOList(
            Device device,
            bool rxPDO,
            IEnumerable<IEnumerable<Pdo>> predefinedPdoConfigs)
        {
            // Add PDOs defined by profile generator (e.g. those required by axis functions)
            List<IPDOSimpleSetup> setups = new List<IPDOSimpleSetup>();
            // Built-in setups are added first, so they always come before any predefined
            // configuration in the returned list.
            setups.AddRange(PDOSimpleSetup_BuiltIn.CreateSetups(device, rxPDO));

            // Add pre-defined PDO's
            setups.AddRange(PDOSimpleSetup_Predefined.CreateSetups(device, rxPDO, predefinedPdoConfigs));

            return setups;
        }

        /// <summary>
        /// If existing is given, it is changed in place and returned, so new entries are added next
        /// to the ones already there. Otherwise a fresh EtherCAT_t is built.
        /// </summary>
        public virtual EtherCAT_t Generate(
            Device device,
            IDeviceConfig deviceConfig = null,
            EtherCAT_t existing = null,
            bool includeRevision = false)
        {
            EtherCAT_t data = existing;

            if (data == null)
                data = new EtherCAT_t();

            // includeRevision is passed through to StoreProfile, which decides whether the
            // profile's Rev holds the device revision or "0".
            StoreTo(device, data, includeRevision);
            return data;
        }

        /// <summary>
        /// Stops at the first module that is used and fails, and reports that module and its
        /// message. Modules with IsUsed false are never validated. Each Validate call overwrites
        /// errorMessage, so a successful result carries whatever the last used module wrote. A null
        /// config throws when Modules is read.
        /// </summary>
        public virtual bool ValidateModuleConfig(
            Device device, IDeviceConfig config, out IDeviceModuleConfig errorModule, out string errorMessage)
        {
            errorModule = null;
            errorMessage = string.Empty;

            foreach (var module in config.Modules)
            {
                if (!module.IsUsed)
                    continue;

                if (!module.Validate(out errorMessage))
                {
                    errorModule = module;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses both strings with Device.ParseHexDecValue and compares the numbers, so two
        /// spellings that parse to the same value count as the same vendor.
        /// </summary>
        static bool CompareVid(string a, string b)
        {
            uint a_ = Device.ParseHexDecValue(a);
            uint b_ = Device.ParseHexDecValue(b);
            return a_ == b_;
        }

        /// <summary>
        /// Each section is copied into a List, extended by one entry and written back as a sorted
        /// array. Entries already present are kept unchanged.
        /// </summary>
        void StoreTo(Device device, EtherCAT_t data, bool includeRevision = false)
        {
            // An empty or missing version is set to "1.0.0"; any version already present is kept.
            if (string.IsNullOrEmpty(data.Version))
                data.Version = "1.0.0";

            // Create new ESC config or use existing one

            var cfg = new EscCfg_t();

            // The ESC config object is created even when the device has no sync managers, because
            // StoreSlvCfg needs an instance to link to. It only gets an index and is added to
            // EscCfgs when sync managers exist.
            if (device.SyncManagers != null && device.SyncManagers.Any())
            {
                var escCfgList = new List<EscCfg_t>();

                if (data.EscCfgs != null)
                    escCfgList.AddRange(data.EscCfgs);

                StoreESC(device, cfg, escCfgList);

                var newEscCfgList = escCfgList.ToList();
                newEscCfgList.Sort((a, b) => a.Index.CompareTo(b.Index));
                data.EscCfgs = newEscCfgList.ToArray();
            }

            // Create new RXPDO or use existing one
            var rxPdo = new Pdo_t();

            // The Pdo_t instances above are always created and later linked by name from the slave
            // config. They are filled and stored only when the device has the matching PDO
            // assignment.
            if (device.RxPDO != null)
            {
                var rxPdoList = new List<Pdo_t>();

                if (data.RxPdos != null)
                    rxPdoList.AddRange(data.RxPdos);

                StorePDO(device, rxPdo, device.RxPDO, rxPdoList);

                var newRxPdoList = rxPdoList.ToList();
                newRxPdoList.Sort((a, b) => a.Index.CompareTo(b.Index));
                data.RxPdos = newRxPdoList.ToArray();
            }

            // Create new TXPDO or use existing one
            var txPdo = new Pdo_t();

            if (device.TxPDO != null)
            {
                var txPdoList = new List<Pdo_t>();

                if (data.TxPdos != null)
                    txPdoList.AddRange(data.TxPdos);

                StorePDO(device, txPdo, device.TxPDO, txPdoList);

                var newTxPdoList = txPdoList.ToList();
                newTxPdoList.Sort((a, b) => a.Index.CompareTo(b.Index));
                data.TxPdos = newTxPdoList.ToArray();
            }

            // Store Legacy init commands
            var sdoInitCmdList = new List<SdoInitCmd_t>();
            // The init command list is always stored, even with zero CoE commands, because
            // StoreSlvCfg throws if it gets no init command object.
            SdoInitCmd_t sdoInitCmds = null;

            if (data.SdoInitCmds != null)
                sdoInitCmdList.AddRange(data.SdoInitCmds);

            // Legacy: Just one of these per .xml file
            sdoInitCmds = new SdoInitCmd_t();
            // Must run before StoreSlvCfg, because it may rename device.InitCmdName, and the slave
            // config links to the final name.
            StoreSdoInitCmds_Obsolete(device, sdoInitCmds, sdoInitCmdList);
            var newSdoInitCmdList = sdoInitCmdList.ToList();
            newSdoInitCmdList.Sort((a, b) => a.Index.CompareTo(b.Index));
            data.SdoInitCmds = newSdoInitCmdList.ToArray();

            // Create new slaveConfig entry
            var slvCfgList = new List<SlvCfg_t>();
            int slvCfgIndex = -1;

            if (data.SlvCfgs != null)
                slvCfgList.AddRange(data.SlvCfgs);

            var slvCfg = new SlvCfg_t();
            // Returns the numeric index given to the new slave config, which StoreProfile then
            // writes into the profile's SlvCfgIndex.
            slvCfgIndex =
            StoreSlvCfg(device, slvCfg, slvCfgList, cfg, rxPdo, txPdo, sdoInitCmds);

            var newSlvCfgList = slvCfgList.ToList();
            // Slave configs keep their index inside the parallel Items arrays rather than in a
            // property, so GetSlvCfgIndex reads it out for the sort. Entries without one sort as
            // -1.
            newSlvCfgList.Sort((a, b) => GetSlvCfgIndex(a).CompareTo(GetSlvCfgIndex(b)));
            data.SlvCfgs = newSlvCfgList.ToArray();

            // Store vendor info only if required
            var vendors = new List<Vendor_t>();

            if (data.Vendors != null)
                vendors.AddRange(data.Vendors);

            // A vendor entry is added only if no existing vendor parses to the same ID. This keeps
            // one vendor entry per ID, and it guarantees that StoreProfile finds a match.
            if (vendors.FirstOrDefault((v) => CompareVid(v.Vid, device.VendorID)) == null)
                vendors.Add(new Vendor_t() { Vid = device.VendorID, Name = device.VendorName});

            data.Vendors = vendors.ToArray();

            // Create new profile entry
            var profiles = new List<Profile_t>();
            if (data.Profiles != null)
                profiles.AddRange(data.Profiles);

            var profile = new Profile_t();
            // data.Vendors is passed after the vendor step, so StoreProfile reuses the exact Vid
            // text of the matching vendor entry.
            StoreProfile(device, profile, profiles, slvCfgIndex, data.Vendors, includeRevision);

            // Store new profiles
            var newProfiles = profiles.ToList();
            newProfiles.Sort((a, b) => a.Index.CompareTo(b.Index));
            data.Profiles = newProfiles.ToArray();
        }

        /// <summary>
        /// Fills one profile and appends it to profiles. It throws ApplicationException if the
        /// profile name contains a character from Device.InvalidChars. When it throws,
        /// PreferredProfileIndex may already have been advanced, but nothing has been added.
        /// </summary>
        void StoreProfile(
           Device device,
           Profile_t profile,
           IList<Profile_t> profiles,
           int slaveConfigIndex,
           IEnumerable<Vendor_t> existingVendors,
           bool includeRevision = false)
        {
            // Index is the position of the profile in the file and must be unique across all
            // profiles. ProfileIndex, set below, only has to be unique per vendor, product and
            // AType.
            profile.Index = NextFreeIndex(
                profiles, (prof) => int.Parse((prof as Profile_t).Index)).ToString();

            // Try to increment profile index until we find one which isn't already used

            string profileIndex = PreferredProfileIndex.ToString();

            // Vendor and product IDs are compared numerically and AType case-insensitively. For
            // example, with PreferredProfileIndex 0 and existing profiles numbered "0" and "1" for
            // the same device and AType, the loop runs twice and stops at 2.
            while (profiles.FirstOrDefault(
                p => Device.ParseHexDecValue(p.Vid) == Device.ParseHexDecValue(device.VendorID)
                && Device.ParseHexDecValue(p.Pid) == Device.ParseHexDecValue(device.ProductCode)
                && string.Compare(p.Atype, device.AType, true) == 0
                && p.ProfileIndex == profileIndex) != null)
            {
                PreferredProfileIndex = PreferredProfileIndex + 1;
                profileIndex = PreferredProfileIndex.ToString();
            }

            profile.ProfileIndex = PreferredProfileIndex.ToString();

            profile.Pid = device.ProductCode;

            // Check that profile name only uses valid characters
            foreach (char c in device.ProfileName)
            {
                if (Device.InvalidChars.Contains(c))
                {
                    throw new ApplicationException(string.Format(
                        Localizable.StrProfileNameCanNotContainTheCharacter_0_, c));
                }
            }

            // A null ProfileName throws NullReferenceException in the foreach above before this
            // line is reached.
            profile.Name = device.ProfileName;

            //------------------------------

            // Load spec said should be zero

            // Use revision only if we must stay with legacy .xml files
            if (includeRevision)
                profile.Rev = device.Revision;
            else
                profile.Rev = "0";

            //-----------------

            profile.Atype = device.AType;
            // Links the profile to the slave config just written by StoreSlvCfg.
            profile.SlvCfgIndex = slaveConfigIndex.ToString();

            // Lookup vendor info
            var vid = string.Format("0x{0:X8}", Device.ParseHexDecValue(device.VendorID));

            // The fallback formats the parsed ID as eight uppercase hex digits, so an ID parsing
            // to 255 gives "0x000000FF". A matching vendor entry replaces it with that entry's own
            // text.
            if (existingVendors != null)
            {
                foreach (var vendor in existingVendors)
                {
                    if (Device.ParseHexDecValue(vendor.Vid) == Device.ParseHexDecValue(device.VendorID))
                    {
                        vid = vendor.Vid;
                        break;
                    }
                }
            }

            profile.Vid = vid;

            profiles.Add(profile);
        }

        /// <summary>
        /// Searches ItemsElementName for the Index tag and parses the Items value at the same
        /// position. It returns -1 if the tag is missing or Items is too short. A value that is not
        /// numeric makes int.Parse throw.
        /// </summary>
        private static int GetSlvCfgIndex(object obj)
        {
            SlvCfg_t cfg = obj as SlvCfg_t;

            if (cfg.ItemsElementName == null)
                return -1;

            for (int i = 0; i < cfg.ItemsElementName.Length; ++i)
            {
                if (cfg.ItemsElementName[i] == ItemsChoiceType.Index)
                {
                    if (cfg.Items != null && cfg.Items.Length > i)
                        return int.Parse(cfg.Items[i].ToString());
                    else
                        return -1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Collects optional slave settings keyed by element type. Entries with empty strings are
        /// left out, so they are not written at all. The dictionary becomes the parallel Items and
        /// ItemsElementName arrays that XML serialization needs.
        /// </summary>
        int StoreSlvCfg(
            Device device,
            SlvCfg_t cfg,
            IList<SlvCfg_t> slaveConfigs,
            EscCfg_t escCfg,
            Pdo_t rxPdo, Pdo_t txPdo,
            SdoInitCmd_t sdoInitCmd)
        {
            var dict = new System.Collections.Generic.Dictionary<ItemsChoiceType, object>();

            // The new index is the lowest one not yet used. With existing slave configs 0, 1 and
            // 3, it is 2.
            var index = NextFreeIndex(slaveConfigs, GetSlvCfgIndex);
            dict[ItemsChoiceType.Index] = index.ToString();

            dict[ItemsChoiceType.SlaveType] = device.SlaveType;

            // The I/O counts are stored as numbers. A non-numeric string makes int.Parse throw
            // FormatException, and then nothing is added to slaveConfigs.
            if (!string.IsNullOrEmpty(device.AxesCount))
                dict[ItemsChoiceType.Axes] = int.Parse(device.AxesCount);

            if (!string.IsNullOrEmpty(device.DigitalInputs))
                dict[ItemsChoiceType.Din] = int.Parse(device.DigitalInputs);

            if (!string.IsNullOrEmpty(device.DigitalOutputs))
                dict[ItemsChoiceType.Dout] = int.Parse(device.DigitalOutputs);

            if (!string.IsNullOrEmpty(device.AnalogInputs))
                dict[ItemsChoiceType.Ain] = int.Parse(device.AnalogInputs);

            if (!string.IsNullOrEmpty(device.AnalogOutputs))
                dict[ItemsChoiceType.Aout] = int.Parse(device.AnalogOutputs);

            // Cyclic data always supplied
            dict[ItemsChoiceType.CycData] = StoreCyclicData(device);

            if (!string.IsNullOrEmpty(device.DcModeActivateValue))
                dict[ItemsChoiceType.Dc] = new Dc_t() { Mode = device.DcModeActivateValue };

            if (!string.IsNullOrEmpty(device.ControlWord))
                dict[ItemsChoiceType.Controlword] = new Controlword_t() { Enabled = device.ControlWord };

            if (!string.IsNullOrEmpty(device.IdentificationRegister134))
                dict[ItemsChoiceType.IdentificationReg134] = device.IdentificationRegister134;

            if (!string.IsNullOrEmpty(device.MboxStartupProtocol))
                dict[ItemsChoiceType.MbxStartupProtocol] = device.MboxStartupProtocol;

            if (!string.IsNullOrEmpty(device.MboxProtocols))
                dict[ItemsChoiceType.MbxProtocols] = device.MboxProtocols;

            if (!string.IsNullOrEmpty(device.MboxRate))
                dict[ItemsChoiceType.MbxRate] = device.MboxRate;

            // The Vr element is created if either address is non-empty. Each side is then filled
            // only if it is not blank, so an address made of whitespace alone gives a Vr with that
            // side missing.
            if (!string.IsNullOrEmpty(device.VRInAddress) || !string.IsNullOrEmpty(device.VROutAddress))
            {
                var vr = new Vr_t();

                if (!string.IsNullOrWhiteSpace(device.VRInAddress))
                {
                    vr.Input = new VrAddress_t()
                    {
                        Address = device.VRInAddress,
                        AddressSpecified = true,
                    };
                }

                if (!string.IsNullOrWhiteSpace(device.VROutAddress))
                {
                    vr.Output = new VrAddress_t()
                    {
                        Address = device.VROutAddress,
                        AddressSpecified = true
                    };
                }

                dict[ItemsChoiceType.Vr] = vr;
            }

            // Links to rx and tx pdo lists
            if (txPdo != null)
                dict[ItemsChoiceType.TxPdoIndex] = txPdo.Name;

            if (rxPdo != null)
                dict[ItemsChoiceType.RxPdoIndex] = rxPdo.Name;

            // Store link to init cmds
            if (sdoInitCmd == null)
                throw new InvalidOperationException("Name for init commands list not set");

            // Links by name, so it must use the name after StoreSdoInitCmds_Obsolete has possibly
            // added a suffix.
            dict[ItemsChoiceType.SdoInitCmdIndex] = sdoInitCmd.Name;

            // Link to ESC config
            if (escCfg == null)
                throw new InvalidOperationException("No ESC config");

            // Links by ESC config index, which is null when the device had no sync managers,
            // because StoreESC never ran.
            dict[ItemsChoiceType.EscCfgIndex] = escCfg.Index;

            //-----------------

            cfg.Items = dict.Values.ToArray();
            // Keys and Values of the same unchanged Dictionary enumerate in matching order, which
            // keeps each element name at the same position as its value.
            cfg.ItemsElementName = dict.Keys.ToArray();

            slaveConfigs.Add(cfg);

            return index;
        }

        /// <summary>
        /// Returns the smallest non-negative integer that no object maps to. Each match increments
        /// i and restarts the whole scan, so the order of the objects does not matter. Examples:
        /// empty gives 0; {0, 1, 3} gives 2; {1, 2} gives 0. The cost grows with the square of the
        /// collection size.
        /// </summary>
        static int NextFreeIndex(System.Collections.IEnumerable objects, Func<object, int> indexConverter)
        {
            int i = 0;
            bool found = false;

            do
            {
                found = false;
                foreach (var obj in objects)
                {
                    if (indexConverter(obj) == i)
                    {
                        found = true;
                        ++i;
                        break;
                    }
                }
            }
            while (found);

            return i;
        }

        /// <summary>
        /// UseLrdLwr is written as uppercase text, so a bool becomes "TRUE" or "FALSE".
        /// </summary>
        CycData_t StoreCyclicData(Device device)
        {
            return new CycData_t()
            {
                Atype = device.AType,
                CtrlMode = device.ControlMode,
                UseLrdLwr = device.UseLrdLwr.ToString().ToUpper(),
                Cmd = device.Cmd,
                State = device.CyclicDataState,
            };
        }

        void StoreESC(Device device, EscCfg_t cfg, IList<EscCfg_t> escCfgList)
        {
            // The index is computed before cfg is added, so the new config never competes with
            // itself.
            cfg.Index = NextFreeIndex(escCfgList, (escCfg) => int.Parse((escCfg as EscCfg_t).Index)).ToString();
            // One Sm_t per sync manager, in the device's order. Function is converted by
            // Device.TranslateSMFunction; the other fields are copied as they are.
            cfg.Sm = device.SyncManagers.Select((sm) => new Sm_t()
            {
                Index = sm.Index.ToString(),
                Size = sm.Size,
                Startaddress = sm.Startaddress,
                Enable = sm.Enable,
                Function = Device.TranslateSMFunction(sm.Function),
                Controlbyte = sm.Controlbyte,
            }).ToArray();

            escCfgList.Add(cfg);
        }

        /// <summary>
        /// Appends one PDO list built from source. If the name clashes with an existing list, it
        /// adds a suffix and writes the new name back into source.Name, so the device's assignment
        /// keeps the name used in the XML.
        /// </summary>
        void StorePDO(
            Device device,
            Pdo_t pdo,
            PDOAssignment source,
            IList<Pdo_t> pdoList)
        {
            // Generate new index

            pdo.Index = NextFreeIndex(pdoList, (pdoObj) => int.Parse((pdoObj as Pdo_t).Index)).ToString();
            pdo.IndexSpecified = true;  // must
            
            // Check if entry uses low index value already
            // and then look for a value which is free

            bool foundExisting = false;

            // Names are compared case-insensitively, so "RxPDO" and "rxpdo" clash.
            foreach (var user in pdoList)
            {
                if (string.Compare(user.Name, source.Name, true) == 0)
                {
                    foundExisting = true;
                    break;
                }
            }

            // Tries Name_1, Name_2 and so on until one is free. For example, with "RxPDO" and
            // "RxPDO_1" present, the list becomes "RxPDO_2".
            if (foundExisting)
            {
                int count = 1;

                while (foundExisting)
                {
                    foundExisting = false;

                    // Keep generating new names until one not found

                    var name = string.Format("{0}_{1}", source.Name, count++);

                    foreach (var user in pdoList)
                    {
                        if (string.Compare(user.Name, name, true) == 0)
                        {
                            foundExisting = true;
                            break;
                        }
                    }

                    if (foundExisting == false)
                    {
                        // Store new name
                        source.Name = name;
                    }
                }
            }
            
            // Assign the (possibly renamed) name to .xml
            pdo.Name = source.Name;           

            // Base, AxisOffset and zeroed Flags are written only for multi-axis devices;
            // single-axis entries keep their own Flags and have no axis offset.
            if (device.IsMultiAxes)
            {
                // Always set base mode same as in all generated xml files
                pdo.Base = "1"; 
                pdo.BaseSpecified = true;
            }

            // The array is sized by one pass over ProcessData and filled by a second, so both
            // passes must see the same items.
            pdo.Entry = new PdoEntry_t[source.ProcessData.Count()];

            // Assign data

            int i = 0;
            foreach (var pd in source.ProcessData)
            {
                // A blank local length is written as "0", so Length is always present.
                pdo.Entry[i] = new PdoEntry_t()
                {
                    Length = !string.IsNullOrWhiteSpace(pd.LengthLocal) ? pd.LengthLocal : "0",
                    LengthSpecified = true,
                    Name = pd.MapTo,
                    // Flags - Multi axis mode only 32-bit currently supported so items may have no flags
                    Flags = (device.IsMultiAxes ? "0" : pd.Flags),

                };

                // AxisOffset is parsed with Device.ParseHexDecValue and cast to int.
                if (device.IsMultiAxes)
                {
                    pdo.Entry[i].AxisOffset = (int)Device.ParseHexDecValue(pd.AxisOffset);
                    pdo.Entry[i].AxisOffsetSpecified = true;
                }

                ++i;
            }

            pdoList.Add(pdo);
        }        

        // Almost identical function as StorePDO(), but that one is using our base class not legacy
        void StoreSdoInitCmds_Obsolete(Device device, SdoInitCmd_t sdoInitCmds, IList<SdoInitCmd_t> sdoInitCmdList)
        {
            // Generate new index

            sdoInitCmds.Index = NextFreeIndex(sdoInitCmdList, (sdo) => int.Parse((sdo as SdoInitCmd_t).Index)).ToString();

            // Must specify index very likely because the dll bumps up index by one
            // while parsing the axis config .xml file. But just store legacy data only
            // version even though it is new
            sdoInitCmds.IndexSpecified = true; 

            // Check if entry uses low index value already
            // and then look for a value which is free
            // Only true for init cmds. Note that we allow TPDO/RXPDO entries with
            // same name as init cmds...

            bool foundExisting = false;

            // The name is checked only against other init command lists, so a PDO list with the
            // same name does not cause a rename.
            foreach (var user in sdoInitCmdList)
            {
                if (string.Compare(user.Name, device.InitCmdName, true) == 0)
                {
                    foundExisting = true;
                    break;
                }
            }

            // On a clash the suffixed name is written back to device.InitCmdName, so later calls
            // and the slave config link use the renamed value.
            if (foundExisting)
            {
                int count = 1;

                while (foundExisting)
                {
                    foundExisting = false;

                    // Keep generating new names until one not found

                    var name = string.Format("{0}_{1}", device.InitCmdName, count++);

                    foreach (var user in sdoInitCmdList)
                    {
                        if (string.Compare(user.Name, name, true) == 0)
                        {
                            foundExisting = true;
                            break;
                        }
                    }

                    if (foundExisting == false)
                    {
                        // Store new name
                        device.InitCmdName = name;
                    }
                }
            }

            // Assign the (possibly renamed) name to .xml
            sdoInitCmds.Name = device.InitCmdName;

            // Base "1" is written only for multi-axis devices, matching what StorePDO does.
            if (device.IsMultiAxes)
            {
                // Set base mode same as in generated .xml files (1)
                sdoInitCmds.Base = "1"; 
                sdoInitCmds.BaseSpecified = true;
            }

            // Counts only CoE commands so the array matches the filtered loop below.
            sdoInitCmds.Entry = new SdoInitCmdEntry_t[device.InitCmds.OfType<InitCmd_CoE>().Count()];
            
            // Assign data

            int i = 0;
            foreach (var pd in device.InitCmds.OfType<InitCmd_CoE>())
            {
                sdoInitCmds.Entry[i] = new SdoInitCmdEntry_t()
                {
                    Index = pd.Index,
                    SubIndex = pd.SubIndex,
                    Data = pd.Data,
                    Length = pd.Length,
                    Flags = pd.Flags,
                    Transition = pd.Transition
                };

                ++i;
            }

            sdoInitCmdList.Add(sdoInitCmds);
        }

        /// <summary>
        /// Writes the device's CoE init commands into dst as a single list with the fixed index
        /// "0", without checking for other lists or name clashes.
        /// </summary>
        void StoreInitCmds(Device device, InitCmds_t dst)
        {
            dst.SdoInitCmd = new SdoInitCmd_t[]
            {
                new SdoInitCmd_t
                {
                    Index = "0",
                    IndexSpecified = true,
                    Name = device.InitCmdName
                }
            };

            // For multi-axis devices the list gets Base "1", matching the other stored lists.
            if (device.IsMultiAxes)
            {
                dst.SdoInitCmd[0].Base = "1";
                dst.SdoInitCmd[0].BaseSpecified = true;
            }

            // The array is sized from the filtered CoE count, so each slot is filled by the loop
            // below.
            dst.SdoInitCmd[0].Entry = new SdoInitCmdEntry_t[device.InitCmds.OfType<InitCmd_CoE>().Count()];

            int i = 0;
            foreach (var pd in device.InitCmds.OfType<InitCmd_CoE>())
            {
                dst.SdoInitCmd[0].Entry[i] = new SdoInitCmdEntry_t()
                {
                    Index = pd.Index,
                    SubIndex = pd.SubIndex,
                    Data = pd.Data,
                    Length = pd.Length,
                    Flags = pd.Flags,
                    Transition = pd.Transition
                };

                ++i;
            }
        }
    }
}
