/*
 * Registers the HibernationManager from ServiceManager as an "App.ProjectItemHibernation"
 * component with "IEC" as the second argument, where the library variant passes "IECLIB".
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    internal class HibernationManagerTaskPOU : AppComponentFactory
    {
        public HibernationManagerTaskPOU()
            : base("App.ProjectItemHibernation", "IEC", ServiceManager.GetService<HibernationManager>())
        { }
    }
}
