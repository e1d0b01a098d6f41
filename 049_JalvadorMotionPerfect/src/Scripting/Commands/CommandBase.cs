/*
 * Base for script commands: each subclass supplies Execute. Register binds a new instance's
 * Execute into a parser registry under the subclass's type name, and Unregister removes that name.
 */
using System;
using System.Security;
using Jalvador.SharedLibrary.Scripting.Models;
using Jalvador.SharedLibrary.Scripting.Models.Parsers;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect.Scripting.Commands
{
    internal abstract class CommandBase
    {
        protected abstract string Execute(string[] arguments, ICommunicationsContext context);

        /// <summary>
        /// Scripts call the command by its class name, e.g. VR(1).
        /// </summary>
        public static void Register<T>(TermParserRegistry registry) where T : CommandBase, new()
        {
            // A single instance is created here, and its Execute delegate serves every later call
            // of that name.
            registry.RegisterFunctionCallHandler(typeof(T).Name, new T().Execute);
        }

        public static void Unregister<T>(TermParserRegistry registry) where T : CommandBase
        {
            registry.UnregisterFunctionCallHandler(typeof(T).Name);
        }

        protected static string TrimQuotes(string value)
        {
            // Strips any run of straight or curly double quotes and single quotes from both ends,
            // so they need not be matched pairs: "abc' becomes abc.
            return value.Trim('“', '”', '"', '\'');
        }
    }
}
