using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using SBCryptoProv;
using SBUtils;
using C = SBConstants.__Global;

namespace SBSymmetricCrypto
{
	[ComVisible(true)]
	public enum TSBSymmetricCryptoMode
	{
		/// <summary>CBC for block ciphers; the stream cipher for RC4.</summary>
		cmDefault,
		cmECB,
		cmCBC,
		/// <summary>CFB with block-size segments, any length (OpenPGP CFB).</summary>
		cmCFB
	}

	[ComVisible(true)]
	public enum TSBSymmetricCipherPadding
	{
		cpNone,
		cpPKCS5
	}

	[ComVisible(true)]
	public class EElSymmetricCryptoError : ESecureBlackboxError
	{
		public EElSymmetricCryptoError(string Message) : base(Message)
		{
		}
	}

	/// <summary>Key and initial vector of a symmetric cipher.</summary>
	[ComVisible(true)]
	public class TElSymmetricKeyMaterial : IDisposable
	{
		private byte[] FKey = new byte[0];
		private byte[] FIV = new byte[0];

		public TElSymmetricKeyMaterial(TElCustomCryptoProvider Prov)
		{
		}

		public TElSymmetricKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
		}

		public byte[] Key
		{
			get { return FKey; }
			set { FKey = SBUtils.__Global.CloneBuffer(value) ?? new byte[0]; }
		}

		/// <summary>The IV; the getter gives the stored array itself, so changes to it take effect.</summary>
		public byte[] IV
		{
			get { return FIV; }
			set { FIV = SBUtils.__Global.CloneBuffer(value) ?? new byte[0]; }
		}

		/// <summary>Sets a random IV of Bits bits.</summary>
		public void GenerateIV(int Bits)
		{
			byte[] iv = new byte[Bits >> 3];
			SBUtils.__Global.SBRndGenerate(ref iv, iv.Length);
			FIV = iv;
		}

