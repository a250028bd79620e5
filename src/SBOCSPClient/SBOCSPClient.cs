using System;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using SBRDN;
using SBUtils;
using SBX509;

namespace SBOCSPClient
{
	[ComVisible(true)]
	public class EElOCSPError : ESecureBlackboxError
	{
		public EElOCSPError(string Message) : base(Message)
		{
		}
	}

	/// <summary>Who signed an OCSP response: a name, or the SHA-1 hash of the responder's key.</summary>
	[ComVisible(true)]
	public class TElOCSPResponderID
	{
		public readonly TElRelativeDistinguishedName Name = new TElRelativeDistinguishedName();
		public byte[] SHA1KeyHash = SBUtils.__Global.EmptyArray;
	}

	/// <summary>An OCSP response (the OCSPResponse structure, or a bare BasicOCSPResponse) parsed with BouncyCastle.</summary>
	[ComVisible(true)]
	public class TElOCSPResponse : TSBDisposableBase
	{
		private byte[] FBinary = SBUtils.__Global.EmptyArray;
		private BasicOcspResp FBasic;
		private TElOCSPResponderID FResponderID = new TElOCSPResponderID();

		public TElOCSPResponderID ResponderID
		{
			get { return FResponderID; }
		}

		public DateTime ProducedAt
		{
			get { return FBasic == null ? DateTime.MinValue : FBasic.ProducedAt.ToUniversalTime(); }
		}

		internal BasicOcspResp Basic
		{
			get { return FBasic; }
		}

		/// <summary>Reads a DER response; returns 0, throws EElOCSPError on bad data or an unsuccessful status.</summary>
		public int Load(byte[] Buffer, int StartIndex, int Count)
		{
			byte[] data = SBUtils.__Global.Copy(Buffer, StartIndex, Count);
			BasicOcspResp basic;
			try
			{
				Asn1Sequence seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(data));
				if (seq[0] is DerEnumerated)
				{
					OcspResp r = new OcspResp(OcspResponse.GetInstance(seq));
					if (r.Status != OcspRespStatus.Successful)
						throw new EElOCSPError("OCSP response status " + r.Status);
					basic = r.GetResponseObject() as BasicOcspResp;
					if (basic == null)
						throw new EElOCSPError("Unsupported OCSP response type");
				}
				else
					basic = new BasicOcspResp(BasicOcspResponse.GetInstance(seq));
			}
			catch (EElOCSPError)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new EElOCSPError("Invalid OCSP response: " + e.Message);
			}
			FBinary = data;
			FBasic = basic;
			FResponderID = new TElOCSPResponderID();
			ResponderID rid = basic.ResponderId.ToAsn1Object();
			if (rid.Name != null)
				FResponderID.Name.LoadFromName(rid.Name);
			else
				FResponderID.SHA1KeyHash = rid.GetKeyHash();
			return 0;
		}

		/// <summary>Writes the loaded encoding at StartIndex; false with the needed size when Buffer is too short.</summary>
		public bool Save(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool fits = Buffer != null && Buffer.Length - StartIndex >= FBinary.Length;
			Size = FBinary.Length;
			if (fits)
				Array.Copy(FBinary, 0, Buffer, StartIndex, FBinary.Length);
			return fits;
		}

		public void Assign(TElOCSPResponse Source)
		{
			if (Source.FBasic == null)
			{
				FBinary = SBUtils.__Global.EmptyArray;
				FBasic = null;
				FResponderID = new TElOCSPResponderID();
			}
			else
				Load(Source.FBinary, 0, Source.FBinary.Length);
		}

		/// <summary>True when both hold the same signed response data.</summary>
		public bool EqualsTo(TElOCSPResponse Other)
		{
			if (Other == null || FBasic == null || Other.FBasic == null)
				return Other != null && FBasic == Other.FBasic;
			return SBUtils.__Global.CompareContent(FBasic.GetTbsResponseData(), Other.FBasic.GetTbsResponseData());
		}

		/// <summary>The status of Cert (issued by Issuer): null when the response doesn't name it, else its revocation date or DateTime.MaxValue when good.</summary>
		internal DateTime? CertificateStatus(TElX509Certificate Cert, TElX509Certificate Issuer)
		{
			foreach (SingleResp s in FBasic.Responses)
			{
				CertificateID id = s.GetCertID();
				if (!id.SerialNumber.Equals(Cert.BCCertificate.SerialNumber))
					continue;
				try
				{
					if (!id.MatchesIssuer(Issuer.BCCertificate))
						continue;
				}
				catch (OcspException)
				{
					continue;
				}
				object st = s.GetCertStatus();
				if (st == Org.BouncyCastle.Ocsp.CertificateStatus.Good)
					return DateTime.MaxValue;
				RevokedStatus rs = st as RevokedStatus;
				return rs != null ? rs.RevocationTime.ToUniversalTime() : (DateTime?)null;
			}
			return null;
		}

		/// <summary>True when Signer's key verifies the response.</summary>
		internal bool IsSignedBy(TElX509Certificate Signer)
		{
			try
			{
				return FBasic.Verify(Signer.BCCertificate.GetPublicKey());
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>The certificates carried in the response.</summary>
		internal byte[][] CertificatesDER()
		{
			var certs = FBasic.GetCerts();
			byte[][] r = new byte[certs.Length][];
			for (int i = 0; i < certs.Length; i++)
				r[i] = certs[i].GetEncoded();
			return r;
		}
	}
}
