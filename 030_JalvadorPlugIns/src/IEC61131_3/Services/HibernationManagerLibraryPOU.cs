/*
 * Registers the HibernationManager obtained from ServiceManager as an "App.ProjectItemHibernation"
 * component, with "IECLIB" as the second argument.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    internal class HibernationManagerLibraryPOU : AppComponentFactory
    {
        public HibernationManagerLibraryPOU()
            : base("App.ProjectItemHibernation", "IECLIB", ServiceManager.GetService<HibernationManager>())
        { }
    }
}
