/*
 * Shows the jog control in a modal child window used to teach robot positions. RunTeach builds the
 * window over the owner's window, and the two OK buttons call the teach handler with false or
 * true. The handler reads the jogged position through GetData. While open, the window holds a
 * jog-model init reference and, after loading, may offer and then enable the 3D visualization
 * tool; both are released when it closes.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Windows.Automation;
using System.Windows.Threading;
using Pelrorix.Windows.Controls;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using CoordSpace = Jalvador.PlugIns.RoboTool.RoboData.CoordSpace;

namespace Jalvador.PlugIns.RoboTool;

public partial class JogRobotWindow : TWindow, IHelp
{
    /// <summary>
    /// The first button's caption defaults to the shared localized OK string; the second button's
    /// content and background have no default.
    /// </summary>
    public static readonly DependencyProperty OkBtnContentProperty = DependencyProperty.Register("OkBtnContent", typeof(object), typeof(JogRobotWindow), new PropertyMetadata(Jalvador.SharedLibrary.Properties.Localizable.StrOK));

    public static readonly DependencyProperty OkBtn2ContentProperty = DependencyProperty.Register("OkBtn2Content", typeof(object), typeof(JogRobotWindow));

    public static readonly DependencyProperty OkBtn2BackgroundProperty = DependencyProperty.Register("OkBtn2Background", typeof(Brush), typeof(JogRobotWindow));

    private Action<JogRobotWindow, bool> _onTeach;

    private RoboDataService _data;

    private JogRobotControl.JogModel.InitHelper.Reference _jogInitHelperReference;

    private IDisposable _3DViewEnableHelper;

    public string HelpKeyword => "MotionPerfect/Robot_Tool";

    public object OkBtnContent
    {
        get
        {
            return GetValue(OkBtnContentProperty);
        }
        set
        {
            SetValue(OkBtnContentProperty, value);
        }
    }

    public object OkBtn2Content
    {
        get
        {
            return GetValue(OkBtn2ContentProperty);
        }
        set
        {
            SetValue(OkBtn2ContentProperty, value);
        }
    }

    public Brush OkBtn2Background
    {
        get
        {
            return (Brush)GetValue(OkBtn2BackgroundProperty);
        }
        set
        {
            SetValue(OkBtn2BackgroundProperty, value);
        }
    }

    /// <summary>
    /// data is required, and DataContext and _data share the same instance. Button properties are
    /// set before InitializeComponent so the XAML sees them when it loads.
    /// </summary>
    protected JogRobotWindow(RoboDataService data, Window owner, Action<JogRobotWindow, bool> onTeach, object okBtnContent, object okBtn2Content, Brush okBtn2Background)
    {
        if (data == null)
        {
            throw new ArgumentNullException("data");
        }
        base.DataContext = (_data = data);
        base.Owner = owner;
        _onTeach = onTeach;
        OkBtnContent = okBtnContent;
        OkBtn2Content = okBtn2Content;
        OkBtn2Background = okBtn2Background;
        InitializeComponent();
        __buttonArea.Content = __jogRobot.CreateButtonAreaContent();
        _jogInitHelperReference = new JogRobotControl.JogModel.InitHelper.Reference();
        // Closing releases the init reference and any 3D enable handle obtained after loading.
        base.Closed += delegate
        {
            _jogInitHelperReference.Dispose();
            _jogInitHelperReference = null;
            if (_3DViewEnableHelper != null)
            {
                _3DViewEnableHelper.Dispose();
                _3DViewEnableHelper = null;
            }
        };
        base.Loaded += delegate
        {
            // Queued at Input priority instead of running inside Loaded, so the prompt waits until
            // the dispatcher has handled higher-priority work.
            base.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)delegate
            {
                // Nothing happens unless a 3D visualization tool window is found.
                IToolControl toolControl = MPSingletons.MainWindow.FindToolWindow("tool_Visualization3DToolControl");
                if (toolControl != null)
                {
                    Jalvador.PlugIns.RoboTool.Properties.Settings @default = Jalvador.PlugIns.RoboTool.Properties.Settings.Default;
                    // The prompt appears only while Show3DToolMessage is set, and the dialog
                    // preselects OK when Enable3DTool was already on. Ticking the box stops future
                    // prompts. The settings are saved and then propagated across domains.
                    if (@default.Show3DToolMessage)
                    {
                        MessageWithCheckBox messageWithCheckBox = new MessageWithCheckBox(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrWouldYouLikeToEnable3DVisualizer___);
                        messageWithCheckBox.IsChecked = false;
                        TaskDialogResult taskDialogResult = MPMessageBox.Show(MPMessageBox.Outlook.Info, this, Jalvador.PlugIns.RoboTool.Properties.Localizable.StrEnable3DVisualizerTool, messageWithCheckBox, TaskDialogButton.OKCancel, (!@default.Enable3DTool) ? TaskDialogResult.Cancel : TaskDialogResult.OK);
                        @default.Enable3DTool = taskDialogResult == TaskDialogResult.OK;
                        @default.Show3DToolMessage = !messageWithCheckBox.IsChecked;
                        @default.Save();
                        MPSingletons.App.PropagateSettingsChangesCrossDomains<Properties.Settings>();
                    }
                    if (@default.Enable3DTool)
                    {
                        // Kept only if the action result is IDisposable; otherwise the field stays
                        // null and nothing is released on close.
                        _3DViewEnableHelper = (toolControl.Tool.ExecuteAction("EnableAfterModal") as IDisposable);
                    }
                }
            });
        };
    }

    /// <summary>
    /// The owner element is converted to its window for Owner, while the element itself anchors the
    /// dialog at windowLocation, which defaults to left-center.
    /// </summary>
    public static void RunTeach(RoboDataService data, FrameworkElement owner, Action<JogRobotWindow, bool> onTeach, object okBtnContent, object okBtn2Content = null, Brush okBtn2Background = null, WindowLocation windowLocation = WindowLocation.LeftCenter)
    {
        JogRobotWindow childWin = new JogRobotWindow(data, Window.GetWindow(owner), onTeach, okBtnContent, okBtn2Content, okBtn2Background);
        MPSingletons.MainWindow.ShowChildDialog(owner, childWin, true, windowLocation);
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        // The handler receives this window so it can call GetData; false marks the first button
        // and OK2 passes true.
        _onTeach?.Invoke(this, false);
    }

    private void OK2_Click(object sender, RoutedEventArgs e)
    {
        _onTeach?.Invoke(this, true);
    }

    internal bool GetData(RoboData.RobotTarget pt, CoordSpace space)
    {
        // Returns false when the service or its jog model is missing; otherwise it passes pt and
        // space to the model's GetPos and returns that result.
        if (_data == null || _data.JogModel == null)
        {
            return false;
        }
        return _data.JogModel.GetPos(pt, space);
    }
}
