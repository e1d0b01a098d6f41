using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.BinaryFileSupport.Views.BinaryItemEditor;

namespace Jalvador.PlugIns.BinaryFileSupport
{
    /// <summary>
    /// A binary file of the project (the controller's program type binary). Its bytes are its file;
    /// the host sends the file to the controller and reads it back by the descriptor's program type,
    /// and the editor shows the bytes.
    /// </summary>
    public class BinaryItem : ProjectItemBase
    {
        internal const string ItemTypeName = "binary";

        public BinaryItem(IProject project, string name, ProgramStorage_t? storage, ItemDescriptor descriptor)
            : base(project, name, descriptor, storage)
        {
        }

        public override void SaveAsXml(XmlWriter sw)
        {
            // A binary file has no project configuration attributes
        }

        public override void LoadFromXml(XmlElement element)
        {
        }

        /// <summary>
        /// A new binary item is an empty file.
        /// </summary>
        public override bool CreateContent()
        {
            File.WriteAllBytes(FileNameAndPath, new byte[0]);
            FileNeedsUpload = true;
            return true;
        }

        public override void LoadContent()
        {
            // The content is the file itself
        }

        /// <summary>
        /// Copies the item's file to path (a file of the same name); outside a project, or when the
        /// file is missing, an empty file takes its place.
        /// </summary>
        public override void SaveContentTo(string path, bool contentsOnly = false)
        {
            string target = Path.Combine(path ?? Path.GetDirectoryName(FileNameAndPath), FileName);
            if (Project.IsProject && File.Exists(FileNameAndPath) && string.Compare(target, FileNameAndPath, true) != 0)
            {
                File.Copy(FileNameAndPath, target, true);
            }
            if (!File.Exists(target))
            {
                File.WriteAllBytes(target, new byte[0]);
            }
        }

        public override void EraseContent()
        {
        }

        public override void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
            foreach (var document in MPSingletons.MainWindow.OpenDocuments.ToList())
            {
                if ((document.Content as BinaryItemEditorControl)?.Item == this)
                {
                    document.Close();
                }
            }
        }

        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
        }

        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
        }

        public override bool FileNeedsUpload { get; set; }

        public override void OnAddedByUser(FrameworkElement sender, ItemOrigin origin)
        {
            MPSingletons.MainWindow.OpenDefaultEditor(this, true);
        }

        public override void RemoveSubItem(ISubItem item, bool deleteLocalFiles)
        {
        }

        public override void OnDelete()
        {
        }

        /// <summary>
        /// The CRC of the item's file in the project folder; two zero bytes while there is none.
        /// </summary>
        internal static byte[] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            string path = Path.Combine(projectFolder, BinaryItemFactory._binaryItemDescriptor.GetFileName(itemName));
            return File.Exists(path) ? GetFileCRC(path) : new byte[2];
        }
    }
}
