// Stand-in for the block registry of the IEC engine (the DBReg entry points of its native
// project database), which this build cannot have: the function blocks and functions that every
// project may call, their pins and comments, the registered data types and the binding profiles.
// It holds the blocks of the IEC 61131-3 standard library, "&" (AND, the ladder's Block item) and
// the binding profiles of the variable-binding model; the identifiers, categories and library
// symbol are this build's own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    public static class DBReg
    {
        /// <summary>
        /// Category bits of a block: a function, or a function block that needs an instance.
        /// </summary>
        public const uint CATEGORY_FUNCTION = 1;
        public const uint CATEGORY_FUNCTIONBLOCK = 4;

        /// <summary>
        /// Object kinds of GetComment: 1 a block, 4 a type.
        /// </summary>
        private const uint OBJECT_BLOCK = 1;
        private const uint OBJECT_TYPE = 4;

        private const string StandardLibrary = "STDLIB";

        private sealed class Pin
        {
            public string Name;
            public string Type;
        }

        private sealed class Block
        {
            public uint Id;
            public string Name;
            public uint Category;
            public string Comment;
            public Pin[] Inputs;
            public Pin[] Outputs;
        }

        private static Pin[] Pins(params string[] nameAndType)
        {
            List<Pin> pins = new List<Pin>();
            for (int i = 0; i + 1 < nameAndType.Length; i += 2)
                pins.Add(new Pin { Name = nameAndType[i], Type = nameAndType[i + 1] });
            return pins.ToArray();
        }

        private static readonly Block[] s_blocks =
        {
            new Block { Id = 1, Name = "TON", Category = CATEGORY_FUNCTIONBLOCK, Comment = "On-delay timer", Inputs = Pins("IN", "BOOL", "PT", "TIME"), Outputs = Pins("Q", "BOOL", "ET", "TIME") },
            new Block { Id = 2, Name = "TOF", Category = CATEGORY_FUNCTIONBLOCK, Comment = "Off-delay timer", Inputs = Pins("IN", "BOOL", "PT", "TIME"), Outputs = Pins("Q", "BOOL", "ET", "TIME") },
            new Block { Id = 3, Name = "TP", Category = CATEGORY_FUNCTIONBLOCK, Comment = "Pulse timer", Inputs = Pins("IN", "BOOL", "PT", "TIME"), Outputs = Pins("Q", "BOOL", "ET", "TIME") },
            new Block { Id = 4, Name = "CTU", Category = CATEGORY_FUNCTIONBLOCK, Comment = "Up counter", Inputs = Pins("CU", "BOOL", "RESET", "BOOL", "PV", "INT"), Outputs = Pins("Q", "BOOL", "CV", "INT") },
            new Block { Id = 5, Name = "CTD", Category = CATEGORY_FUNCTIONBLOCK, Comment = "Down counter", Inputs = Pins("CD", "BOOL", "LOAD", "BOOL", "PV", "INT"), Outputs = Pins("Q", "BOOL", "CV", "INT") },
            new Block { Id = 6, Name = "CTUD", Category = CATEGORY_FUNCTIONBLOCK, Comment = "Up-down counter", Inputs = Pins("CU", "BOOL", "CD", "BOOL", "RESET", "BOOL", "LOAD", "BOOL", "PV", "INT"), Outputs = Pins("QU", "BOOL", "QD", "BOOL", "CV", "INT") },
            new Block { Id = 7, Name = "R_TRIG", Category = CATEGORY_FUNCTIONBLOCK, Comment = "Rising edge detection", Inputs = Pins("CLK", "BOOL"), Outputs = Pins("Q", "BOOL") },
            new Block { Id = 8, Name = "F_TRIG", Category = CATEGORY_FUNCTIONBLOCK, Comment = "Falling edge detection", Inputs = Pins("CLK", "BOOL"), Outputs = Pins("Q", "BOOL") },
            new Block { Id = 9, Name = "SR", Category = CATEGORY_FUNCTIONBLOCK, Comment = "Set dominant bistable", Inputs = Pins("SET1", "BOOL", "RESET", "BOOL"), Outputs = Pins("Q1", "BOOL") },
            new Block { Id = 10, Name = "RS", Category = CATEGORY_FUNCTIONBLOCK, Comment = "Reset dominant bistable", Inputs = Pins("SET", "BOOL", "RESET1", "BOOL"), Outputs = Pins("Q1", "BOOL") },
            new Block { Id = 11, Name = "ABS", Category = CATEGORY_FUNCTION, Comment = "Absolute value", Inputs = Pins("IN", "ANY_NUM"), Outputs = Pins("Q", "ANY_NUM") },
            new Block { Id = 12, Name = "SQRT", Category = CATEGORY_FUNCTION, Comment = "Square root", Inputs = Pins("IN", "REAL"), Outputs = Pins("Q", "REAL") },
            new Block { Id = 13, Name = "MIN", Category = CATEGORY_FUNCTION, Comment = "Minimum", Inputs = Pins("IN1", "ANY", "IN2", "ANY"), Outputs = Pins("Q", "ANY") },
            new Block { Id = 14, Name = "MAX", Category = CATEGORY_FUNCTION, Comment = "Maximum", Inputs = Pins("IN1", "ANY", "IN2", "ANY"), Outputs = Pins("Q", "ANY") },
            new Block { Id = 15, Name = "LIMIT", Category = CATEGORY_FUNCTION, Comment = "Limit to a range", Inputs = Pins("MN", "ANY", "IN", "ANY", "MX", "ANY"), Outputs = Pins("Q", "ANY") },
            new Block { Id = 16, Name = "SEL", Category = CATEGORY_FUNCTION, Comment = "Binary selection", Inputs = Pins("G", "BOOL", "IN0", "ANY", "IN1", "ANY"), Outputs = Pins("Q", "ANY") },
            new Block { Id = 17, Name = "&", Category = CATEGORY_FUNCTION, Comment = "Boolean AND", Inputs = Pins("IN1", "BOOL", "IN2", "BOOL"), Outputs = Pins("Q", "BOOL") },
        };

        /// <summary>
        /// Binding profiles, by the names the binding kinds store.
        /// </summary>
        private static readonly string[] s_profiles =
        {
            "DigitalInput", "DigitalOutput", "AnalogInput", "AnalogOutput", "DigitalOutputReadout",
            "VR", "VR_Auto", "VR_BIT", "TABLE", "TABLE_Auto", "TABLE_BIT", "GLOBAL",
        };

        private static Block Find(uint id)
        {
            return s_blocks.FirstOrDefault(b => b.Id == id);
        }

        private static Block Find(string name)
        {
            return s_blocks.FirstOrDefault(b => string.Compare(b.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Locks the shared string buffer (the same buffer as the project database's).
        /// </summary>
        public static IDisposable LockStringValueBuffer()
        {
            return DBSrv.LockStringValueBuffer();
        }

        #region Blocks

        public static uint FindBlock(string name)
        {
            Block b = Find(name);
            return b == null ? 0 : b.Id;
        }

        /// <summary>
        /// Number of blocks whose category matches the mask.
        /// </summary>
        public static uint GetNbBlock(uint categoryMask)
        {
            return (uint)s_blocks.Count(b => (b.Category & categoryMask) != 0);
        }

        public static uint GetBlocks(uint categoryMask, uint[] ids)
        {
            uint n = 0;
            foreach (Block b in s_blocks.Where(b => (b.Category & categoryMask) != 0))
            {
                if (ids == null || n >= ids.Length)
                    break;
                ids[n++] = b.Id;
            }
            return n;
        }

        /// <summary>
        /// Name of a block, with its category, the tasks it may run in (all), and its number of
        /// inputs and outputs; IntPtr.Zero for an unknown block.
        /// </summary>
        public static IntPtr GetBlockDesc(uint id, ref uint category, ref uint taskMask, ref uint nbInputs, ref uint nbOutputs)
        {
            Block b = Find(id);
            if (b == null)
                return IntPtr.Zero;
            category = b.Category;
            taskMask = 0xFFFFFFFF;
            nbInputs = (uint)b.Inputs.Length;
            nbOutputs = (uint)b.Outputs.Length;
            return DBSrv.ToBuffer(b.Name);
        }

        /// <summary>
        /// Symbol of the library the block comes from.
        /// </summary>
        public static IntPtr GetBlockLibName(uint id)
        {
            return Find(id) == null ? IntPtr.Zero : DBSrv.ToBuffer(StandardLibrary);
        }

        /// <summary>
        /// Title of a library given its symbol; null for an unknown library.
        /// </summary>
        public static IntPtr GetLibraryTitle(string symbol)
        {
            return string.Compare(symbol, StandardLibrary, StringComparison.OrdinalIgnoreCase) == 0 ? DBSrv.ToBuffer("Standard") : IntPtr.Zero;
        }

        public static IntPtr GetBlockInput(uint id, uint index, ref uint type)
        {
            return PinName(Find(id)?.Inputs, index, ref type);
        }

        public static IntPtr GetBlockOutput(uint id, uint index, ref uint type)
        {
            return PinName(Find(id)?.Outputs, index, ref type);
        }

        public static IntPtr GetBlockInputPinTypeName(uint id, uint index)
        {
            Pin[] pins = Find(id)?.Inputs;
            return pins == null || index >= pins.Length ? IntPtr.Zero : DBSrv.ToBuffer(pins[index].Type);
        }

        public static IntPtr GetBlockOutputPinTypeName(uint id, uint index)
        {
            Pin[] pins = Find(id)?.Outputs;
            return pins == null || index >= pins.Length ? IntPtr.Zero : DBSrv.ToBuffer(pins[index].Type);
        }

        private static IntPtr PinName(Pin[] pins, uint index, ref uint type)
        {
            if (pins == null || index >= pins.Length)
                return IntPtr.Zero;
            type = FindType(pins[index].Type);
            return DBSrv.ToBuffer(pins[index].Name);
        }

        #endregion

        #region Comments

        private static string CommentOf(uint kind, uint objectType, string name)
        {
            if (objectType != OBJECT_BLOCK || kind != 1)
                return string.Empty;
            return Find(name)?.Comment ?? string.Empty;
        }

        /// <summary>
        /// Length of a comment (kind 1 short, 2 long) of a block (object type 1) or a type (4).
        /// </summary>
        public static uint GetCommentLength(uint kind, uint objectType, string name)
        {
            return (uint)CommentOf(kind, objectType, name).Length;
        }

        /// <summary>
        /// Writes the comment into the buffer, cut to size characters with the terminator.
        /// </summary>
        public static uint GetComment(uint kind, uint objectType, string name, StringBuilder text, uint size)
        {
            string comment = CommentOf(kind, objectType, name);
            if (text == null || size == 0)
                return 0;
            text.Clear();
            text.Append(comment.Length < size ? comment : comment.Substring(0, (int)size - 1));
            return (uint)text.Length;
        }

        #endregion

        #region Types and profiles

        /// <summary>
        /// Registered (read-only) data types: the function blocks of the registry, each a type whose
        /// members are its pins.
        /// </summary>
        private static IEnumerable<Block> Types()
        {
            return s_blocks.Where(b => b.Category == CATEGORY_FUNCTIONBLOCK);
        }

        private static Block FindRegType(uint id)
        {
            return Types().FirstOrDefault(b => b.Id == id);
        }

        /// <summary>
        /// A type name filter: "*" any name, else the name itself (case-insensitive).
        /// </summary>
        private static IEnumerable<Block> Types(string filter)
        {
            return Types().Where(b => filter == "*" || string.Compare(b.Name, filter, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public static uint FindType(string name)
        {
            Block b = Types(name ?? string.Empty).FirstOrDefault();
            return b == null ? 0 : b.Id;
        }

        public static uint GetNbType(string filter)
        {
            return (uint)Types(filter).Count();
        }

        public static uint GetTypes(string filter, uint[] ids)
        {
            uint n = 0;
            foreach (Block b in Types(filter))
            {
                if (ids == null || n >= ids.Length)
                    break;
                ids[n++] = b.Id;
            }
            return n;
        }

        public static IntPtr GetTypeName(uint id)
        {
            Block b = FindRegType(id);
            return b == null ? IntPtr.Zero : DBSrv.ToBuffer(b.Name);
        }

        /// <summary>
        /// The declaration of a type: "STRUCT name : type; ... END_STRUCT" with its pins, inputs first.
        /// </summary>
        public static IntPtr GetTypeText(uint id)
        {
            Block b = FindRegType(id);
            if (b == null)
                return IntPtr.Zero;
            StringBuilder text = new StringBuilder("STRUCT\r\n");
            foreach (Pin pin in b.Inputs.Concat(b.Outputs))
                text.Append("    ").Append(pin.Name).Append(" : ").Append(pin.Type).Append(";\r\n");
            return DBSrv.ToBuffer(text.Append("END_STRUCT").ToString());
        }

        public static IntPtr GetTypeLibName(uint id)
        {
            return FindRegType(id) == null ? IntPtr.Zero : DBSrv.ToBuffer(StandardLibrary);
        }

        /// <summary>
        /// ID of a binding profile (1 and up), zero for an unknown name.
        /// </summary>
        public static uint FindProfile(string name)
        {
            for (int i = 0; i < s_profiles.Length; i++)
            {
                if (string.Compare(s_profiles[i], name, StringComparison.OrdinalIgnoreCase) == 0)
                    return (uint)i + 1;
            }
            return 0;
        }

        #endregion
    }
}
