/*
 * Models a program project item whose per-program state (breakpoints, code labels, includes and
 * defined variables) lives in four collections created in the constructor and released in
 * OnDispose, and shifts their line numbers whenever the text's line count changes. Run, stop, step
 * and compile requests are forwarded to the RemoteState object when it implements IRunnableItem.
 * The program also listens to that remote state's PropertyChanged to mirror compile, run and
 * autorun state. Breakpoints and bookmarks are stored beside the source in a separate XML metadata
 * file with the .prg extension, which load, rename, erase and synchronize calls keep in step with
 * the source file. Includes link programs: a successful compile recompiles every includer, and
 * losing compiled state invalidates the includers' remote compiled state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Timers;
using System.Windows;
using System.Xml;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Search;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Properties;



namespace Jalvador.SharedLibrary {
  /// <summary>
  /// This class represents a Project item for a program (discriminated by Program.Type).
  /// </summary>
  public abstract class Program : TextProjectItemBase, IBreakpointProvider, INotifyPropertyChanged, IRunnableItem {
    public const int UnknownProcessNumber = -1;
    /// <summary>
    /// Name of the root element of the metadata XML; LoadMetadata rejects a file whose root has any
    /// other name.
    /// </summary>
    private const string _keyProgramMetadataRoot = "Program";
    /// <summary>
    /// Extension swapped onto the item's file path to get the metadata file, so it sits beside the
    /// source with the same base name.
    /// </summary>
    private const string _metadataExtension = ".prg";

    private ProgramBreakpoints _breakpoints;
    private ProgramCodeLabels _codelabels;
    private ProgramVariables _definedVariables;
    private FixedSuffixItemDescriptor _suffixDescriptor;
    private int _autorunProcess;
    private bool _isAtorun;
    /// <summary>
    /// Nesting counter behind Lock and Unlock; IsLocked is true while it is above zero.
    /// </summary>
    private int _lockCount;
    private ProgramIncludes _includes;
    /// <summary>
    /// Starts at -1 until set; later changes through ProcessAffinity mark the project dirty.
    /// </summary>
    private int _processAffinity = -1;

    /// <summary>
    /// Each collection receives this program. ProgramBreakpoints reads Controller and subscribes to
    /// Project.PropertyChanged, so the base constructor must leave Project set. The ProgramManager
    /// registration is undone in OnDispose.
    /// </summary>
    public Program(IProject p, FixedSuffixItemDescriptor descriptor, string name) : base(p, name, descriptor) {
      _suffixDescriptor = descriptor;
      _breakpoints = new ProgramBreakpoints(this);
      _codelabels = new ProgramCodeLabels(this);
      _includes = new ProgramIncludes(this);
      _definedVariables = new ProgramVariables(this);
      ProgramManager.Register(this);
    }

    /// <summary>
    /// Returns a fixed sample source with an include line, labels, GOTOs and a FOR loop, joined
    /// with \n line endings.
    /// </summary>
    public static string DbgGetDummyCode() {

      return @"include ""mylib""" + "\n"
           + "\n"
           + "label:\n"
           + "PRINT \"hello world3\"\n"
           + "a = 10: b=10\n"
           + "GOTO label\n"
           + "\n"
           + "    GOTO drug_label\n"
           + "\n"
           + "drug_label:\n"
           + "\n"
           + "FOR i=0TO 10\n"
           + "PRINT i\n"
           + "NEXT i\n"
           + "\n";
    }


    // Remote state hookup
    public override IProjectItemRemoteState RemoteState {
      get { return base.RemoteState; }
      set {
        // Returning early on the same instance keeps the handler from being attached twice.
        if (RemoteState == value) return;
        // The handler moves from the old remote state to the new one, so only the current one
        // drives this program's compile, run and autorun properties.
        if (RemoteState != null) RemoteState.PropertyChanged -= OnRemoteStatePropertyChanged;
        base.RemoteState = value;
        if (RemoteState != null) RemoteState.PropertyChanged += OnRemoteStatePropertyChanged;
      }
    }

    protected override void OnDispose(bool isDisposing) {
      if (isDisposing) {
        // Unregistering and disposing the collections only on explicit disposal;
        // ProgramBreakpoints.Dispose also detaches its project and controller event handlers.
        ProgramManager.Unregister(this);
        if (_breakpoints != null) _breakpoints.Dispose();
        if (_codelabels != null) _codelabels.Dispose();
        if (_includes != null) _includes.Dispose();
        if (_definedVariables != null) _definedVariables.Dispose();
      }
      base.OnDispose(isDisposing);
    }

    public ProgramBreakpoints Breakpoints { get { return _breakpoints; } }
    public ProgramCodeLabels CodeLabels { get { return _codelabels; } }
    public ProgramVariables DefinedVariables { get { return _definedVariables; } }

    public int ProcessAffinity {
      get { return _processAffinity; }
      set {
        if (_processAffinity != value) {
          _processAffinity = value;
          NotifyPropertyChanged("ProcessAffinity");
          SetDirty();
        }
      }
    }

    public override void ReplaceSourceCode(string programCode) {
      // Old breakpoints and bookmarks refer to line numbers of the replaced text. They are dropped
      // locally and, when the connection is at least ConnDirect and a remote state exists, on the
      // controller too, before the new code is saved.
      Breakpoints.Clear();
      if (Controller != null && Controller.ConnectionState >= ConnectionState.ConnDirect && RemoteState != null) {
        Controller.RemoveAllBreakpoints(this);
      }
      Bookmarks.Clear();
      SaveSourceCode(programCode);
    }

    /// <summary>
    /// Passes the same startLine and delta to all four line-bound collections after the base class
    /// has handled its own, so breakpoints, labels, includes and variables stay on the lines they
    /// marked.
    /// </summary>
    public override void RaiseLineCountChanged(int startLine, int delta) {
      base.RaiseLineCountChanged(startLine, delta);
      _breakpoints.AdjustLineNumbers(startLine, delta);
      _codelabels.AdjustLineNumbers(startLine, delta);
      _includes.AdjustLineNumbers(startLine, delta);
      _definedVariables.AdjustLineNumbers(startLine, delta);
    }

    public override void RaiseCodeFileChanged(object sender) {
      base.RaiseCodeFileChanged(sender);
      // A changed code file may add or remove INCLUDE lines, so the include list is rebuilt after
      // the base notification.
      UpdateIncludesFromCodeFile();
    }

    /// <summary>Some parts of the program might have become dirty/missing, if this program is
    /// modified. Therefore, we make sure that every program that includes this program knows, that
    /// it needs recompilation.</summary>
    private void UpdateIncludersCompiledState() {
      // Acts only while this program is not compiled and belongs to a real project; each
      // includer's remote state is told its compiled result is stale.
      if (!IsCompiled && Project != null && Project.IsProject) {
        IEnumerable<IProjectItem> includers = Project.GetIncludersOf(ItemName);
        // GetIncludersOf returns null rather than an empty list when nothing includes this
        // program.
        if (includers != null) {
          foreach (IProjectItem includer in includers) {
            IProjectItemRemoteState rs = includer.RemoteState;
            if (rs != null) rs.InvalidateCompiledState();
          }
        }
      }
    }

    /// <summary>
    /// With force false this returns at once if this program is compiled; Compile passes true. Each
    /// includer is a Program, whose Compile on success calls CompileIncluders(true) for itself, so
    /// the rebuild climbs the include chain. If A includes B and B includes C, compiling C compiles
    /// B, and if that succeeds, A.
    /// </summary>
    private void CompileIncluders(bool force) {
      // If the included program is compiled, so are the includers, and nothing else to do.
      if (IsCompiled && force == false) return;

      // Rebuild the includer, too. Uses recursion.
      if (Project != null && Project.IsProject) {
        IEnumerable<IProjectItem> includers = Project.GetIncludersOf(ItemName);
        if (includers != null) {
          foreach (IProjectItem includer in includers) {
            if (includer is IRunnableItem cItem) cItem.Compile();
          }
        }
      }
    }

    #region Controller call routings

    public void SetDirty() {
      // Marks the whole project, not just this item, as needing a save; outside a project nothing
      // happens.
      if (Project != null) Project.SetDirty();
    }

    protected string GetMetadataFileName(string pathProjectFolder) {
      // For example, an item file name.ext in the folder maps to name.prg.
      return Path.ChangeExtension(GetItemFilePathName(pathProjectFolder), _metadataExtension);
    }

    public override void SaveMetadata(string pathFolder) {
      string fileName = GetMetadataFileName(pathFolder);
      try {
        // FileMode.Create overwrites any earlier metadata file; the root element holds the
        // breakpoints followed by the bookmarks.
        using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
        using (XmlTextWriter xmlWrt = new XmlTextWriter(fs, System.Text.Encoding.UTF8)) {
          xmlWrt.Formatting = Formatting.Indented;
          xmlWrt.Indentation = 4;
          xmlWrt.WriteStartDocument();
          xmlWrt.WriteStartElement(_keyProgramMetadataRoot);
          Breakpoints.SaveAsXml(xmlWrt);
          Bookmarks.SaveAsXml(xmlWrt);
          xmlWrt.WriteEndElement();
          xmlWrt.WriteEndDocument();
        }
      } catch (Exception e) {
        // Failures are logged and swallowed, so callers cannot tell whether the metadata was
        // written.
        Logger.LogMessage(LogMessageType.Error, e.Message, e);
      }
    }

    protected override void LoadMetadata() {
      string fileName = Path.ChangeExtension(FileNameAndPath, _metadataExtension);
      // A missing metadata file leaves the current breakpoints and bookmarks untouched.
      if (!File.Exists(fileName)) return;
      try {
        // Both lists are cleared before parsing. Any later exception, including the
        // unexpected-root error, is swallowed, so a damaged file can leave them empty or partly
        // loaded.
        Breakpoints.Clear();
        Bookmarks.Clear();
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.Load(fileName);
        if (xmlDoc.DocumentElement == null || xmlDoc.DocumentElement.Name != _keyProgramMetadataRoot)
          throw new ApplicationException(Localizable.ErrUnexpectedXmlContent);
        foreach (XmlElement element in xmlDoc.DocumentElement.ChildNodes) {
          // Children are matched by element name; unknown children are skipped.
          switch (element.Name) {
          case ProgramBreakpoints._keyObjectName:
            Breakpoints.LoadFromXml(element);
            break;
          case "Bookmarks":
            Bookmarks.LoadFromXml(element);
            break;
          }
        }
      } catch (Exception) {
        return;
      }
    }

    public int AutorunProcess {
      get { return _autorunProcess; }
      set {
        // Also reached from OnRemoteStatePropertyChanged, so a value reported by the remote state
        // marks the project dirty as well.
        if (_autorunProcess != value) {
          _autorunProcess = value;
          NotifyPropertyChanged("AutorunProcess");
          SetDirty();
        }
      }
    }

    public bool IsAutorun {
      get { return _isAtorun; }
      set {
        // Same path as AutorunProcess: local edits and remote-state updates both notify and set
        // the project dirty.
        if (_isAtorun != value) {
          _isAtorun = value;
          NotifyPropertyChanged("IsAutorun");
          SetDirty();
        }
      }
    }

    /// <summary>As we need to save several elements in differnt files, do not use an element-oriented serialization.</summary>
    public override void SaveAsXml(XmlWriter sw) {
      // See SaveMetadata
    }

    /// <summary>As we need to restore several elements from differnt files, do not use an element-oriented serialization.</summary>
    public override void LoadFromXml(XmlElement element) {
      // Reads the same child layout SaveMetadata writes, but from an element supplied by the
      // caller rather than from the metadata file.
      Breakpoints.Clear();
      Bookmarks.Clear();
      foreach (XmlElement child in element.ChildNodes) {
        switch (child.Name) {
        case ProgramBreakpoints._keyObjectName:
          Breakpoints.LoadFromXml(child);
          break;
        case "Bookmarks":
          Bookmarks.LoadFromXml(child);
          break;
        }
      }
    }

    #endregion Controller call routings

    #region ProjectItemBase

    public override bool CreateContent() {
      // Returns false: no new content is created for a program here.
      return false;
    }

    public override void LoadContent() {
      // Encrypted items skip the existence check. Otherwise a missing source file raises
      // ProjectItemLoadFailedException wrapping a FileNotFoundException.
      if (!IsItemEncrypted && !File.Exists(FileNameAndPath)) {
        string msg = string.Format(Localizable.ErrProgramFileXDoesNotExist, FileNameAndPath);
        throw new ProjectItemLoadFailedException(this, msg, new FileNotFoundException(msg, FileNameAndPath));
      }
      // Metadata loads first, so breakpoints and bookmarks are already restored when
      // code-file-loaded listeners run.
      LoadMetadata();
      RaiseCodeFileLoaded(this);
    }

    public override void SaveContentTo(string path, bool contentsOnly = false) {
      base.SaveContentTo(path, contentsOnly);
    }

    public override void EraseContent() {
      // Only the metadata file is deleted here, and only inside a project. A delete failure is
      // rethrown as ApplicationException naming the file.
      if (Project == null || Project.IsProject == false) return;
      string fileName = GetMetadataFileName(null);
      try {
        File.Delete(fileName);
      } catch (Exception ex) {
        throw new ApplicationException(string.Format(Localizable.StrCannotDeleteLocalFile_0_, fileName), ex);
      }
    }

    #endregion

    #region IRunnable implementation

    /// <summary>
    /// Each IRunnableItem member below forwards to RemoteState when it implements IRunnableItem;
    /// without one, actions do nothing and queries return false.
    /// </summary>
    public void Run(int processNumber) {
      if (RemoteState is IRunnableItem cItem) cItem.Run(processNumber);
    }

    public bool CanRun {
      get { return RemoteState is IRunnableItem cItem && cItem.CanRun; }
    }

    public void Stop(int processNumber) {
      if (RemoteState is IRunnableItem cItem) cItem.Stop(processNumber);
    }

    public bool CanStop {
      get { return RemoteState is IRunnableItem cItem && cItem.CanStop; }
    }

    public virtual void Resume(int processNumber) {
      if (RemoteState is IRunnableItem cItem) cItem.Resume(processNumber);
    }

    public virtual void StepRun(int processNumber) {
      if (RemoteState is IRunnableItem cItem) cItem.StepRun(processNumber);
    }

    public void StepIn(int processNumber) {
      if (RemoteState is IRunnableItem cItem) cItem.StepIn(processNumber);
    }

    public bool CanStepRun(int processNumber) {
      return RemoteState is IRunnableItem cItem && cItem.CanStepRun(processNumber);
    }

    public void SetLine(string programName, int processNumber, int line) {
      if (RemoteState is IRunnableItem cItem) cItem.SetLine(programName, processNumber, line);
    }

    public void StartFromLine(string programName, int line) {
      if (RemoteState is IRunnableItem cItem) cItem.StartFromLine(programName, line);
    }

    public bool IsInStepMode(int processNumber) {
      return RemoteState is IRunnableItem cItem && cItem.IsInStepMode(processNumber);
    }

    public bool Compile() {
      if (RemoteState is IRunnableItem cItem && cItem.Compile()) {
        // This program might be included in other programs. As this program has changed, the other programs must be recompiled, too.
        CompileIncluders(true);
        return true;
      }
      // False when there is no runnable remote state or its compile fails; includers are then left
      // alone.
      return false;
    }

    /// <summary>
    /// Clears this program's own error, then finds each included program by name through Controller
    /// and clears its errors as well. This recurses down that program's own includes; names not
    /// found are skipped.
    /// </summary>
    public void ClearCompileError() {
      if (RemoteState is IRunnableItem cItem) cItem.ClearCompileError();
      foreach (Include include in Includes) {
        Program p = Controller.FindItemByName<Program>(include.IncludedProgram);
        p?.ClearCompileError();
      }
    }

    public bool CanCompile {
      get { return RemoteState is IRunnableItem cItem && cItem.CanCompile; }
    }

    public bool IsRunning {
      get { return RemoteState is IRunnableItem cItem && cItem.IsRunning; }
    }

    public bool IsCompiled {
      get { return RemoteState is IRunnableItem cItem && cItem.IsCompiled; }
    }

    public bool CanBeRunMoreThanOnce {
      get { return RemoteState is IRunnableItem cItem && cItem.CanBeRunMoreThanOnce; }
    }

    public bool IsLocked {
      get { return _lockCount > 0; }
    }

    /// <summary>
    /// Lock and Unlock nest: two Locks and one Unlock leave the count at 1 and IsLocked true. Each
    /// call raises IsLocked even when its value does not change.
    /// </summary>
    public int Lock() {
      ++_lockCount;
      NotifyPropertyChanged("IsLocked");
      return _lockCount;
    }

    public int Unlock() {
      --_lockCount;
      NotifyPropertyChanged("IsLocked");
      return _lockCount;
    }

    /// <summary>
    /// IsCompiled first invalidates includers, which only acts when this program is now uncompiled,
    /// and then forwards the notification. Autorun values are copied into the local properties,
    /// whose setters notify and mark the project dirty. Property names not listed are ignored.
    /// </summary>
    private void OnRemoteStatePropertyChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
      case "IsCompiled":
        UpdateIncludersCompiledState();
        NotifyPropertyChanged(e.PropertyName);
        break;

      case "IsRunning":
      case "CanBeRunMoreThanOnce":
        NotifyPropertyChanged(e.PropertyName);
        break;

      case "AutorunProcess":
        if (RemoteState is IRunnableItem cItem)
          AutorunProcess = cItem.AutorunProcess;
        break;

      case "IsAutorun":
        if (RemoteState is IRunnableItem cItemAutorun) IsAutorun = cItemAutorun.IsAutorun;
        break;
      }
    }

    #endregion IRunnable implementation

    #region Implementation of ProjectItemBase

    public override void RenameContent(string newName) {
      // An identical name (exact-case comparison) is a no-op.
      if (string.Compare(newName, ItemName) == 0) return;

      // Old paths are captured before base.RenameContent changes ItemName and FileNameAndPath.
      string fileNameAndPathOld = FileNameAndPath;
      string itemNameOld = ItemName;
      string metadataNameOld = GetMetadataFileName(null);
      base.RenameContent(newName);
      // We are now renamed, but need to move the files manually to their new location
      string metadataNameNew = GetMetadataFileName(null);
      // Files are moved by copy-then-delete with overwrite: metadata first, then the source.
      if (File.Exists(metadataNameOld)) {
        try {
          File.Copy(metadataNameOld, metadataNameNew, true);
          File.Delete(metadataNameOld);
        } catch (Exception ex) {
          throw new ApplicationException(string.Format(Localizable.StrRenameFailed_0_, ex.Message));
        }
      }

      try {
        File.Copy(fileNameAndPathOld, FileNameAndPath, true);
        File.Delete(fileNameAndPathOld);
      } catch (Exception ex) {
        // Restore the old file names
        base.RenameContent(itemNameOld);
        if (File.Exists(metadataNameNew)) {
          try {
            File.Copy(metadataNameNew, metadataNameOld, true);
            File.Delete(metadataNameNew);
          } catch (Exception) {
            // Nothing more to do
          }
        }
        throw new ApplicationException(string.Format(Localizable.StrCannotMoveLocalFile_0_, fileNameAndPathOld), ex);
      }
    }

    public override void CopyContentFrom(IProjectItem source) {
      // Sources that are not TextProjectItemBase are ignored without error.
      if (source is TextProjectItemBase)
        base.CopyContentFrom(source);
    }

    /// <summary>
    /// Every action except Remove first unifies line endings through the controller. Any exception,
    /// including the IOException raised for Remove, is logged rather than thrown to the caller.
    /// </summary>
    public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action) {
      IController ctrl = c;
      try {
        switch (action) {
        case ProjectItemSyncAction.Undefined:
        case ProjectItemSyncAction.Ignore:
          ctrl.UnifyEndOfLine(this);
          ctrl.SynchBreakpointsWithController(this);
          SaveMetadata();
          Includes.UpdateFromSourceFile();
          break;
        // Pushes local breakpoints to the controller and compiles there only for executable
        // program types.
        case ProjectItemSyncAction.CopyToController:
          ctrl.UnifyEndOfLine(this);
          ctrl.WriteBreakpointsToController(this);
          if (IsExecutableType) ctrl.CompileProgram(RemoteState);
          break;
        // The controller copy wins: breakpoints are read back, bookmarks are dropped, then
        // metadata is saved and includes reparsed from the source.
        case ProjectItemSyncAction.CopyToProject:
          ctrl.UnifyEndOfLine(this);
          ctrl.ReadBreakpointsFromController(this);
          Bookmarks.Clear();
          SaveMetadata();
          Includes.UpdateFromSourceFile();
          break;
        case ProjectItemSyncAction.Remove:
          string metadataFile = GetMetadataFileName(null);
          try {
            File.Delete(metadataFile);
          } catch (Exception ex) {
            throw new IOException(string.Format(Localizable.StrCannotDelete_0_1_, metadataFile, ex.Message), ex);
          }
          break;
        // After a merge the line numbers no longer match, so breakpoints are cleared locally and
        // on the controller, together with bookmarks.
        case ProjectItemSyncAction.Merged:
          ctrl.UnifyEndOfLine(this);
          Breakpoints.Clear();
          Bookmarks.Clear();
          ctrl.RemoveAllBreakpoints(this);
          SaveMetadata();
          Includes.UpdateFromSourceFile();
          break;
        }
      } catch (Exception ex) {
        Logger.LogMessage(LogMessageType.Error, string.Format(Localizable.StrErrorDuringSynchronizeMetadata_0_1_, action.ToString(), ex.Message), ex);
      }
    }

    #endregion Implementation of ProjectItemBase


    public override bool FileNeedsUpload {
      get;
      set;
    }

    #region Implementation of TreeViewItemViewModel

    /// <summary>
    /// Opens the program editor only when a controller-side remote state exists.
    /// </summary>
    public override void OnAddedByUser(FrameworkElement sender, ItemOrigin origin) {
      if (RemoteState != null) {
        Project.MainWindow.OpenProgramEditor(this);
      }
    }

    public override void OnDelete() {
      // nothing here
    }

    public override void RemoveSubItem(ISubItem item, bool deleteLocalFiles) {
      // No subitems
    }

    #endregion Implementation of TreeViewItemViewModel

    /// <summary>
    /// Returns the CRC of the file named itemName plus the type's extension in projectFolder;
    /// serializedItem is not read. A missing file yields a two-byte array of zeros.
    /// </summary>
    public static byte[] GetItemCRC(string itemName, XmlElement serializedItem, ProgramType_t type, string projectFolder) {
      string fileName = Path.Combine(projectFolder, itemName + type.GetFileExtension());
      if (File.Exists(fileName))
        return ProjectItemBase.GetFileCRC(fileName);
      return new byte[2] {0,0};
    }

    /// <summary>Lets the model shut down any controls, which use content that is about to be changed.</summary>
    /// <param name="args">In: Information about cancellation; Out: State of cancellation.</param>
    public override void CloseOpenedContentEditors(UserCancelEventArgs args) {
    }

    /// <summary>Ensures that the passed item's content can be changed without damaging the local copy.</summary>
    /// <param name="args">In: Information about cancellation; Out: State of cancellation.</param>
    public override void PrepareForProjectCheck(UserCancelEventArgs args) {
      // For each open editor showing this program with unsaved changes, SaveDocument(true) is
      // tried. The first failure cancels the check and marks the user as prompted. A null args
      // does nothing.
      if (args != null) {
        foreach (IDocumentContainer container in MPSingletons.MainWindow.OpenDocuments) {
          IDocumentEditor editor = container.Content as IDocumentEditor;
          if (editor != null && editor.Document == this) {
            if (editor.IsModified) {
              if (!editor.SaveDocument(true)) {
                args.Cancel = true;
                args.UserPrompted = true;
                return;
              }
            }
          }
        }
      }
    }

    // Indicate if the program supports to add/edit watch variables.
    public virtual bool WatchVariablesSupported {
      get { return IsRunnableType; }
    }

    // Indicate if the program supports to add/edit breakpoints.
    public virtual bool BreakpointsSupported {
      // Encrypted program types never support breakpoints, even when executable.
      get { return IsExecutableType && ProgramTypeExtensions.IsEncrypted(Type) == false; }
    }

    #region IBreakpointProvider implementation
    /// <summary>
    /// Notifies the UI of changes to breakpoints.
    /// </summary>
    public void NotifyBreakpointsChanged() {
      // Called by ProgramBreakpoints after a sync or a controller edit, so bindings to
      // AllBreakpoints and HasAnyBreakpoints refresh.
      NotifyPropertyChanged("AllBreakpoints");
      NotifyPropertyChanged("HasAnyBreakpoints");
    }

    public bool HasAnyBreakpoints { 
      get { return Breakpoints.Count > 0; } 
    }

    /// <summary> Gets an IEnumerable of breakpoints for UI bindings.</summary>
    public IEnumerable<IBreakpoint> AllBreakpoints {
      get { return Breakpoints; }
    }

    void IBreakpointProvider.DeleteBreakpoint(IBreakpoint bp) {
      // Only ProgramBreakpoint instances are handled, and the local list is not changed here.
      // ProgramBreakpoints removes the entry when the controller reports a Remove for this program
      // through BreakpointEdit.
      if (!(bp is ProgramBreakpoint pBp)) return;
      if (Controller != null) {
        Controller.RemoveBreakpoint(this, bp.BkpLine);
      }
    }

    void IBreakpointProvider.DeleteAllBreakpoints() {
      if (Controller != null) {
        Controller.RemoveAllBreakpoints(this);
      }
    }
    #endregion  IBreakpointProvider implementation

    /// <summary>
    /// Refiner for FindAll method: When the same program is already open in the
    /// programming window, we have to use the implementation of the LocalSearch
    /// service, because the document's content might have changed, but not been
    /// saved to the ProjectItem.
    /// </summary>
    public override void FindAll(IFindReplaceTextParams search, List<IFindReplaceResult> matches, ICommunicationsContext operationContext) {
      // Without a controller, the base search runs directly.
      if (Project.Controller != null) {
        // Special cas for 'only documents'
        IDocumentContainer doc = Project.Controller.MainWindow.HasOpenedDocumentFor(this);
        // With the OpenDocuments scope, a program that is not open yields no matches.
        if (search != null && search.Scope?.Scope == FindReplaceScope.OpenDocuments) {
          if (doc == null)
            // No documents open => Nothing to do.
            return;
        }

        // When the program is not open and the search targets code or comments, a temporary editor
        // is created and awakened to search the text. If that throws, the error is logged and the
        // base search runs instead; an open program also goes to the base search.
        if (doc == null && search.ContentScope != null) {
          if (search.ContentScope.Scope == FindReplaceContentScope.Code || search.ContentScope.Scope == FindReplaceContentScope.Comments) {
            IHibernatedContent h = HibernationManagerRegistry.CreateDefaultEditorFor(this, null);
            try {
              if (h.AwakeIn(null, false) is ITextEditorControl st) {
                st.TextEditor.FindAll(search, matches, operationContext);
                return;
              }
            } catch (Exception ex) {
              Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
          }
        }
      }
      base.FindAll(search, matches, operationContext);
    }

    public ProgramIncludes Includes {
      get { return _includes; }
    }

    #region Private methods
    /// <summary>
    /// Reparses includes only for PRG_TYPE_CORINA and PRG_TYPE_PLC programs; other types keep their
    /// include list unchanged.
    /// </summary>
    private void UpdateIncludesFromCodeFile() {
      switch (Type) {
      case ProgramType_t.PRG_TYPE_CORINA:
      case ProgramType_t.PRG_TYPE_PLC:
        _includes.UpdateFromSourceFile();
        break;
      }
    }
    #endregion Private methods
  }
}
