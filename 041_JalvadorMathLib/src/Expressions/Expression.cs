/*
 * A tree node that evaluates one operator over its left and right child providers. The operator
 * creates the result holder once, in the constructor. Each ProvideValue call re-evaluates into
 * that same object, so a value returned earlier changes on later calls. A unary node has one child
 * null.
 */
namespace Jalvador.MathLib.Expressions
{
    public class Expression : IValueProvider
    {
        private IValueProvider _left;
        private IValueProvider _right;
        private IValue _result;
        private IOperator _operator;

        public Expression(IValueProvider left, IValueProvider right, IOperator op)
        {
            _left = left;
            _right = right;
            _operator = op;

            _result = _operator.CreateValueHolder();
        }

        public string Type
        {
            get { return _operator.Type; }
        }

        public IValue ProvideValue()
        {
            _operator.Evaluate(_left, _right, _result);
            return _result;
        }
    }
}
