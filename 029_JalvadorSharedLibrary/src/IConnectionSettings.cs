using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Settings for one controller connection; property changes are raised to update bound views.
    /// </summary>
    public interface IConnectionSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Unsigned, so the attempt count cannot be negative.
        /// </summary>
        uint MaxConnectionAttempts { get; set; }
        string Description { get; }
        string DescriptionNoType { get; }

        // Localized description provided by IConnectionSettings (does not support localized strings in properties
        // since it is too complex for users).
        // Can be any arbitrary string.
        string UserDescription { get; set; }

        /// <summary>
        /// Check CanCreateCommsPort before calling CreateCommsPort.
        /// </summary>
        bool CanCreateCommsPort { get; }
        /// <summary>
        /// The three timeouts are set separately for connecting, data transfer and commands.
        /// </summary>
        int TimeoutConnect { get; set; }
        int TimeoutData { get; set; }
        int TimeoutCommand { get; set; }
        void CreateCommsPort(CommunicationsPort comm, ICommunicationsContext context);
        void PrepareCommsPort();
        /// <summary>
        /// Flattens the settings into string pairs, one entry per setting.
        /// </summary>
        Dictionary<string, string> ToDictionary();
    }
}
