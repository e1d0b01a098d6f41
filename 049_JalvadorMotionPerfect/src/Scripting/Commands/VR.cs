/*
 * Script command that reads or writes one controller VR value by index through the command queue,
 * with the value parsed and returned as a double.
 */
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Scripting.Commands
{
    class VR : CommandBase
    {
        protected override string Execute(string[] arguments, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            var controller = MPSingletons.Controller as Controller;

            if (arguments.Length == 1)
            {
                var result = 0.0;
                if (Jalvador.CommunicationsLibrary.VR.ExecuteGet(
                    controller.CommandQueue,
                    int.Parse(arguments[0]),
                    out result,
                    context))
                {
                    // The double is formatted with the current culture, so the text returned to
                    // the script can use a comma as its decimal separator.
                    return result.ToString();
                }
                else
                {
                    throw new ApplicationException(context.ErrorStringOrCancelReason());
                }
            }
            if (arguments.Length > 1)
            {
                var index = int.Parse(arguments[0]);
                // Parsed before anything is sent, so bad text throws a FormatException and nothing
                // is written; the returned text is re-formatted, e.g. 1.50 comes back as 1.5.
                var value = double.Parse(arguments[1]);

                if (Jalvador.CommunicationsLibrary.VR.ExecuteSet(
                    controller.CommandQueue,
                    index,
                    value,
                    context))
                {
                    return value.ToString();
                }
                else
                {
                    throw new ApplicationException(context.ErrorStringOrCancelReason());
                }
            }
            throw new ArgumentException("Expected at least one argument for VR() access.");

        }
    }
}
