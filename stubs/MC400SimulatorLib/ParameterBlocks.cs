// Stands in for the motion controller (a device): its parameter blocks (PRMBLK, CommandInterpreter.ParamBlocks.cs),
// numbered lists of items of one type whose values are read together, with what was last printed of each block per
// axis, so that only the values that changed since can be printed. How many blocks it keeps and how many items a
// block holds are this build's own.
using System;
using System.Collections.Generic;

namespace MC400SimulatorLib
{
    // an item of a block: its name as defined, its value for an axis (-1: none given) and how a value is set
    internal sealed class ParameterItem
    {
        public readonly string Name;
        public readonly Func<int, object> Get;
        public readonly Action<int, object> Set;

        public ParameterItem(string name, Func<int, object> get, Action<int, object> set)
        {
            Name = name;
            Get = get;
            Set = set;
        }
    }

    internal sealed class ParameterBlock
    {
        public readonly int Type;           // PRMBLK's block type: 0 axis, 1 system, 2 VR, 3 TABLE, 4 program, 6 axis
        public readonly string Program;     // a program's variables (type 4): the program and the process given
        public readonly int Process;
        public readonly List<ParameterItem> Items = new List<ParameterItem>();
        public readonly Dictionary<int, string[]> Printed = new Dictionary<int, string[]>();   // per axis, -1: none

        public ParameterBlock(int type, string program, int process)
        {
            Type = type;
            Program = program;
            Process = process;
        }
    }

    internal sealed class ParameterBlocks
    {
        public const int MaxBlocks = 32;        // this build's own
        public const int MaxItems = 64;         // this build's own

        public readonly ParameterBlock[] Blocks = new ParameterBlock[MaxBlocks];

        // PRMBLK(5): how many blocks the controller keeps; PRMBLK(6): how many items a block holds
        public static double Limit(int function)
        {
            if (function == 5)
                return MaxBlocks;
            if (function == 6)
                return MaxItems;
            throw ControllerError.OutOfRange();
        }
    }
}
