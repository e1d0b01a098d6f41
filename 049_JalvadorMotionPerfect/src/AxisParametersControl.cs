using System.Windows;
using System.Windows.Controls;

using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The axis parameters tool window, opened from the controller tree's axes entry. Only its tool
    /// and factory are known; it shows no parameters of its own.
    /// </summary>
    public class AxisParametersControl : UserControl, IToolControl
    {
        private class MyTool : Tool<AxisParametersControl>
        {
            internal MyTool(AxisParametersControl control)
                : base(control, AxisParametersControl.Factory)
            {
                Title = StringTable.TitleAxisParametersTool;
            }
        }

        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Right);

        public static ToolFactory<AxisParametersControl> Factory { get; } = new ToolFactory<AxisParametersControl>(_defaultPosition);

        private readonly MyTool _tool;

        public AxisParametersControl()
        {
            DataContext = _tool = new MyTool(this);
        }

        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }

        public string HelpKeyword
        {
            get { return @"AxisParameters"; }
        }
    }
}
