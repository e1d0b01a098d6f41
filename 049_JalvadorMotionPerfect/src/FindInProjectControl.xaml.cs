/*
 * Shows find-in-project results in a tool window built by a static factory. While the tool is
 * awake it listens for documents opening in the main window. Each opening is queued on the
 * window's dispatcher at background priority and then offered to every stored result through
 * AttemptTarget.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect
{
    public partial class FindInProjectControl : UserControl, IToolControl
    {
        #region toolstaff
        public static double MinimumWidth = 300;
        public class FindInProjectToolFactory : ToolFactory<FindInProjectControl>
        {
            public FindInProjectToolFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition, default(Jalvador.SharedLibrary.Functionalities.KnownFunctionalities))
            {

            }
        }
        /// <summary>
        /// Static initializers run in text order, so this must stay above Factory, whose
        /// initializer reads it.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Width) { fheight = 150 };
        public static FindInProjectToolFactory Factory { get; } = new FindInProjectToolFactory(_defaultPosition);

        private MyTool _tool;
        public FindInProjectControl()
        {
            _tool = new MyTool(this);
            InitializeComponent();
            // Makes XAML bindings resolve against this control's own properties.
            DataContext = this;
        }

        public ITool Tool
        {
            get { return _tool; }
        }

        class MyTool : Tool<FindInProjectControl>
        {
            public MyTool(FindInProjectControl control) : base(control, FindInProjectControl.Factory)
            {
                Title = LocalResources.StringTable.SearchResultsWindow;
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                // Removing first keeps a repeated wake-up from subscribing twice; removing a
                // handler that is not attached does nothing.
                MainWindow.DocumentContentOpened -= _control.MainWindow_OnDocumentOpened;
                MainWindow.DocumentContentOpened += _control.MainWindow_OnDocumentOpened;
            }

            protected override void OnHibernate()
            {
                base.OnHibernate();
                MainWindow.DocumentContentOpened -= _control.MainWindow_OnDocumentOpened;
            }
        }
        #endregion toolstuaff

        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }

        public string HelpKeyword
        {
            get { return @"MotionPerfect"; }
        }

        private List<IFindReplaceResult> _searchResults;
        public void SetSearchResults(List<IFindReplaceResult> results)
        {
            _searchResults = results;
            // With __list null the results are stored but not displayed. Once __list is set, a
            // null argument throws, since the List constructor rejects null.
            if (__list != null)
            {
                List<object> list = new List<object>(_searchResults);
                // The displayed list holds each result followed by the results list itself as one
                // extra item, so two results give three entries.
                list.Add(_searchResults);
                __list.ItemsSource = list;
            }
        }

        internal void MainWindow_OnDocumentOpened(IMainWindow mw, IDocumentControl dc)
        {
            // Background priority lets pending higher-priority dispatcher work, such as layout,
            // finish before results try to target the new document.
            mw.Window.Dispatcher.BeginInvoke(new System.Action<IDocumentControl>(NewEditorOpened), System.Windows.Threading.DispatcherPriority.Background, dc);
        }

        private void NewEditorOpened(IDocumentControl dc)
        {
            // Stays null until the first SetSearchResults call, so documents opened before any
            // search are ignored.
            if (_searchResults != null)
            {
                foreach (IFindReplaceResult result in _searchResults)
                {
                    result.AttemptTarget(dc);
                }
            }
        }
    }
}
