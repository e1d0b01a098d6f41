using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Parameters.ConfigurationValidation
{
	/// <summary>
	/// model to track erros on a parameters validation, it can implement diferent formats. for now on CSV
	/// </summary>
	internal class ParametersValidationLogger
	{
		/// <summary>
		/// This field is set but not read anywhere in this class.
		/// </summary>
		private readonly Module _module;
		/// <summary>
		/// Header names and order
		/// </summary>
		private IEnumerable<LogItemInfo> _logFields;
		/// <summary>
		/// Error found for the current validation, we organize in a dictionary for easier header order managment
		/// </summary>
		private List<IDictionary<byte, string>> _logEntries = new List<IDictionary<byte, string>>();
		/// <summary>
		/// list with current loops on parameter validation. we must store them in a queue to handle out of order disposine
		/// </summary>
		private Queue<ValidationLogger> _openLoggers = new Queue<ValidationLogger>();
		private List<ValidationLogger> _closedLoggers = new List<ValidationLogger>();

		internal ParametersValidationLogger(Module module, IEnumerable<LogItemInfo> logFields)
		{
			_module = module;
			_logFields = logFields;
		}

		internal void SaveLogTo(string filePathName)
		{
			var lines = new List<string>();
			// The header and each row are sorted by OrderId. Columns a row has no entry for come
			// out as empty cells.
			lines.Add(CSVFile.CreateCSVLine(_logFields.OrderBy(item => item.OrderId).Select(item => item.Header), ','));
			foreach (var entry in _logEntries)
			{
				var values = (from lf in _logFields
							  join tmp in entry on lf.OrderId equals tmp.Key into x
							  from t in x.DefaultIfEmpty()
							  orderby lf.OrderId
							  select t.Value ?? string.Empty).ToArray();
				lines.Add(CSVFile.CreateCSVLine(values, ','));
			}
			using (System.IO.StreamWriter w = new System.IO.StreamWriter(filePathName))
			{
				CSVFile.ExportCSV(lines, w);
			}
		}

		internal ValidationLogger CreateParameterValidationLogger()
		{
			var logItem = new ValidationLogger(this);
			_openLoggers.Enqueue(logItem);
			return logItem;
		}

		/// <summary>
		/// Only the oldest open logger is written right away. Others wait in _closedLoggers until
		/// everything before them is flushed. A logger that is never disposed blocks every later
		/// row from being saved.
		/// </summary>
		private void AddLogEntry(ValidationLogger currentLogItem)
		{
			if (_openLoggers.Peek() == currentLogItem)
			{
				_logEntries.Add(currentLogItem.LogItems);
				_openLoggers.Dequeue();
				//check for logItems that hadn't been able to close in the right order
				if (_closedLoggers.Any())
				{
					while (_openLoggers.Any())
					{
						if (_closedLoggers.Contains(_openLoggers.Peek()))
						{
							var tmpLogItem = _openLoggers.Dequeue();
							_logEntries.Add(tmpLogItem.LogItems);
							_closedLoggers.Remove(tmpLogItem);
						}
						else
						{
							break;
						}
					}
				}
			}
			else
			{
				_closedLoggers.Add(currentLogItem);
			}
		}

		internal struct LogItemInfo
		{
			public byte OrderId;
			public string Header;
		}

		internal class ValidationLogger : IDisposable
		{
			private ParametersValidationLogger _logger;

			public Dictionary<byte, string> LogItems = new Dictionary<byte, string>();
			internal ValidationLogger(ParametersValidationLogger logger)
			{
				_logger = logger;
			}

			/// <summary>
			/// Appends to a column that already has text, on a new line, so several write errors
			/// stay in one cell.
			/// </summary>
			internal void AddToLog(byte columnIdx, string value)
			{
				string cur;
				LogItems.TryGetValue(columnIdx, out cur);
				if (!string.IsNullOrWhiteSpace(cur))
				{
					cur += Environment.NewLine;
				}
				else
				{
					cur = string.Empty;
				}
				LogItems[columnIdx] = cur + value;
			}

			/// <summary>
			/// Disposing twice would throw, because _logger is cleared here.
			/// </summary>
			public void Dispose()
			{
				_logger.AddLogEntry(this);
				_logger = null;
			}
		}
	}
}
