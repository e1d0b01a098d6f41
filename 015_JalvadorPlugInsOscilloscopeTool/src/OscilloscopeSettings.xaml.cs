/*
 * Settings window whose tabs edit the capture, viewer and 3D view settings passed to the
 * constructor. Switching tabs always unloads the 3D engine first, then tab index 1 initializes the
 * viewer's scope view and index 2 builds the 3D view from that scope view's settings, so viewer
 * edits carry over. Closing the window, however it is closed, releases the capture block-range
 * exclusions and unloads both views.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public partial class OscilloscopeSettings : TWindow, IHelp
  {
    public const float MAXIMUM_LINE_THICKNESS = 100;
    public const float MAXIMUM_POINT_THICKNESS = 200;

    public OscilloscopeSettings(ScopeCaptureSettings captureSettings, ViewerSettings viewerSettings, Scope3DViewSettings view3DSettings)
    {
      InitializeComponent();
      __CaptureSettings.InitFromSettings(captureSettings);
      __ViewerSettings.InitFromSettings(viewerSettings);
      __3DViewerSettings.InitFromSettings(view3DSettings);

      // Clearing each block range's exclusion flag removes its span from the shared table-range
      // heap, so nothing stays reserved after the dialog is gone.
      Closed += delegate
      {
        __CaptureSettings.RemoveBlockRangesFromGlobalExcludeList();
        __ViewerSettings.__ScopeView.Unload();
        __3DViewerSettings.Unload();
      };

    }

    void OK_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }

    void Reset_Click(object sender, RoutedEventArgs e)
    {
      __CaptureSettings.Reset();
      __ViewerSettings.Reset();
      __3DViewerSettings.Reset();
      // When tab index 2 is showing, the 3D view is rebuilt from the viewer scope view's settings
      // after they have been reset.
      if (__TabControl.SelectedIndex == 2)
      {
        __3DViewerSettings.InitScopeView(__ViewerSettings.__ScopeView.Settings);
      }
    }

    void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // SelectionChanged bubbles up from nested selectors such as combo boxes; only changes raised
      // by the tab control itself are handled.
      if (e.OriginalSource == __TabControl)
      {
        this.__3DViewerSettings.__3DView.Unload3DEngine();
        if (__TabControl.SelectedIndex == 1)
        {
          this.__ViewerSettings.InitScopeView();
        }
        if (__TabControl.SelectedIndex == 2)
        {
          __3DViewerSettings.InitScopeView(__ViewerSettings.__ScopeView.Settings);
        }
      }
    }

    public string HelpKeyword
    {
      get
      {
        return @"MotionPerfect/Oscilloscope_Settings";
      }
    }
  }
}
