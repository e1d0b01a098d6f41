/*
 * Shows, in a docked tool window, the toolbox content supplied by the active document's content,
 * and keeps it current as documents change. While awake, the tool listens for the main window's
 * active-document changes. Each change, and each content change in the tracked document, schedules
 * SetCurrentContext on the dispatcher. That method re-targets the subscriptions: it follows the
 * current document's ContentChanged and, when the content supplies toolbox content, its property
 * changes, so a new ToolBoxContent value replaces what is shown. Hibernating removes the main
 * window subscription and releases all context.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary.ToolBox;

using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// This UserControl can be used as an IToolControl in a MotionPerfect toolWindow
    /// </summary>
    public partial class ToolBoxControl : UserControl, IToolControl, IHelp
    {
        private const string MenuWindowToolboxKey = "MainWindow.Menu.Window.Toolbox";
        private const string MenuItemResourceKey = "miToolbox";

        private MyTool _tool;
        private IDocumentContainer _activeDocument;
        private INotifyPropertyChanged _npp;

        /// <summary>
        /// Docked on the right at 200 by 500, and declared before Factory because static
        /// initializers run in textual order.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(true, DockHint.Right, SizeToContent.Manual) { fwidth = 200, fheight = 500 };

        public static ToolBoxToolFactory Factory { get; } = new ToolBoxToolFactory(_defaultPosition);

        private static ResourceDictionary MyResources
        {
            get { return ToolBoxResourceDictionary.Instance; }
        }

        #region ITooLControl
        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            // Focus goes to the shown toolbox content when it is an input element, and otherwise
            // nothing.
            get { return Content as IInputElement; }
        }

        public string HelpKeyword
        {
            get { return @"MotionPerfect/Tools"; }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
        }
        #endregion ITooLControl

        private static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            // Adds the Toolbox entry to the Window menu, built from the resource dictionary entry.
            Factory.AddUICreator("MainWindow.Menu.Window", MenuWindowToolboxKey,
                () => MyResources[MenuItemResourceKey], fConfiguration, settings);
        }

        /// <summary>
        /// Initializes a new instance of ToolBoxControl
        /// </summary>
        public ToolBoxControl()
        {
            _tool = new MyTool(this);
            InitializeComponent();
            Tool.Title = StringTable.TitleToolbox;
        }

        public class ToolBoxToolFactory : ToolFactory<ToolBoxControl>
        {
            public ToolBoxToolFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition)
            {
                RegisterFunctionality(CreateToolName(), StringTable.TitleToolbox,
                    StringTable.TitleToolbox, null, FunctionalityPath.Window);
            }

            protected override void OnApplyConfiguration(string key)
            {
                // The menu entry is installed only when settings exist for the key.
                Tuple<IFunctionalityConfiguration, FunctionalityItemBase> functionalitySettings = GetFunctionalitySettings(key);
                if (functionalitySettings != null)
                    InstallUIComponents(functionalitySettings.Item1, functionalitySettings.Item2);
            }

            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                FunctionalityItem description = new FunctionalityItem();
                description.AddUIComponent(MenuWindowToolboxKey,
                    null, MyResources[MenuItemResourceKey] as MenuItem, "MainWindow.Menu.Window");
                return description;
            }
        }

        private class MyTool : Tool<ToolBoxControl>
        {
            internal MyTool(ToolBoxControl control) : base(control, ToolBoxControl.Factory) { }

            protected override void OnHibernate()
            {
                // Unsubscribes first so no further document changes arrive, then clears the
                // content and subscriptions on the UI thread.
                MainWindow.ActiveDocumentChanged -= _control.ActiveDocumentChangedHandler;
                _control.ExecuteInUIContext(() => _control.ReleaseContext());
                base.OnHibernate();
            }

            protected override void OnWakeUp()
            {
                // Removing before adding keeps a repeated wake-up from subscribing twice; the
                // direct call then shows the content of whichever document is already active.
                MainWindow.ActiveDocumentChanged -= _control.ActiveDocumentChangedHandler;
                MainWindow.ActiveDocumentChanged += _control.ActiveDocumentChangedHandler;
                _control.ActiveDocumentChangedHandler(this, EventArgs.Empty);
                base.OnWakeUp();
            }
        }

        #region Event handling
        //---------------------------------------------------------
        public void ActiveDocumentChangedHandler(object sender, EventArgs e)
        {
            // The refresh is deferred through the dispatcher so it runs on this control's UI
            // thread after the change has been raised.
            Dispatcher.BeginInvoke(new Action(() => SetCurrentContext()));
        }
        #endregion Event handling

        #region Private utility methods
        //---------------------------------------------------------
        internal void ReleaseContext()
        {
            // Drops both subscriptions so neither the document nor its content keeps calling this
            // control, then empties the shown content.
            if (_activeDocument != null)
            {
                _activeDocument.ContentChanged -= OnActiveDocContentChanged;
                _activeDocument = null;
            }

            if (_npp != null)
            {
                _npp.PropertyChanged -= OnContextPropertyChanged;
                _npp = null;
            }

            Content = null;
        }

        //---------------------------------------------------------
        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a ToolBoxContent change from a provider swaps the content; other property
            // changes are ignored.
            if (e.PropertyName == @"ToolBoxContent" && sender is IToolBoxContentProvider)
            {
                Content = (sender as IToolBoxContentProvider).ToolBoxContent;
            }
        }

        //---------------------------------------------------------
        internal void SetCurrentContext()
        {
            // The property subscription is rebuilt on every refresh because the document's content
            // may have changed even when the document has not.
            if (_npp != null)
            {
                _npp.PropertyChanged -= OnContextPropertyChanged;
                _npp = null;
            }
            
            UIElement content = null;
            IDocumentContainer document = Tool.MainWindow?.ActiveDocument;
            if (document != null)
            {
                // ContentChanged is subscribed once per document: the old document's handler is
                // removed when the active document switches, and a repeat call for the same
                // document adds nothing.
                if (document != _activeDocument)
                {
                    if (_activeDocument != null)
                    {
                        _activeDocument.ContentChanged -= OnActiveDocContentChanged;
                    }

                    document.ContentChanged += OnActiveDocContentChanged;
                    _activeDocument = document;

                }

                // Content that is not a provider, or no active document at all, leaves content
                // null, so the window is cleared.
                if (document.Content is IToolBoxContentProvider)
                {
                    content = (document.Content as IToolBoxContentProvider).ToolBoxContent;
                    _npp = document.Content as INotifyPropertyChanged;
                    if (_npp != null)
                    {
                        _npp.PropertyChanged += OnContextPropertyChanged;
                    }
                }
            }
			
            Content = content;
        }
        #endregion Private utility methods

        #region Event handlers
        private void OnActiveDocContentChanged(object sender, EventArgs e)
        {
            // A content change reruns the whole refresh through the same deferred path as a
            // document switch.
            ActiveDocumentChangedHandler(this, EventArgs.Empty);
        }
        #endregion Event handlers
    }
}
