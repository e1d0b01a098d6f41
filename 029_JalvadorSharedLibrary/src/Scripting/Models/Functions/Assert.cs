/*
 * Registers an Assert script function that stops the run with an exception when its first argument
 * is false.
 */
using System;

namespace Jalvador.SharedLibrary.Scripting.Models.Functions
{
    public static class Assert
    {
        public static void Register(Parsers.TermParserRegistry registry)
        {
            registry.RegisterFunctionCallHandler("Assert", Do);
        }
        public static void Unregister(Parsers.TermParserRegistry registry)
        {
            registry.UnregisterFunctionCallHandler("Assert");
        }

        private static string Do(string[] arguments, CommunicationsLibrary.ICommunicationsContext context)
        {
            // bool.Parse accepts true or false in any letter case, which is what the Equals
            // function and comparisons produce; any other text throws FormatException.
            bool result = bool.Parse(arguments[0]);
            if (!result)
            {
                // The message is the second argument with surrounding double quotes removed, since
                // quoted literals reach handlers with their quotes still on.
                throw new ApplicationException(arguments[1].Trim(new char[] { '"' }));
            }
            return string.Empty;
        }
    }
}
