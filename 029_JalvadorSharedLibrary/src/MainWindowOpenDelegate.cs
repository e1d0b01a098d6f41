/*
 * Callback given a main window and whether it opened.
 */
namespace Jalvador.SharedLibrary
{
  public delegate void MainWindowOpenDelegate(IMainWindow mw, bool opened);
}