		public void Dispose()
		{
			Array.Clear(FKey, 0, FKey.Length);
		}
	}

	/// <summary>
	/// A symmetric cipher chosen by algorithm constant (SB_ALGORITHM_CNT_*) and mode. AES, DES and
	/// 3DES run on .NET's classes; RC4, Blowfish, Twofish, CAST-128, IDEA and Camellia, which .NET
	/// lacks, on BouncyCastle's engines. The modes are done here over the raw block function.
	/// </summary>
	[ComVisible(true)]
	public class TElSymmetricCrypto : IDisposable
	{
		private readonly int FAlgorithm;
		private TSBSymmetricCryptoMode FMode;
		private TElSymmetricKeyMaterial FKeyMaterial;
		private TSBSymmetricCipherPadding FPadding = TSBSymmetricCipherPadding.cpNone;
		private readonly int FBlockSize;
		// running state of InitializeXxx/XxxUpdate
		private bool FEncrypt;
		private ICryptoTransform FNet;
		private IBlockCipher FBC;
		private IStreamCipher FStream;
		private byte[] FReg, FKS, FTail;
		private int FKSPos, FTailLen;

		public TElSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			SBCryptoProv.__Global.CheckProvider(AlgID, Manager, Prov);
			FBlockSize = GetBlockSize(AlgID);
			if (FBlockSize < 0)
				throw new EElCryptoProviderError("Unsupported cipher", AlgID, true);
			FAlgorithm = AlgID;
			FMode = Mode;
			if (FMode == TSBSymmetricCryptoMode.cmDefault && FBlockSize > 0)
				FMode = TSBSymmetricCryptoMode.cmCBC;
		}

		/// <summary>Block size in bytes; 0 for a stream cipher, -1 for an unknown algorithm.</summary>
		private static int GetBlockSize(int AlgID)
		{
			switch (AlgID)
			{
				case C.SB_ALGORITHM_CNT_RC4:
					return 0;
				case C.SB_ALGORITHM_CNT_DES:
				case C.SB_ALGORITHM_CNT_3DES:
				case C.SB_ALGORITHM_CNT_BLOWFISH:
				case C.SB_ALGORITHM_CNT_CAST128:
				case C.SB_ALGORITHM_CNT_IDEA:
					return 8;
				case C.SB_ALGORITHM_CNT_AES128:
				case C.SB_ALGORITHM_CNT_AES192:
				case C.SB_ALGORITHM_CNT_AES256:
				case C.SB_ALGORITHM_CNT_TWOFISH:
				case C.SB_ALGORITHM_CNT_CAMELLIA128:
				case C.SB_ALGORITHM_CNT_CAMELLIA192:
				case C.SB_ALGORITHM_CNT_CAMELLIA256:
					return 16;
				default:
					return -1;
			}
		}

		public static bool IsAlgorithmSupported(int AlgID)
		{
			return GetBlockSize(AlgID) >= 0;
		}

		public TElSymmetricKeyMaterial KeyMaterial
		{
			get { return FKeyMaterial; }
			set { FKeyMaterial = value; }
		}

		public TSBSymmetricCipherPadding Padding
		{
			get { return FPadding; }
			set { FPadding = value; }
		}

		/// <summary>Block size in bytes (1 for a stream cipher).</summary>
		public int BlockSize
		{
			get { return FBlockSize == 0 ? 1 : FBlockSize; }
		}

		public bool IsStreamCipher
		{
			get { return FBlockSize == 0; }
		}

		private bool IsBlockMode
		{
			get { return FBlockSize > 0 && (FMode == TSBSymmetricCryptoMode.cmECB || FMode == TSBSymmetricCryptoMode.cmCBC); }
		}

		private bool UsesPadding
		{
			get { return IsBlockMode && FPadding == TSBSymmetricCipherPadding.cpPKCS5; }
		}

		private int KeyLength(int Len)
		{
			switch (FAlgorithm)
			{
				case C.SB_ALGORITHM_CNT_AES128:
				case C.SB_ALGORITHM_CNT_CAMELLIA128: return 16;
				case C.SB_ALGORITHM_CNT_AES192:
				case C.SB_ALGORITHM_CNT_CAMELLIA192: return 24;
				case C.SB_ALGORITHM_CNT_AES256:
				case C.SB_ALGORITHM_CNT_CAMELLIA256: return 32;
				case C.SB_ALGORITHM_CNT_DES: return 8;
				case C.SB_ALGORITHM_CNT_3DES: return Len == 16 ? 16 : 24;
				case C.SB_ALGORITHM_CNT_IDEA: return 16;
				default: return Len > 0 ? Len : -1;
			}
		}

		/// <summary>Sets up the cipher from the key material; Encrypt chooses the direction of the raw block function.</summary>
		private void Start(bool Encrypt)
		{
			if (FKeyMaterial == null)
				throw new EElSymmetricCryptoError("No key material");
			byte[] key = FKeyMaterial.Key;
			if (key.Length == 0 || key.Length != KeyLength(key.Length))
				throw new EElSymmetricCryptoError("Invalid key length");
			FEncrypt = Encrypt;
			FNet = null;
			FBC = null;
			FStream = null;
			FTailLen = 0;
			FKSPos = 0;
			if (FBlockSize == 0)
			{
				FStream = new RC4Engine();
				FStream.Init(Encrypt, new KeyParameter(key));
				return;
			}
			if (FMode != TSBSymmetricCryptoMode.cmECB)
			{
				if (FKeyMaterial.IV.Length < FBlockSize)
				{
					if (!Encrypt)
						throw new EElSymmetricCryptoError("Invalid initial vector");
					FKeyMaterial.GenerateIV(FBlockSize * 8);
				}
				FReg = SBUtils.__Global.Copy(FKeyMaterial.IV, 0, FBlockSize);
				FKS = new byte[FBlockSize];
				FKSPos = FBlockSize;
			}
			FTail = new byte[FBlockSize];
			// CFB runs the block function forwards in both directions
			bool forward = Encrypt || FMode == TSBSymmetricCryptoMode.cmCFB;
			SymmetricAlgorithm net = null;
			switch (FAlgorithm)
			{
				case C.SB_ALGORITHM_CNT_AES128:
				case C.SB_ALGORITHM_CNT_AES192:
				case C.SB_ALGORITHM_CNT_AES256: net = new AesManaged(); break;
				case C.SB_ALGORITHM_CNT_DES: net = DES.Create(); break;
				case C.SB_ALGORITHM_CNT_3DES: net = TripleDES.Create(); break;
				case C.SB_ALGORITHM_CNT_BLOWFISH: FBC = new BlowfishEngine(); break;
				case C.SB_ALGORITHM_CNT_TWOFISH: FBC = new TwofishEngine(); break;
				case C.SB_ALGORITHM_CNT_CAST128: FBC = new Cast5Engine(); break;
				case C.SB_ALGORITHM_CNT_IDEA: FBC = new IdeaEngine(); break;
				default: FBC = new CamelliaEngine(); break;
			}
			if (net != null)
			{
				using (net)
				{
					net.Mode = CipherMode.ECB;
					net.Padding = PaddingMode.None;
					byte[] zero = new byte[FBlockSize];
					FNet = forward ? net.CreateEncryptor(key, zero) : net.CreateDecryptor(key, zero);
				}
			}
			else
				FBC.Init(forward, new KeyParameter(key));
		}

		private void Block(byte[] Input, int InOff, byte[] Output, int OutOff)
		{
			if (FNet != null)
				FNet.TransformBlock(Input, InOff, FBlockSize, Output, OutOff);
			else
				FBC.ProcessBlock(Input, InOff, Output, OutOff);
		}

		/// <summary>Runs Count bytes through the started cipher; for ECB/CBC only whole blocks go out, the rest waits.</summary>
		private int Process(byte[] Input, int InOff, int Count, byte[] Output, int OutOff)
		{
			if (FStream != null)
			{
				FStream.ProcessBytes(Input, InOff, Count, Output, OutOff);
				return Count;
			}
			if (FMode == TSBSymmetricCryptoMode.cmCFB)
			{
				for (int i = 0; i < Count; i++)
				{
					if (FKSPos == FBlockSize)
					{
						Block(FReg, 0, FKS, 0);
						FKSPos = 0;
					}
					byte c = Input[InOff + i];
					byte o = (byte)(c ^ FKS[FKSPos]);
					Output[OutOff + i] = o;
					FReg[FKSPos++] = FEncrypt ? o : c;
				}
				return Count;
			}
			int written = 0;
			byte[] tmp = new byte[FBlockSize];
			for (int i = 0; i < Count; i++)
			{
				FTail[FTailLen++] = Input[InOff + i];
				if (FTailLen < FBlockSize)
					continue;
				FTailLen = 0;
				if (FMode == TSBSymmetricCryptoMode.cmECB)
					Block(FTail, 0, Output, OutOff + written);
				else if (FEncrypt)
				{
					for (int j = 0; j < FBlockSize; j++)
						FReg[j] ^= FTail[j];
					Block(FReg, 0, FReg, 0);
					Buffer.BlockCopy(FReg, 0, Output, OutOff + written, FBlockSize);
				}
				else
				{
					Block(FTail, 0, tmp, 0);
					for (int j = 0; j < FBlockSize; j++)
					{
						tmp[j] ^= FReg[j];
						FReg[j] = FTail[j];
					}
					Buffer.BlockCopy(tmp, 0, Output, OutOff + written, FBlockSize);
				}
				written += FBlockSize;
			}
			return written;
		}

		private static bool Fits(byte[] OutBuffer, int OutIndex, int OutSize, int Needed)
		{
			return OutSize >= Needed && OutBuffer != null && OutBuffer.Length - OutIndex >= Needed;
		}

		public void InitializeEncryption()
		{
			Start(true);
		}

		public void InitializeDecryption()
		{
			Start(false);
		}

		/// <summary>
		/// Encrypts after InitializeEncryption. When OutBuffer/OutSize is too small, nothing is done and
		/// OutSize gets the size needed.
		/// </summary>
		public void EncryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			Update(InBuffer, InIndex, InSize, OutBuffer, OutIndex, ref OutSize);
		}

		public void DecryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			Update(InBuffer, InIndex, InSize, OutBuffer, OutIndex, ref OutSize);
		}

		private void Update(byte[] InBuffer, int InIndex, int InSize, byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (FNet == null && FBC == null && FStream == null)
				throw new EElSymmetricCryptoError("Cipher not initialized");
			int needed = IsBlockMode ? (FTailLen + InSize) / FBlockSize * FBlockSize : InSize;
			if (!Fits(OutBuffer, OutIndex, OutSize, needed))
			{
				OutSize = needed;
				return;
			}
			OutSize = Process(InBuffer, InIndex, InSize, OutBuffer, OutIndex);
		}

		/// <summary>
		/// Encrypts InSize bytes at once from the key material, padding as set (PKCS#5 in ECB/CBC).
		/// Without an IV of block size a random one is made and left in KeyMaterial.IV. When the output
		/// is too small, nothing is done and OutSize gets the size needed.
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			int needed = InSize;
			if (UsesPadding)
				needed = (InSize / FBlockSize + 1) * FBlockSize;
			else if (IsBlockMode && InSize % FBlockSize != 0)
				throw new EElSymmetricCryptoError("Input length is not a multiple of the block size");
			if (!Fits(OutBuffer, OutIndex, OutSize, needed))
			{
				OutSize = needed;
				return;
			}
			Start(true);
			int n = Process(InBuffer, InIndex, InSize, OutBuffer, OutIndex);
			if (UsesPadding)
			{
				byte pad = (byte)(FBlockSize - FTailLen);
				byte[] p = new byte[pad];
				for (int i = 0; i < pad; i++)
					p[i] = pad;
				n += Process(p, 0, pad, OutBuffer, OutIndex + n);
			}
			OutSize = n;
		}

		/// <summary>
		/// Decrypts InSize bytes at once from the key material and strips PKCS#5 padding when set (only
		/// the final count byte is checked, as XML Encryption allows any filler bytes).
		/// </summary>
		public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (IsBlockMode && InSize % FBlockSize != 0)
				throw new EElSymmetricCryptoError("Input length is not a multiple of the block size");
			if (!Fits(OutBuffer, OutIndex, OutSize, InSize))
			{
				OutSize = InSize;
				return;
			}
			Start(false);
			int n = Process(InBuffer, InIndex, InSize, OutBuffer, OutIndex);
			if (UsesPadding)
			{
				int pad = n > 0 ? OutBuffer[OutIndex + n - 1] : 0;
				if (pad < 1 || pad > FBlockSize)
					throw new EElSymmetricCryptoError("Invalid padding");
				n -= pad;
			}
			OutSize = n;
		}

		public virtual void Dispose()
		{
			if (FNet != null)
				FNet.Dispose();
			FNet = null;
			FBC = null;
			FStream = null;
		}
	}

	[ComVisible(true)]
	public class TElAESSymmetricCrypto : TElSymmetricCrypto
	{
		public TElAESSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			: base(AlgID, Mode, Manager, Prov)
		{
		}
	}

	[ComVisible(true)]
	public class TEl3DESSymmetricCrypto : TElSymmetricCrypto
	{
		public TEl3DESSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			: base(AlgID, Mode, Manager, Prov)
		{
		}
	}

	/// <summary>Creates ciphers by algorithm constant.</summary>
	[ComVisible(true)]
	public class TElSymmetricCryptoFactory : IDisposable
	{
		private TElCustomCryptoProviderManager FCryptoProviderManager;

		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}

		public TElSymmetricCrypto CreateInstance(int AlgID, TSBSymmetricCryptoMode Mode)
		{
			if (!TElSymmetricCrypto.IsAlgorithmSupported(AlgID))
				return null;
			return new TElSymmetricCrypto(AlgID, Mode, FCryptoProviderManager, null);
		}

		public void Dispose()
		{
		}
	}
}
