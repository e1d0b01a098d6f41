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
      // One slot per bank, matching the 128 rows Options lists for channels 0 to 1023.
      IOBank = new Int32[128];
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
      // Returns at once when disabled or already stopped; otherwise polls the run flag every 100
      // ms, so a stop is noticed within that interval.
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

    public sealed override void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }
}
