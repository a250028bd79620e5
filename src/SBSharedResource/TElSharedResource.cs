using System.Runtime.InteropServices;
using System.Threading;

namespace SBSharedResource
{
	/// <summary>
	/// A many-readers / one-writer lock. Each WaitToRead or WaitToWrite is closed by Done on the
	/// same thread.
	/// </summary>
	[ComVisible(true)]
	public class TElSharedResource
	{
		private readonly ReaderWriterLockSlim FLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		public void WaitToRead()
		{
			FLock.EnterReadLock();
		}

		public void WaitToWrite()
		{
			FLock.EnterWriteLock();
		}

		/// <summary>Releases the innermost lock this thread holds: the write lock first, else a read lock.</summary>
		public void Done()
		{
			if (FLock.IsWriteLockHeld)
				FLock.ExitWriteLock();
			else if (FLock.IsReadLockHeld)
				FLock.ExitReadLock();
		}
	}
}
