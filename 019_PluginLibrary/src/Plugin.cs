namespace PluginLibrary
{
  using System;
  using System.Collections.Generic;
  using System.Threading;

  /// <summary>
  /// Base of a simulator plug-in: the menu entries it registers and a worker thread that runs
  /// Plugin_ThreadFunc while Plugin_ThreadRun is not 0.
  /// </summary>
  public abstract class Plugin : IDisposable
  {
    protected volatile Int32 Plugin_ThreadRun;

    protected Thread Plugin_Thread;

    public List<RegisterMenu> Plugin_Menu;

    protected Plugin()
    {
      Plugin_ThreadRun = 0;
      Plugin_Thread = null;
      Plugin_Menu = new List<RegisterMenu>();
    }

    protected void Plugin_RegisterMenu(RegisterMenu Menu)
    {
      Plugin_Menu.Add(Menu);
      GC.KeepAlive(this);
    }

    public void Plugin_Start()
    {
      if (Plugin_Thread == null)
      {
        Plugin_ThreadRun = 1;
        Plugin_Thread = new Thread(new ThreadStart(Plugin_ThreadFunc));
        Plugin_Thread.IsBackground = true;
        Plugin_Thread.Start();
      }
      GC.KeepAlive(this);
    }

    public void Plugin_Stop()
    {
      Plugin_ThreadRun = 0;
      if (Plugin_Thread != null)
      {
        Plugin_Thread.Join();
        Plugin_Thread = null;
      }
      GC.KeepAlive(this);
    }

    public abstract Int32 Plugin_Destroy();

    public abstract Int32 Plugin_Cleanup();

    protected abstract void Plugin_ThreadFunc();

    public abstract void Dispose();
  }
}
