/*
 * Runs a combo drive's scope through the shared IScopeControl flow. The constructor builds the
 * channel list from the channel function descriptors the module has, then creates one mapping
 * command per channel plus the enable, trigger and sample-time commands. ApplyConfiguration writes
 * trigger mode, threshold, sample step and channel mappings while the scope is idle or complete.
 * Enable restarts sampling and waits for the state to change. TransferCapturedData waits for
 * completion, locks the module, streams the capture buffer from the drive and decodes it sample by
 * sample through ReadContext into LastCapture. Every state check uses bits 14 and 15 of the shared
 * _scopeState value.
 */
using System;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Command = Jalvador.DrivesLib.Models.Command;
using static Jalvador.DrivesLib.Models.Component_CableBreakProtection;
using Jalvador.DrivesLib.Models.Functions.Scope;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Parameters = Jalvador.PlugIns.ComboDrive.Properties.Parameters;

namespace Jalvador.PlugIns.ComboDrive.Models
{
    internal class RalvaToComponent_Scope : Component_Scope, IScopeControl
    {
        /// <summary>
        /// Length of the configuration's channel list, fixed in the constructor. It sizes
        /// _channelMappings, caps how many slots ApplyConfiguration may fill, and is the channel
        /// count given to the capture file routines.
        /// </summary>
        readonly uint NUM_COMBO_PHYSICAL_CHANNELS;
        /// <summary>
        /// The drive takes the sample time as a count of 125 µs steps, so resolutions are rounded
        /// down to a multiple of this.
        /// </summary>
        const uint SCOPE_RESOLUTION_PER_STEP_MICROSECONDS = 125;
        /// <summary>
        /// Fixed capture depth; it also multiplies the per-sample byte size to give the full buffer
        /// size to read.
        /// </summary>
        const uint NUM_COMBO_SCOPE_SAMPLES = 1000;
        const int SCOPE_TRIGGER_CHANNEL = 0;
        /// <summary>
        /// Bytes per channel value given to the capture file load and save routines.
        /// </summary>
        const int COMBO_SCOPE_CHANNEL_LOGICAL_SIZE_BYTES = 8;
        /// <summary>
        /// Size of one channel slot inside a sample in the drive's capture buffer.
        /// </summary>
        const int COMBO_SCOPE_CHANNEL_PHYSICAL_SIZE_BYTES = 2;

        /// <summary>
        /// Upper bound passed with the memory block read request.
        /// </summary>
        readonly uint _max_length_bytes;
        /// <summary>
        /// Drive memory index of the capture buffer, parsed from the "index" entry of the address
        /// info in the constructor.
        /// </summary>
        readonly uint _scopeBufferAddress;
        /// <summary>
        /// Holds the raw scope state word, whose bits 14–15 give the state. ApplyConfiguration,
        /// Enable and TransferCapturedData refresh it explicitly, and it is also handed to the
        /// poller.
        /// </summary>
        DriveValue _scopeState;
        Command _enable;
        Command _setTriggerMode;
        Command _setTriggerThreshold;
        Command _setTriggerThresholdType;
        Command _setSampleTime;
        /// <summary>
        /// One mapping command per channel slot, in slot order. Each slot takes the drive address
        /// to capture, and "0" clears it.
        /// </summary>
        Command[] _channelMappings;
        int _pollMonitorTimeoutMS;

        /// <summary>
        /// Codes written to the trigger mode command; TranslateComboTriggerMode maps the shared
        /// TriggerMode values onto them.
        /// </summary>
        enum ComboTriggerModes
        {
            NoTrigger = 0,
            RisingEdge = 1,
            FallingEdge = 2,
            Change = 3,
            Error = 5,
            GreaterThan = 7,
            LesserThan = 8,
        }

        /// <summary>
        /// Values of the two state bits returned by CheckStatusBits. A value of 3 has no name here
        /// and lands in the "running" branch of ApplyConfiguration.
        /// </summary>
        enum ScopeState
        {
            NoSampling,
            Sampling,
            Complete
        };

        /// <summary>
        /// Codes written as decimal strings to the threshold type command; boolean and 8-bit
        /// channels use the Int16 code.
        /// </summary>
        enum TresholdValueType
        {
            Int16 = 1,
            UInt16 = 2,
            Int32 = 3,
            UInt32 = 4,
            Int64 = 5,
            UInt64 = 6
        }

