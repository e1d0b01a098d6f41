/*
 * Holds an alarm table as two linked collections, data fields as columns and alarms as rows, where
 * each DataValue is added both to its field and to its alarm. The class loads this table from a
 * text format that marks each record with a control character, and saves it back. It also exports
 * and imports CSV through file dialogs, and builds empty content with the mandatory fields and
 * default classes. Add, remove and move methods turn undo collection off while they change the
 * collections, then record one undo action and mark the data modified. Loading keeps undo
 * collection off until all records are parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using TaskDialog = Pelrorix.Windows.Controls.TaskDialog;
using TaskDialogResult = Pelrorix.Windows.Controls.TaskDialogResult;

using Jalvador.BaseLib;
using Jalvador.PlugIns.AlarmSupport.Properties;
using Jalvador.PlugIns.AlarmSupport;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AlarmSupport
{
	/// <summary>
	/// Besides the table, it tracks which alarms currently report errors and raises property change
	/// notifications for IsModified and HasAlarmError.
	/// </summary>
	public class AlarmsItemData : NotifyPropertyChangedBase, IModified
	{
		private ValueSetCollectionT<ValueSetBase> _dataFields;
		private NameSet _dataFieldNames;
		private ValueSetCollectionT<ValueSetBase> _alarms;
		private NameSet _alarmNames;

		private IController _controller;

		private ClassCollection _classes;

		public const int MAX_ALARMS = 1024;
		public const int MAX_DATA_FIELDS = 64;

		/// <summary>
		/// Stores the hash codes passed to RegisterAlarmError. Registering the same code twice
		/// counts once, so a single UnregisterAlarmError clears it.
		/// </summary>
		private HashSet<int> _alarmsWithErrors = new HashSet<int>();

		/// <summary>
		/// This stack records edits to fields and alarms; the alarm classes keep their own
		/// UndoStack.
		/// </summary>
		public UndoStack UndoStack { get; } = new UndoStack();

		/// <summary>
		/// Classes stays null here until a loader or CreateEmptyContent assigns one.
		/// </summary>
		public AlarmsItemData(IController controller)
		{
			_controller = controller;

			_dataFields = new ValueSetCollectionT<ValueSetBase>(this);
			_dataFieldNames = new NameSet(_dataFields);

			_alarms = new ValueSetCollectionT<ValueSetBase>(this);
			_alarmNames = new NameSet(_alarms);

			// Each collection holds the other as its cross collection, so a column's values and a
			// row's values refer to the same DataValue objects.
			_dataFields.CrossCollection = _alarms;
			_alarms.CrossCollection = _dataFields;
		}

		public ValueSetCollectionT<ValueSetBase> DataFields
		{
			get { return _dataFields; }
		}

		public ValueSetCollectionT<ValueSetBase> Alarms
		{
			get { return _alarms; }
		}

		public ClassCollection Classes
		{
			get { return _classes; }
			// The static editor handler is moved from the old class collection's undo stack to the
			// new one, so it stays attached to only one stack.
			private set
			{
				if (_classes != value)
				{
					if (_classes != null) { _classes.UndoStack.StateUpdated -= AlarmsItemEditor.OnUndoStack_StateChanged; }
					_classes = value;
					if (_classes != null) { _classes.UndoStack.StateUpdated += AlarmsItemEditor.OnUndoStack_StateChanged; }
				}
			}
		}

		public NameSet AlarmNames
		{
			get { return _alarmNames; }
		}

		public NameSet DataFieldNames
		{
			get { return _dataFieldNames; }
		}

		public bool IsModified
		{
			get { return _isModified; }
			set
			{
				if (_isModified != value)
				{
					_isModified = value;
					NotifyPropertyChanged(nameof(IsModified));
				}
			}
		}

		public bool HasAlarmError
		{
			get { return _alarmsWithErrors.Count > 0; }
		}

		internal void RegisterAlarmError(int alarmHashCode)
		{
			// A notification is raised only when HasAlarmError flips. Going from 0 to 1 error
			// notifies; going from 1 to 2 does not.
			var oldVal = HasAlarmError;
			_alarmsWithErrors.Add(alarmHashCode);
			if (oldVal != HasAlarmError) { NotifyPropertyChanged(nameof(HasAlarmError)); }
		}

		internal void UnregisterAlarmError(int alarmHashCode)
		{
			var oldVal = HasAlarmError;
			_alarmsWithErrors.Remove(alarmHashCode);
			if (oldVal != HasAlarmError) { NotifyPropertyChanged(nameof(HasAlarmError)); }
		}

		private Dummy_ValueValidator _vv_Dummy;
		/// <summary>
		/// Created on first use and shared by every field without a specific validator, while the
		/// other validators are created fresh on each call.
		/// </summary>
		private Dummy_ValueValidator Dummy_ValueValidator
		{
			get
			{
				if (_vv_Dummy == null) { _vv_Dummy = new Dummy_ValueValidator(); }
				return _vv_Dummy;
			}
		}

		/// <summary>
		/// Keys that have no case here get the shared dummy validator. These include keyDescription
		/// and all custom field names.
		/// </summary>
		internal ValueValidator ValidatorForDataField(string fieldId)
		{
			switch (fieldId)
			{
				case keyCode: return new Code_ValueValidator();
				case keyRaise: return new Raise_ValueValidator(_controller);
				case keyClear: return new Clear_ValueValidator(_controller);
				case keyIndicator: return new Indicator_ValueValidator(_controller);
				case keyClass: return new Class_ValueValidator(this);

				default: return Dummy_ValueValidator;
			}
		}

		/// <summary>
		/// Names, fields and alarms are validated only where their ValidationEnabled flag is set.
		/// </summary>
		internal void ValidateAll()
		{
			if (_alarmNames.ValidationEnabled)
			{
				_alarmNames.ValidateAll();
			}

			if (_dataFieldNames.ValidationEnabled)
			{
				_dataFieldNames.ValidateAll();
			}

			foreach (ValueSetBase vs in _dataFields)
			{
				if (vs.ValidationEnabled) { vs.ValidateAll(); }
			}

			foreach (Alarm alarm in _alarms)
			{
				if (alarm.ValidationEnabled) { alarm.ValidateAll(); }
			}
		}

		/// <summary>
		/// Holds six keys. keyTitle is not among them because the title is stored as the alarm's
		/// name, not as a data field.
		/// </summary>
		internal static string[] mandatoryNames =
		{
			keyCode, keyRaise, keyClear, keyIndicator, keyDescription, keyClass,
		};

		public static bool IsMandatoryName(string name)
		{
			return mandatoryNames.Contains(name);
		}

		/// <summary>
		/// Every record starts with one of these markers. Each is below 0x09, so the splitter in
		/// LoadData(string, ...) treats it as the start of a record; val_sep is excluded there by
		/// name.
		/// </summary>
		public const char hdr_fh = '\x08'; // file header

		public const char hdr_ainfo = '\x01'; // column (data field name) list
		public const char hdr_alarm = '\x02'; // an alaram
		public const char hdr_cinfo = '\x04'; // column (class name) list
		public const char hdr_class = '\x05'; // an alaram class

		public const char val_sep = '\x03'; // value separator

		public const string keyCode = "@code";
		public const string keyTitle = "@title";
		public const string keyRaise = "@raise";
		public const string keyClear = "@clear";
		public const string keyIndicator = "@indicator";
		public const string keyDescription = "@description";
		public const string keyClass = "@class";


		private static AlarmsItemData LoadData(List<string> lines, IController controiller)
		{
			AlarmsItemData data = new AlarmsItemData(controiller);
			// Parsing runs with undo collection off, and collection is switched back on just
			// before returning.
			data.UndoStack.IsCollecting = false;
			if (data.Classes != null) 
			{
				data.Classes.UndoStack.IsCollecting = false;
				data.Classes.UndoStack.Clear();
			}

			// Examine loaded texts
			int titleIndex = -1;
			if (lines.Count > 0)
			{
				// Each record is dispatched on its first character. Markers with no case, like
				// those in the first case group, are skipped.
				for (int i = 0; i < lines.Count; i++)
				{
					string line = lines[i];
					if (string.IsNullOrWhiteSpace(line)) { continue; } // Ignore blank line

					char lh = line[0];
					switch (lh)
					{
						case '\x06':
						case '\x07':
						case hdr_fh: // File header
							break;

						case hdr_ainfo: // column (data field name) list
							{
								// Names are read from index 1 up to each separator. The keyTitle
								// column does not become a field; titleIndex records how many
								// fields came before it. For "\x01@title\x03@code\x03@raise",
								// titleIndex is 0 and the fields are @code and @raise.
								int start = 1;
								while (start < line.Length)
								{
									ValueSetBase ds = null;
									//== Find the next value boundary

									int pos = start;
									for (; pos < line.Length; pos++)
									{
										if (line[pos] == val_sep) { break; }
									}

									string name = line.Substring(start, pos - start);

									if (name != keyTitle)
									{
										ds = AlarmsItem.IsMandatoryName(name) ? (ValueSetBase)new MandatoryAlarmDataField(name, data) : (ValueSetBase)new CustomAlarmDataField(name, data);
									}
									else
									{
										titleIndex = data.DataFields.Count;
										ds = null;
									}

									start = pos + 1;
									if (ds != null) { data.DataFields.Add(ds); }
								}
							}
							break;

						case hdr_alarm: // an alarm
							{
								// Each pass skips the character at start, which is the marker or a
								// separator, and reads up to the next separator. ai is the column
								// position, so the value at titleIndex becomes the title. A
								// trailing separator yields a final empty value. For
								// "\x02A1\x030\x03x" with titleIndex 0, the title is A1 and the
								// values are 0 and x.
								string title = null;

								int ai = 0;
								int start = 0, len;

								List<string> alarmValues = new List<string>(data.DataFields.Count);
								while (start < line.Length)
								{
									start++;
									len = line.IndexOf(val_sep, start);
									if (len < 0) { len = line.Length; }

									string value = line.Substring(start, len - start);
									if (ai == titleIndex)
									{
										title = value;
									}
									else
									{
										alarmValues.Add(value);
									}

									start = len;
									ai++;
								}

								// !!! 파일이 깨졌거나, 정형화된 포맷이 아니네...
								if (alarmValues.Count != data.DataFields.Count)
								{
									throw new ApplicationException("Data corrupted or bad format.");
								}

								//==
								Alarm alarm = new Alarm(title, data);
								// Each value is appended to its field and to the alarm. Because
								// alarms are read in order, a field's value index matches the
								// alarm's position in Alarms.
								for (int valueIndex = 0; valueIndex < alarmValues.Count; valueIndex++)
								{
									DataValue value = new DataValue(alarm, data.DataFields[valueIndex], alarmValues[valueIndex]);
									data.DataFields[valueIndex].AddValue(value);
									alarm.AddValue(value);
								}
								data.Alarms.Add(alarm);

								break;
							}

						case hdr_cinfo: // column (class name) list
							{
								// The marker is still the first character of values[0], and Trim
								// strips it. A later class list replaces the earlier collection.
								string[] values = line.Split(val_sep);
								values[0] = values[0].Trim(hdr_cinfo);
								data.Classes = new ClassCollection(data, values);
							}
							break;

						case hdr_class: // an alaram class
							// Class records that come before any class list are ignored. Each
							// entry count must equal the collection's FieldCount.
							if (data.Classes != null)
							{
								string[] clsDataEntries = line.Split(val_sep);
								clsDataEntries[0] = clsDataEntries[0].Trim(hdr_class);

								if (clsDataEntries.Length != data.Classes.FieldCount)
								{
									throw new ApplicationException("Data corrupted (class data).");
								}

								// When the collection has a name column (idxName >= 0), that entry
								// decides whether the class is fixed; otherwise string.Empty is
								// tested.
								string clsName = data.Classes.idxName >= 0 ? clsDataEntries[data.Classes.idxName] : string.Empty;
								AlarmClass cls = new AlarmClass(clsDataEntries, data.Classes, ClassCollection.IsFixedName(clsName));

								data.Classes.Add(cls);
							}
							break;
					}
				}
			}

			// If alarm classes are missing from the content, create default classes.
			if (data.Classes == null) 
			{
				// Content without a class list still gets a collection, and default classes are
				// added below when it holds none.
				data.Classes = new ClassCollection(data, null);
			}

			if (data.Classes.Count == 0)
			{
				data.Classes.AddDefaultClasses();
			}

			// Restore undo stack setting.
			data.UndoStack.IsCollecting = true;
			data.Classes.UndoStack.IsCollecting = true;

			return data;
		}

		public static AlarmsItemData LoadData(string file, IController controller)
		{
			// A missing or empty file gives no records. The result then has default classes but no
			// fields or alarms.
			List<string> lines = new List<string>(48);
			if (File.Exists(file))
			{
				string texts = File.ReadAllText(file);
				if (!string.IsNullOrEmpty(texts))
				{
					int start = 0;
					int pos = start;
					for (; pos < texts.Length; pos++)
					{
						char c = texts[pos];
						// Every control character below 0x09 except the value separator starts a
						// new record. The character stays as the first character of that record,
						// and a record with no text is dropped. For "\x08hdr\x01a\x03b", the
						// records are "\x08hdr" and "\x01a\x03b".
						if (c < 0x09 && c != val_sep)
						{
							if (pos > start) { lines.Add(texts.Substring(start, pos - start)); }
							start = pos;
						}
					}

					// The last record has no marker after it, so it is added after the loop.
					if (pos > start) { lines.Add(texts.Substring(start, pos - start)); }
				}
			}

			return LoadData(lines, controller);
		}

		private static string CreateHeaderStr()
		{
			// The separator is written as its decimal code, so the header reads "sep=&#3".
			return string.Format("{0}jalvador_alarms;ver=1;sep=&#{1}", hdr_fh, (int)val_sep);
		}

		public void Save(string file)
		{
			// Records are written with no line breaks, because the reader splits on marker
			// characters. The order is the header, the classes, the field names, then one record
			// per alarm.
			using (var writer = new StreamWriter(file))
			{
				// The title column is always written first.
				int titleIndex = 0;

				//== Write file header.
				writer.Write(CreateHeaderStr());

				//== Alarm classes
				if (Classes != null && Classes.Count > 0)
				{
					Classes.WriteTo(writer);
				}

				//== Write title header
				if (DataFields != null)
				{
					writer.Write(hdr_ainfo);
					int i = 0;
					foreach (ValueSetBase ds in DataFields)
					{
						// The title goes in at position 0 ahead of the first field. After that, i
						// is past titleIndex, so this branch does not run again. Fields @code and
						// @raise give "\x01@title\x03@code\x03@raise".
						if (i == titleIndex)
						{
							if (i > 0) { writer.Write(val_sep); }
							writer.Write(keyTitle);
							i++;
						}

						if (i > 0) { writer.Write(val_sep); }
						writer.Write(ds.Name.RawValue);
						i++;
					}
				}

				//== Write alarm data
				if (Alarms != null)
				{
					foreach (ValueSetBase avs in Alarms)
					{
						writer.Write(hdr_alarm);
						int vc = avs.ValueCount;
						bool titleWritten = false;
						// i advances only when a value is written. The alarm name goes out first,
						// so alarm A1 with values 0 and x becomes "\x02A1\x030\x03x", which
						// matches the column header.
						for (int i = 0; i < vc;)
						{
							if (i != 0 || titleWritten) { writer.Write(val_sep); }

							if (i == titleIndex && !titleWritten)
							{
								writer.Write(avs.Name.RawValue);
								titleWritten = true;
							}
							else
							{
								writer.Write(avs.ValueAt(i).RawValue);
								i++;
							}
						}
					}
				}
			}
		}


		private static readonly char[] csvSep = new char[] { ',' };

		public void ExportCSV(StreamWriter writer)
		{
			var allAlarms = Alarms;
			
			if (allAlarms == null) { return; }

			var cnt = allAlarms != null ? allAlarms.Count<ValueSetBase>() : 0;
			if (cnt == 0) { return; }
			// Every field becomes an item with IsSelected set, so every field is exported.
			var allItems = new List<AlarmSelectWindow.Item>(cnt);

			foreach (ValueSetBase field in _dataFields)
			{
				var mIndex = field.GetIndex();
				var item = new AlarmSelectWindow.Item(field.Name.RawValue, field.IsMandatory, mIndex, -1, false);
				item.IsEnabled = true;
				item.IsSelected = true;
				item.Element = field;
				allItems.Add(item);
			}

			// The header row is keyTitle, written as is, followed by the encoded field names. Rows
			// end with a bare line feed.
			writer.Write(keyTitle); writer.Write(csvSep[0]);
			
			bool first = true;
			foreach (var item in allItems)
			{
				if (item.IsSelected)
				{
					var name = ((ValueSetBase)item.Element).Name.RawValue;

					if (!first) { writer.Write(csvSep[0]); }
					first = false;

					writer.Write(CSVFile.Encode(name, csvSep[0]));
				}
			}
			writer.Write('\x0a');

			// ValueAt(i) of each field is taken as alarm i's value, which relies on values being
			// kept in alarm order. Fields @code and @raise with alarm A1 holding 0 and x give the
			// row "A1,0,x" when no encoding is needed.
			for (int i = 0; i < Alarms.Count; i++)
			{
				writer.Write(CSVFile.Encode(Alarms[i].Name.RawValue, csvSep[0]));
				writer.Write(csvSep[0]);

				first = true;
				foreach (var item in allItems)
				{
					if (item.IsSelected)
					{
						if (!first) { writer.Write(csvSep[0]); }
						first = false;
						var ds = (ValueSetBase)item.Element;
						writer.Write(CSVFile.Encode(ds.ValueAt(i).RawValue, csvSep[0]));
					}
				}
				writer.Write('\x0a');
			}
		}


		private const string csvFileExt = "csv";
		public void ExportCSVFile(DependencyObject uiElement)
		{
			var dlg = new FileSaveDialog(csvFileExt);
			dlg.DefaultExt = csvFileExt;
			dlg.Filter = Jalvador.SharedLibrary.Properties.Localizable.FilterTextCSVFiles;

			// A cancelled dialog writes nothing.
			if (dlg.ShowDialog(uiElement) == true)
			{
				using (var writer = new StreamWriter(dlg.FileName))
				{
					ExportCSV(writer);
				}
			}
		}

		/// <summary>
		/// Returns null when the dialog is cancelled, or after a warning when the file has no rows.
		/// Format errors are thrown as ApplicationException. The given classes are used when
		/// present; otherwise a new collection with default classes is made.
		/// </summary>
		public static AlarmsItemData ImportCSVFile(DependencyObject uiElement, AlarmsItem validatorProvider, ClassCollection classes)
		{
			AlarmsItemData data = null;

			var dlg = new FileOpenDialog(csvFileExt);
			dlg.DefaultExt = csvFileExt;
			dlg.Filter = Jalvador.SharedLibrary.Properties.Localizable.FilterTextCSVFiles;

			if (dlg.ShowDialog(uiElement) == true)
			{
				string fileName = dlg.FileName;

				var lines = GetCSV(fileName);

				string titleStr = keyTitle;
				if (lines.Count == 0)
				{
					Jalvador.SharedLibrary.MPMessageBox.Show(MPMessageBox.Outlook.Warning, uiElement, Jalvador.SharedLibrary.Properties.Localizable.StrInformation, string.Format(Properties.Localizable.StrTheFileHasNoContentToImport_), true);
					return null;
				}

				// Check if the title header (keyTitle) is present.
				if (lines[0][0] != titleStr)
				{
					throw new ApplicationException(string.Format(Properties.Localizable.StrDataCorrupted_0_NotFound, titleStr));
				}

				data = new AlarmsItemData(validatorProvider.Controller);
				data.Classes = classes;
				if (data.Classes == null)
				{
					data.Classes = new ClassCollection(data, null);
					data.Classes.AddDefaultClasses();
				}

				ValueSetBase ds = null;

				// Create value sets
				int nameColIndex = -1; // name index in lines[0]
				// Every other header cell becomes a field in column order, with mandatory names
				// made mandatory fields.
				for (int i = 0; i < lines[0].Length; i++)
				{
					if (lines[0][i] == titleStr) // =keyTitle
					{
						nameColIndex = i;
					}
					else
					{
						string name = lines[0][i];
						ds = AlarmsItem.IsMandatoryName(name) ? (ValueSetBase)new MandatoryAlarmDataField(name, data) : (ValueSetBase)new CustomAlarmDataField(name, data);
						data.DataFields.Add(ds);
					}
				}

				if (nameColIndex < 0)
				{
					throw new ApplicationException(string.Format(Properties.Localizable.StrDataCorruptedOrBadFormat_0_, Properties.Localizable.StrNoNameFieldPresent));
				}

				// Create alarm sets
				for (int i = 1; i < lines.Count; i++)
				{
					if (lines[i].Length != lines[0].Length)
					{
						throw new ApplicationException(string.Format(Properties.Localizable.StrDataCorruptedOrBadFormat_0_, Properties.Localizable.StrDataFieldCountDiffer));
					}
					Alarm alarm = new Alarm(lines[i][nameColIndex], data);

					int k = 0;
					// k is the field index, and it skips the name column. For the header
					// "@title,@code,@raise" and the row "A1,0,x", the alarm is A1 with @code 0 and
					// @raise x.
					for (int j = 0; j < lines[i].Length; j++)
					{
						if (j == nameColIndex) { continue; }

						DataValue dv = new DataValue(alarm, data.DataFields[k], lines[i][j]);
						data.DataFields[k].AddValue(dv);
						alarm.AddValue(dv);
						k++;
					}
					data.Alarms.Add(alarm);
				}
			}

			return data;
		}

		private static string[] GetCSV_Line(string line, char[] sep)
		{
			// Only the first separator character is used.
			return CSVFile.ParseCSVLine(line, sep[0]);
		}

		private static List<string[]> GetCSV(string file)
		{
			List<string[]> lines = new List<string[]>();
			using (var reader = new StreamReader(file))
			{
				var line = string.Empty;
				var lineCount = 1;

				// lineCount is 1-based, matching the line shown in error messages. Every row must
				// have as many cells as the first one. The zero-cell check mainly catches an empty
				// first row, since a later empty row already fails the count check.
				while ((line = reader.ReadLine()) != null)
				{
					string[] values = GetCSV_Line(line, csvSep);
					if (values == null)
					{
						throw new ApplicationException(string.Format(Properties.Localizable.StrDataCorruptedAtLine_0_, lineCount));
					}

					if (lines.Count > 0 && lines[0].Length != values.Length)
					{
						throw new ApplicationException(string.Format(Properties.Localizable.StrDataCorruptedAtLine_0_1_, lineCount,
							Properties.Localizable.StrDataFieldCountDiffer));
					}
					if (values.Length == 0)
					{
						throw new ApplicationException(string.Format(Properties.Localizable.StrDataCorruptedAtLine_0_1_, lineCount,
							Properties.Localizable.StrDataFieldCountIs0));
					}

					lines.Add(values);
					lineCount++;
				}
			}

			return lines;
		}

		private List<string> GetMissingMandatoryNames()
		{
			// Returns null rather than an empty list when nothing is missing. A field counts only
			// if it is mandatory and has the exact key as its name.
			List<string> missingNames = null;
			foreach (var name in AlarmsItem.mandatoryNames)
			{
				if (!DataFields.Any(x => x.IsMandatory && x.Name.RawValue == name))
				{
					if (missingNames == null)
					{
						missingNames = new List<string>();
					}

					missingNames.Add(name);
				}
			}

			return missingNames;
		}

		public bool AddMissingMandatoryDataFields(DependencyObject uiElement)
		{
			List<string> missingNames = GetMissingMandatoryNames();
			if (missingNames != null && missingNames.Count > 0)
			{
				TaskDialogResult ret = MPMessageBox.Show(MPMessageBox.Outlook.Question, uiElement, 
					Jalvador.SharedLibrary.Properties.Localizable.StrMissingData,
					string.Format(Properties.Localizable.StrImportantDataIsMissing_0_AlarmFunctionsMayNotOperateAsExpected_, string.Join("\r\n", missingNames)),
					new string[] { Jalvador.SharedLibrary.Properties.Localizable.StrAdd, Jalvador.SharedLibrary.Properties.Localizable.StrIgnore, Jalvador.SharedLibrary.Properties.Localizable.StrCancel },
					TaskDialogResult.Choice1, true);

				// Cancel (the third choice) returns false. Ignore or any other result returns true
				// with nothing changed.
				if (ret == TaskDialogResult.Choice3)
				{
					return false;
				}
				else if (ret == TaskDialogResult.Choice1)
				{
					// Each new field is appended directly, not through AddData. It gets one
					// DataValue with a null raw value per alarm, added at the end of each alarm's
					// values to match the field's position at the end of DataFields.
					foreach (var name in missingNames)
					{
						var vs = new MandatoryAlarmDataField(name, this);
						DataFields.Add(vs);
						foreach (var alarm in Alarms)
						{
							var dv = new DataValue(alarm, vs, null);
							alarm.AddValue(dv);
							vs.AddValue(dv);
						}
					}
				}
			}

			return true;
		}

		public static AlarmsItemData CreateEmptyContent(AlarmsItem validatorProvider)
		{
			// Builds the six mandatory fields, no alarms and the default classes, then switches
			// undo collection on.
			AlarmsItemData data = new AlarmsItemData(validatorProvider.Project.Controller);

			// Add mandatory data fields
			for (int i = 0; i < mandatoryNames.Length; i++)
			{
				data.DataFields.Add(new MandatoryAlarmDataField(mandatoryNames[i], data));
			}

			// Add alarm classes
			data.Classes = new ClassCollection(data, null);
			data.Classes.AddDefaultClasses();

			data.UndoStack.IsCollecting = true;

			return data;
		}

		internal void AlarmValueChanged(IRawValue target, string oldValue)
		{
			IsModified = true;
			// Both the old and the new raw value are passed to the undo action.
			Jalvador.PlugIns.AlarmSupport.Undo.ValueChangedUndoAction.Register(UndoStack, target, oldValue, target.RawValue);
		}

		internal void AlarmNameChanging(ValueSetBase target, string newName)
		{
			IsModified = true;
			Jalvador.PlugIns.AlarmSupport.Undo.NameChangedUndoAction.Register(UndoStack, target, newName);
		}

		/// <summary>
		/// Each name kind keeps its own counter, which persists across CreateUniqueName calls.
		/// </summary>
		private NameInfo _lastCustomDataName = new NameInfo("Custom{0}");
		private NameInfo _lastMandatoryDataName = new NameInfo("Data{0}");
		private NameInfo _lastAlarmName = new NameInfo("Alarm{0}");

		/// <summary>
		/// Crerate unique name by data type.
		/// </summary>
		/// <param name="dataType">This must be one of the followings; typeof(CustomAlarmDataField), typeof(MandatoryAlarmDataField) and typeof(Alarm).</param>
		public string CreateUniqueName(Type dataType)
		{
			NameInfo target = null;
			IList<ValueSetBase> cl = null;
			int suggestedIndex = -1;

			// suggestedIndex is the count of existing sets of the requested kind, and it is used
			// only on that kind's first call. Any other type yields an empty string.
			if (dataType == typeof(CustomAlarmDataField))
			{
				target = _lastCustomDataName;
				cl = DataFields;
				suggestedIndex = DataFields.Where(x => !x.IsMandatory).Count();
			}
			else if (dataType == typeof(MandatoryAlarmDataField))
			{
				target = _lastMandatoryDataName;
				cl = DataFields;
				suggestedIndex = DataFields.Where(x => x.IsMandatory).Count();
			}
			else if (dataType == typeof(Alarm))
			{
				target = _lastAlarmName;
				cl = Alarms;
				suggestedIndex = Alarms.Count;
			}

			if (target == null || cl == null) { return string.Empty; }
			return target.NextName(cl, suggestedIndex);
		}


		/// <summary>
		/// Moves an alarm row. The moved set is read before the move, while it is still at
		/// oldIndex.
		/// </summary>
		public void MoveIngredient(int oldIndex, int newIndex)
		{
			ValueSetBase col = Alarms[oldIndex];

			// The move runs with collection off, so only the single AlarmMoveUndoAction below is
			// recorded, and only when collecting is on.
			using (new UndoStack.UndoStackIsCollectingScope(false, UndoStack))
			{
				Alarms.Move(oldIndex, newIndex);
			}

			if (UndoStack.IsCollecting)
			{
				var action = new Undo.AlarmMoveUndoAction(col, oldIndex, newIndex, string.Format(Properties.Localizable.StrRe_orderValueSet_0_, col.Name));
				UndoStack.AddAction(action);
			}

			IsModified = true;
		}

		/// <summary>
		/// Move column(data field) to new index.
		/// </summary>
		/// <param name="oldIndex"></param>
		/// <param name="newIndex"></param>
		public void MoveAlarm(int oldIndex, int newIndex)
		{
			ValueSetBase col = DataFields[oldIndex];

			// As in MoveIngredient, the move itself is not recorded; one move action is added
			// afterwards.
			using (new UndoStack.UndoStackIsCollectingScope(false, UndoStack))
			{
				DataFields.Move(oldIndex, newIndex);
			}

			if (UndoStack.IsCollecting)
			{
				var action = new Undo.AlarmMoveUndoAction(col, oldIndex, newIndex, string.Format(Properties.Localizable.StrRe_orderValueSet_0_, col.Name));
				UndoStack.AddAction(action);
			}

			IsModified = true;
		}

		/// <summary>
		/// Creates any missing values through valueFactory until there is one per cross item. It
		/// then inserts value i into cross item i at position index, and finally inserts the set
		/// itself. Adding an alarm at index 1 with 3 fields makes each field's ValueAt(1) that
		/// alarm's value. index must lie from 0 to the collection's count.
		/// </summary>
		private void AddAndLink(ValueSetBase valueSet, int index, ValueSetCollectionT<ValueSetBase> collection, ValueSetCollectionT<ValueSetBase> crossCollection, Func<int, DataValue> valueFactory)
		{
			// Expand
			while (valueSet.ValueCount < crossCollection.Count)
			{
				int valueIndex = valueSet.ValueCount; // 새로 추가되는 값의 인덱스와 갯수는 같다.
				DataValue value = valueFactory(valueIndex);
				valueSet.AddValue(value);
			}

			// Link
			for (int i = 0; i < valueSet.ValueCount; i++)
			{
				crossCollection[i].InsertValue(index, valueSet.ValueAt(i));
			}

			collection.Insert(index, valueSet);
		}

		private void RemoveAndUnLink(int index, ValueSetCollectionT<ValueSetBase> collection, ValueSetCollectionT<ValueSetBase> crossCollection)
		{
			// The undo action is built before anything is removed, while collection[index] still
			// holds the set.
			if (UndoStack.IsCollecting)
			{
				var action = new Undo.AlarmAddRemoveUndoAction(collection[index], this, Undo.AlarmAddRemoveUndoAction.Action.Remove);
				UndoStack.AddAction(action);
			}

			ValueSetBase valueSet = collection[index];

			// Unlink
			for (int i = 0; i < valueSet.ValueCount; i++)
			{
				crossCollection[i].RemoveValueAt(index);
			}

			collection.RemoveAt(index);
		}

		internal int AddData(ValueSetBase valueSet, int index, ValueSetCollectionT<ValueSetBase> collection)
		{
			int ci = index;
			// A negative index appends. With 5 alarms, index -1 becomes 5, and that index is
			// returned.
			if (index < 0)
			{
				ci = collection.Count; // append to the end
			}

			// 데이터 추가
			using (new UndoStack.UndoStackIsCollectingScope(false, UndoStack))
			{
				if (collection == _alarms)
				{
					// New Alarm
					Alarm alarm = valueSet as Alarm;
					if (alarm != null)
					{
						AddAndLink(valueSet, ci, collection, _dataFields, (valueIndex) => new DataValue(alarm, _dataFields[valueIndex], null));
					}
				}
				else
				{
					// New DataField, add all alarm values for new data field
					AddAndLink(valueSet, ci, collection, _alarms, (valueIndex) => new DataValue(_alarms[valueIndex], valueSet, null));
				}

				// Initialize default values
				for (int i = 0; i < valueSet.ValueCount; i++)
				{
					DataValue value = valueSet.ValueAt(i);
					if (value.RawValue == null) { value.RawValue = value.GetDefaultValue(); }
				}
			}

			if (UndoStack.IsCollecting)
			{
				var action = new Undo.AlarmAddRemoveUndoAction(valueSet, this, Undo.AlarmAddRemoveUndoAction.Action.Add);
				UndoStack.AddAction(action);
			}

			return ci;
		}

		public ValueSetBase CreateData(string name, int index, Type type)
		{
			ValueSetCollectionT<ValueSetBase> col = null;
			ValueSetBase valueSet = null;

			if (type == typeof(CustomAlarmDataField))
			{
				col = DataFields;
				valueSet = new CustomAlarmDataField(name, this);
			}
			else if (type == typeof(MandatoryAlarmDataField))
			{
				col = DataFields;
				valueSet = new MandatoryAlarmDataField(name, this);
			}
			else if (type == typeof(Alarm))
			{
				// For alarms, index must be from 0 to Alarms.Count, so -1 throws here. Field
				// indexes are not checked here, and -1 appends. Unknown types return null without
				// adding anything.
				if (index < 0 || index > Alarms.Count) { throw new IndexOutOfRangeException("index"); }

				col = Alarms;
				valueSet = new Alarm(name, this);
			}
			else
			{
				return null;
			}

			AddData(valueSet, index, col);

			// Validation is enabled only after the set and its default values are in place.
			valueSet.ValidationEnabled = true;
			return valueSet;
		}

		public bool RemoveData(ValueSetBase valueSet, int index, ValueSetCollectionT<ValueSetBase> collection)
		{
			// Returns false without changes when the set cannot be deleted.
			if (!valueSet.CanDelete) { return false; }

			bool undoGroupOpened = false;
			try
			{
				if (UndoStack.IsCollecting)
				{
					var isData = valueSet.IsMandatory;
					// Open a undo group.
					undoGroupOpened = UndoStack.OpenGroup(isData ? Properties.Localizable.StrRemoveDataField : Properties.Localizable.StrRemoveAlarm);
				}

				if (collection == Alarms)
				{
					if (valueSet is Alarm) { RemoveAndUnLink(index, collection, DataFields); }
				}
				else
				{
					RemoveAndUnLink(index, collection, Alarms);
				}
			}
			finally
			{
				// The group is closed in finally, so it is closed even if the removal throws.
				if (undoGroupOpened)
				{
					UndoStack.CloseGroup();
				}
			}

			return true;
		}

		private bool _isModified;

		/// <summary>
		/// Hands out names from a template with a counter that only searches upward from where it
		/// last stopped.
		/// </summary>
		private class NameInfo
		{
			int lastIndex;
			string nameTemplate;

			public NameInfo(string nTemplate)
			{
				lastIndex = -1;
				nameTemplate = nTemplate;
			}

			/// <summary>
			/// On the first call the counter starts at suggestedIndex. It tries names until none in
			/// the collection match, then steps back one, so the next call starts at the returned
			/// number. For "Alarm{0}" starting at 2 with Alarm2 taken, it returns Alarm3 and keeps
			/// the counter at 3.
			/// </summary>
			public string NextName(IList<ValueSetBase> collection, int suggestedIndex)
			{
				if (lastIndex < 0) { lastIndex = suggestedIndex; } // .NET의 컬레션에서 이름이 맨 뒤에서 중간에 삽입되는 경우 뒤(또는 삭제되는 경우 앞)의 이름도 (+1)로 명칭을 변경한다면, 원래 부터 100개인 경우, Index 100로 명칭 생성 후에, 중간의 한개를 삭제하면, 100번째 Index은 한개 앞으로 당겨진다.

				string name = null;
				do
				{
					name = string.Format(nameTemplate, lastIndex++);
				} while (collection.Any(x => x.Name?.RawValue == name));

				lastIndex--;
				return name;
			}
		}
	}
}
