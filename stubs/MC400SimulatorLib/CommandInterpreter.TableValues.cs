// Stands in for the motion controller (a device): TABLEVALUES(first, last[, format]) prints the TABLE entries
// first..last as it holds them, comma separated, in the form the scope tool reads back (format 0 or 1; the
// stand-in writes no run-length groups).
using System.Globalization;
using System.Text;

namespace MC400SimulatorLib
{
    internal sealed partial class CommandInterpreter
    {
        private void TableValues(Scanner s, StringBuilder output, bool parseOnly)
        {
            var arguments = Arguments(s);
            s.ExpectEnd();
            if (arguments.Count < 2 || arguments.Count > 3 || (arguments.Count == 3 && arguments[2] != 0 && arguments[2] != 1))
                throw ControllerError.OutOfRange();
            int first = Scanner.TableIndex((int)arguments[0]), last = Scanner.TableIndex((int)arguments[1]);
            if (last < first)
                throw ControllerError.OutOfRange();
            if (parseOnly)
                return;
            for (int i = first; i <= last; i++)
            {
                if (i > first)
                    output.Append(',');
                output.Append(memory.GetTable(i).ToString("R", CultureInfo.InvariantCulture));
            }
            output.Append("\r\n");
        }
    }
}
