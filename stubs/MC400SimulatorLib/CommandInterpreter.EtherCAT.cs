// Stands in for the motion controller (a device): "?ETHERCAT($function, ...)" runs one of the EtherCAT master's
// functions (EtherCATMaster) and prints its reply.
using System.Collections.Generic;
using System.Text;

namespace MC400SimulatorLib
{
    internal sealed partial class CommandInterpreter
    {
        private bool EtherCATFunction(Scanner s, StringBuilder output, bool parseOnly)
        {
            int save = s.Position;
            if (s.PeekWord(true) != "ETHERCAT" || s.Peek() != '(')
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
    }
}
