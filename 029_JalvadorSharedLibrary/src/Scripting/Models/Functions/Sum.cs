/*
 * Registers a Sum script function that adds numeric arguments and concatenates anything else.
 */
namespace Jalvador.SharedLibrary.Scripting.Models.Functions
{
    public static class Sum
    {
        public static void Register(Parsers.TermParserRegistry registry)
        {
            registry.RegisterFunctionCallHandler("Sum", Do);
        }
        public static void Unregister(Parsers.TermParserRegistry registry)
        {
            registry.UnregisterFunctionCallHandler("Sum");
        }

        private static string Do(string[] arguments, CommunicationsLibrary.ICommunicationsContext feedback)
        {
            string result = string.Empty; // concatenation if not understood
            // A number is added to the running result only once that result parses as a number,
            // and since the result starts empty, the first number is appended as text. Sum(1, 2)
            // goes "1" then "3". Sum(a, 1) with a undefined gives "a1", because "a" never parses.
            // Sum(1, a, 2) gives "1a2".
            foreach (string argument in arguments)
            {
                double d = 0;
                if (double.TryParse(argument, out d))
                {
                    double r = 0;
                    if (double.TryParse(result, out r))
                    {
                        r = r + d;
                        result = r.ToString();
                    }
                    else
                    {
                        result += argument;
                    }
                }
                else
                {
                    result += argument;
                }
            }
            return result;
        }
    }
}
