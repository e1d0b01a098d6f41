using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary.XSD;
using MC400SimulatorLib;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// The program's Controller with the ControllerConnection that Controller.Connect opens to a controller stand-in on
    /// 127.0.0.1, and the static data it then loads. Mono cannot load what the rest of Connect goes through: the
    /// constructor builds project managers (ProjectManagerBase) and ParameterRepository holds a WPF ResourceDictionary,
    /// so the controller is made without its constructor and given its connection and static data as Connect does.
    /// </summary>
    internal static class ConnectedController
    {
        private const BindingFlags Field = BindingFlags.NonPublic | BindingFlags.Instance;

        public static Controller Create(SimulatedController standIn, out ControllerConnection connection)
        {
            var controller = (Controller)FormatterServices.GetUninitializedObject(typeof(Controller));
            connection = new ControllerConnection();
            typeof(Controller).GetField("_conn", Field).SetValue(controller, connection);
            connection.Connect(ConnectionSettingsEthernet.CreateFromParams("127.0.0.1", standIn.CommandPort.ToString(), "3240",
                string.Empty, string.Empty, string.Empty, string.Empty), new SimpleCommunicationsContext());
            return controller;
        }

        public static void SetStaticData(Controller controller, controllerStaticData_t staticData)
        {
            typeof(Controller).GetField("_staticData", Field).SetValue(controller, staticData);
        }
    }
}
