using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using SBPGPConstants;
using SBPGPExceptions;
using SBPGPUtils;

namespace SBPGPKeys
{
	/// <summary>An OpenPGP secret key or subkey. Decrypt needs the passphrase that unlocks it (if protected).</summary>
	[ComVisible(true)]
	public class TElPGPCustomSecretKey : IDisposable
	{
		protected internal TElPGPCustomPublicKey FPublicKey;
		protected internal SBPGPEntities.TElPGPSecretKeyEntity FKey;
		protected internal string FPassphrase = "";
		protected internal PgpPrivateKey FPrivateKey;

		public TElPGPCustomSecretKey()
		{
			FKey = new SBPGPEntities.TElPGPSecretKeyEntity(false);
		}

		/// <summary>Copies the key data and passphrase of Source.</summary>
		public virtual void Assign(TElPGPCustomSecretKey Source)
		{
			FKey.FKey = Source.FKey.FKey;
			FPassphrase = Source.FPassphrase;
			FPrivateKey = Source.FPrivateKey;
			if (FPublicKey != null && Source.FPublicKey != null)
				FPublicKey.FKeyData = Source.FPublicKey.FKeyData;
		}

		public virtual void AssignTo(TElPGPCustomSecretKey Dest)
		{
			Dest.Assign(this);
		}

		internal void SetKeyData(PgpSecretKey Key)
		{
			FKey.FKey = Key;
			FPublicKey.FKeyData = Key.PublicKey;
			FPrivateKey = null;
			if (Key.KeyEncryptionAlgorithm == SymmetricKeyAlgorithmTag.Null)
				FPrivateKey = Key.ExtractPrivateKeyRaw(null);
		}

		/// <summary>True when the key is unprotected or the current passphrase unlocks it.</summary>
		public bool PassphraseValid()
		{
			return FPrivateKey != null;
		}

		/// <summary>Decrypts a public-key encrypted session key: algorithm byte, key, two-byte checksum.</summary>
		public byte[] Decrypt(TSBPGPEncryptedSymmetricKey Data)
		{
			if (FPrivateKey == null)
				throw new EElPGPInvalidPassphraseException("Invalid passphrase");
			AsymmetricKeyParameter Key = FPrivateKey.Key;
			if (Key is RsaKeyParameters)
			{
				IAsymmetricBlockCipher C = new Pkcs1Encoding(new RsaEngine());
				C.Init(false, Key);
				return C.ProcessBlock(Data.MPIs[0], 0, Data.MPIs[0].Length);
			}
			if (Key is ElGamalPrivateKeyParameters)
			{
				IAsymmetricBlockCipher C = new Pkcs1Encoding(new ElGamalEngine());
				C.Init(false, Key);
				int Size = (((ElGamalPrivateKeyParameters)Key).Parameters.P.BitLength + 7) / 8;
				byte[] In = new byte[2 * Size];
				Array.Copy(Data.MPIs[0], 0, In, Size - Data.MPIs[0].Length, Data.MPIs[0].Length);
				Array.Copy(Data.MPIs[1], 0, In, 2 * Size - Data.MPIs[1].Length, Data.MPIs[1].Length);
				return C.ProcessBlock(In, 0, In.Length);
			}
			throw new EElPGPUnsupportedAlgorithmException("Unsupported public key algorithm");
		}

		/// <summary>
		/// The key as RSA or DSA key material (null for other algorithms), with its secret part
		/// unless PublicOnly; the secret part needs the key unlocked. The caller owns the result.
		/// </summary>
		public SBPublicKeyCrypto.TElPublicKeyMaterial ExportKeyMaterial(bool PublicOnly)
		{
			if (!PublicOnly && FPrivateKey == null)
				throw new EElPGPInvalidPassphraseException("Invalid passphrase");
			return __Global.KeyMaterial(FPublicKey.FKeyData.GetKey(), PublicOnly ? null : FPrivateKey.Key);
		}

		public virtual void Dispose()
		{
		}

		/// <summary>Setting it unlocks the key when the passphrase is right (UTF-8, as RFC 4880 advises).</summary>
		public string Passphrase
		{
			get { return FPassphrase; }
			set
			{
				FPassphrase = value ?? "";
				PgpSecretKey K = FKey.FKey;
				if (K == null || K.KeyEncryptionAlgorithm == SymmetricKeyAlgorithmTag.Null)
					return;
				try
				{
					FPrivateKey = FPassphrase.Length == 0 ? null : K.ExtractPrivateKeyUtf8(FPassphrase.ToCharArray());
				}
				catch (PgpException)
				{
					FPrivateKey = null;
				}
			}
		}

		/// <summary>How the key's secret part is protected: by its S2K usage and S2K type.</summary>
		public TSBPGPProtectionType Protection
		{
			get
			{
				PgpSecretKey K = FKey.FKey;
				if (K == null || K.KeyEncryptionAlgorithm == SymmetricKeyAlgorithmTag.Null)
					return TSBPGPProtectionType.ptNone;
				switch (K.S2k.Type)
				{
					case S2k.Simple: return TSBPGPProtectionType.ptLow;
					case S2k.Salted: return TSBPGPProtectionType.ptNormal;
					default: return TSBPGPProtectionType.ptHigh;
				}
			}
		}
	}

