using System;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

namespace SBRSA
{
	[ComVisible(true)]
	public sealed class __Global
	{
		private __Global()
		{
		}

		/// <summary>
		/// DER public key of a modulus and exponent: a SubjectPublicKeyInfo with AlgOID (NULL
		/// parameters), or the bare RSAPublicKey when InnerValuesOnly. False with the needed size
		/// in OutSize when OutBuffer is too short.
		/// </summary>
		public static bool EncodePublicKey(byte[] Modulus, byte[] PublicExponent, byte[] AlgOID,
			ref byte[] OutBuffer, ref int OutSize, bool InnerValuesOnly)
		{
			RsaPublicKeyStructure key = new RsaPublicKeyStructure(new BigInteger(1, Modulus), new BigInteger(1, PublicExponent));
			byte[] enc = InnerValuesOnly ? key.GetDerEncoded()
				: new SubjectPublicKeyInfo(new AlgorithmIdentifier(new DerObjectIdentifier(SBUtils.__Global.OIDToStr(AlgOID)), DerNull.Instance), key).GetDerEncoded();
			bool fits = OutBuffer != null && OutBuffer.Length >= enc.Length;
			OutSize = enc.Length;
			if (fits)
				Array.Copy(enc, OutBuffer, enc.Length);
			return fits;
		}
	}
}
