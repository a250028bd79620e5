using System;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using SBRDN;
using SBUtils;
using SBX509;

namespace SBCRL
{
	[ComVisible(true)]
	public class EElCRLError : ESecureBlackboxError
	{
		public EElCRLError(string Message) : base(Message)
		{
		}
	}

	[ComVisible(true)]
	public class TElCRLNumberCRLExtension
	{
		public int Number;
	}

	[ComVisible(true)]
	public class TElCRLExtensions
	{
		public readonly TElCRLNumberCRLExtension CRLNumber = new TElCRLNumberCRLExtension();
	}

	/// <summary>An X.509 CRL parsed with BouncyCastle.</summary>
	[ComVisible(true)]
	public class TElCertificateRevocationList : TSBComponentBase
	{
		private X509Crl FCrl;
		private byte[] FBinary = SBUtils.__Global.EmptyArray;
		private readonly TElRelativeDistinguishedName FIssuer = new TElRelativeDistinguishedName();
		private TElCRLExtensions FExtensions = new TElCRLExtensions();

		public TElCertificateRevocationList(TSBComponentBase Owner) : base(Owner)
		{
		}

		public TElRelativeDistinguishedName Issuer
		{
			get { return FIssuer; }
		}

		public DateTime ThisUpdate
		{
			// DateTime.MinValue until a CRL has been loaded.
			get { return FCrl == null ? DateTime.MinValue : FCrl.ThisUpdate.ToUniversalTime(); }
		}

		public TElCRLExtensions Extensions
		{
			get { return FExtensions; }
		}

		/// <summary>Reads a DER CRL; returns 0, throws EElCRLError on bad data.</summary>
		public int LoadFromBuffer(byte[] Buffer)
		{
			X509Crl crl;
			try
			{
				// Any parse error becomes an EElCRLError. The fields are set only after a
				// successful parse, so a failed load leaves the previous CRL in place.
				crl = new X509Crl(CertificateList.GetInstance(Asn1Object.FromByteArray(Buffer)));
			}
			catch (Exception e)
			{
				throw new EElCRLError("Invalid CRL data: " + e.Message);
			}
			FCrl = crl;
			// FBinary holds the encoding as BouncyCastle returns it. SaveToBuffer, SameCRL and
			// Assign all work from these bytes.
			FBinary = crl.GetEncoded();
			FIssuer.LoadFromName(crl.IssuerDN);
			// A fresh extensions object, so a CRL without a CRL number reads 0 and not the number
			// of the previous load.
			FExtensions = new TElCRLExtensions();
			Asn1OctetString num = crl.GetExtensionValue(X509Extensions.CrlNumber);
			if (num != null)
				FExtensions.CRLNumber.Number = DerInteger.GetInstance(X509ExtensionUtilities.FromExtensionValue(num)).IntValueExact;
			return 0;
		}

		/// <summary>False with the needed size in Size when Buffer is too short.</summary>
		public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			bool fits = Buffer != null && Buffer.Length >= FBinary.Length;
			// Size is always set, so a call with a null Buffer returns the needed size.
			Size = FBinary.Length;
			if (fits)
				Array.Copy(FBinary, Buffer, FBinary.Length);
			return fits;
		}

		/// <summary>Same issuer and CRL number; with CheckUpdateTime the same ThisUpdate too.</summary>
		public bool SameCRL(TElCertificateRevocationList CRL, bool CheckUpdateTime)
		{
			if (CRL == null)
				return false;
			// Byte-identical encodings are the same CRL without comparing any fields.
			if (SBUtils.__Global.CompareContent(FBinary, CRL.FBinary))
				return true;
			return SBRDN.__Global.NonstrictCompareRDNAsStrings(FIssuer, CRL.FIssuer)
				&& FExtensions.CRLNumber.Number == CRL.FExtensions.CRLNumber.Number
				&& (!CheckUpdateTime || ThisUpdate == CRL.ThisUpdate);
		}

		internal void Assign(TElCertificateRevocationList Source)
		{
			// The copy is rebuilt from the encoded bytes, so it shares no parsed objects with
			// Source.
			LoadFromBuffer(Source.FBinary);
		}

		/// <summary>True when Issuer's key verifies the CRL's signature.</summary>
		internal bool IsSignedBy(TElX509Certificate Issuer)
		{
			try
			{
				// BouncyCastle throws when the signature does not verify, and any exception is
				// taken as false.
				FCrl.Verify(Issuer.BCCertificate.GetPublicKey());
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>The revocation date of the certificate with this serial number, or null.</summary>
		internal DateTime? RevocationDate(TElX509Certificate Cert)
		{
			// The lookup uses the serial number only. The caller has to make sure the CRL belongs
			// to the certificate's issuer.
			X509CrlEntry e = FCrl.GetRevokedCertificate(Cert.BCCertificate.SerialNumber);
			return e == null ? (DateTime?)null : e.RevocationDate.ToUniversalTime();
		}
	}
}
