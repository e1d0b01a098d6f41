// Stands in for the motion controller (a device): an error the command line reports as "%[COMMAND n] text".
using System;

namespace MC400SimulatorLib
{
    internal sealed class ControllerError : Exception
    {
        public readonly int Code;

        public ControllerError(int code, string text) : base(text)
        {
            Code = code;
        }

        public static ControllerError NotRecognised() { return new ControllerError(1, "Command not recognised"); }
        public static ControllerError OperandExpected() { return new ControllerError(4, "Operand expected"); }
        public static ControllerError AssignmentExpected() { return new ControllerError(5, "Assignment expected"); }
        public static ControllerError QuotesExpected() { return new ControllerError(6, "Quotes expected"); }
        public static ControllerError DivideByZero() { return new ControllerError(9, "Divide by zero"); }
        public static ControllerError ExtraCharacters() { return new ControllerError(10, "Extra characters at end of line"); }
        public static ControllerError ClosingBracketExpected() { return new ControllerError(16, "Closing bracket expected"); }
        public static ControllerError OutOfRange() { return new ControllerError(19, "Parameter out of range"); }
        public static ControllerError ReadOnly() { return new ControllerError(21, "Value is read only"); }
        public static ControllerError ProgramNotFound() { return new ControllerError(27, "Program not found"); }
        public static ControllerError NoProgramSelected() { return new ControllerError(33, "No program selected"); }
        public static ControllerError TableIndexRange() { return new ControllerError(65, "TABLE index range"); }
        public static ControllerError InvalidLineNumber() { return new ControllerError(67, "Invalid line number"); }
        public static ControllerError InvalidProgramName() { return new ControllerError(92, "Invalid program name"); }
        public static ControllerError FileNotFound() { return new ControllerError(129, "File not found"); }
        public static ControllerError InvalidMix() { return new ControllerError(148, "Invalid mix of data types"); }
    }
}
