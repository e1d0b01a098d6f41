using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Provides access to an error log
    /// </summary>
    public interface IErrorLog : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets an enumerable collection of error entries
        /// </summary>
        IEnumerable<ErrorEntry> ErrorLog { get; }

        /// <summary>
        /// Gets whether object is currently in an error state
        /// </summary>
        bool IsInError { get; }

        /// <summary>
        /// Gets whether object has warnings
        /// </summary>
        bool HasWarning { get; }
    }
}
