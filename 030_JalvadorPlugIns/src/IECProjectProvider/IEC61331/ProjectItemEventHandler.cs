/*
 * Delegate for project item events, passing the sending item and its arguments.
 */
namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    public delegate void ProjectItemEventHandler(IECItem sender, ProjectItemEventArgs args);
}
