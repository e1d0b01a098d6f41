using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// An EventActionBase implementation for issuing a command identical to the
	/// Exec command key
	/// </summary>
	public class EventActionExecCommand : EventActionBase, INameChangeDependant
	{
		private CommandValidationCache _commandValidationCache;
		private bool _hasValidCommand;

		/// <summary>
		/// The Command that this object would use to issue the command it 
		/// represents identically to dropping the text into a command line
		/// or issuing an identical exec(CMD:) command.  This is either
		/// the command code to pass into ExecCommand or an expanded macro/block
		/// representation of that same code.
		/// </summary>
		private string	_command = string.Empty;
		/// <summary>
		/// _commandValidationCache is never assigned here, so validation relies on its default
		/// state.
		/// </summary>
		public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
		{
			HasValidCommand = _commandValidationCache.ValidateCommand(validator, Command, contextControlName, false, _error);
			return HasValidCommand;
		}

		/// <summary>
		/// The Command that this object would use to issue the command it 
		/// represents identically to dropping the text into a command line
		/// or issuing an identical exec(CMD:) command.  This is either
		/// the command code to pass into ExecCommand or an expanded macro/block
		/// representation of that same code.
		/// </summary>
		public string Command
		{
			get { return _command; }
			set
			{
				if (_command != value)
				{
					_command = value;
					NotifyPropertyChanged("Command");
					FireValidationEvent();
				}
			}
		}

		/// <summary>
		/// Whether the command was found valid by the last validation.
		/// </summary>
		public bool HasValidCommand
		{
			get { return _hasValidCommand; }
			set
			{
				if (_hasValidCommand != value)
				{
					_hasValidCommand = value;
					NotifyPropertyChanged("HasValidCommand");
				}
			}
		}

		public static EventActionBase CreateFromTGDAction(string s)
		{
			if (!string.IsNullOrEmpty(s) &&
				s.StartsWith("Exec;", StringComparison.InvariantCultureIgnoreCase))
			{
				return EventActionBase.TryCreateFromExpressionWithComment(s, 5, CreateFromExpression);
			}
			return null;
		}

		/// <summary>
		/// The text is kept verbatim and unparsed, so any Exec string is accepted as a command. A
		/// null s throws.
		/// </summary>
		public static EventActionBase CreateFromExpression(string s, int start, int count)
		{
			return new EventActionExecCommand()
			{
				_command = s.Substring(start, count)
			};
		}

		public override string TGDString
		{
			get
			{
				return "Exec;" + Command + CommentSuffix;
			}
		}

		public override string UIString
		{
			get { return string.Format(Properties.Localizable.StrExecute_0_, Command); }
		}

		public override string ExpressionString
		{
			get
			{
				return Command;
			}
		}

		public virtual bool ApplyControlNameChange(string oldName, string newName)
		{
			// The name change is applied directly to the backing field, so no PropertyChanged or
			// validation event is raised.
			return Utilities.ApplyControlNameChange(ref _command, oldName, newName);
		}
	}
}
