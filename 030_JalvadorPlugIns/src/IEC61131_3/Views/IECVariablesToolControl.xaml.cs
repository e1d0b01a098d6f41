/*
 * Tool window that shows the variables editor for the IEC container of the active document. The
 * nested MyTool ties the control to the tool framework: while awake it follows
 * ActiveDocumentChanged and re-reads the context. It also saves and restores the editor's column
 * settings and the last container name in the tool's XML. SetContextFromActiveEditor finds the
 * container from a live editor view or, for a hibernated document, by project name, and SetContext
 * applies it unless it is protected. The INavigator methods let callers select global or task
 * variables, a group or a variable. The template selector for the editor's tree cells follows.
 */
#region Using Directives

using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
#endregion //Using Directives

namespace Jalvador.PlugIns.IEC61131_3.Views
{
	/// <summary>
	/// Interaction logic for IECVariablesToolControl.xaml
	/// </summary>
    public partial class IECVariablesToolControl : UserControl, IToolControl, IHelp, INavigator<string>
	{
        #region MyTool

        class MyTool
            : Tool<IECVariablesToolControl>
        {
            const string s_keyContext = "Context";
            const string s_keyName = "Name";

            internal MyTool(IECVariablesToolControl control)
                : base(control, _factory)
            {
            }

            protected override void OnHibernate()
            {
                // Unsubscribed while hibernated; OnWakeUp subscribes again and resyncs, since the
                // active document may have changed in the meantime.
                MainWindow.ActiveDocumentChanged -= _control.ActiveDocumentChangedHandler;
                base.OnHibernate();
            }

            protected override void OnWakeUp()
            {
                MainWindow.ActiveDocumentChanged += _control.ActiveDocumentChangedHandler;
                _control.SetContextFromActiveEditor();
                base.OnWakeUp();
            }

            protected override void Dispose()
            {
                _control.__Editor.Dispose();
                base.Dispose();
            }

            public string LastContextName { get; set; }

            /// <summary>
            /// Saves of user settings get only the base content. Other saves add the column layout
            /// and a Context element holding LastContextName, and report true.
            /// </summary>
            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                var result = base.ToXml(xeContent, userSettings);
                if (!userSettings)
                {
                    _control.__Editor.StoreColumnProps(xeContent);
                    if (!string.IsNullOrEmpty(LastContextName))
                        xeContent.Add(new XElement(s_keyContext,
                            new XAttribute(s_keyName, LastContextName)));
                    result = true;
                }
                return result;
            }
            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);
                if (!userSettings)
                {
                    _control.__Editor.RestoreColumnProps(xeToolContent);
                    var xeContext = xeToolContent.Element(s_keyContext);
                    if (xeContext != null)
                    {
                        // The saved container is reopened only if the name is not empty, the
                        // editor has no project yet and an open project exists, so a restore never
                        // replaces a context already chosen.
                        var n = xeContext.GetAttributeValueOrDefault<string>(s_keyName, string.Empty);
                        if (!string.IsNullOrEmpty(n) && _control.__Editor.Project == null && MainWindow.Project != null && MainWindow.Project.IsProject)
                            _control.SetContext(MainWindow.Project.FindItemByName<IECContainer>(n));
                    }
                }
            }
        }

        /// <summary>
        /// Declared before _factory so it is already set when the static factory is constructed,
        /// because static initializers run in textual order.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(true, DockHint.Bottom, SizeToContent.Manual) { fwidth = 200d, fheight = 500d };
        private static ToolFactory<IECVariablesToolControl> _factory = new ToolFactory<IECVariablesToolControl>(_defaultPosition, default(KnownFunctionalities));

        public static ToolFactory Factory { get { return _factory; } }
        
        private MyTool _tool;
        public ITool Tool { get { return _tool; } }

        #endregion //MyTool

		public IECVariablesToolControl()
		{
            // The tool is created before InitializeComponent; its title and the editor's Tool link
            // are set afterwards, once the XAML content exists.
            _tool = new MyTool(this);

			// Insert code required on object creation below this point.
			this.InitializeComponent();

			// Insert code required after the components are initialized below this point.
            Tool.Title = Jalvador.PlugIns.IEC61131_3.Properties.Localizable.TitleVariables;
            __Editor.Tool = Tool;
		}		

        public void IECCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetContextFromActiveEditor();
        }

        public void ActiveDocumentChangedHandler(object sender, EventArgs e)
        {
            SetContextFromActiveEditor();
        }

        internal void Select(IECObjectGroup gr)
        {
            if (gr != null)
                __Editor.SelectedGroups = new System.Collections.Generic.List<IECObjectGroup> { gr };
        }

        internal void Select(IECObjectVariable v)
        {
            if (__Editor != null && v != null)
                __Editor.SelectedVariables = new System.Collections.Generic.List<IECObjectVariable> { v };
        }

        internal void SetContext(IECContainer context)
        {
            // A protected container is treated like no container. No container leaves the editor's
            // current project and LastContextName untouched rather than clearing them.
            if (context != null && context.IsProtected)
                context = null;

            if (context != null)
            {
                __Editor.Project = context;
                _tool.LastContextName = context.DisplayName;
            }
        }

        internal void SetContextFromActiveEditor()
        {
            IMainWindow mainWnd = Tool.MainWindow;
            IECContainer context = null;
            IDocumentContainer documentContainer = mainWnd?.ActiveDocument;

            if (documentContainer != null)
            {
                IECObject model = null;
                // A live view gives the container through its model. A hibernated document has no
                // view, so its container is looked up by the stored project name.
                if (documentContainer.Content is ItemViewControl)
                {
                    if ((documentContainer.Content as ItemViewControl).View != null)
                        model = (documentContainer.Content as ItemViewControl).View.Model;
                    if (model != null)
                        context = model.Container;
                }
                else if (documentContainer.HibernatedContent is ItemViewHibernation)
                {
                    ItemViewHibernation pouHibernation = documentContainer.HibernatedContent as ItemViewHibernation;
                    context = mainWnd.Project.FindItemByName<IECContainer>(pouHibernation.ProjectName);
                }
            }

            SetContext(context);
        }

        #region Implementation of INavigator

        public bool IsTarget(object container, string target)
        {
            // Doesn't matter
            return true;
        }
        
        public bool NavigateTo(string target)
        {
            try
            {
                // An empty target selects global variables, and the task variables' display name
                // selects those. Any other name returns false, as does any exception, e.g. a
                // NullReferenceException when the editor has no project.
                if (string.IsNullOrEmpty(target))
                    Select(__Editor.Project.GlobalVariables);
                else if (target == __Editor.Project.TaskVariables.DisplayName)
                    Select(__Editor.Project.TaskVariables);
                else 
                    return false;
                return true;
            }
            catch
            {
                return false;
            }

        }

        public bool NavigateTo(string target, object parameter)
        {
            // The target string is ignored; a group parameter is tried before a variable, and any
            // other parameter returns false.
            var group = parameter as IECObjectGroup;
            if (group != null)
            {
                Select(group);
                return true;
            }

            var variable = parameter as IECObjectVariable;
            if (variable != null)
            {
                Select(variable);
                return true;
            }

            return false;
        }
        #endregion
        #region IToolControl implementation

        /// <summary>
        /// Returns default focused element for displayable control when target is active
        /// </summary>
        public IInputElement DefaultFocusedElement { get { return __Editor.__tree; } }

        #endregion //IToolControl

        #region IHelp
        public string HelpKeyword
        {
            get { return "IEC/Variable_Editor"; }
        }
        #endregion //IHelp
    }
}

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class VariableEditorCellTemplateSelector
        : DataTemplateSelector
    {
        public DataTemplate GroupTemplate { get; set; }
        public DataTemplate VariableTemplate { get; set; }
        public DataTemplate VariableSubElementTemplate { get; set; }
        public DataTemplate StructMemberTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is IECObjectGroup)
                return GroupTemplate;

            if (item is IECObjectVariable)
                return VariableTemplate;

            VariableTreeNode node = item as VariableTreeNode;
            if (node != null)
            {
                // Structure members fall back to VariableSubElementTemplate when no
                // StructMemberTemplate is set; items of any other type get null.
                if (node.IsStructureMember)
                    return StructMemberTemplate ?? VariableSubElementTemplate;

                return VariableSubElementTemplate;
            }

            return null;
        }
    }
}
