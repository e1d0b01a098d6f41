/*
 * Script command that picks simulator or Ethernet connection settings from the first argument,
 * then asks the main window, if one exists, to move to the connection state named by the second
 * argument.
 */
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Scripting.Commands
{
    class Connect: CommandBase
    {
        protected override string Execute(string[] arguments, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            var controller = MPSingletons.Controller as Controller;
            var address = arguments[0];
            // Enum.Parse is case-sensitive here and throws on a name that is not a ConnectionState
            // member, before any settings change.
            var type = (ConnectionState)Enum.Parse(typeof(ConnectionState), arguments[1]);
            // SIMULATOR matches in any letter case; every other value is used as the Ethernet
            // address.
            if (string.Equals(address, "SIMULATOR", StringComparison.OrdinalIgnoreCase))
            {
                controller.ConnectionSettings = ConnectionSettingsSimulator.CreateFromParams("127.0.0.1", 23.ToString(), 3240.ToString(),  string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
            }
            else
            {
                controller.ConnectionSettings = ConnectionSettingsEthernet.CreateFromParams(address, 23.ToString(), 3240.ToString(), string.Empty, string.Empty, string.Empty, string.Empty);
            }

            var mw = MPSingletons.MainWindow;
            if (mw != null)
            {
                mw.SetConnectionState(type);
            }
            return string.Empty;
        }
    }
}
