/*
 * Defines operator priorities and the operator contract, then evaluates binary operators by
 * pulling values from the left and right providers, checking that each is valid and of the
 * expected type, and writing the outcome into a result holder the operator itself creates. When
 * either side fails, the result is only marked invalid. Comparisons produce a BoolValue from two
 * NumberValues; the bit operator tests one bit of a long.
 */
using System;

namespace Jalvador.MathLib.Expressions
{
    /// <summary>
    /// Numeric levels ascend from 0 to 10, with every Boolean level below every Arithmetic level
    /// (7–10).
    /// </summary>
    public enum OperatorPriority
    {
        BooleanLowest = 0,
        BooleanNormal,
        BooleanHigh,
        BooleanHighest,
        BooleanHighest1,
        BooleanHighest2,
        BooleanHighest3,
        ArithmeticLowest,
        ArithmeticNormal,
        ArithmeticHigh,
        ArithmeticHighest,
    }

    public interface IOperator
    {
        void Evaluate(IValueProvider left, IValueProvider right, IValue result);
        string Type { get; }
        int Priority { get; }
        bool IsLeftAssociative { get; }
        bool IsUnary { get; }

        IValue CreateValueHolder();
    }

    /// <summary>
    /// The operator supplies its own result holder through CreateValueHolder, and Evaluate fills
    /// that holder in place.
    /// </summary>
    public abstract class BinaryOperator<T> : IOperator
        where T : class, IValue, IValueParser, new()
    {
        Func<T, T, T, IValue> _func;

        protected BinaryOperator(Func<T, T, T, IValue> func, OperatorPriority proprity)
        {
            _func = func;
            Priority = (int)proprity;
        }

        public virtual void Evaluate(IValueProvider left, IValueProvider right, IValue result)
        {
            // The right operand is not requested at all when the left one is invalid or of another
            // type.
            var leftValue = left.ProvideValue();
            if (leftValue.HasValidValue)
            {
                var leftNumber = leftValue as T;
                if (leftNumber != null)
                {
                    var rightValue = right.ProvideValue();
                    if (rightValue.HasValidValue)
                    {
                        var rightNumber = rightValue as T;
                        if (rightNumber != null)
                        {
                            // The function's return value is discarded, so the function itself
                            // must store the value and set HasValidValue on the holder, as
                            // Operator_BitValue's function does.
                            _func(leftNumber, rightNumber, result as T);
                            return;
                        }
                    }
                }
            }
            // Only the validity flag changes here; whatever value the holder had before is left in
            // place.
            result.HasValidValue = false;
        }

        public IValue CreateValueHolder()
        {
            return new T();
        }

        public abstract string Type { get; }
        public virtual bool IsLeftAssociative { get { return true; } }
        public int Priority { get; private set; }
        public bool IsUnary { get { return false; } }
    }

    public class Operator_NotEq : Operator_Eq
    {
        public override void Evaluate(IValueProvider left, IValueProvider right, IValue result)
        {
            // Runs the base evaluation, then negates the BoolValue that evaluation leaves in
            // result.
            base.Evaluate(left, right, result);
            (result as BoolValue).Value = !(result as BoolValue).Value;
        }
        public override string ToString()
        {
            return "<>";
        }
    }

    /// <summary>
    /// Compares two NumberValues through the supplied predicate and stores the answer in a
    /// BoolValue holder.
    /// </summary>
    public abstract class Operator_CompareBase : IOperator
    {
        readonly Func<NumberValue, NumberValue, bool> _func;

        protected Operator_CompareBase(Func<NumberValue, NumberValue, bool> func)
        {
            _func = func;
        }

        public void Evaluate(IValueProvider left, IValueProvider right, IValue result)
        {
            var leftValue = left.ProvideValue();
            if (leftValue.HasValidValue)
            {
                var leftNumber = leftValue as NumberValue;
                if (leftNumber != null)
                {
                    var rightValue = right.ProvideValue();
                    if (rightValue.HasValidValue)
                    {
                        var rightNumber = rightValue as NumberValue;
                        if (rightNumber != null)
                        {
                            (result as BoolValue).Value = _func(leftNumber, rightNumber);
                            // The holder is marked valid here, unlike BinaryOperator, where the
                            // supplied function must do it.
                            result.HasValidValue = true;
                            return;
                        }
                    }
                }
            }
            result.HasValidValue = false;
        }

        public IValue CreateValueHolder()
        {
            return new BoolValue();
        }

        public string Type { get { return BoolValue._Type; } }

        /// <summary>
        /// BooleanHighest1 has numeric value 4, above the lower Boolean levels but below all
        /// Arithmetic levels.
        /// </summary>
        public int Priority { get { return (int)OperatorPriority.BooleanHighest1; } }
        public bool IsLeftAssociative { get { return true; } }

        public bool IsUnary { get { return false; } }
    }

    /// <summary>
    /// Tests whether a chosen bit of the left long is set and yields 1 or 0 at the highest
    /// arithmetic priority.
    /// </summary>
    public class Operator_BitValue : BinaryOperator<LongValue>
    {
        public Operator_BitValue()
            : base(EvaluateValue, OperatorPriority.ArithmeticHighest)
        {
        }
        
        static IValue EvaluateValue(LongValue a, LongValue b, LongValue c)
        {
            // For a=10 (binary 1010): b=1 gives 10 & 2 = 2, so c=1; b=2 gives 10 & 4 = 0, so c=0.
            // A shift of a long by an int uses only the low six bits of the count, so b=64 acts
            // like b=0.
            var value = (a.Value & (1L << (int)b.Value));
            c.Value = (value != 0) ? 1 : 0;
            c.HasValidValue = true;
            return c;
        }

        public override string Type { get { return LongValue._Type; } }

        public override string ToString()
        {
            // Gives a usage pattern for display rather than an operator symbol.
            return "<expression1>.bit_number ";
        }
    }

}
