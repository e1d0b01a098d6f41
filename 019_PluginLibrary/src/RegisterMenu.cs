namespace PluginLibrary
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// One entry a plug-in adds to the simulator's menu: its text, what a click does, the line it
  /// adds to the simulator's hover text, and the entries below it.
  /// </summary>
  public class RegisterMenu
  {
    public delegate String HoverTextDelegate();

    public String Text;
    public EventHandler Click;
    public HoverTextDelegate HoverText;
    public List<RegisterMenu> SubMenu;

    public RegisterMenu(String Text, EventHandler Click, HoverTextDelegate HoverText)
    {
      this.Text = Text;
      this.Click = Click;
      this.HoverText = HoverText;
      SubMenu = new List<RegisterMenu>();
    }
  }
}
