using System;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// IProjectItemLocalState implementation.
    /// By default acts like internal file storage (simulating legacy behaviour).
    /// Stores the name of local file where the source code is loaded from or saved to.
    /// </summary>
    public class ProjectItemLocalState : NotifyPropertyChangedBase, IProjectItemLocalState
    {
        private IProjectItem _projectItem;
        private LocalFileLocation _fileLocation;
        private string _filePathName;

        /// <summary>
        /// The initial location comes from whether the project file exists. No external path is
        /// known yet.
        /// </summary>
        public ProjectItemLocalState(IProjectItem projectItem)
        {
            _projectItem = projectItem;
            RefershFileLocation();
        }

        /// <summary>
        /// Explains how this ProjectItem is stored locally, ie:
        /// in a known external file or within the project directory.
        /// </summary>
        public LocalFileLocation FileLocation
        {
            get
            {
                return _fileLocation;
            }
            private set
            {
                if (this._fileLocation != value)
                {
                    this._fileLocation = value;
                    NotifyPropertyChanged(nameof(FileLocation));
                }
            }
        }

        /// <summary>
        /// null - when FileLocation matches 'Unknown'
        /// </summary>
        public string FilePathName
        {
            get
            {
                switch (FileLocation)
                {
                    case LocalFileLocation.Unknown:
                        return null;
                    case LocalFileLocation.InProject:
                        // InProject always reports the project item's path, even if an external
                        // name is still remembered.
                        return _projectItem.FileNameAndPath;
                    case LocalFileLocation.ExternalFile:
                        return _filePathName;
                    default:
                        //unreachable code
                        return null;
                }
            }
        }

        /// <summary>
        /// Store reference to external file. Until resolved, the local path will retain null value.
        /// </summary>
        /// <param name="file">path to the file to be linked</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"><file/> contains wrong characters or invalid format</exception>
        public void LinkToExternalFile(string file)
        {
            // Set first, so if the copy or load throws, the location stays Unknown and the old
            // external path is kept.
            FileLocation = LocalFileLocation.Unknown;

            // try saving project item in case the file is explicitly specified
            bool srcExists = System.IO.File.Exists(_projectItem.FileNameAndPath);
            try
            {
                if (!string.IsNullOrWhiteSpace(file))
                {
                    // Overwrites the project file with the linked file, then loads content through
                    // the project path.
                    System.IO.File.Copy(file, _projectItem.FileNameAndPath, true);
                    _projectItem.LoadContent();

                    if (srcExists == false)
                    {
                        System.IO.File.Delete(_projectItem.FileNameAndPath);
                    }
                }

                // A null or blank name skips the copy. RefershFileLocation then decides from what
                // exists on disk.
                _filePathName = file;
                RefershFileLocation();

                NotifyPropertyChanged("FilePathName");
            }
            finally
            {
                // Runs on every exit path, including exceptions, so a project file that did not
                // exist before never survives this call.
                if (srcExists == false)
                {
                    System.IO.File.Delete(_projectItem.FileNameAndPath);
                }
            }
        }

        /// <summary>
        /// Removes local state: file association and stores.
        /// Signals when local cache must be repopulated from project file.
        /// </summary>
        public void Reset()
        {
            // With no external file, the result is InProject if the project file exists and
            // Unknown otherwise.
            LinkToExternalFile(null);
        }

        /// <summary>
        /// Precedence: an existing project file wins. Otherwise a remembered path that resolves to
        /// the project path still counts as InProject, any other remembered path is ExternalFile,
        /// and no path gives Unknown.
        /// </summary>
        private void RefershFileLocation()
        {
            if (System.IO.File.Exists(_projectItem.FileNameAndPath))
            {
                FileLocation = LocalFileLocation.InProject;
                return;
            }

            if (string.IsNullOrWhiteSpace(_filePathName) == false)
            {
                string fn1 = System.IO.Path.GetFullPath(_projectItem.FileNameAndPath);
                string fn2 = System.IO.Path.GetFullPath(_filePathName);
                // Case-insensitive comparison of full paths, as Windows file names are.
                if (String.Compare(fn1, fn2, true) == 0)
                {
                    FileLocation = LocalFileLocation.InProject;
                }
                else
                {
                    FileLocation = LocalFileLocation.ExternalFile;
                }
                return;
            }
            FileLocation = LocalFileLocation.Unknown;
        }

        /// <summary>
        /// Copies the file into project file. Doesnt change the file name.
        /// </summary>
        public void MoveToProject()
        {
            // Acts only on external links. If Copy throws, the link and location are left as they
            // were.
            if (this.FileLocation == LocalFileLocation.ExternalFile && string.IsNullOrWhiteSpace(FilePathName) == false)
            {
                System.IO.File.Copy(FilePathName, this._projectItem.FileNameAndPath, true);

                // The project file now exists, so the location becomes InProject before the
                // external name is cleared.
                RefershFileLocation();

                _filePathName = null;
            }
        }  
    }
}
