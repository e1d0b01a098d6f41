namespace System.Runtime.InteropServices.ComTypes
{
    /// <summary>
    /// The origins of IStream.Seek (STREAM_SEEK of objidl.h), which ManagedStream maps onto
    /// SeekOrigin; the framework's ComTypes lack it.
    /// </summary>
    public enum STREAM_SEEK
    {
        STREAM_SEEK_SET = 0,
        STREAM_SEEK_CUR = 1,
        STREAM_SEEK_END = 2
    }
}
