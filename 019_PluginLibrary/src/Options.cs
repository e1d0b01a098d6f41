/*
 * Releases the form's designer component container only when disposing from code, and runs the
 * base Form disposal in a finally block so it happens even if that release throws.
 */
namespace PluginLibrary
{
  using System;
  using System.Windows.Forms;
  partial class Options : Form
  {
    private void DisposeComponents()
    {
      System.ComponentModel.Container container = components;
      if (container != null)
      {
        container.Dispose();
      }
      GC.KeepAlive(this);
    }

    protected override void Dispose(Boolean disposing)
    {
      if (disposing)
      {
        try { DisposeComponents(); }
        finally { base.Dispose(true); }
      }
      else
      {
        base.Dispose(false);
      }
    }
  }
}
