using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using SBPGPExceptions;

namespace SBPGPEntities
{
	/// <summary>String-to-key specifier (RFC 4880, 3.7): turns a passphrase into a symmetric key.</summary>
	[ComVisible(true)]
	public class TElPGPS2K
	{
		public int S2KType;
		/// <summary>
		/// 2 selects SHA-1 in CreateDigest.
		/// </summary>
		public int HashAlgorithm = 2;
		/// <summary>
		/// Always 8 bytes. GetBytes and Parse handle exactly 8.
		/// </summary>
		public byte[] Salt = new byte[8];
		/// <summary>The coded iteration count: (16 + (Count and 15)) shl ((Count shr 4) + 6) bytes are hashed.</summary>
		public int Count = 96;

		internal static IDigest CreateDigest(int Alg)
		{
			switch (Alg)
			{
				case 1: return DigestUtilities.GetDigest("MD5");
				case 2: return DigestUtilities.GetDigest("SHA-1");
				case 3: return DigestUtilities.GetDigest("RIPEMD160");
				case 8: return DigestUtilities.GetDigest("SHA-256");
				case 9: return DigestUtilities.GetDigest("SHA-384");
				case 10: return DigestUtilities.GetDigest("SHA-512");
				case 11: return DigestUtilities.GetDigest("SHA-224");
				default: throw new EElPGPUnsupportedAlgorithmException(string.Format("Unsupported hash algorithm : {0}", Alg));
			}
		}

		/// <summary>Size bytes of key from the UTF-8 passphrase; each further hash context is preloaded with one more zero byte.</summary>
		public byte[] GetSymmetricKey(string Passphrase, int Size)
		{
			byte[] Pass = Encoding.UTF8.GetBytes(Passphrase ?? "");
			// Salted types hash the salt followed by the passphrase. The simple type hashes the
			// passphrase alone.
			byte[] Data = S2KType == 0 ? Pass : SBUtils.__Global.SBConcatBuffers(Salt, Pass);
			long Total = Data.Length;
			if (S2KType == 3)
				Total = Math.Max((long)(16 + (Count & 15)) << ((Count >> 4) + 6), Data.Length);
			byte[] Result = new byte[Size];
			int Done = 0;
			// A Size of 0 returns an empty array without hashing.
			for (int Round = 0; Done < Size; Round++)
			{
				// Each round uses a fresh context preloaded with one zero per earlier round, so
				// the rounds differ. For example, a 32-byte key from SHA-1 takes 20 bytes, then
				// 12.
				IDigest D = CreateDigest(HashAlgorithm);
				for (int i = 0; i < Round; i++)
					D.Update(0);
				long Left = Total;
				while (Left > 0)
				{
					// The last pass may hash only a prefix of Data, so that exactly Total bytes
					// are hashed.
					int N = (int)Math.Min(Left, Data.Length);
					D.BlockUpdate(Data, 0, N);
					Left -= N;
				}
				byte[] H = new byte[D.GetDigestSize()];
				D.DoFinal(H, 0);
				int Take = Math.Min(H.Length, Size - Done);
				Array.Copy(H, 0, Result, Done, Take);
				Done += Take;
			}
			return Result;
		}

		internal byte[] GetBytes()
		{
			MemoryStream M = new MemoryStream();
			M.WriteByte((byte)S2KType);
			M.WriteByte((byte)HashAlgorithm);
			// The simple type writes only the type and hash bytes.
			if (S2KType != 0)
				M.Write(Salt, 0, 8);
			if (S2KType == 3)
				M.WriteByte((byte)Count);
			return M.ToArray();
		}

		internal void Parse(byte[] B, ref int Index)
		{
			S2KType = B[Index++];
			HashAlgorithm = B[Index++];
			// The hash byte is not checked here. CreateDigest rejects an unknown one when a key is
			// derived.
			if (S2KType != 0 && S2KType != 1 && S2KType != 3)
				throw new EElPGPUnsupportedAlgorithmException(string.Format("Unsupported S2K type : {0}", S2KType));
			if (S2KType != 0)
			{
				// Array.Copy throws when fewer than 8 bytes remain.
				Array.Copy(B, Index, Salt, 0, 8);
				Index += 8;
			}
			if (S2KType == 3)
				Count = B[Index++];
		}
	}

