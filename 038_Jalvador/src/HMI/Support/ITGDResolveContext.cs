/*
 * Exposes lookup of a child control by name plus a poll registry.
 */
using System.Windows.Forms;
using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
    interface ITGDResolveContext
    {
        Control GetChildControl(string name);
        PollRegistry PollRegistry { get; }
    }
}