	/// <summary>A primary secret key with its secret subkeys and its public key.</summary>
	[ComVisible(true)]
	public class TElPGPSecretKey : TElPGPCustomSecretKey
	{
		protected internal List<TElPGPSecretSubkey> FSubkeys = new List<TElPGPSecretSubkey>();

		public TElPGPSecretKey()
		{
			FPublicKey = new TElPGPPublicKey();
			FPublicKey.FSecretKey = this;
		}

		internal void Assign(PgpSecretKeyRing Ring)
		{
			FSubkeys.Clear();
			TElPGPPublicKey Pub = PublicKey;
			Pub.FSubkeys.Clear();
			foreach (PgpSecretKey K in Ring.GetSecretKeys())
			{
				if (K.IsMasterKey)
					SetKeyData(K);
				else
				{
					TElPGPSecretSubkey Sub = new TElPGPSecretSubkey();
					Sub.FSupkey = this;
					Sub.SetKeyData(K);
					FSubkeys.Add(Sub);
					Pub.FSubkeys.Add(Sub.PublicKey);
				}
			}
		}

		public override void Assign(TElPGPCustomSecretKey Source)
		{
			base.Assign(Source);
			TElPGPSecretKey S = Source as TElPGPSecretKey;
			if (S == null)
				throw new EElPGPInvalidTypeCastException("Invalid type cast");
			FSubkeys.Clear();
			PublicKey.FSubkeys.Clear();
			foreach (TElPGPSecretSubkey Src in S.FSubkeys)
			{
				TElPGPSecretSubkey Sub = new TElPGPSecretSubkey();
				Src.AssignTo(Sub);
				Sub.FSupkey = this;
				FSubkeys.Add(Sub);
				PublicKey.FSubkeys.Add(Sub.PublicKey);
			}
		}

		public int SubkeyCount
		{
			get { return FSubkeys.Count; }
		}

		[System.Runtime.CompilerServices.IndexerName("Subkeys")]
		public TElPGPSecretSubkey this[int Index]
		{
			get { return FSubkeys[Index]; }
		}

		public TElPGPPublicKey PublicKey
		{
			get { return FPublicKey as TElPGPPublicKey; }
		}
	}

	/// <summary>Public keys and secret keys; a secret key's public key is listed with the public ones.</summary>
	[ComVisible(true)]
	public class TElPGPKeyring : IDisposable
	{
		protected internal List<TElPGPPublicKey> FPublicKeys = new List<TElPGPPublicKey>();
		protected internal List<TElPGPSecretKey> FSecretKeys = new List<TElPGPSecretKey>();

		/// <summary>Loads transferable public keys and secret keys (binary or armored); either stream may be null.</summary>
		public void Load(System.IO.Stream PublicStream, System.IO.Stream SecretStream)
		{
			if (SecretStream != null)
				foreach (PgpSecretKeyRing Ring in new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(SecretStream)).GetKeyRings())
				{
					TElPGPSecretKey Key = new TElPGPSecretKey();
					Key.Assign(Ring);
					FSecretKeys.Add(Key);
					FPublicKeys.Add(Key.PublicKey);
				}
			if (PublicStream != null)
				foreach (PgpPublicKeyRing Ring in new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(PublicStream)).GetKeyRings())
				{
					if (FPublicKeys.Exists(P => P.FKeyData.KeyId == Ring.GetPublicKey().KeyId))
						continue;
					TElPGPPublicKey Key = new TElPGPPublicKey();
					Key.Assign(Ring);
					FPublicKeys.Add(Key);
				}
		}

		/// <summary>
		/// Looks for the secret key or subkey with the given key ID among the secret keys from
		/// StartIndex on. Returns the 1-based number of the secret key holding it, or 0.
		/// </summary>
		public int FindSecretKeyByID(byte[] KeyID, ref TElPGPCustomSecretKey Key, int StartIndex)
		{
			for (int i = Math.Max(StartIndex, 0); i < FSecretKeys.Count; i++)
			{
				TElPGPSecretKey S = FSecretKeys[i];
				if (SBUtils.__Global.CompareContent(S.FPublicKey.KeyID(), KeyID))
				{
					Key = S;
					return i + 1;
				}
				for (int j = 0; j < S.SubkeyCount; j++)
					if (SBUtils.__Global.CompareContent(S[j].PublicKey.KeyID(), KeyID))
					{
						Key = S[j];
						return i + 1;
					}
			}
			return 0;
		}

		public void Dispose()
		{
			FPublicKeys.Clear();
			FSecretKeys.Clear();
		}

		public int PublicCount
		{
			get { return FPublicKeys.Count; }
		}

		[System.Runtime.CompilerServices.IndexerName("PublicKeys")]
		public TElPGPPublicKey this[int Index]
		{
			get { return FPublicKeys[Index]; }
		}
	}
}
