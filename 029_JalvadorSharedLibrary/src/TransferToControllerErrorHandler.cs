using System.Collections.Generic;

#pragma warning disable CA1711 // Identifiers should not have incorrect suffix
namespace Jalvador.SharedLibrary
#pragma warning restore CA1711 // Identifiers should not have incorrect suffix
{


	/// <summary>
	/// Handler for dealing with errors occurred during transfer.
	/// </summary>
	/// <param name="items">List of item(s) that failed</param>
	/// <param name="context">Transfer context where the error occured</param>
	/// <returns>True if transfer should continue; False if it should be aborted</returns>
	public delegate bool TransferToControllerErrorHandler(IEnumerable<CommunicationsLibrary.ProgramProtocol.ProgramEntry> items, TransferToControllerContext context);
}
