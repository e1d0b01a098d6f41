namespace PluginLibrary
{
  using System;
  using System.Collections.Generic;
  using System.Windows.Forms;

  /// <summary>
  /// Holds the simulator's plug-ins by name. A plug-in named N is the class PluginN of this
  /// library; its menu entries go between the two plug-in separators of the simulator's menu and
  /// its hover text into the simulator's hint list.
  /// </summary>
  public class PluginManager
  {
    protected ContextMenuStrip Menu;
    protected ToolStripItem SeparatorStart;
    protected ToolStripItem SeparatorStop;
    protected List<RegisterMenu.HoverTextDelegate> HintList;
    protected Dictionary<String, Plugin> Plugins;
    protected Dictionary<String, List<ToolStripItem>> MenuItems;

    public PluginManager(ContextMenuStrip Menu, ToolStripItem SeparatorStart, ToolStripItem SeparatorStop, List<RegisterMenu.HoverTextDelegate> HintList)
    {
      this.Menu = Menu;
      this.SeparatorStart = SeparatorStart;
      this.SeparatorStop = SeparatorStop;
      this.HintList = HintList;
      Plugins = new Dictionary<String, Plugin>();
      MenuItems = new Dictionary<String, List<ToolStripItem>>();
    }

    protected ToolStripMenuItem PluginManager_CreateItem(RegisterMenu Entry)
    {
      ToolStripMenuItem Item = new ToolStripMenuItem(Entry.Text);
      if (Entry.Click != null)
      {
        Item.Click += Entry.Click;
      }
      foreach (RegisterMenu Sub in Entry.SubMenu)
      {
        Item.DropDownItems.Add(PluginManager_CreateItem(Sub));
      }
      GC.KeepAlive(this);
      return Item;
    }

    /// <summary>
    /// Returns 0 when the plug-in is registered, -1 when it is already registered or no plug-in of
    /// that name exists.
    /// </summary>
    public Int32 PluginManager_RegisterPlugin(String Name)
    {
      if (Plugins.ContainsKey(Name))
      { return -1; }
      Type PluginType = typeof(Plugin).Assembly.GetType("PluginLibrary.Plugin" + Name, false);
      if ((PluginType == null) || !typeof(Plugin).IsAssignableFrom(PluginType) || PluginType.IsAbstract)
      { return -1; }
      Plugin NewPlugin = (Plugin)Activator.CreateInstance(PluginType);
      List<ToolStripItem> Items = new List<ToolStripItem>();
      Int32 Index = Menu.Items.IndexOf(SeparatorStop);
      foreach (RegisterMenu Entry in NewPlugin.Plugin_Menu)
      {
        ToolStripMenuItem Item = PluginManager_CreateItem(Entry);
        Menu.Items.Insert(Index, Item);
        Index++;
        Items.Add(Item);
        HintList.Add(Entry.HoverText);
      }
      SeparatorStop.Visible = true;
      Plugins.Add(Name, NewPlugin);
      MenuItems.Add(Name, Items);
      NewPlugin.Plugin_Start();
      GC.KeepAlive(this);
      return 0;
    }

    /// <summary>
    /// Stops the plug-in's thread, takes its menu entries and hover text away and disposes it.
    /// Returns -1 when no plug-in of that name is registered.
    /// </summary>
    public Int32 PluginManager_UnregisterPlugin(String Name)
    {
      Plugin OldPlugin;
      if (!Plugins.TryGetValue(Name, out OldPlugin))
      { return -1; }
      OldPlugin.Plugin_Stop();
      foreach (ToolStripItem Item in MenuItems[Name])
      {
        Menu.Items.Remove(Item);
        Item.Dispose();
      }
      foreach (RegisterMenu Entry in OldPlugin.Plugin_Menu)
      {
        HintList.Remove(Entry.HoverText);
      }
      Plugins.Remove(Name);
      MenuItems.Remove(Name);
      SeparatorStop.Visible = (0 != Plugins.Count);
      OldPlugin.Plugin_Cleanup();
      OldPlugin.Plugin_Destroy();
      OldPlugin.Dispose();
      GC.KeepAlive(this);
      return 0;
    }
  }
}
