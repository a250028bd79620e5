/*
 * Keeps an ordered, index-addressed collection of TElXMLCertID objects and builds entries from
 * X.509 certificates. AddCertificate fills a new ID with the certificate's digest, serial number
 * and issuer name and appends it. HasCertificate scans for the first ID whose IsMatch accepts a
 * certificate. Indexed reads and Delete throw for out-of-range indexes, while Add and
 * AddCertificate return -1 for null input.
 */
using System;
using System.Security;
using System.Collections;
using System.Runtime.InteropServices;

using SBUtils;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;
using SBX509;
using SBRDN;
using SBXMLSec;
using SBHashFunction;
using SBCryptoProv;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLCertIDList
	{
		protected System.Collections.ArrayList FCertIDs;
		
		/// <summary>
		/// Linear search returning the index of the first matching ID, or -1 for a null or
		/// unmatched certificate; with three IDs where only the second matches, the result is 1.
		/// </summary>
		protected int HasCertificate(TElX509Certificate ACertificate, bool LiberalMode)
		{
			int result = 0;
			result = -1;
			if (ACertificate == null)
			{
				return result;
			}
			for (int i = 0; i < FCertIDs.Count; i++)
			{
				if ((FCertIDs[i] as TElXMLCertID).IsMatch(ACertificate, LiberalMode))
				{
					result = i;
					return result;
				}
			}
			return result;
		}
		
		protected int GetCount()
		{
			return FCertIDs.Count;
		}
		
		protected TElXMLCertID GetCertID(int Index)
		{
			TElXMLCertID result = null;
			if ((Index >= 0) && (Index < Count))
			{
				result = FCertIDs[Index] as TElXMLCertID;
			}
			else
			{
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", new object[]{Index}));
			}
			return result;
		}
		
		public TElXMLCertIDList()
		{
			this.FCertIDs = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Always digests with SHA-1, whatever the version, and returns the new index from
		/// ArrayList.Add.
		/// </summary>
		public int AddCertificate(TElX509Certificate ACertificate, short AXAdESVersion)
		{
			int result = 0;
			TElXMLCertID ID = null;
			if (ACertificate == null)
			{
				result = -1;
				return result;
			}
			ID = new TElXMLCertID(AXAdESVersion);
			ID.CertDigest.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
			ID.CertDigest.DigestValue = SBUtils.__Global.DigestToBinary160(ACertificate.GetHashSHA1());
			ID.IssuerSerial.SerialNumber = ACertificate.SerialNumber;
			ID.IssuerSerial.HexSerialNumber = false;
			ID.IssuerSerial.IssuerRDN.Assign(ACertificate.IssuerRDN);
			return FCertIDs.Add(ID);
		}

		/// <summary>
		/// DigestMethod selects the hash: 1 uses the certificate's SHA-1, 0 its MD5, and any other
		/// value is mapped to a hash algorithm run over the full encoded certificate. The URI
		/// stored in CertDigest comes from the same value, so IsMatch later takes the matching
		/// branch.
		/// </summary>
		public int AddCertificate(TElX509Certificate ACertificate, short DigestMethod, short AXAdESVersion)
		{
			int result = 0;
			TElXMLCertID ID = null;
			object o = null;
			if (ACertificate == null)
			{
				result = -1;
				return result;
			}
			ID = new TElXMLCertID(AXAdESVersion);
			try
			{
				{
					ID.CertDigest.DigestMethod = SBXMLSec.__Global.DigestMethodToURI(DigestMethod);
					if (DigestMethod == 1)
					{
						ID.CertDigest.DigestValue = SBUtils.__Global.DigestToBinary160(ACertificate.GetHashSHA1());
					}
					else
					{
						if (DigestMethod == 0)
						{
							ID.CertDigest.DigestValue = SBUtils.__Global.DigestToBinary128(ACertificate.GetHashMD5());
						}
						else
						{
							TElHashFunction HF = new TElHashFunction(SBXMLSec.__Global.DigestMethodToHashAlgorithm(DigestMethod), null);
							try
							{
								HF.Update(ACertificate.CertificateBinary, 0, ACertificate.CertificateSize);
								ID.CertDigest.DigestValue = HF.Finish();
							}
							finally
							{
								o = HF;
								SBUtils.__Global.FreeAndNil(ref o);
								HF = o as TElHashFunction;
							}
						}
					}
					ID.IssuerSerial.SerialNumber = ACertificate.SerialNumber;
					ID.IssuerSerial.HexSerialNumber = false;
					ID.IssuerSerial.IssuerRDN.Assign(ACertificate.IssuerRDN);
				}
			}
			catch
			{
				o = ID;
				SBUtils.__Global.FreeAndNil(ref o);
				ID = o as TElXMLCertID;
				throw;
			}
			return FCertIDs.Add(ID);
		}
		
		public int HasCertificate(TElX509Certificate ACertificate)
		{
			return this.HasCertificate(ACertificate, false);
		}

		public int Add(TElXMLCertID ACertID)
		{
			int result = 0;
			if (ACertID != null)
			{
				result = FCertIDs.Add(ACertID);
			}
			else
			{
				result = -1;
			}
			return result;
		}
		
		/// <summary>
		/// ArrayList.Insert accepts Index from 0 up to Count inclusive and throws
		/// ArgumentOutOfRangeException outside that range.
		/// </summary>
		public void Insert(int Index, TElXMLCertID ACertID)
		{
			FCertIDs.Insert(Index, (Object)ACertID);
		}
		
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
			{
				FCertIDs.RemoveAt(Index);
			}
			else
			{
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", new object[]{Index}));
			}
		}
		
		public void Clear()
		{
			FCertIDs.Clear();
		}
		
		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		/// <summary>
		/// Read-only indexer published under the name CertIDs; it throws EElXMLAdESError for
		/// out-of-range indexes through GetCertID.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CertIDs")]
		public TElXMLCertID this[int Index]
		{
			get
			{
				return GetCertID(Index);
			}
		}
	}
}
