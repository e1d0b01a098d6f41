/*
 * Decides whether a text is a literal and wraps it as a value. It tries, in order, numbers through
 * the shared complex parser, quoted strings, enumerated constant names and finally '#' literals.
 * The constructor splits the container's enumerated constants: leaf items become type prefixes,
 * and the children of other items become constant names. A known type prefix is stripped and the
 * remainder parsed again recursively.
 */
using System;
using System.Collections.Generic;
using Jalvador.BaseLib;
using Jalvador.MathLib.Expressions;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
	internal class LiteralParser : IValueParser
	{
		private IEnumerable<string> _constants;
		private IEnumerable<string> _typePrefixes;

		public LiteralParser(IECContainer container)
		{
			var types = container.GetEnumeratedConstants(true);
			var consts = new List<string>();
			var prefixes = new List<string>();
			foreach(var t in types)
			{
				if(t.IsLeaf)
				{
					prefixes.Add(t.SymbolName);
					continue;
				}
				
				foreach(var c in t.SubItems)
				{
					consts.Add(c.SymbolName);
				}
			}
			_constants = consts;
			_typePrefixes = prefixes;
		}

		public bool TryParse(string value, out IValue result)
		{
			//Try floats
			if(Singleton<ComplexParser>.Instance.TryParse(value, out result))
			{
				return true;
			}
			// The complex parser runs before this check, so it also receives null or empty text.
			if(string.IsNullOrEmpty(value))
			{
				result = null;
				return false;
			}

			//strings
			if(value[0] == '\'')
			{
				result = new LiteralValue(){ Value = value};
				return true;
			}

			//enums
			foreach(string str in _constants)
			{
				if(string.Compare(value, str, true) == 0)
				{
					result = new LiteralValue(){ Value = value};// why value and not str? because the case is important during online write
					return true;
				}
			}
			var index = value.IndexOf('#');
			// Requiring index > 0 means a leading '#' with nothing before it is not treated as a
			// literal.
			if(index > 0)
			{ 
                // known types are skipped
				foreach(string pre in _typePrefixes)
				{
					if(value.StartsWith(pre, StringComparison.InvariantCultureIgnoreCase ))
					{
						// For example, "INT#5" with INT as a prefix is parsed again as "5".
						return this.TryParse(value.Substring(index + 1),out result);
					}
				}
                // other literals (binaries, hexas)
				var val = 10;
				// The part before '#' is the base. For example, "16#FF" gives 255; bases other
				// than 2, 8, 10 or 16 fail.
				if (int.TryParse(value.Substring(0,index), out val))
				{
					switch(val)
					{
						case 2:
						case 8:
						case 10:
						case 16:
							result = new NumberValue() { Value = Convert.ToInt32(value.Substring(index+1),val) };
							return true;
					}
				}
			}

			result = null;
			return false;
		}
	}
}
