/*
 * Holds the flags, error handler and resulting error for one transfer to a controller as public
 * mutable fields; error starts null.
 */
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public class TransferToControllerContext
    {
        public TransferToControllerFlags flags;
        public ErrorContext error;
        public TransferToControllerErrorHandler errorHandler;

        public TransferToControllerContext(TransferToControllerFlags flags = TransferToControllerFlags.None, TransferToControllerErrorHandler errorHandler = null)
        {
            this.flags = flags;
            error = null;
            this.errorHandler = errorHandler; 
        }
    }
}
