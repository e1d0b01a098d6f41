/*
 * Relays controller and main-window notifications to this class's own internal events. OnRegister
 * attaches to the controller's ConnectionStateChanged and ProgramBreakpoint events and installs
 * OnMainWindowOpened as the "App.MainWindowOpen" component. When a window opens, its DesktopLoaded
 * event is attached and MainWindowOpen is raised with the window as sender. Each forwarder passes
 * sender and arguments through unchanged and does nothing while it has no subscribers.
 * OnUnregister detaches the same handlers and uninstalls the component.
 */
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    internal class ApplicationEventsSink : FactoryBase
    {
        public delegate void ControllerAsyncMessageHandler(IController sender, string message);

        internal event OnConnectionStateChange ControllerStateChanged;
        internal event EventHandler DesktopLoaded;
        internal event EventHandler MainWindowOpen;
        internal event ProgramBreakpointHandler ProgramBreakpointRequest;

        /// <summary>
        /// A null window is ignored. When opened is true, DesktopLoaded forwarding is attached and
        /// then MainWindowOpen is raised. When it is false, forwarding is only detached, so closing
        /// a window raises nothing.
        /// </summary>
        private void OnMainWindowOpened(IMainWindow mainWindow, bool opened)
        {
            if (mainWindow != null)
            {
                if(opened)
                {
                    mainWindow.DesktopLoaded += OnMainWindowDesktopLoaded;
                    if(MainWindowOpen != null)
                        MainWindowOpen(mainWindow, EventArgs.Empty);
                }
                else
                {
                    mainWindow.DesktopLoaded -= OnMainWindowDesktopLoaded;
                }
            }
        }

        private void OnMainWindowDesktopLoaded(object sender, EventArgs e)
        {
            if (DesktopLoaded != null)
                DesktopLoaded(sender, e);
        }

        private void OnControllerConnectionStateChanged(object sender, ConnectionStateChangeArgs e)
        {
            if (ControllerStateChanged != null)
                ControllerStateChanged(sender, e);
        }

        protected override void OnRegister()
        {
            MPSingletons.Controller.ConnectionStateChanged += OnControllerConnectionStateChanged;
            MPSingletons.Controller.ProgramBreakpoint += OnProgramBreakpointRequest;
            MPSingletons.App.InstallComponent(
                "App.MainWindowOpen",
                this,
                new MainWindowOpenDelegate(OnMainWindowOpened));
        }

        private void OnProgramBreakpointRequest(ProgramEventArgs args)
        {
            if (ProgramBreakpointRequest != null)
                ProgramBreakpointRequest(args);
        }

        /// <summary>
        /// The component is uninstalled first. Controller and MainWindow are each detached only
        /// when still non-null, so teardown never dereferences a singleton that is already gone.
        /// </summary>
        protected override void OnUnregister()
        {
            MPSingletons.App.UninstallComponent("App.MainWindowOpen", this);
            if (MPSingletons.Controller != null)
            {
                MPSingletons.Controller.ConnectionStateChanged -= OnControllerConnectionStateChanged;
                MPSingletons.Controller.ProgramBreakpoint -= OnProgramBreakpointRequest;
            }
            if (MPSingletons.MainWindow != null)
            {
                MPSingletons.MainWindow.DesktopLoaded -= OnMainWindowDesktopLoaded;
            }
        }
    }
}
