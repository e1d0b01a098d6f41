/*
 * Declares an editable raw string value with per-slot error messages, and a delegate type for
 * name-change notifications.
 */
using System.Xml.Serialization;

namespace Jalvador.PlugIns.AlarmSupport
{
    public interface IRawValue
    {
        string RawValue { get; set; }
        void SetValueError(string error, int slot);
        string GetValueError(int slot);
        bool HasErrors { get; }
    }

    public delegate void NameChangingHandler(object sender, NameChangingArgs nameChangingArgs);
}
