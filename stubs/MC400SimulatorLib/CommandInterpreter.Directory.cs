// Stands in for the motion controller (a device): the directory's item commands and lists - NEW "name" removes a
// program, RENAME "from" "to" and COPY "from" "to" (the controller's "Program not found" for a name it lacks,
// "Program already exists" for a name it has), LIST_GLOBAL, LOOKUP("program", first, count) and FUNCTION_LIST from
// what the stored programs declare (ProgramSymbols).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MC400SimulatorLib
{
    internal sealed partial class CommandInterpreter
    {
        private void RemoveProgram(string name)
        {
            var program = FindProgram(name);
            memory.RemoveProgram(program);
            if (string.Equals(memory.SelectedProgram, program.Name, StringComparison.OrdinalIgnoreCase))
                memory.SelectedProgram = null;
        }

        // RENAME "from" "to" and COPY "from" "to" answer OK
        private void RenameOrCopy(Scanner s, bool copy, StringBuilder output, bool parseOnly)
        {
            string from = ProgramName(s);
            s.Accept(',');
            string to = ProgramName(s);
            s.ExpectEnd();
            if (parseOnly)
                return;
            var program = FindProgram(from);
            if (memory.FindProgram(to) != null)
                throw new ControllerError(58, "Program already exists");
            if (copy)
                memory.Programs.Add(new ControllerProgram
                {
                    Name = to, Type = program.Type, Storage = program.Storage, Lines = new List<string>(program.Lines),
                    Data = (byte[])program.Data?.Clone(),
                });
            else
            {
                if (string.Equals(memory.SelectedProgram, program.Name, StringComparison.OrdinalIgnoreCase))
                    memory.SelectedProgram = to;
                memory.DirectoryChanged("DELETE", program.Name);
                program.Name = to;
            }
            memory.DirectoryChanged("CREATE", to);
            output.Append("OK");
        }

        // LIST_GLOBAL: a header line, the globals (name and value as declared), then the constants under their own
        // header
        private void ListGlobal(Scanner s, StringBuilder output, bool parseOnly)
        {
            s.ExpectEnd();
            if (parseOnly)
                return;
            var globals = ProgramSymbols.Globals(memory);
            output.Append("Global           Value\r\n");
            foreach (var constant in new[] { false, true })
            {
                if (constant)
                    output.Append("Constant         Value\r\n");
                foreach (var g in globals.Where(g => string.Equals(g.Match.Groups[1].Value, "CONSTANT", StringComparison.OrdinalIgnoreCase) == constant))
                    output.AppendFormat("{0,-16} {1}\r\n", g.Match.Groups[2].Value, g.Match.Groups[3].Value);
            }
        }

        // LOOKUP("program", first, count): the names of the program's variables from the first on, one a line
        private void LookupList(Scanner s, StringBuilder output, bool parseOnly)
        {
            s.Expect('(');
            string name = s.ReadString();
            s.Expect(',');
            int first = s.ReadInteger();
            s.Expect(',');
            int count = s.ReadInteger();
            s.Expect(')');
            s.ExpectEnd();
            var program = FindProgram(name);
            if (first < 0 || count < 0)
                throw ControllerError.OutOfRange();
            if (parseOnly)
                return;
            foreach (var v in ProgramSymbols.Variables(memory).Where(v => v.Program == program).Skip(first).Take(count))
                output.Append(ProgramSymbols.Name(v)).Append("\r\n");
        }

        // FUNCTION_LIST: "program[line]:name(arguments):type" for every function the programs declare (type NONE
        // when it returns nothing)
        private void FunctionList(Scanner s, StringBuilder output, bool parseOnly)
        {
            s.ExpectEnd();
            if (parseOnly)
                return;
            foreach (var f in ProgramSymbols.Functions(memory))
            {
                string type = f.Match.Groups[3].Value;
                output.AppendFormat("{0}[{1}]:{2}({3}):{4}\r\n", f.Program.Name, f.Line, f.Match.Groups[1].Value,
                    f.Match.Groups[2].Value.Trim(), type.Length == 0 ? "NONE" : type.ToUpperInvariant());
            }
        }
    }
}
