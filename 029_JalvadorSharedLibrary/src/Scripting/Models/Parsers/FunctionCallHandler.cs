/*
 * Script function callback that takes argument strings and a communications context and returns a
 * string.
 */
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary.Scripting.Models.Parsers
{
	public delegate string FunctionCallHandler(string[] arguments, ICommunicationsContext feedback);

}
