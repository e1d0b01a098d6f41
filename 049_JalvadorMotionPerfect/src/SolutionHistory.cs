/*
 * Keeps an ordered in-memory list of opened solutions and persists it as an XML file named
 * Solutions.hry in the application data folder. The root element is Solutions with a
 * HistoryImported attribute. Save always writes that attribute as true, HistoryExists reads it to
 * tell whether a saved history is present, and Load appends each Solution child through
 * AddSolution. AddSolution never duplicates an entry: a match found by IsSame is moved to the end,
 * so the end of the list holds the most recently added solution. Import seeds the list from
 * settings entries and may ask the user to open the solution manager window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;


namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// The MotionPerfect Solution history.  Represents all solutions opened with MotionPerfect.
	/// </summary>
	public class SolutionHistory
		: Singleton<SolutionHistory>
	{
		/// <summary>
		/// Gets a value indicating whether the solution history exists.
		/// </summary>
		public bool HistoryExists
		{
			// Returns true only for a readable file whose root is Solutions and whose
			// HistoryImported attribute parses as true. A missing file, a different root, or a
			// missing or unparsable attribute gives false, and load errors are logged rather than
			// thrown.
			get
			{
				string historyAbsPath = s_HistoryAbsPath;

				if (File.Exists(historyAbsPath))
				{
					try
					{
						XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.Load(historyAbsPath);

						if (xmlDoc.DocumentElement == null ||
							xmlDoc.DocumentElement.Name != _keySolutions)
						{
							return false;
						}

						bool historyImported = false;

						string startVal = xmlDoc.DocumentElement.GetAttribute(_keyHistoryImported);

						return
							!string.IsNullOrEmpty(startVal) &&
							bool.TryParse(startVal, out historyImported) && historyImported;
					}
					catch (Exception ex)
					{
						AppLog.LogException("Checking solution history failed", ex);
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Gets the solution history.
		/// </summary>
		public IEnumerable<SolutionHistoryItem> History
		{
			get { return _history; }
		}

		/// <summary>
		/// Loads the solution history.
		/// </summary>
		public void Load()
		{
			// Items are appended to the current list, not replacing it. An error is logged and
			// ends the read, leaving any items already added in place.
			string historyAbsPath = s_HistoryAbsPath;

			if (File.Exists(historyAbsPath))
			{
				try
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.Load(historyAbsPath);

					if
					(
						xmlDoc.DocumentElement == null ||
						xmlDoc.DocumentElement.Name != _keySolutions
					)
						throw new ApplicationException(Localizable.ErrUnexpectedXmlContent);

					foreach (XmlElement itemNode in xmlDoc.DocumentElement.ChildNodes)
					{
						// Only Solution elements are read, and an item is kept only when its
						// LoadFromXml reports success.
						if (itemNode.Name == "Solution")
						{
							SolutionHistoryItem item = new SolutionHistoryItem(string.Empty);
							if (item.LoadFromXml(itemNode))
								AddSolution(item);
						}
					}
				}
				catch (Exception ex)
				{
					AppLog.LogException("Failed to load solution history", ex);
				}
			}
		}

		/// <summary>
		/// Asks with Yes as the default button and returns true only when the user answers Yes.
		/// </summary>
		private static bool PromptToOpenSolutionManagerWindow(Version mostRecentVersion)
		{
			return MessageBox.Show
			(
				string.Format
				(
					LocalResources.StringTable.StrMotionPerfectDetectedSolutionUsedByMoreRecentSoftwareVersionIsDifferent,
					mostRecentVersion.ToString()
				),
				LocalResources.StringTable.TitleOpenSolutionManagerWindow,
				MessageBoxButton.YesNo,
				MessageBoxImage.Question,
				MessageBoxResult.Yes
			)
			==
			MessageBoxResult.Yes;
		}

		/// <summary>
		/// Imports solution history from existing user settings.
		/// </summary>
		/// <param name="recentSolutionsFromSettings">The recent solutions from settings (if any).</param>
		/// <param name="currentSolution">Specifies the current solution path.</param>
		/// <returns>A value indicating whether the history was imported.</returns>
		public bool Import(IEnumerable<KeyValuePair<Version, string>> recentSolutionsFromSettings, string currentSolution)
		{
			// Insert each recent solution into our history
			bool promptToOpenSolutionManagerWindow = false;

			Version mostRecentVersion = null;

			if (recentSolutionsFromSettings != null)
			{
				// Only the Revision component of this fixed version is compared below.
				Version firstMostRecentSolutionVersion = new Version("5.6.1.32404");

				foreach (KeyValuePair<Version, string> recentSolution in recentSolutionsFromSettings)
				{
					SolutionHistoryItem item = new SolutionHistoryItem(recentSolution.Value);
					AddSolution(item);

					// The flag is recomputed for every entry whose revision is newer than the
					// threshold, so the last such entry decides. It is set when that entry's path
					// differs from currentSolution, ignoring case. For example, with revisions
					// 32000 (path A) and 33000 (path B) and current path B, only the second entry
					// counts and its path matches, so there is no prompt.
					if (firstMostRecentSolutionVersion.Revision < recentSolution.Key.Revision)
					{
						promptToOpenSolutionManagerWindow = string.Compare(currentSolution, recentSolution.Value, true) != 0;
					}

					// Tracks the version with the highest Revision for the prompt text. Other
					// version components are ignored.
					if (mostRecentVersion == null || mostRecentVersion.Revision < recentSolution.Key.Revision)
					{
						mostRecentVersion = recentSolution.Key;
					}
				}
			}

			// The prompt is shown only when the flag is set, so the result is true only when it
			// was shown and answered Yes. A null sequence gives false.
			return promptToOpenSolutionManagerWindow && PromptToOpenSolutionManagerWindow(mostRecentVersion);
		}

		/// <summary>
		/// Saves the solution history
		/// </summary>
		public void Save()
		{
			try
			{
				// FileMode.Create replaces any previous history file.
				using (FileStream fs = new FileStream(s_HistoryAbsPath, FileMode.Create, FileAccess.ReadWrite))
				using (XmlTextWriter xmlWriter = new XmlTextWriter(fs, System.Text.Encoding.UTF8))
				{
					xmlWriter.Formatting = Formatting.Indented;
					xmlWriter.Indentation = 4;
					xmlWriter.WriteStartDocument();
					xmlWriter.WriteStartElement(_keySolutions);

					// Marks the file so HistoryExists reports true on later runs.
					xmlWriter.WriteAttributeString(_keyHistoryImported, true.ToString());

					foreach (SolutionHistoryItem item in _history)
					{
						item.SaveAsXml(xmlWriter);
					}

					xmlWriter.WriteEndElement();
					xmlWriter.Flush();
					xmlWriter.WriteEndDocument();
				}
			}
			catch (Exception ex)
			{
				// Convert the exception to one we can display
				throw new ApplicationException(LocalResources.StringTable.ErrSaveWorkHistory, ex);
			}
		}

		/// <summary>
		/// Adds a solution to the history (or moves it to the end if it's already present).
		/// </summary>
		/// <param name="item">The item.</param>
		public void AddSolution(SolutionHistoryItem item)
		{
			// Matching uses IsSame, not reference equality. When a match is found, the existing
			// instance is kept and moved to the end, and the passed item is not added.
			SolutionHistoryItem existing = _history.FirstOrDefault
			(
				(i) =>
				{
					return i.IsSame(item);
				}
			);

			if (existing != null)
			{
				_history.Move(_history.IndexOf(existing), _history.Count - 1);
				return;
			}

			_history.Add(item);
		}

		#region Private members

		private ObservableCollection<SolutionHistoryItem> _history = new ObservableCollection<SolutionHistoryItem>();

		#endregion //Private members

		#region Private constants

		/// <summary>
		/// Absolute path of the history file used by HistoryExists, Load and Save.
		/// </summary>
		private static readonly string s_HistoryAbsPath = System.IO.Path.Combine
		(
			Jalvador.AppFolders.s_AppDataAbsFolder,
			"Solutions.hry"
		);

		private const string s_HistoryFile = "Solutions.hry";
		private const string _keySolutions = "Solutions";
		private const string _keyHistoryImported = "HistoryImported";

		#endregion //Private constants
	}
}
