/*
 * Declares an object that subscribes through a communications context and later unsubscribes.
 */
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IRuntimeObject
    {
        void Subscribe(ICommunicationsContext context);
        void Unsubscribe();
    }
}