        class ComboScopeLoadCalculator : IScopeLoadCalculator
        {
            /// <summary>
            /// Counts the capture slots a configuration needs: one per configured simple channel
            /// and one per child of a configured complex target, while unconfigured channels add
            /// nothing. Example: a simple channel plus a complex target with three children gives
            /// 4. A null config gives 0.
            /// </summary>
            public uint CalculateLoad(ScopeConfig config)
            {
                if (config == null)
                    return 0;
                uint load = 0;
                foreach (var ch in config.Channels)
                {
                    if (ch.IsConfigured)
                    {
                        // if TargetsList is complex, it means that we have to add to the ScopeFunction more than one capture buffer
                        if (ch.ScopeTarget.IsComplexTarget)
                        {
                            foreach (var target in ch.ScopeTarget.Children)
                            {
                                load++;
                            }
                            continue;
                        }
                        load++;
                    }

                }
                return load;
            }

            /// <summary>
            /// Reports the length of the channel list as the limit, counting configured and
            /// unconfigured channels alike.
            /// </summary>
            public uint GetMaxLoad(ScopeConfig config)
            {
                return (uint)config.Channels.Count();
            }
        }

        /// <summary>
        /// Per-transfer decoding state: the stream, a one-sample byte buffer, the count of bytes
        /// still to read and the output matrix, with one row per sample and one column per channel
        /// of the full list.
        /// </summary>
        private class ReadContext
        {
            public readonly uint num_channels;
            public readonly ScopeChannel[] channels;
            public readonly System.IO.Stream stream;

            public int remainingBytes;
            public readonly int totalBytes;
            public int sample;

            public readonly byte[] buffer;
            public readonly double[] values;
            public readonly int[] channelDataMap;
            public readonly int sample_size;

            /// <summary>
            /// Bytes per sample are 2 for each configured simple channel and 2 per child for each
            /// complex one, times the fixed sample count. Example: three simple channels give 6
            /// bytes per sample and 6000 in total. TransferCapturedData uses the same figures to
            /// size the memory read.
            /// </summary>
            public static void CalculateTotalSize(
                System.Collections.Generic.IEnumerable<ScopeChannel> ch, 
                out int sample_size, out int total_size)
            {

                ScopeChannel[] ch_array;
                ch_array = ch.Where(c => c.IsConfigured).ToArray();

                sample_size = 0;
                foreach (var c in ch_array)
                {
                    if (c.IsConfigured)
                    {
                        if (c.ScopeTarget.IsComplexTarget == false)
                            sample_size += COMBO_SCOPE_CHANNEL_PHYSICAL_SIZE_BYTES;
                        else
                            sample_size += COMBO_SCOPE_CHANNEL_PHYSICAL_SIZE_BYTES*c.ScopeTarget.Children.Count();
                    }
                }
                total_size = (int)(sample_size * NUM_COMBO_SCOPE_SAMPLES);
            }

            public ReadContext(System.IO.Stream s, System.Collections.Generic.IEnumerable<ScopeChannel> ch)
            {
                // num_channels counts every channel, configured or not, so columns of unconfigured
                // channels stay 0 in values.
                this.num_channels = (uint)ch.Count();
                this.values = new double[num_channels * NUM_COMBO_SCOPE_SAMPLES];
                var channelSource = ch.ToList();
                this.stream = s;
                this.channels = channelSource.Where(c => c.IsConfigured).ToArray();
                // Maps each configured channel to its column in the full list. Example: A
                // (configured), B (not), C (configured) give channels [A, C] and map [0, 2].
                channelDataMap = channels.Select(c => channelSource.IndexOf(c)).ToArray();

                CalculateTotalSize(ch, out sample_size, out totalBytes);
                
                remainingBytes = totalBytes;
                buffer = new byte[sample_size];
            }

