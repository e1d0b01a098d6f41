/*
 * Builds the PDO setups offered for a device's receive or transmit side, in two kinds. A
 * predefined setup spreads caller-supplied Pdo entry lists over the device's channels. A built-in
 * setup enables groups of the device's own channels with their default entries. Both kinds are
 * created only through their static CreateSetups, which drops setups that cannot be applied. Apply
 * clears every non-mandatory channel on the chosen side before enabling the setup's channels, then
 * asks the device to recalculate. Match reports whether the device's current state equals the
 * setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Interfaces;
using Jalvador.EtherCATLib.Properties;

namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// Holds channel address keys paired with the entries to load into each channel, plus a
    /// flattened copy of all entries used by Match.
    /// </summary>
    internal class PDOSimpleSetup_Predefined : IPDOSimpleSetup
    {
        /// <summary>
        /// A config is skipped when it is empty or any entry fails the dictionary check, and also
        /// when MapPdoConfig finds no channel for it, so the result can be shorter than the input
        /// or empty.
        /// </summary>
        public static IEnumerable<IPDOSimpleSetup> CreateSetups(Device device, bool rxPDO, IEnumerable<IEnumerable<Pdo>> predefinedPdoConfigs)
        {
            var setups = new List<IPDOSimpleSetup>();

            foreach (var pdoConfig in predefinedPdoConfigs)
                if (PdoConfigCanBeMapped(pdoConfig, device.ActiveDictionary))
                {
                    var setup = MapPdoConfig(device, rxPDO, pdoConfig);

                    if (setup != null)
                        setups.Add(setup);
                }

            return setups;
        }

        private static string TranslatePdoMappingList(IEnumerable<Pdo> mappingList)
        {
            return mappingList.Format(", ", TranslatePdo);
        }

        private static string TranslatePdo(Pdo pdo)
        {
            return pdo.MapTo;
        }

        private static IPDOSimpleSetup MapPdoConfig(Device device, bool rxPDO, IEnumerable<Pdo> config)
        {
            // AxesCount is parsed with int.Parse, so a non-numeric value throws FormatException
            // here.
            return MapPdoConfig(int.Parse(device.AxesCount), device.IsModular, rxPDO, rxPDO ? device.RxPDO.Channels : device.TxPDO.Channels, config);
        }

        private static IPDOSimpleSetup MapPdoConfig(int numAxes, bool isModular, bool rxPDO, IEnumerable<PDOMapping> channels, IEnumerable<Pdo> config)
        {
            // With several axes, each axis gets its own channel when enough mappable channels
            // exist; otherwise a non-modular device packs all axes into the first mappable
            // channel, and a modular device gets no setup.
            if (numAxes > 1)
            {
                // Mappable means neither fixed nor part of a mutually exclusive group; the count
                // is compared against numAxes before any channel is picked.
                var mappableChannels = channels.Where(ch => !ch.IsFixed && !ch.HasMutuallyExclusiveChannels);

                if (mappableChannels.Count() >= numAxes)
                {
                    var axisGroups = new KeyValuePair<string, IEnumerable<Pdo>>[numAxes];

                    for (int i = 0; i < numAxes; i++)
                    {
                        // Axis i takes the i-th mappable channel; modular devices reuse the same
                        // entries for each axis, while others shift entry indices by i times 2048,
                        // so axis 1 gets offset 2048 and axis 2 gets 4096.
                        axisGroups[i] = new KeyValuePair<string, IEnumerable<Pdo>>(mappableChannels.ElementAt(i).AddressEffective, isModular ? config : ApplyIndexOffset(i, config));
                    }

                    return new PDOSimpleSetup_Predefined(rxPDO,
                        axisGroups);
                }
                else if (!isModular)
                {
                    // When no mappable channel exists at all, firstGroup is null and the method
                    // falls through to return null.
                    var firstGroup = mappableChannels.FirstOrDefault();

                    if (firstGroup != null)
                        return new PDOSimpleSetup_Predefined(rxPDO,
                            new[] { new KeyValuePair<string, IEnumerable<Pdo>>(firstGroup.AddressEffective, MultiplyConfig(numAxes, config)) });
                }
                else
                    return null;
            }
            else
            {
                // With one axis, or a count of zero or below, the first non-fixed channel takes
                // the config unchanged, and here mutually exclusive channels are not excluded.
                var firstChannel = channels.FirstOrDefault(ch => !ch.IsFixed);

                if (firstChannel != null)
                    return new PDOSimpleSetup_Predefined(rxPDO,
                        new[] { new KeyValuePair<string, IEnumerable<Pdo>>(firstChannel.AddressEffective, config) });
            }

            return null;
        }

        private static IEnumerable<Pdo> ApplyIndexOffset(int axis, IEnumerable<Pdo> config)
        {
            var axisConfig = new List<Pdo>();
            foreach (var entry in config)
            {
                var copy = entry.Copy(null);
                // The offset is applied to the object returned by Copy, not to the entry in the
                // shared config.
                copy.Index = Device.FormatIndex(copy.Index, axis * 2048);
                axisConfig.Add(copy);
            }
            return axisConfig;
        }

        /// <summary>
        /// Entries are grouped by axis in order, so config [x, y] with three axes gives x, y, x, y,
        /// x, y with offsets 0, 0, 2048, 2048, 4096, 4096.
        /// </summary>
        private static IEnumerable<Pdo> MultiplyConfig(int numAxes, IEnumerable<Pdo> config)
        {
            var multiplied = new List<Pdo>();
            for (int i = 0; i < numAxes; i++)
            {
                foreach (var entry in config)
                {
                    var copy = entry.Copy(null);
                    copy.Index = Device.FormatIndex(copy.Index, i * 2048);
                    multiplied.Add(copy);
                }
            }
            return multiplied;
        }

        private static bool PdoConfigCanBeMapped(IEnumerable<Pdo> config, IEnumerable<ObjectEntry> dictionary)
        {
            // True only for a non-empty config in which every entry passes EntryHasMapping.
            return config.Any() && config.FirstOrDefault(e => !EntryHasMapping(e, dictionary)) == null;
        }

        private static bool EntryHasMapping(Pdo entry, IEnumerable<ObjectEntry> dictionary)
        {
            // An entry needs a non-empty Address and MapTo, and some dictionary object whose
            // Address compares equal through CompareAddress.
            return !string.IsNullOrEmpty(entry.Address) && !string.IsNullOrEmpty(entry.MapTo)
                && dictionary.FirstOrDefault(o => entry.CompareAddress(o.Address) == 0) != null;
        }

        private PDOSimpleSetup_Predefined(bool isRxPDO, IEnumerable<KeyValuePair<string, IEnumerable<Pdo>>> entries)
        {
            IsRxPDO = isRxPDO;
            _channelEntries = entries;

            var flatEntries = new List<Pdo>();

            foreach (var channel in _channelEntries)
                flatEntries.AddRange(channel.Value);

            // DisplayName lists the MapTo of every entry in channel order, built before the extra
            // entry below is added, so that entry never appears in the name.
            DisplayName = string.Format(Localizable.StrPredefined_0_, TranslatePdoMappingList(flatEntries));

            // This extra Pdo takes part in Match's element-by-element comparison, so the device's
            // process data must hold one more matching element after the mapped entries.
            flatEntries.Add(new Pdo((IPDOList)null));
            _flatEntries = flatEntries;
        }

        public string DisplayName { get; }

        public bool IsRxPDO { get; }

        public void Apply(Device device)
        {
            // First clear out all non-mandatory mappings.

            foreach (var channel in IsRxPDO ? device.RxPDO.Channels : device.TxPDO.Channels)
                if (!channel.IsMandatory)
                    channel.IsUsed = false;

            // Now enable and setup those which PDOSimpleSetup config uses.

            foreach (var channel in _channelEntries)
            {
                // Channels are found by AddressEffective equal to the stored key; a key with no
                // such channel on the device is skipped without error.
                var mapping = (IsRxPDO ? device.RxPDO : device.TxPDO).Channels
                    .FirstOrDefault(ch => ch.AddressEffective == channel.Key);

                if (mapping != null)
                {
                    mapping.IsUsed = true;
                    mapping.Load(channel.Value);
                }
            }

            // Recalculation runs once, after every channel on the side has been cleared or loaded.
            device.AutoCalculateIOAndCmd();
        }

        /// <summary>
        /// Walks the device's process data and the flattened entries in step, comparing address,
        /// MapTo and IsLastNULL pair by pair.
        /// </summary>
        public bool Match(Device device)
        {
            using (var processDataEnumerator = IsRxPDO ? device.RxPDO.ProcessData.GetEnumerator() : device.TxPDO.ProcessData.GetEnumerator())
            using (var sourceEnumerator = _flatEntries.GetEnumerator())
            {
                var procDataNotDone = processDataEnumerator.MoveNext();
                var sourceNotDone = sourceEnumerator.MoveNext();
                while (procDataNotDone && sourceNotDone)
                {
                    if (processDataEnumerator.Current.CompareAddress(sourceEnumerator.Current.Address) != 0
                        || processDataEnumerator.Current.MapTo != sourceEnumerator.Current.MapTo
                        || processDataEnumerator.Current.IsLastNULL != sourceEnumerator.Current.IsLastNULL)
                        return false;

                    procDataNotDone = processDataEnumerator.MoveNext();
                    sourceNotDone = sourceEnumerator.MoveNext();
                }

                // Equal lengths are required: if the process data has one element more,
                // procDataNotDone stays true while sourceNotDone is false, and the result is
                // false.
                return procDataNotDone == sourceNotDone;
            }
        }

        private IEnumerable<KeyValuePair<string, IEnumerable<Pdo>>> _channelEntries;
        IEnumerable<Pdo> _flatEntries;
    }

    /// <summary>
    /// Holds a group of the device's own channel objects that Apply enables with their default
    /// entries.
    /// </summary>
    internal class PDOSimpleSetup_BuiltIn : IPDOSimpleSetup
    {
        /// <summary>
        /// Mandatory channels, if any, form the only group; with none, groups are built per channel
        /// for non-modular devices or as one group of slot leaders for modular ones. Each group
        /// becomes a setup only if all its channels report a complete predefined config.
        /// </summary>
        public static IEnumerable<IPDOSimpleSetup> CreateSetups(Device device, bool rxPDO)
        {
            // Create a list of PDOMapping objects to which the mandatory entries have been added.

            var masters = new List<PDOMapping>();

            foreach (var pdo in rxPDO ? device.RxPDO.Channels : device.TxPDO.Channels)
            {
                if (pdo.IsMandatory)
                {
                    masters.Add(pdo);
                }
            }

            // Sort them by address.

            masters.Sort((a, b) => a.AddressEffective.CompareTo(b.AddressEffective));

            var pdoToChannels = new Dictionary<PDOMapping, List<PDOMapping>>();

            // The non-empty case, handled after this block, makes the single group exactly the
            // sorted mandatory channels.
            if (!masters.Any())
            {
                if (!device.IsModular)
                {
                    // Create a list of PDOMapping objects (masters) to which this PDOMapping may apply...

                    foreach (var pdo in rxPDO ? device.RxPDO.Channels : device.TxPDO.Channels)
                    {
                        if (!pdo.HasMutuallyExclusiveChannels)
                        {
                            // When the channels have default offsets, the first non-exclusive
                            // channel becomes the key of one group holding all non-exclusive
                            // channels, and the loop stops there, so later channels get no group
                            // of their own.
                            bool defaultOffsets = Device.ChannelsHaveDefaultOffsets(pdo, (rxPDO ? device.RxPDO : device.TxPDO).Channels.Where(c => !c.HasMutuallyExclusiveChannels));

                            if (!pdoToChannels.ContainsKey(pdo))
                            {
                                pdoToChannels[pdo] = new List<PDOMapping>();

                                if (defaultOffsets)
                                {
                                    pdoToChannels[pdo].AddRange((rxPDO ? device.RxPDO : device.TxPDO).Channels.Where(c => !c.HasMutuallyExclusiveChannels));
                                }
                                else
                                {
                                    // Add to its own group..

                                    pdoToChannels[pdo].Add(pdo);
                                }

                                // Sort them by address.

                                pdoToChannels[pdo].Sort((a, b) => a.AddressEffective.CompareTo(b.AddressEffective));
                            }

                            if (defaultOffsets)
                                break;
                        }
                        else
                        {
                            // Add to its own group..

                            if (!pdoToChannels.ContainsKey(pdo))
                            {
                                pdoToChannels[pdo] = new List<PDOMapping>();
                                pdoToChannels[pdo].Add(pdo);

                                // Sort them by address.

                                pdoToChannels[pdo].Sort((a, b) => a.AddressEffective.CompareTo(b.AddressEffective));
                            }
                        }
                    }
                }
                else
                {
                    // For modular devices we always need to create a mapping per available slot.

                    var groups = new Dictionary<Slot, PDOMapping>();

                    PDOMapping fieldbusCommonGroup = null;

                    foreach (var pdo in rxPDO ? device.RxPDO.Channels : device.TxPDO.Channels)
                    {
                        // The first channel seen for each slot leads that slot; the first channel
                        // that has no slot or whose slot is already taken becomes the shared
                        // common group.
                        if (pdo.Slot != null && !groups.ContainsKey(pdo.Slot))
                            groups[pdo.Slot] = pdo;
                        else if (fieldbusCommonGroup == null)
                            fieldbusCommonGroup = pdo;
                    }

                    var groupMasters = new List<PDOMapping>();

                    groupMasters.AddRange(groups.Values);

                    if (fieldbusCommonGroup != null)
                        groupMasters.Add(fieldbusCommonGroup);

                    if (groupMasters.Any())
                    {
                        // Put all group masters into a single setup.

                        pdoToChannels[groupMasters.First()] = new List<PDOMapping>();

                        foreach (var map in groupMasters)
                        {
                            pdoToChannels[groupMasters.First()].Add(map);
                        }

                        // And sort them by address.

                        pdoToChannels[groupMasters.First()].Sort((a, b) => a.AddressEffective.CompareTo(b.AddressEffective));
                    }
                }
            }
            else
                pdoToChannels[masters.First()] = masters.ToList();  // Don't add any other channels since they will conflict.

            var setups = new List<IPDOSimpleSetup>();

            var simpleSetups = pdoToChannels.Values.ToList();

            foreach (var setup in simpleSetups)
            {
                // One channel without a complete predefined config drops the whole group.
                bool incomplete = false;

                foreach (var mapping in setup)
                {
                    if (!mapping.IsPredefinedConfigComplete)
                        incomplete = true;
                }

                if (!incomplete)
                    setups.Add(new PDOSimpleSetup_BuiltIn(rxPDO, string.Format(Localizable.StrBuilt_in_0_, TranslatePdoMappingList(setup)), setup));
            }

            return setups;
        }

        private static string TranslatePdoMappingList(IEnumerable<PDOMapping> mappingList)
        {
            return mappingList.Format(", ", TranslatePdoMapping);
        }

        private static string TranslatePdoMapping(PDOMapping pdo)
        {
            // Entries marked IsLastNULL are left out of the display text; channels are joined by
            // ", " and so are their entries.
            return pdo.Entries.Where(e => !e.IsLastNULL).Format(", ", TranslatePdo);
        }

        private static string TranslatePdo(Pdo pdo)
        {
            return pdo.MapTo;
        }

        private PDOSimpleSetup_BuiltIn(bool isRxPDO, string displayName, IEnumerable<PDOMapping> pdoMappings)
        {
            IsRxPDO = isRxPDO;
            DisplayName = displayName;
            _pdoMappings = pdoMappings;
        }

        public bool IsRxPDO { get; }

        public string DisplayName { get; }

        /// <summary>
        /// The channels enabled are the objects captured from the device given to CreateSetups; the
        /// device argument is used only for clearing and for recalculation.
        /// </summary>
        public void Apply(Device device)
        {
            // First clear out all non-mandatory mappings.

            foreach (var channel in IsRxPDO ? device.RxPDO.Channels : device.TxPDO.Channels)
                if (!channel.IsMandatory)
                    channel.IsUsed = false;

            // Now enable and setup those which PDOSimpleSetup config uses.

            foreach (var mapping in _pdoMappings)
            {
                mapping.IsUsed = true;
                mapping.LoadDefaultEntries();
            }

            device.AutoCalculateIOAndCmd();
        }

        /// <summary>
        /// Every channel on the side must be used exactly when it belongs to this group, and every
        /// channel must report a predefined config; a side with no channels matches.
        /// </summary>
        public bool Match(Device device)
        {
            foreach (var channel in IsRxPDO ? device.RxPDO.Channels : device.TxPDO.Channels)
            {
                // Contains checks membership against the channel objects captured at creation.
                if (channel.IsUsed && !_pdoMappings.Contains(channel))
                    return false;

                if (!channel.IsUsed && _pdoMappings.Contains(channel))
                    return false;

                if (!channel.IsPredefinedConfig)
                    return false;
            }

            return true;
        }

        private IEnumerable<PDOMapping> _pdoMappings;
    }
}
