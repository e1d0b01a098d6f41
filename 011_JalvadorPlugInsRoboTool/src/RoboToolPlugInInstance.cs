/*
 * Holds the robot tool plug-in singleton and the controller capability checks. Each check reads
 * the current controller's token table or feature list on every call. The nested plug-in instance
 * hands its theme and factories to PlugInBase. Between OnInitialize and OnDispose, it listens for
 * controller connection changes, attaching a robot data service proxy and converting robot
 * programs when a sync begins. RoboToolFactory adds the robot tool menu item and two toolbar
 * buttons whenever the main window reports it has opened.
 */
using System.Windows;
using Jalvador.PlugIns.RoboTool.Themes;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    internal static class RoboToolPlugIn
    {
        /// <summary>
        /// Created once when the class initializes; Instance always returns this object.
        /// </summary>
        private static PlugInBase _instance = new RoboToolPlugInInstance();
        public static PlugInBase Instance { get { return _instance; } }

        public static bool IsRoboticFunctionalitySupportedByController()
        {
            var c = MPSingletons.Controller;
            // Requires both the KINEMATIC_GROUP token and the RoboticFunctionality feature; if
            // either is missing, the result is false.
            return c.TokenTable.HasToken("KINEMATIC_GROUP") && ControllerExtensions.SupportsFeature(c, "RoboticFunctionality");
        }

        public static bool IsToolOrientationSupportedByToolCalibration()
        {
            return ControllerExtensions.SupportsFeature(MPSingletons.Controller, "ToolOrientation_Support");
        }

        /// <summary>
        /// Gets whether or not Robotic Programming (.RPROG) files are supported.
        /// </summary>
        public static bool IsRobotProgramSupported { get { return ControllerExtensions.SupportsFeature(MPSingletons.Controller, "Robot_Programs"); } }

        /// <summary>
        /// Gets whether or not collisions have been enabled.
        /// </summary>
        public static bool IsCollisionSupported { get { return ControllerExtensions.SupportsFeature(MPSingletons.Controller, "ToolAndObjectCollision_Support"); } }

        /// <summary>
        /// The point dialog's teach button reads this to decide whether joint teaching is offered.
        /// </summary>
        public static bool IsGTAJSupported { get { return MPSingletons.Controller.TokenTable.HasToken("GTAJMAP"); } }

        private class RoboToolPlugInInstance : PlugInBase
        {
            public RoboToolPlugInInstance()
                : base(new[] { Theme.Instance }, RoboToolMainControl.Factory,
                        JogRobotToolControl.Factory,
                        ROBOT_DEFINITIONS_ProjectItemFactory.Instance
                      )
            {
            }

            protected override void OnInitialize()
            {
                base.OnInitialize();

                // The handler is subscribed only if a controller exists at initialization.
                // OnDispose makes the same null check before unsubscribing.
                if (MPSingletons.Controller != null)
                    MPSingletons.Controller.ConnectionStateChanged += OnControllerConnectionStateChanged;
            }

            protected override void OnDispose()
            {
                if (MPSingletons.Controller != null)
                    MPSingletons.Controller.ConnectionStateChanged -= OnControllerConnectionStateChanged;
                base.OnDispose();
            }

            private void OnControllerConnectionStateChanged(object sender, ConnectionStateChangeArgs e)
            {
                // On each transition to Connected, a RobotDataServiceProxy is attached under
                // IRobotService unless something is already attached there, so reconnects keep the
                // existing object.
                if (e.NewState == ConnectionState.Connected)
                {
                    var controller = MPSingletons.Controller;
                    if (controller.GetAttachedObject("IRobotService") == null)
                        controller.SetAttachedObject("IRobotService", new RobotDataServiceProxy(controller));
                }

                // Runs only on entry into ConnSync, not on repeated ConnSync notifications.
                if (e.NewState == ConnectionState.ConnSync && e.OldState != ConnectionState.ConnSync)
                {
                    // We just went busy. We could just have downloaded a new system or opened a new project. Either way, let's attempt to convert others.
                    RoboDataProvider.ConvertRobotPrograms();
                }
            }
        }
    }

    /// <summary>
    /// Installs the robot tool menu and toolbar items into the main window.
    /// </summary>
    internal class RoboToolFactory : FactoryBase
    {
        private static RoboToolFactory _instance = new RoboToolFactory();
        public static RoboToolFactory Instance { get { return _instance; } }
        private RoboToolFactory() { }

        protected override void OnRegister()
        {
            // The app calls the delegate when a main window opens. OnUnregister removes it using
            // the same key and the same owner.
            MPSingletons.App.InstallComponent("App.MainWindowOpen", this, new MainWindowOpenDelegate(InstallUIForMainWindow));
        }

        protected override void OnUnregister()
        {
            MPSingletons.App.UninstallComponent("App.MainWindowOpen", this);
        }

        private void InstallUIForMainWindow(IMainWindow mw, bool opened)
        {
            if (opened)
            {
                // Each item is fetched by key from the calling thread's resource dictionary
                // instance and installed under this factory.
                mw.InstallComponent("MainWindow.Menu.Tools", this, RoboToolResourceDictionary.Instance["miRoboTool"]);
                mw.InstallComponent("MainWindow.ToolBar", this, RoboToolResourceDictionary.Instance["btnRoboTool"]);
                mw.InstallComponent("MainWindow.ToolBar", this, RoboToolResourceDictionary.Instance["btnRoboDefinitions"]);
            }
        }
    }
}