	/// <summary>Symmetric-key encrypted session key (tag 3, version 4).</summary>
	[ComVisible(true)]
	public class TElPGPSymmetricKeyEncryptedSessionKeyEntity : TElPGPEntity
	{
		public int SymmetricAlgorithm;
		public TElPGPS2K S2K = new TElPGPS2K();
		/// <summary>Empty when the S2K key itself is the session key.</summary>
		public byte[] EncryptedKey = SBUtils.__Global.EmptyArray;

		protected override byte PacketTag
		{
			get { return 3; }
		}

		protected override byte[] GetBody()
		{
			byte[] S = S2K.GetBytes();
			byte[] K = EncryptedKey ?? SBUtils.__Global.EmptyArray;
			byte[] Result = new byte[2 + S.Length + K.Length];
			Result[0] = 4;
			Result[1] = (byte)SymmetricAlgorithm;
			Array.Copy(S, 0, Result, 2, S.Length);
			Array.Copy(K, 0, Result, 2 + S.Length, K.Length);
			return Result;
		}

		protected override void ParseBody(byte[] Body)
		{
			// 4 bytes is the minimum: version, algorithm, S2K type and hash.
			if (Body.Length < 4 || Body[0] != 4)
				throw new EElPGPException("Unsupported symmetric key encrypted session key packet");
			SymmetricAlgorithm = Body[1];
			int Index = 2;
			S2K.Parse(Body, ref Index);
			// Whatever follows the S2K is the encrypted key, which is empty when nothing remains.
			EncryptedKey = SBUtils.__Global.Copy(Body, Index, Body.Length - Index);
		}
	}

	/// <summary>Public-key encrypted session key (tag 1, version 3).</summary>
	[ComVisible(true)]
	public class TElPGPPublicKeyEncryptedSessionKeyEntity : TElPGPEntity
	{
		public byte[] KeyID = new byte[8];
		public int PublicKeyAlgorithm;
		public SBPGPUtils.TSBPGPEncryptedSymmetricKey EncryptedKey;

		protected override byte PacketTag
		{
			get { return 1; }
		}

		protected override byte[] GetBody()
		{
			MemoryStream M = new MemoryStream();
			M.WriteByte(3);
			M.Write(KeyID, 0, 8);
			M.WriteByte((byte)PublicKeyAlgorithm);
			// EncryptedKey must be set before saving.
			foreach (byte[] V in EncryptedKey.MPIs)
			{
				byte[] MPI = SBPGPUtils.__Global.WriteMPI(V);
				M.Write(MPI, 0, MPI.Length);
			}
			return M.ToArray();
		}

		protected override void ParseBody(byte[] Body)
		{
			// 10 bytes is the minimum: version, an 8-byte key ID and the algorithm.
			if (Body.Length < 10 || Body[0] != 3)
				throw new EElPGPException("Unsupported public key encrypted session key packet");
			KeyID = SBUtils.__Global.Copy(Body, 1, 8);
			PublicKeyAlgorithm = Body[9];
			int Index = 10;
			System.Collections.Generic.List<byte[]> L = new System.Collections.Generic.List<byte[]>();
			// MPIs are read until the body ends. Their number is not checked against the
			// algorithm.
			while (Index < Body.Length)
				L.Add(SBPGPUtils.__Global.ReadMPI(Body, ref Index));
			EncryptedKey = new SBPGPUtils.TSBPGPEncryptedSymmetricKey(L.ToArray());
		}
	}

	/// <summary>A secret key or subkey packet (tag 5 or 7), held as BouncyCastle parsed it.</summary>
	[ComVisible(true)]
	public class TElPGPSecretKeyEntity : TElPGPEntity
	{
		protected internal bool FSubkey;
		protected internal Org.BouncyCastle.Bcpg.OpenPgp.PgpSecretKey FKey;

		public TElPGPSecretKeyEntity(bool Subkey)
		{
			FSubkey = Subkey;
		}

		protected override byte PacketTag
		{
			// 7 marks a subkey and 5 a primary key.
			get { return FSubkey ? (byte)7 : (byte)5; }
		}
	}
}
