/*
 * Encrypts XML nodes, node lists or raw bytes into an XML Encryption EncryptedData structure and
 * writes it out as XML. Each public Encrypt overload turns its input into bytes and hands them to
 * InternalEncrypt. InternalEncrypt ciphers them with the symmetric key in KeyData and records the
 * algorithm URI. When EncryptKey is set, it also wraps or RSA-encrypts that key with the
 * key-encryption key in FKCKeyData and stores the result in an EncryptedKey. The short-coded
 * properties must be set before Encrypt is called, and Save or SaveToDocument then serializes the
 * result, optionally through the formatting events.
 */
using System;

using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using SBUtils;
using SBSymmetricCrypto;
using SBPublicKeyCrypto;

using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;



namespace SBXMLEnc
{
	[ComVisible(true)]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ToolboxItem(true)]
	public class TElXMLEncryptor : TElXMLEncProcessor
	{
		/// <summary>
		/// Codes for EncryptedDataType: element mode takes a whole element, content mode takes its
		/// children, and any other value is treated as external binary data.
		/// </summary>
		private static class TSBXMLEncryptedDataType
		{
			public const short edtElement = 0;
			public const short edtContent = 1;
		}

		/// <summary>
		/// Codes for EncryptionMethod, each mapped in InternalEncrypt to an XML Encryption
		/// algorithm URI.
		/// </summary>
		private static class TSBXMLEncryptionMethod
		{
			public const short emDES = 0;
			public const short emAES = 1;
			public const short emCamellia = 2;
			public const short emSingleDES = 3;
			public const short emRC4 = 4;
		}

		/// <summary>
		/// Codes for KeyEncryptionType, which selects RSA key transport or symmetric key wrap for
		/// the content key.
		/// </summary>
		private static class TSBXMLKeyEncryptionType
		{
			public const short xetRSA = 0;
			public const short xetKW = 1;
		}

		private static class TSBXMLKeyTransportMethod
		{
			public const short ktmRSA15 = 0;
			public const short ktmRSAOAEP = 1;
		}

		private static class TSBXMLKeyWrapMethod
		{
			public const short kwmTripleDES = 0;
			public const short kwmAES128 = 1;
			public const short kwmAES192 = 2;
			public const short kwmAES256 = 3;
		}

		/// <summary>
		/// Hash algorithm identifiers compared against FRSAKeyMaterial.HashAlgorithm to choose the
		/// OAEP digest URI.
		/// </summary>
		private const int SB_ALGORITHM_DGST_SHA1 = 28929;
		private const int SB_ALGORITHM_DGST_MD5 = 28930;
		private const int SB_ALGORITHM_DGST_SHA256 = 28932;
		private const int SB_ALGORITHM_DGST_SHA384 = 28933;
		private const int SB_ALGORITHM_DGST_SHA512 = 28934;
		private const int SB_ALGORITHM_DGST_SHA224 = 28935;

		/// <summary>
		/// Cipher identifiers passed to the cipher constructors used by the key-wrap helpers.
		/// </summary>
		private const int SB_CIPHER_3DES = 28675;
		private const int SB_CIPHER_AES_128 = 28677;
		private const int SB_CIPHER_AES_192 = 28678;
		private const int SB_CIPHER_AES_256 = 28679;

		protected TSBXMLFormatElementEvent FOnFormatElement;
		protected TSBXMLFormatTextEvent FOnFormatText;

		/// <summary>
		/// Routes a typed reference through the untyped global FreeAndNil and writes the result
		/// back, so typed fields and locals can be released in place.
		/// </summary>
		private static void FreeAndNil<T>(ref T Obj) where T : class
		{
			object O = Obj;
			SBUtils.__Global.FreeAndNil(ref O);
			Obj = O as T;
		}

		/// <summary>
		/// Builds the EncryptedData content from already serialized bytes; every public Encrypt
		/// overload ends here.
		/// </summary>
		protected void InternalEncrypt(byte[] Data)
		{
			// Releases any encrypted-data object left over from an earlier call.
			FreeAndNil(ref FEncryptedData);
		  
			if (FKeyData == null)
				throw new EElXMLEncryptionError("No key data available.");

			if (!(FKeyData is TElXMLKeyInfoSymmetricData))
				throw new EElXMLEncryptionError("Invalid key data.");

			EncryptedData.CipherData.CipherValue = EncryptData(Data, ((TElXMLKeyInfoSymmetricData)FKeyData).Key,
				FEncryptionMethod);

			// Element and content modes record a DataType URI. Any other mode is external data,
			// and only a non-empty MimeType is recorded for it.
			if (EncryptedDataType == TSBXMLEncryptedDataType.edtElement)
				EncryptedData.DataType = "http://www.w3.org/2001/04/xmlenc#Element";
			else
			{
				if (EncryptedDataType == TSBXMLEncryptedDataType.edtContent)
					EncryptedData.DataType = "http://www.w3.org/2001/04/xmlenc#Content";
				else
				{
					if ((FMIMEType != null ? FMIMEType.Length : 0) > 0)
						EncryptedData.MimeType = FMIMEType;
				}
			}

			string EncAlg;
			int KeySize;

			switch(FEncryptionMethod)
			{
				case TSBXMLEncryptionMethod.emDES:
					EncAlg = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
					break;

				// The URI follows the content key length. For example, 16 bytes gives aes128-cbc,
				// 24 gives aes192-cbc, and any other length gives aes256-cbc.
				case TSBXMLEncryptionMethod.emAES:
					KeySize = (((TElXMLKeyInfoSymmetricData)FKeyData).Key.Key != null ? ((TElXMLKeyInfoSymmetricData)FKeyData).Key.Key.Length : 0);
					if (KeySize == 16)
						EncAlg = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
					else
					{
						if (KeySize == 24)
							EncAlg = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
						else
							EncAlg = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
					}
					break;

				case TSBXMLEncryptionMethod.emCamellia:
					KeySize = (((TElXMLKeyInfoSymmetricData)FKeyData).Key.Key != null ? ((TElXMLKeyInfoSymmetricData)FKeyData).Key.Key.Length : 0);
					if (KeySize == 16)
						EncAlg = "http://www.w3.org/2001/04/xmldsig-more#camellia128-cbc";
					else
					{
						if (KeySize == 24)
							EncAlg = "http://www.w3.org/2001/04/xmldsig-more#camellia192-cbc";
						else
							EncAlg = "http://www.w3.org/2001/04/xmldsig-more#camellia256-cbc";
					}
					break;

				case TSBXMLEncryptionMethod.emSingleDES:
					EncAlg = "http://www.w3.org/2001/04/xmlenc#des-cbc";
					break;

				case TSBXMLEncryptionMethod.emRC4:
					EncAlg = "http://www.w3.org/2001/04/xmldsig-more#arcfour";
					// For RC4, the key length in bytes is written as the method's KeySize, because
					// the URI alone does not carry it.
					EncryptedData.EncryptionMethod.KeySize = (((TElXMLKeyInfoSymmetricData)FKeyData).Key.Key != null ? ((TElXMLKeyInfoSymmetricData)FKeyData).Key.Key.Length : 0);
					break;

				default:
					throw new EElXMLEncryptionError("Unsupported algorithm");
			}
			EncryptedData.EncryptionMethod.Algorithm = EncAlg;

			// With EncryptKey set, the content key is protected with the key-encryption key, and
			// the EncryptedKey element records that second algorithm. EncAlg is reused for this
			// algorithm's URI.
			if (EncryptKey)
			{
				if (FKCKeyData == null)
					throw new EElXMLEncryptionError("No Key Encryption Key (KEK) data available.");

				byte[] EncKey;
				if (KeyEncryptionType == TSBXMLKeyEncryptionType.xetRSA)
				{
					// FRSAKeyMaterial must be available after this call, or the KEK is rejected.
					UpdateRSAKeyMaterial(false);
					if (FRSAKeyMaterial == null)
						throw new EElXMLEncryptionError("Invalid Key Encryption Key (KEK) data.");

					if (KeyTransportMethod == TSBXMLKeyTransportMethod.ktmRSA15)
						EncAlg = "http://www.w3.org/2001/04/xmlenc#rsa-1_5";
					else
					{
						if (KeyTransportMethod == TSBXMLKeyTransportMethod.ktmRSAOAEP)
							EncAlg = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
						else
							throw new EElXMLEncryptionError("Unsupported Key Encryption Key (KEK) algorithm");
					}

					EncKey = KeyTransportEncrypt(((TElXMLKeyInfoSymmetricData)FKeyData).Key.Key, FRSAKeyMaterial, KeyTransportMethod);
				}
				else
				{
					// Key wrap needs symmetric KEK data. The wrap-specific length checks are done
					// in KeyWrapEncrypt.
					if (KeyEncryptionType == TSBXMLKeyEncryptionType.xetKW)
					{
						if (!(FKCKeyData is TElXMLKeyInfoSymmetricData))
							throw new EElXMLEncryptionError("Invalid Key Encryption Key (KEK) data.");

						switch (KeyWrapMethod)
						{
							case TSBXMLKeyWrapMethod.kwmTripleDES:
								EncAlg = "http://www.w3.org/2001/04/xmlenc#kw-tripledes";
								break;

							case TSBXMLKeyWrapMethod.kwmAES128:
								EncAlg = "http://www.w3.org/2001/04/xmlenc#kw-aes128";
								break;

							case TSBXMLKeyWrapMethod.kwmAES192:
								EncAlg = "http://www.w3.org/2001/04/xmlenc#kw-aes192";
								break;

							case TSBXMLKeyWrapMethod.kwmAES256:
								EncAlg = "http://www.w3.org/2001/04/xmlenc#kw-aes256";
								break;

							default:
								throw new EElXMLEncryptionError("Unsupported Key Encryption Key (KEK) algorithm");
						}

						EncKey = KeyWrapEncrypt(((TElXMLKeyInfoSymmetricData)FKeyData).Key.Key, ((TElXMLKeyInfoSymmetricData)FKCKeyData).Key.Key, KeyWrapMethod);
					}
					else
						throw new EElXMLEncryptionError("Unsupported Key Encryption Key (KEK) algorithm");
				}

				EncryptedData.EncryptedKey.EncryptionMethod.Algorithm = EncAlg;
				// Only RSA-OAEP records a digest method and OAEP parameters. These come from the
				// RSA key material's hash algorithm and its string label, converted to bytes.
				if (KeyEncryptionType == TSBXMLKeyEncryptionType.xetRSA &&
					KeyTransportMethod == TSBXMLKeyTransportMethod.ktmRSAOAEP &&
					FRSAKeyMaterial != null)
				{
					switch (FRSAKeyMaterial.HashAlgorithm)
					{
						case SB_ALGORITHM_DGST_SHA1:
							EncAlg = "http://www.w3.org/2000/09/xmldsig#sha1";
							break;

						case SB_ALGORITHM_DGST_MD5:
							EncAlg = "http://www.w3.org/2001/04/xmldsig-more#md5";
							break;

						case SB_ALGORITHM_DGST_SHA224:
							EncAlg = "http://www.w3.org/2001/04/xmldsig-more#sha224";
							break;

						case SB_ALGORITHM_DGST_SHA256:
							EncAlg = "http://www.w3.org/2001/04/xmlenc#sha256";
							break;

						case SB_ALGORITHM_DGST_SHA384:
							EncAlg = "http://www.w3.org/2001/04/xmldsig-more#sha384";
							break;

						case SB_ALGORITHM_DGST_SHA512:
							EncAlg = "http://www.w3.org/2001/04/xmlenc#sha512";
							break;

						default:
							throw new EElXMLEncryptionError("Unsupported hash algorithm");
					}

                    EncryptedData.EncryptedKey.EncryptionMethod.DigestMethod = EncAlg;
					EncryptedData.EncryptedKey.EncryptionMethod.OAEPparams = SBUtils.__Global.BytesOfString(FRSAKeyMaterial.StrLabel);
				}

				// The KeyInfo of the EncryptedKey names the KEK and carries the KEK data, while
				// the content key itself appears only in wrapped form.
				EncryptedData.EncryptedKey.CipherData.CipherValue = EncKey;
				EncryptedData.EncryptedKey.KeyInfo.KeyName = FKeyName;
				EncryptedData.EncryptedKey.KeyInfo.SetKeyData(FKCKeyData);
			}
			else
			{
				// Without key encryption, the EncryptedData's own KeyInfo carries the content key
				// data directly.
				EncryptedData.KeyInfo.KeyName = FKeyName;
				EncryptedData.KeyInfo.SetKeyData(FKeyData);
			}
		}

		/// <summary>
		/// Encrypts Buf with the cipher chosen for AMethod and the key length. It returns the
		/// ciphertext, with the IV in front for block ciphers.
		/// </summary>
		protected byte[] EncryptData(byte[] Buf, TElSymmetricKeyMaterial KeyMaterial, short AMethod)
		{
			byte[] Result = new byte[0];
			TElSymmetricCrypto Encryptor = GetSymmetricCrypto(AMethod, (KeyMaterial.Key != null ? KeyMaterial.Key.Length : 0));
			try
			{
				Encryptor.KeyMaterial = KeyMaterial;

				int OutSize = 0;

				// This first call, into an empty array, asks the cipher for the output size in
				// OutSize. The real encryption happens in the branch below.
				Encryptor.Encrypt(Buf, 
					0, 
					Buf != null ? Buf.Length : 0, 
					ref Result, 
					0, 
					ref OutSize);

				if (Encryptor.IsStreamCipher)
				{
					SBUtils.__Global.SetLength(ref Result, OutSize);
					Encryptor.Encrypt(Buf,
						0, 
						Buf != null ? Buf.Length : 0, 
						ref Result, 
						0, 
						ref OutSize);
					SBUtils.__Global.SetLength(ref Result, OutSize);
				}
				else
				{
					// Block ciphers get one extra block in front. Ciphertext is written from
					// offset BlockSize and the IV is copied into the first block, giving IV
					// followed by ciphertext. With a 16-byte block and OutSize 32, the result is
					// 48 bytes.
					SBUtils.__Global.SetLength(ref Result, OutSize + Encryptor.BlockSize);
					Encryptor.Encrypt(Buf,
						0, 
						Buf != null ? Buf.Length : 0, 
						ref Result, 
						Encryptor.BlockSize, 
						ref OutSize);

					Array.Copy(KeyMaterial.IV, 0, Result, 0, Encryptor.BlockSize);
					SBUtils.__Global.SetLength(ref Result, OutSize + Encryptor.BlockSize);
				}
			}
			finally
			{
				FreeAndNil(ref Encryptor);
			}

			return Result;
		}

		/// <summary>
		/// Wraps a key whose length is a multiple of 8 with an AES key-encryption key of 16, 24 or
		/// 32 bytes, using AES in ECB mode without padding, one block at a time.
		/// </summary>
		protected byte[] AESKeyWrapEncrypt(byte[] WrappedKey, byte[] KeyEncryptionKey)
		{
			int kek_alg;
			if ((KeyEncryptionKey != null ? KeyEncryptionKey.Length : 0) == 16)
				kek_alg = SB_CIPHER_AES_128;
			else
			{
				if ((KeyEncryptionKey != null ? KeyEncryptionKey.Length : 0) == 24)
					kek_alg = SB_CIPHER_AES_192;
				else
				{
					if ((KeyEncryptionKey != null ? KeyEncryptionKey.Length : 0) == 32)
						kek_alg = SB_CIPHER_AES_256;
					else
						throw new EElXMLEncryptionError("The length of AES key is either 128, 192 or 256 bits.");
				}
			}

			// NWK is the number of 8-byte blocks in the key being wrapped. For example, a 24-byte
			// key gives NWK 3, and 20 bytes is rejected because 20 & 7 is 4.
			int NWK = (WrappedKey != null ? WrappedKey.Length : 0) >> 3;
			if ((((WrappedKey != null ? WrappedKey.Length : 0) & 7) != 0) || NWK <= 0)
				throw new EElXMLEncryptionError("The length of the data in Key Wrap must be 8, 16, 24 and etc. bytes.");
			
			TElAESSymmetricCrypto Encryptor = new TElAESSymmetricCrypto(kek_alg, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmECB, FCryptoProviderManager, null);
			Encryptor.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
			TElSymmetricKeyMaterial KeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);
			try
			{
				KeyMaterial.Key = KeyEncryptionKey;
				Encryptor.KeyMaterial = KeyMaterial;

				int members_count = Encryptor.BlockSize;
				byte[] B = new byte[members_count];
				byte[] BOut = new byte[members_count];

				// A single 8-byte block is handled as one AES block: the global AES key-wrap IV
				// followed by the key, encrypted once.
				if (NWK == 1)
				{
					Array.Copy(__Global.KeyWrap_AES_IV, 0, B, 0, __Global.KeyWrap_AES_IV != null ? __Global.KeyWrap_AES_IV.Length : 0);
					Array.Copy(WrappedKey, 0, B, __Global.KeyWrap_AES_IV != null ? __Global.KeyWrap_AES_IV.Length : 0, WrappedKey != null ? WrappedKey.Length : 0);

					Encryptor.Encrypt(B, 
						0, 
						members_count, 
						ref BOut, 
						0, 
						ref members_count);

					return BOut;
				}

				// A holds the running integrity value, which starts at the global IV. R holds an
				// 8-byte slot at index 0 followed by the key blocks at indexes 1 to NWK, and slot
				// 0 receives A at the end.
				byte[] A = new byte[__Global.KeyWrap_AES_IV != null ? __Global.KeyWrap_AES_IV.Length : 0];
				byte[] R = new byte[(WrappedKey != null ? WrappedKey.Length : 0) + 8];
				Array.Copy(__Global.KeyWrap_AES_IV, 0, A, 0, __Global.KeyWrap_AES_IV != null ? __Global.KeyWrap_AES_IV.Length : 0);
				Array.Copy(WrappedKey, 0, R, 8, WrappedKey != null ? WrappedKey.Length : 0);

				Encryptor.InitializeEncryption();

				// Six rounds over all blocks. Each block step encrypts A and R[i] together, keeps
				// the upper half XORed with the step counter t as the new A, and keeps the lower
				// half as the new R[i].
				for (int iter = 0; iter <= 5; iter++)
				{
					for (int i = 1; i <= NWK; i++)
					{
						Array.Copy(A, 0, B, 0, 8);
						Array.Copy(R, i * 8, B, 8, 8);

						Encryptor.EncryptUpdate(B,
							0, 
							members_count, 
							ref BOut,
							0, 
							ref members_count);

						for (int j = 0; j <= 3; j++)
							A[j] = BOut[j];

						// t counts steps from 1 across all rounds. For example, with NWK 2, the
						// second block of round 3 gives t = 2 + 3*2 = 8. Only the low four bytes
						// of A are XORed with t, so t's upper bytes are taken as zero.
						int t = i + iter * NWK;
						for (int j = 4; j <= 7; j++)
							A[j] = (byte)((BOut[j] ^ ((t >> (8 * (7 - j)))) & 0xFF));

						Array.Copy(BOut, 8, R, i * 8, 8);
					}
				}

				Array.Copy(A, 0, R, 0, 8);
				return R;
			}
			finally
			{
				FreeAndNil(ref Encryptor);
				FreeAndNil(ref KeyMaterial);
			}
		}

		/// <summary>
		/// Wraps a 16-, 24- or 32-byte key with a triple-DES KEK. It appends an 8-byte SHA-1
		/// checksum, encrypts in CBC with a fresh random IV, reverses the whole buffer, and then
		/// encrypts again.
		/// </summary>
		protected byte[] TripleDESKeyWrapEncrypt(byte[] WrappedKey, byte[] KeyEncryptionKey)
		{
			if ((((WrappedKey != null ? WrappedKey.Length : 0) != 16) && ((WrappedKey != null ? WrappedKey.Length : 0) != 24)) && ((WrappedKey != null ? WrappedKey.Length : 0) != 32))
				throw new EElXMLEncryptionError("The length of the data in Wrapped Key is either 32, 40 or 48 bytes.");

			byte[] Key = new byte[(WrappedKey != null ? WrappedKey.Length : 0) + 8];
			Array.Copy(WrappedKey, 0, Key, 0, WrappedKey != null ? WrappedKey.Length : 0);

			// The checksum is the first 8 bytes of the SHA-1 digest of the key, stored right after
			// the key.
			byte[] Signature = SBUtils.__Global.DigestToByteArray160(SBSHA.__Global.HashSHA1(WrappedKey));
			Array.Copy(Signature, 0, Key, WrappedKey != null ? WrappedKey.Length : 0, 8);

			SBSymmetricCrypto.TEl3DESSymmetricCrypto Encryptor =
				new SBSymmetricCrypto.TEl3DESSymmetricCrypto(SB_CIPHER_3DES,
					SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC, FCryptoProviderManager, null);

			Encryptor.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;

			TElSymmetricKeyMaterial KeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);

			try
			{
				KeyMaterial.Key = KeyEncryptionKey;
				KeyMaterial.GenerateIV(Encryptor.BlockSize * 8);

				Encryptor.KeyMaterial = KeyMaterial;

				int OutSize = (Key != null ? Key.Length : 0);
				byte[] Result = new byte[OutSize + Encryptor.BlockSize];

				// The first pass writes ciphertext after one block, and the random IV is then
				// copied in front. For a 24-byte key, this gives 32 bytes of key and checksum, or
				// 40 bytes with the 8-byte IV.
				Encryptor.Encrypt(Key, 0, OutSize, 
					ref Result, Encryptor.BlockSize, ref OutSize);

				Array.Copy(KeyMaterial.IV, 0, Result, 0, Encryptor.BlockSize);		

				// Reverses the full IV-plus-ciphertext buffer in place by swapping from both ends.
				// For 40 bytes, Half is 20, so byte 0 swaps with byte 39, byte 1 with byte 38, and
				// so on.
				int p = (Result != null ? Result.Length : 0);
				int Half = p >> 1;
				for (int i = 0; i <= (Half - 1); i++)
				{
					p--;
					byte T = Result[i];
					Result[i] = Result[p];
					Result[p] = T;
				}

				// The IV for the second pass is the global triple-DES key-wrap IV, set on the key
				// material after the first pass.
				KeyMaterial.IV = __Global.KeyWrap_TripleDES_IV;
				OutSize = (Result != null ? Result.Length : 0);
				byte[] BResult = new byte[OutSize];

				Encryptor.Encrypt(Result, 
					0, 
					OutSize, 
					ref BResult, 
					0, 
					ref OutSize);

				return BResult;
			}
			finally
			{
				FreeAndNil(ref Encryptor);
				FreeAndNil(ref KeyMaterial);
			}
		}

		/// <summary>
		/// Chooses the wrap algorithm. For AES, it also requires the KEK length to match the chosen
		/// variant, so a 24-byte KEK is accepted only with kwmAES192.
		/// </summary>
		protected byte[] KeyWrapEncrypt(byte[] WrappedKey, byte[] KeyEncryptionKey, short AMethod)
		{
			byte[] Result;
			if (AMethod == TSBXMLKeyWrapMethod.kwmTripleDES)
				Result = TripleDESKeyWrapEncrypt(WrappedKey, KeyEncryptionKey);
			else
			{
				if (AMethod == TSBXMLKeyWrapMethod.kwmAES128 ||
					AMethod == TSBXMLKeyWrapMethod.kwmAES192 ||
					AMethod == TSBXMLKeyWrapMethod.kwmAES256)
				{
					if ((((KeyEncryptionKey != null ? KeyEncryptionKey.Length : 0) == 16) && (AMethod == TSBXMLKeyWrapMethod.kwmAES128)) ||
						(((KeyEncryptionKey != null ? KeyEncryptionKey.Length : 0) == 24) && (AMethod == TSBXMLKeyWrapMethod.kwmAES192)) ||
						(((KeyEncryptionKey != null ? KeyEncryptionKey.Length : 0) == 32) && (AMethod == TSBXMLKeyWrapMethod.kwmAES256)))
						Result = AESKeyWrapEncrypt(WrappedKey, KeyEncryptionKey);
					else
						throw new EElXMLEncryptionError("The Key Wrap method is incorrect for the current Key Encryption Key (KEK).");
				}
				else
					throw new EElXMLEncryptionError("The Key Wrap method is incorrect.");
			}
			return Result;
		}

		/// <summary>
		/// RSA-encrypts the content key with binary input and output. PKCS#1 v1.5 is used for
		/// ktmRSA15, and OAEP for every other code.
		/// </summary>
		protected byte[] KeyTransportEncrypt(byte[] TransportedKey, TElRSAKeyMaterial RSAKey, short AMethod)
		{
			SBPublicKeyCrypto.TElRSAPublicKeyCrypto RSAPub = 
				new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
			byte[] Result = new byte[0];

			try
			{
				RSAPub.KeyMaterial = RSAKey;
				RSAPub.InputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				RSAPub.OutputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				if (AMethod == TSBXMLKeyTransportMethod.ktmRSA15)
					RSAPub.CryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1;
				else
      		RSAPub.CryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktOAEP;
      	
				int DLen = 0;

				RSAPub.Encrypt(TransportedKey,
					0, 
					TransportedKey != null ? TransportedKey.Length : 0, 
					ref Result, 
					0, 
					ref DLen);  // get size of the output array
					
				// The first call only reports the needed size in DLen. The buffer is sized from
				// it, filled by the second call, and then trimmed to the length actually written.
				SBUtils.__Global.SetLength(ref Result, DLen);
					
				RSAPub.Encrypt(TransportedKey,
					0,
					TransportedKey != null ? TransportedKey.Length : 0,
					ref Result,
					0,
					ref DLen);

				SBUtils.__Global.SetLength(ref Result, DLen);
			}
			finally
			{
				FreeAndNil(ref RSAPub);
			}

			return Result;
		}

		/// <summary>
		/// Serializes a DOM node according to EncryptedDataType and encrypts its UTF-8 bytes.
		/// External mode is rejected for nodes.
		/// </summary>
		public void Encrypt(TElXMLDOMNode Data)
		{
			// Requires the XML licence flag before any work is done.
			if (!SBUtils.TElSet.op_In(SBUtils.TSBLicenseType.ltXML, SBUtils.__Global.GetLicense()))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

			// Waits 1.5 seconds when GetVersion is non-zero or the user name differs from the
			// company name.
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
				Thread.Sleep(1500);

			if (Data == null)
				throw new EElXMLEncryptionError("No XML node available.");

      string XMLData;
			if (EncryptedDataType == TSBXMLEncryptedDataType.edtElement)
			{
				if (!(Data is TElXMLDOMElement))
					throw new EElXMLEncryptionError("No XML element available.");

				XMLData = ((TElXMLDOMElement)Data).OuterXML;
			}
			else
			{
				if (EncryptedDataType == TSBXMLEncryptedDataType.edtContent)
				{
					if (Data is TElXMLDOMAttr)
						throw new EElXMLEncryptionError("Cann't encrypt attribute.");

					// Content mode takes the inner XML of an element but the outer XML of any
					// other non-attribute node.
					if (Data is TElXMLDOMElement)
						XMLData = ((TElXMLDOMElement)Data).InnerXML;
					else
						XMLData = Data.OuterXML;
				}
				else
					throw new EElXMLEncryptionError("xedtExternal mode not allowed for Node encryption");
			}

			byte[] B = SBUtils.__Global.StrToUTF8(XMLData);
			InternalEncrypt(B);
		}

		/// <summary>
		/// Node lists are accepted only in content mode. The outer XML of each node is concatenated
		/// in list order, and an empty list is rejected.
		/// </summary>
		public void Encrypt(TElXMLDOMNodeList Data)
		{
			if (Data == null)
				throw new EElXMLEncryptionError("No XML node list available.");

			if (EncryptedDataType == TSBXMLEncryptedDataType.edtElement)
				throw new EElXMLEncryptionError("xedtElement mode not allowed for Node list encryption");
      
			string XMLData;

			if (EncryptedDataType == TSBXMLEncryptedDataType.edtContent)
			{
				if (Data.Length <= 0)
					throw new EElXMLEncryptionError("No XML node available.");

				XMLData = "";

				for (int i = 0, iter_ = Data.Length - 1; i <= iter_; i++)
					XMLData += Data[i].OuterXML;
			}
			else
				throw new EElXMLEncryptionError("xedtExternal mode not allowed for Node list encryption");

			byte[] B = SBUtils.__Global.StrToUTF8(XMLData);             
			InternalEncrypt(B);
		}

		/// <summary>
		/// Raw bytes are accepted only in external mode, that is, any EncryptedDataType other than
		/// element or content.
		/// </summary>
		public void Encrypt(byte[] Data)
		{
			if (EncryptedDataType == TSBXMLEncryptedDataType.edtElement)
				throw new EElXMLEncryptionError("xedtElement mode not allowed for Binary encryption");

			if (EncryptedDataType == TSBXMLEncryptedDataType.edtContent)
				throw new EElXMLEncryptionError("xedtContent mode not allowed for Binary encryption");
        
			InternalEncrypt(Data);
		}

		/// <summary>
		/// Builds the EncryptedData element in Document without attaching it anywhere. The
		/// formatter is used only when at least one formatting handler is assigned.
		/// </summary>
		public TElXMLDOMElement Save(TElXMLDOMDocument Document)
		{
			if (FEncryptedData == null)
				throw new EElXMLEncryptionError("EncryptedData not loaded");

			if (FOnFormatText == null && FOnFormatElement == null)
				return FEncryptedData.SaveToXML(Document);

			TElXMLFormatter Formatter = new TElXMLFormatter();
			Formatter.OnFormatElement = FOnFormatElement;
			Formatter.OnFormatText = FOnFormatText;

			try
			{
				return Formatter.AppendElement(null, FEncryptedData, Document);
			}
			finally
			{
				FreeAndNil(ref Formatter);
			}
		}

		/// <summary>
		/// Creates a new document whose root element is the EncryptedData. Like Save, it uses the
		/// formatter only when a formatting handler is assigned.
		/// </summary>
		public TElXMLDOMDocument SaveToDocument()
		{
			if (FEncryptedData == null)
				throw new EElXMLEncryptionError("EncryptedData not loaded");

			TElXMLDOMDocument Document = new TElXMLDOMDocument();
			if (FOnFormatText == null && FOnFormatElement == null)
			{
				Document.AppendChild(FEncryptedData.SaveToXML(Document));
				return Document;
			}

			TElXMLFormatter Formatter = new TElXMLFormatter();
			Formatter.OnFormatText = FOnFormatText;
			Formatter.OnFormatElement = FOnFormatElement;

			try
			{
				Document.AppendChild(Formatter.AppendElement(null, FEncryptedData, Document));
				return Document;
			}
			finally
			{
				FreeAndNil(ref Formatter);
			}
		}

		public TElXMLEncryptor(Component AOwner)
	    : base(AOwner)
		{
			
		}

		public TElXMLEncryptor() : base(null)
		{
			
		}

		/// <summary>
		/// Handlers are combined into the delegate field. Save and SaveToDocument check this field
		/// to decide whether to format.
		/// </summary>
		public event TSBXMLFormatElementEvent OnFormatElement 
		{
			add
			{
				FOnFormatElement = (TSBXMLFormatElementEvent)Delegate.Combine(FOnFormatElement, value);
			}
			remove
			{
				FOnFormatElement = (TSBXMLFormatElementEvent)Delegate.Remove(FOnFormatElement, value);
			}
		}

		public event TSBXMLFormatTextEvent OnFormatText 
		{
			add
			{
				FOnFormatText = (TSBXMLFormatTextEvent)Delegate.Combine(FOnFormatText, value);
			}
			remove
			{
				FOnFormatText = (TSBXMLFormatTextEvent)Delegate.Remove(FOnFormatText, value);
			}
		}

		/// <summary>
		/// Content key data. InternalEncrypt accepts only TElXMLKeyInfoSymmetricData here.
		/// </summary>
		public TElXMLKeyInfoData KeyData
		{
			get
			{
				return FKeyData;
			}
			set
			{
				FKeyData = value;
			}
		}

		/// <summary>
		/// When true, the content key is protected with FKCKeyData and written to an EncryptedKey
		/// element instead of being placed directly in KeyInfo.
		/// </summary>
		public bool EncryptKey
		{
			get
			{
				return FEncryptKey;
			}
			set
			{
				FEncryptKey = value;
			}
		}

		public string KeyName
		{
			get
			{
				return FKeyName;
			}
			set
			{
				FKeyName = value;
			}
		}

		/// <summary>
		/// Holds one of the TSBXMLEncryptedDataType codes. Any other value means external binary
		/// data, which Encrypt(byte[]) requires.
		/// </summary>
		public short EncryptedDataType
		{
			get
			{
				return FEncryptedDataType;
			}
			set
			{
				FEncryptedDataType = value;
			}
		}

		public short EncryptionMethod
		{
			get
			{
				return FEncryptionMethod;
			}
			set
			{
				FEncryptionMethod = value;
			}
		}

		public short KeyEncryptionType
		{
			get
			{
				return FKeyEncryptionType;
			}
			set
			{
				FKeyEncryptionType = value;
			}
		}

		public short KeyTransportMethod
		{
			get
			{
				return FKeyTransportMethod;
			}
			set
			{
				FKeyTransportMethod = value;
			}
		}

		public short KeyWrapMethod
		{
			get
			{
				return FKeyWrapMethod;
			}
			set
			{
				FKeyWrapMethod = value;
			}
		}

		/// <summary>
		/// Recorded only in external mode, and only when not empty.
		/// </summary>
		public string MimeType
		{
			get
			{
				return FMIMEType;
			}
			set
			{
				FMIMEType = value;
			}
		}
	}
}
