using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A function or function block that code may call, as the toolbox and the editors' completion
    /// list show it: a block of the system registry, a UDFB of the project or a library, or a
    /// structure or union type. The comments are read on first use, from the registry for system
    /// blocks and from the project for the others.
    /// </summary>
    public class FunctionBlockInfo : NotifyPropertyChangedBase, IDragDropSource
    {
        private string _comment;
        private string _detailedInfo;

        /// <param name="displayName">Name of the block</param>
        /// <param name="shortcut">Symbol of the library (system blocks) or category it comes from</param>
        /// <param name="libName">Title of the library or category it is shown under</param>
        /// <param name="typeID">ID of the block's type in the registry or project</param>
        /// <param name="id">ID of the block</param>
        /// <param name="nbInputs">Number of inputs</param>
        /// <param name="nbOutputs">Number of outputs</param>
        /// <param name="isInstanciable">True for a block that needs an instance (a function block), false for a function</param>
        /// <param name="isStruct">True for a structure or union type</param>
        /// <param name="dbClient">Client of the project database the block belongs to (0 for a system block)</param>
        /// <param name="projectID">Project the block belongs to (0 for a system block)</param>
        /// <param name="isUnion">True for a union type</param>
        /// <param name="isUDFB">True for a function block written in the project or a library</param>
        public FunctionBlockInfo(string displayName, string shortcut, string libName, uint typeID, uint id, int nbInputs, int nbOutputs,
                                 bool isInstanciable, bool isStruct, uint dbClient, uint projectID, bool isUnion, bool isUDFB)
        {
            DisplayName = displayName;
            Shortcut = shortcut;
            LibName = libName;
            TypeID = typeID;
            ID = id;
            NbInputs = nbInputs;
            NbOutputs = nbOutputs;
            IsInstanciable = isInstanciable;
            IsStruct = isStruct;
            DbClient = dbClient;
            ProjectID = projectID;
            IsUnion = isUnion;
            IsUDFB = isUDFB;
        }

        public string DisplayName { get; private set; }

        public string Shortcut { get; private set; }

        public string LibName { get; private set; }

        public uint TypeID { get; private set; }

        public uint ID { get; private set; }

        public int NbInputs { get; private set; }

        public int NbOutputs { get; private set; }

        public bool IsInstanciable { get; private set; }

        public bool IsStruct { get; private set; }

        public bool IsUnion { get; private set; }

        public bool IsUDFB { get; private set; }

        public uint DbClient { get; private set; }

        public uint ProjectID { get; private set; }

        /// <summary>
        /// True for a block of the system registry.
        /// </summary>
        public bool IsSystem
        {
            get { return ProjectID == 0; }
        }

        public ResourceKey IconKey
        {
            get { return IsUDFB ? Themes.IconSet.UDFB : (IsStruct ? Jalvador.SharedLibrary.Themes.IconSet.Structure : Themes.IconSet.DefaultFBIcon16); }
        }

        /// <summary>
        /// The short comment of the block.
        /// </summary>
        public string Comment
        {
            get
            {
                if (_comment == null)
                    _comment = DetailedTypeInfo.GetTypeComment(DbClient, ProjectID, DisplayName) ?? string.Empty;
                return _comment;
            }
        }

        /// <summary>
        /// The block with its comments, inputs and outputs, as a tooltip shows it.
        /// </summary>
        public string DetailedInfo
        {
            get
            {
                if (_detailedInfo == null)
                {
                    DetailedTypeInfo info = DetailedTypeInfo.GetTypeDetailedInfo(DbClient, ProjectID, DisplayName);
                    _detailedInfo = info != null ? DetailedTypeInfo.FormatDetailedTypeInfo(DisplayName, info) : DisplayName;
                }
                return _detailedInfo;
            }
        }

        /// <summary>
        /// The comments and pins are read again on next use.
        /// </summary>
        public void Refresh()
        {
            _comment = null;
            _detailedInfo = null;
            NotifyPropertyChanged("Comment");
            NotifyPropertyChanged("DetailedInfo");
        }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Drags the block, and its name as text for the editors that take text.
        /// </summary>
        public void DoDragDrop(DependencyObject source)
        {
            DataObject data = new DataObject();
            data.SetData(typeof(FunctionBlockInfo), this);
            data.SetData(DataFormats.UnicodeText, DisplayName);
            DragDrop.DoDragDrop(source, data, DragDropEffects.Copy);
        }
    }
}
