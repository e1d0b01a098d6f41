/*
 * Queries the controller's IN values. The two range overloads send ?IN(start,end)[0]; and parse
 * the reply as an unsigned 64- or 32-bit bitmap. The single-address overload parses an integer and
 * reports any nonzero value as true. Every overload returns false on a failed command, an empty
 * reply or an unparsable number, leaving the out value at 0 or false.
 */
using System;

namespace Jalvador.CommunicationsLibrary
{
	public class IN : Command
	{
		public static bool Execute(CommandQueue commandQueue, int startAddress, int endAddress, out ulong bitmap, ICommunicationsContext context)
		{
			bitmap = 0;
			string response;
			if (!Execute(commandQueue, string.Format("?IN({0},{1})[0];", startAddress, endAddress), out response, context))
			{
				return false;
			}
			if (String.IsNullOrEmpty(response))
			{
				return false;
			}
			return UInt64.TryParse(response, out bitmap);
		}

		public static bool Execute(CommandQueue commandQueue, int startAddress, int endAddress, out uint bitmap, ICommunicationsContext context)
		{
			bitmap = 0;
			string response;
			if (!Execute(commandQueue, string.Format("?IN({0},{1})[0];", startAddress, endAddress), out response, context))
			{
				return false;
			}
			if (String.IsNullOrEmpty(response))
			{
				return false;
			}
			return UInt32.TryParse(response, out bitmap);
		}

		public static bool Execute(CommandQueue commandQueue, int address, out bool value, ICommunicationsContext context)
		{
			value = false;
			string response;
			if (!Execute(commandQueue, string.Format("?IN({0})[0];", address), out response, context))
			{
				return false;
			}
			if (String.IsNullOrEmpty(response))
			{
				return false;
			}
			int valueI;
			if (!Int32.TryParse(response, out valueI))
			{
				return false;
			}
			value = (valueI != 0);
			return true;
		}
	}
}
