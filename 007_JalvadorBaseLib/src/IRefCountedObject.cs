namespace Jalvador.BaseLib
{
    /// <summary>
    /// An object shared by several users: each user calls AddRef when it starts using it and
    /// RemoveRef when done, and the object releases what it holds when the last one is gone.
    /// </summary>
    public interface IRefCountedObject
    {
        /// <summary>
        /// Counts one more user.
        /// </summary>
        void AddRef();

        /// <summary>
        /// Counts one user less.
        /// </summary>
        void RemoveRef();
    }
}
