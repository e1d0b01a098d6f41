/*
 * A plugin that registers a "Plugin IO" menu, holds an enable flag and one packed flag value per
 * I/O bank, and runs a worker thread that idles while enabled. Options_Click copies this state
 * into an Options dialog and copies it back only on OK. Each bank value uses bits 0x01 virtual,
 * 0x02 input follows output, 0x04 input and 0x08 output.
 */
namespace PluginLibrary
{
  using System;

  public class PluginIO : Plugin, IDisposable
  {
    protected Boolean Enable;

    protected Int32[] IOBank;

    public PluginIO()
    {
      Enable = false;
      // 128 matches the dialog's rows, one per eight-address bank from 0-7 to 1016-1023 (1024 / 8
      // = 128).
      IOBank = new Int32[128];
      RegisterMenu Menu = new RegisterMenu("Plugin IO", null, HoverText);
      Menu.SubMenu.Add(new RegisterMenu("Options...", Options_Click, null));
      Menu.SubMenu.Add(new RegisterMenu("Digital I/O...", DigitalIO_Click, null));
      Menu.SubMenu.Add(new RegisterMenu("Analogue I/O...", AnalogueIO_Click, null));
      Plugin_RegisterMenu(Menu);
    }

    private void DisposeManaged()
    {
    }

    public override Int32 Plugin_Destroy()
    { return -1; }

    public override Int32 Plugin_Cleanup()
    { return -1; }

    protected override void Plugin_ThreadFunc()
    {
      // When disabled the thread returns at once; otherwise it wakes every 100 ms until
      // Plugin_ThreadRun becomes zero.
      if (Enable && ((0 != Plugin_ThreadRun)))
      do
      {
        System.Threading.Thread.Sleep(100);
      }
      while (Plugin_ThreadRun != 0);
      GC.KeepAlive(this);
    }

    protected String HoverText()
    {
      String Result;
      Result = string.Format("Plugin IO\n-> Enable={0}\n", Enable);
      GC.KeepAlive(this);
      return Result;
    }

    protected void Options_Click(Object sender, EventArgs args)
    {
      // The form shows the current settings and they are taken back only on OK.
      Options Form = new Options();
      Form.Enable.Checked = Enable;
      // A zero value clears all four check boxes the dialog set true, while 0x0D sets virtual,
      // input and output only.
      for (Int32 index = 0; index < IOBank.Length; index++) Form[index] = IOBank[index];
      if (Form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        Enable = Form.Enable.Checked;
        for (Int32 index = 0; index < IOBank.Length; index++) IOBank[index] = Form[index];
        // The thread is started again so that it runs with the new Enable.
        if (0 != Plugin_ThreadRun) { Plugin_Stop(); Plugin_Start(); }
      }
      Form.Dispose();
      GC.KeepAlive(this);
    }

    protected void DigitalIO_Click(Object sender, EventArgs args)
    {
      Mimic Form = new Mimic();
      Form.Show();
      GC.KeepAlive(this);
    }

    protected void AnalogueIO_Click(Object sender, EventArgs args)
    {
      Mimic Form = new Mimic();
      Form.Show();
      GC.KeepAlive(this);
    }

    protected virtual void Dispose(Boolean disposing)
    {
      if (disposing) DisposeManaged();
    }

    /// <summary>
    /// Sealed, so subclasses extend cleanup through Dispose(Boolean) instead.
    /// </summary>
    public sealed override void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }
}
