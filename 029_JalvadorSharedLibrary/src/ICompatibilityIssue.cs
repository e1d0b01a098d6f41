/*
 * An issue that can be resolved, or omitted through IsOmitted, with CanBeOmitted and property
 * change notifications alongside.
 */
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface ICompatibilityIssue : INotifyPropertyChanged
    {
        bool IsOmitted { get; set; }
        bool CanBeOmitted { get; }
        void Resolve();
        string Description { get; }
        string ResolveAction { get; }
    }
}
