/*
 * Decrypts XML Encryption EncryptedData elements, either with a symmetric key the caller supplies
 * or with a content key it first recovers from an EncryptedKey element. A Load overload parses the
 * element and maps its algorithm and data-type URIs to the small numeric codes kept in inherited
 * fields. Decrypt then reads those codes to unwrap or RSA-decrypt the content key, decrypt the
 * cipher data and, for element or content data, parse the plaintext into DOM nodes. Load must run
 * before Decrypt. Results stay in DecryptedData, DecryptedNode or DecryptedNodeList until the next
 * Decrypt or Dispose frees them.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using System.Security.Cryptography;


using System.Threading;


using SBUtils;
using SBASN1;
using SBASN1Tree;	
using SBCRL;
using SBCustomCertStorage;
using SBPKCS7;
using SBPKCS12;
using SBConstants;
using SBRDN;
using SBPublicKeyCrypto;
using SBSHA;
using SBSymmetricCrypto;
using SBSHA2;
using SBHMAC;
using SBMath;
using SBX509;
using SBRSA;
using SBCRLStorage;
using SBCryptoProv;
using SBOCSPClient;

using SBXMLCore;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLEnc;
using SBXMLSec;

namespace SBXMLEnc
{
    /// <summary>
    /// The component is designed to decrypt the EncryptedData element according to XML Encryption specification.
    /// </summary>
	[ToolboxItem(true)]
	[ComVisible(true)]
	public class TElXMLDecryptor : TElXMLEncProcessor
	{
		/// <summary>
		/// Guards Dispose so that cleanup and the base call run at most once.
		/// </summary>
		private bool FDisposed;
		
		/// <summary>
		/// Set only when the plaintext parsed to exactly one node. It is a clone that this object
		/// frees in ClearData.
		/// </summary>
		protected TElXMLDOMNode FDecryptedNode;

		/// <summary>
		/// Set instead of FDecryptedNode when content-type data parsed to several sibling nodes.
		/// </summary>
		protected TElXMLDOMNodeList FDecryptedNodeList;
		
		/// <summary>
		/// Raw plaintext bytes. Set on every successful decryption, whatever the data type.
		/// </summary>
		protected byte[] FDecryptedData;
		
		/// <summary>
		/// True when FKeyData was created here from a decrypted content key and must be freed here.
		/// False when the caller supplied it through KeyData.
		/// </summary>
		protected bool FOwnKeyData;
		
		/// <summary>
		/// Runs at the start of every InternalDecrypt and in Dispose, so nodes returned by an
		/// earlier decryption are freed once the next one starts. Callers must not keep those
		/// references.
		/// </summary>
		protected void ClearData()
		{
			Object TempObject = FDecryptedNode;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FDecryptedNode = TempObject as SBXMLCore.TElXMLDOMNode;
			TempObject = FDecryptedNodeList;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FDecryptedNodeList = TempObject as SBXMLCore.TElXMLDOMNodeList;
			SBUtils.__Global.SetLength(ref FDecryptedData, 0);
		}
		
		/// <summary>
		/// Returns 0 on success or an error code, and never lets a crypto exception escape. The
		/// checks run in order: loaded data, owner document, RC4 key size. Next the content key is
		/// obtained, then its length is checked, then the cipher data is decrypted. For data types
		/// 0 and 1 the plaintext is also parsed into DOM nodes.
		/// </summary>
		protected int InternalDecrypt(TElXMLDOMDocument OwnerDocument)
		{
			int Result = 0;
			byte[] DecryptedKey = null;
			
			SBUtils.__Global.SetLength(ref DecryptedKey, 0);
			ClearData();
			// Stays -1 unless an OAEP digest URI is recognised. A negative value leaves the RSA
			// key material's hash algorithm untouched.
			int Method = -1;
			if (FEncryptedData == null)
			{
				Result = 34049;
				return Result;
			}
			// data types 0 (element) and 1 (content) need an owner document
			if ((FEncryptedDataType != 2) && (OwnerDocument == null))
			{
				Result = 34056;
				return Result;
			}
			// RC4 needs an explicit key size
			if ((FEncryptionMethod == 4) && (EncryptedData.EncryptionMethod.KeySize <= 0))
			{
				Result = 34054;
				return Result;
			}
			string DigestMethod = null;
			// The key is recovered from EncryptedKey only when Load found one and either a key
			// encryption key is set or no content key was supplied. For example, with a KEK set
			// and KeyData also set, the key is still unwrapped and KeyData is replaced.
			if (FEncryptKey && ((FKCKeyData != null) || (FKeyData == null)))
			{
				// asymmetric key encryption with RSA-OAEP
				if ((KeyEncryptionType == 0) && (KeyTransportMethod == 1))
				{
					// Each known digest URI maps to a hash constant. An empty or missing digest
					// keeps the key material's default. Any other non-empty URI fails.
					DigestMethod = EncryptedData.EncryptedKey.EncryptionMethod.DigestMethod;
					if (DigestMethod == "http://www.w3.org/2000/09/xmldsig#sha1")
					{
						Method = 28929;
					}
					else if (DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#md5")
					{		
						Method = 28930;
					}
					else if (DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#sha224")
					{
						Method = 28935;
					}
					else if (DigestMethod == "http://www.w3.org/2001/04/xmlenc#sha256")
					{
						Method = 28932;
					}
					else if (DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#sha384")
					{
						Method = 28933;
					}
					else if (DigestMethod == "http://www.w3.org/2001/04/xmlenc#sha512")
					{
						Method = 28934;
					}
					else if ((DigestMethod != null?DigestMethod:"").Length > 0)
					{
						Result = 34053;
						return Result;
					}
				}
				if (FKCKeyData == null)
				{
					Result = 34130;
					return Result;
				}
				if (FKeyEncryptionType == 0)
				{
					// Refreshes FRSAKeyMaterial from the key-encryption-key data before it is
					// checked. Null here means the KEK data could not provide RSA material.
					UpdateRSAKeyMaterial(true);
					if (FRSAKeyMaterial == null)
					{
						Result = 34131;
						return Result;
					}
					if (KeyTransportMethod == 1)
					{
						if (Method > 0)
						{
							FRSAKeyMaterial.HashAlgorithm = Method;
						}
						// Non-empty OAEPparams bytes become the OAEP label as a byte string.
						if ((EncryptedData.EncryptedKey.EncryptionMethod.OAEPparams != null? EncryptedData.EncryptedKey.EncryptionMethod.OAEPparams.Length:0) > 0)
						{
						    FRSAKeyMaterial.StrLabel = SBUtils.__Global.StringOfBytes(EncryptedData.EncryptedKey.EncryptionMethod.OAEPparams);
						}
					}
					try
					{
						DecryptedKey = KeyTransportDecrypt(EncryptedData.EncryptedKey.CipherData.CipherValue, FRSAKeyMaterial, 
							KeyTransportMethod);
					}
					catch 
					{
						Result = 34128;
						return Result;
					}
				}
				else
				{
					// Key wrap needs raw symmetric KEK bytes, so any other KeyInfo data type is
					// rejected.
					if (!(FKCKeyData is TElXMLKeyInfoSymmetricData))
					{
						Result = 34131;
						return Result;
					}
					try
					{
						DecryptedKey = KeyWrapDecrypt(EncryptedData.EncryptedKey.CipherData.CipherValue, 
							(FKCKeyData as TElXMLKeyInfoSymmetricData).Key.Key, KeyWrapMethod);
					}
					catch
					{
						Result = 34128;
						return Result;
					}
				}
				// The previous content key is released only if this object owns it. The recovered
				// key then becomes a new owned symmetric key data object, so later decryptions and
				// Dispose free it.
				if (FOwnKeyData)
				{
					Object TempObject = FKeyData;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					FKeyData = TempObject as SBXMLSec.TElXMLKeyInfoData;
				}
				else
				{
					FKeyData = null;
				}
				FOwnKeyData = true;
				FKeyData = new TElXMLKeyInfoSymmetricData(true, FCryptoProviderManager, null);
				(FKeyData as TElXMLKeyInfoSymmetricData).Key.Key = DecryptedKey;
			}
			else
			{
				// Key has been already set or wrapped in the file
				if (FKeyData == null)
				{
					Result = 34098;
					return Result;
				}
				if (!(FKeyData is TElXMLKeyInfoSymmetricData))
				{
					Result = 34099;
					return Result;
				}
			}
			// A declared KeySize must equal the byte length of the content key exactly. With no
			// KeySize, any length passes to the cipher.
			if ((EncryptedData.EncryptionMethod.KeySize > 0) && (((FKeyData as TElXMLKeyInfoSymmetricData).Key.Key != null? (FKeyData as TElXMLKeyInfoSymmetricData).Key.Key.Length:0) != EncryptedData.EncryptionMethod.KeySize))
			{
				Result = 34055;
				return Result;
			}
			try
			{
				// Falls back to bytes loaded through a CipherReference only when there is no
				// inline CipherValue. An inline value takes precedence.
				if (((EncryptedData.CipherData.CipherValue != null? EncryptedData.CipherData.CipherValue.Length:0) == 0) && (EncryptedData.CipherData.FCipherReference != null))
				{
					// DecryptedKey is reused here to hold the decrypted content, not a key.
					DecryptedKey = DecryptData(EncryptedData.CipherData.CipherReference.CipherValue, (FKeyData as TElXMLKeyInfoSymmetricData).Key, FEncryptionMethod);
				}
				else
				{
					DecryptedKey = DecryptData(EncryptedData.CipherData.CipherValue, (FKeyData as TElXMLKeyInfoSymmetricData).Key, FEncryptionMethod);
				}
			}
			catch
			{
				Result = 34096;
				return Result;
			}
			FDecryptedData = DecryptedKey;
			if (FEncryptedDataType != 2)
			{
				// The plaintext is read as UTF-8 and parsed as markup inside a temporary element.
				// Its child nodes are the decrypted XML.
				string AUnicodeString = SBUtils.__Global.UTF8ToStr(FDecryptedData);
				TElXMLDOMElement DataNode = OwnerDocument.CreateElement("none");
				DataNode.InnerXML = AUnicodeString;
				// Plaintext that yields no child node, such as empty output, counts as invalid
				// XML.
				if (!(DataNode.HasChildNodes()))
				{
					Object TempObject = DataNode;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					DataNode = TempObject as SBXMLCore.TElXMLDOMElement;
					Result = 34050;
					return Result;
				}
				else
				{
					// Several top-level nodes are an error for Element data, which must decrypt to
					// one node. Content data keeps all of them in a node list.
					if (DataNode.FirstChild.NextSibling != null)
					{
						if (FEncryptedDataType == 0)
						{
							Object TempObject = DataNode;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							DataNode = TempObject as SBXMLCore.TElXMLDOMElement;
							Result = 34050;
							return Result;
						}
						// The temporary element is not freed on this path, because the node list
						// is built over it.
						FDecryptedNodeList = new TElXMLDOMNodeList(DataNode, true);
					}
					else
					{
						// A single node is cloned so that the temporary wrapper can be freed at
						// once.
						FDecryptedNode = DataNode.FirstChild.CloneNode(true);
						Object TempObject = DataNode;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						DataNode = TempObject as SBXMLCore.TElXMLDOMElement;
					}
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Parses the loaded EncryptedData into the numeric settings that InternalDecrypt reads.
		/// Unlike InternalDecrypt, it throws on bad input. Mime type, key name and the EncryptKey
		/// flag are reset first, so a reload leaves no stale values.
		/// </summary>
		protected void InternalLoad()
		{
			string URI = null;
			string SymmetricKeyAlgorithmURL = null;
			string AsymmetricKeyAlgorithmURL = null;
			TElXMLDOMElement Element = null;
			FMIMEType = "";
			FKeyName = "";
			FEncryptKey = false;
			
			if (FEncryptedData == null)
			{
				throw new EElXMLDecryptionError("EncryptedData not loaded");
			}
			if (EncryptedData.EncryptionMethod.IsEmpty())
			{
				throw new EElXMLEncryptedDataStructureError(String.Format("XML element '{0}' not found.", "EncryptionMethod"));
			}
			// Element maps to 0 and Content to 1. Any other DataType, including none, counts as
			// binary data 2, and only then is the MimeType kept.
			if (EncryptedData.DataType == "http://www.w3.org/2001/04/xmlenc#Element")
			{
				FEncryptedDataType = 0;
			}
			else if (EncryptedData.DataType == "http://www.w3.org/2001/04/xmlenc#Content")
			{
				FEncryptedDataType = 1;
			}
			else
			{
				FMIMEType = EncryptedData.MimeType;
				FEncryptedDataType = 2;
			}
			// Symmetric key algorithm
			SymmetricKeyAlgorithmURL = EncryptedData.EncryptionMethod.Algorithm;
			if (SymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmlenc#tripledes-cbc")
			{
				FEncryptionMethod = 0;
			}
			else if ((SymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmlenc#aes128-cbc") || (SymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmlenc#aes192-cbc") || (SymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmlenc#aes256-cbc"))
			{
				FEncryptionMethod = 1;
			}
			else if (SymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmlenc#des-cbc")
			{
				FEncryptionMethod = 3;
			}
			else if ((SymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmldsig-more#camellia128-cbc") || (SymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmldsig-more#camellia192-cbc") || (SymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmldsig-more#camellia256-cbc"))
			{
				FEncryptionMethod = 2;
			}
			else if (SymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmldsig-more#arcfour")
			{
				FEncryptionMethod = 4;
			}
			else
			{
				throw new EElXMLDecryptionError("Unsupported algorithm");
			}
			// With no embedded EncryptedKey, the first RetrievalMethod in KeyInfo is followed. Its
			// local URI is resolved by Id within the same owner document.
			if ((EncryptedData.FEncryptedKey == null) || (EncryptedData.EncryptedKey.IsEmpty()))
			{
				URI = "";
				for (int I = 0, Last = EncryptedData.KeyInfo.Count - 1; I <= Last; ++I)
				{
					if (EncryptedData.KeyInfo.get_ItemsDefault(I) is TElXMLKeyInfoRetrievalMethod)
					{
						URI = (EncryptedData.KeyInfo.get_ItemsDefault(I) as TElXMLKeyInfoRetrievalMethod).URI;
						break;
					}
				}
				// Any failure while resolving the reference is ignored. Decryption then simply
				// proceeds without an EncryptedKey.
				try
				{
					URI = SBXMLUtils.__Global.ExtractIdFromLocalURI(URI);
					if ((URI != null? URI.Length:0) > 0)
					{
						Element = SBXMLUtils.__Global.FindElementById(EncryptedData.XMLElement.OwnerDocument.DocumentElement, URI);
						if (Element != null)
						{
							EncryptedData.EncryptedKey.LoadFromXML(Element);
						}
					}
				}
				catch
				{
				}
			}
			if (EncryptedData.FEncryptedKey != null)
			{
				// An EncryptedKey found this way must either have no DataType or the EncryptedKey
				// type URI.
				if ((EncryptedData.EncryptedKey.DataType != "http://www.w3.org/2001/04/xmlenc#EncryptedKey") && ((EncryptedData.EncryptedKey.DataType != null? EncryptedData.EncryptedKey.DataType.Length:0) > 0))
				{
					throw new EElXMLDecryptionError("Invalid XML element.");
				}
				FEncryptKey = true;
				if (EncryptedData.EncryptedKey.EncryptionMethod.IsEmpty())
				{
					throw new EElXMLEncryptedDataStructureError(String.Format("XML element '{0}' not found.", "EncryptedKey\\EncryptionMethod"));
				}
				AsymmetricKeyAlgorithmURL = EncryptedData.EncryptedKey.EncryptionMethod.Algorithm;
				// Defaults to key wrap (1). Only the two RSA URIs switch to transport (0), with
				// PKCS#1 v1.5 as 0 and OAEP as 1. Wrap methods are triple DES 0 and
				// AES-128/192/256 as 1 to 3.
				FKeyEncryptionType = 1;
				if (AsymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmlenc#rsa-1_5")
				{
					FKeyEncryptionType = 0;
					FKeyTransportMethod = 0;
				}
				else if (AsymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p")
				{
					FKeyEncryptionType = 0;
					FKeyTransportMethod = 1;
				}
				else if (AsymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmlenc#kw-tripledes")
				{
					FKeyWrapMethod = 0;
				}
				else if (AsymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmlenc#kw-aes128")
				{
					FKeyWrapMethod = 1;
				}
				else if (AsymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmlenc#kw-aes192")
				{
					FKeyWrapMethod = 2;
				}
				else if (AsymmetricKeyAlgorithmURL == "http://www.w3.org/2001/04/xmlenc#kw-aes256")
				{
					FKeyWrapMethod = 3;
				}
				else
				{
					throw new EElXMLDecryptionError("Unsupported Key Encryption Key (KEK) algorithm");
				}
				// With an EncryptedKey, the name reported is the key encryption key's name, not
				// the content key's.
				FKeyName = EncryptedData.EncryptedKey.KeyInfo.KeyName;
			}
			else
			{
				FKeyName = EncryptedData.KeyInfo.KeyName;
			}
		}
		
		/// <summary>
		/// For block ciphers, Buf holds the IV in its first block followed by the ciphertext. For
		/// example, AES with Buf of 48 bytes uses bytes 0 to 15 as the IV and decrypts the
		/// remaining 32. Stream ciphers take Buf whole.
		/// </summary>
		protected byte[] DecryptData(byte[] Buf, TElSymmetricKeyMaterial KeyMaterial, short AMethod)
		{
            TElSymmetricCrypto Crypto = null;
			byte[] DecryptedData = null;
			
			SBUtils.__Global.SetLength(ref DecryptedData, 0);

			// The cipher object is chosen from the method code and the key length, and it is
			// always freed in the finally block.
			Crypto = GetSymmetricCrypto(AMethod, KeyMaterial.Key?.Length??0);
			try
			{
				if (Crypto.IsStreamCipher)
				{
					Crypto.KeyMaterial = KeyMaterial;
					int ResSize = 0;
					// The first call runs with an empty output buffer so that ResSize reports the
					// needed size. The second call fills the sized buffer.
					Crypto.Decrypt(Buf, 0, Buf?.Length ?? 0, ref DecryptedData, 0, ref ResSize);
					SBUtils.__Global.SetLength(ref DecryptedData, ResSize);

					Crypto.Decrypt(Buf, 0, Buf?.Length ?? 0, ref DecryptedData, 0, ref ResSize);
					SBUtils.__Global.SetLength(ref DecryptedData, ResSize);
				}
				else
				{
					// At least two whole blocks are required, one for the IV and one of data. For
					// example, 16 or 40 bytes of AES input are rejected.
					if ((Buf?.Length ?? 0) % Crypto.BlockSize != 0 || (Buf?.Length ?? 0) <= Crypto.BlockSize)
					{
						throw new EElXMLDecryptionError("The encrypted data is corrupted or Key is incorrect.");
					}

					byte[] IVArray = null;

					SBUtils.__Global.SetLength(ref IVArray, Crypto.BlockSize);
					SBUtils.__Global.Move(Buf, 0, IVArray, 0, Crypto.BlockSize);
					// The IV is written into the caller's key material, so that object keeps the
					// last IV afterwards.
					KeyMaterial.IV = IVArray;

					Crypto.KeyMaterial = KeyMaterial;
					int ResSize = (Buf?.Length ?? 0) - Crypto.BlockSize;
					SBUtils.__Global.SetLength(ref DecryptedData, ResSize);

					Crypto.Decrypt(Buf, Crypto.BlockSize, (Buf?.Length ?? 0) - Crypto.BlockSize, ref DecryptedData, 0, ref ResSize);
					// ResSize is updated by Decrypt, so the output is trimmed to the length
					// actually produced.
					SBUtils.__Global.SetLength(ref DecryptedData, ResSize);
				}
			}
			finally
			{
				Object TempObject = Crypto;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				Crypto = TempObject as SBSymmetricCrypto.TElSymmetricCrypto;
			}
			return DecryptedData;
		}

		/// <summary>
		/// Reverses AES key wrap with raw ECB AES. It checks that the recovered integrity block
		/// equals KeyWrap_AES_IV and returns the unwrapped key bytes that follow it in the input
		/// order.
		/// </summary>
		protected byte[] AESKeyWrapDecrypt(byte[] EncryptedWrappedKey, byte[] KeyEncryptionKey)
		{
			int KEKAlgorithm;
			if ((KeyEncryptionKey?.Length ?? 0) == 16)
			{
				KEKAlgorithm = 28677;
			}
			else if ((KeyEncryptionKey?.Length ?? 0) == 24)
			{
				KEKAlgorithm = 28678;
			}
			else if ((KeyEncryptionKey?.Length ?? 0) == 32)
			{
				KEKAlgorithm = 28679;
			}
			else
			{
				throw new EElXMLDecryptionError("The length of AES key is either 128, 192 or 256 bits.");
			}

			// determining the number of 64-bit blocks in the wrapped key
			int n = ((EncryptedWrappedKey?.Length ?? 0) >> 3) - 1;
			// Input must be whole 8-byte blocks and more than one block. For example, 24 bytes
			// gives n = 2 and 16 bytes gives n = 1, while 8 bytes (n = 0) and 20 bytes are
			// rejected.
			if (((EncryptedWrappedKey?.Length ?? 0) & 7) != 0 || n <= 0)
			{
				throw new EElXMLDecryptionError("The length of the encrypted data in Key Wrap must be 16, 24, 32 and etc. bytes.");
			}

			TElAESSymmetricCrypto lAES = new TElAESSymmetricCrypto(KEKAlgorithm, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmECB, FCryptoProviderManager, null);
			lAES.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
			TElSymmetricKeyMaterial KeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);
			byte[] BakR = null;
			try
			{
				KeyMaterial.Key = KeyEncryptionKey;
				lAES.KeyMaterial = KeyMaterial;
				int ResLen = lAES.BlockSize;
				byte[] RKey = null;
				SBUtils.__Global.SetLength(ref RKey, ResLen);
				byte[] A = null;
				byte[] BackA = null;
				byte[] R = null;

				// A single wrapped block pair is one 16-byte ECB decryption. Its first half is
				// checked against the IV and its second half is the key.
				if (n == 1)
				{
					lAES.Decrypt(EncryptedWrappedKey, 0, ResLen, ref RKey, 0, ref ResLen);
					for (int I = 0; I <= 7; ++I)
					{
						if (RKey[I] != SBXMLEnc.__Global.KeyWrap_AES_IV[I])
						{
							throw new EElXMLDecryptionError("The encrypted data in Key Wrap is corrupted or Key Encryption Key (KEK) is incorrect.");
						}
					}

					SBUtils.__Global.SetLength(ref BakR, 8);
					SBUtils.__Global.Move(RKey, 8, BakR, 0, 8);
				}
				else
				{
					// allocating the memory for internal data
					SBUtils.__Global.SetLength(ref A, ResLen);

					SBUtils.__Global.SetLength(ref BackA, SBXMLEnc.__Global.KeyWrap_AES_IV?.Length ?? 0);
					SBUtils.__Global.SetLength(ref R, (EncryptedWrappedKey?.Length ?? 0) - 8);

					// deciphering
					SBUtils.__Global.Move(EncryptedWrappedKey, 0, BackA, 0, SBXMLEnc.__Global.KeyWrap_AES_IV?.Length ?? 0); // BackA <- WrappedKey.A
					SBUtils.__Global.Move(EncryptedWrappedKey, 8, R, 0, R?.Length ?? 0);                  // R <- WrappedKey.R
					lAES.InitializeDecryption();
					// Six rounds run backwards over the n blocks. With n = 2, T takes the values
					// 12, 11, 10 and so on down to 1, matching the wrap order in reverse.
					for (int J = 5; J >= 0; --J)
					{
						for (int I = n; I >= 1; --I)
						{
							RKey[0] = BackA[0];                            // A.A := BackA
							RKey[1] = BackA[1];
							RKey[2] = BackA[2];
							RKey[3] = BackA[3];
							int T = I + J * n;                 // T = n * J + I
							// T is XORed big-endian into bytes 4 to 7. For T = 12, only byte 7
							// changes, by 0x0C.
							for (int M = 7; M >= 4; --M)
							{
								RKey[M] = (byte)(BackA[M] ^ ((T >> (8 * (7 - M))) & 0xFF));   // A.A := BackA ^ T
							}

							SBUtils.__Global.Move(R, 8 * (I - 1), RKey, 8, 8);                                       // A.R := R[I]
							lAES.DecryptUpdate(RKey, 0, ResLen, ref A, 0, ref ResLen);                                // B := AES-1-DEC(K, A.R)
							SBUtils.__Global.Move(A, 0, BackA, 0, 8);                                                // BackA := MSB64(B)
							SBUtils.__Global.Move(A, 8, R, 8 * (I - 1), 8);                                          // R[I] := LSB64(B)
						}
					}

					// After all rounds, BackA must equal the fixed IV. Otherwise the KEK is wrong
					// or the data was altered.
					for (int I = 0; I <= 7; ++I)
					{
						if (BackA[I] != SBXMLEnc.__Global.KeyWrap_AES_IV[I])
						{
							throw new EElXMLDecryptionError("The encrypted data in Key Wrap is corrupted or Key Encryption Key (KEK) is incorrect.");
						}
					}

					BakR = R;
				}
			}
			finally
			{
				Object TempObject = lAES;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				lAES = TempObject as TElAESSymmetricCrypto;
				TempObject = KeyMaterial;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				KeyMaterial = TempObject as SBSymmetricCrypto.TElSymmetricKeyMaterial;
			}

			return BakR;
		}

		/// <summary>
		/// Reverses the triple-DES key wrap in two CBC passes. The first pass uses a fixed IV, then
		/// the buffer is byte-reversed and decrypted again. The result ends in an 8-byte SHA-1
		/// check that must match the key.
		/// </summary>
		protected byte[] TripleDESKeyWrapDecrypt(byte[] EncryptedWrappedKey, byte[] KeyEncryptionKey)
		{
			// Only 32, 40 or 48 wrapped bytes pass this check.
			if (((EncryptedWrappedKey?.Length ?? 0) != 32) && ((EncryptedWrappedKey?.Length ?? 0) != 40) &&
					((EncryptedWrappedKey?.Length ?? 0) != 48))
			{
				throw new EElXMLDecryptionError("The length of the data in Encrypted Wrapped Key is either 16, 24 or 32 bytes.");
			}

			TEl3DESSymmetricCrypto lTripleDES = new TEl3DESSymmetricCrypto(28675, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC, FCryptoProviderManager, null);
			lTripleDES.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
			TElSymmetricKeyMaterial KeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);

			byte[] IV = null;
			int ResSize = 0;
			int ResLen = 0;
			int I = 0;
			byte Temp = 0;
			byte[] Res2 = null;
			byte[] IntermK = null;

			try
			{
				KeyMaterial.Key = KeyEncryptionKey;

				SBUtils.__Global.SetLength(ref IV, lTripleDES.BlockSize);
				SBUtils.__Global.Move(SBXMLEnc.__Global.KeyWrap_TripleDES_IV, 0, IV, 0, SBXMLEnc.__Global.KeyWrap_TripleDES_IV?.Length ?? 0);
				KeyMaterial.IV = IV;

				lTripleDES.KeyMaterial = KeyMaterial;

				ResSize = EncryptedWrappedKey?.Length ?? 0;
				SBUtils.__Global.SetLength(ref IntermK, ResSize);

				lTripleDES.Decrypt(EncryptedWrappedKey, 0, ResSize, ref IntermK, 0, ref ResSize);

				// This reverses the whole buffer in place. For 40 bytes, Half is 20, so byte 0
				// swaps with 39 and byte 19 with 20.
				ResLen = IntermK?.Length ?? 0;
				// the bound is fixed before the loop, as ResLen shrinks inside it
				int Half = ResLen >> 1;
				for (I = 0; I <= Half - 1; ++I)
				{
					--ResLen;
					Temp = IntermK[I];
					IntermK[I] = IntermK[ResLen];
					IntermK[ResLen] = Temp;
				}

				// The first block of the reversed buffer is copied into the key material's IV
				// array. The rest, for example 40 - 8 = 32 bytes, is decrypted into Res2.
				ResSize = (IntermK?.Length ?? 0) - lTripleDES.BlockSize;
				SBUtils.__Global.SetLength(ref Res2, ResSize);

				SBUtils.__Global.Move(IntermK, 0, KeyMaterial.IV, 0, lTripleDES.BlockSize);
				lTripleDES.Decrypt(IntermK, lTripleDES.BlockSize, ResSize, ref Res2, 0, ref ResSize);
			}
			finally
			{
				Object TempObject = lTripleDES;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				lTripleDES = TempObject as TEl3DESSymmetricCrypto;
				TempObject = KeyMaterial;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				KeyMaterial = TempObject as SBSymmetricCrypto.TElSymmetricKeyMaterial;
			}

			byte[] DecKey = null;
			// The last 8 bytes of Res2 are the checksum. For a 32-byte Res2, the key is bytes 0 to
			// 23 and the checksum is bytes 24 to 31.
			SBUtils.__Global.SetLength(ref DecKey, (Res2?.Length ?? 0) - 8);
			SBUtils.__Global.Move(Res2, 0, DecKey, 0, DecKey?.Length ?? 0);

			// The first 8 bytes of the key's SHA-1 digest must equal the trailing checksum.
			byte[] SHA1Sum = SBUtils.__Global.DigestToByteArray160(SBSHA.__Global.HashSHA1(DecKey));
			for (I = 0; I <= 7; ++I)
			{
				if (SHA1Sum[I] != Res2[(DecKey?.Length ?? 0) + I])
				{
					throw new EElXMLDecryptionError("The encrypted data in Key Wrap is corrupted or Key Encryption Key (KEK) is incorrect.");
				}
			}

			return DecKey;
		}

		/// <summary>
		/// Routes to the wrap routine for the method code. For AES, the KEK length must fit the
		/// method: 16 bytes for 1, 24 for 2 and 32 for 3. A 32-byte KEK with method 1 is refused.
		/// </summary>
		protected byte[] KeyWrapDecrypt(byte[] EncryptedWrappedKey, byte[] KeyEncryptionKey, short AMethod)
		{
			// 0: TripleDES, 1..3: AES-128/192/256
			if (AMethod == 0)
			{
				return TripleDESKeyWrapDecrypt(EncryptedWrappedKey, KeyEncryptionKey);
			}
			else if (AMethod == 1 || AMethod == 2 || AMethod == 3)
			{
				if ((KeyEncryptionKey?.Length ?? 0) == 16 && AMethod == 1 ||
					(KeyEncryptionKey?.Length ?? 0) == 24 && AMethod == 2 ||
					(KeyEncryptionKey?.Length ?? 0) == 32 && AMethod == 3)
				{
					return AESKeyWrapDecrypt(EncryptedWrappedKey, KeyEncryptionKey);
				}
				else
				{
					throw new EElXMLDecryptionError("The Key Wrap method is incorrect for the current Key Encryption Key (KEK).");
				}
			}
			else
			{
				throw new EElXMLDecryptionError("The Key Wrap method is incorrect.");
			}
		}

		/// <summary>
		/// Method 0 selects PKCS#1 v1.5 padding and any other value selects OAEP. The OAEP hash and
		/// label come from the key material prepared in InternalDecrypt.
		/// </summary>
		protected byte[] KeyTransportDecrypt(byte[] EncryptedTransportedKey, SBPublicKeyCrypto.TElRSAKeyMaterial RSAKey, short AMethod)
		{
			TElRSAPublicKeyCrypto RSA = new TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
			byte[] Result = null;
			try
			{
				RSA.KeyMaterial = RSAKey;
				RSA.InputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				RSA.OutputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				if (AMethod == 0)
				{
					RSA.CryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1;
				}
				else
				{
					RSA.CryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktOAEP;
				}

				int ResSize = 0;
				// The first call sizes the output through ResSize and the second fills it. Binary
				// encoding on both sides means no text conversion.
				RSA.Decrypt(EncryptedTransportedKey, 0, EncryptedTransportedKey?.Length ?? 0, ref Result, 0, ref ResSize);
				SBUtils.__Global.SetLength(ref Result, ResSize);

				RSA.Decrypt(EncryptedTransportedKey, 0, EncryptedTransportedKey?.Length ?? 0, ref Result, 0, ref ResSize);
				SBUtils.__Global.SetLength(ref Result, ResSize);
			}
			finally
			{
				Object TempObject = RSA;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				RSA = TempObject as TElRSAPublicKeyCrypto;
			}
			return Result;
		}
		
		/// <summary>
		/// Frees the current key data only if this object created it. The new value stays owned by
		/// the caller and is never freed here.
		/// </summary>
		protected void SetKeyData(TElXMLKeyInfoData Value)
		{
			if (FOwnKeyData)
			{
				Object TempObject = FKeyData;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				FKeyData = TempObject as SBXMLSec.TElXMLKeyInfoData;
			}
			FOwnKeyData = false;
			FKeyData = Value;
		}

		/// <summary>
		/// The base Dispose runs in the finally block, so it is reached even if the cleanup throws.
		/// Caller-supplied key data is only dropped, not freed.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						ClearData();
						if (FOwnKeyData)
						{
							Object TempObject = FKeyData;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							FKeyData = TempObject as SBXMLSec.TElXMLKeyInfoData;
						}
						else
						{
							FKeyData = null;
						}
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

        //:#<summary>
        //:#Decrypts the message.
        //:#</summary>
        //:#<param name="OwnerDocument">
        //:#An object of <see cref="SBXMLCore.TElXMLDOMDocument"/> to which the decrypted data is tied.
        //:#</param>
        //:#<remarks>
        //:#If the data carries an EncryptedKey element and a key encryption key is set 
        //:#(or <see cref="KeyData"/> is empty), the method decrypts the key from the EncryptedKey element; 
        //:#otherwise it decrypts with the key provided with <see cref="KeyData"/> property.
        //:#</remarks>
        //:#<returns>
        //:#Returns <b>0</b> on success or an error code on error.
        //:#</returns>
		public int Decrypt(TElXMLDOMDocument OwnerDocument)
		{
			// The license check throws before any decryption. Under the shown version and
			// user-name condition, the call also pauses for 1.5 seconds before decrypting.
			int Result = -1;

			if (!SBUtils.TElSet.op_In((object)SBUtils.TSBLicenseType.ltXML, SBUtils.__Global.GetLicense()))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}

			if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
			{
				Thread.Sleep(1500);
			}

			Result = InternalDecrypt(OwnerDocument);

			return Result;
		}

		
		// Loads the data to decrypt
        //:#<summary> 
		//:#Loads the XML element to decrypt.
        //:#</summary> 
		//:#<param name="Element">
		//:#The XML element to load decryption information from. The element must be of type EncryptedData.
		//:#</param>
		//:#<remarks>
		//:#Raises <see cref="EElXMLDecryptionError"/> is loading failed.
		//:#</remarks>
		public void Load(TElXMLDOMElement Element)
		{
			// The previous EncryptedData is freed before the argument is validated, so even a
			// failed Load leaves nothing loaded.
			Object TempObject = FEncryptedData;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FEncryptedData = TempObject as TElXMLEncryptedData;
			
			if (Element == null)
			{
				throw new EElXMLDecryptionError("No XML element available.");
			}
			
			// Locates EncryptedData in the XML Encryption namespace, starting from the given
			// element.
			Element = SBXMLUtils.__Global.FindElementByName(Element, "EncryptedData", "http://www.w3.org/2001/04/xmlenc#");
			if (Element == null)
			{
				throw new EElXMLDecryptionError("Invalid XML element.");
			}
			
			EncryptedData.LoadFromXML(Element);
			InternalLoad();
		}

        //:#<summary> 
		//:#Loads the document from a specified XML document. 
        //:#</summary> 
		//:#<param name="Document">
		//:#The document to load decryption information from.
		//:#</param>
		//:#<remarks>
		//:#Raises <see cref="EElXMLDecryptionError"/> is loading failed.
		//:#</remarks>
		public void Load(TElXMLDOMDocument Document)
		{
			Object TempObject = FEncryptedData;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FEncryptedData = TempObject as TElXMLEncryptedData;
			
			if (Document == null)
			{
				throw new EElXMLDecryptionError("No XML document available.");
			}
			
			// Unlike the element overload, the document element is used directly, with no check
			// that it is an EncryptedData element.
			TElXMLDOMElement Element = Document.DocumentElement;

			if (Element == null)
			{
				throw new EElXMLDecryptionError("Invalid XML element.");
			}
			
			EncryptedData.LoadFromXML(Element);
			InternalLoad();
		}

		
		// Creates an instance of the class
		public TElXMLDecryptor(Component AOwner) : base(AOwner)
        {
        }

        // Creates an instance of the class
        public TElXMLDecryptor() : base(null)
        {
        }
		
		/// <summary>
		/// The setter replaces the reference without freeing the previous node. Whatever is held
		/// when the next decryption or Dispose runs gets freed.
		/// </summary>
		public TElXMLDOMNode DecryptedNode
		{
			get { return FDecryptedNode; }
			set { FDecryptedNode = value; }
		}
		
		
		public TElXMLDOMNodeList DecryptedNodeList
		{
			get { return FDecryptedNodeList; }
			set { FDecryptedNodeList = value; }
		}
		
		
		public byte[] DecryptedData
		{
			get { return FDecryptedData; }
			set { FDecryptedData = value; }
		}

		
		public short EncryptedDataType
		{
			get { return FEncryptedDataType; }
		}

		
		public short EncryptionMethod
		{
			get { return FEncryptionMethod; }
		}

		
		public bool EncryptKey
		{
			get { return FEncryptKey; }
		}

		
		public string KeyName
		{
			get { return FKeyName; }
		}

		
		public short KeyEncryptionType
		{
			get { return FKeyEncryptionType; }
		}

		
		public short KeyTransportMethod
		{
			get { return FKeyTransportMethod; }
		}

		
		public short KeyWrapMethod
		{
			get { return FKeyWrapMethod; }
		}

		
		public string MimeType
		{
			get { return FMIMEType; }
		}
		
		
		/// <summary>
		/// Assignments go through SetKeyData, so the assigned object is never freed by this class.
		/// </summary>
		public TElXMLKeyInfoData KeyData
		{
			get { return FKeyData; }
			set { this.SetKeyData(value); }
		}
}
}
