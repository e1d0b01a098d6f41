// Stands in for the motion controller (a device): the motion commands MOVE, MOVETEST and HALT. Moves are not run
// over time: an axis holds the loaded move's type in MTYPE (and a MOVE its end in DPOS) until HALT or MOVETEST(0)
// cancels it.
using System.Collections.Generic;

namespace MC400SimulatorLib
{
    internal sealed partial class CommandInterpreter
    {
        private const double MtypeIdle = 0;
        private const double MtypeMove = 1;
        private const double MtypeMoveTest = 50;   // the type the test move reports

        // MOVE(distance) [AXIS(n)]: the axis' demand position moves on by the distance.
        private void Move(Scanner s, bool parseOnly)
        {
            var arguments = Arguments(s);
            if (arguments.Count != 1)
                throw ControllerError.OutOfRange();
            int axis = AxisModifier(s);
            if (parseOnly)
                return;
            var dpos = memory.FindSystemVariable("DPOS");
            memory.SetSystemVariable(dpos, axis, Scanner.ToNumber(memory.GetSystemVariable(dpos, axis)) + arguments[0]);
            SetMtype(axis, MtypeMove);
        }

        // MOVETEST(1, d0, t0, s0, w0, d1, t1, s1, w1) [AXIS(n)] starts the test move, MOVETEST(0) [AXIS(n)] stops it.
        private void MoveTest(Scanner s, bool parseOnly)
        {
            var arguments = Arguments(s);
            bool start = arguments.Count == 9 && arguments[0] == 1;
            if (!start && !(arguments.Count == 1 && arguments[0] == 0))
                throw ControllerError.OutOfRange();
            int axis = AxisModifier(s);
            if (!parseOnly)
                SetMtype(axis, start ? MtypeMoveTest : MtypeIdle);
        }

        // HALT cancels the moves of every axis and stops every process.
        private void Halt(Scanner s, bool parseOnly)
        {
            s.ExpectEnd();
            if (parseOnly)
                return;
            for (int axis = 0; axis < ControllerMemory.AxisCount; axis++)
                SetMtype(axis, MtypeIdle);
            End(State.Processes.Values);
        }

        private void SetMtype(int axis, double mtype)
        {
            memory.SetSystemVariable(memory.FindSystemVariable("MTYPE"), axis, mtype);
        }

        private static List<double> Arguments(Scanner s)
        {
            var arguments = new List<double>();
            s.Expect('(');
            do
                arguments.Add(Scanner.ToNumber(s.Expression()));
            while (s.Accept(','));
            s.Expect(')');
            return arguments;
        }

        // An optional AXIS(n) modifier ends the command; without it the command is for axis 0.
        private static int AxisModifier(Scanner s)
        {
            int axis = 0;
            if (s.AcceptWord("AXIS"))
                axis = s.ReadIndex();
            s.ExpectEnd();
            if (axis < 0 || axis >= ControllerMemory.AxisCount)
                throw ControllerError.OutOfRange();
            return axis;
        }
    }
}
