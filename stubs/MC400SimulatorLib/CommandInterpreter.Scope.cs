// Stands in for the motion controller (a device): SCOPE(ON, period, first, last, parameters...) arms its scope
// (ScopeCapture.cs) to capture the parameters - each a system variable (with its modifier), VR(n), TABLE[n] or
// READ_OP(n) - into TABLE first..last, a sample every "period" servo periods; TRIGGER starts the capture and
// SCOPE(OFF) stops it.
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MC400SimulatorLib
{
    internal sealed partial class CommandInterpreter
    {
        private static readonly Regex scopeParameter = new Regex(@"^[A-Z_]\w*\s*(\(\s*\d+\s*\)|\[\s*\d+\s*\])?(\s*[A-Z]+\s*\(\s*\d+\s*\))?$", RegexOptions.IgnoreCase);

        private ScopeCapture capture;

        private ScopeCapture Capture => capture ?? (capture = new ScopeCapture(memory));

        private void Scope(Scanner s, bool parseOnly)
        {
            var args = RawArguments(s);
            string mode = args[0].ToUpperInvariant();
            if (mode == "OFF" && args.Count == 1)
            {
                if (!parseOnly)
                    Capture.Off();
                return;
            }
            if (mode != "ON" || args.Count < 5)
                throw ControllerError.OutOfRange();
            int period = IntegerArgument(args[1]);
            int first = Scanner.TableIndex(IntegerArgument(args[2])), last = Scanner.TableIndex(IntegerArgument(args[3]));
            var parameters = args.Skip(4).Select(ScopeParameter).ToArray();
            if (period < 1 || last - first + 1 < parameters.Length)
                throw ControllerError.OutOfRange();
            if (!parseOnly)
                Capture.Arm(period, first, last, parameters);
        }

        // the parameter's value now, read as the command line reads it (TABLE[n] as TABLE(n)); one the controller does
        // not know fails here
        private Func<double> ScopeParameter(string text)
        {
            if (!scopeParameter.IsMatch(text))
                throw ControllerError.OutOfRange();
            string expression = text.Replace('[', '(').Replace(']', ')');
            Func<double> value = () =>
            {
                var s = new Scanner(expression, memory);
                object v = s.Expression();
                s.ExpectEnd();
                return Scanner.ToNumber(v);
            };
            value();
            return value;
        }

        private void Trigger(Scanner s, bool parseOnly)
        {
            s.ExpectEnd();
            if (!parseOnly)
                Capture.Trigger();
        }
    }
}