            /// <summary>
            /// Reads and decodes one sample. Progress comes from bytes already consumed before this
            /// read, e.g. 3000 of 6000 gives 50. The last sample is decoded in the same call that
            /// returns false, so the caller's loop loses no data. A call made after that returns
            /// false at once.
            /// </summary>
            public bool ReadNextSample(ICommunicationsContext context, out int progressPercentage)
            {
                progressPercentage = (int)(((double)(totalBytes - remainingBytes) / totalBytes) * 100);
                if (remainingBytes <= 0)
                    return false;


                for (int i = 0; i < buffer.Length; ++i)
                {
                    buffer[i] = 0;
                }

                // Stream.Read may return fewer bytes than asked for, so reads repeat until a whole
                // sample is buffered. Each short read is followed by a 100 ms pause, and every
                // pass checks for cancellation. If the stream keeps returning nothing, only
                // cancellation ends the loop.
                var t = 0;
                while (t < sample_size)
                {
                    t += stream.Read(buffer, t, sample_size - t);
                    if (t < sample_size)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    context.CheckForCancelAndThrow();
                }

                remainingBytes -= t;

                var readBufferIndex = 0;
                // Configured channels are decoded in order, each starting where the previous one
                // ended. OverflowException is thrown once the offset reaches the sample size
                // before all channels are read.
                for (int i = 0; i < channels.Length; ++i)
                {
                    if (readBufferIndex >= sample_size)
                        throw new OverflowException(Localizable.StrNotEnoughCaptureBuffers);
                    double v = 0;
                    switch (channels[i].ScopeTarget.DataType)
                    {
                        // Boolean and 8-bit values take the second byte of their 2-byte slot.
                        // Wider types are read by BitConverter in host byte order from the slot
                        // start and advance by their full width. A type not listed leaves v at 0
                        // and does not move the offset.
                        case paramDataType_t.BOOL:
                            v = BitConverter.ToBoolean(buffer, readBufferIndex + 1) ? 1 : 0;
                            readBufferIndex += 2;
                            break;
                        case paramDataType_t.UINT8:
                            v = (byte)buffer[readBufferIndex + 1];
                            readBufferIndex += 2;
                            break;
                        case paramDataType_t.INT8:
                            v = (sbyte)buffer[readBufferIndex + 1];
                            readBufferIndex += 2;
                            break;
                        case paramDataType_t.INT16:
                            v = BitConverter.ToInt16(buffer, readBufferIndex);
                            readBufferIndex += 2;
                            break;
                        case paramDataType_t.UINT16:
                            v = BitConverter.ToUInt16(buffer, readBufferIndex);
                            readBufferIndex += 2;
                            break;
                        case paramDataType_t.INT32:
                            v = BitConverter.ToInt32(buffer, readBufferIndex);
                            readBufferIndex += 4;
                            break;
                        case paramDataType_t.UINT32:
                            v = BitConverter.ToUInt32(buffer, readBufferIndex);
                            readBufferIndex += 4;
                            break;
                        case paramDataType_t.INT64:
                            v = BitConverter.ToInt64(buffer, readBufferIndex);
                            readBufferIndex += 8;
                            break;
                        case paramDataType_t.UINT64:
                            v = BitConverter.ToUInt64(buffer, readBufferIndex);
                            readBufferIndex += 8;
                            break;
                    }

                    // DX4 scope returns every data sample interleaved, which means we would need to know every single data type
                    // at any point of the buffer stream to get the correct amount of jump for each variable. The channelDataMap
                    // is properly organizing the structure so we can simply read the data as it would be organized as a matrix
                    values[(sample * num_channels) + channelDataMap[i]] = v;
                }
                // sample counts decoded rows and selects the row the next call writes.
                ++this.sample;
                return this.remainingBytes > 0;
            }
        }

        /// <summary>
        /// The base is built first from CreateComboScopeConfig, so Configuration already holds the
        /// channel list when the channel count is taken from it. Each following lookup throws
        /// NotSupportedException naming the module if it fails: monitor descriptor 2000 on the
        /// module, info descriptor 60 on the drive, and data link support for that value.
        /// </summary>
        public RalvaToComponent_Scope(Module module, uint max_length_bytes, int pollMonitorTimeoutMS) :
            base(module, CreateComboScopeConfig(module))
        {
            _pollMonitorTimeoutMS = pollMonitorTimeoutMS;
            _max_length_bytes = max_length_bytes;
            NUM_COMBO_PHYSICAL_CHANNELS = (uint)this.Configuration.Channels.Count();

            var xScopeConfig = module.ModuleData.MonitorDescritors.FirstOrDefault(d => d.number == 2000u);
            if (xScopeConfig == null)
                throw new NotSupportedException(string.Format(Localizable.StrNoScopeConfigurationForModule_0_, module.ModuleID));
            _scopeState = new Monitor(module, xScopeConfig, null, null, null, null, false, null);
            var xScopeParam = ((Module)module.Drive).ModuleData.InfoDescriptors.FirstOrDefault(d => d.number == 60u);
            if (xScopeParam == null)
                throw new NotSupportedException(string.Format(Localizable.StrNoScopeConfigurationForModule_0_, module.ModuleID));
            var xDriveValue = new DriveValue(xScopeParam, new DriveValue_Base(xScopeParam, null), null);
            if (!module.DataLink.IsObjectSupported(xDriveValue))
                throw new NotSupportedException(string.Format(Localizable.StrNoScopeConfigurationForModule_0_, module.ModuleID));
            var parameters = module.DataLink.GetObjectAddressInfo(xDriveValue);
            _scopeBufferAddress = uint.Parse(parameters["index"]);

            _enable = new Command(module, RalvaToFunctionConstants.SCOPE_ENABLE);
            _setTriggerMode = new Command(module, RalvaToFunctionConstants.SCOPE_TRIGGER_MODE);
            _setTriggerThreshold = new Command(module, RalvaToFunctionConstants.SCOPE_TRIGGER_THRESHOLD);
            _setTriggerThresholdType = new Command(module, RalvaToFunctionConstants.SCOPE_TRIGGER_THRESHOLD_VALUE_TYPE);
            _setSampleTime = new Command(module, RalvaToFunctionConstants.SCOPE_SAMPLE_TIME);
            _channelMappings = new Command[NUM_COMBO_PHYSICAL_CHANNELS];
            // Channel commands use consecutive function numbers starting at SCOPE_CHANNEL_FIRST,
            // one per channel in the configuration.
            for (uint i = 0; i < NUM_COMBO_PHYSICAL_CHANNELS; ++i)
            {
                _channelMappings[i] =  new Command(module, (RalvaToFunctionConstants)((uint)RalvaToFunctionConstants.SCOPE_CHANNEL_FIRST + i));
            }
        }

