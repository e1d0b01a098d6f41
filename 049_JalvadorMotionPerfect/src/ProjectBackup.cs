using System;
using System.IO;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Represents a list of ProjectBackup objects.
	/// </summary>
	public class ProjectBackupCollection : ObservableCollectionEx<ProjectBackup>
	{
		/// <summary>
		/// Returns the backup with the greatest Time, or null when empty; on equal times the
		/// earliest in the list wins.
		/// </summary>
		public ProjectBackup GetLatest()
		{
			if(this.Count == 0)
			{
				return null;
			}
			ProjectBackup result = this[0];
			foreach(ProjectBackup b in this)
			{
				if(b.Time > result.Time)
				{
					result = b;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Represents a project backup
	/// </summary>
	public class ProjectBackup : NotifyPropertyChangedBase
	{
		#region data

		/// <summary>
		/// Folder name under the opened project folder into which backups are saved
		/// </summary>
		public const string s_BackupFolder = "Backup";

		/// <summary>
		/// Extension of the file that stores backup info
		/// </summary>
		public const string s_BackupExtension = ".bckp";

		private const string _keyBackup = "Backup";
		private const string _keyName = "Name";
		private const string _keyTime = "Time";
		private const string _keyTotalCRC = "TotalCRC";
		private const string _keyUserBackup = "UserBackup";

		/// <summary>
		/// Used only when a caller-supplied prefix names the backup, e.g. prefix "pre-" gives
		/// "pre-2024.05.01-13.45.10".
		/// </summary>
		private const string _timeFormat = "yyyy.MM.dd-HH.mm.ss";

		/// <summary>
		/// Format to create the backup folder for user (forced) backup
		/// </summary>
		private const string _userFolderFormat = @"\u\s\e\r-yyyy.MM.dd-HH.mm.ss";

		/// <summary>
		/// Format to create the backup folder for auto (MotionPerfect) backup
		/// </summary>
		private const string _autoFolderFormat = @"\a\u\t\o-yyyy.MM.dd-HH.mm.ss";

		private string _name;
		private bool _isUserBackup;

		#endregion

		#region public properties

		public string FolderName { get; private set; }
		public DateTime Time { get; private set; }
		public string Name
		{
			get
			{
				// With no stored name the backup shows its time instead.
				if(string.IsNullOrEmpty(_name))
				{
					return Time.ToString();
				}
				return _name;
			}
			private set
			{
				if(_name != value)
				{
					_name = value;
					NotifyPropertyChanged(_keyName);
					NotifyPropertyChanged(nameof(NameAndTime));
				}
			}
		}
		public string NameAndTime
		{
			get
			{
				return string.Format(StringTable.FormatTwoFields, Name, Time.ToString(StringTable.StrDateAndTimeFormat));
			}
		}
		public Project Project { get; private set; }
		public ushort TotalCRC { get; private set; }
		public bool IsUserBackup
		{
			get
			{
				return _isUserBackup;
			}
			set
			{
				if(_isUserBackup != value)
				{
					_isUserBackup = value;
					NotifyPropertyChanged(nameof(IsUserBackup));
				}
			}
		}

		#endregion

		private ProjectBackup(Project project, string folderName, DateTime time, bool isUserBackup, string note)
		{
			Project = project;
			FolderName = folderName;
			IsUserBackup = isUserBackup;
			Time = time;
			Name = note;
		}


		#region static methods

		#region creation and load and cleanup methods

		public static ProjectBackup BackupProject(Project p, string note, bool userInvoked)
		{
			if(!p.IsProject)
			{
				return null;
			}
			DateTime time = DateTime.Now;
			string folderName = time.ToString(userInvoked ? _userFolderFormat : _autoFolderFormat);
			ProjectBackup pb = new ProjectBackup(p, folderName, time, userInvoked, note);
			string folder = pb.GetBackupFolderPath();
			try
			{
				// Saving the copy would otherwise change the project's dirty flag, so it is saved
				// and restored around the write.
				bool dirty = p.IsDirty;
				// Every component except Controller is written to the backup folder.
				p.SaveContentToFolder(folder, ~ProjectComponent.RemoteContentsFile);
				p.IsDirty = dirty;
				pb.TotalCRC = Project.GetProjectCRC(Project.FileFromFolder(folder));
				pb.UpdateInfo();
				return pb;
			}
			catch(Exception ex)
			{
				// A failed backup leaves no partial folder behind; the error is logged and null
				// returned instead of thrown.
				DeleteBackup(folder);
				Logger.LogMessage(LogMessageType.Error, string.Format(StringTable.StrCannotCreateBackup_0_, ex.Message), ex);
				return null;
			}
		}
		public static ProjectBackup ReadFromFolder(Project p, string projectFolder)
		{
			try
			{
				string fileName = GetBackupInfoFile(projectFolder);
				XmlDocument doc = new XmlDocument();
				doc.Load(fileName);
				string folderName = Path.GetFileName(projectFolder);
				// Time and the user flag are placeholders overwritten by LoadFromXml.
				ProjectBackup pb = new ProjectBackup(p, folderName, DateTime.Now, false, null);  // populate from xml later
				pb.LoadFromXml(doc.DocumentElement);
				return pb;
			}
			catch(Exception ex)
			{
				throw new ApplicationException(string.Format(StringTable.StrErrorInBackupRead_0_, ex.Message));
			}
		}
		public void LoadFromXml(XmlElement element)
		{
			if(element == null || element.Name != _keyBackup)
			{
				throw new ApplicationException(SharedLibrary.Properties.Localizable.ErrUnexpectedXmlContent);
			}
			Name = element.GetAttribute(_keyName);
			// RoundtripKind keeps the DateTimeKind that SaveInfoAsXml wrote, so the time reads
			// back as it was saved.
			Time = XmlConvert.ToDateTime(element.GetAttribute(_keyTime), XmlDateTimeSerializationMode.RoundtripKind);
			TotalCRC = ushort.Parse(element.GetAttribute(_keyTotalCRC));
			string attr = element.GetAttribute(_keyUserBackup);
			bool isUserBackup = false;
			if(!string.IsNullOrEmpty(attr))
			{
				// A missing or unparsable UserBackup attribute leaves the backup marked as auto.
				bool.TryParse(attr, out isUserBackup);
			}
			IsUserBackup = isUserBackup;
		}


		/// <summary>
		/// Delete the specified backup
		/// </summary>
		/// <param name="path">Backup folder path</param>
		/// <returns></returns>
		public static bool DeleteBackup(string path)
		{
			if(Directory.Exists(path))
			{
				try
				{
					// Failures are swallowed; the caller only learns of them from the false
					// result.
					Directory.Delete(path, true);
					return true;
				}
				catch(Exception)
				{
				}
			}
			return false;
		}
		#endregion

		#region path methods
		public static string GetBackupOwnerPath(string backupFileName, IProjectManager projectManager)
		{
			DirectoryInfo dirInfo = Directory.GetParent(backupFileName); // Backup folder
			if(dirInfo != null)
			{
				dirInfo = dirInfo.Parent;  // Project folder
				if(dirInfo != null && dirInfo.Name == s_BackupFolder)
				{
					DirectoryInfo projectFolderInfo = dirInfo.Parent;     // Folder of the project owning the backup
					if(projectFolderInfo != null && projectManager.FolderContainsProject(projectFolderInfo.FullName))
					{
						// OK - this indeed looks to be a backup folder. Let us build the path of the project file
						string projectFilePath = Project.FileFromFolder(projectFolderInfo.FullName);
						if(File.Exists(projectFilePath))
						{
							return projectFilePath;
						}
					}
				}
			}
			return null;
		}

		///  get full path to this backup's file
		public string GetBackupFolderPath()
		{
			return Path.Combine(GetBackupsFolderPath(Project), FolderName);
		}
		public string GetBackupFolderPath(string pathProject)
		{
			return Path.Combine(GetBackupsFolderPath(pathProject), FolderName);
		}

		///  get full path to this project's backup foler
		public static string GetBackupsFolderPath(string pathProject)
		{
			return Path.Combine(pathProject, s_BackupFolder);
		}
		public static string GetBackupsFolderPath(Project project)
		{
			if(project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}
			return GetBackupsFolderPath(Project.FolderFromFile(project.FileName));
		}

		#endregion

		#endregion

		/// <summary>
		/// Reflects the ProjectBackup object to the file
		/// </summary>
		public void UpdateInfo()
		{
			SaveInfoAsXml(GetBackupInfoFile(), Name, Time, TotalCRC, IsUserBackup);
		}
		private static void SaveInfoAsXml(string backupInfoFile, string name, DateTime time, ushort totalCRC, bool isUserBackup)
		{
			// FileMode.Create truncates an existing info file, so each call rewrites it whole.
			using(FileStream backupFile = new FileStream(backupInfoFile, FileMode.Create, FileAccess.ReadWrite))
			{
				using(XmlTextWriter xmlWriter = new XmlTextWriter(backupFile, System.Text.Encoding.UTF8))
				{
					xmlWriter.Formatting = Formatting.Indented;
					xmlWriter.Indentation = 4;

					xmlWriter.WriteStartDocument();
					xmlWriter.WriteStartElement(_keyBackup);
					xmlWriter.WriteAttributeString(_keyName, name);
					xmlWriter.WriteAttributeString(_keyTime, XmlConvert.ToString(time, XmlDateTimeSerializationMode.RoundtripKind));
					xmlWriter.WriteAttributeString(_keyTotalCRC, totalCRC.ToString());
					xmlWriter.WriteAttributeString(_keyUserBackup, isUserBackup.ToString());
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
				}
			}
		}
		private string GetBackupInfoFile()
		{
			return GetBackupInfoFile(GetBackupFolderPath());
		}
		private static string GetBackupInfoFile(string backupFolder)
		{
			return Path.ChangeExtension(Project.FileFromFolder(backupFolder), s_BackupExtension);
		}

		#region Renaming

		/// <summary>
		/// Rename the backup. Please, make sure the name doesn't coincide with any existing backup
		/// </summary>
		/// <param name="name">New name</param>
		public void Rename(string name)
		{
			if(string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}
			// Renaming always turns the backup into a user backup, which may move its folder to
			// the "user-" prefix before the info file is rewritten in the new location.
			Name = name;
			IsUserBackup = true;
			CorrectFolderName();
			UpdateInfo();
		}

		#endregion

		#region Consistency checks, managing of backups

		/// <summary>
		/// Called from the UI thread, creates the backup
		/// </summary>
		/// <param name="projectFilePath"></param>
		/// <param name="note"></param>
		/// <param name="backupFileNamePrefix">If this parameter is not null or empty, it is used as the prefix of the backup filename
		/// and only backups with this prefix are considered by the LimitBackups method</param>
		public static void CreateBackup(string projectFilePath, string note, string backupFileNamePrefix)
		{
			if(!File.Exists(projectFilePath))
			{
				throw new ArgumentException(StringTable.StrInvalidProjectPath, nameof(projectFilePath));
			}
			DateTime creationTime = DateTime.Now;
			string projectFolder = Path.GetDirectoryName(projectFilePath);
			string projectFileName = Path.GetFileName(projectFilePath);
			// Without a prefix the folder is "user-" plus the timestamp; the prefix also filters
			// which folders LimitBackups counts.
			string backupFileName = string.IsNullOrWhiteSpace(backupFileNamePrefix) ? creationTime.ToString(ProjectBackup._userFolderFormat) : backupFileNamePrefix + creationTime.ToString(_timeFormat);
			string backupsFolder = ProjectBackup.GetBackupsFolderPath(projectFolder);
			string backupFolder = Path.Combine(backupsFolder, backupFileName);
			if(!Project.CopyDirectory(projectFolder, backupFolder, true /*recursive*/, true, fileName => 
				{ 
					string name = Path.GetFileName(fileName); 
					// Skips hidden entries starting with '.' and the Backup folder itself, so
					// backups are never copied into new backups.
					return name.Length > 0 && name[0] != '.' && !string.Equals(name, ProjectBackup.s_BackupFolder, StringComparison.OrdinalIgnoreCase); 
				}, null))
			{
				// could not copy all files (locked?)
				throw new ApplicationException(StringTable.StrCannotCopyFolderContent);
			}

			// rename project file
			string srcFile = Path.Combine(backupFolder, projectFileName);
			// The project file and its companion files are renamed to match the backup folder
			// name, so the folder name alone locates them.
			string dstFile = Path.Combine(backupFolder, backupFileName + ".mpv3prj");

			MoveOrDeleteFileFromBackup(srcFile, dstFile, null, true);
			MoveOrDeleteFileFromBackup(srcFile, dstFile, ".mpv3ic", true);
			MoveOrDeleteFileFromBackup(srcFile, dstFile, ".user", true);
			MoveOrDeleteFileFromBackup(srcFile, dstFile, ".mpv3rc", true);
			MoveOrDeleteFileFromBackup(srcFile, dstFile, ".mpv3dlt", true);

			// write info file
			string backupInfoFilePath = GetBackupInfoFile(backupFolder);
			// The CRC is taken from the live project file, not the copy.
			ushort crc = Project.GetProjectCRC(projectFilePath);
			SaveInfoAsXml(backupInfoFilePath, note, creationTime, crc, true);

			LimitBackups(backupsFolder, backupFileNamePrefix);
		}

		/// <summary>
		/// Called from the UI thread, removes obsolete backups
		/// </summary>
		/// <param name="backupsFolder">Backup folder path</param>
		/// <param name="backupFileNamePrefix">Prefix of the backups to be limited</param>
		public static void LimitBackups(string backupsFolder, string backupFileNamePrefix)
		{
			CancelableOperation.ExecuteInUIContext(
			(ICommunicationsContext oc) =>
			{
				CancelableOperation.Progress.LogMessage(StringTable.StrRemovingBackups);
				try
				{
					// The prefix filter is a plain wildcard; with no prefix every backup folder
					// counts toward the limit.
					string[] directories = Directory.GetDirectories(backupsFolder, $"{backupFileNamePrefix}*");
					int maxBackupCount = Properties.ProjectBackupSettings.Default.MaxProjectBackupCount;
					if(directories.Length > maxBackupCount)
					{
						// ordinal comparison of the timestamps sorts the folders from the oldest to the newest one
						using(SimpleProgressHelper progressHelper = new SimpleProgressHelper(CancelableOperation.Progress, true, true))
						{
							// Names end with a fixed-width timestamp, so ordinal sort of that
							// ending puts the oldest first and the first Length minus
							// maxBackupCount entries are deleted.
							Array.Sort(directories, (a, b) => string.CompareOrdinal(GetFolderTimeKey(a), GetFolderTimeKey(b)));
							// remove the oldest n projects
							for(int i = 0, count = directories.Length - maxBackupCount; i < count; i++)
							{
								// Integer percentage, e.g. deleting 4 folders reports 25, 50, 75,
								// 100.
								CancelableOperation.Progress.Percentage = (100 * (i + 1) / (count));
								DeleteBackup(Path.Combine(backupsFolder, directories[i]));
							}
						}
					}
				}
				catch(Exception ex)
				{
					Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
				}
			}, 500);
		}

		public static void RestoreBackup(string projectFilePath, string backupFileName, ProjectComponent components)
		{
			if(!File.Exists(projectFilePath))
			{
				throw new ArgumentException(StringTable.StrInvalidProjectPath, nameof(projectFilePath));
			}
			if(string.IsNullOrEmpty(backupFileName))
			{
				throw new ArgumentException(StringTable.StrInvalidBackupFileName, nameof(backupFileName));
			}
			string projectFolder = Path.GetDirectoryName(projectFilePath);
			string projectFileName = Path.GetFileName(projectFilePath);
			string backupsFolder = ProjectBackup.GetBackupsFolderPath(projectFolder);
			string backupFolder = Path.Combine(backupsFolder, backupFileName);
			// The backup folder is copied over the project folder; its files then carry the backup
			// name and are renamed back to the project file name.
			if(!Project.CopyDirectory(backupFolder, projectFolder, true /*recursive*/, true, null, null))
			{
				// could not copy all files (locked?)
				throw new ApplicationException(StringTable.StrCannotCopyFolderContent);
			}
			// rename project file
			string srcFile = Path.Combine(projectFolder, backupFileName + ".mpv3prj");
			string dstFile = Path.Combine(projectFolder, projectFileName);

			MoveOrDeleteFileFromBackup(srcFile, dstFile, null, true);
			// Component files not requested are deleted from the project folder instead of
			// renamed, since the copy already placed them there.
			MoveOrDeleteFileFromBackup(srcFile, dstFile, ".mpv3ic", components.HasFlag(ProjectComponent.IO));
			MoveOrDeleteFileFromBackup(srcFile, dstFile, ".user", components.HasFlag(ProjectComponent.IO));
			MoveOrDeleteFileFromBackup(srcFile, dstFile, ".mpv3rc", components.HasFlag(ProjectComponent.IO));
			MoveOrDeleteFileFromBackup(srcFile, dstFile, ".mpv3dlt", components.HasFlag(ProjectComponent.Files));

			// remove the backup file
			File.Delete(Path.ChangeExtension(srcFile, s_BackupExtension));
		}
		private static void MoveBackupFolder(string oldFolderPath, string newFolderName)
		{
			string oldPath = oldFolderPath;
			string newPath = Path.Combine(Path.GetDirectoryName(oldPath), newFolderName);

			// The folder is moved first, so the files are renamed inside the new path.
			Directory.Move(oldPath, newPath);

			// and rename the files themselves
			string oldName = Path.GetFileName(oldPath);
			string srcFile = Path.Combine(newPath, oldName + ".mpv3prj");
			string dstFile = Path.Combine(newPath, newFolderName + ".mpv3prj");

			MoveOrDeleteFileFromBackup(srcFile, dstFile, null, true);
			MoveOrDeleteFileFromBackup(srcFile, dstFile, ".mpv3ic", true);
			MoveOrDeleteFileFromBackup(srcFile, dstFile, ".user", true);
			MoveOrDeleteFileFromBackup(srcFile, dstFile, ".mpv3rc", true);
			MoveOrDeleteFileFromBackup(srcFile, dstFile, ".mpv3dlt", true);
			MoveOrDeleteFileFromBackup(srcFile, dstFile, s_BackupExtension, true);
		}
		private static void MoveOrDeleteFileFromBackup(string srcFile, string dstFile, string newExt, bool move)
		{
			if(!string.IsNullOrEmpty(newExt))
			{
				srcFile = Path.ChangeExtension(srcFile, newExt);
				dstFile = Path.ChangeExtension(dstFile, newExt);
			}
			if(move)
			{
				if(File.Exists(srcFile))
				{
					if(File.Exists(dstFile))
					{
						// The destination is deleted first because File.Move fails when the target
						// exists.
						File.Delete(dstFile);
					}
					File.Move(srcFile, dstFile);
				}
			}
			else
			{
				if(File.Exists(srcFile))
				{
					File.Delete(srcFile);
				}
			}
		}

		private void CorrectFolderName()
		{
			// do not modify the folder name if it already starts with the prefix of this backup kind,
			// otherwise replace the prefix of the other kind or insert the prefix
			string oldName = FolderName;
			string sysFolderPrefix = GetFolderPrefix(!IsUserBackup);
			string userFolderPrefix = GetFolderPrefix(IsUserBackup);
			// Already carrying this kind's prefix, so the folder stays as is.
			if(oldName.StartsWith(userFolderPrefix, StringComparison.InvariantCultureIgnoreCase))
			{
				// do not modify
				return;
			}

			string newName;
			if(oldName.StartsWith(sysFolderPrefix, StringComparison.InvariantCultureIgnoreCase))
			{
				// Replace acts on every occurrence of the other prefix, not just the leading one.
				newName = oldName.Replace(sysFolderPrefix, userFolderPrefix);
			}
			else
			{
				// insert the user-xxxxx prefix without replacement
				newName = userFolderPrefix + oldName;
			}
			// FolderName is updated only after the move succeeds, keeping it in step with the
			// disk.
			MoveBackupFolder(GetBackupFolderPath(), newName);
			FolderName = newName;
		}
		private static string GetFolderTimeKey(string folderPath)
		{
			string name = Path.GetFileName(folderPath);
			return name.Length >= _timeFormat.Length ? name.Substring(name.Length - _timeFormat.Length) : name;
		}
		private string GetFolderPrefix(bool isUserBackup)
		{
			return isUserBackup ? "user-" : "auto-";
		}

		#endregion
	}
}
