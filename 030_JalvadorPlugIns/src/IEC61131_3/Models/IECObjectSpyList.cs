using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A spy list of an IEC project: a file of the project folder (".spl") that lists, one a line,
    /// the variables to watch while the project is debugged; lines that start with "@" hold the
    /// list's own settings. The project database knows the file by an ID.
    /// </summary>
    public class IECObjectSpyList : IECObject, IDragDropSource, IDragDropDataSource
    {
        public const string FileExtension = ".spl";

        private string _fileName;

        /// <summary>
        /// A list known to the project database.
        /// </summary>
        public IECObjectSpyList(IECContainer project, uint fileID)
            : base(project, fileID, null, VirtualFolderItemType.Item)
        {
            using (DBSrv.LockStringValueBuffer())
                _fileName = PtrToString.PtrToStringUnicode(DBSrv.GetFileDesc(project.DbClient, project.ProjectID, fileID));
            Folder = project.EnsureDefaultFolder(this);
        }

        /// <summary>
        /// A new, empty list; its file is made in the project folder.
        /// </summary>
        public IECObjectSpyList(IECContainer project, string name)
            : base(project, 0, null, VirtualFolderItemType.Item)
        {
            _fileName = name + FileExtension;
            File.WriteAllText(FileName, string.Empty, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding);
            ItemID = DBSrv.FindFile(project.DbClient, project.ProjectID, _fileName);
            Folder = project.EnsureDefaultFolder(this);
        }

        public override string ItemType
        {
            get { return Localizable.StrSpyLists; }
        }

        /// <summary>
        /// The full path of the list's file.
        /// </summary>
        public string FileName
        {
            get { return Path.Combine(Container.IECProjectPath, _fileName ?? string.Empty); }
        }

        public override string DisplayName
        {
            get { return Path.GetFileNameWithoutExtension(_fileName ?? string.Empty); }
            set
            {
                if (value != DisplayName)
                    Rename(value);
            }
        }

        public override string ItemName
        {
            get { return DisplayName; }
        }

        public override bool IsSupportRename
        {
            get { return true; }
        }

        /// <summary>
        /// Renames the list's file.
        /// </summary>
        public void Rename(string newName)
        {
            string oldPath = FileName;
            _fileName = newName + FileExtension;
            File.Move(oldPath, FileName);
            ItemID = DBSrv.FindFile(Container.DbClient, Container.ProjectID, _fileName);
            NotifyPropertyChanged("DisplayName");
            NotifyPropertyChanged("ItemName");
            Container.SetDirty("IECObjectSpyList.Rename");
        }

        /// <summary>
        /// The variables the list watches.
        /// </summary>
        public IEnumerable<string> Variables
        {
            get
            {
                if (!File.Exists(FileName))
                    return Enumerable.Empty<string>();
                return File.ReadAllLines(FileName, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding)
                           .Select(l => l.Trim())
                           .Where(l => l.Length > 0 && !l.StartsWith("@", StringComparison.Ordinal))
                           .ToList();
            }
            set
            {
                List<string> settings = File.Exists(FileName)
                    ? File.ReadAllLines(FileName, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding).Where(l => l.TrimStart().StartsWith("@", StringComparison.Ordinal)).ToList()
                    : new List<string>();
                File.WriteAllLines(FileName, settings.Concat(value ?? Enumerable.Empty<string>()), ServiceManager.GetService<EncodingUTF8NoBom>().Encoding);
                NotifyPropertyChanged("Variables");
                Container.SetDirty("IECObjectSpyList.Variables");
            }
        }

        /// <summary>
        /// Deletes the list and its file.
        /// </summary>
        public override void RemoveFromProject()
        {
            if (File.Exists(FileName))
                File.Delete(FileName);
            base.RemoveFromProject();
            Container.RemoveSpyListObject(this);
            Container.SetDirty("IECObjectSpyList.Remove");
        }

        public void DoDragDrop(DependencyObject source)
        {
            DataObject data = new DataObject();
            data.SetData(typeof(IECObjectSpyList), this);
            DragDrop.DoDragDrop(source, data, DragDropEffects.Move);
        }

        public DragDropEffects FillDragData(IDataObject dataObject)
        {
            dataObject.SetData(typeof(IECObjectSpyList), this);
            return DragDropEffects.Move;
        }
    }
}
