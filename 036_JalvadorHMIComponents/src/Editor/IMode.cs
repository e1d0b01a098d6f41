namespace Jalvador.HMIComponents.Editor
{
    using System;

    /// <summary>
    /// Interface for the editor modes.
    /// </summary>
    public interface IMode : IDisposable
    {
        /// <summary>
        /// Ends the mode and disposes it.
        /// </summary>
        /// <param name="cancel">True if the mode was cancelled and not completed.</param>
        void Stop(bool cancel);

        /// <summary>
        /// Raised when the mode has ended. Called once.
        /// </summary>
        event ModeEnded Ended;

        /// <summary>
        /// True if the mode has ended.
        /// </summary>
        bool IsEnded { get; }
    }

    /// <summary>
    /// An event that notifies of the completion of a mode.
    /// </summary>
    /// <param name="sender">Mode instance that has finished.</param>
    /// <param name="cancelled">True if the mode was cancelled.</param>
    public delegate void ModeEnded(IMode sender, bool cancelled);
}
