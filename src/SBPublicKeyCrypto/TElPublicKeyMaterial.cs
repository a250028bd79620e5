using System;
using System.IO;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using SBCryptoProv;
using SBUtils;

namespace SBPublicKeyCrypto
{
	[ComVisible(true)]
	public class EElPublicKeyCryptoError : ESecureBlackboxError
	{
		public EElPublicKeyCryptoError(string Message) : base(Message)
		{
		}
	}

	/// <summary>
	/// A public key with its optional secret part, held as BouncyCastle key parameters.
	/// LoadPublic reads a DER (or, with PEMEncode, PEM) SubjectPublicKeyInfo; LoadSecret a PKCS#8
	/// or PKCS#1 private key.
	/// </summary>
	[ComVisible(true)]
	public abstract class TElPublicKeyMaterial : TSBDisposableBase
	{
		/// <summary>
		/// FPublic and FSecret are null or of a kind Accepts allows, and the typed getters in
		/// subclasses cast on that.
		/// </summary>
		protected AsymmetricKeyParameter FPublic;
		protected AsymmetricKeyParameter FSecret;
		protected TElCustomCryptoProviderManager FCryptoProviderManager;
		protected TElCustomCryptoProvider FCryptoProvider;
		/// <summary>Counts key changes, so kept crypto results of an older key aren't reused.</summary>
		internal int Version;

		protected TElPublicKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			FCryptoProviderManager = Manager;
			FCryptoProvider = Prov;
		}

		/// <summary>When set, LoadPublic and LoadSecret expect PEM text.</summary>
		public bool PEMEncode { get; set; }

		public bool PublicKey
		{
			get { return FPublic != null; }
		}

		public bool SecretKey
		{
			get { return FSecret != null; }
		}

		internal AsymmetricKeyParameter PublicParams
		{
			get { return FPublic; }
		}

		internal AsymmetricKeyParameter SecretParams
		{
			get { return FSecret; }
		}

		/// <summary>Copies the key of a material of the same kind.</summary>
		public virtual void Assign(TElPublicKeyMaterial Source)
		{
			// Source must be this class or derived from it, so overrides can cast it. Key
			// parameter objects are shared by reference, not copied. Version moves, so results
			// kept for the old key aren't reused.
			if (Source == null || !GetType().IsInstanceOfType(Source))
				throw new EElPublicKeyCryptoError("Invalid key material");
			FPublic = Source.FPublic;
			FSecret = Source.FSecret;
			PEMEncode = Source.PEMEncode;
			Version++;
		}

