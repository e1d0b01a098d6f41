/*
 * Shows traffic on one controller channel, chosen when the window is built through the
 * parameterized factory. The nested tool maps the channel number to a monitor event type through
 * s_map. It adds ChannelMonitor as that event's handler on wake-up and removes it on hibernate,
 * using the same event type and method. Each event is written to __Log with an arrow giving its
 * direction.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

using static Jalvador.SharedLibrary.LogViewerTextBox;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ChannelSnifferWindow.xaml
    /// </summary>
    public partial class ChannelSnifferWindow : UserControl, IToolControl, IHelp
    {
        static readonly ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Bottom);
        /// <summary>
        /// The factory is given a constructor delegate, so each tool it creates is a new
        /// ChannelSnifferWindow for the requested channel.
        /// </summary>
        private static readonly ToolFactoryWithParam<ChannelSnifferWindow, int> _factory = new ToolFactoryWithParam<ChannelSnifferWindow, int>(_defaultPosition, (ch) => new ChannelSnifferWindow(ch));

        MyTool _tool;
        public const string s_kwChannel = "Channel";
        public static ToolFactoryWithParam<ChannelSnifferWindow, int> Factory => _factory;

        public ITool Tool { get => _tool; }

        public IInputElement DefaultFocusedElement { get => null; }

        public ChannelSnifferWindow(int iChannel)
        {
            _tool = new MyTool(this, iChannel);
            InitializeComponent();
        }
        void ChannelMonitor(object sender, JalvadorEventArgs e)
        {
            // ◄ marks ControllerToPc events; every other direction gets ►. No newline is added
            // here.
            __Log.AsyncAppendMessage((e.eventDirection == ChannelDirection_t.ControllerToPc ? "◄" : "►") + e.eventString);
        }

        public string HelpKeyword { get { return "MotionPerfect/Terminal"; } }

        class MyTool : Tool<ChannelSnifferWindow>
        {
            readonly int _iChannel;

            /// <summary>
            /// The reference name is built from the channel, so instances for different channels
            /// get different names.
            /// </summary>
            internal MyTool(ChannelSnifferWindow control, int iChannel) : base(control, _factory, _factory.CreateRefName(iChannel))
            {
                _iChannel = iChannel;
            }
            public int Channel { get => _iChannel; }

            /// <summary>
            /// Indexed directly by channel number: 0 and 5 to 9 map to their monitor events, and 1
            /// to 4 map to Invalid. For example, channel 7 gives s_map[7], which is
            /// monitorChannel7. A channel below 0 or above 9 throws IndexOutOfRangeException from
            /// ChannelToEvent at wake-up.
            /// </summary>
            static readonly JalvadorEventArgs.JalvadorEventType_t[] s_map = { JalvadorEventArgs.JalvadorEventType_t.monitorChannel0, JalvadorEventArgs.JalvadorEventType_t.Invalid, JalvadorEventArgs.JalvadorEventType_t.Invalid, JalvadorEventArgs.JalvadorEventType_t.Invalid, JalvadorEventArgs.JalvadorEventType_t.Invalid, JalvadorEventArgs.JalvadorEventType_t.monitorChannel5, JalvadorEventArgs.JalvadorEventType_t.monitorChannel6, JalvadorEventArgs.JalvadorEventType_t.monitorChannel7, JalvadorEventArgs.JalvadorEventType_t.monitorChannel8, JalvadorEventArgs.JalvadorEventType_t.monitorChannel9 };
            JalvadorEventArgs.JalvadorEventType_t ChannelToEvent(int channel)
            {
                return s_map[channel];
            }

            protected override void OnWakeUp()
            {
                Title = string.Format(LocalResources.StringTable.TitleChannelSnifferX, _iChannel);
                Controller.Events.AddEventHandler(ChannelToEvent(_iChannel), _control.ChannelMonitor);
            }
            protected override void OnHibernate()
            {
                // Uses the same event type and handler method as OnWakeUp so that it undoes that
                // registration.
                Controller.Events.RemoveEventHandler(ChannelToEvent(_iChannel), _control.ChannelMonitor);
            }
            void UpdateToolTitle()
            {
                // Builds the same title text that OnWakeUp sets.
                Title = string.Format(LocalResources.StringTable.TitleChannelSnifferX, _iChannel);
            }
        }
    }
}
