/*
 * Exception carrying the project item whose load failed; the failure text becomes the message, and
 * the two-argument constructor passes a null inner exception.
 */
using Jalvador.CommunicationsLibrary;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public class ProjectItemLoadFailedException : System.Exception
    {
        public IProjectItem Item { get; private set; }

        public ProjectItemLoadFailedException(IProjectItem item, string failure)
           : this(item, failure, null)
        {
        }

        public ProjectItemLoadFailedException(IProjectItem item, string failure, System.Exception innerException)
           : base(failure, innerException)
        {
            this.Item = item;
        }
    }
}
