namespace Jalvador.SharedLibrary.Global
{
    /// <summary>
    /// Represents selected virtual memory segment.
    /// </summary>
    public class MemorySegment
    {
        /// <summary>
        /// The size of this segment.
        /// </summary>
        int _size;
        /// <summary>
        /// The memory manager this segment is registered in.
        /// </summary>
        VirtualMemoryManager _memoryManager;
        /// <summary>
        /// Returns the size of this segment.
        /// </summary>
        public int Size { get { return _size; } }
        /// <summary>
        /// Returns the name of this segment.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Returns the virtual index where segment stars. Used by AutomaticBinding tool only.
        /// </summary>
        public int CompiledOffest
        {
            get { return _compileOffset; }
            internal set
            {
                // The setter only stores a changed value and raises no notification.
                if (_compileOffset != value)
                {
                    _compileOffset = value;
                }
            }
        }
        /// <summary>
        /// THe virtual index where segment stars. Used by AutomaticBinding tool only.
        /// </summary>
        int _compileOffset = -1;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="memoryManager">The memory manager this segment is created in.</param>
        /// <param name="name">The name of the segment.</param>
        public MemorySegment(VirtualMemoryManager memoryManager, string name)
        {
            _memoryManager = memoryManager;
            Name = name;
        }
        /// <summary>
        /// Allocates new member for segment.
        /// </summary>
        /// <param name="size">Allocation size.</param>
        public void AllocateMemory(int size)
        {
            // The lock covers only the size update; callers of Register read and change the
            // segment lists without it.
            lock (this)
            {
                _size += size;
                // The size never goes below zero, including when a negative size is passed in.
                if (_size < 0)
                {
                    _size = 0;
                }
            }
        }
        /// <summary>
        /// Releases the memory allocation size from segment.
        /// </summary>
        /// <param name="size">Amount to release.</param>
        /// <returns>Remaining allocation size.</returns>
        public int ReleaseMemory(int size)
        {
            lock (this)
            {
                // The remaining size is clamped at zero, and zero is the value that makes
                // VirtualMemoryManager remove the segment.
                _size -= size;
                if (_size < 0)
                {
                    _size = 0;
                }
            }
            // The return value is read after the lock is released, so a concurrent change could be
            // reflected in it.
            return _size;
        }
        /// <summary>
        /// Disposing the segment.
        /// </summary>
        public void Dispose()
        {
        }
        /// <summary>
        /// Returns the segment allocation size.
        /// </summary>
        /// <returns>Human readable segment description.</returns>
        public override string ToString()
        {
            return string.Format("Segment Size: {0}, Memory Item: {1}", _size, Name);
        }
    }
}
