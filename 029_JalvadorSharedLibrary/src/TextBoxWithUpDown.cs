/*
 * Extends a text box with up and down buttons, which are inserted into its template next to the
 * content host, and declares routed commands to increase, decrease and reset a value, plus tooltip
 * and layout properties. When an up or down button is clicked, the button's screen position and
 * the cursor position are recorded. On later layout updates or size changes, if the cursor has not
 * moved but the button has, the cursor is moved by the same offset so it stays over the button.
 * The layout handler is attached in the constructor, re-attached on load and removed on unload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
  public class TextBoxWithUpDown : TextBox
  {
    private static readonly Type _myType = typeof(TextBoxWithUpDown);

    /// <summary>
    /// Routed commands registered with this type as owner.
    /// </summary>
    public static readonly RoutedCommand Cmd_IncreaseValue = new RoutedCommand("Cmd_IncreaseValue", _myType);
    public static readonly RoutedCommand Cmd_DecreaseValue = new RoutedCommand("Cmd_DecreaseValue", _myType);
    public static readonly RoutedCommand Cmd_ResetValue = new RoutedCommand("Cmd_ResetValue", _myType);

    /// <summary>
    /// The properties below are registered without metadata, so they default to false or null.
    /// </summary>
    public static readonly DependencyProperty EnableUpDownWhenReadOnlyProperty = DependencyProperty.Register("EnableUpDownWhenReadOnly", typeof(bool), _myType);
    public bool EnableUpDownWhenReadOnly
    {
      get { return (bool)GetValue(EnableUpDownWhenReadOnlyProperty); }
      set { SetValue(EnableUpDownWhenReadOnlyProperty, value); }
    }

    public static readonly DependencyProperty UpToolTipProperty = DependencyProperty.Register("UpToolTip", typeof(object), _myType);
    public object UpToolTip
    {
      get { return GetValue(UpToolTipProperty); }
      set { SetValue(UpToolTipProperty, value); }
    }

    public static readonly DependencyProperty DownToolTipProperty = DependencyProperty.Register("DownToolTip", typeof(object), _myType);
    public object DownToolTip
    {
      get { return GetValue(DownToolTipProperty); }
      set { SetValue(DownToolTipProperty, value); }
    }

    public static readonly DependencyProperty UpDownBeforeTextProperty = DependencyProperty.Register("UpDownBeforeText", typeof(bool), _myType);
    public bool UpDownBeforeText
    {
      get { return (bool)GetValue(UpDownBeforeTextProperty); }
      set { SetValue(UpDownBeforeTextProperty, value); }
    }

    public static readonly DependencyProperty ShowResetProperty = DependencyProperty.Register("ShowReset", typeof(bool), _myType);
    public bool ShowReset
    {
      get { return (bool)GetValue(ShowResetProperty); }
      set { SetValue(ShowResetProperty, value); }
    }

    public static readonly DependencyProperty ResetToolTipProperty = DependencyProperty.Register("ResetToolTip", typeof(object), _myType);
    public object ResetToolTip
    {
      get { return GetValue(ResetToolTipProperty); }
      set { SetValue(ResetToolTipProperty, value); }
    }

    /// <summary>
    /// The up or down button clicked last. It is cleared when that button or this control unloads,
    /// which stops cursor tracking.
    /// </summary>
    private ButtonBase _clickedBtn;

    /// <summary>
    /// Both fields start at short.MinValue and are overwritten on the first click, before
    /// _clickedBtn becomes non-null and allows any comparison.
    /// </summary>
    private Windows.Native.POINT _mouseClick = new Windows.Native.POINT() { X = short.MinValue, Y = short.MinValue };
    private Point _clickTopLeft = new Point(short.MinValue, short.MinValue);

    private bool _stickyMouse = true;

    public TextBoxWithUpDown()
    {
      this.LayoutUpdated += TextBoxWithUpDown_LayoutUpdated;
      // Removing the handler before adding it keeps a single subscription, even though the
      // constructor already added one and loads can repeat after unloads.
      this.Loaded += (o, e) =>
      {
        this.LayoutUpdated -= TextBoxWithUpDown_LayoutUpdated;
        this.LayoutUpdated += TextBoxWithUpDown_LayoutUpdated;
      };
      this.Unloaded += (o, e) =>
      {
        _clickedBtn = null;
        this.LayoutUpdated -= TextBoxWithUpDown_LayoutUpdated;
      };
    }

    void TextBoxWithUpDown_LayoutUpdated(object sender, EventArgs e)
    {
      MoveTheMouseRealtiveToTheButton();
    }

    /// <summary>
    /// Every template change inserts the up/down fragment from the resource into PART_ContentHost
    /// again.
    /// </summary>
    protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
    {
      base.OnTemplateChanged(oldTemplate, newTemplate);
      TemplateInserter.InsertTemplateFromResource(this, "PART_ContentHost", @"/JalvadorSharedLibrary;component/Resources/TextBoxWithUpDownCTI.xml");
    }


    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // A template without these parts yields null, which AttachButtonEvents ignores.
      var upButton = (ButtonBase)Template.FindName("PART_UpButton", this);
      AttachButtonEvents(upButton);
      
      var downButton = (ButtonBase)Template.FindName("PART_DownButton", this);
      AttachButtonEvents(downButton);
    }

    private void AttachButtonEvents(ButtonBase button)
    {
      if (button != null)
      {
        // Removing before adding prevents duplicate handlers when the template is applied more
        // than once.
        button.Click -= Button_Click;
        button.Click += Button_Click;
        button.Unloaded -= Button_Unloaded;
        button.Unloaded += Button_Unloaded;
      }
    }

    private void Button_Unloaded(object sender, RoutedEventArgs e)
    {
      var button = sender as ButtonBase;
      if (button != null)
      {
        button.Click -= Button_Click;
        button.Unloaded -= Button_Unloaded;
        // Forgets the tracked button if it is the one being unloaded.
        if ((object)button == (object)_clickedBtn)
        {
          _clickedBtn = null;
        }
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      _clickedBtn = sender as ButtonBase;
      if(_clickedBtn != null)
      {
        // Records the button's top-left corner and the cursor position, both in screen
        // coordinates, at the moment of the click.
        _clickTopLeft = _clickedBtn.PointToScreen(new Point(0, 0));
        Windows.Native.User32.GetCursorPos(ref _mouseClick);
      }
    }

    public bool StickyMouseButton
    {
      get { return _stickyMouse; }
      set { _stickyMouse = value; }
    }

    /// <summary>
    /// Example: the click is at cursor (500,300) with the button at (480,290), and a relayout moves
    /// the button to (480,310). The cursor still equals the recorded (500,300), so the difference
    /// is (0,20) and the cursor moves to (500,320). If the user has moved the mouse, nothing
    /// happens.
    /// </summary>
    private void MoveTheMouseRealtiveToTheButton()
    {
      if (_stickyMouse)
      {
        if(_clickedBtn != null && _clickedBtn.IsVisible)
        {
          Windows.Native.POINT currentMousePos = default(Windows.Native.POINT);
          Windows.Native.User32.GetCursorPos(ref currentMousePos);

          if(currentMousePos.X == _mouseClick.X && currentMousePos.Y == _mouseClick.Y)
          {
            Point currentButtonTopLeft = _clickedBtn.PointToScreen(new Point(0, 0));
            // The cast truncates fractional pixel differences toward zero.
            int xDiff = (int)(currentButtonTopLeft.X - _clickTopLeft.X);
            int yDiff = (int)(currentButtonTopLeft.Y - _clickTopLeft.Y);
            if(xDiff != 0 || yDiff != 0)
            {
              currentMousePos.X += xDiff;
              currentMousePos.Y += yDiff;
              // The recorded positions advance only when the cursor move succeeds. On failure the
              // old baseline stays for the next attempt.
              if(Windows.Native.User32.SetCursorPos(currentMousePos.X, currentMousePos.Y))
              { 
                _mouseClick = currentMousePos;
                _clickTopLeft = currentButtonTopLeft;
              }
            }
          }
        }
      }
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);
      MoveTheMouseRealtiveToTheButton();
    }
  }
}
