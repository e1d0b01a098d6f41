/*
 * Defines the errors that the IEC 61131-3 parsing code raises and the quick fixes that can travel
 * with them. A ParserException records the failing stretch of text as a TextSegment. It may also
 * carry solutions, each of which pairs display text and an optional description with an action
 * that is applied to a segment.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using System;
using System.Collections.Generic;
using System.Globalization;
namespace Jalvador.PlugIns.IEC61131_3.Models
{
	#region Parsing Exceptions

	public class ParserException : ApplicationException
	{
		public TextSegment Segment { get; private set; }

		/// <summary>
		/// Builds Segment from text, offset and length, which defaults to -1. Solutions is stored
		/// as given, so callers must handle a null list.
		/// </summary>
		public ParserException(string message, string text, int offset, int length = -1, Exception innerException = null, IEnumerable<ParseExceptionSolution> solutions = null)
			: base(message, innerException)
		{
			this.Segment = new TextSegment(text, offset, length);
			Solutions = solutions;
		}

		public IEnumerable<ParseExceptionSolution> Solutions
		{
			get;
			private set;
		}
	}

	public class VariableNotFoundException : ParserException
	{
		/// <summary>
		/// The message is the localized "does not exist" text with varName put in, formatted with
		/// the current UI culture.
		/// </summary>
		public VariableNotFoundException(string varName, string text, int offset, int length = -1, Exception innerException = null, IEnumerable<ParseExceptionSolution> solutions = null)
			: base(string.Format(CultureInfo.CurrentCulture, Localizable.StrVariable_DoesNotExist, varName), text, offset, length, innerException, solutions)
		{
		}
	}
	#endregion

	#region Parse Exception Solutions
	public class ParseExceptionSolution
	{
		/// <summary>
		/// Text must contain something other than whitespace, and action must not be null; either
		/// failure throws ArgumentNullException. Description may be null or empty.
		/// </summary>
		public ParseExceptionSolution(string text, string description, Action<TextSegment> action)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				throw new ArgumentNullException("text");
			}

			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			Text = text;
			Description = description;
			Solution = action;
		}

		public string Text
		{
			get;
			private set;
		}

		public string Description
		{
			get;
			private set;
		}

		public Action<TextSegment> Solution
		{
			get;
			private set;
		}
	}
	#endregion
}
