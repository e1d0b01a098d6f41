/*
 * Contract that pushes a Request under a communications context and returns its Response.
 */
using Jalvador.CommunicationsLibrary;
using Jalvador.ModbusLib.Models.Core;

namespace Jalvador.ModbusLib.Models.Interfaces
{
    public interface IRequestQueue
    {
        Response Push(Request request, ICommunicationsContext context);
    }
}
