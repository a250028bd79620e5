using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SBCryptoProv;
using SBRDN;
using SBUtils;
using SBX509;

namespace SBCustomCertStorage
{
	[ComVisible(true)]
	[Flags]
	public enum TSBCertificateLookupCriteria
	{
		/// <summary>Every attribute of the lookup's IssuerRDN is in the certificate's issuer name,
		/// and every attribute of its SubjectRDN in its subject name.</summary>
		clcMatchSubjectPart = 1,
		/// <summary>
		/// Serial numbers are compared after leading zero bytes are removed.
		/// </summary>
		clcMatchSerialNumber = 2,
		/// <summary>The certificate's digest with CertificateHashAlgorithm equals CertificateHash.</summary>
		clcMatchCertificateHash = 4
	}

	[ComVisible(true)]
	[Flags]
	public enum TSBCertificateLookupOption
	{
		cloStoreInMemory = 1,
		cloUseStorages = 2
	}

	/// <summary>The conditions a certificate is searched by (Criteria holds TSBCertificateLookupCriteria bits).</summary>
	[ComVisible(true)]
	public class TElCertificateLookup : TSBComponentBase
	{
		private readonly TElRelativeDistinguishedName FIssuerRDN = new TElRelativeDistinguishedName();
		private readonly TElRelativeDistinguishedName FSubjectRDN = new TElRelativeDistinguishedName();

		public TElCertificateLookup(TSBComponentBase Owner) : base(Owner)
		{
			// Empty arrays keep Trimmed and CompareContent off null. SHA-1 is the default hash
			// algorithm.
			SerialNumber = SBUtils.__Global.EmptyArray;
			CertificateHash = SBUtils.__Global.EmptyArray;
			CertificateHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
		}

		public int Criteria { get; set; }

		public int Options { get; set; }

		public TElRelativeDistinguishedName IssuerRDN
		{
			get { return FIssuerRDN; }
		}

		public TElRelativeDistinguishedName SubjectRDN
		{
			get { return FSubjectRDN; }
		}

		public byte[] SerialNumber { get; set; }

		public byte[] CertificateHash { get; set; }

		public int CertificateHashAlgorithm { get; set; }

		internal bool Matches(TElX509Certificate Cert)
		{
			// The criteria are combined with AND, so a Criteria of 0 matches every certificate.
			if ((Criteria & (int)TSBCertificateLookupCriteria.clcMatchSubjectPart) != 0
				&& !(ContainsAll(Cert.IssuerRDN, FIssuerRDN) && ContainsAll(Cert.SubjectRDN, FSubjectRDN)))
				return false;
			if ((Criteria & (int)TSBCertificateLookupCriteria.clcMatchSerialNumber) != 0
				&& !SBUtils.__Global.CompareContent(Trimmed(SerialNumber), Trimmed(Cert.SerialNumber)))
				return false;
			if ((Criteria & (int)TSBCertificateLookupCriteria.clcMatchCertificateHash) != 0)
			{
				byte[] h;
				try
				{
					// If hashing fails, for example for an unknown algorithm, the certificate does
					// not match instead of raising an error.
					h = Cert.Hash(CertificateHashAlgorithm);
				}
				catch (Exception)
				{
					return false;
				}
				if (!SBUtils.__Global.CompareContent(h, CertificateHash))
					return false;
			}
			return true;
		}

		private static bool ContainsAll(TElRelativeDistinguishedName Name, TElRelativeDistinguishedName Part)
		{
			for (int i = 0; i < Part.Count; i++)
			{
				// OIDs must be equal; values are trimmed and compared ignoring case. An empty Part
				// matches any name, and two Part attributes may match the same Name attribute.
				string v = SBRDN.__Global.GetRDNStringValue(Part, i).Trim();
				bool found = false;
				for (int j = 0; j < Name.Count && !found; j++)
					found = SBUtils.__Global.CompareContent(Part.get_OIDs(i), Name.get_OIDs(j))
						&& string.Equals(v, SBRDN.__Global.GetRDNStringValue(Name, j).Trim(), StringComparison.OrdinalIgnoreCase);
				if (!found)
					return false;
			}
			return true;
		}

