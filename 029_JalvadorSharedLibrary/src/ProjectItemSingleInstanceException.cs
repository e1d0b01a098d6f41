/*
 * An exception that carries a failure message and the item descriptor it concerns, exposed through
 * the read-only Descriptor field set once at construction.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public class ProjectItemSingleInstanceException : ApplicationException
    {
        public readonly IItemDescriptorBase Descriptor;

        public ProjectItemSingleInstanceException(string failure, IItemDescriptorBase descriptor)
            : base(failure)
        {
            Descriptor = descriptor;
        }
    }
}
