using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Group = System.Text.RegularExpressions.Group;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A EventActionBase derivative that designates an action to 
	/// go to an HMI page by name.  Pretty activator friendly.
	/// </summary>
	public class EventActionGotoPage : EventActionBase, INameChangeDependant
	{
		private static Regex s_exprParser = new Regex(
			@"\G\s*GotoPage\s*\(\s*(.+?)\s*\)\s*$",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		private CommandValidationCache _commandValidationCache;
		private string _pageName;
		private bool _hasValidPageName;

		public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
		{
			bool	valid_page = false;
			// A plain identifier is checked against the project's pages. Anything else is
			// validated as a command expression that yields the page.
			if (Utilities.IsIdentifier(_pageName, 0, -1))
			{
				valid_page = validator.HasPage(_pageName);
				if (!valid_page)
				{
					AddError(String.Format(Jalvador.TGDLib.Properties.Localizable.StrUnknownPageNameX, string.IsNullOrEmpty(PageName) ? Properties.Localizable.Str_Unspecified_ : _pageName));
				}
			}
			else
			{
				// _commandValidationCache is never assigned in this class, so this branch relies
				// on CommandValidationCache being a value type or set elsewhere.
				valid_page = _commandValidationCache.ValidateCommand(validator, _pageName, contextControlName, true, _error);
			}
			HasValidPageName = valid_page;

			return HasValidPageName;
		}

		/// <summary>
		/// The name of the page without the leading ':'
		/// </summary>
		public string PageName
		{
			get { return _pageName; }
			set
			{
				if (_pageName != value)
				{
					_pageName = value;
					NotifyPropertyChanged("PageName");
					FireValidationEvent();
				}
			}
		}

		/// <summary>
		/// Whether the page name was found valid by the last validation.
		/// </summary>
		public bool HasValidPageName
		{
			get { return _hasValidPageName; }
			set
			{
				if (_hasValidPageName != value)
				{
					_hasValidPageName = value;
					NotifyPropertyChanged("HasValidPageName");
				}
			}
		}

		public static EventActionBase CreateFromTGDAction(string s)
		{
			if (!string.IsNullOrEmpty(s))
			{
				if (s.StartsWith("GotoPage;", StringComparison.OrdinalIgnoreCase))
				{
					// Substring(9) drops the "GotoPage;" prefix, which is 9 characters long.
					return new EventActionGotoPage
					{
						_pageName = s.Substring(9).Trim()
					};
				}
				else if (s.StartsWith("Exec;", StringComparison.OrdinalIgnoreCase))
				{
					return EventActionBase.TryCreateFromExpressionWithComment(s, 5, CreateFromExpression);
				}
			}

			return null;
		}

		public static EventActionBase CreateFromExpression(string s, int start, int count)
		{
			if (string.IsNullOrEmpty(s))
				return null;
			Match match;
			if (!(match = s_exprParser.Match(s, start, count)).Success)
			{
				return null;
			}

			Group name_grp = match.Groups[1];
			string name;
			RefSpan span = default(RefSpan);
			// For a page reference such as ':"Main"' three characters are stripped: the leading
			// ':' and both quotes. This leaves Main.
			if (Utilities.DetectUIReferenceAt(s, name_grp.Index, name_grp.Length, false, ref span) == Utilities.UIRefKind.Page)
			{
				name = s.Substring(name_grp.Index + 1, name_grp.Length - (":\"\"".Length));
			}
			else if (Utilities.IsQuotedStr(s, name_grp.Index, name_grp.Length) &&
				Utilities.IsIdentifier(s, name_grp.Index+1, name_grp.Length-2))
			{
				name = s.Substring(name_grp.Index + 1, name_grp.Length - 2);
			}
			else
			{
				name = name_grp.Value;
			}

			return new EventActionGotoPage
			{
				_pageName = name
			};
		}

		public override string TGDString
		{
			get
			{
				bool	is_identifier = Utilities.IsIdentifier(_pageName, 0, -1);
				// The short "GotoPage;" form is used only for identifiers with no comment.
				// Identifiers are quoted in the Exec form so they read back as names, not
				// expressions.
				if (is_identifier && NoCommentSuffix)
				{
					return "GotoPage;" + _pageName;
				}
				else
				{
					return string.Format(is_identifier ? "Exec;GotoPage(\"{0}\"){1}" : "Exec;GotoPage({0}){1}", _pageName, CommentSuffix);
				}
			}
		}

		public override string UIString
		{
			get { return String.Format(Properties.Localizable.StrGoTo_0_Page, _pageName); }
		}

		public override string ExpressionString
		{
			get { return string.Format(Utilities.IsIdentifier(PageName, 0, -1) ? "GotoPage(%{0}:%)" : "GotoPage({0})", _pageName); }
		}

		public override IEnumerable<MCSourceBase> MCSourceRefs
		{
			get
			{
				return Enumerable.Empty<MCSourceBase>();
			}
		}
		
		/// <summary>Replaces the page name with <paramref name="newName"/>
		/// when it matches <paramref name="oldName"/> case-insensitively.
		/// </summary>
		/// <param name="oldName">Literal name to search for, optionally
		/// followed by a colon which is ignored when comparing.  Names
		/// starting with a colon are not matched.</param>
		/// <param name="newName">Literal name to replace a matching page
		/// name with, minus any leading or trailing colons.</param>
		/// <returns><see langword="true"/> when at least one part of the
		/// definition of this <see cref="EventActionGotoPage"/> was
		/// changed by the invocation of this method.</returns>
		public virtual bool ApplyControlNameChange(string oldName, string newName)
		{
			bool	has_change = false;
			if ((!string.IsNullOrEmpty(oldName)) && oldName[0] != ':' && _pageName != null)
			{
				// Skipped when _pageName is null. A trailing ':' on oldName is excluded from the
				// comparison, so "Main:" matches a page "Main".
				int	pageNameLength = _pageName.Length;
				int	oldNameLength = oldName.Length;
				if (oldName[oldName.Length - 1] == ':')
					oldNameLength--;

				if ((oldNameLength == pageNameLength) &&
					(string.Compare(_pageName, 0, oldName, 0, oldNameLength, StringComparison.OrdinalIgnoreCase) == 0))
				{
					PageName = newName.Trim(':');
					has_change = true;				
				}
			}
			return has_change;
		}
	}
}
