using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Writes values saved by ExportValuesWindow in list (index;value) or CSV (index,value) form
	/// back to the controller's VRs or TABLE.
	/// </summary>
	public partial class ImportValuesWindow : TWindow, IHelp
	{
		private readonly Controller _controller;
		private readonly List<KeyValuePair<int, double>> _values = new List<KeyValuePair<int, double>>();

		/// <summary>
		/// Static, so the folder is shared by every instance of the window.
		/// </summary>
		private static string _lastFolder = null;

		public string HelpKeyword => "MotionPerfect";

		public string FileName { get; private set; }

		public int ValueCount => _values.Count;

		public ImportValuesWindow(Controller c)
		{
			_controller = c;
			DataContext = this;
			InitializeComponent();
		}

		/// <summary>
		/// Asks for the file and reads its values; false when the user cancels or loading fails. A
		/// line that is not "index;value" or "index,value" asks ImportErrorAction: Skip and Skip all
		/// go on, Abort returns false. Values are read in the current culture, as the export writes
		/// them; only the first separator splits a line.
		/// </summary>
		public bool BrowseAndLoad()
		{
			var od = new FileOpenDialog(_lastFolder);
			od.Filter = StringTable.FilterImportExportValues;
			if (!(od.ShowDialog() ?? false))
				return false;
			_lastFolder = Path.GetDirectoryName(od.FileName);
			string[] lines;
			try
			{
				if (string.Compare(Path.GetExtension(od.FileName), ".bas", true) == 0)
					throw new ApplicationException(string.Format(StringTable.StrCannotLoad0, od.FileName));
				lines = File.ReadAllLines(od.FileName);
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
				return false;
			}

			_values.Clear();
			bool skipAll = false;
			int lineNumber = 0;
			foreach (string line in lines)
			{
				lineNumber++;
				if (string.IsNullOrWhiteSpace(line))
					continue;
				string[] parts = line.Split(new char[] { ';', ',' }, 2);
				int index;
				double value;
				if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out index)
					|| !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value))
				{
					if (skipAll)
						continue;
					ImportErrorAction action = null;
					MPMessageBox.Show(MPSingletons.MainWindow.Window, d =>
					{
						action = new ImportErrorAction(d.dlg.TaskDialogWindow, string.Format("{0} ({1})", od.FileName, lineNumber), line);
						d.outlook = MPMessageBox.Outlook.Error;
						d.header = action.ErrorMessage;
						d.content = action;
						// No stock buttons; the control's Abort, Skip and Skip all close the dialog.
						d.button = TaskDialogButton.None;
					});
					if (action.Action == ImportErrorAction.ActionType.Abort)
						return false;
					skipAll = action.Action == ImportErrorAction.ActionType.SkipAll;
					continue;
				}
				_values.Add(new KeyValuePair<int, double>(index, value));
			}
			FileName = od.FileName;
			return true;
		}

		private void Import_Click(object sender, RoutedEventArgs e)
		{
			bool toTable = __objTABLE.IsChecked == true;
			try
			{
				CancelableOperation.ExecuteInThread(oc =>
				{
					CancelableOperation.Progress.LogMessage(StringTable.StrWritingValues);
					foreach (var v in _values)
					{
						if (oc.Cancel)
							break;
						bool ok = toTable ? TABLE.ExecuteSet(_controller.CommandQueue, new TABLE.RangeSet_t(v.Key, v.Value), oc)
										  : VR.ExecuteSet(_controller.CommandQueue, v.Key, v.Value, oc);
						if (!ok)
							throw new ApplicationException(string.Format("{0}({1})", toTable ? "TABLE" : "VR", v.Key));
					}
				}, new SimpleCommunicationsContext());
				DialogResult = true;
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
			}
		}
	}
}
