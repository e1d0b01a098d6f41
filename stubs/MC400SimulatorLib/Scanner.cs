// Stands in for the motion controller (a device): reads the words, numbers, strings and expressions of one
// command-line statement, with VR, TABLE, the system variables, the analogue channels and LOOKUP (ProgramSymbols) as
// its values.
using System;
using System.Globalization;
using System.Text;

namespace MC400SimulatorLib
{
    internal sealed class Scanner
    {
        private readonly string text;
        private readonly ControllerMemory memory;
        public int Position;

        public Scanner(string text, ControllerMemory memory)
        {
            this.text = text;
            this.memory = memory;
        }

        public bool AtEnd
        {
            get { SkipSpaces(); return Position >= text.Length; }
        }

        public char Peek()
        {
            SkipSpaces();
            return Position < text.Length ? text[Position] : '\0';
        }

        public string Rest => text.Substring(Math.Min(Position, text.Length));

        public void SkipSpaces()
        {
            while (Position < text.Length && (text[Position] == ' ' || text[Position] == '\t'))
                Position++;
        }

        public bool Accept(char c)
        {
            if (Peek() != c)
                return false;
            Position++;
            return true;
        }

        public void Expect(char c)
        {
            if (!Accept(c))
                throw c == ')' ? ControllerError.ClosingBracketExpected() : ControllerError.OperandExpected();
        }

        public void ExpectEnd()
        {
            if (!AtEnd)
                throw ControllerError.ExtraCharacters();
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '$';
        }

        // The next word in upper case, or null; the position only moves when consume is set.
        public string PeekWord(bool consume = false)
        {
            SkipSpaces();
            int start = Position;
            if (start >= text.Length || !(char.IsLetter(text[start]) || text[start] == '_'))
                return null;
            int end = start;
            while (end < text.Length && IsWordChar(text[end]))
                end++;
            if (consume)
                Position = end;
            return text.Substring(start, end - start).ToUpperInvariant();
        }

        public bool AcceptWord(string word)
        {
            int save = Position;
            if (PeekWord(true) == word)
                return true;
            Position = save;
            return false;
        }

        public string ReadString()
        {
            if (!Accept('"'))
                throw ControllerError.QuotesExpected();
            var sb = new StringBuilder();
            while (true)
            {
                if (Position >= text.Length)
                    throw ControllerError.QuotesExpected();
                char c = text[Position++];
                if (c == '"')
                {
                    // a doubled quote stands for one quote character
                    if (Position < text.Length && text[Position] == '"')
                    {
                        sb.Append('"');
                        Position++;
                        continue;
                    }
                    return sb.ToString();
                }
                sb.Append(c);
            }
        }

        public int ReadInteger()
        {
            return ToInteger(Expression());
        }

        public static int ToInteger(object value)
        {
            double d = ToNumber(value);
            if (double.IsNaN(d) || d > int.MaxValue || d < int.MinValue)
                throw ControllerError.OutOfRange();
            return (int)d;
        }

        public static double ToNumber(object value)
        {
            if (value is double)
                return (double)value;
            if (value is ulong)
                return (ulong)value;
            throw ControllerError.InvalidMix();
        }

        #region expressions

        public object Expression()
        {
            object left = AndExpression();
            while (true)
            {
                if (AcceptWord("OR"))
                    left = Bool(ToNumber(left) != 0 || ToNumber(AndExpression()) != 0);
                else if (AcceptWord("XOR"))
                    left = Bool((ToNumber(left) != 0) ^ (ToNumber(AndExpression()) != 0));
                else
                    return left;
            }
        }

        private static object Bool(bool b)
        {
            return b ? -1.0 : 0.0;
        }

        private object AndExpression()
        {
            object left = Comparison();
            while (AcceptWord("AND"))
            {
                // a false left operand decides: the right one is passed over, not evaluated (the robot's jog-stop
                // line reads a jog line's output only where the line is set)
                if (ToNumber(left) == 0)
                {
                    SkipOperand();
                    left = Bool(false);
                }
                else
                    left = Bool(ToNumber(Comparison()) != 0);
            }
            return left;
        }

        private static readonly string[] operandEnds = { "AND", "OR", "XOR", "THEN" };