		private static byte[] Trimmed(byte[] V)
		{
			int i = 0;
			// At least one byte is kept: {0, 0} gives {0}, and {0, 0x12} gives {0x12}.
			while (V != null && i < V.Length - 1 && V[i] == 0)
				i++;
			return SBUtils.__Global.Copy(V, i, (V == null ? 0 : V.Length) - i);
		}
	}

	/// <summary>A list of certificates; Add stores a copy.</summary>
	[ComVisible(true)]
	public abstract class TElCustomCertStorage : TSBComponentBase
	{
		protected readonly List<TElX509Certificate> FList = new List<TElX509Certificate>();

		protected TElCustomCertStorage(TSBComponentBase Owner) : base(Owner)
		{
		}

		public TElCustomCryptoProviderManager CryptoProviderManager { get; set; }

		public int Count
		{
			get { return FList.Count; }
		}

		[System.Runtime.CompilerServices.IndexerName("Certificates")]
		public TElX509Certificate this[int Index]
		{
			get { return FList[Index]; }
		}

		public virtual int Add(TElX509Certificate Certificate, bool CopyPrivateKey)
		{
			// The copy gets this storage's provider manager before the data is cloned into it.
			TElX509Certificate c = new TElX509Certificate(null) { CryptoProviderManager = CryptoProviderManager };
			Certificate.Clone(c, CopyPrivateKey);
			FList.Add(c);
			return FList.Count - 1;
		}

		public virtual void Remove(int Index)
		{
			FList.RemoveAt(Index);
		}

		public virtual void Clear()
		{
			FList.Clear();
		}

		/// <summary>Index of a certificate with the same encoding, or -1.</summary>
		public int IndexOf(TElX509Certificate Certificate)
		{
			for (int i = 0; i < FList.Count; i++)
				if (FList[i].SameAs(Certificate))
					return i;
			return -1;
		}

		public void ExportTo(TElCustomCertStorage Storage)
		{
			foreach (TElX509Certificate c in FList)
				if (Storage.IndexOf(c) < 0)
					Storage.Add(c, true);
		}

		public int FindFirst(TElCertificateLookup Lookup)
		{
			for (int i = 0; i < FList.Count; i++)
				if (Lookup.Matches(FList[i]))
					return i;
			return -1;
		}

		public int FindByHashSHA1(TMessageDigest160 Hash)
		{
			byte[] h = SBUtils.__Global.DigestToBinary160(Hash);
			for (int i = 0; i < FList.Count; i++)
				if (SBUtils.__Global.CompareContent(FList[i].Hash(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1), h))
					return i;
			return -1;
		}

		/// <summary>Indexes of the chains' end certificates: those that issued no other certificate here.</summary>
		private List<int> Chains()
		{
			List<int> r = new List<int>();
			for (int i = 0; i < FList.Count; i++)
			{
				bool issuer = false;
				for (int j = 0; j < FList.Count && !issuer; j++)
					issuer = j != i && FList[j].IsSignedBy(FList[i]) && !FList[j].IsSignedBy(FList[j]);
				if (!issuer)
					r.Add(i);
			}
			return r;
		}

		/// <summary>
		/// Each call rescans all pairs with IsSignedBy, and the result changes after Add or Remove.
		/// </summary>
		public int ChainCount
		{
			get { return Chains().Count; }
		}

		public int get_Chains(int Index)
		{
			// The result is an index into this storage, not a chain object.
			return Chains()[Index];
		}
	}

	[ComVisible(true)]
	public class TElMemoryCertStorage : TElCustomCertStorage
	{
		public TElMemoryCertStorage(TSBComponentBase Owner) : base(Owner)
		{
		}
	}
}
