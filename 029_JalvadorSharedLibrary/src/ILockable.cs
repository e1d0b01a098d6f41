/*
 * Lock returns an IDisposable, so callers wrap it in a using block to end the lock.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public interface ILockable
    {
        IDisposable Lock();
    }
}
