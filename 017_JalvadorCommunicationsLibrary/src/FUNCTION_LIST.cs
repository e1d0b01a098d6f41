/*
 * Queries the controller's function list with FUNCTION_LIST commands and turns each reply line
 * into a FunctionInfo record. The Execute overloads differ only in the command text: either no
 * arguments, or a library name with a start and end index, where the index-only form passes an
 * empty name. Each reply is split into lines and matched against one pattern, and lines that don't
 * match or fail to parse are dropped. A separate query returns a parameter's type as the raw reply
 * text.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

namespace Jalvador.CommunicationsLibrary
{
    public class FUNCTION_LIST : Command
    {

        /// <summary>
        /// Holds one parsed entry; its values are set only by the constructor.
        /// </summary>
        public class FunctionInfo
        {
            #region Constructor
            public FunctionInfo(string libraryName, int line, string name, string returnType, string arguments)
            {
                LibraryName = libraryName;
                Line = line;
                Name = name;
                ReturnType = returnType;
                Arguments = arguments;
            }
            #endregion //Constructor

            #region Properties
            public string LibraryName { get; private set; }
            public int Line { get; private set; }
            public string Name { get; private set; }
            public string ReturnType { get; private set; }
            public string Arguments { get; private set; }
            #endregion //Properties
        }

        #region Constants
        private const string NO_RETURN_TYPE = "NONE";
        #endregion //Constants

        #region Static Methods
        public static bool Execute(CommandQueue commandQueue, out IEnumerable<FunctionInfo> functionList, ICommunicationsContext context)
        {
            // Stays null when the command fails, so callers must check the return value before
            // using the list.
            functionList = null;
            string response = string.Empty;
            if (!Command.Execute(commandQueue, "FUNCTION_LIST", out response, context))
                return false;

            functionList = ParseFunctionListRespose(response);
            return true;
        }

        public static bool Execute(CommandQueue commandQueue, int startIndex, int endIndex, out IEnumerable<FunctionInfo> functionList, ICommunicationsContext context)
        {
            return Execute(commandQueue, "", startIndex, endIndex, out functionList, context);
        }

        public static bool Execute(CommandQueue commandQueue, string libName, int startIndex, int endIndex, out IEnumerable<FunctionInfo> functionList, ICommunicationsContext context)
        {
            functionList = null;
            string response;
            // Double quotes become apostrophes so the name can't close the quoted argument early;
            // a null name interpolates as empty, giving for example FUNCTION_LIST(0,"",0,10).
            string safeLibName = libName?.Replace('"', '\'');
            if (!Command.Execute(commandQueue, $"FUNCTION_LIST(0,\"{safeLibName}\",{startIndex},{endIndex})", out response, context))
                return false;

            functionList = ParseFunctionListRespose(response);
            return true;
        }

        /// <summary>
        /// Request the type of argument expected for a specific function parameter. If the parameter is not specified,
        /// the type of the return value is returned.
        /// </summary>
        /// <param name="parameterType">The type returned is one of RECORD, NONE, NUMBER, NUMBER(ARRAY),
        /// NUMBER(ARRAY)(ARRAY), STRING, STRING(ARRAY), STRING(ARRAY)(ARRAY), UNKNOWN, or VOID.</param>
        public static bool GetFunctionParameterType(CommandQueue commandQueue, string functionName, int parameterIndex, out string parameterType, ICommunicationsContext context)
        {
            parameterType = string.Empty;

            string response;
            string safeFunctionName = functionName?.Replace('"', '\'');
            if (!Command.Execute(commandQueue, $"FUNCTION_LIST(\"{safeFunctionName}\",{parameterIndex})", out response, context))
                return false;

            // The reply is returned as is, without trimming it or checking it against the listed
            // types.
            parameterType = response;
            return true;
        }
        #endregion //Static Methods

        static readonly Regex s_regexFunctionEntry = new Regex(@"(?<library_name>[a-z_0-9.]+)\[(?<line_number>[0-9]+)\]:(?<function_name>[a-z_0-9.]+)\((?<arguments>[\w\s,\(\):]*)\):(?<return_type>[a-z0-9\(\)\-]+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static List<FunctionInfo> ParseFunctionListRespose(string response)
        {
            // Splitting on CR and LF separately leaves an empty piece between each CR LF pair,
            // which the empty check below skips.
            string[] entries = response.Split(new char[] { '\r', '\n' });

            List<FunctionInfo> functions = new List<FunctionInfo>();
            for (int i = 0; i < entries.Length; i++)
            {
                 // A line number too large for int.Parse throws, and the catch drops just that
                 // entry while the loop carries on.
                 try 
                { 
                    if (string.IsNullOrEmpty(entries[i]))
                        continue;

                     Match match = s_regexFunctionEntry.Match(entries[i]);
                    if (match.Success)
                    {
                        string libraryName = match.Groups["library_name"].Value;
                        string lineNumber = match.Groups["line_number"].Value;
                        string functionName = match.Groups["function_name"].Value;
                        string returnType = match.Groups["return_type"].Value;
                        string arguments = match.Groups["arguments"].Value;

                        // Only an exact upper-case NONE becomes an empty return type, even though
                        // the pattern itself ignores case.
                        functions.Add(new FunctionInfo(
                            libraryName,
                            int.Parse(lineNumber),
                            functionName,
                            returnType == NO_RETURN_TYPE ? string.Empty : returnType,
                            arguments
                            ));
                    }
                }
                catch (Exception)
                {
                }
            }
            return functions;
        }
    }
}
