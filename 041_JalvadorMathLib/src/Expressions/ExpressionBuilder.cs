/*
 * Turns a range of tokens into a tree of providers using the shunting-yard method. Operands and
 * bracketed groups go straight to an output queue in reverse Polish order. Operators wait on a
 * stack until precedence lets them out, and BuildTree then folds the queue into Expression nodes.
 * Each bracketed group is built by recursion into one finished subtree. The caller supplies the
 * operator lookup, the literal parser and the resolver for any other token, such as a variable
 * name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Jalvador.MathLib.Properties;

namespace Jalvador.MathLib.Expressions
{
    public class ExpressionBuilder
    {
        public const string EXP_START = "(";
        public const string EXP_END = ")";

        /// <summary>
        /// Returns the operator a token stands for, or null when the token is not an operator.
        /// </summary>
        public delegate IOperator IsTokenOperatorHandler(string token);

        /// <summary>
        /// start and end are inclusive. A range with end below start, such as empty brackets "()",
        /// throws.
        /// </summary>
        protected static IValueProvider BuildExpression(string[] tokenizedExpression, int start, int end, IExternalValueProvider externalProvider, IValueParser valueParser, IsTokenOperatorHandler operatorHandler)
        {
            if (end < start)
                throw new ArgumentException(Localizable.StrEmptyExpression);

            var stack = new Stack<IOperator>();
            var rpn = new Queue<object>();

            for (var i = start; i <= end; ++i)
            {
                var token = tokenizedExpression[i];
                if (string.IsNullOrWhiteSpace(token))
                    continue;

                if (token == EXP_START)
                {
                    // Counts nesting to find the matching ")". For tokens "(", "1", ")" with i at
                    // 0, the loop stops with closingIndex 3, one past the bracket, so the inner
                    // range is 1 to closingIndex - 2 = 1.
                    var exp_count = 1;
                    var closingIndex = i + 1;
                    for (; exp_count > 0 && closingIndex <= end; ++closingIndex)
                    {
                        if (tokenizedExpression[closingIndex] == EXP_START)
                            ++exp_count;
                        if (tokenizedExpression[closingIndex] == EXP_END)
                            --exp_count;
                    }
                    // A group still open at end means there is no matching bracket.
                    if(exp_count> 0)
                        throw new ArgumentException(Localizable.StrExpectedClosing_);

                    var provider = BuildExpression(tokenizedExpression, i + 1, closingIndex - 2, externalProvider, valueParser, operatorHandler);
                    rpn.Enqueue(provider);

                    // Leaves i on the closing bracket; the for loop's ++i then moves past it.
                    i = closingIndex - 1;

                    continue;
                }

                // Operators are checked before literals, so a token accepted by both is treated as
                // an operator.
                var op = operatorHandler(token);
                if (op != null)
                {
                    ProcessOperator(op, stack, rpn);
                    continue;
                }

                IValue value;
                if (valueParser != null && valueParser.TryParse(token, out value))
                {
                    var operand = new Operand_Literal(value);
                    rpn.Enqueue(operand);
                    continue;
                }

                // A token that is neither an operator nor a literal, such as a variable name,
                // needs the external provider.
                if (externalProvider == null)
                    throw new ArgumentNullException(string.Format(Localizable.StrUnrecognizedToken_0_, token));

                // When the provider is null the token is not enqueued, and the expression
                // continues without it.
                var provider1 = externalProvider.CreateProvider(token);
                if (provider1 != null)
                    rpn.Enqueue(provider1);
            }

            // Operators still waiting go out last, top first, completing the reverse Polish queue.
            while (stack.Any())
                rpn.Enqueue(stack.Pop());

            return BuildTree(rpn);
        }

        /// <summary>
        /// Before pushing op, moves every stacked operator that must apply first to the output. For
        /// 1 - 2 - 3 with a left-associative minus, the first minus leaves when the second arrives,
        /// giving 1 2 - 3 -, that is (1 - 2) - 3.
        /// </summary>
        private static void ProcessOperator(IOperator op, Stack<IOperator> stack, Queue<object> rpn)
        {
            if (stack.Any())
            {
                while (stack.Any() && IsOperatorOfHigherPriority(op, stack.Peek()))
                    rpn.Enqueue(stack.Pop());
            }
            stack.Push(op);
        }

        /// <summary>
        /// True when the stacked operator check binds tighter than op, or binds equally tight and
        /// check is left-associative.
        /// </summary>
        private static bool IsOperatorOfHigherPriority(IOperator op, IOperator check)
        {
            return (check.Priority > op.Priority) ||
                   (check.Priority == op.Priority && check.IsLeftAssociative);
        }


        /// <summary>
        /// Folds the reverse Polish queue into a tree using an operand stack. Each provider is
        /// pushed, and each operator pops its operands and pushes the new Expression node. A
        /// missing or leftover operand throws.
        /// </summary>
        private static IValueProvider BuildTree(Queue<object> operandStack)
        {
            var tokens = new Stack<object>();
            while (operandStack.Any())
            {
                var token = operandStack.Dequeue();
                if (token is IValueProvider)
                {
                    tokens.Push(token);
                    continue;
                }
                var op = token as IOperator;
                if (op.IsUnary)
                {
                    if (tokens.Count < 1)
                        throw new ArgumentException(Localizable.StrInvalidExpression);

                    var val = tokens.Pop();
                    if (!(val is IValueProvider))
                        throw new ArgumentException(Localizable.StrInvalidExpression);

                    // A left-associative unary operator takes its operand as the left child; any
                    // other takes it as the right child.
                    var v = val as IValueProvider;
                    tokens.Push(new Expression(
                        op.IsLeftAssociative ? v : null,
                        op.IsLeftAssociative ? null : v, op));
                }
                else
                {
                    if (tokens.Count < 2)
                        throw new ArgumentException(Localizable.StrInvalidExpression);
                    // The right operand was pushed last, so it is popped first. For 1 2 - this
                    // gives left 1 and right 2.
                    var right = tokens.Pop() as IValueProvider;
                    var left = tokens.Pop() as IValueProvider;

                    if (left == null || right == null)
                        throw new ArgumentException(Localizable.StrInvalidExpression);

                    tokens.Push(new Expression(left, right, op));
                }
            }

            // Exactly one node must remain; more means operands with no operator joining them.
            if (tokens.Count != 1)
                throw new ArgumentException(Localizable.StrArgumentExpected);

            var result = tokens.Pop();
            if (!(result is IValueProvider))
                throw new ArgumentException(Localizable.StrInvalidExpression);

            return result as IValueProvider;
        }
    }
}
