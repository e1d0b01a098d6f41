/*
 * Models the alarm-definitions project item, which holds three things: the alarm data
 * (AlarmsItemData), a settings object (ProgramMetadata) kept in a side file whose name ends in
 * .PRG, and a CRC16 of the data file. Edits go through Data, and its IsModified changes are passed
 * on as this item's IsModified. SaveData fills in default values, writes the data file and
 * refreshes FileCRC, while SaveMetaData writes the settings only when they have changed.
 * UpdateServerProgram saves any pending data and settings, then asks the generator chosen by the
 * settings to rebuild the alarm server program. Renaming and exporting work directly on the data
 * file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.AlarmSupport.BAS;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AlarmSupport
{
    public class AlarmsItem : ProjectItemBase, IExportable, IModified
    {
        /// <summary>
        /// Passed to SuggestAddPackage when the user adds this item, so that the alarm support
        /// package is offered.
        /// </summary>
        public const string ALARMS_SUPPORT_PACKAGE_ID = "923cd270-95d4-4d20-923a-e2496da44fd3";
        public const int MAX_ALARMS = 1024;              // keep in sync with controller sources!
        public const int MAX_DATA_FIELDS = 64;              // keep in sync with controller sources

        public const char hdr_fh = (char)8;     // '\b'     // In the file header line
        public const char hdr_ainfo = (char)1;  // '\u0001'   // At the start of the alarm info line
        public const char hdr_alarm = (char)2;  // '\u0002'   // At the start of the alarm line
        public const char hdr_cinfo = (char)4;  // '\u0004'// At the start of the class info line
        public const char hdr_class = (char)5;  // '\u0005'// At the start of the class definition line
        public const char val_sep = (char)3;   // '\u0003'             // As a separator before the data values

        // Alarm keys
        public const string keyCode = "@code";
        public const string keyTitle = "@title";
        public const string keyRaise = "@raise";
        public const string keyClear = "@clear";
        public const string keyIndicator = "@indicator";
        public const string keyDescription = "@description";
        public const string keyClass = "@class";
        /// <summary>
        /// Every alarm key except keyTitle counts as mandatory.
        /// </summary>
        internal static string[] mandatoryNames = new[] { keyCode, keyRaise, keyClear, keyIndicator, keyDescription, keyClass };
        public static bool IsMandatoryName(string name) => mandatoryNames.Contains(name);
        public const string _itemType = "alarms"; // Do not change this value. These are the names given to to the item by the user
        public const string FixedName = "ALARM_DEF"; // This is the actual filename

        private ProgramMetadata _metaData;
        private ushort _fileCRC;
        private AlarmsItemData _data;
        /// <summary>
        /// Reads false while there is no Data. Setting the flag with no Data has no effect.
        /// </summary>
        public bool IsModified { get => _data?.IsModified ?? false; set { if (IsModified != value && _data != null) { _data.IsModified = value; } } }
        public ProgramMetadata MetaData => _metaData;
        public ushort FileCRC { get => _fileCRC; set { if (_fileCRC != value) { _fileCRC = value; NotifyPropertyChanged(); } } }
        /// <summary>
        /// Moves the PropertyChanged subscription from the old data object to the new one, so only
        /// the current data can raise this item's IsModified. It also raises IsModified because the
        /// new data may carry a different flag.
        /// </summary>
        public AlarmsItemData Data { get => _data; set { if (_data != value) { if (_data != null) { _data.PropertyChanged -= OnData_PropertyChanged; } _data = value; if (_data != null) { _data.PropertyChanged += OnData_PropertyChanged; } NotifyPropertyChanged(); NotifyPropertyChanged("IsModified"); } } }
        private void OnData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Passes on only the data's modified flag, so that listeners bound to this item see
            // edits made inside the data.
            if (e.PropertyName == "IsModified") { NotifyPropertyChanged("IsModified"); }
        }

        /// <summary>
        /// Holds the server-generation settings of the item, stored as XML in the side file. Each
        /// property setter marks the object modified and raises its change notification. Where a
        /// key constant is used as the notification name, that constant equals the property name.
        /// </summary>
        public class ProgramMetadata : BaseLib.NotifyPropertyChangedBase, IModified
        {
            public const string PRG_Ext = ".PRG";
            public const string AlarmServerProgramDefaultName = "ALARM_SERVER";
            public const string AlarmServerLibraryDefaultName = "ALARM_SERVER_LIB";

            private bool _generateServerProgram;
            private ProgramType_t _targetProgramType;
            /// <summary>
            /// These two names are never written or read by Save and Load, so they keep these
            /// defaults unless code sets them.
            /// </summary>
            private string _alarmServerProgram = AlarmServerProgramDefaultName;
            private string _alarmServerLibrary = AlarmServerLibraryDefaultName;
            private bool _runOnUpload;
            private bool _autoRunEnabled;
            private int _autoRunOnProcess;
            private bool _periodicAlarmWatch;
            private uint _watchIntervalMs;
            private string _activeAlarmsCountTarget;
            private bool _isModified;

            public bool GenerateServerProgram { get => _generateServerProgram; set { if (_generateServerProgram != value) { _generateServerProgram = value; IsModified = true; NotifyPropertyChanged(); } } }
            public ProgramType_t TargetProgramType { get => _targetProgramType; set { if (_targetProgramType != value) { _targetProgramType = value; IsModified = true; NotifyPropertyChanged(keyTargetProgramType); } } }
            public string AlarmServerProgram { get => _alarmServerProgram; set { if (_alarmServerProgram != value) { _alarmServerProgram = value; IsModified = true; NotifyPropertyChanged(); } } }
            public string AlarmServerLibrary { get => _alarmServerLibrary; set { if (_alarmServerLibrary != value) { _alarmServerLibrary = value; IsModified = true; NotifyPropertyChanged(); } } }
            public bool RunOnUpload { get => _runOnUpload; set { if (_runOnUpload != value) { _runOnUpload = value; IsModified = true; NotifyPropertyChanged(keyRunOnUpload); } } }
            public bool AutoRunEnabled { get => _autoRunEnabled; set { if (_autoRunEnabled != value) { _autoRunEnabled = value; IsModified = true; NotifyPropertyChanged(); } } }
            public int AutoRunOnProcess { get => _autoRunOnProcess; set { if (_autoRunOnProcess != value) { _autoRunOnProcess = value; IsModified = true; NotifyPropertyChanged(keyAutoRunOnProcess); } } }
            public bool PeriodicAlarmWatch { get => _periodicAlarmWatch; set { if (_periodicAlarmWatch != value) { _periodicAlarmWatch = value; IsModified = true; NotifyPropertyChanged(keyPeriodicAlarmWatch); } } }  // Wether the generated server program will watch for alarms
            public uint WatchIntervalMs { get => _watchIntervalMs; set { if (_watchIntervalMs != value) { _watchIntervalMs = value; IsModified = true; NotifyPropertyChanged(keyWatchIntervalMs); } } }    // The alarm watching interval the generated program will use
            public string ActiveAlarmsCountTarget { get => _activeAlarmsCountTarget; set { if (_activeAlarmsCountTarget != value) { _activeAlarmsCountTarget = value; IsModified = true; NotifyPropertyChanged(keyActiveAlarmsCountTarget); } } }

            public bool IsModified { get => _isModified; set { if (_isModified != value) { _isModified = value; NotifyPropertyChanged(); } } }

            private const string keyGenerateServer = "GenerateServer";
            private const string keyRunOnUpload = "RunOnUpload";
            private const string keyAutoRunOnProcess = "AutoRunOnProcess";
            private const string keyTargetProgramType = "TargetProgramType";
            private const string keyPeriodicAlarmWatch = "PeriodicAlarmWatch";
            private const string keyWatchIntervalMs = "WatchIntervalMs";
            private const string keyActiveAlarmsCountTarget = "ActiveAlarmsCountTarget";

            /// <summary>
            /// Does nothing when the file is missing, so the current values and the modified flag
            /// are left as they are.
            /// </summary>
            public void Load(string file)
            {
                if (File.Exists(file))
                {
                    try
                    {
                        var doc = XDocument.Load(file);
                        // Elements with unknown names are ignored, and absent elements leave their
                        // properties unchanged.
                        foreach (var element in doc.Root.Elements())
                        {
                            // The first element that fails to parse ends the loop through the
                            // empty catch, and values applied before it are kept.
                            if (element.Name == keyTargetProgramType) { TargetProgramType = element.GetValueOrDefault(ProgramType_t.basic); }
                            else if (element.Name == keyGenerateServer) { GenerateServerProgram = element.GetValueOrDefault(false); }
                            else if (element.Name == keyRunOnUpload) { RunOnUpload = element.GetValueOrDefault(false); }
                            else if (element.Name == keyAutoRunOnProcess) { AutoRunOnProcess = element.GetValueOrDefault(-1); }
                            else if (element.Name == keyPeriodicAlarmWatch) { PeriodicAlarmWatch = element.GetValueOrDefault(true); }
                            else if (element.Name == keyWatchIntervalMs) { WatchIntervalMs = element.GetValueOrDefault((uint)10); }
                            else if (element.Name == keyActiveAlarmsCountTarget) { ActiveAlarmsCountTarget = element.GetValueOrDefault(""); }
                        }
                    }
                    catch (Exception) { }
                    // Needed because each setter called above sets IsModified to true, so a
                    // freshly loaded file would otherwise look edited.
                    IsModified = false;
                }
            }

            /// <summary>
            /// Overwrites the file with the current settings. It does not clear IsModified, and any
            /// write failure is swallowed. SaveMetaData clears the flag itself after calling this.
            /// </summary>
            public void Save(string file)
            {
                try
                {
                    var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true };
                    using (XmlWriter w = XmlWriter.Create(file, settings))
                    {
                        w.WriteStartDocument();
                        w.WriteStartElement("ProgramMetadata");
                        w.WriteElementString(keyTargetProgramType, TargetProgramType.ToString());
                        // AlarmServerProgram, AlarmServerLibrary and AutoRunEnabled are not saved.
                        // LoadMetaData takes the autorun state from the server program in the
                        // project instead.
                        w.WriteElementString(keyGenerateServer, GenerateServerProgram.ToString());
                        w.WriteElementString(keyRunOnUpload, RunOnUpload.ToString());
                        w.WriteElementString(keyAutoRunOnProcess, AutoRunOnProcess.ToString());
                        w.WriteElementString(keyPeriodicAlarmWatch, PeriodicAlarmWatch.ToString());      // Affects crc calc
                        w.WriteElementString(keyWatchIntervalMs, WatchIntervalMs.ToString());            // Affects crc calc
                        // Undocumented setting, but work's on targets that don't have getrawclassdata (like 1/48). It allows to specify
                        // the name of the integer variable that will be assigned the number of active alarms
                        if (!string.IsNullOrEmpty(ActiveAlarmsCountTarget))
                        {
                            w.WriteElementString(keyActiveAlarmsCountTarget, ActiveAlarmsCountTarget);      // Affects crc calc
                        }
                        w.WriteEndElement();
                        w.WriteEndDocument();
                    }
                }
                catch (Exception) { }
            }
            /// <summary>
            /// Selects the program name and template from the target type. A plain BASIC program
            /// uses AlarmServerProgram and a BASIC library uses AlarmServerLibrary. Any other type
            /// returns null, and callers must allow for that.
            /// </summary>
            public AlarmServerGenerator GetServerGenerator()
            {
                switch (TargetProgramType)
                {
                    case ProgramType_t.basic: return new AlarmServerGenerator(AlarmServerProgram, TargetProgramType, AutoRunEnabled, AutoRunOnProcess, @"BAS\ALARM_SERVER.BAST", RunOnUpload, PeriodicAlarmWatch, WatchIntervalMs, ActiveAlarmsCountTarget);
                    case ProgramType_t.basicLibrary: return new AlarmServerGenerator(AlarmServerLibrary, TargetProgramType, AutoRunEnabled, AutoRunOnProcess, @"BAS\ALARM_SERVER_LIB.BAST", RunOnUpload, PeriodicAlarmWatch, WatchIntervalMs, ActiveAlarmsCountTarget);
                    default: return null;
                }
            }
            /// <summary>
            /// Hashes only the settings that change generated code. For example, PeriodicAlarmWatch
            /// on with a 10 ms interval and no count target gives ";paw(10)". With both settings
            /// off or empty, the hashed string is empty.
            /// </summary>
            public uint GenerationRelatedCRC()
            {
                StringBuilder sb = new StringBuilder();
                if (PeriodicAlarmWatch) { sb.AppendFormat(";paw({0})", WatchIntervalMs); }
                if (!string.IsNullOrWhiteSpace(ActiveAlarmsCountTarget)) { sb.AppendFormat(";aact({0})", ActiveAlarmsCountTarget); }
                return CRC16.Compute(sb.ToString());
            }
        }

        /// <summary>
        /// Data stays null until CreateContent or other code assigns it, and only the settings
        /// object exists from the start.
        /// </summary>
        public AlarmsItem(IProject project, string name, ProgramStorage_t? storage, ItemDescriptor descriptor) : base(project, name, descriptor, storage)
        {
            _metaData = new ProgramMetadata();
        }

        #region ProjectItemBase Members

        /// <summary>
        /// Nothing of this item goes into the project XML. Its content and settings live in the
        /// files written by SaveData and SaveMetaData.
        /// </summary>
        public override void SaveAsXml(XmlWriter sw)
        {
        }

        public override void LoadFromXml(XmlElement element)
        {
        }

        /// <summary>
        /// Puts together an initialized AlarmsItemData and saves to file so the data and the file can match what the design dialog contains
        /// </summary>
        /// <returns></returns>
        public override bool CreateContent()
        {
            // Assigning through Data hooks the modified-flag forwarding onto the new data.
            Data = AlarmsItemData.CreateEmptyContent(this);
            // Writes the empty content and its CRC to disk before the transfer.
            SaveData();
            var tc = new TransferToControllerContext(TransferToControllerFlags.TransferEmbedded, null);
            // A failed transfer is only logged. The method still returns true and clears the
            // upload and modified flags.
            if (!Controller.TransferToController(this, tc))
            {
                Logger.LogMessage(LogMessageType.Error, (tc.error?.ErrorString ?? string.Format(SharedLibrary.Properties.Localizable.StrFailedToTransfer_0_ToController, ItemName)), LogMessageSystemInfo.None);
            }
            FileNeedsUpload = false;
            IsModified = false;
            return true;
        }
        /// <summary>
        /// Returns the CRC16 of the data file's bytes, or 0 when the file does not exist.
        /// </summary>
        private ushort CalculateFileCRC()
        {
            string path = FileNameAndPath;
            if (File.Exists(path))
            {
                using (System.IO.FileStream fs = System.IO.File.OpenRead(path)) { return CRC16.Compute(fs); }
            }
            else
            {
                return 0;
            }
        }

        public void SaveData()
        {
            // Works on a local copy of Data. When Data is null, nothing is written and IsModified
            // stays as it is.
            var data = Data;
            if (data != null)
            {
                // Fill any empty value boxes with the default value. We only do this at the time the file is saved, so that open editors can be left to edit etc, and when we check the model we don't see new values appear automagically
                foreach (var valueSet in data.DataFields)
                {
                    foreach (var value in valueSet.Values)
                    {
                        if (value.RawValue == null)
                        {
                            // Assumes each value's Alarm is an Alarm instance; the cast throws
                            // otherwise.
                            value.RawValue = ((Alarm)value.Alarm).GetDefaultValue(value);
                        }
                    }
                }
                data.Save(FileNameAndPath);
                // Computed after the write, so FileCRC always reflects the bytes now on disk.
                FileCRC = CalculateFileCRC();
                IsModified = false;
            }
        }
        public override void LoadContent()
        {
            // Loads only the settings. The alarm data file is not read here.
            LoadMetaData();
        }

        public override void SaveContentTo(string path = null, bool contentsOnly = false)
        {
            // The destination is the item file inside the given folder, or its usual location when
            // path is null.
            string destination = GetItemFilePathName(path);
            if (Project.IsProject)
            {
                string src = FileNameAndPath;
                // The paths are compared case-insensitively, so saving onto the item's own file
                // skips the copy. A failing copy propagates to the caller.
                if (string.Compare(destination, src, true) != 0)
                {
                    File.Copy(src, destination, true);
                }
            }
            // Makes sure that a file exists at the destination even when nothing was copied there.
            if (!File.Exists(destination))
            {
                try
                {
                    using (var fs = new System.IO.FileStream(destination, FileMode.Create, FileAccess.ReadWrite))
                    {
                        // intentional - just create a blank file
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
                }
            }
            if (!contentsOnly)
            {
                // Saving to another folder writes the settings there unconditionally. Because Save
                // does not clear IsModified, the following SaveMetaData still updates the item's
                // own settings file if it was modified.
                if (path != null) { MetaData.Save(GetMetaDataFileName(path)); }
                SaveMetaData(null);
            }
            // We don't save any runable program here.
        }

        public override void EraseContent()
        {
        }

        public override void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
            // Closes every open document showing an AlarmsItemEditor.
            foreach (IDocumentContainer container in MPSingletons.MainWindow.OpenDocuments.ToList())   // Create new list because we may end up being modifying the one behind the assignment
            {
                if (container.Content is AlarmsItemEditor) { container.Close(); }
            }
        }

        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
            // Saves pending edits before a project check so that the check sees the current files.
            // SaveContentTo is called with default arguments, so it works on the item's own
            // location.
            if (IsModified)
            {
                SaveData();
                SaveContentTo(); // store configuration if user didn't explicitly save
            }
        }

        public void LoadMetaData()
        {
            string file = GetMetaDataFileName();
            MetaData.Load(file);
            // The item will rely on a prg program for its server to know about its run on upload status, we get it from the project as a best effort
            var prg = AlarmServerGenerator.GetAlarmServerProgram(MetaData.AlarmServerProgram, MetaData.TargetProgramType, false, Project) as IRunnableItem;
            if (prg != null)
            {
                // These setters mark the settings modified whenever the program's values differ
                // from the loaded ones. In that case the settings read as modified right after
                // loading.
                MetaData.AutoRunEnabled = prg.IsAutorun;
                // The process number is taken only when autorun is on, so a disabled program keeps
                // the stored process.
                if (prg.IsAutorun) { MetaData.AutoRunOnProcess = prg.AutorunProcess; }
            }
        }

        public void SaveMetaData(string path = null)
        {
            // Unchanged settings are not rewritten, and the flag is cleared only after the write.
            if (MetaData.IsModified)
            {
                string metadataFile = GetMetaDataFileName(path);
                MetaData.Save(metadataFile);
                MetaData.IsModified = false;
            }
        }
        /// <summary>
        /// Appends .PRG to the full item file name rather than replacing its extension. For
        /// example, FileName F in folder D gives D\F.PRG. With a null path, the item's own location
        /// is used.
        /// </summary>
        public string GetMetaDataFileName(string path = null)
        {
            string activePath;
            if (path != null) { activePath = Path.Combine(path, FileName); }
            else { activePath = FileNameAndPath; }
            return activePath + ProgramMetadata.PRG_Ext;
        }

        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
            // Only actions that bring a new data file to disk change FileCRC; all other actions
            // leave it as it is.
            if ((action == ProjectItemSyncAction.LoadAllFromController) ||
                (action == ProjectItemSyncAction.LoadAllFromFile) ||
                (action == ProjectItemSyncAction.Upload))
            {
                FileCRC = CalculateFileCRC();
            }
            // Nothing to do over transfer to controller
        }

        /// <summary>
        /// Defaults to false, and CreateContent sets it to false again after its own transfer.
        /// </summary>
        public override bool FileNeedsUpload { get; set; } = false; // don't upload

        public override void OnAddedByUser(FrameworkElement sender, ItemOrigin origin)
        {
            // The new editor design needs alarm support. Suggest adding that package.
            SuggestAddPackage(sender);
            // The result of the suggestion is ignored, so the editor opens whether or not the
            // package is added.
            MPSingletons.MainWindow.OpenDefaultEditor(this, true);
        }
        public override void RemoveSubItem(ISubItem item, bool deleteLocalFiles) { }

        public override void OnDelete() { }

        public void SaveToFile(string fileName)
        {
            // Without the export capability, the call does nothing. File.Copy without an overwrite
            // flag throws when the target already exists.
            if (Descriptor.Capabilities.IsSet(ProjectItemTypeCapabilities.UserCanExport))
            {
                File.Copy(FileNameAndPath, fileName);
            }
        }

        internal static byte[] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            // Uses the shared descriptor to build the file name from the item name. The serialized
            // XML is not used.
            string fileName = AlarmItemFactory.ItemDescriptor.GetFileName(itemName);
            string path = Path.Combine(projectFolder, fileName);
            if (File.Exists(path))
            {
                return GetFileCRC(path);
            }
            // A missing file gives two zero bytes in place of a CRC.
            return new byte[2];
        }

        public override void RenameContent(string newName)
        {
            // Copies the file, renames the item, and only then deletes the old file. If anything
            // fails, at most one of the two files is removed.
            string contentFile = FileNameAndPath;
            string newContentFile = Path.Combine(Path.GetDirectoryName(contentFile), Descriptor.GetFileName(newName));
            string toDelete = string.Empty;
            bool copied = false;
            try
            {
                // Copying without overwrite fails when the new file already exists; nothing is
                // deleted in that case because copied is still false.
                File.Copy(contentFile, newContentFile);
                copied = true;
                base.RenameContent(newName);    // This ensures we delay until we're sure the content has been renamed
                toDelete = contentFile;
            }
            catch (Exception ex)
            {
                // If the base rename fails after the copy, only the new copy is removed and the
                // original file remains.
                toDelete = copied ? newContentFile : string.Empty;
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
            }
            finally
            {
                // Errors while deleting are ignored, so a leftover file never hides the earlier
                // outcome.
                if (!string.IsNullOrWhiteSpace(toDelete)) { try { File.Delete(toDelete); } catch { } }
            }
        }

        public override bool IsSupportRename => true;

        /// <summary>
        /// Renaming requires a connected and synchronized controller with a main window, and a
        /// descriptor with the StorageDevice capability enabled.
        /// </summary>
        public override bool CanRename => ((RemoteState?.Controller != null) &&
                                (Descriptor != null) &&
                                (RemoteState.Controller.MainWindow != null) &&
                                RemoteState.Controller.IsConnected &&
                                RemoteState.Controller.IsSynchronized &&
                                Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.StorageDevice));

        /// <summary>
        /// Relies on the same RemoteState chain that CanRename checks. The dialog starts from the
        /// display name, and cancelling leaves the item unchanged.
        /// </summary>
        public override void Rename(FrameworkElement sender)
        {
            string newName = DisplayName;
            ProgramStorage_t? storage = ((IProjectItemBase)RemoteState)?.Storage;
            var groupInfo = new SelectItemGroupInfo(false, Group);
            if (!RemoteState.Controller.MainWindow.SelectItemNameUI(sender,
                SharedLibrary.Properties.Localizable.StrRename,
                ref newName,
                new List<IItemDescriptorBase> { Descriptor },
                ref storage,
                false,
                groupInfo))
            {
                return;
            }
            Project.RenameItem(this, newName);
        }

        public bool SuggestAddPackage(FrameworkElement sender) => SuggestAddPackage(sender, ALARMS_SUPPORT_PACKAGE_ID);

        /// <summary>
        /// Responds to changes in the alarm set by regenerating the alarms server program and
        /// updates references to the alarms item, if needed.
        /// </summary>
        /// <param name="uiReference"></param>
        /// <returns>Returns the replacement program, if the alarms server had to be replaced.</returns>
        public IProjectItem UpdateServerProgram(object uiReference)
        {
            IProjectItem result = null;
            // Captured before SaveData clears the flag, so that the generator still learns whether
            // the alarm data changed.
            bool wasModified = IsModified;
            if (wasModified) { SaveData(); }
            // Settings are saved first so that the generator works from the stored values.
            SaveMetaData();
            var generator = MetaData.GetServerGenerator();
            // Data must be non-null here. No program is generated while the alarm set has errors,
            // and in that case the method returns null.
            if (generator != null && !string.IsNullOrEmpty(generator.ProgramName) && !Data.HasAlarmError)
            {
                result = generator.UpdateAlarmServerProgram(wasModified, this, uiReference);
            }
            return result;
        }

        #endregion
    }
}