        /// <summary>
        /// Counts non-sub-parameter function descriptors numbered SCOPE_CHANNEL_FIRST through
        /// SCOPE_CHANNEL_FIRST + 15, so a module gets 0 to 16 channels. The rest is fixed: 1000
        /// samples, no pre-trigger samples, trigger source channel 0 with threshold "0" and no
        /// trigger, and resolution 0.
        /// </summary>
        static ScopeConfig CreateComboScopeConfig(Module module)
        {            
            uint numChannels = 0;
            for (uint numCh = (uint)RalvaToFunctionConstants.SCOPE_CHANNEL_FIRST; numCh <= (uint)RalvaToFunctionConstants.SCOPE_CHANNEL_FIRST + 0xF; numCh++)
            {
                if (module.ModuleData.FunctionDescriptors.FirstOrDefault(f => f.number == numCh && f.isSubParameter == false) != null)
                    numChannels++;
            }

            var channels = CreateComboScopeChannels(numChannels);

            ScopeConfig config = new ScopeConfig(
                channels: channels,
                supportedTriggerModes: CreateComboTriggerModes(),
                supportedTriggerChannels: CreateComboTriggerChannels(),
                triggerChannel: SCOPE_TRIGGER_CHANNEL,
                resolutionMs: 0,
                numSamples: NUM_COMBO_SCOPE_SAMPLES,
                triggerThreshold: "0",
                triggerMode: TriggerMode.NoTrigger,
                preTriggerCount: NUM_COMBO_SCOPE_SAMPLES - NUM_COMBO_SCOPE_SAMPLES, // all samples are taken after the trigger
                capabilities: ScopeCapability.LimitedBufferSize,
                isReadOnly: false,
                scopeLoadCalculator: new ComboScopeLoadCalculator()
                );

            return config;
        }

        /// <summary>
        /// The trigger modes the drive has a code for (TranslateComboTriggerMode).
        /// </summary>
        static System.Collections.Generic.IEnumerable<TriggerMode> CreateComboTriggerModes()
        {
            return new TriggerMode[] { TriggerMode.NoTrigger, TriggerMode.RisingEdge, TriggerMode.FallingEdge, TriggerMode.Change,
                                       TriggerMode.Error, TriggerMode.GreaterThanThreshold, TriggerMode.LesserThanThreshold };
        }

        /// <summary>
        /// Only channel 0 can be the trigger source, matching SCOPE_TRIGGER_CHANNEL.
        /// </summary>
        static System.Collections.Generic.IEnumerable<int> CreateComboTriggerChannels()
        {
            return new int[] { 0 };
        }

        /// <summary>
        /// Channels are named CH_0, CH_1 and so on, and numbered by position.
        /// </summary>
        static System.Collections.Generic.IEnumerable<ScopeChannel> CreateComboScopeChannels(uint numChannels)
        {
            var channels = new ScopeChannel[numChannels];
            for (uint i = 0; i < numChannels; i++)
            {
                var ch = new ScopeChannel(string.Format("CH_{0}", i), i);
                channels[i] = ch;
            }
            return channels;
        }

