/*
 * Provides a throwaway container for previews whose project lives in its own folder under the
 * system temp directory. The folder is created in the constructor and deleted recursively on
 * dispose. CreateContent fills that folder through ProjectIO and then loads it back. The
 * persistence, build, sync, connection and metadata overrides here do nothing, so a preview writes
 * no metadata and does not mark itself dirty. Errors while creating or deleting the folder are
 * logged rather than thrown, so construction and disposal still complete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// For our purposes in this library, this is only used when the preview
    /// button is available and requested.
    /// </summary>
    class ContainerPreview : IECContainer
    {
        private IItemGroup _group;

        /// <summary>
        /// Backs IECProjectPath; it is set in the constructor even when creating the directory
        /// later fails.
        /// </summary>
        private string _tempRootFolder = string.Empty;

        /// <summary>
        /// Each instance passes a new GUID string to the base constructor.
        /// </summary>
        public ContainerPreview() : base(null, default(ProgramStorage_t), Guid.NewGuid().ToString())
        {
            _tempRootFolder = Path.GetTempPath();
            // The folder is the temp path joined with DisplayName; CreateDirectory does nothing if
            // that folder already exists.
            _tempRootFolder = Path.Combine(_tempRootFolder, DisplayName);
            try
            {
                Directory.CreateDirectory(_tempRootFolder);
            }
            catch (Exception ex)
            {
                // A failure is only logged, so the object is still built and later use of
                // IECProjectPath may find no folder.
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.Default);
            }
        }

        protected override void OnDispose(bool isDisposing)
        {
            // Base disposal runs first, then the folder and everything CreateContent wrote into it
            // are removed.
            base.OnDispose(isDisposing);
            try
            {
                // The existence check skips deletion when the folder was never created; other
                // errors, such as files still in use, are logged.
                if (Directory.Exists(_tempRootFolder))
                {
                    Directory.Delete(_tempRootFolder, true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.Default);
            }
        }

        #region Overrides of IECContainer

        public override string IECProjectPath
        {
            get
            {
                // Points the project at the temp folder that CreateContent fills and loads.
                return _tempRootFolder;
            }
        }

        public override EditScope EditState
        {
            get { return EditScope.None; }
        }

        public override string GetExecutablePath(bool onlineChangeImage = false)
        {
            // A preview reports no executable, whatever onlineChangeImage is.
            return String.Empty;
        }

        public override bool IsLibrary
        {
            get { return false; }
        }

        #region Overrides of IProjectItem

        internal override IProjectItemDescriptor GetDescriptor()
        {
            // Resolved from ServiceManager on each call, so previews use the same descriptor as
            // task items.
            return ServiceManager.GetService<TaskDescriptor>();
        }

        internal override void SetDirty(string source)
        {
        }

        internal override void UpdateDependentProjects()
        {
        }

        #endregion

        protected override void RemoteState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public override void ConnectIfNeeded(bool outputProgress)
        {
        }

        public override void RenameContent(string newName)
        {
        }

        public override void SaveAsXml(XmlWriter sw)
        {
        }

        public override void LoadFromXml(XmlElement element)
        {
        }

        public override bool CreateContent()
        {
            // Order matters: ProjectIO must write the project into IECProjectPath before
            // LoadExisting reads it, and true is returned whatever either call does.
            ProjectIO.CreateContent(this);

            LoadExisting(IECProjectPath);

            return true;
        }

        public override void UpdateControlState(IItemView control, bool force)
        {
        }

        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
        }

        public override void OnDelete()
        {
        }

        public override void RemoveSubItem(ISubItem item, bool deleteLocalFiles)
        {
        }

        public override void SaveContents(string path, System.ComponentModel.CancelEventArgs args)
        {
            // Nothing is written to path; clearing ContentModified only makes the preview look
            // saved.
            ContentModified = false;
        }

        protected override void LoadMetadata()
        {
        }

        protected override void SaveMetadata(string path)
        {
        }

        protected override void OnProjectLoaded()
        {
        }

        protected override void BuildProject(IECBuildOutputParser parser, bool forOnlineChange)
        {
        }

        public override void UpdateLibraries(bool force)
        {
        }

        public override IEnumerable<ContainerLibrary> GetLibraryDependencies()
        {
            return Enumerable.Empty<ContainerLibrary>();
        }

        public override string ItemType
        {
            get { return "Preview"; }
        }

        public override IItemGroup Group
        {
            get { return _group; }
            set
            {
                // PropertyChanged("Group") is raised only when the reference changes, so setting
                // the same group again does nothing.
                if (_group != value)
                {
                    _group = value; NotifyPropertyChanged("Group");
                }
            }
        }

        #endregion
    }
}
