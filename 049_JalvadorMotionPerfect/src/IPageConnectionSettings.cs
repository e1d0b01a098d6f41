/*
 * Contract for a connection page whose settings pass in and out as string dictionaries, with
 * try-style success flags.
 */
using System.Collections.Generic;

namespace Jalvador.MotionPerfect
{
    interface IPageConnectionSettings
    {
        bool TryGetSettings(out Dictionary<string, string> settings);
        bool TrySetSettings(Dictionary<string, string> settings);

        bool IsDefined { get; }
        bool DefinesCommsPort { get; }
    }
}
