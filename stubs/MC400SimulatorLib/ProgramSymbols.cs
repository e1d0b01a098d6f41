// Stands in for the motion controller (a device): what its stored programs declare, as far as it knows it from their
// lines - variables ("DIM name AS type"), globals and constants ("GLOBAL "name", value", "CONSTANT "name", value")
// and functions ("FUNCTION name(arguments) [AS type]") - and the LOOKUP function over them. The variables of all
// programs, in directory order and then in the order declared, are the controller's symbol table: a variable's
// offset is its place there. A program's variables hold one set of values (the HMI port's VS sets them; 0, FALSE or
// "" until set), whichever process reads them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace MC400SimulatorLib
{
    internal static class ProgramSymbols
    {
        internal sealed class Declaration
        {
            public ControllerProgram Program;
            public int Line;
            public Match Match;
        }

        private static readonly Regex dim = new Regex(@"^\s*DIM\s+(\w+)\s+AS\s+(\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex global = new Regex(@"^\s*(GLOBAL|CONSTANT)\s+""([^""]*)""\s*,\s*(.*?)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex function = new Regex(@"^\s*FUNCTION\s+(\w+)\s*\(([^)]*)\)\s*(?:AS\s+(\w+))?", RegexOptions.IgnoreCase);

        // the lines of the stored programs that a declaration matches, in directory order
        private static List<Declaration> Declarations(ControllerMemory memory, Regex declaration)
        {
            var found = new List<Declaration>();
            foreach (var program in memory.Programs)
            {
                var lines = program.IsText ? (IList<string>)program.Lines : Regex.Split(Crc16.Encoding.GetString(program.Data), "\r\n|\r|\n");
                for (int i = 0; i < lines.Count; i++)
                {
                    var m = declaration.Match(lines[i]);
                    if (m.Success)
                        found.Add(new Declaration { Program = program, Line = i, Match = m });
                }
            }
            return found;
        }

        public static List<Declaration> Variables(ControllerMemory memory)
        {
            return Declarations(memory, dim);
        }

        // GLOBAL and CONSTANT declarations: group 1 the kind, 2 the name, 3 the value as written
        public static List<Declaration> Globals(ControllerMemory memory)
        {
            return Declarations(memory, global);
        }

        // group 1 the name, 2 the arguments, 3 the return type (none when empty)
        public static List<Declaration> Functions(ControllerMemory memory)
        {
            return Declarations(memory, function);
        }

        public static string Name(Declaration variable)
        {
            return variable.Match.Groups[1].Value;
        }

        // the symbol type LOOKUP reports for a declared type
        private static int SymbolType(Declaration variable)
        {
            switch (variable.Match.Groups[2].Value.ToUpperInvariant())
            {
                case "STRING": return 1;
                case "INTEGER": return 6;
                case "BOOLEAN": return 8;
                default: return 0;
            }
        }

        // LOOKUP("program", "variable") is the variable's offset and type, as offset + type / 10;
        // LOOKUP(3, offset) PROC(p) is the number at that offset, as "0" and then the number.
        public static object Lookup(Scanner s, ControllerMemory memory)
        {
            s.Expect('(');
            object first = s.Expression();
            s.Expect(',');
            object second = s.Expression();
            s.Expect(')');
            var variables = Variables(memory);
            if (first is string)
            {
                var program = memory.FindProgram((string)first);
                if (program == null)
                    throw ControllerError.ProgramNotFound();
                string name = second as string;
                if (name == null)
                    throw ControllerError.InvalidMix();
                int offset = variables.FindIndex(v => v.Program == program && string.Equals(Name(v), name, StringComparison.OrdinalIgnoreCase));
                if (offset < 0)
                    throw new ControllerError(64, "Variable not found");
                return offset + SymbolType(variables[offset]) / 10.0;
            }
            int index = Scanner.ToInteger(second);
            if (Scanner.ToInteger(first) != 3 || index < 0 || index >= variables.Count)
                throw ControllerError.OutOfRange();
            if (s.AcceptWord("PROC") && (uint)s.ReadIndex() >= ControllerMemory.ProcessCount)
                throw ControllerError.OutOfRange();
            var variable = variables[index];
            int type = SymbolType(variable);
            if (type == 1)
                throw ControllerError.InvalidMix();
            object value;
            double number = 0;
            if (variable.Program.Variables.TryGetValue(Name(variable), out value))
                number = value is bool ? ((bool)value ? -1 : 0) : Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return "0" + number.ToString(type == 0 ? "F4" : "F0", CultureInfo.InvariantCulture);
        }
    }
}
