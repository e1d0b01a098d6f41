namespace PluginLibrary
{
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// The window a plug-in opens to show its I/O.
  /// </summary>
  public class Mimic : Form
  {
    public Mimic()
    {
      this.Name = "Mimic";
      this.Text = "Mimic";
      this.ClientSize = new System.Drawing.Size(284, 262);
      GC.KeepAlive(this);
    }
  }
}
