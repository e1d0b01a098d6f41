using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Read-only view of a text item as it is on the controller, opened from the program tree's
    /// "open temporary editor" command. The item's name is the tool's parameter, so each item gets
    /// its own tool reference name.
    /// </summary>
    public class TempFileViewerControl : UserControl, IToolControl, IHelp
    {
        static readonly ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.TabbedDocument);
        private static readonly ToolFactoryWithParam<TempFileViewerControl, string> _factory = new ToolFactoryWithParam<TempFileViewerControl, string>(_defaultPosition, (itemName) => new TempFileViewerControl(itemName));

        readonly MyTool _tool;
        readonly TextBox _text;

        public static ToolFactoryWithParam<TempFileViewerControl, string> Factory => _factory;

        public ITool Tool { get => _tool; }

        public IInputElement DefaultFocusedElement { get => _text; }

        public string HelpKeyword { get { return "MotionPerfect/Program_Editor"; } }

        public TempFileViewerControl(string itemName)
        {
            _text = new TextBox()
            {
                IsReadOnly = true,
                AcceptsReturn = true,
                AcceptsTab = true,
                FontFamily = new FontFamily("Consolas"),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            Content = _text;
            _tool = new MyTool(this, itemName);
        }

        class MyTool : Tool<TempFileViewerControl>
        {
            readonly string _itemName;

            internal MyTool(TempFileViewerControl control, string itemName) : base(control, _factory, _factory.CreateRefName(itemName))
            {
                _itemName = itemName;
            }

            /// <summary>
            /// Reads the item from the controller into a temporary file and shows its text; an
            /// item the controller no longer has, or a failed read, shows the error instead.
            /// </summary>
            protected override void OnWakeUp()
            {
                Title = _itemName;
                string tempFile = Path.GetTempFileName();
                try
                {
                    IProjectItemRemoteState rs = Controller?.RemoteStates.FirstOrDefault(r => r.ItemName == _itemName);
                    if (rs == null)
                        throw new ApplicationException(_itemName);
                    Controller.TransferFromController(tempFile, _itemName, rs.Type, ProgramStorage_t.internalStorage);
                    _control._text.Text = File.ReadAllText(tempFile);
                }
                catch (Exception e)
                {
                    _control._text.Text = e.Message;
                }
                finally
                {
                    File.Delete(tempFile);
                }
            }
        }
    }
}