        // Passes over an operand up to the word (AND, OR, XOR, THEN) or the ',', ';', '[' or closing bracket that ends
        // it, outside brackets and quotes.
        private void SkipOperand()
        {
            int depth = 0;
            bool inQuotes = false;
            for (; Position < text.Length; Position++)
            {
                char c = text[Position];
                if (c == '"')
                    inQuotes = !inQuotes;
                else if (inQuotes)
                    continue;
                else if (c == '(')
                    depth++;
                else if (depth == 0 && (c == ')' || c == ',' || c == ';' || c == '['))
                    return;
                else if (c == ')')
                    depth--;
                else if (depth == 0 && char.IsLetter(c) && (Position == 0 || !IsWordChar(text[Position - 1])) && Array.IndexOf(operandEnds, PeekWord()) >= 0)
                    return;
            }
        }

        private object Comparison()
        {
            object left = Sum();
            char c = Peek();
            if (c != '=' && c != '<' && c != '>')
                return left;
            Position++;
            string op = c.ToString();
            if (Position < text.Length && (text[Position] == '=' || text[Position] == '>') && c != '=')
                op += text[Position++];
            object right = Sum();
            int cmp;
            if (left is string || right is string)
            {
                if (!(left is string && right is string))
                    throw ControllerError.InvalidMix();
                cmp = string.CompareOrdinal((string)left, (string)right);
            }
            else
                cmp = ToNumber(left).CompareTo(ToNumber(right));
            switch (op)
            {
                case "=": return Bool(cmp == 0);
                case "<>": return Bool(cmp != 0);
                case "<": return Bool(cmp < 0);
                case ">": return Bool(cmp > 0);
                case "<=": return Bool(cmp <= 0);
                default: return Bool(cmp >= 0);
            }
        }

        private object Sum()
        {
            object left = Product();
            while (true)
            {
                if (Accept('+'))
                {
                    object right = Product();
                    if (left is string && right is string)
                        left = (string)left + (string)right;
                    else
                        left = ToNumber(left) + ToNumber(right);
                }
                else if (Accept('-'))
                    left = ToNumber(left) - ToNumber(Product());
                else
                    return left;
            }
        }

        private object Product()
        {
            object left = Unary();
            while (true)
            {
                if (Accept('*'))
                    left = ToNumber(left) * ToNumber(Unary());
                else if (Accept('/'))
                {
                    double divisor = ToNumber(Unary());
                    if (divisor == 0)
                        throw ControllerError.DivideByZero();
                    left = ToNumber(left) / divisor;
                }
                else if (AcceptWord("MOD"))
                {
                    double divisor = ToNumber(Unary());
                    if (divisor == 0)
                        throw ControllerError.DivideByZero();
                    left = (double)((long)ToNumber(left) % (long)divisor);
                }
                else
                    return left;
            }
        }

        private object Unary()
        {
            if (Accept('-'))
                return -ToNumber(Unary());
            if (Accept('+'))
                return ToNumber(Unary());
            if (AcceptWord("NOT"))
                return Bool(ToNumber(Unary()) == 0);
            object value = Primary();
            if (Accept('^'))
                value = Math.Pow(ToNumber(value), ToNumber(Unary()));
            return value;
        }

        private int primaryCount;
        private bool integerVariable;

        // Starts a value that PRINT shows: one that is just an integer system variable prints without decimals.
        public void BeginValue()
        {
            primaryCount = 0;
        }

        public bool IsIntegerVariable => primaryCount == 1 && integerVariable;

