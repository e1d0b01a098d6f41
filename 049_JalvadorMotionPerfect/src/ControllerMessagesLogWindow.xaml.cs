/*
 * Shows the controller's general messages in a log pane. The nested tool sets its title once at
 * construction. On wake-up and on hibernate it first calls the base method, then subscribes or
 * unsubscribes OnControllerMessage for the controller's message event. Each message's text is
 * appended to __Log on its own line.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ControllerMessagesLogWindow.xaml
    /// </summary>
    public partial class ControllerMessagesLogWindow : UserControl, IToolControl, IHelp
    {
        static readonly ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Right);
        private static readonly ToolFactory<ControllerMessagesLogWindow> _factory = new ToolFactory<ControllerMessagesLogWindow>(_defaultPosition);
        /// <summary>
        /// Factory for creating instances of ControllerMessagesLogWindow
        /// </summary>
        public static ToolFactory<ControllerMessagesLogWindow> Factory => _factory;

        MyTool _tool;

        public ITool Tool { get => _tool; }
        public IInputElement DefaultFocusedElement { get => null; }
        public string HelpKeyword { get { return "MotionPerfect/Controller_Tools"; } }

        public ControllerMessagesLogWindow()
        {
            _tool = new MyTool(this);
            InitializeComponent();
        }

        class MyTool : Tool<ControllerMessagesLogWindow>
        {
            internal MyTool(ControllerMessagesLogWindow control) : base(control, _factory)
            {
                // The title is fixed here at construction, unlike the channel windows, which set
                // it on each wake-up.
                Title = LocalResources.StringTable.TitleControllerMessages;
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                Controller.Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.message, _control.OnControllerMessage);
            }

            protected override void OnHibernate()
            {
                base.OnHibernate();
                // Removes the same event type and handler method that OnWakeUp added.
                Controller.Events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.message, _control.OnControllerMessage);
            }
        }
        void OnControllerMessage(object sender, JalvadorEventArgs e)
        {
            // A newline follows each message so that successive messages do not run together in
            // the log.
            __Log.AsyncAppendMessage(e.eventString + "\n");
        }
    }
}
