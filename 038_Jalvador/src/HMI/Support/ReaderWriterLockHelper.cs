/*
 * Acquires a ReaderWriterLock as reader or writer in the constructor and releases the same kind in
 * Dispose, for use in a using block; a timeout of -1 waits without limit.
 */
using System.Threading;

namespace Jalvador.HMI.Support
{
	struct ReaderWriterLockHelper : System.IDisposable
	{
		ReaderWriterLock _lock;
		bool _forWriting;

		public ReaderWriterLockHelper(ReaderWriterLock @lock, bool forWriting, int timeout)
		{
			_lock = @lock;
			_forWriting = forWriting;
			if (forWriting) {
				_lock.AcquireWriterLock(timeout);
			} else {
				_lock.AcquireReaderLock(timeout);
			}
		}

		public ReaderWriterLockHelper(ReaderWriterLock @lock, bool forWriting)
			: this(@lock, forWriting, -1)
		{
		}

		public ReaderWriterLockHelper(ReaderWriterLock @lock)
			: this(@lock, false)
		{
		}

		void System.IDisposable.Dispose()
		{
			ReaderWriterLock l = _lock;
			// Clearing the field first means a second Dispose on the same value releases nothing.
			_lock = null;

			if (l != null) {
				if (_forWriting) {
					l.ReleaseWriterLock();
				} else {
					l.ReleaseReaderLock();
				}
			}
		}
	}
}
