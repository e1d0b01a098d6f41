/*
 * Registers a Diff script function that subtracts two numbers given as text.
 */
using System;
using System.Linq;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Scripting.Models.Functions
{
    public static class Diff
    {
        public static void Register(Parsers.TermParserRegistry registry)
        {
            registry.RegisterFunctionCallHandler("Diff", Do);
        }
        public static void Unregister(Parsers.TermParserRegistry registry)
        {
            registry.UnregisterFunctionCallHandler("Diff");
        }

        public static string Do(string[] arguments, CommunicationsLibrary.ICommunicationsContext feedback)
        {
            // Exactly two arguments are required, and any other count throws with the count in the
            // message.
            if (arguments.Length != 2)
            {
                throw new ArgumentException(string.Format(Localizable.StrExpectedTwoArguments_0_ArgumentsProvided,
                    arguments.Count()));
            }
            // The result is the first argument minus the second, so Diff(5, 3) gives "2". Parsing
            // and formatting use the current culture, and non-numeric text throws FormatException.
            double right = double.Parse(arguments[0]);
            double left = double.Parse(arguments[1]);
            return (right - left).ToString();
        }
    }
}
