/*
 * Registers an Equals script function that compares its first two arguments as text, ignoring
 * case, and returns lowercase true or false; any further arguments are ignored.
 */
namespace Jalvador.SharedLibrary.Scripting.Models.Functions
{
    public static class Equals
    {
        public static void Register(Parsers.TermParserRegistry registry)
        {
            registry.RegisterFunctionCallHandler("Equals", Do);
        }
        public static void Unregister(Parsers.TermParserRegistry registry)
        {
            registry.UnregisterFunctionCallHandler("Equals");
        }

        private static string Do(string[] arguments, CommunicationsLibrary.ICommunicationsContext feedback)
        {
            // The comparison is on text, so "1" and "1.0" are unequal.
            if (string.Compare(arguments[0], arguments[1], true) != 0)
            {
                return "false";
            }
            return "true";
        }
    }
}
