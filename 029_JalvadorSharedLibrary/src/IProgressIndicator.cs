using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Shared progress display plus a message log; nested operations save and restore display state
    /// through PushState and PopState.
    /// </summary>
    public interface IProgressIndicator
    {
        /// <summary>
        /// The returned id must be passed back to PopState so that nested operations restore the
        /// state they replaced.
        /// </summary>
        int PushState();
        void PopState(int id);

        /// <summary>
        /// Gets or sets the value indicating whether progress indicator is displayed on UI.
        /// </summary>
        /// <returns>True when progress indicator is displayed, false otherwise.</returns>
        bool IsVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether progress indicator displays indeterminate progress.
        /// </summary>
        bool IsIndeterminate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the percentage amount of progress to display.
        /// </summary>
        /// <remarks>
        /// Value should belong range [0, 100].
        /// </remarks>
        double Percentage
        {
            get;
            set;
        }

        string[] MessageLog { get; }
        string[] GetMessageLogForDisplayTarget(MessageDisplayTarget displayTarget);
        string LastMessage { get; }
        LastMessageDisplayTarget LastMessageDisplayTarget { get; }
        /// <summary>
        /// Each LogMessage overload raises MessageLogged, and the overloads that take a display
        /// target also raise MessageLoggedDisplayTarget.
        /// </summary>
        void LogMessage(string message);
        void LogMessage(string message, MessageDisplayTarget displayTarget);
        void LogMessage(string format, params object[] args);
        void LogMessage(MessageDisplayTarget displayTarget, string format, params object[] args);
        event Action<string> MessageLogged;
        event Action<string, MessageDisplayTarget> MessageLoggedDisplayTarget;
        /// <summary>
        /// Raises LogCleared so listeners can empty any copy of MessageLog they hold.
        /// </summary>
        void ClearLog();
        event Action LogCleared;
    }
}
