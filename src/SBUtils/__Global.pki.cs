using System;
using Org.BouncyCastle.Asn1;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

namespace SBUtils
{
	/// <summary>OID text conversion, DSA signature encoding and the certificate name OIDs.</summary>
	public sealed partial class __Global
	{
		public static readonly byte[] SB_CERT_OID_COMMON_NAME = StrToOID("2.5.4.3");
		public static readonly byte[] SB_CERT_OID_COUNTRY = StrToOID("2.5.4.6");
		public static readonly byte[] SB_CERT_OID_LOCALITY = StrToOID("2.5.4.7");
		public static readonly byte[] SB_CERT_OID_STATE_OR_PROVINCE = StrToOID("2.5.4.8");
		public static readonly byte[] SB_CERT_OID_STREET_ADDRESS = StrToOID("2.5.4.9");
		public static readonly byte[] SB_CERT_OID_ORGANIZATION = StrToOID("2.5.4.10");
		public static readonly byte[] SB_CERT_OID_ORGANIZATION_UNIT = StrToOID("2.5.4.11");
		public static readonly byte[] SB_CERT_OID_EMAIL = StrToOID("1.2.840.113549.1.9.1");
		public static readonly byte[] SB_CERT_OID_DOMAIN_COMPONENT = StrToOID("0.9.2342.19200300.100.1.25");
		public static readonly byte[] SB_CERT_OID_USER_ID = StrToOID("0.9.2342.19200300.100.1.1");

		/// <summary>Dotted text of an OID given as DER content bytes; "" when it can't be read.</summary>
		public static string OIDToStr(byte[] OID)
		{
			if (OID == null || OID.Length == 0)
				return "";
			try
			{
				byte[] der = new DerOctetString(OID).GetEncoded();
				der[0] = 6;
				return ((DerObjectIdentifier)Asn1Object.FromByteArray(der)).Id;
			}
			catch (Exception)
			{
				return "";
			}
		}

		/// <summary>DER content bytes of a dotted OID; throws on malformed text.</summary>
		public static byte[] StrToOID(string Str)
		{
			byte[] der = new DerObjectIdentifier(Str.Trim()).GetEncoded();
			return ((Asn1OctetString)Asn1Object.FromByteArray(ReTag(der, 4))).GetOctets();
		}

		private static byte[] ReTag(byte[] Der, byte Tag)
		{
			byte[] r = (byte[])Der.Clone();
			r[0] = Tag;
			return r;
		}

		/// <summary>
		/// DER SEQUENCE { INTEGER r, INTEGER s } into Blob; false with the needed size in
		/// BlobSize when Blob is too short.
		/// </summary>
		public static bool EncodeDSASignature(byte[] R, byte[] S, ref byte[] Blob, ref int BlobSize)
		{
			byte[] enc = new DerSequence(new DerInteger(new BigInteger(1, R ?? EmptyArray)),
				new DerInteger(new BigInteger(1, S ?? EmptyArray))).GetEncoded();
			bool fits = Blob != null && Blob.Length >= enc.Length;
			BlobSize = enc.Length;
			if (fits)
				Array.Copy(enc, Blob, enc.Length);
			return fits;
		}

		/// <summary>
		/// Reads r and s (unsigned, big-endian) from a DER DSA signature; false with the needed
		/// sizes when the buffers are too short or the blob is malformed (sizes 0).
		/// </summary>
		public static bool DecodeDSASignature(byte[] Blob, ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
		{
			byte[] r, s;
			try
			{
				Asn1Sequence seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(Blob));
				if (seq.Count != 2)
					throw new FormatException();
				r = DerInteger.GetInstance(seq[0]).Value.ToByteArrayUnsigned();
				s = DerInteger.GetInstance(seq[1]).Value.ToByteArrayUnsigned();
			}
			catch (Exception)
			{
				RSize = 0;
				SSize = 0;
				return false;
			}
			bool fits = R != null && S != null && R.Length >= r.Length && S.Length >= s.Length;
			RSize = r.Length;
			SSize = s.Length;
			if (fits)
			{
				Array.Copy(r, R, r.Length);
				Array.Copy(s, S, s.Length);
			}
			return fits;
		}
	}
}
