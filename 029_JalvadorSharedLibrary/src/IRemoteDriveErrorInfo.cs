namespace Jalvador.SharedLibrary
{
    using Jalvador.CommunicationsLibrary;

    /// <summary>
    /// Holds detailed explanation about remote drive entered a fault state.
    /// </summary>
    public interface IRemoteDriveErrorInfo
    {
        /// <summary>
        /// Returns textual value explaining why drive entered in fault state.
        /// </summary>
        /// <returns>Textual explanation of the fault.</returns>
        string Details
        {
            get;
        }

        /// <summary>
        /// Returns textual explanation on how to fix the error and reset the drive.
        /// </summary>
        string ResolveAction
        {
            get;
        }

        /// <summary>
        /// Tries to resolve fault, and operation must be repeated by the user to complete resolution.
        /// </summary>
        /// <returns>
        /// true when fault was resolved, and error condition can be cleared. false when conditions to obtain
        /// reset of the fault were not met, or the fault cannot be reset.
        /// </returns>
        bool TryResolve(System.Windows.FrameworkElement sender);

        /// <summary>
        /// Clears the fault condition in the exception parameters, checks if it resets with 
        /// a command and saves it to the FaultError static class.
        /// </summary>
        void FaultReset(ICommunicationsContext context);

        /// <summary>
        /// Checks if the drive is still faulted with the remote fault status mask.
        /// </summary>
        /// <param name="context">To test for fault bits.</param>
        /// <returns>True if drive is still faulted and fault bit. False if this is the clearing bit.</returns>
        bool RemoteFaultCheck(ICommunicationsContext context);

        /// <summary>
        /// Null means the default fault mask is used.
        /// </summary>
        ulong? ErrorMaskOverride
        {
            get;
        }
    }
}
