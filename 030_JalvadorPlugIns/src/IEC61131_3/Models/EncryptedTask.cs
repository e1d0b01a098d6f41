/*
 * Represents an encrypted IEC program as a project item whose content is never loaded, edited or
 * serialized here, so most content and editor hooks are empty and compiling or stepping is not
 * supported. Saving copies the item's data file into the target folder and makes sure a file
 * exists there. Run, Stop and Resume go through the Controller with the current RemoteState.
 * IsAutorun and AutorunProcess are kept in step with the remote state in both directions: their
 * setters push values to it, and its PropertyChanged events pull values back through the Update
 * methods, which the RemoteState setter subscribes.
 */
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Xml;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class EncryptedTask : ProjectItemBase, IRunnableItem
    {
        /// <summary>
        /// Null means no override, and IsHidden then falls back to the base class value.
        /// </summary>
        private bool? _hidden;
        public static string FixedSuffix
        {
            get
            {
                // Upper-cased file extension registered for PROG_ENCRYPTED_IEC programs.
                return ProgramType_t.PROG_ENCRYPTED_IEC.GetFileExtension().ToUpperInvariant();
            }
        }
        public static string EncryptedIECItemType
        {
            get
            {
                return "EncryptedIEC";
            }
        }

        public EncryptedTask(IProject project, string itemName, ItemDescriptor descriptor, bool? hidden)
            : base(project, itemName, descriptor, ProgramStorage_t.PS_LOCAL_REMOTE)
        {
            _hidden = hidden;
        }

        public override bool IsHidden
        {
            get
            {
                if (_hidden.HasValue)
                    return _hidden.Value;
                return base.IsHidden;
            }
        }
        /// <summary>
        /// Always reports that no upload is needed; assigned values are discarded.
        /// </summary>
        public override bool FileNeedsUpload { get => false; set { } }
        public override void CloseOpenedContentEditors(UserCancelEventArgs args) { }

        public override bool CreateContent()
        {
            // There is no content to build, so creation always reports success.
            return true;
        }
        public override void EraseContent() { }
        public override void LoadContent() { }
        public override void LoadFromXml(XmlElement element) { }

        public override void OnAddedByUser(FrameworkElement sender, ItemOrigin origin) { }

        public override void OnDelete() { }
        public override void PrepareForProjectCheck(UserCancelEventArgs args) { }
        public override void RemoveSubItem(ISubItem item, bool deleteLocalFiles) { }
        public override void SaveAsXml(XmlWriter sw) { }

        public override void SaveContentTo(string path, bool contentsOnly = false)
        {
            // Target path for this item's file inside the destination folder.
            string dest = this.GetItemFilePathName(path);

            //Save data file
            if (this.Project.IsProject)
            {
                string source = FileNameAndPath;

                // The case-insensitive comparison skips copying the file onto itself when saving
                // into its own folder; an existing file at dest is overwritten.
                if (string.Compare(dest, source, true) != 0)
                    File.Copy(source, dest, true);
            }

            //Ensure data file exists
            if (!File.Exists(dest))
            {
                try
                {
                    using (FileStream fs = new FileStream(dest, FileMode.Create, FileAccess.ReadWrite))
                    { }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action) { }

        /// <summary>
        /// Handler attached by the RemoteState setter; each of the three watched property names
        /// copies that one value from the remote state into this item.
        /// </summary>
        protected void RemoteState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.CompareOrdinal(e.PropertyName, "IsAutorun") == 0)
                UpdateIsAutorun(true);
            if (string.CompareOrdinal(e.PropertyName, "AutorunProcess") == 0)
                UpdateAutorunProcess(true);
            if (string.CompareOrdinal(e.PropertyName, "ProcessAffinity") == 0)
                UpdateProcessAffinity(true);
        }

        /// <summary>
        /// Copies ProcessAffinity in the direction chosen by copyFromRemoteState; nothing happens
        /// when the remote state is not an IRunnableItem. Within this class it is only called from
        /// RemoteState_PropertyChanged, in the pull direction.
        /// </summary>
        private void UpdateProcessAffinity(bool copyFromRemoteState)
        {

            //Copy property from remote state
            IRunnableItem r = RemoteState as IRunnableItem;
            if (r is not null)
            {
                if (copyFromRemoteState)
                    ProcessAffinity = r.ProcessAffinity;
                else
                    r.ProcessAffinity = ProcessAffinity;
            }
        }

        private void UpdateAutorunProcess(bool copyFromRemoteState)
        {
            //Copy property from remote state
            IRunnableItem r = RemoteState as IRunnableItem;
            if (r is not null)
            {
                if (copyFromRemoteState)
                    AutorunProcess = r.AutorunProcess;
                else
                    r.AutorunProcess = AutorunProcess;
                // Either direction marks the project dirty, so a change coming from the controller
                // side also counts as an unsaved edit.
                if (Project is not null)
                    Project.SetDirty();
            }

        }
        private void UpdateIsAutorun(bool copyFromRemoteState)
        {
            //Copy property from remote state
            IRunnableItem r = RemoteState as IRunnableItem;
            if (r is not null)
            {
                // Round trip: a remote change sets IsAutorun here, whose setter writes the same
                // value back to the remote state; if that raises the event again, the setter's
                // equality check ends it.
                if (copyFromRemoteState)
                    IsAutorun = r.IsAutorun;
                else
                    r.IsAutorun = IsAutorun;
                if (Project is not null)
                    Project.SetDirty();
            }
        }

        #region IRunnable Members

        public bool IsCompiled
        {
            // Always true, so CanRun depends only on IsRunning.
            get { return true; }
        }

        public bool IsRunning
        {
            // False when there is no remote state or when it is not an IRunnableItem.
            get { return RemoteState is IRunnableItem && (RemoteState as IRunnableItem).IsRunning; }
        }

        public bool CanBeRunMoreThanOnce
        {
            get { return false; }
        }

        private bool _isAutoRun = false;
        public bool IsAutorun
        {
            get
            {
                return _isAutoRun;
            }
            set
            {
                // The equality check keeps the two-way sync with the remote state from looping and
                // avoids needless change notifications.
                if (_isAutoRun != value)
                {
                    _isAutoRun = value;
                    NotifyPropertyChanged("IsAutorun");
                    //Copy property to remote state
                    UpdateIsAutorun(false);
                }
            }
        }

        private int _processAffinity = -1;
        public int ProcessAffinity
        {
            get
            {
                return _processAffinity;
            }
            set
            {
                if (_processAffinity != value)
                {
                    _processAffinity = value;
                    // Unlike IsAutorun and AutorunProcess, a new value is not written to the
                    // remote state; the setter only notifies and marks the project dirty.
                    NotifyPropertyChanged("ProcessAffinity");
                    if (Project is not null)
                        Project.SetDirty();
                }
            }
        }

        private int _autoRunProcess;
        public int AutorunProcess
        {
            get
            {
                return _autoRunProcess;
            }
            set
            {
                if (_autoRunProcess != value)
                {
                    _autoRunProcess = value;
                    NotifyPropertyChanged("AutorunProcess");
                    //Copy property to remote state
                    UpdateAutorunProcess(false);
                }
            }
        }

        public void Run(int processNumber)
        {
            // Does nothing while the program is already running, which also keeps Resume from
            // starting a second run.
            if (!IsRunning)
                Controller.RunProgram(RemoteState, processNumber);
        }

        public bool CanRun
        {
            get { return IsCompiled && !IsRunning; }
        }

        public void Stop(int processNumber)
        {
            try
            {
                // Without a remote state there is nothing to pass to the controller.
                if (RemoteState is not null)
                {
                    Controller.StopProgram(RemoteState, processNumber);
                }
            }
            catch (Exception ex)
            {
                // Any exception from StopProgram is caught and handed to IsCancel; its result is
                // not used and nothing is rethrown.
                ex.IsCancel();
            }
        }

        public bool CanStop
        {
            get { return IsRunning; }
        }

        public void Resume(int processNumber)
        {
            // The lookup only decides whether to go on; Run is then called with ProcessAffinity,
            // not with the number passed in or found.
            var p = Controller.FindProcessOrDefault(ref processNumber, RemoteState);
            if (p is not null)
                Run(ProcessAffinity);
        }

        public void StepRun(int processNumber)
        {
            // Stepping, line control and compiling all throw NotSupportedException; CanStepRun and
            // CanCompile return false so callers can check before calling.
            throw new NotSupportedException();
        }

        public void StepIn(int processNumber)
        {
            throw new NotSupportedException();
        }

        public void SetLine(string programName, int processNumber, int line)
        {
            throw new NotSupportedException();
        }

        public void StartFromLine(string programName, int line)
        {
            throw new NotSupportedException();
        }

        public bool CanStepRun(int processNumber)
        {
            return false;
        }

        public bool IsInStepMode(int processNumber)
        {
            return false;
        }

        public bool Compile()
        {
            throw new NotSupportedException();
        }
        public void ClearCompileError() { }

        public bool CanCompile
        {
            get { return false; }
        }

        public override IProjectItemRemoteState RemoteState
        {
            get
            {
                return base.RemoteState;
            }
            set
            {
                //Same remote state can be set when project is reloaded
                if (value != base.RemoteState)
                {
                    if (base.RemoteState is not null)
                        (base.RemoteState).PropertyChanged -= RemoteState_PropertyChanged;

                    base.RemoteState = value;

                    if (base.RemoteState is not null)
                        (base.RemoteState).PropertyChanged += RemoteState_PropertyChanged;
                }
            }
        }

        #endregion
    }
}
