/*
 * Contract for the host application, giving access to its WPF Dispatcher for UI-thread work, the
 * current controller and main window, and shared services. It also provides hooks to merge or
 * remove resource dictionaries, request a restart with command-line arguments, and propagate
 * settings changes. Because it extends IComponentHost, components are installed and found through
 * it as well.
 */
using System.Windows.Threading;
using System.Configuration;
using System.Windows;
using Jalvador.SharedLibrary.Modules;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Scripting.Models;

namespace Jalvador.SharedLibrary
{
    public interface IApplication : IComponentHost
    {
        Dispatcher Dispatcher { get; }
        IController Controller { get; }
        IMainWindow MainWindow { get; }
        bool IsSessionEnding { get; }
        IDiagnosticEventsLogger DiagnosticEventsLogger { get; }
        void PropagateSettingsChangesCrossDomains<T>() where T : ApplicationSettingsBase;
        /// <summary>
        /// Because of params, callers can pass zero or more command-line arguments.
        /// </summary>
        void RequestRestart(params string[] commandLineParameters);
        void AddResources(ResourceDictionary resourceDictionary);
        void RemoveResources(ResourceDictionary resourceDictionary);
        FunctionalitiesManager FunctionalitiesManager { get; }
        Context ScriptingContext { get; }
        IRemoteDeviceManager RemoteDeviceManager { get; }
    }
}
