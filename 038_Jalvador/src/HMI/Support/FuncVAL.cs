/*
 * Implements VAL, turning its operand into a double: a string is first cut to its leading numeric
 * prefix (after whitespace, with optional sign, fraction and exponent) and then converted with the
 * invariant culture, while an invalid operand, an empty prefix or a failed conversion yields 0.
 */
using System;

using Jalvador.TECP;

namespace Jalvador.HMI.Support {
	/// <summary>
	/// A <see cref = "ExprParser.FuncCall1 FuncCall1" />.
	/// </summary>
	/// <remarks>
	/// The usual boilerplate where param1 type is the expression type.
	///</remarks>
	///
	internal class FuncVAL : ExprParser.FuncCall1 {
		public FuncVAL(IDataPoint param1Expr) : base(param1Expr) {
		}
		protected override object Calculate() {
      UpdateParam1Value();
      if (!ExprParser.IsValidOperand(_lastParam1Value)) { return 0; }

      try {
        string sVal = _lastParam1Value as string;
        if (sVal != null) {
          int i = 0;
          int l = sVal.Length;
          while(i<l && Char.IsWhiteSpace(sVal[i])) {i++; }
          int p = i;
          // optional sign
          if (i<l && (sVal[i]=='-' || sVal[i]=='+')) {i++;} 
          // int digits
          while(i < l && Char.IsNumber(sVal[i])) {i++;}
          // optional floating digits
          if (i < l && sVal[i]=='.') {
            // skip the decimal
            i++;
            while(i < l && Char.IsNumber (sVal [i])) {i++;}       
          }
          int e = i;
          // optional exponent
          if (e<l)
					  if (sVal[e]=='e' || sVal[e]=='E') {
							e++;
							if (e<l && (sVal[e]=='-' || sVal[e]=='+')) {e++;}
						  // Each exponent digit moves i just past it, so "1e" or "1e+" with no
						  // digits leaves i at the end of the mantissa and parses as 1.
						  while(e<l && Char.IsNumber(sVal[e])) {i=e+=1;}
					  }
					// Trims only when text follows the number or whitespace precedes it; "
					// 12.5kg" becomes "12.5", while "abc" becomes empty and returns 0.
					if (i<l || p>0) {
						_lastParam1Value = sVal = sVal.Substring(p,i - p);
					}
					if (String.IsNullOrEmpty(sVal)) {
						return 0;
					}	
        }
        return ((double)ObjectFactory.ChangeType(_lastParam1Value,typeof(double),System.Globalization.CultureInfo.InvariantCulture,false));
      } catch (Exception e) {
        TelteRix.WriteLine("VAL failed to convert {0} to number: {1}",_lastParam1Value,e.Message);
        return(0);
      }
		}
		public override System.Type ValueType { get { return typeof(double); } }
		public override string Description { get { return String.Format("Function call: {0}({1})", "VAL", Param1Expr.Description); } }
	}
}
