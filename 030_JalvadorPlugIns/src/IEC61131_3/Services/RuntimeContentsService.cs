/*
 * Provides each registered IEC project with a folder on disk for runtime contents and deletes
 * those folders on disposal. A root folder named by a new GUID is chosen lazily under the
 * application data folder the first time RuntimeRootFolder is read. Register adds one
 * RuntimeFolderRef per container; its GUID subfolder path is stored as an attached object on the
 * owning IProject, so later registrations reuse it. GetRuntimeFolderFor registers on demand before
 * answering, and Dispose deletes every subfolder and then the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Windows.Native;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    public class RuntimeContentsService : IDisposable
    {
        /// <summary>
        /// Both paths stay empty until RuntimeRootFolder is first read, and Dispose resets them to
        /// empty.
        /// </summary>
        string _localAppDataPath = string.Empty;
        string _runtimeRootFolder = string.Empty;

        class RuntimeFolderRef
        {
            IECContainer _project;
            string _path;
            const string IEC_RUNTIME_CONTENTS_FOLDER_ATTACHED_OBJECT_NAME = @"IEC_RUNTIME_CONTENTS_FOLDER";

            /// <summary>
            /// When the IProject already carries a stored path, that path is reused unchanged and
            /// not created again. Otherwise a GUID folder is created under root and stored, so
            /// containers sharing one IProject share this path.
            /// </summary>
            public RuntimeFolderRef(IECContainer project, IProject container, string root)
            {
                _project = project;
                string storedPath = container.GetAttachedObject(IEC_RUNTIME_CONTENTS_FOLDER_ATTACHED_OBJECT_NAME) as string;
                if (storedPath == null)
                {
                    string fldr = Guid.NewGuid().ToString();
                    _path = System.IO.Path.Combine(root, fldr);
                    Directory.CreateDirectory(_path);
                    container.SetAttachedObject(IEC_RUNTIME_CONTENTS_FOLDER_ATTACHED_OBJECT_NAME, _path);
                }
                else
                    _path = storedPath;
            }

            /// <summary>
            /// The per-container folder is not created here. For a container whose descriptor
            /// yields the display name Main, the path is &lt;path&gt;\_Main.
            /// </summary>
            public string FolderPath { get { return System.IO.Path.Combine(_path, "_" + _project.GetDescriptor().GetDisplayName(_project.DisplayName)); } }
            public IECContainer Project { get { return _project; } }
        }

        List<RuntimeFolderRef> _folders = new List<RuntimeFolderRef>();

        string RuntimeRootFolder 
        { 
            get
            {   
                // Once the root path is built, later reads only check that the folder exists and
                // recreate it if it is missing.
                if (!string.IsNullOrEmpty(_runtimeRootFolder))
                    return EnsureRuntimeContentsFolder();

                // Checking application data folder
                string appData = AppFolders.s_AppDataAbsFolder;
                // A path with non-ASCII characters is replaced by its short form. If that result
                // is empty or still non-ASCII, the common application data folder is used instead.
                if (PathHasNonASCIICharacters(appData))
                {
                    StringBuilder sb = new StringBuilder(NativeConstants.MAX_PATH);
                    Kernel32.GetShortPathName(appData, sb, NativeConstants.MAX_PATH);
                    appData = sb.ToString();
                    if (PathHasNonASCIICharacters(appData) || string.IsNullOrWhiteSpace(appData))
                        appData = AppFolders.s_AppCommonApplicationData; //If short path is not available we use CommonApplicationData & no Any Version Folder
                }

                _localAppDataPath = System.IO.Path.Combine(appData, @"RuntimeContents");
                string tmp = Guid.NewGuid().ToString();
                _runtimeRootFolder = Path.Combine(_localAppDataPath, tmp);
                return EnsureRuntimeContentsFolder();
            } 
        }

        private bool PathHasNonASCIICharacters(string path)
        {
            foreach (char c in path)
            {
                if (!c.IsASCII()) return true;
            }
            return false;
        }

        void EnsureRuntimeContentsRootFolder()
        {
            if (!Directory.Exists(_localAppDataPath))
            {
                try
                {
                    Directory.CreateDirectory(_localAppDataPath);
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogMessageType.Error, e.Message, e, LogMessageSystemInfo.None);
                }
            }
        }

        /// <summary>
        /// Creation failures are logged rather than thrown, so callers still receive the path even
        /// when the folder does not exist.
        /// </summary>
        string EnsureRuntimeContentsFolder ()
        {
            EnsureRuntimeContentsRootFolder();

            if (!Directory.Exists(_runtimeRootFolder))
            {
                try
                {
                    Directory.CreateDirectory(_runtimeRootFolder);
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogMessageType.Error, e.Message, e, LogMessageSystemInfo.None);
                }
            }
            return _runtimeRootFolder;
        }

        #region IDisposable

        public void Dispose()
        {
            try
            {
                // The list is cleared first. Reading RuntimeRootFolder creates a root if none was
                // built yet, in which case a fresh empty folder is deleted.
                _folders.Clear();
                DirectoryInfo info = new DirectoryInfo(this.RuntimeRootFolder);
                foreach (DirectoryInfo folder in info.GetDirectories())
                {
                    try
                    {
                        // Each subfolder is deleted recursively, and a failure is ignored so the
                        // rest are still tried. The root delete below is non-recursive and fails
                        // silently if anything remains.
                        folder.Delete(true);
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    Directory.Delete(this.RuntimeRootFolder);
                }
                catch (Exception)
                {
                }
                // Resetting both fields makes the next use pick a new GUID root.
                _runtimeRootFolder = string.Empty;
                _localAppDataPath = string.Empty;
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Interface/Operations

        public void Register(IECContainer project, IProject container)
        {
            // Duplicates are detected by comparing projects with ==, so registering the same
            // project again does nothing.
            if (this.GetFolderFor(project) == null)
                _folders.Add(new RuntimeFolderRef(project, container, this.RuntimeRootFolder));
        }

        public void Unregister(IECContainer project)
        {
            // Only the list entry is dropped; the folder on disk stays until Dispose.
            RuntimeFolderRef fld = GetFolderFor(project);
            if (fld != null)
                _folders.Remove(fld);
        }

        public string GetRuntimeFolderFor(IECContainer project)
        {
            // Registering first guarantees that the lookup below finds an entry, using the
            // container's own IProject.
            this.Register(project, project.Project);
            RuntimeFolderRef fld = this.GetFolderFor(project);
            return fld.FolderPath;
        }

        RuntimeFolderRef GetFolderFor(IECContainer project)
        {
            return _folders.FirstOrDefault(p => p.Project == project);
        }
        #endregion
    }
}
