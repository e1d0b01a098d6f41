using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;
using System.Linq;
using System.Windows.Media;
using System.ComponentModel;
using System.Text.RegularExpressions;

using System.Collections.Generic;

using ICSharpCode.AvalonEdit.Document;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.EditAdditions;

using JalvadorLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.CommunicationsLibrary.EDPROG;

using TextSegment = Jalvador.SharedLibrary.TextSegment;

namespace Jalvador.MotionPerfect
	{
	public class Program : ProjectItemBase, IFindReplaceProvider, IBreakpointProvider, IRunnableItem, IExportable, IWatchVariableAutoComplete
		{
		//
		// ** Constants
		//
		private const string _keyProgramMetadataRoot = "Program";
		private const string _keyProgramEncryptionCRC = "EncryptionCRC";
		private const string _keyProgramEncryptionGroup = "EncryptionGroup";

		private const string _metadataExtension = ".prg";

		//
		// ** Member variables
		//
		private ProgramIncludes		_includes;
		private ProgramBreakpoints	_breakpoints;		
		private ProgramBookmarks	_bookmarks;
		private ProgramCodeLabels	_codelabels;
		private ProgramVariables	_definedVariables;
		private FixedSuffixItemDescriptor _suffixDescriptor;

		private int _processAffinity;

		public delegate void NotifyCodeFileEventHandler (object sender, Program p);

		public event NotifyCodeFileEventHandler NotifyCodeFileChanged;
		public event NotifyCodeFileEventHandler NotifyCodeFileLoaded;

		private int	_autorunProcess;
		private bool _isAtorun;
		private int _lockCount;

		//
		// ** Properties
		//
		public ProgramIncludes Includes
			{
			get { return _includes; }
			}

		private void UpdateIncludesFromCodeFile ()
			{
			if (Type != ProgramType_t.basic)
				return;

			_includes.UpdateFromSourceFile();
			}

		//
		// ** Members
		//

		/// <summary>
		/// Implementation of IFindReplaceProvider interface
		/// It is used to implement Find and Replace
		/// </summary>
		/// <param name="search">search request</param>
		/// <param name="matches">place to store matches</param>
		public void FindAll (IFindReplaceTextParams search, List<IFindReplaceResult> matches)
			{
			// Try to find the item's document, as the search could happen in the live document
			IDocumentContainer dc = this.Project.Controller != null ? this.Project.Controller.MainWindow.HasOpenedDocumentFor(this) : null;
			if (dc != null)
				{
				// When the program is open in an editor, the search runs over the live editor
				// text, which may hold unsaved edits, instead of the file on disk.
				if (dc.Content is ProgramEditorControl codeEditor)
					{
					// Ask the control to do actual search
					codeEditor.__EditorControl.FindAll(search, matches);
					// The open-editor path returns here, so the file on disk is not searched as
					// well and matches are not doubled.
					return;
					}
				}

			// Do search directly over the VfP file, as there is no open document
			string source = LoadSourceCode();

			// Every match is searched over the whole file text at once, so a pattern could span a
			// line break; the result line is the one holding the match start.
			Regex searchPattern = new Regex(search.ToRegexSearchString(), search.ToRegexOptions(true));
			var li = new LineIteratorText(source);
			li.MoveNext();
			for (Match m = searchPattern.Match(source); m.Success; m = m.NextMatch())
				{
				// Make sure that we are reading next line
				while (m.Index > li.LineStart + li.LineLength)
					li.MoveNext();

				// Store the found occurance
				matches.Add(new FindReplaceResult(this, source.Substring(li.LineStart, li.LineLength), li.LineIndex, li.LineStart, m.Index, m.Length, search));
				}
			}

		public bool CanReplace
			{
			get { return !IsRunning && RemoteState.IsEditable; }
			}

		public void ReplaceAll (IFindReplaceTextParams search, List<IFindReplaceResult> matches)
			{
			// Only results added after this count belong to this call; earlier entries in the
			// shared list come from other items and are not touched.
			int oldMatchesCount = matches.Count;

			// Find all matches first
			FindAll(search, matches);
			if (matches.Count == oldMatchesCount)
				return;
 
			//
			// Find replacement disabled?
			//
			if (!CanReplace)
				{
				// Just mark new matches as disabled
				foreach (FindReplaceResult match in matches.Skip(oldMatchesCount).OfType<FindReplaceResult>())
					match.Status = FindReplaceResultStatus.CannotReplace;

				return;
				}

			//
			// Perform Replacement
			//
			string source = LoadSourceCode();  
			// Estimates the new size as the old length plus one replacement string per result in
			// the list. This counts results from earlier items too, so it can be an overestimate.
			ReplaceContext context = new ReplaceContext(source, source.Length + matches.Count * search.ReplaceString.Length);
			// Results with an anchor edit the open document directly; the others go through the
			// context, which relies on them arriving in ascending offset order as FindAll produced
			// them.
			foreach (FindReplaceResult match in matches.Skip(oldMatchesCount).OfType<FindReplaceResult>())
				match.Replace(context);

			if (context.IsDocumentModified)
				{
				string updateText = context.GetResult();
				// Line splitting is tried only when the replacement is longer than the search
				// string, because only then can a line grow past the controller's limit.
				if (search.SearchString.Length < search.ReplaceString.Length)
					{
					// Number of chars in replacement increased
					int breakPos = 0;
					NativeProjectItemFactory.ILineAnalyzerFactory laf = Descriptor as NativeProjectItemFactory.ILineAnalyzerFactory;
					if (laf != null)
						{
						NativeProjectItemFactory.ILineAnalyzer la = laf.CreateLineAnalyzer(Project.Controller);
						if (la != null)
							{
							string analyzedText = la.SplitLongLines(updateText, out breakPos);
							if (String.Compare(analyzedText, updateText) != 0)
								{
								updateText = analyzedText;
								}
							}
						}
					}

				// Update the document
				this.SaveSourceCode(updateText);

				// Update controller
				if (!Controller.TransferToControllerAndSync(this))
					{
					MPErrorReport.ReportError(MainWindow.Instance, StringTable.StrEdit, null, StringTable.StrCannotUploadFileToTheController);
					}
				}
			}


		public static string DbgGetDummyCode()
			{
			string sResult;

			sResult = "include \"common\"\n";
			sResult += "\n";
			sResult += "label:\n";
			sResult += "PRINT \"hello world3\"\n";
			sResult += "a = 10: b=10\n";
			sResult += "GOTO label\n";
			sResult += "\n    ";
			sResult += "GOTO drug_label\n";
			sResult += "\n";
			sResult += "drug_label:\n";
			sResult += "\n";
			sResult += "FOR i=0TO 10\n";
			sResult += "PRINT i\n";
			sResult += "NEXT i\n";
			sResult += "\n";

			return sResult; 
			}

		protected override IProjectItemRemoteState RemoteStateInternal
			{
			get
				{
				return base.RemoteStateInternal;
				}
			set
				{
				// Already set?
				if (RemoteStateInternal == value)
					return;

				// Clear PropertyChanged event
				if (RemoteStateInternal != null)
					((INotifyPropertyChanged)RemoteStateInternal).PropertyChanged -= OnRemoteStatePropertyChanged;

				// Update backing field
				base.RemoteStateInternal = value;

				// Establish PropertyChanged event
				if (RemoteStateInternal != null)
					((INotifyPropertyChanged)RemoteStateInternal).PropertyChanged += OnRemoteStatePropertyChanged;
				}
			}


		public ProgramRemoteState RemoteState
			{
			get
				{
				return RemoteStateInternal as ProgramRemoteState;
				}
			private set
				{
				RemoteStateInternal = value;
				}
			}

		public ProgramBookmarks Bookmarks
			{
			get { return _bookmarks; }
			}

		public ProgramBreakpoints Breakpoints
			{
			get { return _breakpoints; }
			}

		public ProgramCodeLabels CodeLabels
			{
			get { return _codelabels; }
			}

		public ProgramVariables DefinedVariables
			{
			get { return _definedVariables; }
			}

		public Controller Controller
			{
			get { return Project == null ? null : Project.Controller; } 
			}
			
		public int ProcessAffinity
			{ 
			get { return _processAffinity; }
			set
				{
				if (_processAffinity != value)
					{
					_processAffinity = value;
					NotifyPropertyChanged("ProcessAffinity");
					SetDirty();
					}
				}
			}

		//
		// ** Progam code access members
		//

		public static string LoadSourceCode (string fileNameAndPath)
			{
			try
				{
				return System.IO.File.ReadAllText(fileNameAndPath, CommunicationsPort.GetEncoding());
				}
			catch (Exception e)
				{
				throw new ApplicationException (StringTable.ErrDiskRead, e);
				}
			}

		public virtual string LoadSourceCode ()
			{
			return LoadSourceCode(FileNameAndPath);
			}

		public static void SaveSourceCode (IProject project, string code, string fileNameAndPath)
			{
			try
				{
				//
				// Do not save code changes in the projects controller dictionary, as
				// they should be saved when the changes were uplodaded in the controller
				// in the SaveDocument() member function
				//
				if (project == null || project.IsProject)
					System.IO.File.WriteAllText(fileNameAndPath, code, CommunicationsPort.GetEncoding());
				}
			catch (Exception e)
				{
				throw new ApplicationException (StringTable.ErrDiskWrite, e);
				}
			}

		public virtual void SaveSourceCode (string code)
			{
			SaveSourceCode(Project, code, FileNameAndPath);
			}

		public void ReplaceSourceCode (string programCode)
			{
			// Clear breakpoints and bookmarks
			Breakpoints.Clear();

			// Tell the controller (if this particular program item is known to him) that all its breakpoints need to be removed
			if (Controller != null && (int)Controller.ConnectionState >= (int)ConnectionState_t.Connected && RemoteState != null)
				Controller.RemoveAllBreakpoints(this);
			
			Bookmarks.Clear();

			// Save the text
			SaveSourceCode(programCode);
			}

		//
		// ** Line count change
		//
		public void OnLineCountChanged (int startLine, int delta)
			{
			_breakpoints.AdjustLineNumbers(startLine, delta);
			_bookmarks.AdjustLineNumbers(startLine, delta);
			_codelabels.AdjustLineNumbers(startLine, delta);
			_includes.AdjustLineNumbers(startLine, delta);
			_definedVariables.AdjustLineNumbers(startLine, delta);
			}

		//
		// ** Change notification
		//
		public virtual void OnCodeFileChanged(object sender)
			{
			//
			// Notify others, that our codefile has changed
			//
			if (NotifyCodeFileChanged != null)
				NotifyCodeFileChanged(sender, this);

			// Update includes section
			UpdateIncludesFromCodeFile();
			}

		//
		// ** Code Loaded notification
		//
		public virtual void OnCodeFileLoaded(object sender)
			{
			//
			// Notify others, that our codefile has been loaded
			//
			if (NotifyCodeFileLoaded != null)
				NotifyCodeFileLoaded(sender, this);
			}

		private void UpdateIncludersCompiledState ()
			{
			// When this program is no longer compiled, every program that includes it is marked
			// uncompiled by zeroing its compiled size.
			if (!IsCompiled && Project != null && Project.IsProject)
				{
				IEnumerable<IProjectItem> includers = Project.GetIncludersOf(ItemName);
				if (includers != null)
					{
					foreach (var includer in includers)
						{
						ProgramRemoteState ps = includer.RemoteState as ProgramRemoteState;
						if (ps != null)
							{
							ps.CompiledSize = 0;
							}
						}
					}
				}
			}

		private void CompileIncluders (bool force)
			{
			// With force set, the includers are recompiled even if this program itself counts as
			// compiled.
			if ((!IsCompiled || force) && Project != null && Project.IsProject)
				{
				// Get list of includers to this code file
				IEnumerable<IProjectItem> includers = Project.GetIncludersOf(ItemName);
				if (includers != null)
					{
					foreach (var includer in includers)
						{
						IRunnableItem ri = includer as IRunnableItem;
						if (ri != null)
							{
							ri.Compile();
							}
						}
					}
				}
			}

		public void SetDirty ()
			{
			if (Project != null)
				Project.SetDirty();
			}


		private string GetMetadataFileName (string pathProjectFolder)
			{
			return Path.ChangeExtension(GetProgramFilePathName(pathProjectFolder), _metadataExtension);
			}

		public string GetProgramFilePathName (string pathProjectFiles)
			{
			return pathProjectFiles != null 
				? Path.Combine(pathProjectFiles, FileName) 
				: FileNameAndPath;
			}

		public void SaveMetadata ()
			{
			SaveMetadata((string)null);
			}

		public void SaveMetadata (string pathFolder)
			{
			string fileName = GetMetadataFileName(pathFolder);

			try
				{
				// Create the file
				using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
					using (XmlTextWriter xtw = new XmlTextWriter(fs, System.Text.Encoding.UTF8))
						{
						xtw.Formatting = Formatting.Indented;
						xtw.Indentation = 4;

						xtw.WriteStartDocument();
						xtw.WriteStartElement(_keyProgramMetadataRoot);
						_breakpoints.SaveAsXml(xtw);
						_bookmarks.SaveAsXml(xtw);
						xtw.WriteEndElement();
						xtw.WriteEndDocument();
						}
				}
			catch (Exception e)
				{
				Logger.LogMessage(LogMessageType.Error, e.Message, e);
				}
			}

		private void LoadMetadata ()
			{
			// Reads from the file beside the current source; SaveMetadata(path) can write to
			// another folder instead.
			string fileName = Path.ChangeExtension(FileNameAndPath, _metadataExtension);
			if (!File.Exists(fileName))
				return;

			try
				{
				// Clear previous bookmarks and breakpoints
				Breakpoints.Clear();
				Bookmarks.Clear();

				XmlDocument xmlOutput = new XmlDocument();
				// A null resolver stops the loader from fetching external entities or DTDs named
				// in the metadata file.
				xmlOutput.XmlResolver = null;
				xmlOutput.Load(fileName);

				if (xmlOutput.DocumentElement == null || xmlOutput.DocumentElement.Name != _keyProgramMetadataRoot)
					throw new ApplicationException(StringTable.ErrUnexpectedXmlContent);

				// Unknown child elements are ignored. A non-element child such as a comment would
				// fail the cast and throw; the catch below then swallows it and leaves the
				// collections partly loaded.
				foreach (XmlElement child in xmlOutput.DocumentElement.ChildNodes)
					{
					switch (child.Name)
						{
						case "Breakpoints":
							_breakpoints.LoadFromXml(child);
							break;
						case "Bookmarks":
							_bookmarks.LoadFromXml(child);
							break;
						default:
							break;
						}
					}
				}
			catch (Exception)
				{ }
			}

		//
		// ** Autorun configuration
		//

		//
		// Auto Run Process
		//
		public int AutorunProcess
			{
			get
				{
				return _autorunProcess;
				}
			set
				{
				if (_autorunProcess != value)
					{
					_autorunProcess = value;
					NotifyPropertyChanged("AutorunProcess");
					SetDirty();
					}
				}
			}

		//
		// Auto Run Enable
		//
		public bool IsAutorun
			{
			get { return _isAtorun; }
			set
				{
				if (_isAtorun != value)
					{
					_isAtorun = value;
					NotifyPropertyChanged("IsAutorun");
					SetDirty();
					}
				}
			}

		//
		// ** File CRC ** Static method. Used by installer and DownloadDialog
		//
		public static UInt16 GetProgramCRC (string programFile)
			{
			try
				{
				// A CRC16 with polynomial 0x8005. The two-byte hash is read with BitConverter, so
				// the result follows the machine's byte order, and a null hash gives 0.
				CRC16 c = new CRC16(CRC16.DefaultPolynomial);

				c.Initialize();
				byte[] progData = File.ReadAllBytes(programFile);
				byte[] bytes = c.ComputeHash(progData);

				// Convert to short
				UInt16 crc16 = (bytes != null ? BitConverter.ToUInt16(bytes, 0) : (UInt16)0);
				return crc16;
				}
			catch (Exception e)
				{
				throw new ApplicationException(StringTable.StrCRCCalculationFailed, e);
				}
			}

		//
		// ** IProgram implementaion
		//
		public Project Project
			{ 
			get { return base.Project as Project;  } 
			}

		public override void SaveAsXml(XmlWriter sw)
			{
			sw.WriteAttributeString(_keyProgramEncryptionCRC, EncryptionCRC.ToString());
			if (!string.IsNullOrEmpty(EncryptionGroup))
				sw.WriteAttributeString(_keyProgramEncryptionGroup, EncryptionGroup);	
			}

		public override void LoadFromXml (XmlElement element)
			{
			// Load program encryption attributes, if any
			if (IsEncrypted)
				{
				ushort crc16;
				string crc = element.GetAttribute(_keyProgramEncryptionCRC);
				if (crc == null)
					throw new ApplicationException(string.Format(StringTable.StrMissingValueFor_0_, _keyProgramEncryptionCRC));

				if (!ushort.TryParse(crc, out crc16))
					throw new ApplicationException(string.Format(StringTable.StrInvalidValueFor_0_1_, _keyProgramEncryptionCRC, crc));

				EncryptionCRC = crc16;
				EncryptionGroup = element.GetAttribute(_keyProgramEncryptionGroup);
				}

			// Clear previous bookmarks and breakpoints
			Breakpoints.Clear();
			Bookmarks.Clear();

			foreach (XmlElement child in element.ChildNodes)
				{
				switch (child.Name)
					{
					case "Breakpoints":
						_breakpoints.LoadFromXml(child);
						break;
					case "Bookmarks":
						_bookmarks.LoadFromXml(child);
						break;
					default:
						break;
					}
				}
			}



		public override bool CreateContent()
			{
			// Do not create anything
			return false;
			}

		public override void LoadContent ()
			{
			// Make sure the file is prepared
			if (!File.Exists(FileNameAndPath))
				throw new ProjectItemLoadFailedException(this, String.Format(StringTable.ErrProgramFileXDoesNotExist, FileNameAndPath));	

			//
			// Load metadata
			//
			LoadMetadata();

			//
			// Notify, that the source code file is ready
			//
			OnCodeFileLoaded(this);
			}


		public override byte[] GetCRC ()
			{
			return GetFileCRC(FileNameAndPath);
			}

		//
		// Save the Prg and metadata file
		//
		public override void SaveContentTo(string path)
			{
			string destFile = GetProgramFilePathName(path);

			// Only a local project copies its source into the target folder; the same path,
			// compared case-insensitively, is not copied onto itself.
			if (Project.IsProject)
				{
				// copy prg file to local project folder
				string srcFile = FileNameAndPath;
				if (String.Compare(destFile, srcFile, true) != 0)
					{
					System.IO.File.Copy(srcFile, destFile, true);
					}
				}

			// Touch the file - create an empty one if is not there
			if (!System.IO.File.Exists(destFile))
				{
				try
					{
					using (System.IO.FileStream fs = new System.IO.FileStream(destFile, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
						{
						}
					}
				catch (Exception e)
					{
					Logger.LogMessage(LogMessageType.Error, e.Message, e);
					}
				}

			// Save program metadata (bookmarks and breakpoints)
			SaveMetadata(path);
			}

		public override void EraseContent()
			{
			// Do not delete things from controller
			if (Project == null || !Project.IsProject)
				return;

			// Do not remove the program source file, as it is part of the project

			// Remove the metadata file
			string metadata = GetMetadataFileName(null);
			try
				{
				System.IO.File.Delete(metadata);
				}
			catch (Exception e)
				{
				throw new ApplicationException(string.Format(StringTable.StrCannotDeleteLocalFile_0_, metadata), e);
				}
			}

		//
		// ** IRunnableProgram implementaion
		//

		public void Run (int processNumber)
			{
			if (RemoteState != null)
				RemoteState.Run(processNumber);
			}

		public bool CanRun
			{
			get
				{
				return RemoteState == null ? false : RemoteState.CanRun;
				}
			}

		public void Stop ()
			{
			if (RemoteState != null)
				RemoteState.Stop();
			}

		public bool CanStop
			{
			get
				{
				return RemoteState == null ? false : RemoteState.CanStop;
				}
			}

		public void Resume (int processNumber)
			{
			if (RemoteState != null)
				RemoteState.Resume(processNumber);
			}

		public void StepRun (int processNumber)
			{
			if (RemoteState != null)
				RemoteState.StepRun(processNumber);
			}

		public void StepIn (int processNumber)
			{
			if (RemoteState != null)
				RemoteState.StepIn(processNumber);
			}

		public bool CanStepRun(int processNumber)
			{
			return RemoteState == null ? false : RemoteState.CanStepRun(processNumber);
			}

		public bool IsInStepMode(int processNumber)
			{
			return RemoteState == null ? false : RemoteState.IsInStepMode(processNumber);
			}

		public bool Compile ()
			{
			if (RemoteState.Compile())
				{
				//
				// Re-compile all additional code files, that include this code file,
				// as includers are now all invalid. This should go deeper only if machine
				// is offline, otherwise it is handled automatically in the
				// standard response handler code.
				//
				CompileIncluders(true);
				return true;
				}
			//
			// Return failure
			//
			return false;
			}

		public void ClearCompileError ()
			{
			ProgramRemoteState ps = RemoteState;
			if (ps != null)
				{
				ps.ClearCompileError();
				}

			foreach (var include in Includes)
				{
				Program includedProgram = Project.FindItemByName<Program>(include.IncludedProgram);
				if (includedProgram != null)
					{
					includedProgram.ClearCompileError();
					}
				}
			}

		
		
		public bool CanCompile
			{
			get
				{
				return RemoteState == null ? false : RemoteState.CanCompile;
				}
			}


		//
		// ** Runnable item interface
		//

		IProjectItemRemoteState IRunnableItem.RemoteState
			{
			get
				{
				return RemoteState;
				}
			}

		public bool IsRunning
			{
			get
				{
				return RemoteState != null ? RemoteState.IsRunning : false;
				}
			}

		public bool IsCompiled
			{
			get
				{
				return RemoteState != null ? RemoteState.IsCompiled : false;
				}
			}

		public bool CanBeRunMoreThanOnce
			{
			get
				{
				return RemoteState != null ? RemoteState.CanBeRunMoreThanOnce : false;
				}
			}

		public bool IsLocked
			{
			get
				{
				return _lockCount > 0;
				}
			}


		//
		// Lock resource
		//
		public int Lock()
			{
			// A lock count rather than a flag, so nested Lock calls need the same number of Unlock
			// calls. Unlock does not stop at zero.
			++_lockCount;
			NotifyPropertyChanged("IsLocked");
			return _lockCount;
			}

		//
		// Unlock resource
		//
		public int Unlock()
			{
			--_lockCount;
			NotifyPropertyChanged("IsLocked");
			return _lockCount;
			}

		//
		// ** Rename the program
		//
		public override void RenameContent(string newName)
			{
			// The name comparison is ordinal and case-sensitive, so a rename that changes only
			// letter case still moves the files.
			if (String.Compare(newName, ItemName) == 0)
				return;

			// Save current item data
			string oldSourceFile = FileNameAndPath;
			string oldName = ItemName;
			string oldMetadataFile = GetMetadataFileName(null);

			// Change the item name
			base.RenameContent (newName);

			// Move the metadata file
			string newMetadataFile = GetMetadataFileName(null);
			if (File.Exists(oldMetadataFile))
				{
				try
					{
					// Copy then delete rather than move, so the old file is still in place if the
					// copy fails.
					System.IO.File.Copy(oldMetadataFile, newMetadataFile, true);
					System.IO.File.Delete(oldMetadataFile);
					}
				catch (Exception e)
					{
					// Falied ,restore old program name
					base.RenameContent(oldName);
					throw new ApplicationException(string.Format(StringTable.StrRenameFailed_0_, e.Message));
					}
				}


			// Move the source file
			try
				{
				System.IO.File.Copy(oldSourceFile, FileNameAndPath, true);
				System.IO.File.Delete(oldSourceFile);
				}
			catch (Exception e)
				{
				//
				// Falied ,restore old program name
				//
				base.RenameContent(oldName);

				// Undoes the metadata move as far as it can when the source move fails. Errors
				// here are swallowed so that the source error is the one reported.
				if (File.Exists(newMetadataFile))
					{
					// Restore old metadata file
					try
						{
						System.IO.File.Copy(newMetadataFile, oldMetadataFile, true);
						System.IO.File.Delete(newMetadataFile);
						}
					catch (Exception)
						{
						}
					}

				// Throw error
				throw new ApplicationException(string.Format(StringTable.StrCannotMoveLocalFile_0_, oldSourceFile), e);
				}
			}

		//
		// Copy just the name. Name copy is skiped if this is a from a different project.
		//
		public override void CopyContentFrom(IProjectItem source)
			{
			if (source is Program)
				{
				base.CopyContentFrom (source);
				}
			}

		//
		// ** Synchronize the metadata...
		//
		public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
			{
			// The controller is cast without a null check; every case except Reset uses it at
			// once.
			Controller controller = c as Controller;
			switch(action)
				{
				case ProjectItemSyncAction.CheckIn:
				case ProjectItemSyncAction.CheckOut:
					controller.UnifyEndOfLine(this, true);
					controller.SynchBreakpointsWithController(this);
					SaveMetadata();
					Includes.UpdateFromSourceFile();
					break;

				case ProjectItemSyncAction.Upload:
					controller.UnifyEndOfLine(this, true);
					controller.WriteBreakpointsToController(this);

					// Compile the executable
					if (IsExecutableType)
						{
						controller.CompileProgram(RemoteState);
						}
					break;

				case ProjectItemSyncAction.Download:
					controller.UnifyEndOfLine(this, true);
					controller.ReadBreakpointsFromController(this);

					// Clear all code modifications
					Bookmarks.Clear();

					// Save all metadata
					SaveMetadata();
					Includes.UpdateFromSourceFile();
					break;

				case ProjectItemSyncAction.Reset:
					{
					//
					// Delete local breakpoints
					//
					string metadataFile = GetMetadataFileName(null);
					try
						{
						System.IO.File.Delete(metadataFile);
						}
					catch (Exception e)
						{
						Logger.LogMessage(LogMessageType.Warning, string.Format(StringTable.StrCannotDelete_0_1_, metadataFile, e.Message), e);
						}
					}
					break;

				case ProjectItemSyncAction.Clear:
					controller.UnifyEndOfLine(this, true);

					// Clear all breakpoints
					Breakpoints.Clear();

					// Clear all code modifications
					Bookmarks.Clear();

					//
					// Delete breakpoints in controller
					//
					controller.RemoveAllBreakpoints(this);

					// Save all changes
					SaveMetadata();
					Includes.UpdateFromSourceFile();
					break;
				}
			}


		//
		// File upload required?
		//
		public override bool FileNeedsUpload
			{
			get;
			set;
			}


		//
		// ** File Added By User event handler
		//
		public override void OnAddedByUser(ItemOrigin origin)
			{
			if (RemoteState != null)
				{
				// Try opening the editor
				MainWindow.Instance.OpenProgramEditor(this);
				}
			}

		public override void OnDelete()
			{}

		public override void RemoveItem (ISubItem item, bool deleteLocalFiles)
			{}

		//
		// ** Private members
		//

		//
		// ** ProgramRemoteState property changed event handler
		//
		private void OnRemoteStatePropertyChanged (object sender, PropertyChangedEventArgs e)
			{
			// All remote state properties are directly exposed by the program item instance
			switch (e.PropertyName)
				{
				// A compile-state change must reach includers before listeners hear of it, so that
				// their state is consistent when the UI reacts.
				case "IsCompiled":
					// Update includers state
					UpdateIncludersCompiledState();
					NotifyPropertyChanged(e.PropertyName);
					break;

				case "IsRunning":
				case "CanBeRunMoreThanOnce":
					NotifyPropertyChanged(e.PropertyName);
					break;

				// Autorun values are copied into this item's own properties, which also marks the
				// project dirty.
				case "AutorunProcess":
					AutorunProcess = RemoteState.AutorunProcess;
					break;

				case "IsAutorun":
					IsAutorun = RemoteState.IsAutorun;
					break;
				}
			}


		//
		// ** Static member functions
		//

		internal static byte[] GetItemCRC (string itemName, XmlElement serializedItem, ProgramType_t type, string projectFolder)
			{
			string typeText = serializedItem.GetAttribute("Type");
			string itemFile = Path.Combine(projectFolder, itemName + type.GetFileExtension());

			if (File.Exists(itemFile))
				return GetFileCRC(itemFile);

			// Returns a zero CRC of two bytes when the file is missing. typeText is read but not
			// used.
			byte[] bytes = new byte[2];
			bytes[0] = bytes[1] = 0;
			return bytes;
			}

		public override void CloseOpenedContentEditors (UserCancelEventArgs args)
			{}

		public override void PrepareForProjectCheck (UserCancelEventArgs args)
			{
			foreach (IDocumentContainer dc in MainWindow.Instance.DocumentContainers)
				{
				ProgramEditorControl pec = dc.Content as ProgramEditorControl;
				// Saves each modified editor on this program; the check is cancelled at the first
				// editor whose save is refused or fails.
				if (pec != null && pec.Program == this && pec.IsModified && !pec.SaveDocument(true))
					{
					// Cancel check in
					args.Cancel = true;
					args.UserPrompted = true;
					break;
					}
				}
			}
			
		public virtual bool WatchVariablesSupported
			{
			get { return IsRunnableType; }
			}
		
		public virtual bool BreakpointsSupported
			{
			// Encrypted programs give no breakpoints, since their lines cannot be mapped.
			get { return IsExecutableType && !IsEncrypted; }
			}

		public void NotifyBreakpointsChanged ()
			{
			NotifyPropertyChanged("AllBreakpoints");
			NotifyPropertyChanged("HasAnyBreakpoints");
			}

		public bool HasAnyBreakpoints 
			{
			get { return Breakpoints.Count > 0; }
			}

		public IEnumerable<IBreakpoint> AllBreakpoints
			{
			get { return Breakpoints; }
			}

		void IBreakpointProvider.DeleteBreakpoint (IBreakpoint bp)
			{
			// Only a Breakpoint is passed on; the local list is not changed here and is expected
			// to follow the controller.
			Breakpoint breakpoint = bp as Breakpoint;
			if (breakpoint == null)
				return;

			// Remove breakpoint in the controller
			if (Controller != null)
				Controller.RemoveBreakpoint(this, bp.BkpLine);
			}

		void IBreakpointProvider.DeleteAllBreakpoints ()
			{
			// Remove all breakpoints in the controller
			if (Controller != null)
				Controller.RemoveAllBreakpoints(this);
			}

		//
		// Implementation of IExportableItem
		//
		public void SaveToFile(string fileName)
			{
			// Copy does not overwrite, so saving onto an existing file throws.
			if (Descriptor.Capabilities.IsSet(ProjectItemTypeCapabilities.UserCanExport))
				System.IO.File.Copy(FileNameAndPath, fileName);
			}

		//
		// Implementation of IWatchVariableAutoComplete
		//
		public static IEnumerable<string> ListVariablesSuggestions(IController controller, string programName)
			{
			IEnumerable<VariableEntry> variables = null;
			try
				{
				// TCP commands must not be issued by the UI thread due to possible
				// timeout and application locks
				CancelableOperation.ExecuteInThread(
					(oc) => { if (!EDPROG.ExecuteListVariables(controller.CommandQueue, programName, out variables, oc)) variables = null; },
					new TimeoutCommunicationsContext(controller.ConnectionSettings.TimeoutCommand * 2),
					500   // Give some time the other operations to complete
					);
				}
			catch (Exception) { return null; }

			// Null means no suggestions, whether from a failed command or an exception.
			return variables == null ? null : variables.Select(v => v.name);
			}

		IEnumerable<string> IWatchVariableAutoComplete.Suggestions
			{
			get
				{
				return Controller == null ? null : ListVariablesSuggestions(Controller, DisplayName);
				}
			}

		//
		// Find and Replace result item
		//
		internal class FindReplaceResult : IFindReplaceResult, INotifyPropertyChanged
			{
			private static System.Windows.Media.Imaging.BitmapImage _iconProgram = new System.Windows.Media.Imaging.BitmapImage(new Uri("/JalvadorSharedLibrary;component/Images/ProgramBASIC.png", UriKind.RelativeOrAbsolute));

			private string _programName;
			private int _line;
			private int _posLineStart;
			private int _posMatch;
			private int _matchLength;
			private string _searchPattern;
			private string _replaceString;
			private RegexOptions _searchOptions;
			private TextAnchor _anchor;
			private string _documentDisplayName;
			private string _locationInDocument;
			private TextSegment[] _matches;
			private FindReplaceResultStatus _status;

			// Constructor
			public FindReplaceResult(Program p, string lineText, int line, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
				{
				_programName = p.ItemName;
				_line = line;
				_posLineStart = posLineStart;
				_posMatch = posMatch;
				_matchLength = matchLength;
				_documentDisplayName = p.DisplayName;
				_locationInDocument = String.Format("({0})", line);
				_matches = new TextSegment[] { new TextSegment(lineText, (posMatch - posLineStart), matchLength) };

				_searchPattern = search.ToRegexSearchString();
				_searchOptions = search.ToRegexOptions(true);
				_replaceString = search.ReplaceString;
				}



			//
			// Implementation of IFindReplaceResult interface
			//
			public ImageSource Icon
				{
				get { return _iconProgram; }
				}

			public string DocumentName
				{
				get { return _documentDisplayName; }
				}

			public object Location
				{
				get { return _locationInDocument; }
				}

			public TextSegment[] Matches
				{
				get { return _matches; }
				}

			public bool Select()
				{
				bool res = false;

				// Find item's document
				Program program = MainWindow.Instance.Project.FindItemByName<Program>(_programName);
				if (program != null)
					{
					// Get document
					IDocumentContainer dc = program.Controller != null ? program.Controller.MainWindow.HasOpenedDocumentFor(program) : null;
					if (dc == null)
						{
						// Open document
						dc = MainWindow.Instance.OpenProgramEditor(program).Container;
						}

					ProgramEditorControl pec = dc.Content as ProgramEditorControl;
					if (pec != null)
						{
						try
							{
							// Navigate
							int selStart = this._posMatch;
							// A live anchor follows edits made since the search, so its offset is
							// preferred to the stored one.
							if (_anchor != null && !_anchor.IsDeleted)
								selStart = _anchor.Offset;
							string posText = pec.__Editor.Document.GetText(selStart, _matchLength);
							// The text is checked against the pattern again before selecting, so a
							// stale result is reported as not found instead of selecting unrelated
							// text.
							if (System.Text.RegularExpressions.Regex.IsMatch(posText, _searchPattern, _searchOptions))
								{
								pec.__Editor.Select(selStart, _matchLength);
								pec.__Editor.EnsurePositionVisible(_line + 1, selStart);
								dc.Activate();
								res = true;
								}
							}
						catch (ArgumentOutOfRangeException)
							{
							// Just ignore it
							}
						}
					else
						{
						// There is no code editor, just open the container
						dc.Activate();
						res = true;
						}
					}

				if (!res)
					Status =  FindReplaceResultStatus.NotFound;

				return res;
				}

			public void AttemptTarget(IDocumentControl dc)
				{
				ProgramEditorControl pec = dc as ProgramEditorControl;
				// An anchor is made only once, on the first editor opened for the matching
				// program; SurviveDeletion false makes it report deletion when its text is
				// removed.
				if (pec != null && pec.Program.ItemName == _programName && _anchor == null)
					{
					try
						{
						// Create text anchor
						_anchor = pec.__Editor.Document.CreateAnchor(_posMatch);
						_anchor.SurviveDeletion = false;
						_anchor.MovementType = AnchorMovementType.AfterInsertion;

						// Register close document event
						dc.Container.Closed += new EventHandler(OnEditorClosed);
						}
					catch (Exception)
						{
						// Just ignore it
						}
					}
				}

			void OnEditorClosed (object sender, EventArgs e)
				{
				// Once the editor closes, the anchor belongs to a dead document, so it is dropped
				// and later replacements use offsets in the file.
				_anchor = null;
				IDocumentContainer dc = sender as IDocumentContainer;
				if (dc != null)
					dc.Closed -= new EventHandler(OnEditorClosed);
				}

			public FindReplaceResultStatus Status
				{
				get { return _status; }
				set
					{
					if (_status != value)
						{
						_status = value;
						NotifyPropertyChanged("Status");
						}
					}
				}

			public System.Windows.DataTemplate CustomTemplate
				{
				get { return null; }
				}


			//
			// Locally-visible FindReplaceResult extensions
			// 

			internal bool Replace(ReplaceContext context)
				{
				bool isModified = false;

				// Find item's and update its text
				Program program = MainWindow.Instance.Project.FindItemByName<Program>(this._programName);
				// Results for a running program are never replaced; they are marked as not found.
				if (program != null && !program.IsRunning)
					{
					if (_anchor != null)
						{
						if (!_anchor.IsDeleted)
							{
							// Replace the specified text
							_anchor.Document.Replace(_anchor.Offset, _matchLength, _replaceString);
							isModified = true;
							}
						}
					else if (context != null)
						{
						isModified = context.CheckAndReplace(_posMatch, _matchLength, _searchPattern, _searchOptions, _replaceString);
						}
					}

				this.Status = isModified ? FindReplaceResultStatus.Replaced : FindReplaceResultStatus.NotFound;
				return isModified;
				}

			//
			// Implementation of INotifyPropertyChanged
			//
			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
			public void NotifyPropertyChanged(string propertyName)
				{
				if (this.PropertyChanged != null)
					this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
				}

			internal int Line
				{
				get
					{
					return this._line;
					}
				}

			internal int PosLineStarrt
				{
				get
					{
					return this._posLineStart;
					}
				}
			internal int PosMatch
				{
				get
					{
					return this._posMatch;
					}
				}

			}
			
		//
		// Helper class - holds text of the document being modified by replacements,
		// to allow the text replacement in muliple places and line join on big texts
		// in one fell swoop
		//
		internal class ReplaceContext
			{
			// Text being replaced
			StringBuilder _documentText;
			// Text offset correction towards end of the text
			int _offsetCorrection;
			// Last position (text offset) for which replacement was requested - used to detect
			// placement requests in wrong offset order
			int _lastPosRequested;
			// Makes sure the text is actually changed
			bool _isDocumentModified;


			// Constructor
			public ReplaceContext(string docText, int estimatedNewSize)
				{
				// Builds the buffer with room for every replacement string, so appending does not
				// have to regrow it. The actual final size can still differ from this estimate.
				_documentText = new StringBuilder(docText, estimatedNewSize);
				_offsetCorrection = 0;
				}

			// Makes replacements to the text, assuming it is provided in the sequential order
			public bool CheckAndReplace(int atPos, int length, string searchPattern, RegexOptions searchOptions, string replaceString)
				{
				int documentLength = _documentText.Length;
				// Replace positions should come in the order, so the replacement should come after last one
				if (atPos < _lastPosRequested)
					return false;

				// Should still find the lenght block of text in the bounds
				int at = atPos + _offsetCorrection;
				// Rejects a window that starts at or beyond the end or runs past it, which can
				// happen when the file shrank since the matches were found.
				if (at >= documentLength || (at + length) > documentLength)
					return false;

				// Find the text that we have at the location
				string matchedText = _documentText.ToString(at, length);

				// Still match the seach text at the offset
				if (Regex.IsMatch(matchedText, searchPattern, searchOptions))
					{
					// Replaces only inside the window [at, at+length), so an identical earlier
					// occurrence of the matched text is left untouched; the start is the shifted
					// offset, not the original one.
					_documentText.Replace(matchedText, replaceString, atPos + _offsetCorrection, length);
					// Adds the growth or shrink of this replacement to the running correction.
					// Example: replacing "ab" with "abcd" at original offset 10 makes the next
					// request at original 20 land at 22.
					_offsetCorrection += _documentText.Length - documentLength;
					_isDocumentModified = true;
					_lastPosRequested = atPos;
					return true;
					}

				return false;
				}

			public bool IsDocumentModified
				{
				get { return _isDocumentModified; }
				}

			public string GetResult ()
				{
				return _documentText.ToString();
				}
			}
		}
	}
