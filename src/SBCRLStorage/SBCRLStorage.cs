using System.Collections.Generic;
using System.Runtime.InteropServices;
using SBCRL;
using SBUtils;

namespace SBCRLStorage
{
	/// <summary>A list of CRLs; Add stores a copy.</summary>
	[ComVisible(true)]
	public abstract class TElCustomCRLStorage : TSBComponentBase
	{
		protected readonly List<TElCertificateRevocationList> FList = new List<TElCertificateRevocationList>();

		public int Count
		{
			get { return FList.Count; }
		}

		[System.Runtime.CompilerServices.IndexerName("CRLs")]
		public TElCertificateRevocationList this[int Index]
		{
			get { return FList[Index]; }
		}

		public virtual int Add(TElCertificateRevocationList CRL)
		{
			// The stored entry is a new CRL rebuilt from the given one, so a later load into the
			// caller's object does not change the list.
			TElCertificateRevocationList c = new TElCertificateRevocationList(null);
			c.Assign(CRL);
			FList.Add(c);
			// Index of the added entry.
			return FList.Count - 1;
		}

		public virtual void Clear()
		{
			FList.Clear();
		}
	}

	[ComVisible(true)]
	public class TElMemoryCRLStorage : TElCustomCRLStorage
	{
	}
}