        /// <summary>
        /// Loads a capture file on a worker through CancelableOperation, using the channel count,
        /// the 125 µs step and 8 bytes per value, and stores the result in LastCapture.
        /// </summary>
        public override void OfflineCapture(string fileName)
        {
            LastCapture = CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, ScopeCapture>(
                (oc) => DoLoadFile(fileName, oc, NUM_COMBO_PHYSICAL_CHANNELS, SCOPE_RESOLUTION_PER_STEP_MICROSECONDS, (int)COMBO_SCOPE_CHANNEL_LOGICAL_SIZE_BYTES), new SimpleCommunicationsContext(), 500);
        }

        /// <summary>
        /// Uses the same channel count, step and value size as OfflineCapture.
        /// </summary>
        public override void SaveCapture(string fileName)
        {
            DoSaveFile(fileName, NUM_COMBO_PHYSICAL_CHANNELS, SCOPE_RESOLUTION_PER_STEP_MICROSECONDS, (int)COMBO_SCOPE_CHANNEL_LOGICAL_SIZE_BYTES);
        }

        /// <summary>
        /// Builds the run on the drive-level module rather than this module, passing this component
        /// as the scope control and the flag to the builder.
        /// </summary>
        public override IFunction StartCapture(bool downloadLastCaptureOnly)
        {
            return new ScopeRun((Module)Module.Drive, this, new Functions.Scope.ComboScopeBuilder(downloadLastCaptureOnly));
        }

        /// <summary>
        /// Returns the drive's trigger code as a decimal string, e.g. GreaterThanThreshold gives
        /// "7". NoTrigger and any unlisted mode give "0".
        /// </summary>
        static string TranslateComboTriggerMode(TriggerMode mode)
        {
            switch (mode)
            {
                case TriggerMode.RisingEdge:
                    return ((uint)ComboTriggerModes.RisingEdge).ToString();
                case TriggerMode.FallingEdge:
                    return ((uint)ComboTriggerModes.FallingEdge).ToString();
                case TriggerMode.Change:
                    return ((uint)ComboTriggerModes.Change).ToString();
                case TriggerMode.Error:
                    return ((uint)ComboTriggerModes.Error).ToString();
                case TriggerMode.GreaterThanThreshold:
                    return ((uint)ComboTriggerModes.GreaterThan).ToString();
                case TriggerMode.LesserThanThreshold:
                    return ((uint)ComboTriggerModes.LesserThan).ToString();
                case TriggerMode.NoTrigger:
                default:
                    return ((uint)ComboTriggerModes.NoTrigger).ToString();
            }
        }

        /// <summary>
        /// Extracts bits 14 and 15 of the raw state word as a value from 0 to 3. Example: 0x8000
        /// gives 2 (Complete), 0x4000 gives 1 (Sampling), 0xC000 gives 3.
        /// </summary>
        static uint CheckStatusBits(uint status)
        {
            return (status >> 14) & 0x3;
        }

