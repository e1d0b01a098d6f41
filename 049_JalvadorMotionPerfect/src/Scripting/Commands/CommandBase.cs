using System;
using System.Security;
using Jalvador.SharedLibrary.Scripting.Models;
using Jalvador.SharedLibrary.Scripting.Models.Parsers;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect.Scripting.Commands
{
    /// <summary>
    /// Scripting commands; each receives its raw argument strings and returns text as the call's
    /// result.
    /// </summary>
    internal abstract class CommandBase
    {
        protected abstract string Execute(string[] arguments, ICommunicationsContext context);

        public static void Unregister<T>(TermParserRegistry registry) where T : CommandBase
        {
            registry.UnregisterFunctionCallHandler("T");
        }

        protected static string TrimQuotes(string value)
        {
            // Strips straight and typographic double quotes and single quotes from both ends only.
            return value.Trim('“', '”', '"', '\'');
        }
    }
}
