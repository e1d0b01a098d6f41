using System;
using System.Collections.Generic;

using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// A binding written as a free expression, for sources that none of the other syntaxes
    /// match. It is tried last, and FromExpression only tries it when its caller allows it.
    /// </summary>
    public class MCSourceToExpression : MCSourceBase
    {
        private string _expression;

        public string Expression
        {
            get
            {
                return _expression;
            }
            set
            {
                if (_expression != value)
                {
                    _expression = value;
                    NotifyPropertyChanged("Expression");
                    NotifyPropertyChanged("IsEditable");
                    FireValidationEvent();
                }
            }
        }

        /// <summary>
        /// Editable only when the expression is one assignable target (see IsExpressionWritable).
        /// </summary>
        public override bool IsEditable => IsExpressionWritable(Expression);

        public override bool CanSetBit => false;

        public override string TGDString => Expression ?? StrUndefined;

        public override string UIString => Expression ?? StrUndefined;

        public override string ToExecRead() => Expression;

        public override string ToExecWrite(string value) => IsEditable ? string.Format(FmtEqual, Expression, value) : null;

        public override string ToToggleExpression() => IsEditable ? $"{Expression}=({Expression} = 0)" : null;

        /// <summary>
        /// The controller is asked whether it can print the expression; its messages become the
        /// node's errors.
        /// </summary>
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            if (string.IsNullOrWhiteSpace(Expression))
            {
                AddError(string.Format(Properties.Localizable.StrUnknownMCSourceBASICSyntax, Expression));
                return false;
            }
            var errors = new List<string>();
            bool valid = validator.MC.IsCommandValid(validator, Expression, contextControlName, true, errors);
            foreach (var e in errors)
            {
                AddError(e);
            }
            HasValidValueType = valid;
            return valid;
        }

        public static MCSourceBase CreateFromTGDBinding(string mcSource)
        {
            return string.IsNullOrWhiteSpace(mcSource) ? null : new MCSourceToExpression { Expression = mcSource.Trim() };
        }

        /// <summary>
        /// Takes the rest of the text from start as the expression.
        /// </summary>
        public static MCSourceBase CreateFromExpression(string s, int start)
        {
            if (s == null || start >= s.Length)
                return null;
            return CreateFromTGDBinding(s.Substring(start));
        }
    }
}
