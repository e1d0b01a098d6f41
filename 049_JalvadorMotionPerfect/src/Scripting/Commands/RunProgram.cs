/*
 * Script command that looks up a program held on the controller by name and starts it, optionally
 * on a given task.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.Scripting.Commands
{
    class RunProgram : CommandBase
    {
        protected override string Execute(string[] arguments, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            var name = TrimQuotes(arguments[0]);
            // -1 is passed when there is no second argument; a second argument must parse as an
            // integer, or int.Parse throws.
            var taskid = -1;

            if (arguments.Length > 1)
            {
                taskid = int.Parse(arguments[1]);
            }
            var c = MPSingletons.Controller as Controller;
            var item = c.FindRemoteStateByName(name);

            if (item == null)
            {
                throw new ArgumentException(string.Format(StringTable.StrProgram_0_NotFound, name));
            }

            c.RunProgram(item, taskid);

            return string.Empty;
        }
    }
}
