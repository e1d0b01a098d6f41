/*
 * Two kinds of project item and the descriptors that create them. RemoteProjectDataItem loads the
 * project-data file into an XmlRegistry during LoadContent, then passes it to the controller's
 * ProjectDataManager when a download completes. UnknownProjectItem stands in for items whose type
 * is not recognised: it keeps the raw XML it was loaded from so SaveAsXml can write it back, and
 * forwards run, compile and stop requests to any attached remote state.
 * UnknownProjectItemDescriptor keeps one descriptor per program type plus a shared "unsupported"
 * descriptor. UpdateAvailableAction is a dialog body whose two buttons record the user's choice
 * and close the parent window.
 */
namespace Jalvador.MotionPerfect{using System;using System.Collections.Generic;using Communications=Jalvador.CommunicationsLibrary;using System.Linq;using System.Text;using Jalvador.SharedLibrary;using IO=System.IO;using System.Windows.Markup;using System.Windows;using Jalvador.CommunicationsLibrary;using Jalvador.MotionPerfect.LocalResources;using Marshal=System.Runtime.InteropServices.Marshal;using ComInterop=System.Runtime.InteropServices.ComTypes;using Jalvador.SharedLibrary.Properties;using System.Windows.Controls;using Pelrorix.Windows.Controls;using Jalvador.BaseLib;using Jalvador.Themes;using System.ComponentModel;using System.Xml;using System.Threading.Tasks;using System.Diagnostics;using System.Windows.Threading;using Microsoft.Win32;class RemoteProjectDataItem:ProjectItemBase{private XmlRegistry _xmlRegistry;public static readonly FixedNameItemDescriptor _descriptor=new MyDescriptor();public override void SaveAsXml(XmlWriter sw){ }
public override void LoadFromXml(XmlElement element){ }
public override bool CreateContent(){ return true;}
/// <summary>
/// Moves a PROJECT_DATA.prj file left in the project folder onto this item's file, then deletes the
/// source so it is taken only once. File.Copy here overwrites the target file if it already
/// exists. The registry is then always loaded from FileNameAndPath, whether or not a
/// .prj was found.
/// </summary>
public override void LoadContent(){string prjPath=IO.Path.ChangeExtension(IO.Path.Combine(IO.Path.GetDirectoryName(this.Project.FileName),"PROJECT_DATA"),".prj");if(IO.File.Exists(prjPath)){ IO.File.Copy(prjPath,FileNameAndPath,true);IO.File.Delete(prjPath);}
// The registry is held in a field until SynchronizeMetadata consumes it, so LoadContent must run
// before a download completes for the data to be imported.
_xmlRegistry=new XmlRegistry();_xmlRegistry.Load(FileNameAndPath);}
public override void SaveContentTo(string path,bool contentsOnly=false){ }
public override void EraseContent(){ }
public override void CloseOpenedContentEditors(UserCancelEventArgs args){ }
public override void PrepareForProjectCheck(UserCancelEventArgs args){ }
/// <summary>
/// Imports only on DownloadCompleted and only when the controller is a Controller; otherwise the
/// registry is kept for a later call. Clearing the field afterwards means a second
/// DownloadCompleted imports nothing unless LoadContent runs again.
/// </summary>
public override void SynchronizeMetadata(IController c,ProjectItemSyncAction action){ if(_xmlRegistry!=null&&action==ProjectItemSyncAction.DownloadCompleted){ Controller ctr=c as Controller;if(ctr!=null){ ctr.ProjectDataManager.ImportProjectData(_xmlRegistry);_xmlRegistry=null;}}
}
/// <summary>
/// Plain auto-property; no member of this class reads or writes it.
/// </summary>
public override bool FileNeedsUpload{get;set;}
public override void OnAddedByUser(FrameworkElement sender,ItemOrigin origin) { }
public override void RemoveSubItem(ISubItem item,bool deleteLocalFiles){ }
public override void OnDelete(){ }
/// <summary>
/// The item name is fixed to "PROJECT_DATA" with no storage, and the file name comes from the
/// project file, e.g. "Cell.mpv3" gives "Cell.mpv3rc".
/// </summary>
public RemoteProjectDataItem(IProject project):base(project,"PROJECT_DATA",_descriptor,(ProgramStorage_t ?)ProgramStorage_t.None){this.FileName=IO.Path.ChangeExtension(IO.Path.GetFileName(project.FileName),".mpv3rc");}
private class MyDescriptor:FixedNameItemDescriptor{public override IEnumerable<string> Tags {get {return new[]{"FILES"};}}
/// <summary>
/// Accepts both the .mpv3rc and .prj extensions, and marks the type as a single item that the user
/// can export.
/// </summary>
public MyDescriptor():base("PROJECT_DATA",".prj",FileTypeDescriptor.IconFromProgramType(ProgramType_t.project),StringTable.StrRemoteProjectData,false,ProgramType_t.project.ToString(),
ProgramType_t.project,ProgramStorage_t.None,ProjectItemTypeCapabilities.SingleItem | ProjectItemTypeCapabilities.UserCanExport | ProjectItemTypeCapabilities.UserCanExport,new List<string>{".mpv3rc",".prj"},FileTypeDescriptor.UIGroupFromProgramType(ProgramType_t.project)){}
/// <summary>
/// Name and storage are ignored: every call returns a fresh item bound only to the project.
/// </summary>
public override IProjectItem CreateProjectItem(IProject project,string name,ProgramStorage_t ?storage){return new RemoteProjectDataItem(project);}
/// <summary>
/// Returns ZeroCRC whatever the serialized content, so the CRC never reflects this item's data.
/// </summary>
public override byte[] GetSerializedItemCRC(string itemName,XmlElement serializedItem,string projectFolder){return ZeroCRC;}
/// <summary>
/// Only null, empty or whitespace-only names are rejected; anything else passes with an empty error
/// string.
/// </summary>
public override bool CanBeItemName(IProject project,IItemBase item,string name,out string error){if(string.IsNullOrWhiteSpace(name)) {error=Localizable.ErrEmptyName;return false;}
error=string.Empty;return true;}
/// <summary>
/// Any file is accepted for import, with an empty error string.
/// </summary>
public override bool CanImport(IProject project,string itemFile,out string error){error=string.Empty;return true;}
public override IDisposable LoadProjectItem(IProject project,string name,ProgramStorage_t ?storage,string fileToLoadFrom,out IProjectItem projectItem){return base.LoadProjectItem(project,name,storage,fileToLoadFrom,out projectItem);}
public override CheckOnUpload ActionOnUpload{get{return CheckOnUpload.None;}}
}
}
/// <summary>
/// The constructor only stores its arguments; attributes and child elements stay null until
/// LoadFromXml runs, and SaveAsXml then writes nothing for them.
/// </summary>
class UnknownProjectItem:NotifyPropertyChangedBase,IProjectItem,IRunnableItem,INameScope{private IProject _project;private ItemDescriptor _descriptor;private ProgramStorage_t ?_storage;private string _fileName;private string _itemName;private string _itemType;private RemoteStateBase _remoteItem;private XmlAttributeCollection _attributes;private XmlNodeList _childElements;private string _encryptionGroup;private ushort _encryptionCRC;private string _id;public UnknownProjectItem(IProject project,string itemName,string itemType,string fileName,ItemDescriptor descriptor,ProgramStorage_t ?storage){this._itemName=itemName;this._fileName=fileName;this._itemType=itemType;this._project=project;this._descriptor=descriptor;this._storage=storage;}
public string Id {get {return _id;}
set {if(_id!=value) {_id=value;this.NotifyPropertyChanged("Id");}
}
}
public IProjectItemDescriptor Descriptor {get {return _descriptor;}
}
/// <summary>
/// Moving to another group first tells the old group with true, then the new group with false; a
/// null on either side skips that call.
/// </summary>
private IItemGroup _group;public IItemGroup Group {get {return _group;}
set {if(_group!=value) {if(_group!=null) {_group.OnItemMoved(this,true);}
_group=value;if(_group!=null) {_group.OnItemMoved(this,false);}
this.NotifyPropertyChanged("Group");}
}
}
/// <summary>
/// With no remote state the type is invalid, so IsExecutableType, IsRunnableType, IsItemEncrypted
/// and IsHidden are all computed from invalid.
/// </summary>
public ProgramType_t Type {get {if(_remoteItem==null) return ProgramType_t.invalid;return _remoteItem.Type;}
}
public string ItemType {get {return this._itemType;}
}
public bool IsEditableType {get {return false;}
}
public bool IsExecutableType {get {return this.Type.IsExecutableType();}
}
public bool IsRunnableType {get {return this.Type.IsRunnableType();}
}
public bool IsItemEncrypted {get {return this.Type.IsEncrypted();}
}
public bool IsHidden {get {return ProgramTypeExtensions.IsHiddenType(this.Type);}
}
/// <summary>
/// A null storage passed to the constructor reads as None.
/// </summary>
public ProgramStorage_t Storage {get {if(!_storage.HasValue) return ProgramStorage_t.None;return this._storage.Value;}
}
public IProjectItemRemoteState RemoteState {get {return _remoteItem;}
// The value is stored through an "as RemoteStateBase" cast, so an implementation of another class
// is stored as null. The derived flags are raised too because they are computed from Type, which
// comes from the remote state.
set {if(_remoteItem!=value) {_remoteItem=value as RemoteStateBase;this.NotifyPropertyChanged("RemoteState");this.NotifyPropertyChanged("IsExecutableType");this.NotifyPropertyChanged("IsRunnableType");this.NotifyPropertyChanged("IsItemEncrypted");}
}
}
private IProjectItemLocalState _localState;public virtual IProjectItemLocalState LocalState {get {return _localState;}
set {if(_localState!=value) {_localState=value;this.NotifyPropertyChanged("LocalState");}
}
}
public IProject Project {get {return this._project;}
}
/// <summary>
/// Attributes whose names are in StdProjectItemAttributeNames are skipped; every other attribute,
/// and every child element, is written back in its original order. Text and comment child nodes are
/// left out by OfType.
/// </summary>
public void SaveAsXml(XmlWriter sw){if(_attributes!=null) {foreach(var xmlAtt in _attributes.OfType<XmlAttribute>()) {if(!Jalvador.MotionPerfect.Project.StdProjectItemAttributeNames.Contains(xmlAtt.Name)) xmlAtt.WriteTo(sw);}
}
if(_childElements!=null) {foreach(var childElement in _childElements.OfType<XmlElement>()) {childElement.WriteTo(sw);}
}
}
/// <summary>
/// Keeps the element's own attribute and child-node collections rather than copies, so later
/// changes to that element show up in the next SaveAsXml.
/// </summary>
public void LoadFromXml(XmlElement element){_attributes=element.Attributes;_childElements=element.ChildNodes;}
public bool CreateContent(){throw new NotSupportedException();}
public void LoadContent() { }
public void EraseContent() { }
public void RenameContent(string newName){throw new NotSupportedException();}
public void CopyContentFrom(IProjectItem source){throw new NotSupportedException();}
public void CloseOpenedContentEditors(UserCancelEventArgs args){ }
public void PrepareForProjectCheck(UserCancelEventArgs args){ }
/// <summary>
/// With a file name, the file is copied into the target folder with overwrite, skipping the copy
/// when the destination path matches the current path ignoring case. With no file name, saving is
/// allowed only into the project's own folder, where it does nothing; any other folder, or a null
/// project, throws NotSupportedException.
/// </summary>
public void SaveContentTo(string path,bool contentsOnly=false){if(!string.IsNullOrEmpty(FileName)) {string dest=IO.Path.Combine(path,FileName);if(string.Compare(dest,FileNameAndPath,true)!=0) {IO.File.Copy(FileNameAndPath,dest,true);}
}
else if(this.Project==null||string.Compare(path,IO.Path.GetDirectoryName(this.Project.FileName),true)!=0) {throw new NotSupportedException(LocalResources.StringTable.StrSavingUnknownItemNotSupported);}
}
public ushort EncryptionCRC {get {return _encryptionCRC;}
set {if(_encryptionCRC!=value) {_encryptionCRC=value;this.NotifyPropertyChanged("EncryptionCRC");}
}
}
public string EncryptionGroup {get {return this._encryptionGroup;}
set {if(_encryptionGroup!=value) {_encryptionGroup=value;this.NotifyPropertyChanged("EncryptionGroup");}
}
}
public void SynchronizeMetadata(IController c,ProjectItemSyncAction action){ }
public bool FileNeedsUpload {get {return false;}
set {}
}
/// <summary>
/// Falls back to the item name when no file name was given, so this is empty only when both are
/// empty.
/// </summary>
public string FileName {get {if(!string.IsNullOrEmpty(_fileName)) return this._fileName;return this._itemName;}
}
/// <summary>
/// The path is resolved by the project on each read, not cached here.
/// </summary>
public string FileNameAndPath {get {return _project.GetItemFileAndPath(this);}
}
IItemDescriptorBase IItemBase.Descriptor {get {return _descriptor;}
}
public void OnAddedByUser(FrameworkElement sender,ItemOrigin origin){throw new NotSupportedException();}
public void RemoveSubItem(ISubItem item,bool deleteLocalFiles){throw new NotSupportedException();}
public void OnDelete() { }
/// <summary>
/// Returns null rather than an empty sequence, so callers must check for null before enumerating.
/// </summary>
public IEnumerable<IItemBase> ChildItems {get {return null;}
}
public string DisplayName {get {return _itemName;}
}
public string ItemName {get {return _itemName;}
}
public virtual bool IsSupportRename {get {return false;}
}
public virtual void Rename(FrameworkElement sender){ }
public virtual bool CanRename {get {return false;}
}
public void Dispose() { }
/// <summary>
/// Every IRunnableItem member below gives false, -1 or no action when no remote state is attached,
/// and otherwise delegates to it.
/// </summary>
bool IRunnableItem.IsCompiled {get {if(_remoteItem==null) return false;return _remoteItem.IsCompiled;}
}
bool IRunnableItem.IsRunning {get {if(_remoteItem==null) return false;return _remoteItem.IsRunning;}
}
bool IRunnableItem.CanBeRunMoreThanOnce {get {if(_remoteItem==null) return false;return _remoteItem.CanBeRunMoreThanOnce;}
}
bool IRunnableItem.IsAutorun {get {if(_remoteItem==null) return false;return _remoteItem.IsAutorun;}
// Without remote state the value is dropped and no change notification is raised.
set {if(_remoteItem!=null) {_remoteItem.IsAutorun=value;this.NotifyPropertyChanged("IsAutorun");}
}
}
/// <summary>
/// -1 means there is no remote state to ask.
/// </summary>
int IRunnableItem.ProcessAffinity {get {if(_remoteItem==null) return -1;return _remoteItem.ProcessAffinity;}
set {if(_remoteItem!=null) {_remoteItem.ProcessAffinity=value;this.NotifyPropertyChanged("ProcessAffinity");}
}
}
int IRunnableItem.AutorunProcess {get {if(_remoteItem==null) return -1;return _remoteItem.AutorunProcess;}
set {if(_remoteItem!=null) {_remoteItem.AutorunProcess=value;this.NotifyPropertyChanged("AutorunProcess");}
}
}
void IRunnableItem.Run(int processNumber){if(_remoteItem!=null) {_remoteItem.Run(processNumber);}
}
bool IRunnableItem.CanRun {get {if(_remoteItem==null) return false;return _remoteItem.CanRun;}
}
bool IRunnableItem.CanStepRun(int processNumber){if(_remoteItem==null) return false;return _remoteItem.CanStepRun(processNumber);}
void IRunnableItem.Stop(int processNumber){if(_remoteItem!=null) _remoteItem.Stop(processNumber);}
bool IRunnableItem.CanStop {get {if(_remoteItem==null) return false;return _remoteItem.CanStop;}
}
bool IRunnableItem.Compile(){if(_remoteItem!=null) return _remoteItem.Compile();return false;}
bool IRunnableItem.CanCompile {get {if(_remoteItem==null) return false;return _remoteItem.CanCompile;}
}
/// <summary>
/// IsEditableType is always false, so this is always false.
/// </summary>
public bool IsEditableItem {get {return IsEditableType&&!IsItemEncrypted;}
}
/// <summary>
/// Depends only on whether the descriptor passed to the constructor enables UserCanDelete.
/// </summary>
public virtual bool CanDelete {get {return this.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanDelete);}
}
void IRunnableItem.Resume(int processNumber){if(_remoteItem!=null) _remoteItem.Resume(processNumber);}
void IRunnableItem.StepRun(int processNumber){if(_remoteItem!=null) _remoteItem.StepRun(processNumber);}
/// <summary>
/// Steps in only when the remote state is a ProgramRemoteState; any other remote state ignores the
/// call.
/// </summary>
void IRunnableItem.StepIn(int processNumber){if(_remoteItem!=null) (_remoteItem as ProgramRemoteState)?.StepIn(processNumber);}
bool IRunnableItem.IsInStepMode(int processNumber){if(_remoteItem==null) return false;return _remoteItem.IsInStepMode(processNumber);}
void IRunnableItem.SetLine(string programName,int processNumber,int line){throw new NotImplementedException();}
void IRunnableItem.StartFromLine(string programName,int line){throw new NotImplementedException();}
void IRunnableItem.ClearCompileError(){if(_remoteItem!=null) _remoteItem.ClearCompileError();}
public void RegisterName(string name,object scopedElement){throw new NotImplementedException();}
public void UnregisterName(string name){throw new NotImplementedException();}
/// <summary>
/// Always returns null, so no name ever resolves in this scope.
/// </summary>
public object FindName(string name){return null;}
}
/// <summary>
/// _instances caches one descriptor per program type; _notSupportedProjectItemsDescriptor is the
/// single shared descriptor for items of an unsupported type.
/// </summary>
class UnknownProjectItemDescriptor:ItemDescriptor{private static Dictionary<ProgramType_t,UnknownProjectItemDescriptor> _instances=new Dictionary<ProgramType_t,UnknownProjectItemDescriptor>();private static UnknownProjectItemDescriptor _notSupportedProjectItemsDescriptor=new UnknownProjectItemDescriptor();public override IEnumerable<string> Tags {get {return new[]{"FILES"};}
}
public override IProjectItem CreateProjectItem(IProject project,string name,ProgramStorage_t ?storage){return null;}
public override byte[] GetSerializedItemCRC(string itemName,XmlElement serializedItem,string projectFolder){return ZeroCRC;}
public override bool CanBeItemName(IProject project,IItemBase item,string name,out string error){if(string.IsNullOrWhiteSpace(name)) {error=Localizable.ErrEmptyName;return false;}
error=string.Empty;return true;}
public override bool CanImport(IProject project,string itemFile,out string error){error=Localizable.StrImportNotSupported;return false;}
public override void OnProjectSynchronized(IProject p) { }
/// <summary>
/// Icon, description and UI group are taken from the program type, and the name is built from its
/// numeric value: a type whose value is 7 is named "_UnknownType7". Items get the edit and rename
/// capabilities.
/// </summary>
protected UnknownProjectItemDescriptor(ProgramType_t type): base(FileTypeDescriptor.IconFromProgramType(type),FileTypeDescriptor.DescriptionFromProgramType(type),false,string.Format("_UnknownType{0}",(int)type),type,ProgramStorage_t.None,ProjectItemTypeCapabilities.UserCanEdit | ProjectItemTypeCapabilities.UserCanRename,0,null,FileTypeDescriptor.UIGroupFromProgramType(type)){}
/// <summary>
/// Uses the warning icon and the unsupported-type string as both description and name, with the
/// type set to invalid.
/// </summary>
protected UnknownProjectItemDescriptor():base(Jalvador.SharedLibrary.Themes.IconSet.Warning_11,StringTable.StrUnsupportedType,true,StringTable.StrUnsupportedType,ProgramType_t.invalid,ProgramStorage_t.None,ProjectItemTypeCapabilities.UserCanEdit | ProjectItemTypeCapabilities.UserCanRename,0,null,FileTypeDescriptor.UIGroupFromProgramType(ProgramType_t.invalid)){}
/// <summary>
/// Creates the descriptor on the first request for a type and stores it; later requests for that
/// type return the same instance.
/// </summary>
public static UnknownProjectItemDescriptor Instance(ProgramType_t type){if(_instances.ContainsKey(type)) return _instances[type];return _instances[type]=new UnknownProjectItemDescriptor(type);}
/// <summary>
/// Every unsupported item shares one descriptor. The parameters here run in the order fileName,
/// itemType, but are passed to the constructor in its own order, itemType then fileName.
/// </summary>
public static IProjectItem CreateUnsupportedItemInstance(IProject project,string itemName,string fileName,string itemType,ProgramStorage_t ?storage){return new UnknownProjectItem(project,itemName,itemType,fileName,_notSupportedProjectItemsDescriptor,storage);}
/// <summary>
/// The CRC depends only on the file in the project folder: a missing file name or a file that does
/// not exist gives ZeroCRC, and otherwise the file's own CRC is returned.
/// </summary>
public static byte[] GetItemCRC(string itemName,string fileName,XmlElement xmlItemSerialization,string projectFolder){if(string.IsNullOrEmpty(fileName)) {return ZeroCRC;}
string path=IO.Path.Combine(projectFolder,fileName);if(IO.File.Exists(path)) {return ProjectItemBase.GetFileCRC(path);}
return ZeroCRC;}
public override CheckOnUpload ActionOnUpload {get{return CheckOnUpload.None;}
}
}
public partial class UpdateAvailableAction:UserControl,IComponentConnector{private readonly TaskDialogWindow _parentWindow;public UpdateAvailableAction(TaskDialogWindow parentWindow){_parentWindow=parentWindow;GoToDownloadPage=false;InitializeComponent();this.__buttonDownload.Click+=(a,b)=>{GoToDownloadPage=true;_parentWindow.DialogResult=true;_parentWindow.Close();};this.__buttonClose.Click+=(a,b)=>{GoToDownloadPage=false;_parentWindow.DialogResult=false;_parentWindow.Close();};}
/// <summary>
/// Starts false in the constructor and is set only by the two buttons, so closing the window any
/// other way leaves it false; read it after the dialog closes.
/// </summary>
public bool GoToDownloadPage {get;set;}
}
}
