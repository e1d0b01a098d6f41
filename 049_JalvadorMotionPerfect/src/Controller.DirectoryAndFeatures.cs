/*
 * Handles the controller's program directory and the copying of its files to and from this
 * machine. RecoverControllerDirectory copies supported programs to the temp folder, clears the
 * directory with NEW ALL and sends the copies back. DownloadContents saves programs, hidden files
 * and SD card files into a local folder, and DownloadAndZipContents zips that folder.
 * ParseDirResponse turns a DIR reply into one callback per entry, and both of those paths use it.
 * SD card access holds mcLocker and uses mcProjectItemsFolderChanger, which switches the card's
 * current folder and later restores it. Feature holds one feature's state for binding, and
 * AxisInfoFetcher keeps a reference-counted list of axis parameter names.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ProgramProtocol;
using ProgramEntry = Jalvador.CommunicationsLibrary.ProgramProtocol.ProgramEntry;
using static Jalvador.CommunicationsLibrary.PRMBLK;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using baseController_t = Jalvador.SharedLibrary.XSD.baseController_t;

namespace Jalvador.MotionPerfect
{
	public partial class Controller : NotifyPropertyChangedBase, IController, IGroupManager, IDisposable
	{
		#region Statics & Constructors
		/// <summary>
		/// Splits a version such as "1.0010002003" into major "1", minor "0010", revision "002" and
		/// rc "003"; the last three groups take fixed digit counts after the dot.
		/// </summary>
		private static readonly Regex s_regexVersion = new Regex(@"(?<major>\d+)\.(?<minor>\d\d\d\d)(?<revision>\d\d\d)(?<rc>\d\d\d)", RegexOptions.Compiled);
		/// <summary>
		/// Accepts only a name directly under \MC_FILES: "\MC_FILES\A.BAS" gives name "A.BAS",
		/// while "\MC_FILES\X\A.BAS" fails because the name group allows no backslash.
		/// </summary>
		private static Regex _mcFilesPath = new Regex(@"^\\MC_FILES\\(?<name>[^\\]+)$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
		/// <summary>
		/// Reads one SD card listing line: date, time, numeric size into fs, one skipped token,
		/// then the file name into fn. Folder lines show &lt;DIR&gt; instead of a size, so they
		/// never match. Multiline lets ^ and $ work per line once carriage returns become newlines.
		/// </summary>
		private static readonly Regex matchFilesOnSD = new Regex(@"^\d{2}\/[JFMASOND][a-z]{2}\/\d{4}\s+\d{2}:\d{2}\s+(?'fs'\d+)\s+\S+\s+(?'fn'\S+)$", RegexOptions.Compiled | RegexOptions.Multiline);
		/// <summary>
		/// Allows only letters, digits, underscore and dot, with at least one character.
		/// </summary>
		private static readonly Regex _regexItemNameCheck = new Regex(@"^[A-Za-z_.\d]+$", RegexOptions.Compiled);
		#endregion

		#region Public Methods

		/// <summary>
		/// A ControllerKey type sends nothing; the key and type are only stored. OEM and user keys
		/// need the OemAndUserEncryption feature. Other types are sent with PROJECT_KEY in a
		/// background operation, and the values are stored only after that call returns.
		/// </summary>
		public void SetProjectKey(string projectKey, PROJECT_ENCRYPTION.KeyType_t keyType)
		{
			if (keyType != PROJECT_ENCRYPTION.KeyType_t.ControllerKey)
			{
				if (keyType == PROJECT_ENCRYPTION.KeyType_t.OemKey || keyType == PROJECT_ENCRYPTION.KeyType_t.UserKey)
				{
					if (!this.SupportsFeature("OemAndUserEncryption"))
					{
						// The message names either the OEM or the user security code, matching the
						// rejected key type.
						throw new ApplicationException(string.Format(LocalResources.StringTable.StrOemAndUserEncryptionNotSupported,
							keyType == PROJECT_ENCRYPTION.KeyType_t.OemKey ? LocalResources.StringTable.StrOemSecurityCodeSmall : LocalResources.StringTable.StrUserSecurityCodeSmall));
					}
				}
				CancelableOperation.ExecuteInThread((CommunicationsLibrary.SimpleCommunicationsContext oc) =>
				{
					CancelableOperation.Progress.LogMessage(LocalResources.StringTable.MsgSettingProjectKey);
					if (!PROJECT_ENCRYPTION.ExecuteSetDecryptionKey(CommandQueue, keyType, projectKey, oc))
					{
						throw new ApplicationException(string.Format(LocalResources.StringTable.ErrControllerRunCommandXErrorY, "PROJECT_KEY", oc.Error.ErrorString));
					}
				}, new CommunicationsLibrary.SimpleCommunicationsContext(), 200);
			}
			this.ControllerKey = projectKey;
			this.ControllerKeyType = keyType;
		}

		/// <summary>
		/// Does nothing outside channel mode. Supported items are copied to the temp folder, the
		/// directory is cleared, and the copies are sent back. If anything in the copy stage
		/// throws, recoverFiles is turned off and the directory is still cleared, but nothing is
		/// restored.
		/// </summary>
		public void RecoverControllerDirectory(bool recoverFiles)
		{
			if (IsInChannelMode)
			{
				CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
				{
					string dirs;
					List<ProgramProtocol.ProgramEntry> progs = new List<ProgramProtocol.ProgramEntry>();

					if (recoverFiles)
					{
						DIR.DirMode dirMode = DIR.Extended;
						if (!DIR.Execute(CommandQueue, dirMode, out dirs, oc))
						{
							throw new ApplicationException(string.Format(LocalResources.StringTable.ErrGetProgramNamesErrorX, oc.Error.ErrorString));
						}

						try
						{
							string path = Path.GetTempPath();
							ParseDirResponse(dirs, (name, type, codeSize, compiledSize, autorunProces, isEditable, isAutorun) =>
							{
								if (RegistryProjectItemDescriptors.IsSupportedType(type, this))
								{
									string localFileName = Path.Combine(path, name);
									// A name that resolves outside the temp folder, such as one
									// with "..", is skipped and so is never restored.
									if (IsPathInsideFolder(path, localFileName))
									{
										ProgramProtocol.ProgramEntry progEntry = new ProgramProtocol.ProgramEntry(localFileName, 0, name, type, ProgramStorage_t.internalStorage);
										progs.Add(progEntry);
									}
								}
							}, dirMode);

							//copy to temp folder 
							int failedCnt = 0;
							int i = 0;
							// i only advances on success, because RemoveAt shifts the next item
							// into slot i. With A, B, C where B fails, B is removed at i=1 and C
							// is tried next at i=1.
							while (i < progs.Count)
							{
								ProgramProtocol.ProgramEntry prog = progs[i];
								try
								{
									this.TransferFromController(prog.fileName, prog.programName, prog.programType, prog.programStorage);
									i++;
								}
								catch (Exception)
								{
									++failedCnt;
									progs.RemoveAt(i);
								}
							}
						}
						catch (Exception)
						{
							recoverFiles = false;
						}
					}

					CancelableOperation.Progress.LogMessage(LocalResources.StringTable.StrRebuildingDirectory);
					// Runs in every case, even when no files were recovered, so the controller
					// directory is always emptied.
					if (!CommunicationsLibrary.NEW.Execute(CommandQueue, "ALL", oc))
					{
						throw new ApplicationException(oc.Error.ErrorString);
					}

					// Upload errors are logged, not thrown, so the operation ends normally after
					// the directory is rebuilt.
					if (recoverFiles && progs.Count > 0)
					{
						try
						{
							TransferToControllerContext context = new TransferToControllerContext(TransferToControllerFlags.None, null);
							if (!TransferToController(progs, context))
							{
								throw new TransferToControllerException(Jalvador.SharedLibrary.Properties.Localizable.StrFileTransferError, context.error);
							}
						}
						catch (Exception ee)
						{
							Logger.LogMessage(LogMessageType.Error, ee.Message, ee);
						}
					}
				}, new CommunicationsLibrary.SimpleCommunicationsContext(), 200);
			}
		}

		/// <summary>
		/// Holds the controller's _lockMC monitor from construction until Dispose. It is meant for
		/// a using block on one thread, because Monitor.Exit must run on the thread that entered. A
		/// second Dispose does nothing because _c is cleared.
		/// </summary>
		internal class mcLocker : IDisposable
		{
			Controller _c;
			public mcLocker(Controller c)
			{
				_c = c;
				Monitor.Enter(_c._lockMC);
			}
			~mcLocker()
			{

			}

			#region IDisposable Members
			public void Dispose()
			{
				if (_c != null)
				{
					Monitor.Exit(_c._lockMC);
					_c = null;
				}
			}
			#endregion
		}

		/// <summary>
		/// Makes \MC_FILES the SD card's current folder for the object's lifetime and returns to
		/// the previous folder in Dispose. It checks for cancellation before every card command.
		/// </summary>
		internal class mcProjectItemsFolderChanger : IDisposable
		{
			public mcProjectItemsFolderChanger(Controller controller, CommunicationsLibrary.ICommunicationsContext context)
			{
				_controller = controller;
				_context = context;
				string newDir = null;
				try
				{
					controller.SDCardSupportCheck();
					CheckIfCancelled();
					// When UpdateSDCardPresence returns true, the SD card program list is
					// refreshed before presence is tested.
					if (controller.UpdateSDCardPresence(context, true))
					{
						controller.UpdateControllerProgramList(StorageMask.sdcardStorage);
					}
					if (!controller.IsSDCardPresent)
					{
						throw new ApplicationException(LocalResources.StringTable.StrSDCardNotInserted);
					}
					try
					{
						CommunicationsLibrary.CommandQueue c_q = controller.CommandQueue;
						CheckIfCancelled();
						if (!FILE.ExecutePWD(c_q, out _lastDir, context))
						{
							throw new ApplicationException(LocalResources.StringTable.StrFailedToGetTheCurrentFolderOnSDCard);
						}
						// Already in \MC_FILES, so no folder change is made.
						if (_lastDir.Equals(@"\MC_FILES", StringComparison.InvariantCulture))
						{
							return;
						}
						if (_lastDir != @"\")
						{
							CheckIfCancelled();
							// Card CD paths are written with doubled backslashes; Dispose doubles
							// them the same way, turning "\MC_FILES" into "\\MC_FILES".
							if (!FILE.ExecuteCD(c_q, @"\\", context))
							{
								throw new ApplicationException(LocalResources.StringTable.StrFailedToChangeSDCardCurrentFolderToRoot);
							}
							newDir = @"\";
						}
						// With no folder name set, the card stays at the root.
						if (!string.IsNullOrEmpty(_mcFilesFolder))
						{
							CheckIfCancelled();
							string contents;
							if (!FILE.ExecuteDIR(c_q, out contents, context))
							{
								throw new ApplicationException(LocalResources.StringTable.StrFailedToGetTheContentsOfSDCardRootFolder);
							}
							// Turns carriage returns into newlines so the multiline ^ anchor finds
							// each listing line.
							contents = contents.Replace('\r', '\n');
							// Looks for a <DIR> line whose name columns read MC_FILES; if none is
							// found, the folder is created with MD.
							bool folderPresent = mcFileFolderMatch.IsMatch(contents);
							if (!folderPresent)
							{
								CheckIfCancelled();
								if (!FILE.ExecuteMD(c_q, _mcFilesFolder, context))
								{
									throw new ApplicationException(string.Format(LocalResources.StringTable.StrFailedToCreate_0_FolderOnSDCard, _mcFilesFolder));
								}
								folderPresent = true;
							}
							if (folderPresent)
							{
								CheckIfCancelled();
								if (!FILE.ExecuteCD(c_q, _mcFilesFolder, context))
								{
									throw new ApplicationException(LocalResources.StringTable.StrFailedToChangeSDCardCurrentFolderTo +
										_mcFilesFolder);
								}
								newDir = @"\MC_FILES";
							}
							else
							{
								throw new ApplicationException(LocalResources.StringTable.StrProjectItemsFolderNotPresentOnSDCard);
							}
						}
					}
					catch (Exception ee)
					{
						// Reports the failure as an SD card error, then rethrows it with its
						// original stack. The outer finally still runs.
						controller.RaiseSDCardError(ee.Message);
						throw ee.PreserveStack();
					}
				}
				finally
				{
					// A restore is needed when the final folder differs from the starting one,
					// ignoring case. Starting in "\A" and ending in "\MC_FILES" gives true.
					_needRestore = string.Compare(newDir, _lastDir, StringComparison.InvariantCultureIgnoreCase) != 0;
				}
			}

			#region IDisposable Members
			/// <summary>
			/// Changes back to the recorded folder. A cancel here throws
			/// OperationCanceledException, and the folder is left as it is. _needRestore is cleared
			/// only after a successful CD.
			/// </summary>
			public void Dispose()
			{
				if (_needRestore)
				{
					CheckIfCancelled();
					_lastDir = _lastDir.Replace("\\", "\\\\");
					if (!CommunicationsLibrary.FILE.ExecuteCD(_controller.CommandQueue, _lastDir, _context))
					{
						throw new ApplicationException(LocalResources.StringTable.StrFailedToRestoreLastCurrentFolderOnSDCard);
					}
					_needRestore = false;
				}
			}
			#endregion

			/// <summary>
			/// Turns the context's Cancel flag into OperationCanceledException so the card steps
			/// stop between commands.
			/// </summary>
			private void CheckIfCancelled()
			{
				if (_context.Cancel)
				{
					throw new OperationCanceledException();
				}
			}

			private string _lastDir;
			private bool _needRestore;
			private Controller _controller;
			private CommunicationsLibrary.ICommunicationsContext _context;
			/// <summary>
			/// Matches a &lt;DIR&gt; listing line for MC_FILES; the caller turns \r into \n first,
			/// so ^ can match each line.
			/// </summary>
			static Regex mcFileFolderMatch = new Regex(@"^\d{2}\/[JFMASOND][a-z]{2}\/\d{4}\s+\d{2}:\d{2}\s+<DIR>\s+MC_FILES\s+MC_FILES", RegexOptions.Multiline | RegexOptions.Compiled);
		}

        /// <summary>
        /// Same parse, but the header's modified flag is thrown away.
        /// </summary>
        internal int ParseDirResponse(string dirResponseToParse, ParsedDIREntryDelegate handler, DIR.DirMode dirMode)
        {
            bool modifiedMC_CONFIG = false;
            return ParseDirResponse(dirResponseToParse, handler, out modifiedMC_CONFIG, dirMode);
        }

		/// <summary>
		/// Called once per directory entry with the fields that dirMode.ParseLine extracted.
		/// </summary>
		internal delegate void ParsedDIREntryDelegate(string name, ProgramType_t type, int codeSize, int compiledSize, int autorunProcess, bool isEditable, bool isAutorun);

		/// <summary>
		/// Splits the reply on carriage returns. The first line is always taken as a header, and a
		/// nonzero third comma field in it sets modifiedMC_CONFIG: "A,B,1" gives true. Each later
		/// non-empty line that does not start with TABLE is parsed and passed to handler, and the
		/// count of those entries is returned.
		/// </summary>
		internal int ParseDirResponse(string dirResponseToParse, ParsedDIREntryDelegate handler, out bool modifiedMC_CONFIG, DIR.DirMode dirMode)
		{
			bool modifiedMC_C = false;
			int numEntries = 0;
			var arrLines = dirResponseToParse.Split('\r');
			bool isFirstLine = false;
			int minFieldsExpected = dirMode.MinNumFieldsExpected;
			for (int i = 0; i < arrLines.Length; i++)
			{
				if (!isFirstLine)
				{
					string[] arrFields = arrLines[i].Split(',');

					if (arrFields.Length >= 3)
					{
						// int.Parse throws on a non-numeric third field, which ends the whole
						// parse.
						modifiedMC_C = int.Parse(arrFields[2]) != 0;
					}
					isFirstLine = true;
				}
				else if (arrLines[i].Length != 0)
				{
					string[] arrFields = arrLines[i].Split(',');
					if (arrFields.Length == 0 || !string.Equals(arrFields[0], "TABLE", StringComparison.OrdinalIgnoreCase))
					{
						// A line with fewer fields than dirMode expects stops the parse with an
						// unknown-format error instead of being skipped.
						if (arrFields.Length < minFieldsExpected)
						{
							throw new ApplicationException(string.Format(LocalResources.StringTable.ErrUnknownProgListFormat_0, arrLines[i]));
						}
						string name = string.Empty;
						int codeSize = -1, compiledSize = -1, autorunProces = -1;
						ProgramType_t type = ProgramType_t.invalid;
						bool isEditable = false, isAutorun = false;
						DIR.FieldsValidity validity = DIR.FieldsValidity.None;
						dirMode.ParseLine(arrFields, out name, out codeSize, out compiledSize, out autorunProces, out type, out isEditable, out isAutorun, out validity);

						// Exceptions thrown by handler leave this method and stop the parse; the
						// callers above catch them around the whole parse.
						handler.Invoke(name, type, codeSize, compiledSize, autorunProces, isEditable, isAutorun);
						++numEntries;
					}
				}
			}
			modifiedMC_CONFIG = modifiedMC_C;
			return numEntries;
		}

		/// <summary>
		/// Only editable items are touched, and the file is rewritten only if it has a bare LF. The
		/// upload, with compile, happens only after such a rewrite, and an upload failure is logged
		/// rather than thrown.
		/// </summary>
		public void UnifyEndOfLine(Program p, bool upload)
		{
			if (p.IsEditableType) // works only with editable types
			{
				string fileContent = File.ReadAllText(p.FileNameAndPath, CommunicationsPort.GetEncoding());
				if (_regexEOLFix.IsMatch(fileContent))
				{
					fileContent = _regexEOLFix.Replace(fileContent, "\r\n");
					File.WriteAllText(p.FileNameAndPath, fileContent, CommunicationsPort.GetEncoding());

					if (upload)
					{
						TransferToControllerContext context = new TransferToControllerContext(TransferToControllerFlags.Compile, null);
						if (!TransferToController(p, context))
						{
							Logger.LogMessage(LogMessageType.Error, context.error?.ErrorString ?? string.Format(SharedLibrary.Properties.Localizable.StrFailedToTransfer_0_ToController, p.ItemName));
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches an LF not preceded by CR: "a\nb\r\nc" becomes "a\r\nb\r\nc", and existing CRLF
		/// pairs stay as they are.
		/// </summary>
		static Regex _regexEOLFix = new Regex(
@"(?<!\r)\n", RegexOptions.Compiled);

		/// <summary>
		/// Both paths are made absolute, and the base gets exactly one trailing separator, so
		/// "C:\tmp" accepts "C:\tmp\x" but not "C:\tmp2\x". An empty folder means the current
		/// directory, and the comparison ignores case.
		/// </summary>
		private static bool IsPathInsideFolder(string folder, string path)
		{
			string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(path);
			return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
		}

        /// <summary>
        /// Wraps the item in a one-element array so the array overload can set its success flag.
        /// </summary>
        public bool ProgramCRCCheck(IProjectItem p)
        {
            ProgramEntry[] tmp = new ProgramProtocol.ProgramEntry[] { p.Descriptor.CreateProgramEntry(p) };
            ProgramCRCCheck(tmp);
            return tmp[0].success;
        }

		/// <summary>
		/// Its only return value is true; failure paths inside the delegate throw, with a forced
		/// cancel becoming OperationCanceledException.
		/// </summary>
		public bool GetProgramCRC(string programName, out ushort crc)
		{
			crc = CancelableOperation.ExecuteWithResultInThread((CommunicationsLibrary.SimpleCommunicationsContext oc) =>
			{
				ushort res = 0;
				if (!_conn.GetProgramCRC(programName, out res, oc))
				{
					if ((oc.CancelReasons & CancelReasons.Forced) != 0)
					{
						throw new OperationCanceledException();
					}
					throw new ApplicationException(oc.Error.ErrorString);
				}
				return res;
			}, new CommunicationsLibrary.SimpleCommunicationsContext(), _defaultUIDelay);
			return true;
		}

		/// <summary>
		/// A transfer that fails is logged as an error, so DownloadContents goes on with the next
		/// file; a cancel still ends the download.
		/// </summary>
		private void DownloadOneFile(string fileName, string name, ProgramType_t type)
		{
			try {
				this.TransferFromController(fileName, name, type, ProgramStorage_t.internalStorage);
			}
			catch (Exception ee) when (!ee.IsCancel()) {
				Logger.LogMessage(LogMessageType.Error, string.Format(SharedLibrary.Properties.Localizable.StrCannotDownload_0_ProgramFromController, name), ee);
			}
		}

		/// <summary>
		/// Nothing happens unless at least one kind is requested and the connection is in channel
		/// mode. Errors while parsing entries are swallowed; a program or hidden file whose transfer
		/// fails is logged as an error and the rest are still downloaded. A name with no extension
		/// gets one from its program type.
		/// </summary>
		public void DownloadContents(string destinationFolder, bool downloadPrograms, bool downloadHidenFiles)
		{
			if (!downloadPrograms && !downloadHidenFiles) return;

			if (IsInChannelMode) {
				CancelableOperation.ExecuteInThread((CommunicationsLibrary.SimpleCommunicationsContext oc) => {
					if (!Directory.Exists(destinationFolder)) {
						Directory.CreateDirectory(destinationFolder);
					}
					string dirs;
					// Hidden files are listed only when the controller supports the hidden DIR
					// mode, and only entries with code are saved.
					if (downloadHidenFiles && this.SupportsFeature("DIR_Mode_Hidden")) {
						DIR.DirMode dirMode = DIR.Hidden;
						if (!DIR.Execute(CommandQueue, dirMode, out dirs, oc)) {
							throw new ApplicationException(String.Format(LocalResources.StringTable.ErrGetProgramNamesErrorX, oc.Error.ErrorString));
						}

						try {
							ParseDirResponse(dirs, (name, type, codeSize, compiledSize, autorunProcess, isEditable, isAutorun) => {
							// if any code, download it
								if (codeSize > 0) {
									string fileName = Path.Combine(destinationFolder, name);
									string ext = Path.GetExtension(name);
									// A name without an extension gets one from its type, so
									// "MAIN" is saved with its type's extension while "A.BAS"
									// keeps its own.
									if (string.IsNullOrEmpty(ext) && type != ProgramType_t.invalid) {
										ext = type.GetFileExtension();
										fileName = Path.ChangeExtension(fileName, ext);
									}
									if (IsPathInsideFolder(destinationFolder, fileName)) {
										DownloadOneFile(fileName, name, type);
									}
								}
							}, dirMode);
						}
						catch (Exception) {
						}
					}
					// Every program entry is downloaded, whatever its code size.
					if (downloadPrograms) {
						DIR.DirMode dirMode = DIR.Extended;
						if (!DIR.Execute(CommandQueue, dirMode, out dirs, oc)) {
							throw new ApplicationException(String.Format(LocalResources.StringTable.ErrGetProgramNamesErrorX, oc.Error.ErrorString));
						}

						try {
							ParseDirResponse(dirs, (name, type, codeSize, compiledSize, autorunProces, isEditable, isAutorun) => {
								string fileName = Path.Combine(destinationFolder, name);
								string ext = Path.GetExtension(name);
								if (string.IsNullOrEmpty(ext) && type != ProgramType_t.invalid) {
									ext = type.GetFileExtension();
									fileName = Path.ChangeExtension(fileName, ext);
								}
								if (IsPathInsideFolder(destinationFolder, fileName)) {
									DownloadOneFile(fileName, name, type);
								}
							}, dirMode);
						}
						catch (Exception) {

						}
						// The SD card listing is read while holding mcLocker and inside \MC_FILES.
						// The usings restore the folder and release the lock before any file is
						// copied.
						if ((((baseController_t)StaticData)?.Memory.SupportsSDMemoryCard ?? false) && IsSDCardPresent) {
							string contents = null;
							using (new mcLocker(this)) {
								using (new mcProjectItemsFolderChanger(this, oc)) {
									if (!FILE.ExecuteDIR(CommandQueue, out contents, oc))
									{
										throw
											new ApplicationException(LocalResources.StringTable.StrFailedToGetTheItemsListOnSDCard);
									}
								}
							}
							if (!string.IsNullOrEmpty(contents)) {
								// SD files go into a subfolder of the destination; the captured
								// variable is reassigned here.
								destinationFolder = Path.Combine(destinationFolder, _mcFilesFolder);
								if (!Directory.Exists(destinationFolder)) {
									Directory.CreateDirectory(destinationFolder);
								}
								contents = contents.Replace('\r', '\n');

								for (Match m = matchFilesOnSD.Match(contents); m.Success; m = m.NextMatch()) {
									string fileName = m.Groups["fn"].Value;
									long size = long.Parse(m.Groups["fs"].Value);
									string localFileName = Path.Combine(destinationFolder, fileName);
									if (!IsPathInsideFolder(destinationFolder, localFileName)) {
										continue;
									}
									// Unlike the entries above, a failed SD file transfer is not
									// caught, so it ends the download.
									this.TransferFromController(localFileName, fileName, ProgramType_t.invalid, ProgramStorage_t.sdcardStorage);
								}
							}
						}
					}
				}, new CommunicationsLibrary.SimpleCommunicationsContext(), _defaultUIDelay);
			}
		}

		/// <summary>
		/// Downloads programs only, without hidden files. An old zip is deleted with errors
		/// ignored, and FileMode.Create truncates it anyway. The whole folder is zipped
		/// recursively, including files already there and empty folders, with Unicode names and UTC
		/// creation times.
		/// </summary>
		public void DownloadAndZipContents(string downloadFolder, string zipFileName)
		{
			if (!Directory.Exists(downloadFolder))
			{
				Directory.CreateDirectory(downloadFolder);
			}
			DownloadContents(downloadFolder, true, false);
			if (File.Exists(zipFileName))
			{
				try
				{
					File.Delete(zipFileName);
				}
				catch (Exception)
				{
				}
			}
			using (Stream zipFile = new FileStream(zipFileName, FileMode.Create))
			{
				ICSharpCode.SharpZipLib.Zip.FastZip zipper = new ICSharpCode.SharpZipLib.Zip.FastZip();
				zipper.EntryFactory = new ICSharpCode.SharpZipLib.Zip.ZipEntryFactory(ICSharpCode.SharpZipLib.Zip.ZipEntryFactory.TimeSetting.CreateTimeUtc) { IsUnicodeText = true };
				zipper.CreateEmptyDirectories = true;
				zipper.CreateZip(zipFile, downloadFolder, true, null, null);
			}
		}

		/// <summary>
		/// The caller owns the returned object and must dispose it.
		/// </summary>
		public IDisposable CreateFileTransferHelper(bool hmiFileTransferred)
		{
			return new FileTransferHelper(this, hmiFileTransferred);
		}

		#endregion

		#region Features
		/// <summary>
		/// Information about a controller feature that was read from the xml file
		/// and where to get info values.
		/// </summary>
		public class Feature : NotifyPropertyChangedBase
		{
			/// <summary>
			/// Indicates if this feature is visible to the user.
			/// </summary>
			public bool IsVisible { get; set; }

			/// <summary>
			/// Indicates if this feature status is unknown.
			/// </summary>
			public bool IsUnknown { get; set; }

			/// <summary>
			/// Gets or sets the enum value for this feature.
			/// </summary>
			public int Number { get; set; }

			private bool _isEnabled;
			/// <summary>
			/// Gets or sets whether this feature is enabled on the controller
			/// </summary>
			public bool IsEnabled
			{
				get { return _isEnabled; }
				set
				{
					// Raises a change notice only when the value actually changes.
					if (value != _isEnabled)
					{
						_isEnabled = value;
						NotifyPropertyChanged("IsEnabled");
					}
				}
			}

			/// <summary>
			/// Feature name.
			/// </summary>
			public String Name { get; set; }

			public bool HasDependencies
			{
				// False for both a null and an empty array.
				get { return Dependencies != null && Dependencies.Any(); }
			}

			public bool AllDependenciesAreEnabled
			{
				get { return _allDependenciesAreEnabled; }
				set { if (_allDependenciesAreEnabled != value) { _allDependenciesAreEnabled = value; NotifyPropertyChanged("AllDependenciesAreEnabled"); } }
			}

			/// <summary>
			/// Starts true, so a feature counts as satisfied until told otherwise.
			/// </summary>
			bool _allDependenciesAreEnabled = true;


			/// <summary>
			/// Features this feature depends on.
			/// </summary>
			public int[] Dependencies { get; set; }

			/// <summary>
			/// Feature key code.
			/// </summary>
			public String Code
			{
				get { return _code; }
				// Null or empty becomes empty; other values are trimmed and upper-cased, so " ab12
				// " becomes "AB12". Each change also notifies HasCode.
				set { string newCode = string.IsNullOrEmpty(value) ? string.Empty : value.Trim().ToUpper(); if (newCode != _code) { _code = newCode; NotifyPropertyChanged("Code"); NotifyPropertyChanged("HasCode"); } }
			}
			string _code = string.Empty;

			public String ProductCode
			{
				get;
				set;
			}

			/// <summary>
			/// Code exists.
			/// </summary>
			public bool HasCode
			{
				// True when a code is set or NoCodeNeeded is on.
				get { return !string.IsNullOrEmpty(Code) || NoCodeNeeded; }
			}

			/// <summary>
			/// No key code is needed.
			/// </summary>
			public bool NoCodeNeeded
			{
				get { return _noCodeNeeded; }
				// Notifies HasCode too, since HasCode depends on this flag.
				set { if (value != _noCodeNeeded) { _noCodeNeeded = value; NotifyPropertyChanged("NoCodeNeeded"); NotifyPropertyChanged("HasCode"); } }
			}
			bool _noCodeNeeded;
		}
		#endregion

		#region Parameter Helpers

		private partial class AxisInfoFetcher : IControllerAxisParameters
		{
			public event EventHandler ParamsUpdated;

			/// <summary>
			/// Starts with four axis parameters that are always part of the block.
			/// </summary>
			public AxisInfoFetcher(Controller ctrl)
			{
				_ctrl = ctrl;
				_paramNames.AddRange(new ParameterWithRefCount[]{
					new ParameterWithRefCount("ATYPE"),
					new ParameterWithRefCount("SLOT_NUMBER"),
					new ParameterWithRefCount("AXISSTATUS"),
					new ParameterWithRefCount("ERRORMASK"),
					});
			}

			public void ForceFullUpdate()
			{
				_forceFullUpdate = true;
			}

			/// <summary>
			/// Names match case-insensitively, so a repeat adds a reference instead of a second
			/// entry. Both flags are set, even if nothing was new.
			/// </summary>
			public void AddParameters(params string[] paramNames)
			{
				lock (_blockAxisVariablesLock)
				{
					foreach (var parameter in paramNames)
					{
						var entry = _paramNames.FirstOrDefault(p => string.Compare(p.Parameter, parameter, true) == 0);
						if (entry != null)
						{
							entry.AddRef();
						}
						else
						{
							_paramNames.Add(new ParameterWithRefCount(parameter));
						}
					}
					_forceFullUpdate = _paramNamesChanged = true;
				}
			}

			/// <summary>
			/// An entry is dropped when its count reaches zero. Unknown names are ignored, and both
			/// flags are still set.
			/// </summary>
			public void RemoveParameters(params string[] paramNames)
			{
				lock (_blockAxisVariablesLock)
				{
					foreach (var paramName in paramNames)
					{
						var entry = _paramNames.FirstOrDefault(p => string.Compare(p.Parameter, paramName, true) == 0);
						if (entry != null)
						{
							if (entry.Release() == 0)
								_paramNames.Remove(entry);
						}
					}
					_forceFullUpdate = _paramNamesChanged = true;
				}
			}

			public ParamInfo GetParamInfo(string paramName, int axisIndex)
			{
				lock (_blockAxisVariablesLock)
				{
					// Null until Initialize has allocated the block.
					if (_blockAxisVariables == null) return null;
					return _blockAxisVariables.GetParamInfo(paramName, axisIndex);
				}
			}

			/// <summary>
			/// Takes this object's lock before ParamBlockHandler.SyncRoot. Nothing happens until
			/// the handler is initialised. The block is built once from the current names, compared
			/// without case, and its update events are attached then.
			/// </summary>
			void Initialize(CommunicationsLibrary.ICommunicationsContext oc)
			{
				lock (_blockAxisVariablesLock)
				{
					lock (_ctrl.ParamBlockHandler.SyncRoot)
					{
						if (!_ctrl.ParamBlockHandler.NotInitialised)
						{
							++_blockAxisVariablesLockCount;
							if (_blockAxisVariables == null)
							{
								_paramNamesChanged = false;
								var list = new ItemsList_t(BlockType_t.Axis, _paramNames.Select(p => p.Parameter).Distinct(StringComparer.OrdinalIgnoreCase).ToArray());
								_blockAxisVariables = _ctrl.ParamBlockHandler.AllocateBlock(list, oc);
								_blockAxisVariables.ParamUpdated += new ParamUpdatedDelegate(OnAxisParamUpdated);
								_blockAxisVariables.BlockUpdated += new ParamBlockUpdatedDelegate(OnBlockUpdated);
							}
						}
					}
				}
			}

			Controller _ctrl;
			/// <summary>
			/// Guards _paramNames and _blockAxisVariables across callers.
			/// </summary>
			object _blockAxisVariablesLock = new object();
			IParamBlock _blockAxisVariables;
			int _blockAxisVariablesLockCount;
			List<ParameterWithRefCount> _paramNames = new List<ParameterWithRefCount>();
			bool _forceFullUpdate = true;
			bool _paramNamesChanged;
			int[] _lastAxesToUpdate;
			bool _supportsAXISLIST;
			bool _supportsAXISLISTEvents;
			/// <summary>
			/// Starts at the current tick count.
			/// </summary>
			int _nextAXISLISTUpdateTime = Environment.TickCount;

		}


		#endregion
	}
}
