/*
 * Turns the controller's IOMAP text reply into two maps of the I/O space, one digital and one
 * analogue. Parse walks the reply line by line. Section headers set the current direction, the
 * digital or analogue kind and a fresh bank list, and each entry line matched by entryType becomes
 * a Bank subclass chosen from its hardware text. Each IOSPACE_MAP then cuts its input and output
 * banks at every bank boundary into Segments, and from the banks those segments keep it builds
 * lists grouped by direction and by hardware, with duplicates removed. Bank.Equivalent, tuned per
 * subclass by skip flags and extra fields, decides both when a segment's two banks merge into one
 * and when two banks count as the same. Execute sends the command and hands the reply to Parse.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;


namespace Jalvador.CommunicationsLibrary
{
    public class IOSPACE : Command
    {
        /// <summary>
        /// Hardware kind of a bank. The first ten names are distinct values and Length equals their
        /// count, which sizes the per-hardware lists in IOSPACE_MAP; every name after Length is an
        /// alias sharing one of those values.
        /// </summary>
        public enum Hardware
        {
            Virtual,
            Reserved,
            BuiltIn,
            Module,
            CANIO,
            CANopen,
            RTEX,
            ECAT,
            MSBus,
            Unknown,
            Length,
            BUILTIN = BuiltIn,
            VIRTUAL = Virtual,
            RESERVED = Reserved,
            MODULE = Module,
            CANOPEN = CANopen,
            ETHERCAT = ECAT,
            ECat = ECAT,
            MSBUS = MSBus,
            /// <summary>
            /// A bank with no hardware behind it is the virtual kind.
            /// </summary>
            None = Virtual
        }

        /// <summary>
        /// Direction of a bank or segment. Length equals the count of the four real directions and
        /// sizes the per-direction lists; every name after Unknown is an alias of one of those
        /// four.
        /// </summary>
        public enum Direction
        {
            Input,
            Output,
            Input_Output,
            BiDirectional,
            Length,
            /// <summary>
            /// Unknown comes after Length: it has no per-direction list, so DirectionList does not
            /// take it.
            /// </summary>
            Unknown,
            IN = Input,
            OUT = Output,
            In = Input,
            Out = Output,
            IO = Input_Output,
            InputOutput = Input_Output,
            /// <summary>The IEC plug-in's names for the directions above.</summary>
            Read = Input,
            Write = Output,
            ReadWrite = Input_Output,
            Bidirectional = BiDirectional,
            INPUT = Input,
            OUTPUT = Output,
            INPUT_OUTPUT = Input_Output,
            BIDIR = BiDirectional,
            InputOutput_RSI = BiDirectional
        }

        /// <summary>
        /// Kind of EtherCAT module. The long names are the distinct values Parse picks from the
        /// entry text, and the short names that follow are aliases of them.
        /// </summary>
        public enum EtherCAT_Module_Type
        {
            IOMAP_EtherCAT_Module_Bus_Coupler,
            IOMAP_EtherCAT_Module_Servo,
            IOMAP_EtherCAT_Module_Inverter,
            IOMAP_EtherCAT_Module_Output,
            IOMAP_EtherCAT_Module_Input_Output,
            IOMAP_EtherCAT_Module_Input,
            IOMAP_EtherCAT_Module_Slice,
            IOMAP_EtherCAT_Module_Unknown,
            BC = IOMAP_EtherCAT_Module_Bus_Coupler,
            SRVO = IOMAP_EtherCAT_Module_Servo,
            INV = IOMAP_EtherCAT_Module_Inverter,
            // the three I/O module kinds (output, bi-directional, input), all shown as a module
            IOB = IOMAP_EtherCAT_Module_Output,
            BFLD = IOMAP_EtherCAT_Module_Input_Output,
            AIO = IOMAP_EtherCAT_Module_Input,
            SLICE = IOMAP_EtherCAT_Module_Slice,
            Unknown = IOMAP_EtherCAT_Module_Unknown
        }

        /// <summary>
        /// Pattern for one map entry: a start point with an optional inclusive end (s, e), the
        /// separator " : ", then one hardware description whose kind lands in t and whose details
        /// land in the named groups slot, ch, p, a, f and t1. Text that fits none of the known
        /// forms is taken by the d catch-all, which leaves t empty. An optional bracket adds
        /// analogue bits, polarity and volts (ab, ap, av). IgnoreCase lets the kinds match in any
        /// letter case, while Parse's switch on t compares exactly.
        /// </summary>
        private static Regex entryType = new Regex(
            @"\s*(?<s>[0-9]+)\s*" +
                @"(?:-\s*(?<e>[0-9]+))? : " +
                @"(?:" +
                    @"(?<t>Virtual)|" +
                    @"(?<t>Unknown)|" +
                    @"(?<t>Reserved)|" +
                    @"(?<t>Built-in Inputs)|" +
                    @"(?<t>Built-in Outputs)|" +
                    @"(?<t>Built-in Bi-Directional IO)|" +
                    @"(?<t>Built-in) @ channel (?<ch>\d+)|" +
                    @"(?<t>Module) @ Slot (?<slot>[0-9]+)|" +
                    @"(?<t>CAN) " +
                        @"P(?<p>[0-9]+) @ Address (?<a>[0-9]+)" +
                        @"(?:\s+\(fw=v(?<f>[0-9]+\.[0-9]+\.[0-9]+)\))?|" +
                    @"(?<t>CANopen)|" +
                    @"(?<t>RTEX) @ Axis (?<a>[0-9]+)|" +
                    @"(?<t>ECAT) (?<t1>Bus Coupler|Servo|Inverter|Output Module|Input Module|Bi-Directional IO|Slice IO|Unknown type|[\w\s]+?) @ Slot (?<slot>[0-9])+ \(Auto Inc Address = (?<a>[0-9]+)\)|" +
                    @"(?<t>SliceLink|TE-?Bus|MS-?Bus) (?<t1>[\w\d\s]+?) @ Slot (?<slot>[0-9]+) \(Address (?<a>[0-9]+)\)|" +
                    @"(?<d>[^[]+[^[ ]))" +
                    @"(?:\s+\[(?<ab>\d+)-bit, (?<ap>bipolar|unipolar)(?:, (?<av>\d+)V)?\])?" +
                    @"(?:\s+\(fw=v(?<f>[0-9]+\.[0-9]+\.[0-9]+)\))?" + 
                ""
                , RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture
            );
        /// <summary>
        /// Analogue resolution read from an entry's optional bracket. Parse builds it only when
        /// both the bit count and the polarity are present, and voltage stays 0 when the volts part
        /// is missing.
        /// </summary>
        public class AnalogueInfo
        {
            public int numBits { get; private set; }
            public bool isBipolar { get; private set; }
            public double voltage { get; private set; }

            public AnalogueInfo(int numBits, bool isBipolar, double voltage)
            {
                this.numBits = numBits;
                this.isBipolar = isBipolar;
                this.voltage = voltage;
            }
        }

        /// <summary>
        /// One contiguous run of I/O points, from start for length points, behind one piece of
        /// hardware. The two skip flags, fixed by each subclass constructor, let Equivalent ignore
        /// direction or range when judging whether two banks are the same.
        /// </summary>
        public class Bank
        {
            public Hardware hardware;
            /// <summary>
            /// The internal setter lets Segment re-mark a virtual bank as bi-directional. The
            /// change lands on the shared Bank object, so every segment and list holding that bank
            /// sees it.
            /// </summary>
            public Direction direction { get; internal set; }
            public int start { get; private set; }
            public int length { get; private set; }

            public readonly bool skipDirection;
            public readonly bool skipRange;
            public readonly bool isDigital;
            /// <summary>
            /// Parse sets this only for analogue entries that carry both a bit count and a
            /// polarity, so it can be null.
            /// </summary>
            public AnalogueInfo analogueInfo;

            /// <summary>
            /// The defaults compare range but not direction.
            /// </summary>
            public Bank(Hardware hardware, Direction direction, bool isDigital, int start, int length, bool skipDirection = true, bool skipRange = false)
            {
                this.hardware = hardware;
                this.direction = direction;
                this.isDigital = isDigital;
                this.start = start;
                this.length = length;
                this.skipDirection = skipDirection;
                this.skipRange = skipRange;
            }

            /// <summary>
            /// Two banks match only when they have the same runtime type, hardware and digital
            /// flag, and, unless this bank's skip flags say otherwise, the same direction and the
            /// same start and length. The receiving bank's flags decide, so a.Equivalent(b) uses
            /// a's flags; within one subclass the flags are equal anyway. Subclass overrides add
            /// their own fields after this check, and because the type test fails first, their
            /// casts of obj are reached only for the same type.
            /// </summary>
            public virtual bool Equivalent(Bank obj)
            {
                if (this.GetType() != obj.GetType())
                    return false;
                Bank bank = obj as Bank;
                if (skipDirection || direction == bank.direction)
                    if (skipRange || ( (start == bank.start) && (length == bank.length) ))
                        if (hardware == bank.hardware)
                            return isDigital == bank.isDigital;
                return false;
            }

            /// <summary>
            /// Shallow copy through MemberwiseClone with a new range. Reference fields such as
            /// analogueInfo are shared with the source, and the readonly skip and digital flags
            /// carry over unchanged.
            /// </summary>
            internal Bank Clone(int newStart, int newLength)
            {
                var clone = (Bank)MemberwiseClone();
                clone.start = newStart;
                clone.length = newLength;
                return clone;
            }
        }

        /// <summary>
        /// Compares both direction and range. Parse builds this bank for the Unknown kind and for
        /// any entry whose kind text hits no other case, including lines that only the catch-all
        /// matched.
        /// </summary>
        public class UnknownBank : Bank
        {
            public UnknownBank(Direction direction, bool isDigital, int start, int length)
                : base(Hardware.Unknown, direction, isDigital, start, length, false, false) { }
        }

        /// <summary>
        /// Skips both direction and range, so any two virtual banks of the same digital kind are
        /// equivalent, and a per-direction or per-hardware list keeps only the first one added.
        /// </summary>
        public class VirtualBank : Bank
        {
            public VirtualBank(Direction direction, bool isDigital, int start, int length)
                : base(Hardware.Virtual, direction, isDigital, start, length, true, true) { }
        }

        /// <summary>
        /// Ignores direction but compares range, so equal reserved runs from the input and output
        /// sections count as one bank.
        /// </summary>
        public class ReservedBank : Bank
        {
            public ReservedBank(Direction direction, bool isDigital, int start, int length)
                : base(Hardware.Reserved, direction, isDigital, start, length, true, false) { }
        }

        public class CANopenBank : Bank
        {
            public CANopenBank(Direction direction, bool isDigital, int start, int length)
                : base(Hardware.CANopen, direction, isDigital, start, length, true, false) { }
        }

        /// <summary>
        /// Compares direction as well as range, so built-in input and output banks over the same
        /// points stay distinct.
        /// </summary>
        public class BuiltInBank : Bank
        {
            public BuiltInBank(Direction direction, bool isDigital, int start, int length)
                : base(Hardware.BuiltIn, direction, isDigital, start, length, false, false) { }
        }

        /// <summary>
        /// Direction is ignored; range and slot must match.
        /// </summary>
        public class ModuleBank : Bank
        {
            public int slot { get; private set; }

            public ModuleBank(Direction direction, bool isDigital, int start, int length, int slot)
                : base(Hardware.Module, direction, isDigital, start, length, true, false)
            {
                this.slot = slot;
            }

            public override bool Equivalent(Bank obj)
            {
                return base.Equivalent(obj) && (slot == ((ModuleBank)obj).slot);
            }
        }

        /// <summary>
        /// Equivalent also requires the same P number, address and firmware text.
        /// </summary>
        public class CANIOBank : Bank
        {
            public int p_number { get; private set; }
            public int address { get; private set; }
            public string firmware_version { get; private set; }
            public CANIOBank(Direction direction, bool isDigital, int start, int length, int p_number, int address, string firmware_version)
                : base(Hardware.CANIO, direction, isDigital, start, length, true, false)
            {
                this.p_number = p_number;
                this.address = address;
                this.firmware_version = firmware_version;
            }

            public override bool Equivalent(Bank obj)
            {
                return base.Equivalent(obj) &&
                    (p_number == ((CANIOBank)obj).p_number) &&
                    (address == ((CANIOBank)obj).address) &&
                    (firmware_version == ((CANIOBank)obj).firmware_version);
            }
        }

        /// <summary>
        /// Equivalent also requires the same axis; direction is ignored.
        /// </summary>
        public class RTEXBank : Bank
        {
            public int axis { get; private set; }

            public RTEXBank(Direction direction, bool isDigital, int start, int length, int axis)
                : base(Hardware.RTEX, direction, isDigital, start, length, true, false)
            {
                this.axis = axis;
            }

            public override bool Equivalent(Bank obj)
            {
                return base.Equivalent(obj) && (axis == ((RTEXBank)obj).axis);
            }
        }

        /// <summary>
        /// Equivalent also requires the same module type, slot and auto-increment address.
        /// </summary>
        public class EtherCATBank : Bank
        {
            public EtherCAT_Module_Type module_type { get; private set; }
            public int slot { get; private set; }
            public int auto_inc_address { get; private set; }

            public EtherCATBank(Direction direction, bool isDigital, int start, int length, EtherCAT_Module_Type module_type, int slot, int auto_inc_address)
                : base(Hardware.ECAT, direction, isDigital, start, length, true, false)
            {
                this.module_type = module_type;
                this.slot = slot;
                this.auto_inc_address = auto_inc_address;
            }

            public override bool Equivalent(Bank obj)
            {
                return base.Equivalent(obj) && (module_type == ((EtherCATBank)obj).module_type) && (slot == ((EtherCATBank)obj).slot) && (auto_inc_address == ((EtherCATBank)obj).auto_inc_address);
            }
        }

        public class MSBusBank : Bank
        {
            public string module_type { get; private set; }
            public int slot { get; private set; }
            public int address { get; private set; }

            /// <summary>
            /// Takes address before slot, the reverse of EtherCATBank's slot-then-address order.
            /// </summary>
            public MSBusBank(Direction direction, bool isDigital, int start, int length,
                string type,
                int address, int slot
            ) : base(Hardware.MSBus, direction, isDigital, start, length, true, false)
            {
                module_type = type;
                this.address = address;
                this.slot = slot;
            }

            public override bool Equivalent(Bank obj)
            {
                return base.Equivalent(obj)
                    && (module_type == ((MSBusBank)obj).module_type)
                    && (slot == ((MSBusBank)obj).slot)
                    && (address == ((MSBusBank)obj).address);
            }
        }

        /// <summary>
        /// A span of I/O points between two consecutive bank boundaries, so every bank either
        /// covers it fully or not at all. It keeps the covering input and output banks and the
        /// direction they imply.
        /// </summary>
        public class Segment
        {
            public readonly Bank inputBank;
            public readonly Bank outputBank;
            public int start { get; internal set; }
            public int length { get; internal set; }
            public Direction direction { get; internal set; }

            /// <summary>
            /// With only one side present the segment takes that side's direction. With neither
            /// side it still reads Input, and SegmentList.Init drops it. With both sides, an
            /// equivalent pair that is already marked BiDirectional collapses into the input bank
            /// alone, and any other pair gives Input_Output.
            /// </summary>
            public Segment(int start, int length, IEnumerable<Bank> inputBanks, IEnumerable<Bank> outputBanks)
            {
                this.start = start;
                this.length = length;

                // FirstOrDefault means that where banks on one side overlap, the one listed
                // earlier wins. A null list gives no bank.
                inputBank = (inputBanks == null) ? null : inputBanks.FirstOrDefault(b => InsideBank(b));
                outputBank = (outputBanks == null) ? null : outputBanks.FirstOrDefault(b => InsideBank(b));

                if (outputBank == null)
                    direction = Direction.Input;
                else if (inputBank == null)
                    direction = Direction.Output;
                else
                {
                    // Both banks must be marked BiDirectional as well as equivalent. Banks from
                    // Parse carry the section's direction unless their entry text forced
                    // BiDirectional, as the built-in and EtherCAT bi-directional entries do.
                    if (inputBank.Equivalent(outputBank) && (inputBank.direction == Direction.BiDirectional) && (outputBank.direction == Direction.BiDirectional))
                    {
                        outputBank = null;
                        direction = Direction.BiDirectional;
                    }
                    else
                        direction = Direction.Input_Output;
                }

                //filter to remove any virtual IO at head of IO map
                if (inputBank != null && inputBank.hardware == Hardware.Virtual)
                {
                    //If virtual in and out keep one
                    if (outputBank == null || outputBank.hardware != Hardware.Virtual)
                        inputBank = null;

                    // Reached with a bank only when both input and output are virtual, because the
                    // step above dropped the input otherwise. The input bank is kept, it and the
                    // segment are re-marked BiDirectional, and the output is dropped. Since the
                    // bank object is shared, the new direction also shows in other segments and
                    // decides its list in PopulateDirection. A lone virtual input was dropped
                    // above, which leaves the segment empty for Init to discard. A virtual output
                    // with no input passes this filter untouched.
                    if (outputBank != null && outputBank.hardware == Hardware.Virtual)
                    {
                        inputBank.direction = direction = Direction.BiDirectional;
                        outputBank = null;
                    }
                }
            }

            /// <summary>
            /// Copies the bank references, not the banks, so a later change to a bank's direction
            /// shows through both segments.
            /// </summary>
            public Segment(Segment segment)
            {
                this.inputBank = segment.inputBank;
                this.outputBank = segment.outputBank;
                this.start = segment.start;
                this.length = segment.length;
                this.direction = segment.direction;
            }

            /// <summary>
            /// The span is half-open: with start 8 and length 8, points 8 to 15 are in and 16 is
            /// not.
            /// </summary>
            public bool IsPointIn(int io_point)
            {
                return (io_point >= start) && (io_point < (start + length));
            }

            /// <summary>
            /// True only when the bank covers the whole span; a bank that only partly overlaps does
            /// not count.
            /// </summary>
            public bool InsideBank(Bank bank)
            {
                return (bank.start <= this.start) && ((bank.start + bank.length) >= this.start + this.length);
            }
        }

        /// <summary>
        /// One map, digital or analogue, with three views built from the same banks: segments in
        /// ascending point order, banks grouped by direction and banks grouped by hardware.
        /// Populate must run before the views are read; until then, and after Clear, all three are
        /// empty.
        /// </summary>
        public class IOSPACE_MAP
        {
            private DirectionList direction = new DirectionList();
            private HardwareList hardware = new HardwareList();
            private SegmentList segment = new SegmentList();

            /// <summary>
            /// Fixed array of bank lists indexed by an enum's integer value. The array length comes
            /// from that enum's Length member, so an index at or past Length is out of range and
            /// throws.
            /// </summary>
            abstract class BankList
            {
                protected List<Bank>[] list_array;
                public abstract bool Add(Bank bank);
                public BankList(int length)
                {
                    list_array = new List<Bank>[length];
                    for (int i = 0; i < length; i++)
                        list_array[i] = new List<Bank>();
                }
                public List<Bank> this[int i]
                {
                    get
                    {
                        return list_array[i];
                    }
                }
                /// <summary>
                /// Appends the bank unless an Equivalent one is already in the list, in which case
                /// the earlier bank stays. Returns true either way, and false only when Equivalent
                /// or the append threw; that exception is swallowed.
                /// </summary>
                protected bool Add(List<Bank> list, Bank bank)
                {
                    bool processed = false;
                    try
                    {
                        bool found = false;
                        foreach (Bank b in list)
                        {
                            found = b.Equivalent(bank);
                            if (found)
                                break;
                        }
                        if (!found)
                            list.Add(bank);
                        processed = true;
                    }
                    catch
                    {
                    }
                    return processed;
                }

                public void Clear()
                {
                    foreach (List<Bank> list in list_array)
                        list.Clear();
                }
            }

            /// <summary>
            /// Four lists, indexed by Input, Output, Input_Output and BiDirectional.
            /// </summary>
            class DirectionList : BankList
            {
                public DirectionList() : base((int)Direction.Length) { }
                /// <summary>
                /// An Input_Output bank goes into the Input, Output and BiDirectional lists but
                /// never into its own Input_Output slot, which this method leaves empty. The
                /// &amp;&amp; chain stops at the first failed add. Unknown or any other value
                /// returns false.
                /// </summary>
                public override bool Add(Bank bank)
                {
                    switch(bank.direction)
                    {
                        case Direction.Input:
                        case Direction.Output:
                        case Direction.BiDirectional:
                                return Add(this[(int)bank.direction], bank);
                        case Direction.Input_Output:
                                return Add(this[(int)Direction.Input], bank)
                                     && Add(this[(int)Direction.Output], bank)
                                     && Add(this[(int)Direction.BiDirectional], bank);
                        default:
                                return false;
                    }
                }
            }

            /// <summary>
            /// Ten lists, one per hardware kind.
            /// </summary>
            class HardwareList : BankList
            {
                public HardwareList() : base((int)Hardware.Length) { }
                /// <summary>
                /// The inner result is not checked, so only an exception, such as a hardware value
                /// outside the array, makes this return false.
                /// </summary>
                public override bool Add(Bank bank)
                {
                    bool processed = false;
                    try
                    {
                        Add(this[(int)bank.hardware], bank);
                        processed = true;
                    }
                    catch
                    {
                    }
                    return processed;
                }
            }

            class SegmentList : IEnumerable<Segment>
            {
                List<Segment> segment_list = new List<Segment>();
                /// <summary>
                /// Linear scan for the first segment that contains the point, returning null when
                /// the point lies in a gap or beyond the map. The segments never overlap, so at
                /// most one can match.
                /// </summary>
                public Segment this[int io_point]
                {
                    get
                    {
                        int i = 0;
                        while ((i < segment_list.Count) && !segment_list[i].IsPointIn(io_point))
                            i ++;
                        if (i < segment_list.Count)
                            return segment_list[i];
                        return null;
                    }
                }

                public IEnumerator<Segment> GetEnumerator()
                {
                    return segment_list.GetEnumerator();
                }
                System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                {
                    return segment_list.GetEnumerator();
                }

                /// <summary>
                /// Cuts the combined range at every bank start and end. Example: an input bank at 0
                /// of length 16 and an output bank at 8 of length 16 give points 0, 8, 16 and 24,
                /// and segments [0,8) input only, [8,16) both banks and [16,24) output only. Gaps
                /// that no bank covers, and segments the virtual filter leaves without a bank, are
                /// not kept. When both lists are null or empty, the list simply stays cleared.
                /// </summary>
                public void Init(IEnumerable<Bank> inputBanks, IEnumerable<Bank> outputBanks)
                {
                    segment_list.Clear();
                    if ((inputBanks == null || (!inputBanks.Any())) &&
                        (outputBanks == null || (!outputBanks.Any())))
                        return;
                    List<Bank> combined = new List<Bank>();
                    if (inputBanks != null)
                        combined.AddRange(inputBanks);
                    if (outputBanks != null)
                        combined.AddRange(outputBanks);

                    // Distinct removes boundaries shared by adjacent banks, so a bank that ends
                    // where the next begins adds no zero-length segment.
                    List<int> points = new List<int>(combined.Select(b => b.start).Concat(combined.Select(b => b.start+b.length)).Distinct());
                    points.Sort();

                    for (int i = 1; i < points.Count; i++)
                    {
                        Segment segment = new Segment(points[i-1], points[i] - points[i-1], inputBanks, outputBanks);
                        if (segment.inputBank != null || segment.outputBank != null)
                            segment_list.Add(segment);
                    }

                }

                public void Clear()
                {
                    segment_list.Clear();
                }
            }

            #region Public Properties
            /// <summary>
            /// Returns the live list, so callers see later Populate results and can change the map
            /// through it. DirectionList.Add never fills the Input_Output slot, and Unknown or
            /// Length throws as an index out of range.
            /// </summary>
            public List<Bank> this[Direction direction]
            {
                get
                {
                    return (List<Bank>)this.direction[(int)direction];
                }
            }

            /// <summary>
            /// Returns the live list for that hardware kind; Length throws as an index out of
            /// range.
            /// </summary>
            public List<Bank> this[Hardware hardware]
            {
                get
                {
                    return (List<Bank>)this.hardware[(int)hardware];
                }
            }

            /// <summary>
            /// The segment that holds the point, or null.
            /// </summary>
            public Segment this[int io_point]
            {
                get
                {
                    return segment[io_point];
                }
            }

            public IEnumerable<Segment> Segments
            {
                get
                {
                    return segment;
                }
            }
            #endregion

            /// <summary>
            /// Empties all three views; the banks themselves are not touched.
            /// </summary>
            public void Clear()
            {
                direction.Clear();
                hardware.Clear();
                segment.Clear();
            }

            /// <summary>
            /// Segments must be built first, because the direction and hardware lists are filled
            /// only from banks that some segment kept. A virtual bank dropped by the segment
            /// filter, or a bank hidden in every segment by an earlier overlapping bank, never
            /// reaches those lists. Calling this again replaces all views. The success flags of the
            /// two fill steps are not used here.
            /// </summary>
            public void Populate(IEnumerable<Bank> inputBanks, IEnumerable<Bank> outputBanks)
            {
                segment.Init(inputBanks, outputBanks);
                PopulateDirection();
                PopulateHardware();
            }

            /// <summary>
            /// Adds each segment's banks, skipping an output that is the very same object as the
            /// input. Repeats across segments fold through Equivalent, so a bank that spans several
            /// segments appears once. Returns false when any add failed.
            /// </summary>
            private bool PopulateDirection()
            {
                direction.Clear();
                bool good = true;
                try
                {
                    foreach (Segment segment in this.segment)
                    {
                        if (segment.inputBank != null)
                            good &= direction.Add(segment.inputBank);
                        if (segment.outputBank != null && (segment.outputBank != segment.inputBank))
                            good &= direction.Add(segment.outputBank);
                    }
                }
                catch
                {
                }
                return good;
            }

            /// <summary>
            /// Same walk as PopulateDirection, grouped by hardware instead.
            /// </summary>
            private bool PopulateHardware()
            {
                hardware.Clear();
                bool good = true;
                try
                {
                    foreach (Segment segment in this.segment)
                    {
                        if (segment.inputBank != null)
                            good &= hardware.Add(segment.inputBank);
                        if (segment.outputBank != null && (segment.outputBank != segment.inputBank))
                            good &= hardware.Add(segment.outputBank);
                    }
                }
                catch
                {
                }
                return good;
            }
        }

        /// <summary>
        /// Reads the reply one line at a time with running state. Each section header resets the
        /// current direction and digital flag and starts a new list; a repeated header replaces the
        /// earlier list. Every matching entry line after a header becomes a bank in that list. A
        /// map stays null when neither of its two sections appeared, and the method returns true
        /// whenever it finishes, even when no line matched.
        /// </summary>
        public static bool Parse(string sIOMAPResult, out IOSPACE_MAP digitalIOMap, out IOSPACE_MAP analogueIOMap)
        {
            string[] entries = sIOMAPResult.Split(CommandData.split_ch_CR_NL, StringSplitOptions.RemoveEmptyEntries);

            digitalIOMap = null;
            analogueIOMap = null;

            List<Bank> diginBanks = null;
            List<Bank> digoutBanks = null;
            List<Bank> analoginBanks = null;
            List<Bank> analogoutBanks = null;

            Direction direction = Direction.Input;
            bool isDigital = true;


            foreach (string entry in entries)
            {
                switch(entry)
                {
                    case "Digital Input map :":
                        direction = Direction.Input;
                        diginBanks = new List<Bank>();
                        isDigital = true;
                        continue;
                    case "Digital Output map :":
                        direction = Direction.Output;
                        digoutBanks = new List<Bank>();
                        isDigital = true;
                        continue;
                    case "Analogue Input map :":
                        direction = Direction.Input;
                        analoginBanks = new List<Bank>();
                        isDigital = false;
                        continue;
                    case "Analogue Output map :":
                        direction = Direction.Output;
                        analogoutBanks = new List<Bank>();
                        isDigital = false;
                        continue;
                }
                // This state occurs only before the first header, where no list exists yet, so
                // such lines are skipped.
                if (direction == Direction.Input && isDigital && diginBanks == null)
                    continue;

                {
                    // Lines the pattern does not match are skipped without notice.
                    Match match = entryType.Match(entry);
                    if (match.Success)
                    {
                        GroupCollection groups = match.Groups;
                        string type = groups["t"].Value;
                        Bank bank = null;
                        int start = int.Parse(groups["s"].Value);
                        Group en = groups["e"];
                        int end;
                        // The end is inclusive: "8-15" gives start 8 and length 15 + 1 - 8 = 8,
                        // and a lone "8" gives length 1.
                        if (!en.Success)
                            end = 1;
                        else end = int.Parse(en.Value) + 1 - start;
                        switch (type)
                        {
                            case "Virtual":
                                bank = new VirtualBank(direction, isDigital, start, end);
                                break;
                            default:
                            // The default label shares this case, so an empty kind from the
                            // catch-all, or a kind captured in a different letter case, becomes an
                            // UnknownBank.
                            case "Unknown":
                                bank = new UnknownBank(direction, isDigital, start, end);
                                break;
                            case "Reserved":
                                bank = new ReservedBank(direction, isDigital, start, end);
                                break;
                            // These three kinds take the bank's direction from the entry text,
                            // whatever the section is. The bank still goes into the current
                            // section's list.
                            case "Built-in Inputs":
                                bank = new IOSPACE.BuiltInBank(Direction.Input, isDigital, start, end);
                                break;
                            case "Built-in Outputs":
                                bank = new IOSPACE.BuiltInBank(Direction.Output, isDigital, start, end);
                                break;
                            case "Built-in Bi-Directional IO":
                                bank = new IOSPACE.BuiltInBank(Direction.BiDirectional, isDigital, start, end);
                                break;
                            case "Built-in":
                                bank = new IOSPACE.BuiltInBank(direction, isDigital, start, end);
                                break;
                            case "Module":
                                int slot = int.Parse(groups["slot"].Value);
                                bank = new IOSPACE.ModuleBank(direction, isDigital, start, end, slot);
                                break;
                            case "CAN":
                                int p_number = int.Parse(groups["p"].Value);
                                int addr = int.Parse(groups["a"].Value);
                                bank = new IOSPACE.CANIOBank(direction, isDigital, start, end, p_number, addr, groups["f"].Value);
                                break;
                            case "CANopen":
                                bank = new IOSPACE.CANopenBank(direction, isDigital, start, end);
                                break;
                            case "RTEX":
                                int axis = int.Parse(groups["a"].Value);
                                bank = new IOSPACE.RTEXBank(direction, isDigital, start, end, axis);
                                break;
                            case "ECAT":
                                int ec_slot = int.Parse(groups["slot"].Value);
                                int ec_addr = int.Parse(groups["a"].Value);
                                // The Output, Input and Bi-Directional module types fix the bank's
                                // direction, as the built-in kinds do, while the other types use
                                // the section's direction. Any t1 text not listed here becomes the
                                // Unknown module type.
                                switch(groups["t1"].Value)
                                {
                                    case "Bus Coupler":
                                        bank = new IOSPACE.EtherCATBank(direction, isDigital, start, end, EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Bus_Coupler, ec_slot, ec_addr);
                                        break;
                                    case "Servo":
                                        bank = new IOSPACE.EtherCATBank(direction, isDigital, start, end, EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Servo, ec_slot, ec_addr);
                                        break;
                                    case "Inverter":
                                        bank = new IOSPACE.EtherCATBank(direction, isDigital, start, end, EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Inverter, ec_slot, ec_addr);
                                        break;
                                    case "Output Module":
                                        bank = new IOSPACE.EtherCATBank(IOSPACE.Direction.Output, isDigital, start, end, EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Output, ec_slot, ec_addr);
                                        break;
                                    case "Bi-Directional IO":
                                        bank = new IOSPACE.EtherCATBank(IOSPACE.Direction.BiDirectional, isDigital, start, end, EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Input_Output, ec_slot, ec_addr);
                                        break;
                                    case "Input Module":
                                        bank = new IOSPACE.EtherCATBank(IOSPACE.Direction.Input, isDigital, start, end, EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Input, ec_slot, ec_addr);
                                        break;
                                    case "Slice IO":
                                        bank = new IOSPACE.EtherCATBank(direction, isDigital, start, end, EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Slice, ec_slot, ec_addr);
                                        break;
                                    default:
                                    case "Unknown type":
                                        bank = new IOSPACE.EtherCATBank(direction, isDigital, start, end, EtherCAT_Module_Type.IOMAP_EtherCAT_Module_Unknown, ec_slot, ec_addr);
                                        break;
                                }
                                break;
                            // Every bus spelling the pattern allows lands here when written in
                            // this exact case, and the t1 text is kept as a free-form module type.
                            case "TE-Bus":
                            case "MS-Bus":
                            case "SliceLink":
                            case "TEBus":
                            case "MSBus":
                                int msb_slot = int.Parse(groups["slot"].Value);
                                int msb_addr = int.Parse(groups["a"].Value);
                                string msb_t = groups["t1"].Value;
                                bank = new IOSPACE.MSBusBank(direction, isDigital, start, end, msb_t, msb_addr, msb_slot);
                                break;
                        }
                        if (bank != null)
                        {
                            // The list is chosen by the section's direction, not the bank's own,
                            // so a built-in output entry under an input header still lands among
                            // the inputs.
                            if (isDigital)
                            {
                                if (direction == Direction.Input)
                                    diginBanks.Add(bank);
                                else digoutBanks.Add(bank);
                            }
                            else
                            {
                                Group bitGroup = groups["ab"];
                                Group polarGroup = groups["ap"];
                                // Example: "[12-bit, bipolar, 10V]" gives 12 bits, bipolar and
                                // 10.0 volts. Without the volts part, voltage stays 0.
                                if(bitGroup.Success && polarGroup.Success)
                                {
                                    int bits = int.Parse(bitGroup.Value);
                                    // The comparison ignores case because IgnoreCase lets the
                                    // pattern capture any casing of the polarity.
                                    bool isBipolar = "bipolar".Equals(polarGroup.Value, StringComparison.InvariantCultureIgnoreCase);
                                    double voltage = 0;
                                    Group voltageGroup = groups["av"];
                                    if (voltageGroup.Success)
                                        voltage = int.Parse(voltageGroup.Value);
                                    AnalogueInfo info = new AnalogueInfo(bits, isBipolar, voltage);
                                    bank.analogueInfo = info;
                                }
                                if (direction == Direction.Input)
                                    analoginBanks.Add(bank);
                                else analogoutBanks.Add(bank);
                            }
                        }
                    }
                }
            }

            // A map is built when either of its sections appeared; Populate and Segment both
            // accept a null list for the other side.
            if (diginBanks != null || digoutBanks != null)
            {
                digitalIOMap = new IOSPACE_MAP();
                digitalIOMap.Populate(diginBanks, digoutBanks);
            }
            if (analoginBanks != null || analogoutBanks != null)
            {
                analogueIOMap = new IOSPACE_MAP();
                analogueIOMap.Populate(analoginBanks, analogoutBanks);
            }

            return true;
        }

        /// <summary>
        /// Execute the IOMAP command.
        /// </summary>
        /// <param name="context">CommunicationContext</param>
        public static bool Execute(CommandQueue commandQueue, int mapType, out IOSPACE_MAP digitalIOMap, out IOSPACE_MAP analogueIOMap, ICommunicationsContext context)
        {
            digitalIOMap = null;
            analogueIOMap = null;
            string result;
            // Sends IOMAP with the map type as its only argument. If the send fails, both maps
            // stay null and false is returned without parsing.
            if (!Command.Execute(commandQueue, "IOMAP(" + mapType.ToString() + ")", out result, context))
                return false;
            return Parse(result, out digitalIOMap, out analogueIOMap);
        }

        public static bool Execute(CommandQueue commandQueue, out IOSPACE_MAP digitalIOMap, out IOSPACE_MAP analogueIOMap, ICommunicationsContext context)
        {
            digitalIOMap = null;
            analogueIOMap = null;
            string result;
            // Same as the overload above, but sends IOMAP with no argument.
            if (!Command.Execute(commandQueue, "IOMAP", out result, context))
                return false;
            return Parse(result, out digitalIOMap, out analogueIOMap);
        }

    }
}
