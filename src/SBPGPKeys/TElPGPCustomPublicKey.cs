using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using SBPGPExceptions;
using SBPGPUtils;

namespace SBPGPKeys
{
	/// <summary>An OpenPGP public key or subkey; the key packet is parsed by BouncyCastle.</summary>
	[ComVisible(true)]
	public class TElPGPCustomPublicKey : IDisposable
	{
		protected internal PgpPublicKey FKeyData;
		protected internal TElPGPCustomSecretKey FSecretKey;
		protected internal bool FEnabled = true;

		/// <summary>The 8-byte key ID (low 64 bits of the fingerprint).</summary>
		public byte[] KeyID()
		{
			byte[] Result = new byte[8];
			ulong ID = (ulong)FKeyData.KeyId;
			for (int i = 0; i < 8; i++)
				Result[i] = (byte)(ID >> (56 - 8 * i));
			return Result;
		}

		/// <summary>Encrypts session key data with PKCS#1 v1.5 padding (RSA) or ElGamal (RFC 4880, 5.1).</summary>
		public TSBPGPEncryptedSymmetricKey Encrypt(byte[] Data)
		{
			AsymmetricKeyParameter Key = FKeyData.GetKey();
			if (Key is RsaKeyParameters)
			{
				IAsymmetricBlockCipher C = new Pkcs1Encoding(new RsaEngine());
				C.Init(true, new ParametersWithRandom(Key, new SecureRandom()));
				return new TSBPGPEncryptedSymmetricKey(C.ProcessBlock(Data, 0, Data.Length));
			}
			if (Key is ElGamalKeyParameters)
			{
				IAsymmetricBlockCipher C = new Pkcs1Encoding(new ElGamalEngine());
				C.Init(true, new ParametersWithRandom(Key, new SecureRandom()));
				byte[] Out = C.ProcessBlock(Data, 0, Data.Length);
				int Half = Out.Length / 2;
				return new TSBPGPEncryptedSymmetricKey(SBUtils.__Global.Copy(Out, 0, Half), SBUtils.__Global.Copy(Out, Half, Half));
			}
			throw new EElPGPUnsupportedAlgorithmException(string.Format("Unsupported public key algorithm : {0}", PublicKeyAlgorithm));
		}

		/// <summary>The key as RSA or DSA key material (null for other algorithms); the caller owns it.</summary>
		public SBPublicKeyCrypto.TElPublicKeyMaterial ExportKeyMaterial()
		{
			return __Global.KeyMaterial(FKeyData.GetKey(), null);
		}

		public virtual void Dispose()
		{
		}

		public int PublicKeyAlgorithm
		{
			get { return (int)FKeyData.Algorithm; }
		}

		public bool Enabled
		{
			get { return FEnabled; }
			set { FEnabled = value; }
		}
	}

	internal static class __Global
	{
		/// <summary>RSA or DSA key material holding Public and, when given, Secret; null for other kinds.</summary>
		internal static SBPublicKeyCrypto.TElPublicKeyMaterial KeyMaterial(AsymmetricKeyParameter Public, AsymmetricKeyParameter Secret)
		{
			SBPublicKeyCrypto.TElPublicKeyMaterial Result;
			if (Public is RsaKeyParameters)
				Result = new SBPublicKeyCrypto.TElRSAKeyMaterial();
			else if (Public is DsaPublicKeyParameters)
				Result = new SBPublicKeyCrypto.TElDSAKeyMaterial();
			else
				return null;
			Result.SetKeys(Public, Secret);
			return Result;
		}
	}

	[ComVisible(true)]
	public class TElPGPPublicSubkey : TElPGPCustomPublicKey
	{
		public TElPGPSecretSubkey SecretKey
		{
			get { return FSecretKey as TElPGPSecretSubkey; }
		}
	}

	/// <summary>A primary public key with its subkeys.</summary>
	[ComVisible(true)]
	public class TElPGPPublicKey : TElPGPCustomPublicKey
	{
		protected internal List<TElPGPPublicSubkey> FSubkeys = new List<TElPGPPublicSubkey>();

		/// <summary>Takes the primary key and subkeys of a BouncyCastle public key ring.</summary>
		internal void Assign(PgpPublicKeyRing Ring)
		{
			FSubkeys.Clear();
			foreach (PgpPublicKey K in Ring.GetPublicKeys())
			{
				if (K.IsMasterKey)
					FKeyData = K;
				else
					FSubkeys.Add(new TElPGPPublicSubkey() { FKeyData = K });
			}
		}

		public int SubkeyCount
		{
			get { return FSubkeys.Count; }
		}

		[System.Runtime.CompilerServices.IndexerName("Subkeys")]
		public TElPGPPublicSubkey this[int Index]
		{
			get { return FSubkeys[Index]; }
		}

		public TElPGPSecretKey SecretKey
		{
			get { return FSecretKey as TElPGPSecretKey; }
		}
	}
}