        private object Primary()
        {
            primaryCount++;
            integerVariable = false;
            char c = Peek();
            if (c == '(')
            {
                Position++;
                object value = Expression();
                Expect(')');
                return value;
            }
            if (c == '"')
                return ReadString();
            if (char.IsDigit(c) || c == '.')
                return ReadNumber();
            if (c == '$')
            {
                Position++;
                int start = Position;
                while (Position < text.Length && Uri.IsHexDigit(text[Position]))
                    Position++;
                if (start == Position)
                    throw ControllerError.OperandExpected();
                return (double)long.Parse(text.Substring(start, Position - start), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            string word = PeekWord(true);
            if (word == null)
                throw ControllerError.OperandExpected();
            switch (word)
            {
                case "TRUE": return -1.0;
                case "FALSE": return 0.0;
                case "ABS": return Math.Abs(ToNumber(Argument()));
                case "INT": return Math.Floor(ToNumber(Argument()));
                case "SQR": return Math.Sqrt(ToNumber(Argument()));
                case "PRMBLK": return ParameterBlocks.Limit(ReadIndex());
                case "VR":
                    return memory.Vr[VrIndex(ReadIndex())];
                case "TABLE":
                    return memory.GetTable(TableIndex(ReadIndex()));
                case "READ_OP":
                case "IN":      // no built-in inputs: IN reads the digital lines' level as READ_OP does
                    return ReadOutputs();
                case "AIN":
                case "AOUT":
                    return AnalogueChannel(word == "AOUT");
                case "INVERT_IN":
                    // 1 for an inverted input, as READ_OP gives a line's level (the jog-stop line compares the two)
                    return memory.Robot.InvertedInputs.Contains(ReadIndex()) ? 1.0 : 0.0;
                case "LOOKUP":
                    return ProgramSymbols.Lookup(this, memory);
            }
            if (CommandInterpreter.RunStateFunction(this, memory, word, out object function))
                return function;
            var info = memory.FindSystemVariable(word);
            if (info == null)
                throw ControllerError.NotRecognised();
            int count = primaryCount;
            int index = SystemVariableIndex(info);
            // the index is not a value of its own
            primaryCount = count;
            integerVariable = info.Integer;
            return memory.GetSystemVariable(info, index);
        }

        private object Argument()
        {
            Expect('(');
            object value = Expression();
            Expect(')');
            return value;
        }

        // READ_OP(n) is output n as 0 or 1; READ_OP(first, last) the outputs first..last as bits, first the lowest, an
        // exact integer (a ulong, as a double of 15 digits cannot hold 64 lines)
        private object ReadOutputs()
        {
            Expect('(');
            int first = OutputIndex(ReadInteger()), last = Accept(',') ? OutputIndex(ReadInteger()) : first;
            Expect(')');
            if (last < first || last - first >= 64)
                throw ControllerError.OutOfRange();
            ulong bits = 0;
            for (int i = last; i >= first; i--)
                bits = (bits << 1) | (memory.Outputs[i] ? 1UL : 0UL);
            return last > first ? bits : (object)(double)bits;
        }

        // AIN(n) reads analogue input n, AOUT(n) analogue output n (numbered after the inputs, as IOMAP lists them); both
        // print as integers
        private object AnalogueChannel(bool output)
        {
            int count = primaryCount;
            int channel = AnalogueIndex(ReadIndex(), output);
            primaryCount = count;
            integerVariable = true;
            return (double)(output ? memory.AnalogueOutputs[channel - ControllerMemory.AnalogueInputCount] : memory.AnalogueInputs[channel]);
        }

        public static int AnalogueIndex(int channel, bool output)
        {
            int first = output ? ControllerMemory.AnalogueInputCount : 0;
            if (channel < first || channel >= first + (output ? ControllerMemory.AnalogueOutputCount : ControllerMemory.AnalogueInputCount))
                throw ControllerError.OutOfRange();
            return channel;
        }

        public static int OutputIndex(int index)
        {
            if (index < 0 || index >= ControllerMemory.OutputCount)
                throw ControllerError.OutOfRange();
            return index;
        }

        public int ReadIndex()
        {
            return ToInteger(Argument());
        }

        public static int VrIndex(int index)
        {
            if (index < 0 || index >= ControllerMemory.VrCount)
                throw ControllerError.OutOfRange();
            return index;
        }

        public static int TableIndex(int index)
        {
            if (index < 0 || index >= ControllerMemory.TableSize)
                throw ControllerError.TableIndexRange();
            return index;
        }

        // An axis, process or slot value takes its number from "NAME(n)" or a modifier "NAME AXIS(n)"; else 0.
        public int SystemVariableIndex(SystemVariableInfo info)
        {
            int index = 0;
            if (info.Modifier != null && Peek() == '(')
                index = ReadIndex();
            int save = Position;
            string word = PeekWord(true);
            if (word != null && word == info.Modifier && Peek() == '(')
                index = ReadIndex();
            else
                Position = save;
            int first = info.Modifier == "SLOT" ? -1 : 0;
            int limit = info.Modifier == "PROC" ? ControllerMemory.ProcessCount : info.Modifier == "SLOT" ? ControllerMemory.SlotCount - 1 : ControllerMemory.AxisCount;
            if (info.Modifier != null && (index < first || index >= limit))
                throw ControllerError.OutOfRange();
            return index;
        }

        private double ReadNumber()
        {
            SkipSpaces();
            int start = Position;
            while (Position < text.Length && (char.IsDigit(text[Position]) || text[Position] == '.'))
                Position++;
            if (Position < text.Length && (text[Position] == 'e' || text[Position] == 'E'))
            {
                int save = Position++;
                if (Position < text.Length && (text[Position] == '+' || text[Position] == '-'))
                    Position++;
                if (Position < text.Length && char.IsDigit(text[Position]))
                    while (Position < text.Length && char.IsDigit(text[Position]))
                        Position++;
                else
                    Position = save;
            }
            double value;
            if (!double.TryParse(text.Substring(start, Position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw ControllerError.OperandExpected();
            return value;
        }

        #endregion
    }
}
