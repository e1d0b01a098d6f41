/*
 * Declares a disposable AvalonEdit text segment that reports whether it is still valid.
 */
namespace Jalvador.SharedLibrary
{
    using System;
    using static Jalvador.CommunicationsLibrary.TOKENTABLE;

    public interface IScopeSegment : ICSharpCode.AvalonEdit.Document.ISegment, IDisposable
    {
        bool IsValid
        {
            get;
        }
    }
}
