using System;

using Jalvador.TECP;

namespace Jalvador.HMI.Support {
	/// <summary>
	/// A <see cref = "ExprParser.FuncCall3 FuncCall3" />.
	/// </summary>
	/// <remarks>
	/// The usual boilerplate where param1 type is the expression type, param2 type is any, param3 type
	/// is any but numeric.
	///</remarks>
	///
	internal class FuncSTR : ExprParser.FuncCall3 {
		/// <summary>
		/// Defaults match the Description: five decimal places and no width limit when the optional
		/// arguments are absent.
		/// </summary>
		public FuncSTR(IDataPoint param1Expr, IDataPoint param2Expr, IDataPoint param3Expr)
			: base(param1Expr, param2Expr, param3Expr) { 
			_frac = 5;
			_width = 0;
			UpdateFormatStrings(); }
		
		/// <summary>
		/// Width 0 means no padding and no length limit. For width 8, frac 2 the fixed format is
		/// "{0,8:F2}", so 3.14159 gives "    3.14". Both values are clamped to 0..31, so Substring
		/// never runs past the 32-character fill strings.
		/// </summary>
		private void UpdateFormatStrings() {
			_fmtF = String.Format(_width != 0 ? "{{0,{0}:F{1}}}" : "{{0:F{1}}}",_width,_frac);
			_fmtE = String.Format(_width != 0 ? "{{0,{0}:E{1}}}" : "{{0:E{1}}}",_width,_frac);
			_stars = "********************************".Substring(0,_width);
			_qmarks = "????????????????????????????????".Substring(0,_width);
		}
		/// <summary>
		/// Later parameters are only checked and parsed after the first is valid, and the text is
		/// rebuilt only when some input changed; otherwise the cached _lastValue is returned.
		/// </summary>
		protected override object Calculate() {
		  bool updParam1 = UpdateParam1Value();
		  if (!ExprParser.IsValidOperand(_lastParam1Value)) { return TGD.UndefinedValue; }

			bool updParam2 = UpdateParam2Value();
			if (Param2Expr != null && !ExprParser.IsValidOperand(_lastParam2Value)) { return TGD.UndefinedValue; }
			if (updParam2) {
				// Going through double first lets integer, float and numeric string operands all
				// be accepted. The cast then truncates toward zero before clamping.
				int t = (int)(double)ObjectFactory.ChangeType(_lastParam2Value,typeof(double),System.Globalization.CultureInfo.InvariantCulture,false);
				_frac = Math.Min(Math.Max(t,0),31);
			}

			bool updParam3 = UpdateParam3Value();
			if (Param3Expr != null && !ExprParser.IsValidOperand(_lastParam3Value)) { return TGD.UndefinedValue; }
			if (updParam3) {
				int t = (int)(double)ObjectFactory.ChangeType(_lastParam3Value,typeof(double),System.Globalization.CultureInfo.InvariantCulture,false);
				_width = Math.Min(Math.Max(t,0),31);
			}

			// Update dependent data
			if (updParam2 || updParam3) {
				UpdateFormatStrings();
			}

			if (updParam1 || updParam2 || updParam3) {

				double param1Value = (double)ObjectFactory.ChangeType(_lastParam1Value,typeof(double),System.Globalization.CultureInfo.InvariantCulture,false);

				// Fixed point is used for magnitudes from 1e-4 up to about the long range, and for
				// zero. Anything smaller or larger goes straight to exponent form.
				double nval=Math.Abs(param1Value);
				String t;
			// For zero or mid of range values, thre is no overflow possiblity so show as a fixed point string
				if (nval==0 || (1.0e-4<=nval && nval <= 9223372036854775807.0)) {
					t = String.Format(_fmtF,param1Value);
					// With a width of 5, 123456.0 as F0 gives "123456", which is six characters.
					// It is retried as E0, and if that also overflows, question marks fill the
					// width.
					if (_width>0 && t.Length>_width) { // reformat scientific if we're over the width limit
						t = String.Format(_fmtE,param1Value);
						if (t.Length>_width) {
							t=_qmarks; // check it fits as some formats are longer e.g. E
						}
					}
				} else {
					// Outside the fixed range, an exponent form that is too wide becomes a row of
					// stars rather than question marks, so the two overflow cases stay
					// distinguishable.
					t = String.Format(_fmtE,param1Value);
				if (_width>0 && t.Length>_width) {
						t=_stars;
					}
				}
				_lastValue = t;
			} 
			return _lastValue;
		}
		private string _fmtF;
		private string _fmtE;
		private string _stars;
		private string _qmarks;
		private int _frac;
		private int _width;

		public override System.Type ValueType { get { return typeof(string); } }
		public override string Description { get { return String.Format("Function call: {0}({1},{2},{3})", "STR", Param1Expr.Description, Param2Expr==null?"5":Param2Expr.Description,Param3Expr==null?"0":Param3Expr.Description); } }
	}
}