        #region IScopeControl Methods
        /// <summary>
        /// Proceeds only while the state bits read 0 or 2. It sends, in order, trigger mode,
        /// threshold, threshold type, sample step and channel mappings, then clears the unused
        /// slots.
        /// </summary>
        void IScopeControl.ApplyConfiguration(ICommunicationsContext oc)
        {
            // Integer division rounds down: 300 µs gives 2 steps, or 250 µs. Anything below 125
            // gives 0 and is rejected before any command is sent.
            uint roundedResolution = (Configuration.ResolutionMicroSeconds / SCOPE_RESOLUTION_PER_STEP_MICROSECONDS) * SCOPE_RESOLUTION_PER_STEP_MICROSECONDS;
            if ((roundedResolution) == 0)
                throw new ArgumentException(Localizable.StrSpecifyResolutionAsMultipleOf125ms);
            
            // A fresh read, so the state check does not rest on an older poll.
            this.Module.DataLink.ReadObjectValue(_scopeState, oc);
            uint status = uint.Parse(_scopeState.Value.Formatter.ParseValue(_scopeState.Value.DisplayValue));
            status = CheckStatusBits(status);

            switch (status)
            {
                case (uint)ScopeState.NoSampling:
                case (uint)ScopeState.Complete:
                    _setTriggerMode.Execute(TranslateComboTriggerMode(this.Configuration.TriggerMode), oc);
                    byte[] thresholdValue = null;

                    // The threshold's type follows the first configured channel. The channel
                    // checks further down reject any layout where that channel is not channel 0.
                    var thresholdType = TresholdValueType.Int16;
                    var selectedFunctionChannel = this.Configuration.Channels.FirstOrDefault(ch => ch.IsConfigured);
                    if (selectedFunctionChannel == null)
                        throw new InvalidOperationException(Localizable.StrNoChannelsConfigured);
                    // Any parse failure is rethrown as ArgumentException carrying the parser's
                    // message, including a value out of range for the type, e.g. "300" for UINT8.
                    // A data type outside the cases leaves thresholdValue null and the type at
                    // Int16.
                    try
                    {
                        switch (selectedFunctionChannel.ScopeTarget.DataType)
                        {
                            case paramDataType_t.BOOL:
                                thresholdType = TresholdValueType.Int16;
                                thresholdValue = BitConverter.GetBytes(int.Parse(this.Configuration.TriggerThreshold) != 0);
                                break;
                            case paramDataType_t.UINT8:
                                thresholdType = TresholdValueType.Int16;
                                thresholdValue = BitConverter.GetBytes((byte)(Byte.Parse(this.Configuration.TriggerThreshold)));
                                break;
                            case paramDataType_t.INT8:
                                thresholdType = TresholdValueType.Int16;
                                thresholdValue = BitConverter.GetBytes((sbyte)(SByte.Parse(this.Configuration.TriggerThreshold)));
                                break;
                            case paramDataType_t.INT16:
                                thresholdType = TresholdValueType.Int16;
                                thresholdValue = BitConverter.GetBytes(Int16.Parse(this.Configuration.TriggerThreshold));
                                break;
                            case paramDataType_t.UINT16:
                                thresholdType = TresholdValueType.UInt16;
                                thresholdValue = BitConverter.GetBytes(UInt16.Parse(this.Configuration.TriggerThreshold));
                                break;
                            case paramDataType_t.INT32:
                                thresholdType = TresholdValueType.Int32;
                                thresholdValue = BitConverter.GetBytes(Int32.Parse(this.Configuration.TriggerThreshold));
                                break;
                            case paramDataType_t.UINT32:
                                thresholdType = TresholdValueType.UInt32;
                                thresholdValue = BitConverter.GetBytes(UInt32.Parse(this.Configuration.TriggerThreshold));
                                break;
                            case paramDataType_t.INT64:
                                thresholdType = TresholdValueType.Int64;
                                thresholdValue = BitConverter.GetBytes(Int64.Parse(this.Configuration.TriggerThreshold));
                                break;
                            case paramDataType_t.UINT64:
                                thresholdType = TresholdValueType.UInt64;
                                thresholdValue = BitConverter.GetBytes(UInt64.Parse(this.Configuration.TriggerThreshold));
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException(string.Format(Localizable.StrInvalidThresholdValue_0_, ex.Message), ex);
                    }

                    _setTriggerThreshold.Execute(thresholdValue, oc);

                    _setTriggerThresholdType.Execute(((int)thresholdType).ToString(), oc);
                    // round down to a multiple of 125 microseconds
                    Configuration.ResolutionMicroSeconds = roundedResolution;
                    // The drive receives the step count, e.g. 250 µs is sent as "2".
                    uint resolutionStep = roundedResolution / SCOPE_RESOLUTION_PER_STEP_MICROSECONDS;
                    _setSampleTime.Execute(resolutionStep.ToString(), oc);

                    // index tracks the position in the full channel list, and numConfigChannels
                    // the next free slot. lastEmptyChannel holds the latest unconfigured position
                    // seen since the last configured channel.
                    int index = 0;                    
                    int numConfigChannels = 0;
                    int lastEmptyChannel = -1;

                    // set target channels
                    foreach (var ch in this.Configuration.Channels)
                    {
                        if (ch.IsConfigured)
                        {
                            // DX4 do not allow a channel selection followed by an empty channel followed by another selected channel
                            // we check for this situation manually and throw an expection if it happens
                            if (lastEmptyChannel >= 0)
                                throw new ApplicationException(string.Format(Localizable.StrNotAllowedToHaveEmptyChannels_0_, lastEmptyChannel));
                            // A complex target fills one slot per child, in child order; a
                            // three-child target followed by one simple channel uses slots 0 to 3.
                            // Running out of slots throws before the excess command is sent, with
                            // earlier slots already written.
                            if (ch.ScopeTarget.IsComplexTarget)
                            {
                                foreach (var target in ch.ScopeTarget.Children)
                                {
                                    if ((uint)numConfigChannels >= NUM_COMBO_PHYSICAL_CHANNELS)
                                    {
                                        throw new ApplicationException(Localizable.StrNotEnoughCaptureBuffers);
                                    }
                                    _channelMappings[numConfigChannels].Execute(target.Address.ToString(), oc);
                                    numConfigChannels++;
                                }
                            }
                            else
                            {
                                if ((uint)numConfigChannels >= NUM_COMBO_PHYSICAL_CHANNELS)
                                {
                                    throw new ApplicationException(Localizable.StrNotEnoughCaptureBuffers);
                                }
                                _channelMappings[numConfigChannels].Execute(ch.ScopeTarget.Address.ToString(), oc);
                                numConfigChannels++;
                            }
                            lastEmptyChannel = -1;
                        }
                        else
                        {
                            // Trailing unconfigured channels pass, since the error is raised only
                            // when a configured channel follows. A leading one does not: [empty,
                            // configured] throws naming channel 0.
                            lastEmptyChannel = index;
                        }
                        index ++;
                    }

                    if (numConfigChannels == 0)
                    {
                        throw new InvalidOperationException(Localizable.StrNoChannelsConfigured);
                    }

                    // clear unconfigured channels
                    index = numConfigChannels;
                    // Every slot after the last mapped one is set to "0". A failure reports the
                    // slot number and wraps the original exception.
                    for (; index < _channelMappings.Length; ++index)
                    {
                        try
                        {
                            _channelMappings[index].Execute("0", oc);
                        }
                        catch (Exception ex)
                        {
                            throw new ApplicationException(string.Format(Localizable.StrFailedToEnableChannel_0_1_, index, ex.Message), ex);
                        }
                    }
                    break;
                // State 1 (Sampling) or 3.
                default:
                    throw new InvalidOperationException(Localizable.StrScopeIsRunningPleaseStop);
            }            
        }

        /// <summary>
        /// The poller watches the same _scopeState object that the status checks read.
        /// </summary>
        IDisposable IScopeControl.CreateScopeStatePoller()
        {
            return new DriveObjectPoller(new DriveValue[] { _scopeState }, Module.DataLink, Module.State, RalvaToObjectPollerPriority.Application, _pollMonitorTimeoutMS);
        }

        /// <summary>
        /// Without force nothing is sent.
        /// </summary>
        void IScopeControl.Disable(bool force, ICommunicationsContext oc)
        {
            if (force)
            {
                _enable.Execute("0", oc);
            }
        }

        /// <summary>
        /// The state is captured before the restart. The scope is then forced off, given 100 ms,
        /// and turned on, and the method waits until the state bits differ from the captured value,
        /// e.g. 2 (Complete) becoming 1. Cancellation is checked every 100 ms.
        /// </summary>
        void IScopeControl.Enable(ICommunicationsContext oc)
        {
            IScopeControl self = this;
            this.Module.DataLink.ReadObjectValue(_scopeState, oc);
            uint status = uint.Parse(_scopeState.Value.Formatter.ParseValue(_scopeState.Value.DisplayValue));
            status = CheckStatusBits(status);

            self.Disable(true, oc);
            System.Threading.Thread.Sleep(100);
            _enable.Execute("1", oc);

            while (self.HasNotStarted(status, oc))
            {
                System.Threading.Thread.Sleep(100);
                oc.CheckForCancelAndThrow();
            }
        }

        /// <summary>
        /// Makes no drive read and compares against the value currently held in _scopeState. The
        /// loop in Enable therefore advances only once that value has been updated.
        /// </summary>
        bool IScopeControl.HasNotStarted(uint initialStatus, ICommunicationsContext oc)
        {
            uint currentStatus = uint.Parse(_scopeState.Value.Formatter.ParseValue(_scopeState.Value.DisplayValue));
            currentStatus = CheckStatusBits(currentStatus);
            return currentStatus == initialStatus;
        }

        /// <summary>
        /// True for state 0 or 1, judged from the held value without a new read.
        /// </summary>
        bool IScopeControl.IsCapturingOrLess(ICommunicationsContext oc)
        {
            uint status = uint.Parse(_scopeState.Value.Formatter.ParseValue(_scopeState.Value.DisplayValue));
            status = CheckStatusBits(status);
            return status <= (uint)ScopeState.Sampling;
        }

        /// <summary>
        /// The drive has no waiting-for-trigger state, so every call throws.
        /// </summary>
        bool IScopeControl.IsWaitingForTriggerOrLess(ICommunicationsContext oc)
        {
            throw new InvalidOperationException(PlugIns.ComboDrive.Properties.Localizable.StrDX4ScopeDoesNotHaveAWaitingState);
        }

        /// <summary>
        /// Needs state 2 or 3 after a fresh read. It then shows determinate progress, waits for the
        /// module lock, reads the whole buffer as one memory-block stream and decodes it.
        /// Afterwards it restores the progress flags and releases the lock if held.
        /// </summary>
        void IScopeControl.TransferCapturedData(IScopeFeedback feedback, ICommunicationsContext oc)
        {
            this.Module.DataLink.ReadObjectValue(_scopeState, oc);
            uint status = uint.Parse(_scopeState.Value.Formatter.ParseValue(_scopeState.Value.DisplayValue));
            status = CheckStatusBits(status);
            if (status < (uint)ScopeState.Complete)
            {
                throw new InvalidOperationException("Scope capture has not completed.");
            }

            bool oldIsIndeterminate = CancelableOperation.Progress.IsIndeterminate;
            bool oldIsVisible = CancelableOperation.Progress.IsVisible;
            CancelableOperation.Progress.IsIndeterminate = false;
            CancelableOperation.Progress.IsVisible = true;
            try
            {
                // The current holder is named once, before waiting, so the description shows what
                // the transfer is waiting for.
                DriveComponent owner = this.Module.LockedBy;
                if (owner != this && owner != null)
                {
                    feedback.Description = string.Format(Parameters.StrWaitingFor_0_ToComplete_, owner.DisplayName);
                }
                while (!this.Module.TryLock(this))
                {
                    System.Threading.Thread.Sleep(100);
                    oc.CheckForCancelAndThrow();
                }
                feedback.Description = Localizable.StrTransferringCapturedData_;

                // Sizing and decoding both use this copy, so they see the same channel layout.
                var readOnlyConfig = this.Configuration.ReadOnlyCopy(Configuration.NumSamples);
                using (new BreakProtectionTimeout(this.Module, oc))
                {
                    // prevent writing while we're reading
                    using (((Module)Module.Drive).DataLink.DeferWriteRequests())
                    {
                        int referenceSampleSize;
                        int referenceTotalSize;

                        // Same size formula as ReadContext, so the requested block length equals
                        // what the decode loop consumes.
                        ReadContext.CalculateTotalSize(readOnlyConfig.Channels, out referenceSampleSize, out referenceTotalSize);
                        using (var stream = Module.Drive.CtlBeginReadMemoryBlock(_scopeBufferAddress, (uint)referenceTotalSize,_max_length_bytes, oc))
                        {
                            ReadContext context = new ReadContext(stream, readOnlyConfig.Channels);
                            int progressPercentage;
                            // Progress is updated after each sample. Cancellation ends the
                            // transfer, and the finally block still restores state.
                            while (context.ReadNextSample(oc, out progressPercentage))
                            {
                                oc.CheckForCancelAndThrow();
                                CancelableOperation.Progress.Percentage = progressPercentage;
                            }

                            // Drain any data left in the stream until it stays silent
                            int timeout = System.Environment.TickCount;
                            int endTimeout = timeout;
                            byte[] readBuffer = new byte[1];
                            // A received byte sets timeout to the current tick and endTimeout to
                            // 0, so the loop goes on while data arrives. An empty read stores a
                            // tick difference in both variables and sleeps 100 ms. The loop stops
                            // once endTimeout reaches 1000, and drained bytes are discarded.
                            do
                            {
                                if (stream.Read(readBuffer, 0, 1) <= 0)
                                {
                                    endTimeout = System.Environment.TickCount;
                                    endTimeout -= timeout;
                                    timeout = endTimeout;
                                    System.Threading.Thread.Sleep(100);
                                }
                                else
                                {
                                    timeout = System.Environment.TickCount;
                                    endTimeout = 0;
                                }
                            } while (endTimeout < (int)1000);

                            // values has one row per sample and one column per channel of the
                            // list, with unconfigured columns left at 0.
                            LastCapture = new ScopeCapture(readOnlyConfig, context.values);
                        }
                    }
                }
            }
            finally
            {
                // Unlocks only while this component holds the lock, which also covers failures
                // before TryLock succeeded.
                if (this.Module.LockedBy == this)
                    this.Module.Unlock(this);
                CancelableOperation.Progress.IsIndeterminate = oldIsIndeterminate;
                CancelableOperation.Progress.IsVisible = oldIsVisible;

            }
        }

        uint IScopeControl.UpdateProgressPercentage(ICommunicationsContext oc)
        {
            // not used by this class
            return 0;
        }
        #endregion

    }
}
