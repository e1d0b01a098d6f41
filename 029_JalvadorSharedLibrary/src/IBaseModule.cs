using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Common contract for modules; it raises property changes, keeps an error log and offers help.
    /// </summary>
    public interface IBaseModule : INotifyPropertyChanged, IErrorLog, IHelp
    {
        /// <summary>
        /// A three-state value: callers must treat null separately from false.
        /// </summary>
        bool? IsInitialized { get; /* null for items with revision */ }
    }
}