		public virtual void LoadPublic(byte[] Buffer, int StartIndex, int Count)
		{
			byte[] der = Unpem(Buffer, StartIndex, Count);
			try
			{
				SetKeys(PublicKeyFactory.CreateKey(SubjectPublicKeyInfo.GetInstance(Asn1Object.FromByteArray(der))), null);
			}
			catch (EElPublicKeyCryptoError)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new EElPublicKeyCryptoError("Invalid public key: " + e.Message);
			}
		}

		public virtual void LoadSecret(byte[] Buffer, int StartIndex, int Count)
		{
			byte[] der = Unpem(Buffer, StartIndex, Count);
			AsymmetricKeyParameter secret;
			try
			{
				Asn1Sequence seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(der));
				// Nine elements is a PKCS#1 RSAPrivateKey: version, n, e, d, p, q, d mod (p-1), d
				// mod (q-1) and q^-1 mod p. A PKCS#8 PrivateKeyInfo has fewer, so anything else is
				// read as PKCS#8.
				if (seq.Count == 9)
				{
					RsaPrivateKeyStructure k = RsaPrivateKeyStructure.GetInstance(seq);
					secret = new RsaPrivateCrtKeyParameters(k.Modulus, k.PublicExponent, k.PrivateExponent,
						k.Prime1, k.Prime2, k.Exponent1, k.Exponent2, k.Coefficient);
				}
				else
					secret = PrivateKeyFactory.CreateKey(PrivateKeyInfo.GetInstance(seq));
			}
			catch (Exception e)
			{
				throw new EElPublicKeyCryptoError("Invalid secret key: " + e.Message);
			}
			// This sits outside the try, so a key of the wrong kind raises "Unsupported key type"
			// rather than "Invalid secret key". The public part is derived from the secret one,
			// and PublicOf may give null.
			SetKeys(PublicOf(secret), secret);
		}

		private byte[] Unpem(byte[] Buffer, int StartIndex, int Count)
		{
			byte[] data = SBUtils.__Global.Copy(Buffer, StartIndex, Count);
			if (!PEMEncode)
				return data;
			// PEM text is read as ASCII and only the first block is taken. Its label isn't
			// checked, so the DER parser decides what the block holds.
			using (StringReader r = new StringReader(System.Text.Encoding.ASCII.GetString(data)))
			{
				var obj = new PemReader(r).ReadPemObject();
				if (obj == null)
					throw new EElPublicKeyCryptoError("Invalid PEM data");
				return obj.Content;
			}
		}

		/// <summary>Checks the kind of key and keeps it; Public may be null for a secret key alone.</summary>
		internal virtual void SetKeys(AsymmetricKeyParameter Public, AsymmetricKeyParameter Secret)
		{
			// When both parts are given, the secret part decides the kind. With both null, Accepts
			// gets null and the call throws, since type checks fail on null.
			if (!Accepts(Secret ?? Public))
				throw new EElPublicKeyCryptoError("Unsupported key type");
			FPublic = Public;
			FSecret = Secret;
			Version++;
		}

		protected abstract bool Accepts(AsymmetricKeyParameter Key);

		/// <summary>
		/// This default is for kinds whose public part can't be derived; the material then holds
		/// the secret key alone.
		/// </summary>
		protected virtual AsymmetricKeyParameter PublicOf(AsymmetricKeyParameter Secret)
		{
			return null;
		}

		/// <summary>
		/// Null gives an empty array. The bytes are big-endian without a sign byte, so 128 gives
		/// 80, not 00 80.
		/// </summary>
		protected static byte[] Unsigned(BigInteger Value)
		{
			return Value == null ? SBUtils.__Global.EmptyArray : Value.ToByteArrayUnsigned();
		}

		/// <summary>
		/// Sign 1 reads the bytes as a non-negative big-endian number, so FF gives 255, not -1.
		/// </summary>
		protected static BigInteger Big(byte[] Buffer, int StartIndex, int Count)
		{
			return new BigInteger(1, SBUtils.__Global.Copy(Buffer, StartIndex, Count));
		}
	}

	[ComVisible(true)]
	public class TElRSAKeyMaterial : TElPublicKeyMaterial
	{
		public TElRSAKeyMaterial() : this(null, null)
		{
		}

		public TElRSAKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			StrLabel = "";
		}

		/// <summary>Hash of the OAEP encoding.</summary>
		public int HashAlgorithm { get; set; }

		/// <summary>OAEP label (its characters' low bytes).</summary>
		public string StrLabel { get; set; }

		public byte[] PublicModulus
		{
			// The cast holds because Accepts admits only RsaKeyParameters.
			get { return FPublic == null ? SBUtils.__Global.EmptyArray : Unsigned(((RsaKeyParameters)FPublic).Modulus); }
		}

		public byte[] PublicExponent
		{
			get { return FPublic == null ? SBUtils.__Global.EmptyArray : Unsigned(((RsaKeyParameters)FPublic).Exponent); }
		}

		public override void Assign(TElPublicKeyMaterial Source)
		{
			base.Assign(Source);
			HashAlgorithm = ((TElRSAKeyMaterial)Source).HashAlgorithm;
			StrLabel = ((TElRSAKeyMaterial)Source).StrLabel;
		}

		protected override bool Accepts(AsymmetricKeyParameter Key)
		{
			return Key is RsaKeyParameters;
		}

		protected override AsymmetricKeyParameter PublicOf(AsymmetricKeyParameter Secret)
		{
			RsaPrivateCrtKeyParameters k = Secret as RsaPrivateCrtKeyParameters;
			// Only a CRT key carries the public exponent; any other RSA secret key is kept without
			// a public part.
			return k == null ? null : new RsaKeyParameters(false, k.Modulus, k.PublicExponent);
		}
	}

	[ComVisible(true)]
	public class TElDSAKeyMaterial : TElPublicKeyMaterial
	{
		public TElDSAKeyMaterial() : this(null, null)
		{
		}

		public TElDSAKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
		}

		private DsaParameters Params
		{
			// Domain parameters come from the public key, else from the secret key. With neither
			// set this is null, and P, Q and G give empty arrays.
			get { return ((DsaKeyParameters)(FPublic ?? FSecret))?.Parameters; }
		}

		public byte[] P
		{
			get { return Unsigned(Params?.P); }
		}

		public byte[] Q
		{
			get { return Unsigned(Params?.Q); }
		}

		public byte[] G
		{
			get { return Unsigned(Params?.G); }
		}

		public byte[] Y
		{
			get { return FPublic == null ? SBUtils.__Global.EmptyArray : Unsigned(((DsaPublicKeyParameters)FPublic).Y); }
		}

		public int QBits
		{
			get { return Params == null ? 0 : Params.Q.BitLength; }
		}

		public void ImportPublicKey(byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize,
			byte[] G, int GIndex, int GSize, byte[] Y, int YIndex, int YSize)
		{
			DsaParameters prm = new DsaParameters(Big(P, PIndex, PSize), Big(Q, QIndex, QSize), Big(G, GIndex, GSize));
			SetKeys(new DsaPublicKeyParameters(Big(Y, YIndex, YSize), prm), null);
		}

		protected override bool Accepts(AsymmetricKeyParameter Key)
		{
			return Key is DsaKeyParameters;
		}

		protected override AsymmetricKeyParameter PublicOf(AsymmetricKeyParameter Secret)
		{
			DsaPrivateKeyParameters k = (DsaPrivateKeyParameters)Secret;
			// The public value is y = g^x mod p.
			return new DsaPublicKeyParameters(k.Parameters.G.ModPow(k.X, k.Parameters.P), k.Parameters);
		}
	}

	/// <summary>
	/// A GOST R 34.10-2001 key: Q is the raw public key (X then Y, each 32 bytes little-endian),
	/// ParamSet names the curve; the key is rebuilt from them when used.
	/// </summary>
	[ComVisible(true)]
	public class TElGOST2001KeyMaterial : TElPublicKeyMaterial
	{
		private byte[] FQ = SBUtils.__Global.EmptyArray;

		public TElGOST2001KeyMaterial() : this(null, null)
		{
		}

		public TElGOST2001KeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			ParamSet = SBConstants.__Global.SB_OID_EC_GOST_CP_A;
			DigestParamSet = SBConstants.__Global.SB_OID_GOST_R3411_1994_PARAM_CP;
			EncryptionParamSet = SBConstants.__Global.SB_OID_GOST_28147_1989_PARAM_CP_A;
		}

		public byte[] ParamSet { get; set; }

		public byte[] DigestParamSet { get; set; }

		public byte[] EncryptionParamSet { get; set; }

		public byte[] Q
		{
			get { return FQ; }
		}

		public override void Assign(TElPublicKeyMaterial Source)
		{
			base.Assign(Source);
			TElGOST2001KeyMaterial s = (TElGOST2001KeyMaterial)Source;
			FQ = SBUtils.__Global.CloneBuffer(s.FQ);
			ParamSet = SBUtils.__Global.CloneBuffer(s.ParamSet);
			DigestParamSet = SBUtils.__Global.CloneBuffer(s.DigestParamSet);
			EncryptionParamSet = SBUtils.__Global.CloneBuffer(s.EncryptionParamSet);
		}

		/// <summary>Reads the raw 64-byte public key (or a DER OCTET STRING holding it).</summary>
		public override void LoadPublic(byte[] Buffer, int StartIndex, int Count)
		{
			byte[] q = SBUtils.__Global.Copy(Buffer, StartIndex, Count);
			// This is a DER OCTET STRING of 64 bytes: tag 04, length 64, then the raw key.
			if (q.Length == 66 && q[0] == 4 && q[1] == 64)
				q = SBUtils.__Global.Copy(q, 2, 64);
			if (q.Length != 64)
				throw new EElPublicKeyCryptoError("Invalid public key");
			FQ = q;
			// The BouncyCastle parameters are dropped here; PublicEC rebuilds the key from FQ and
			// ParamSet when it is needed.
			FPublic = null;
			FSecret = null;
			Version++;
		}

		internal override void SetKeys(AsymmetricKeyParameter Public, AsymmetricKeyParameter Secret)
		{
			// Base runs first, so the kind is checked before the casts below. ParamSet always
			// follows the key, while the digest and encryption sets keep their old values when the
			// key names none.
			base.SetKeys(Public, Secret);
			ECGost3410Parameters prm = ((ECKeyParameters)(Secret ?? Public)).Parameters as ECGost3410Parameters;
			if (prm != null)
			{
				ParamSet = Oid(prm.PublicKeyParamSet);
				DigestParamSet = Oid(prm.DigestParamSet) ?? DigestParamSet;
				EncryptionParamSet = Oid(prm.EncryptionParamSet) ?? EncryptionParamSet;
			}
			FQ = Secret == null && Public == null ? SBUtils.__Global.EmptyArray : RawQ(((ECPublicKeyParameters)FPublic).Q);
		}

		private static byte[] Oid(DerObjectIdentifier Id)
		{
			return Id == null ? null : SBUtils.__Global.StrToOID(Id.Id);
		}

		private static byte[] RawQ(ECPoint Point)
		{
			// The point is normalized to get affine coordinates. BouncyCastle encodes each
			// coordinate big-endian at field size (32 bytes for these curves), and each is
			// reversed here to little-endian.
			ECPoint p = Point.Normalize();
			byte[] x = p.AffineXCoord.GetEncoded(), y = p.AffineYCoord.GetEncoded();
			Array.Reverse(x);
			Array.Reverse(y);
			return SBUtils.__Global.SBConcatBuffers(x, y);
		}

		internal ECDomainParameters Domain
		{
			get
			{
				// ParamSet holds OID bytes. An unknown set throws rather than giving a null curve.
				DerObjectIdentifier id = new DerObjectIdentifier(SBUtils.__Global.OIDToStr(ParamSet));
				var x9 = ECGost3410NamedCurves.GetByOid(id);
				if (x9 == null)
					throw new EElPublicKeyCryptoError("Unknown GOST parameter set");
				return new ECNamedDomainParameters(id, x9);
			}
		}

		internal ECPublicKeyParameters PublicEC
		{
			get
			{
				if (FQ.Length != 64)
					throw new EElPublicKeyCryptoError("No public key");
				// This is the inverse of RawQ: each 32-byte half is reversed back to big-endian.
				byte[] x = SBUtils.__Global.Copy(FQ, 0, 32), y = SBUtils.__Global.Copy(FQ, 32, 32);
				Array.Reverse(x);
				Array.Reverse(y);
				ECDomainParameters d = Domain;
				return new ECPublicKeyParameters(d.Curve.CreatePoint(new BigInteger(1, x), new BigInteger(1, y)), d);
			}
		}

		protected override bool Accepts(AsymmetricKeyParameter Key)
		{
			return Key is ECKeyParameters;
		}

		protected override AsymmetricKeyParameter PublicOf(AsymmetricKeyParameter Secret)
		{
			ECPrivateKeyParameters k = (ECPrivateKeyParameters)Secret;
			// The public point is Q = d·G.
			return new ECPublicKeyParameters(k.Parameters.G.Multiply(k.D).Normalize(), k.Parameters);
		}
	}

	/// <summary>A GOST R 34.10-94 key.</summary>
	[ComVisible(true)]
	public class TElGOST94KeyMaterial : TElPublicKeyMaterial
	{
		public TElGOST94KeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
		}

		protected override bool Accepts(AsymmetricKeyParameter Key)
		{
			return Key is Gost3410KeyParameters;
		}

		protected override AsymmetricKeyParameter PublicOf(AsymmetricKeyParameter Secret)
		{
			Gost3410PrivateKeyParameters k = (Gost3410PrivateKeyParameters)Secret;
			// The public value is y = a^x mod p, and the key's parameter set is kept.
			return new Gost3410PublicKeyParameters(k.Parameters.A.ModPow(k.X, k.Parameters.P), k.PublicKeyParamSet);
		}
	}
}
