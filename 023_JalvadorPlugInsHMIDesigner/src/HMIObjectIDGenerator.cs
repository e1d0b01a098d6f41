using System.Threading;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Identifiers of the designer's objects (designs, pages) while the program runs: each call
    /// gives a new one, from 1 on, on any thread.
    /// </summary>
    public static class HMIObjectIDGenerator
    {
        private static long s_last;

        public static long Generate()
        {
            return Interlocked.Increment(ref s_last);
        }
    }
}
