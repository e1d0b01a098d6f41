// Stands in for the motion controller (a device): "?ETHERCAT($function, ...)" runs one of the EtherCAT master's
// functions (EtherCATMaster) and prints its reply; "NODE_PROFILE(slot, position)" is the drive profile a slave is
// run with (set by an assignment, printed with "?").
using System.Collections.Generic;
using System.Text;

namespace MC400SimulatorLib
{
    internal sealed partial class CommandInterpreter
    {
        private bool EtherCATFunction(Scanner s, StringBuilder output, bool parseOnly)
        {
            int save = s.Position;
            string word = s.PeekWord(true);
            if (word == "NODE_PROFILE")
                return EtherCATValue(s, output, parseOnly);
            if (word != "ETHERCAT" || s.Peek() != '(')
            {
                s.Position = save;
                return false;
            }
            s.Expect('(');
            var args = new List<object> { s.Expression() };
            while (s.Accept(','))
                args.Add(s.Expression());
            s.Expect(')');
            s.ExpectEnd();
            if (!parseOnly)
                memory.EtherCAT.Call(memory, args, output);
            return true;
        }

        // "?NODE_PROFILE(slot, position)", with an optional [decimals] and ';'
        private bool EtherCATValue(Scanner s, StringBuilder output, bool parseOnly)
        {
            int value, slot, position;
            NodeIndex(s, out slot, out position);
            if (!memory.EtherCAT.TryGetProfile(slot, (uint)position, out value))
                throw ControllerError.OutOfRange();
            int decimals = 0;
            if (s.Accept('['))
            {
                decimals = s.ReadInteger();
                s.Expect(']');
            }
            bool newLine = !s.Accept(';');
            s.ExpectEnd();
            if (!parseOnly)
            {
                output.Append(FormatNumber(value, decimals));
                if (newLine)
                    output.Append("\r\n");
            }
            return true;
        }

        // "NODE_PROFILE(slot, position) = profile" (the word read already)
        private void NodeProfile(Scanner s, bool parseOnly)
        {
            int slot, position;
            NodeIndex(s, out slot, out position);
            s.Expect('=');
            int profile = Scanner.ToInteger(s.Expression());
            s.ExpectEnd();
            if (!parseOnly && !memory.EtherCAT.SetProfile(slot, (uint)position, profile))
                throw ControllerError.OutOfRange();
        }

        private static void NodeIndex(Scanner s, out int slot, out int position)
        {
            s.Expect('(');
            slot = Scanner.ToInteger(s.Expression());
            s.Expect(',');
            position = Scanner.ToInteger(s.Expression());
            s.Expect(')');
        }
    }
}
