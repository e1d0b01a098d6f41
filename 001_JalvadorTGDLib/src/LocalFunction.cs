/*
 * Models a local function as a name, an optional return type, a writable flag and a map of
 * argument names to types, kept in step with a one-line BASIC-style signature. Reading BasicCode
 * builds that text from the parts and caches it. Setting BasicCode tokenizes the text with
 * NextToken, rebuilds the parts and throws ArgumentException on malformed input. Changing Name or
 * ReturnType drops the cache. Save and Load persist the parts as XML attributes plus an Arguments
 * element, never the signature text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

using Jalvador.BaseLib;
using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib
{
[System.Diagnostics.DebuggerDisplay("{BasicCode}")]
public class LocalFunction : NotifyPropertyChangedBase, System.ICloneable
{
	private const string s_keyName = "Name";
	private const string s_keyType = "Type";
	private const string s_keyIsWritable = "IsWritable";
	private const string s_keyArguments = "Arguments";
	private const string s_keyArgument = "Argument";

	public void Save(IXmlWriter x)
	{
		x.WriteAttributeString(s_keyName, Name);
		if(!String.IsNullOrEmpty(ReturnType))
			x.WriteAttributeString(s_keyType, ReturnType);
		// Written only when true; a missing attribute loads as false.
		if (IsWritable != false)
			x.WriteAttributeString(s_keyIsWritable, IsWritable.ToString());

		if (_arguments.Count > 0)
		{
			x.WriteStartElement(s_keyArguments);
			// The dictionary enumerator is a struct and each read of Arguments creates a new one,
			// so it is kept in a local to let MoveNext advance the same copy.
			var arg = Arguments;
			while (arg.MoveNext())
			{
				x.WriteStartElement(s_keyArgument);
				x.WriteAttributeString(s_keyName, arg.Current.Key);
				x.WriteAttributeString(s_keyType, arg.Current.Value);
				x.WriteEndElement();
			}
			x.WriteEndElement();
		}
	}

	public void Load(XmlReader reader)
	{
		// Setting Name and ReturnType to empty raises their notifications. Emptying _basicCode
		// makes the next BasicCode read regenerate the text from what was loaded.
		Name = String.Empty;
		ReturnType = String.Empty;
		_arguments.Clear();
		_basicCode = String.Empty;
		reader.ReadXmlNode((String n, String v) =>
		{
			switch (n)
			{
			case s_keyName:
				Name = v;
				break;
			case s_keyType:
				ReturnType = v;
				break;
			case s_keyIsWritable:
				// An unparsable value gives false.
				Boolean.TryParse(v, out bool b);
				IsWritable = b;
				break;
			}
			// Every attribute, known or not, is reported as handled.
			return XmlNodeReadResult.Done;
		},
		(XmlReader r) =>
		{
			if (r.Name == s_keyArguments)
				ReadArguments(r);
			else
				return XmlNodeReadResult.NotFound;
			return XmlNodeReadResult.Done;
		});

		// BasicCode is announced here because its cache field was changed directly, not through a
		// setter.
		NotifyPropertyChanged("BasicCode");
		NotifyPropertyChanged(s_keyArguments);
	}

	private void ReadArguments(XmlReader reader)
	{
		reader.ReadXmlNode(null,
		(XmlReader r) =>
		{
			if (r.Name == s_keyArgument)
				ReadArgument(r);
			else
				return XmlNodeReadResult.NotFound;
			return XmlNodeReadResult.Done;
		});
	}

	private void ReadArgument(XmlReader reader)
	{
		String argName = String.Empty;
		String argType = String.Empty;
		reader.ReadXmlNode((String n, String v) =>
		{
			switch (n)
			{
			case s_keyName:
				argName = v;
				break;
			case s_keyType:
				argType = v;
				break;
			}
			return XmlNodeReadResult.Done;
		}, null);

		// Arguments that lack a name or a type are dropped, and a repeated name overwrites the
		// earlier type.
		if (!String.IsNullOrEmpty(argName) && !String.IsNullOrEmpty(argType))
		{
			_arguments[argName] = argType;
		}
	}

	/// <summary>
	/// Skips whitespace and returns the next run of characters up to whitespace or one of ( ) , ; a
	/// delimiter found first is returned alone. Returns empty at the end of the string and advances
	/// offset past the token. Example: on "FUNCTION Foo(" offset 0 gives "FUNCTION" (offset 8),
	/// then "Foo" (offset 12), then "(" (offset 13).
	/// </summary>
	static private string NextToken(string line, ref int offset)
	{
		int currentOffset = offset;

		if (currentOffset >= line.Length)
			return String.Empty;

		while (Char.IsWhiteSpace(line[currentOffset]))
		{
			currentOffset++;
			if (currentOffset >= line.Length)
				return String.Empty;
		}

		int end = currentOffset;
		while (!Char.IsWhiteSpace(line[end])
			&& line[end] != ')'
			&& line[end] != '('
			&& line[end] != ',')
		{
			// When the token reaches the last character, end is moved past it so Substring
			// includes that character without reading beyond the string.
			if (end == (line.Length - 1))
			{
				end++;
				break;
			}
			end++;
		}

		// A length of 1 covers the case where the first character is itself a delimiter.
		int len = end != currentOffset ? end - currentOffset : 1;
		offset = currentOffset + len;
		return line.Substring(currentOffset, len);
	}


	/// <summary>
	/// Parses what follows the closing parenthesis: either nothing, or AS followed by tokens. The
	/// tokens are joined without spaces, so "AS List ( INT )" yields "List(INT)". AS alone, or any
	/// other leading word, throws.
	/// </summary>
	private void ParseReturnType(string value, int offset)
	{
		string typeKeyWord = NextToken(value, ref offset);
		if (String.IsNullOrEmpty(typeKeyWord))
		{
			ReturnType = String.Empty;
			return;
		}
		if (String.Compare(typeKeyWord, "AS", true) != 0)
			throw new ArgumentException("BasicCode");
		StringBuilder type = new StringBuilder();
		while (true)
		{
			typeKeyWord = NextToken(value, ref offset);
			if (String.IsNullOrEmpty(typeKeyWord))
				break;
			type.Append(typeKeyWord);
		}
		if (type.Length == 0)
			throw new ArgumentException("BasicCode");

		ReturnType = type.ToString();
	}

	private string _name;
	public string Name
	{
		get { return _name; }
		set {
			// Clearing the cache makes BasicCode rebuild from the new name on the next read.
			if (_name != value)
			{
				_name = value;
				NotifyPropertyChanged(s_keyName);
				_basicCode = null;
				NotifyPropertyChanged("BasicCode");
			}
		}
	}

	private string _returnType;
	public string ReturnType
	{
		get { return _returnType; }
		set
		{
			if (_returnType != value)
			{
				_returnType = value;
				NotifyPropertyChanged("ReturnType");
				_basicCode = null;
				NotifyPropertyChanged("BasicCode");
			}
		}
	}

	private bool _isWritable;
	public bool IsWritable
	{
		get { return _isWritable; }
		set
		{
			if (_isWritable != value)
			{
				_isWritable = value;
				NotifyPropertyChanged(s_keyIsWritable);
			}
		}
	}

	private Dictionary<string, string> _arguments = new Dictionary<string, string>();
	public Dictionary<string, string>.Enumerator Arguments { get { return _arguments.GetEnumerator(); } }

	private string _basicCode;
	public string BasicCode
	{
		get
		{
			// Rebuilds when the cache is null or empty. For example, Name Foo, arguments a:INT and
			// b:STR(), and ReturnType BOOL give "FUNCTION Foo(a AS INT, b AS STR()) AS BOOL", with
			// arguments in the dictionary's enumeration order.
			if (String.IsNullOrEmpty(_basicCode))
			{
				StringBuilder b = new StringBuilder();
				b.Append(String.Format("FUNCTION {0}(", Name));
				if (_arguments.Count > 0)
				{
					bool first = true;
					foreach (var arg in _arguments)
					{
						if (first)
							first = false;
						else
							b.Append(", ");

						b.Append(String.Format("{0} AS {1}", arg.Key, arg.Value));
					}
				}
				b.Append(")");
				if (!String.IsNullOrEmpty(ReturnType))
				{
					b.Append(String.Format(" AS {0}", ReturnType));
				}

				_basicCode = b.ToString();
			}
			return _basicCode;
		}

		set
		{
			// The text is not stored; the parts are parsed out of it, so a later read returns the
			// normalized form. For example, "function foo ( x as int )" reads back as "FUNCTION
			// foo(x AS int)". Keywords match in any case. If an exception is thrown, the parts
			// that were already cleared or parsed stay as they are.
			if (value != _basicCode)
			{
				// Parser: a very simple one
				const string functionKeyWord = "FUNCTION";
				const string parameterKeyWord = "AS";
				int offset = 0;
				_arguments.Clear();
				Name = String.Empty;
				ReturnType = String.Empty;
				// Get the oprening FUNCTION keyword
				string token = NextToken(value, ref offset);
				if (String.Compare(token, functionKeyWord, true) != 0)
					throw new ArgumentException("BasicCode");
				// Get the function name
				token = NextToken(value, ref offset);
				if (String.IsNullOrEmpty(token))
					throw new ArgumentException("BasicCode");
				Name = token;

				// Check opening parenthesis
				token = NextToken(value, ref offset);
				if (token != "(")
					throw new ArgumentException("BasicCode");

				// Check if there is any parameter
				token = NextToken(value, ref offset);
				if (String.IsNullOrEmpty(token))
					throw new ArgumentException("BasicCode");
				// A closing parenthesis here means an empty argument list, which is accepted.
				if (token != ")")
				{
					string param = String.Empty;
					StringBuilder type = new StringBuilder();
					while (true)
					{
						// argument not null
						param = token;

						// We expect the AS keyword after the name of parameter
						token = NextToken(value, ref offset);
						if (String.Compare(token, parameterKeyWord, true) != 0)
							throw new ArgumentException("BasicCode");

						// Then the parameter's type
						token = NextToken(value, ref offset);
						if (String.IsNullOrEmpty(token))
							throw new ArgumentException("BasicCode");
						type.Append(token);

						// finished or arrays '()'
						token = NextToken(value, ref offset);
						// Only a single empty "()" pair is taken as an array suffix; any other
						// content inside it throws.
						if (token == "(")
						{
							token = NextToken(value, ref offset);
							if (token != ")")
								throw new ArgumentException("BasicCode");
							type.Append("()");
							token = NextToken(value, ref offset);
						}

						// After a comma the argument is stored, the type buffer is reset and the
						// next token is treated as the next argument name.
						if (token == ",")
						{
							_arguments[param] = type.ToString();
							type.Clear();
							token = NextToken(value, ref offset);
							continue;
						}
						else if (String.IsNullOrEmpty(token))
						{
							throw new ArgumentException("BasicCode");
						}

						// Takes the last param
						if (token == ")")
							_arguments[param] = type.ToString();
						else
							throw new ArgumentException("BasicCode");
						break;
					}
				}
				NotifyPropertyChanged(s_keyArguments);

				// offset now points just past the closing parenthesis.
				ParseReturnType(value, offset);
				NotifyPropertyChanged("BasicCode");
			}
		}
	}

	public object Clone()
	{
		// The copy goes through the signature text so the parser rebuilds the parts. IsWritable is
		// not part of that text, so it is copied separately.
		return new LocalFunction() { BasicCode = this.BasicCode, IsWritable = this.IsWritable };
	}

}
}
