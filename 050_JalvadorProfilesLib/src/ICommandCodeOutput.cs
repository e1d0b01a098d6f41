/*
 * Contract for exported command code, written as a header and a body to an open stream writer.
 */
using System.IO;

namespace Jalvador.ProfilesLib
{
    public interface ICommandCodeOutput
    {
        #region [methods]

        void WriteHeaderTo(StreamWriter stream);

        void WriteTo(StreamWriter stream);

        #endregion
    }
}
