/*
 * Shows text arriving on controller channel 9 in a log pane. The nested tool owns a CharBuffer
 * whose PuData is registered with the controller as the channel 9 client, and a BufferReader that
 * drains that buffer into OnDataReceived. On wake-up the reader starts before registration, and on
 * hibernate registration is removed before the reader stops, so the reader is running whenever the
 * controller holds the buffer. Each received chunk has its \x14 characters removed and is appended
 * asynchronously to __Log.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for Channel9LogWindow.xaml
    /// </summary>
    public partial class Channel9LogWindow : UserControl, IToolControl, IHelp
    {
        static readonly ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Right);
        public static ToolFactory<Channel9LogWindow> Factory { get; } = new ToolFactory<Channel9LogWindow>(_defaultPosition);

        MyTool _tool;

        public string HelpKeyword { get { return "MotionPerfect/Controller_Tools"; } }
        public ITool Tool { get => _tool; }

        public IInputElement DefaultFocusedElement { get => null; }

        public Channel9LogWindow()
        {
            _tool = new MyTool(this);
            InitializeComponent();
        }

        class MyTool : Tool<Channel9LogWindow>
        {
            CharBuffer _inBuffer;
            BufferReader _reader;
            internal MyTool(Channel9LogWindow control) : base(control, Channel9LogWindow.Factory)
            {
                _inBuffer = new CharBuffer();
                // The reader is bound to this buffer and delivers its contents to OnDataReceived
                // in chunks given as array, offset and length.
                _reader = new BufferReader(_inBuffer, OnDataReceived);
            }

            protected override void OnWakeUp()
            {
                Title = string.Format(LocalResources.StringTable.TitleChannelX, 9);
                _reader.StartReading();
                if (Controller is Controller c) c.RegisterChannelClient(9, _inBuffer.PuData);
            }

            protected override void OnHibernate()
            {
                if (Controller is Controller c) c.UnregisterChannelClient(9, _inBuffer.PuData);
                _reader.StopReading();
            }
            void OnDataReceived(char[] data, int offset, int length)
            {
                // Zero-length chunks are ignored, so no empty message is appended.
                if (length > 0)
                {
                    string s = new string(data, offset, length);
                    // Removes every \x14 character anywhere in the chunk; no newline is added, so
                    // text is appended as it arrives.
                    s = Regex.Replace(s, "\x14", "", RegexOptions.Compiled);
                    _control.__Log.AsyncAppendMessage(s);
                }
            }
        }
    }
}
