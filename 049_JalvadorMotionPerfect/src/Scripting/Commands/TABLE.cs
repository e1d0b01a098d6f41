/*
 * Script command for controller table access. One argument reads the entry at that index, and two
 * or more write the second argument to it. A failure from the command queue becomes an
 * ApplicationException carrying the context's error or cancel reason, and no arguments at all
 * raise an ArgumentException.
 */
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Scripting.Commands
{
    class TABLE : CommandBase
    {
        protected override string Execute(string[] arguments, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            var controller = MPSingletons.Controller as Controller;

            if (arguments.Length == 1)
            {
                // One slot holds the single value requested; a nullable with no value turns into
                // an empty string when returned.
                var result = new double?[1];
                if (Jalvador.CommunicationsLibrary.TABLE.ExecuteGet(
                    controller.CommandQueue,
                    new Jalvador.CommunicationsLibrary.TABLE.RangeGet_t(int.Parse(arguments[0]), 1, 1, -1),
                    result,
                    context))
                {
                    return result[0].ToString();
                }
                else
                {
                    throw new ApplicationException(context.ErrorStringOrCancelReason());
                }
            }
            else if (arguments.Length > 1)
            {
                var index = int.Parse(arguments[0]);
                // The value is sent as the script's text without parsing, and arguments past the
                // second are ignored; the same text is returned.
                if (Jalvador.CommunicationsLibrary.TABLE.ExecuteSet(
                    controller.CommandQueue,
                    new Jalvador.CommunicationsLibrary.TABLE.RangeSet_t(index, new string[] { arguments[1] }),
                    context))
                {
                    return arguments[1];
                }
                else
                {
                    throw new ApplicationException(context.ErrorStringOrCancelReason());
                }
            }

            throw new ArgumentException("Expected at least one argument for TABLE() access.");
        }
    }
}
