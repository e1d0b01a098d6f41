using System.Linq;
using System.Xml.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// What is kept of an editor of the IEC plug-in while it is closed (between sessions, or
    /// hibernated by the main window): the project (task or library) and the program, file, recipe
    /// or spy list it shows, for an SFC step or transition also the level and the item. Awaking it
    /// opens the editor again; OpenItemWindow opens the editor of an item or an SFC child at once.
    /// </summary>
    public class ItemViewHibernation : IHibernatedContent
    {
        // the key its manager is installed under (HibernationManagerTaskPOU): the main window finds the manager by the root's name
        private const string s_keyRoot = "IEC";
        private const string s_keyProject = "Project";
        private const string s_keyItem = "Item";
        private const string s_keyLevel = "Level";
        private const string s_keyChild = "Child";

        private IDocumentControl _opened;
        private SFCChildContext _childContext;

        public ItemViewHibernation()
        {
        }

        public ItemViewHibernation(XElement element)
        {
            FromXml(element);
        }

        public ItemViewHibernation(ItemViewControl control)
        {
            IECObject model = control?.View?.Model;
            if (model != null)
            {
                ProjectName = model.Container.DisplayName;
                ItemName = model.ItemName;
            }
            _childContext = control?.SFCChildContext;
            if (_childContext != null)
            {
                Level = _childContext.Level;
                ChildID = _childContext.ItemID;
            }
        }

        public ItemViewHibernation(IItemBase item)
        {
            IECObject model = item as IECObject;
            if (model != null)
            {
                ProjectName = model.Container.DisplayName;
                ItemName = model.ItemName;
            }
        }

        public string ProjectName { get; private set; }

        public string ItemName { get; private set; }

        public IECObjectPOU_SFC.Level2Item Level { get; private set; } = IECObjectPOU_SFC.Level2Item.L2I_INVALID;

        public uint ChildID { get; private set; }

        /// <summary>
        /// True when the project and the item are known (the editor can be opened again).
        /// </summary>
        public bool IsComplete
        {
            get { return !string.IsNullOrEmpty(ProjectName) && !string.IsNullOrEmpty(ItemName); }
        }

        /// <summary>
        /// Opens the editor of an item (an IECObject) or of an SFC step or transition (an
        /// SFCChildContext) in the main window.
        /// </summary>
        public void OpenItemWindow(object target)
        {
            _childContext = target as SFCChildContext;
            IECObject model = _childContext != null ? _childContext.Parent?.Model : target as IECObject;
            if (model == null)
                return;
            ProjectName = model.Container.DisplayName;
            ItemName = model.ItemName;
            if (_childContext != null)
            {
                Level = _childContext.Level;
                ChildID = _childContext.ItemID;
            }
            _opened = model.MainWindow?.OpenDocumentContent(this, true);
        }

        /// <summary>
        /// The editor host the last OpenItemWindow or AwakeIn opened; null when none.
        /// </summary>
        public ItemViewControl ItemViewControl()
        {
            return _opened as ItemViewControl;
        }

        #region IHibernatedContent

        public void FromXml(XElement node)
        {
            if (node == null)
                return;
            ProjectName = (string)node.Attribute(s_keyProject);
            ItemName = (string)node.Attribute(s_keyItem);
            int level;
            if (int.TryParse((string)node.Attribute(s_keyLevel), out level))
                Level = (IECObjectPOU_SFC.Level2Item)level;
            uint child;
            if (uint.TryParse((string)node.Attribute(s_keyChild), out child))
                ChildID = child;
        }

        public XElement ToXml()
        {
            if (!IsComplete)
                return null;
            XElement element = new XElement(s_keyRoot, new XAttribute(s_keyProject, ProjectName), new XAttribute(s_keyItem, ItemName));
            if (Level != IECObjectPOU_SFC.Level2Item.L2I_INVALID)
            {
                element.Add(new XAttribute(s_keyLevel, (int)Level));
                element.Add(new XAttribute(s_keyChild, ChildID));
            }
            return element;
        }

        /// <summary>
        /// Opens the editor in the container given; an editor already open for the item is
        /// activated instead and the container is closed.
        /// </summary>
        public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
        {
            IMainWindow mainWindow = MPSingletons.MainWindow;
            IECContainer project = mainWindow?.Project?.FindItemByName<IECContainer>(ProjectName);
            if (project == null)
            {
                container.Close();
                return null;
            }
            if (!project.IsContentLoaded)
                project.LoadContent();
            IECObject model = (IECObject)project.FindProgram(ItemName) ?? (IECObject)project.FindSpyList(ItemName) ?? project.FindRecipe(ItemName);
            if (model == null && project.GlobalDefines != null && project.GlobalDefines.ItemName == ItemName)
                model = project.GlobalDefines;
            if (model == null && project.GlobalBindings != null && project.GlobalBindings.ItemName == ItemName)
                model = project.GlobalBindings;
            if (model == null)
            {
                container.Close();
                return null;
            }

            if (Level == IECObjectPOU_SFC.Level2Item.L2I_INVALID)
            {
                IDocumentContainer open = project.OpenEditors.FirstOrDefault(d => d != container && d.DataContext == model && (d.Content as ItemViewControl)?.SFCChildContext == null);
                if (open != null)
                {
                    if (activate)
                        open.Activate();
                    container.Close();
                    _opened = open.Content as IDocumentControl;
                    return null;
                }
                _opened = new ItemViewControl(model, container);
                return _opened;
            }

            SFCChildContext context = _childContext;
            if (context == null)
            {
                K5EditSFC parent = project.OpenEditors.Select(d => (d.Content as ItemViewControl)?.View).OfType<K5EditSFC>().FirstOrDefault(v => v.Model == model);
                if (parent == null)
                {
                    container.Close();
                    return null;
                }
                context = new SFCChildContext { Parent = parent, Level = Level, ItemID = ChildID, LangType = parent.GetItemLanguage(ChildID, Level) };
            }
            _opened = new ItemViewControl(context, container);
            return _opened;
        }

        public bool Match(IHibernatedContent obj, out bool completeMatch)
        {
            ItemViewHibernation other = obj as ItemViewHibernation;
            completeMatch = other != null && other.ProjectName == ProjectName && other.ItemName == ItemName && other.Level == Level && other.ChildID == ChildID;
            return other != null && other.ProjectName == ProjectName && other.ItemName == ItemName;
        }

        #endregion
    }
}
