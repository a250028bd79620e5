/*
 * Holds the state for XML signature processing and works out which key to use for it.
 * UpdateKeyMaterial picks key data, either the explicit KeyData or a usable KeyInfo item of the
 * lazily created Signature. From that data it sets FKeyMaterial, FSignerCertificate and
 * FSignerKeyData, and FOwnKeyMaterial records whether the material was created here and must be
 * freed. CalculateHMAC runs a keyed hash, chosen by a method code, over a buffer. Dispose frees
 * owned key material once and then defers to the base class.
 */
using SBHashFunction;
using SBCryptoProv;
using SBPublicKeyCrypto;
using SBXMLSec;
using SBXMLDefs;
using SBX509;
using SBPGPKeys;
using SBUtils;


namespace SBXMLSig
{
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.ComponentModel.ToolboxItem(false)]
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLSigProcessor : TElXMLProcessor
	{
		/// <summary>
		/// Maps aMethod onto a hash algorithm identifier and runs the keyed hash over the whole
		/// buffer in one Update, returning Finish's output. A null Buf is hashed as zero bytes
		/// because sz stays 0.
		/// </summary>
		protected byte[] CalculateHMAC(byte[] Buf, TElHMACKeyMaterial Key, short aMethod)
		{
			byte[] result = null;
			SBUtils.__Global.SetLength(ref result, 0);
			
			int sz = 0;
			if (Buf != null)
				sz = Buf.Length;
			int A;
			// Only codes 0 to 6 are accepted; any other code throws before a hash object exists,
			// so nothing is left to free.
			switch (aMethod) {
				case 0: A = 29446; break;
				case 1: A = 29441; break;
				case 2: A = 29442; break;
				case 3: A = 29443; break;
				case 4: A = 29444; break;
				case 5: A = 29445; break;
				case 6: A = 29447; break;
				default: throw new EElXMLSecurityError("HMAC method not supported.");
			}
			TElHashFunction SBHashFunction_T = new TElHashFunction(A, Key, FCryptoProviderManager, null);
			// The finally frees the hash object even if Update or Finish throws; FreeAndNil takes
			// an object reference, so the variable is cast back afterwards.
			try {
				SBHashFunction_T.Update(Buf, 0, sz);
				result = SBHashFunction_T.Finish();
			}
			finally {
				object hashObj = SBHashFunction_T;
				SBUtils.__Global.FreeAndNil(ref hashObj);
				SBHashFunction_T = hashObj as TElHashFunction;
			}
			return result;
		}
		
		/// <summary>
		/// Clears the signer fields, then resolves key material. SecretKey true means a private key
		/// is needed: with no KeyData the method returns at once without searching KeyInfo, and
		/// X.509 certificates without a private key are passed over.
		/// </summary>
		protected void UpdateKeyMaterial(bool SecretKey)
		{
			object obj;
			// Material created by an earlier call is freed, while borrowed material is only
			// dropped, so its owner keeps it alive.
			if (FOwnKeyMaterial)
			{
				obj = FKeyMaterial;
				SBUtils.__Global.FreeAndNil(ref obj);
				FKeyMaterial = obj as TElPublicKeyMaterial;
			}
			else FKeyMaterial = null;
			FOwnKeyMaterial = false;
			
			FSignerCertificate = null;
			FSignerKeyData = null;
			TElXMLKeyInfoData data = FKeyData;
			if (data == null)
			{
				if (SecretKey)
					return;
				// Search order: X.509 or PGP items that carry a certificate, store or key win over
				// raw RSA, GOST 2001 or DSA public key values, even when those appear earlier in
				// KeyInfo.
				if (Signature.FKeyInfo != null)
				{
					int _TMP1000 = Signature.KeyInfo.Count;
					for (int i = 0; i < _TMP1000; i++)
					{
						TElXMLKeyInfoItem item = Signature.KeyInfo[i];
						if (((item is TElXMLKeyInfoX509Data) && ((( item as TElXMLKeyInfoX509Data ).Certificate != null) || (( item as TElXMLKeyInfoX509Data ).CertStorage != null)))
							|| ((item is TElXMLKeyInfoPGPData) && ((( item as TElXMLKeyInfoPGPData ).PublicKey != null) || (( item as TElXMLKeyInfoPGPData ).SecretKey != null))))
						{
							data = item as TElXMLKeyInfoData;
							break;
						}
					}
					if (data == null)
					{
						int _TMP1001 = Signature.KeyInfo.Count;
						for (int i = 0; i < _TMP1001; i++)
						{
							TElXMLKeyInfoItem item = Signature.KeyInfo[i];
							if (((item is TElXMLKeyInfoRSAData) && ( item as TElXMLKeyInfoRSAData ).RSAKeyMaterial.PublicKey)
								|| ((item is TElXMLKeyInfoGOST2001Data) && ( item as TElXMLKeyInfoGOST2001Data ).GOST2001KeyMaterial.PublicKey)
								|| ((item is TElXMLKeyInfoDSAData) && ( item as TElXMLKeyInfoDSAData ).DSAKeyMaterial.PublicKey))
							{
								data = item as TElXMLKeyInfoData;
								break;
							}
						}
					}
				}
				// When no usable item is found, FKeyMaterial, FSignerCertificate and
				// FSignerKeyData all stay null.
				if (data == null)
					return;
			}
			FSignerKeyData = data;
			// Raw DSA, RSA and GOST key values are borrowed from the key info item, so ownership
			// stays false.
			if (data is TElXMLKeyInfoDSAData)
			{
				FOwnKeyMaterial = false;
				FKeyMaterial = ( data as TElXMLKeyInfoDSAData ).DSAKeyMaterial;
			}
			else if (data is TElXMLKeyInfoRSAData)
			{
				FOwnKeyMaterial = false;
				FKeyMaterial = ( data as TElXMLKeyInfoRSAData ).RSAKeyMaterial;
			}
			else if (data is TElXMLKeyInfoGOST2001Data)
			{
				FOwnKeyMaterial = false;
				FKeyMaterial = ( data as TElXMLKeyInfoGOST2001Data ).GOST2001KeyMaterial;
			}
			else if (data is TElXMLKeyInfoX509Data)
			{
				// An explicit Certificate wins; otherwise the first certificate of the store's
				// first chain is used, or store index 0 when the store has no chains. With
				// SecretKey true and store entries [no private key, private key], the scan below
				// picks entry 1.
				TElX509Certificate cert = null;
				if (( data as TElXMLKeyInfoX509Data ).Certificate != null)
					cert = ( data as TElXMLKeyInfoX509Data ).Certificate;
				else if (( data as TElXMLKeyInfoX509Data ).CertStorage != null && ( data as TElXMLKeyInfoX509Data ).CertStorage.Count > 0)
				{
					if (( data as TElXMLKeyInfoX509Data ).CertStorage.ChainCount > 0)
						cert = ( data as TElXMLKeyInfoX509Data ).CertStorage[( data as TElXMLKeyInfoX509Data ).CertStorage.get_Chains(0)];
					else
						cert = ( data as TElXMLKeyInfoX509Data ).CertStorage[0];
					
					if (cert != null && SecretKey && !cert.PrivateKeyExists)
					{
						cert = null;
						int _TMP1002 = ( data as TElXMLKeyInfoX509Data ).CertStorage.Count;
						for (int i = 0; i < _TMP1002; i++)
						{
							if (( data as TElXMLKeyInfoX509Data ).CertStorage[i].PrivateKeyExists)
							{
								cert = ( data as TElXMLKeyInfoX509Data ).CertStorage[i];
								break;
							}
						}
					}
				}
				// Key material is taken only for the listed public key algorithm codes; for any
				// other code FKeyMaterial stays null while FSignerKeyData is still set.
				if ((cert != null) && (!SecretKey || cert.PrivateKeyExists))
				{
					if (!(cert.PublicKeyAlgorithm != 0 && cert.PublicKeyAlgorithm != 12 && cert.PublicKeyAlgorithm != 11 && cert.PublicKeyAlgorithm != 4
						&& cert.PublicKeyAlgorithm != 23 && cert.PublicKeyAlgorithm != 25 && cert.PublicKeyAlgorithm != 24 && cert.PublicKeyAlgorithm != 26))
					{
						FOwnKeyMaterial = false;
						FKeyMaterial = cert.KeyMaterial;
						FSignerCertificate = cert;
					}
				}
			}
			else if (data is TElXMLKeyInfoPGPData)
			{
				// PGP key material is exported into a new object, so this processor owns it. For
				// verification the public key is tried first, taken from the secret key when only
				// that is present. If that yields nothing, or a secret key is required, the secret
				// key is exported, reached through the public key's SecretKey when needed.
				FOwnKeyMaterial = true;
				TElPublicKeyMaterial keymat = null;
				if (!SecretKey)
				{
					TElPGPCustomPublicKey pub;
					if (( data as TElXMLKeyInfoPGPData ).PublicKey != null)
						pub = ( data as TElXMLKeyInfoPGPData ).PublicKey;
					else if (( data as TElXMLKeyInfoPGPData ).SecretKey != null)
					{
						if (( data as TElXMLKeyInfoPGPData ).SecretKey is TElPGPSecretKey)
							pub = ( ( data as TElXMLKeyInfoPGPData ).SecretKey as TElPGPSecretKey ).PublicKey;
						else if (( data as TElXMLKeyInfoPGPData ).SecretKey is TElPGPSecretSubkey)
							pub = ( ( data as TElXMLKeyInfoPGPData ).SecretKey as TElPGPSecretSubkey ).PublicKey;
						else pub = null;
					}
					else pub = null;
					
					if (pub != null)
						keymat = pub.ExportKeyMaterial();
				}
				if (keymat == null)
				{
					TElPGPCustomSecretKey secret;
					if (( data as TElXMLKeyInfoPGPData ).SecretKey != null)
						secret = ( data as TElXMLKeyInfoPGPData ).SecretKey;
					else if (( data as TElXMLKeyInfoPGPData ).PublicKey != null)
					{
						if (( data as TElXMLKeyInfoPGPData ).PublicKey is TElPGPPublicKey)
							secret = ( ( data as TElXMLKeyInfoPGPData ).PublicKey as TElPGPPublicKey ).SecretKey;
						else if (( data as TElXMLKeyInfoPGPData ).PublicKey is TElPGPPublicSubkey)
							secret = ( ( data as TElXMLKeyInfoPGPData ).PublicKey as TElPGPPublicSubkey ).SecretKey;
						else secret = null;
					}
					else secret = null;
					
					if (secret != null)
						keymat = secret.ExportKeyMaterial(false);
				}
				// Only RSA or DSA material is kept; any other exported kind is freed, and
				// FKeyMaterial stays null from the reset above.
				if ((keymat is TElRSAKeyMaterial) || (keymat is TElDSAKeyMaterial))
					FKeyMaterial = keymat;
				else
				{
					obj = keymat;
					SBUtils.__Global.FreeAndNil(ref obj);
					keymat = obj as TElPublicKeyMaterial;
				}
			}
		}
		
		/// <summary>
		/// Creates the signature on first access and gives it the current crypto provider manager;
		/// a signature assigned through the Signature setter is returned unchanged.
		/// </summary>
		protected TElXMLSignature GetSignature()
		{
			if (FSignature == null)
			{
				FSignature = new TElXMLSignature();
				FSignature.CryptoProviderManager = FCryptoProviderManager;
			}
			return FSignature;
		}
		
		protected override void Dispose(bool Disposing)
		{
			// FDisposed makes repeated calls do nothing, and base.Dispose sits in finally so it
			// still runs if freeing the key material throws.
			if (!FDisposed) {
				try {
					if (Disposing) {
						FReferences = null;
						if (FOwnKeyMaterial)
						{
							object obj = FKeyMaterial;
							SBUtils.__Global.FreeAndNil(ref obj);
							FKeyMaterial = obj as TElPublicKeyMaterial;
						}
						else FKeyMaterial = null;
					}
					FDisposed = true;
				} finally {
					base.Dispose(Disposing);
				}
			}
		}
		
		public TElXMLSigProcessor(System.ComponentModel.Component AOwner) : base(AOwner)
		{
		}
		
		private bool FDisposed = false;
		protected short FCanonicalizationMethod;
		protected short FSignatureCompliance;
		protected short FMACMethod;
		protected short FSignatureMethod;
		protected TElXMLAlgorithmParameters FSignatureMethodParameters;
		protected short FSignatureMethodType;
		protected TElXMLReferenceList FReferences;
		protected TElXMLSignature FSignature;
		protected byte[] FSignedInfo;
		/// <summary>
		/// Key used for signing or verification, as set by UpdateKeyMaterial; on dispose it is
		/// freed only when FOwnKeyMaterial is true.
		/// </summary>
		protected TElPublicKeyMaterial FKeyMaterial;
		protected bool FOwnKeyMaterial;
		/// <summary>
		/// Set only when the key material came from an X.509 certificate.
		/// </summary>
		protected TElX509Certificate FSignerCertificate;
		protected TElXMLKeyInfoData FSignerKeyData;
		
		public TElXMLKeyInfoData KeyData
		{
			get { return FKeyData; }
			set	{ FKeyData = value; }
		}
		
		public TElXMLSignature Signature
		{
			get { return GetSignature(); }
			set	{ FSignature = value; }
		}
		
		public TElXMLAlgorithmParameters SignatureMethodParameters
		{
			get { return FSignatureMethodParameters; }
		}
	}
}
