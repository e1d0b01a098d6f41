namespace Jalvador.MotionPerfect.SplashScreen
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// A stream that "kind of" implements System.Runtime.InteropServices.ComTypes.IStream
    /// </summary>
    internal class ManagedStream : System.Runtime.InteropServices.ComTypes.IStream
    {
        /// <summary>
        /// No member closes or disposes this stream, so the caller keeps ownership and must keep it
        /// open while COM can still use this wrapper.
        /// </summary>
        private Stream _ioStream;

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedStream"/> class using a managed <see cref="Stream"/> as the underlying stream.
        /// </summary>
        /// <param name="stream">Stream to use as the underlying stream.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="stream"/> is <b>null</b>.</exception>
        public ManagedStream(Stream stream)
        {
            // Rejected here so every IStream member can use _ioStream without a null check.
            if (null == stream)
            {
                throw new ArgumentNullException("stream");
            }

            _ioStream = stream;
        }

        #region IStream implementation

        /// <summary>
        /// Required by System.Runtime.InteropServices.ComTypes.IStream but not supported.
        /// </summary>
        /// <param name="streamCopy"><b>null</b> always returned.</param>
        /// <exception cref="System.NotSupportedException">
        /// Thrown when this method is invoked because WPF does not need it
        /// and it is therefore not implemented in this class.
        /// </exception>
        void System.Runtime.InteropServices.ComTypes.IStream.Clone(out System.Runtime.InteropServices.ComTypes.IStream streamCopy)
        {
            streamCopy = null;
            // Unsupported members throw NotSupportedException, which COM interop reports to the
            // native caller as a failure HRESULT.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Required by System.Runtime.InteropServices.ComTypes.IStream but not supported.
        /// </summary>
        /// <exception cref="System.NotSupportedException">
        /// Thrown when this method is invoked because WPF does not need it
        /// and it is therefore not implemented in this class.
        /// </exception>
        void System.Runtime.InteropServices.ComTypes.IStream.Commit(int flags)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Required by System.Runtime.InteropServices.ComTypes.IStream but not supported.
        /// </summary>
        /// <exception cref="System.NotSupportedException">
        /// Thrown when this method is invoked because WPF does not need it
        /// and it is therefore not implemented in this class.
        /// </exception>
        void System.Runtime.InteropServices.ComTypes.IStream.CopyTo(System.Runtime.InteropServices.ComTypes.IStream targetStream, long bufferSize, IntPtr buffer, IntPtr bytesWrittenPtr)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Required by System.Runtime.InteropServices.ComTypes.IStream but not supported.
        /// </summary>
        /// <exception cref="System.NotSupportedException">
        /// Thrown when this method is invoked because WPF does not need it
        /// and it is therefore not implemented in this class.
        /// </exception>
        void System.Runtime.InteropServices.ComTypes.IStream.LockRegion(long offset, long byteCount, int lockType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Required by System.Runtime.InteropServices.ComTypes.IStream and used to read the stream.
        /// </summary>
        /// <param name="buffer">Byte array to read the stream into.</param>
        /// <param name="bufferSize">The number of bytes to attempt to read.</param>
        /// <param name="bytesReadPtr">
        /// Unmanaged memory pointer to the number of bytes read if any are read. This may be <see cref="IntPtr.Zero"/>
        /// in which case this is ignored.
        /// </param>
        /// <exception cref="System.ArgumentNullException"><paramref name="buffer"/> is <b>null</b>.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="bufferSize"/>' is less than 0.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="bufferSize"/> is greater than the number of bytes available in the stream.
        /// </exception>
        [SecurityCritical]
        void System.Runtime.InteropServices.ComTypes.IStream.Read(byte[] buffer, int bufferSize, IntPtr bytesReadPtr)
        {
            // Stream.Read may return fewer bytes than requested, and 0 at end of stream, so the
            // count written back is the actual number read. A bufferSize larger than buffer.Length
            // makes Stream.Read throw.
            int numRead = _ioStream.Read(buffer, 0, bufferSize);

            // IntPtr.Zero means the caller does not want the count. Otherwise the count is written
            // as a 32-bit value.
            if (bytesReadPtr != IntPtr.Zero)
            {
                // Used to return to the unmanaged caller how many bytes
                // are actually read from the stream.  System.Runtime.InteropServices.ComTypes.IStream
                // will always return the requested bufferSize unless we are at the end of the stream
                // in which case we return how many bytes are left.
                Marshal.WriteInt32(bytesReadPtr, numRead);
            }
        }

        /// <summary>
        /// Required by System.Runtime.InteropServices.ComTypes.IStream but not supported.
        /// </summary>
        /// <exception cref="System.NotSupportedException">
        /// Thrown when this method is invoked because WPF does not need it
        /// and it is therefore not implemented in this class.
        /// </exception>
        void System.Runtime.InteropServices.ComTypes.IStream.Revert()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Required by System.Runtime.InteropServices.ComTypes.IStream and used to set the position of the stream.
        /// </summary>
        /// <param name="offset">The measurement of the move from the given <paramref name="origin"/>.</param>
        /// <param name="origin">
        /// An enumeration value that defines the reference point used for obtaining the new position. Usually this value will be
        /// one of <see cref="T:System.Runtime.InteropServices.ComTypes.STREAM_SEEK" />.
        /// </param>
        /// <param name="newPositionPtr">
        /// Unmanaged memory pointer where the new seek position should be written. This may be <see cref="IntPtr.Zero"/>
        /// in which case the new seek position should not be returned.
        /// </param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// <paramref name="origin" /> is not one of the <see cref="T:System.Runtime.InteropServices.ComTypes.STREAM_SEEK" /> values.
        /// </exception>
        /// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
        [SecurityCritical]
        void System.Runtime.InteropServices.ComTypes.IStream.Seek(long offset, int origin, IntPtr newPositionPtr)
        {
            SeekOrigin ioOrigin;
            // SET, CUR and END map one to one onto Begin, Current and End. Any other value is
            // rejected rather than cast.
            switch (origin)
            {
                case (int)System.Runtime.InteropServices.ComTypes.STREAM_SEEK.STREAM_SEEK_SET:
                    ioOrigin = SeekOrigin.Begin;
                    break;
                case (int)System.Runtime.InteropServices.ComTypes.STREAM_SEEK.STREAM_SEEK_CUR:
                    ioOrigin = SeekOrigin.Current;
                    break;
                case (int)System.Runtime.InteropServices.ComTypes.STREAM_SEEK.STREAM_SEEK_END:
                    ioOrigin = SeekOrigin.End;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("origin");
            }

            // pos is the absolute position after the move. For example, offset -4 from END on a
            // 100-byte stream gives 96. It is written back as a 64-bit value, and it is also where
            // the next Read or Write starts.
            long pos = _ioStream.Seek(offset, ioOrigin);
            if (newPositionPtr != IntPtr.Zero)
            {
                // Returns to the caller the new location in the stream
                // caller can assume that this will be the same as the
                // offset value passed in unless the caller asked for the
                // position of the end of the stream and then set the
                // position of the stream back to the beginning.
                Marshal.WriteInt64(newPositionPtr, pos);
            }
        }

        /// <summary>
        /// Required by System.Runtime.InteropServices.ComTypes.IStream used to set the size of the stream.
        /// </summary>
        /// <param name="libNewSize">The new size to use for the stream.</param>
        /// <exception cref="System.NotSupportedException">
        /// This stream does not support both writing and seeking, such as if the stream is constructed from a pipe or console output <see cref="System.IO.IOException"/>
        /// An I/O error occurs.
        /// </exception>
        /// <exception cref="System.IO.IOException">I/O Error while setting the stream length.</exception>
        void System.Runtime.InteropServices.ComTypes.IStream.SetSize(long libNewSize)
        {
            // This will throw a NotSupportedException if the stream does not support writing and seeking.
            _ioStream.SetLength(libNewSize);
        }

        /// <summary>
        /// Required by System.Runtime.InteropServices.ComTypes.IStream to return statistics about a stream.
        /// </summary>
        /// <param name="streamStats">Stream statistics.</param>
        /// <param name="grfStatFlag">Specifies that this method does not return some of the fields in the STATSTG structure, thus saving a memory allocation operation.</param>
        void System.Runtime.InteropServices.ComTypes.IStream.Stat(out System.Runtime.InteropServices.ComTypes.STATSTG streamStats, int grfStatFlag)
        {
            // grfStatFlag is not consulted and no name is set, so pwcsName stays null.
            streamStats = new System.Runtime.InteropServices.ComTypes.STATSTG();

            // A value from the STGTY enumeration that specifies the type of storage object designated by the pstatstg parameter.
            // A value of 2 is STGTY_STREAM.
            streamStats.type = 2;
            // Length throws NotSupportedException for a stream that cannot seek, so Stat needs a
            // seekable stream.
            streamStats.cbSize = _ioStream.Length;

            // STGM_CREATE           = 0x00001000,
            // STGM_READ             = 0x00000000,
            // STGM_READWRITE        = 0x00000002,
            // STGM_SHARE_DENY_NONE  = 0x00000040,
            // STGM_WRITE            = 0x00000001,

            streamStats.grfMode = 0;
            // A read-only stream keeps grfMode 0, which is STGM_READ. A FileStream opened for
            // reading and writing reports 2.
            if (_ioStream.CanRead && _ioStream.CanWrite)
            {
                streamStats.grfMode = 2; // STGM_READWRITE
            }
            else if (_ioStream.CanWrite)
            {
                streamStats.grfMode = 1; // STGM_WRITE
            }
            else if (_ioStream.CanRead)
            {
                // No enum value; this happens to be the default value
            }
            else
            {
                // Caller shouldn't be asking us for stream statistics if stream is closed
                throw new IOException();
            }
        }

        /// <summary>
        /// Required by System.Runtime.InteropServices.ComTypes.IStream but not supported.
        /// </summary>
        /// <exception cref="System.NotSupportedException">
        /// Thrown when this method is invoked because WPF does not need it
        /// and it is therefore not implemented in this class.
        /// </exception>
        void System.Runtime.InteropServices.ComTypes.IStream.UnlockRegion(long offset, long byteCount, int lockType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Required by System.Runtime.InteropServices.ComTypes.IStream used to write to the stream.
        /// </summary>
        /// <param name="buffer">Data to write to the stream.</param>
        /// <param name="bufferSize">THe number of bytes to write to the stream.</param>
        /// <param name="bytesWrittenPtr">
        /// Pointer to the number of bytes actually written. This may be set to IntPtr.Zero in which case
        /// this information is not returned.
        /// </param>
        /// <exception cref="System.NotSupportedException">
        /// This stream does not support writing, or seeking, or both, such as if the stream is constructed from a pipe or console output <see cref="System.IO.IOException"/>
        /// Other I/O errors occurred.
        /// </exception>
        [SecurityCritical]
        void System.Runtime.InteropServices.ComTypes.IStream.Write(byte[] buffer, int bufferSize, IntPtr bytesWrittenPtr)
        {
            // Stream.Write has no partial result: it either writes all bufferSize bytes at the
            // current position or throws. That is why bufferSize can be reported below.
            _ioStream.Write(buffer, 0, bufferSize);

            if (bytesWrittenPtr != IntPtr.Zero)
            {
                // IStream always returns the number of byes you asked to be written
                // unless you are the at end of the stream and asked for more bytes
                // than are left.  This representation always writes the number of
                // bytes asked for.
                Marshal.WriteInt32(bytesWrittenPtr, bufferSize);
            }
        }
        #endregion
    }
}
