/*
 * Models a project item backed by one file in the project directory, with its name, description
 * and comment held in memory. The file name on disk is always the display name plus the extension;
 * the flag only decides whether DisplayName shows that extension. Renaming moves the file when it
 * exists, then raises change notices and marks the container dirty. Comment and Description mark
 * the container dirty but never touch the file.
 */
using System.IO;
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public abstract class IECObjectExternalFile : IECObject
    {
        /// <summary>
        /// A file shown in the project's root folder.
        /// </summary>
        protected IECObjectExternalFile(IECContainer project, string name, string desc, string extension, bool fileNameIsDisplayName) :
            this(project, name, desc, extension, fileNameIsDisplayName, project.RootFolder)
        {
        }

        /// <summary>
        /// Every external file gets uint.MaxValue as its item ID, whatever folder it sits in.
        /// </summary>
        protected IECObjectExternalFile(IECContainer project, string name, string desc, string extension, bool fileNameIsDisplayName, VirtualFolder folder) :
        base(project, uint.MaxValue, folder, VirtualFolderItemType.Item)
        {
            _desc = desc;
            _displayName = name;
            _extension = extension;
            _fileNameIsDisplayName = fileNameIsDisplayName;
        }

        public override string DisplayName
        {
            get
            {
                if (_fileNameIsDisplayName)
                {
                    // With the flag set, name "Notes" and extension ".txt" show as "Notes.txt".
                    // Without it they show as "Notes". ShortFileName is "Notes.txt" either way.
                    return $"{_displayName}{_extension}";
                }
                return _displayName;
            }
            set
            {
                // Strips any extension and directory part from the new name, so assigning
                // "Report.txt" or "Report" both store "Report".
                string displayName = System.IO.Path.GetFileNameWithoutExtension(value);
                if (_displayName != displayName)
                {
                    // move file
                    string oldFileName = FileName;
                    // FileName was read while the old name was still set, and after the next line
                    // it yields the new path. The old name is kept so a clash can be undone.
                    string oldDisplayName = _displayName;
                    _displayName = displayName;
                    // When no file exists yet, only the in-memory name changes and nothing is
                    // created on disk.
                    if (System.IO.File.Exists(oldFileName))
                    {
                        // An existing other file at the new name is kept and the rename is not done.
                        if (File.Exists(FileName) && !string.Equals(oldFileName, FileName, System.StringComparison.OrdinalIgnoreCase))
                        {
                            // Restores the old name and returns without any notification or dirty
                            // mark, so the rename has no visible effect.
                            _displayName = oldDisplayName;
                            return;
                        }
                        File.Move(oldFileName, FileName);
                    }
                    NotifyPropertyChanged("DisplayName");
                    NotifyPropertyChanged("FileName");
                    NotifyPropertyChanged("ShortFileName");
                    Container.SetDirty("IECObjectFile.DisplayName");
                }
            }
        }

        public override string Comment
        {
            get { return _comment; }
            set
            {
                if (value != Comment)
                {
                    _comment = value;
                    Container.SetDirty("IECObjectFile.Comment");
                    NotifyPropertyChanged("Comment");
                }
            }
        }

        public override string Description
        {
            get { return _desc; }
            set
            {
                if (value != Description)
                {
                    _desc = value;
                    Container.SetDirty("IECObjectFile.Description");
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public string FileName
        {
            // Rebuilt on each read from the container's project path and ShortFileName, so it
            // follows the current display name.
            get { return System.IO.Path.Combine(Container.IECProjectPath, ShortFileName); }
        }

        public string ShortFileName
        {
            get
            {
                if (_fileNameIsDisplayName)
                {
                    return DisplayName;
                }
                return $"{DisplayName}{_extension}";
            }
        }

        public override bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked != value)
                {
                    _isLocked = value;
                    NotifyPropertyChanged("IsLocked");
                }
            }
        }

        private bool _isLocked;
        private string _comment = string.Empty;
        private string _desc = string.Empty;
        private string _displayName = string.Empty;
        private string _extension;
        private bool _fileNameIsDisplayName;
    }

}
