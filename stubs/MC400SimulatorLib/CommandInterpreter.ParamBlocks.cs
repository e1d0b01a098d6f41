// Stands in for the motion controller (a device): PRMBLK, its parameter blocks (ParameterBlocks.cs).
// PRMBLK(0, block, type, names...) defines a block and PRMBLK(1, ...) appends to it: type 0 (and 6, this build's own)
// names system variables read per axis, 1 system variables, 2 and 3 VR and TABLE entries ("n" or "first..last"), 4
// the variables of a program ("program", process, "name"...) that its DIM lines declare. PRMBLK(3, block[, axes])
// prints the values comma separated, one line per axis asked for (an axis or "first..last"); PRMBLK(4, ...) prints
// "item:value" of those that changed since they were last printed. PRMBLK(7, block) prints "type:names" (nothing for
// a block not defined), PRMBLK(8, block) deletes a block and PRMBLK(9) all of them, PRMBLK(10, block, item[, axis],
// value) sets an item's value. Numbers print as they round-trip, strings quoted, with "&" and two hex digits for a
// control character, '&', ',' and '"'. "?PRMBLK(5)" and "?PRMBLK(6)" print the block and item limits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MC400SimulatorLib
{
    internal sealed partial class CommandInterpreter
    {
        private const int AxisBlock = 0, SystemBlock = 1, VrBlock = 2, TableBlock = 3, ProgramBlock = 4, AxesBlock = 6;

        private readonly ParameterBlocks blocks = new ParameterBlocks();

        private void ParamBlock(Scanner s, StringBuilder output, bool parseOnly)
        {
            var args = RawArguments(s);
            switch (IntegerArgument(args[0]))
            {
                case 0:
                case 1:
                    DefineBlock(args, parseOnly);
                    return;
                case 3:
                case 4:
                    PrintBlock(args, output, parseOnly);
                    return;
                case 7:
                    if (args.Count != 2)
                        throw ControllerError.OutOfRange();
                    var block = blocks.Blocks[BlockNumber(args[1])];
                    if (block != null && !parseOnly)
                        output.Append(block.Type).Append(':').Append(string.Join(",", (block.Type == ProgramBlock
                            ? new[] { block.Program, block.Process.ToString(CultureInfo.InvariantCulture) } : new string[0])
                            .Concat(block.Items.Select(i => i.Name))));
                    return;
                case 8:
                    if (args.Count != 2)
                        throw ControllerError.OutOfRange();
                    int number = BlockNumber(args[1]);
                    if (!parseOnly)
                        blocks.Blocks[number] = null;
                    return;
                case 9:
                    if (args.Count != 1)
                        throw ControllerError.OutOfRange();
                    if (!parseOnly)
                        Array.Clear(blocks.Blocks, 0, blocks.Blocks.Length);
                    return;
                case 10:
                    SetBlockItem(args, parseOnly);
                    return;
                default:
                    throw ControllerError.OutOfRange();
            }
        }

        // PRMBLK(0|1, block, type, ...): 1 appends to a block of the same type (and program), or defines it
        private void DefineBlock(List<string> args, bool parseOnly)
        {
            if (args.Count < 4)
                throw ControllerError.OutOfRange();
            int number = BlockNumber(args[1]);
            int type = IntegerArgument(args[2]);
            int first = 3, process = -1;
            ControllerProgram program = null;
            if (type == ProgramBlock)
            {
                if (args.Count < 6)
                    throw ControllerError.OutOfRange();
                program = FindProgram(StringArgument(args[3]));
                process = IntegerArgument(args[4]);
                first = 5;
            }
            var items = args.Skip(first).SelectMany(name => BlockItems(type, program, name)).ToList();
            var block = IntegerArgument(args[0]) == 1 ? blocks.Blocks[number] : null;
            if (block == null)
                block = new ParameterBlock(type, program?.Name, process);
            else if (block.Type != type || block.Program != program?.Name || block.Process != process)
                throw ControllerError.OutOfRange();
            if (block.Items.Count + items.Count > ParameterBlocks.MaxItems)
                throw ControllerError.OutOfRange();
            if (parseOnly)
                return;
            block.Items.AddRange(items);
            block.Printed.Clear();
            blocks.Blocks[number] = block;
        }

        private IEnumerable<ParameterItem> BlockItems(int type, ControllerProgram program, string name)
        {
            switch (type)
            {
                case AxisBlock:
                case AxesBlock:
                case SystemBlock:
                    var info = memory.FindSystemVariable(name);
                    if (info == null)
                        throw ControllerError.NotRecognised();
                    Func<int, int> index = axis => type == SystemBlock || axis < 0 ? 0 : axis;
                    return new[] { new ParameterItem(name, axis => memory.GetSystemVariable(info, index(axis)), (axis, value) =>
                    {
                        if (info.ReadOnly)
                            throw ControllerError.ReadOnly();
                        memory.SetSystemVariable(info, index(axis), Scanner.ToNumber(value));
                    }) };
                case VrBlock:
                case TableBlock:
                    var ends = name.Split(new[] { ".." }, StringSplitOptions.None);
                    int from = IntegerArgument(ends[0]), to = ends.Length == 2 ? IntegerArgument(ends[1]) : from;
                    if (ends.Length > 2 || to < from)
                        throw ControllerError.OutOfRange();
                    return Enumerable.Range(from, to - from + 1).Select(n => type == VrBlock
                        ? new ParameterItem(Scanner.VrIndex(n).ToString(CultureInfo.InvariantCulture), axis => memory.Vr[n], (axis, value) => memory.Vr[n] = Scanner.ToNumber(value))
                        : new ParameterItem(Scanner.TableIndex(n).ToString(CultureInfo.InvariantCulture), axis => memory.GetTable(n), (axis, value) => memory.SetTable(n, Scanner.ToNumber(value))))
                        .ToList();
                case ProgramBlock:
                    string variable = StringArgument(name);
                    string declared = program.DeclaredType(variable);
                    if (declared == null)
                        throw ControllerError.NotRecognised();
                    bool text = declared == "STRING";
                    return new[] { new ParameterItem(variable, axis =>
                    {
                        object value;
                        return program.Variables.TryGetValue(variable, out value) ? value : text ? (object)string.Empty : 0.0;
                    }, (axis, value) =>
                    {
                        if (text != (value is string))
                            throw ControllerError.InvalidMix();
                        program.Variables[variable] = value;
                    }) };
                default:
                    throw ControllerError.OutOfRange();
            }
        }

        // PRMBLK(3|4, block[, axes]): the values (3) or the changed ones (4), one line per axis asked for
        private void PrintBlock(List<string> args, StringBuilder output, bool parseOnly)
        {
            if (args.Count < 2)
                throw ControllerError.OutOfRange();
            var block = blocks.Blocks[BlockNumber(args[1])];
            if (block == null)
                throw ControllerError.OutOfRange();
            var axes = new List<int>();
            foreach (var ends in args.Skip(2).Select(a => a.Split(new[] { ".." }, StringSplitOptions.None)))
            {
                int from = AxisNumber(ends[0]), to = ends.Length == 2 ? AxisNumber(ends[1]) : from;
                if (ends.Length > 2 || to < from)
                    throw ControllerError.OutOfRange();
                axes.AddRange(Enumerable.Range(from, to - from + 1));
            }
            if (parseOnly)
                return;
            bool all = IntegerArgument(args[0]) == 3;
            var lines = new List<string>();
            foreach (int axis in axes.Count == 0 ? new[] { -1 } : axes.ToArray())
            {
                var values = block.Items.Select(i => BlockValue(i.Get(axis))).ToArray();
                string[] printed;
                block.Printed.TryGetValue(axis, out printed);
                block.Printed[axis] = values;
                lines.Add(string.Join(",", Enumerable.Range(0, values.Length)
                    .Where(i => all || printed == null || printed[i] != values[i])
                    .Select(i => all ? values[i] : i + ":" + values[i])));
            }
            // the lines are parted by a line feed alone, and the last one has none
            output.Append(string.Join("\n", lines));
        }

        // PRMBLK(10, block, item[, axis], value)
        private void SetBlockItem(List<string> args, bool parseOnly)
        {
            if (args.Count != 4 && args.Count != 5)
                throw ControllerError.OutOfRange();
            var block = blocks.Blocks[BlockNumber(args[1])];
            int item = IntegerArgument(args[2]);
            int axis = args.Count == 5 ? AxisNumber(args[3]) : -1;
            if (block == null || item < 0 || item >= block.Items.Count)
                throw ControllerError.OutOfRange();
            var s = new Scanner(args[args.Count - 1], memory);
            object value = s.Expression();
            s.ExpectEnd();
            var text = value as string;
            if (text != null)
                value = Regex.Replace(text, "&([0-9A-Fa-f]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
            if (!parseOnly)
                block.Items[item].Set(axis, value);
        }

        private static string BlockValue(object value)
        {
            var text = value as string;
            if (text == null)
                return Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
            var sb = new StringBuilder("\"");
            foreach (char c in text)
            {
                if (c < ' ' || c == '&' || c == ',' || c == '"')
                    sb.AppendFormat("&{0:x2}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        private int BlockNumber(string text)
        {
            int number = IntegerArgument(text);
            if (number < 0 || number >= ParameterBlocks.MaxBlocks)
                throw ControllerError.OutOfRange();
            return number;
        }

        private int AxisNumber(string text)
        {
            int axis = IntegerArgument(text);
            if (axis < 0 || axis >= ControllerMemory.AxisCount)
                throw ControllerError.OutOfRange();
            return axis;
        }

        private int IntegerArgument(string text)
        {
            var s = new Scanner(text, memory);
            int value = s.ReadInteger();
            s.ExpectEnd();
            return value;
        }

        private string StringArgument(string text)
        {
            var s = new Scanner(text, memory);
            string value = s.ReadString();
            s.ExpectEnd();
            return value;
        }

        // "(a, b, ...)" ending the statement: its arguments as written, parted at the commas outside brackets and quotes
        private static List<string> RawArguments(Scanner s)
        {
            s.Expect('(');
            string rest = s.Rest;
            var args = new List<string>();
            int depth = 0, start = 0;
            bool inQuotes = false;
            for (int i = 0; i < rest.Length; i++)
            {
                char c = rest[i];
                if (c == '"')
                    inQuotes = !inQuotes;
                else if (inQuotes)
                    continue;
                else if (c == '(' || c == '[')
                    depth++;
                else if ((c == ')' || c == ']') && depth > 0)
                    depth--;
                else if (c == ',' || c == ')')
                {
                    args.Add(rest.Substring(start, i - start).Trim());
                    start = i + 1;
                    if (c == ')')
                    {
                        s.Position += start;
                        s.ExpectEnd();
                        return args;
                    }
                }
            }
            throw ControllerError.ClosingBracketExpected();
        }
    }
}
