/*
 * Script command that copies a named program from the controller to a destination. It checks the
 * argument count, looks the program up in the controller's remote state, then runs the transfer on
 * the UI context.
 */
using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.Scripting.Commands
{
    class Download :CommandBase
    {
        protected override string Execute(string[] arguments, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            var mw = MPSingletons.MainWindow;

            if (arguments.Length < 2)
            {
                throw new ArgumentException("Download : Expected two arguments!");
            }

            var dst = TrimQuotes(arguments[0]);
            
            var name = TrimQuotes(arguments[1]);
            var c = MPSingletons.Controller as Controller;
            // The lookup runs before the UI context is involved, so a missing name fails the
            // script with a formatted not-found error and no transfer starts.
            var item = c.FindRemoteStateByName(name);
            if (item == null)
            {
                throw new ArgumentException(string.Format(StringTable.StrProgram_0_NotFound, name));
            }

            CancelableOperation.ExecuteInUIContext(oc =>
            {
                mw.Controller.TransferFromController(dst, name, item.Type, item.Storage);
            }, 0);

            return string.Empty;
        }
    }
}
