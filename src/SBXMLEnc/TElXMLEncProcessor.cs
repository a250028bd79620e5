/*
 * Holds the shared state for XML encryption: the key-encryption key info, cipher and key-transport
 * settings, a lazily created encrypted-data object, and the RSA key material taken from that key
 * info. GetSymmetricCrypto turns a method code and a key length in bytes into a cipher instance
 * with PKCS5 padding, built through a factory that is released before it returns.
 * UpdateRSAKeyMaterial drops the RSA material held so far, then takes new material from
 * KeyEncryptionKeyData, which may hold raw RSA data, an X.509 certificate or certificate storage,
 * or a PGP key. FOwnRSAKeyMaterial records whether that material has to be freed here, and both
 * UpdateRSAKeyMaterial and Dispose act on it.
 */
namespace SBXMLEnc {
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Runtime.InteropServices;
    using SBUtils;
    using SBConstants;
    using SBCustomCertStorage;
    using SBX509;
    using SBEncoding;
    using SBXMLDefs;
    using SBXMLTransform;
    using SBHashFunction;
    using SBSymmetricCrypto;
    using SBPublicKeyCrypto;
    using SBPGPKeys;
    using SBPKCS7;
    using SBConstants;
    using SBXMLSec;
    
    [System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    [System.ComponentModel.ToolboxItem(false)]
    [ComVisible(true)]
    public class TElXMLEncProcessor : TElXMLProcessor {
        
        /// <summary>
        /// Guards Dispose so its cleanup and the base call run only once.
        /// </summary>
        private bool FDisposed = false;
        
        protected string FMIMEType;
        
        /// <summary>
        /// Key info for the key-encryption key, set through KeyEncryptionKeyData and read by
        /// UpdateRSAKeyMaterial.
        /// </summary>
        protected TElXMLKeyInfoData FKCKeyData;

        protected short FEncryptedDataType;

        protected short FEncryptionMethod;

        protected bool FEncryptKey;
        protected short FKeyEncryptionType;

        protected short FKeyTransportMethod;

        protected short FKeyWrapMethod;
        protected TElXMLEncryptedData FEncryptedData;

        protected TElRSAKeyMaterial FRSAKeyMaterial;

        /// <summary>
        /// True only when UpdateRSAKeyMaterial exported the material itself from a PGP key; false
        /// when it is borrowed from RSA key info or a certificate, which keep ownership.
        /// </summary>
        protected bool FOwnRSAKeyMaterial;
        
        /// <summary>
        /// KeySize is in bytes, as the error texts show: 16, 24 and 32 stand for 128, 192 and 256
        /// bits. For example, method 1 with KeySize 24 creates algorithm 28678 in CBC mode.
        /// </summary>
        protected TElSymmetricCrypto GetSymmetricCrypto(short AMethod, int KeySize) {
            TElSymmetricCrypto result = null;
            var crypto = new TElSymmetricCryptoFactory();
            // The factory must use the processor's provider manager so the cipher comes from the
            // same providers as the rest of the processing.
            crypto.CryptoProviderManager = FCryptoProviderManager;
            try
            {
                switch (AMethod) {
                    // Methods 0, 3 and 4 ignore KeySize; only methods 1 and 2 choose an algorithm
                    // by key length.
                    case 0:
                        result = crypto.CreateInstance(28675, TSBSymmetricCryptoMode.cmCBC);
                        break;
                    case 1:
                        if ((KeySize == 16)) {
                            result = crypto.CreateInstance(28677, TSBSymmetricCryptoMode.cmCBC);
                        }
                        else if ((KeySize == 24)) {
                            result = crypto.CreateInstance(28678, TSBSymmetricCryptoMode.cmCBC);
                        }
                        else if ((KeySize == 32)) {
                            result = crypto.CreateInstance(28679, TSBSymmetricCryptoMode.cmCBC);
                        }
                        else {
                            throw new EElXMLEncryptionError("The length of AES key is either 128, 192 or 256 bits.");
                        }
                        break;
                    case 2:
                        if ((KeySize == 16)) {
                            result = crypto.CreateInstance(28697, TSBSymmetricCryptoMode.cmCBC);
                        }
                        else if ((KeySize == 24)) {
                            result = crypto.CreateInstance(28698, TSBSymmetricCryptoMode.cmCBC);
                        }
                        else if ((KeySize == 32)) {
                            result = crypto.CreateInstance(28699, TSBSymmetricCryptoMode.cmCBC);
                        }
                        else {
                            throw new EElXMLEncryptionError("The length of Camellia key is either 128, 192 or 256 bits.");
                        }
                        break;
                    case 3:
                        result = crypto.CreateInstance(28674, TSBSymmetricCryptoMode.cmCBC);
                        break;
                    case 4:
                        // Unlike every other case, this one asks for the default mode instead of
                        // CBC.
                        result = crypto.CreateInstance(28673, TSBSymmetricCryptoMode.cmDefault);
                        break;
                }
                // Any method code outside 0 to 4 leaves result null and ends up here.
                if ((result == null)) {
                    throw new EElXMLEncryptionError("The encryption method is incorrect.");
                }
                // Every instance that is returned has PKCS5 padding, whatever its method.
                result.Padding = TSBSymmetricCipherPadding.cpPKCS5;
            }
            finally
            {
                // Only the factory is freed; the cipher it created is returned to the caller.
                object cryptoObj = crypto;
                SBUtils.__Global.FreeAndNil(ref cryptoObj);
                crypto = cryptoObj as TElSymmetricCryptoFactory;
            }
            return result;
        }
        
        /// <summary>
        /// SecretKey true asks for material that includes a private key, false for material that
        /// can be public only. If no suitable RSA material is found, FRSAKeyMaterial is not
        /// assigned a new value.
        /// </summary>
        protected void UpdateRSAKeyMaterial(bool SecretKey) {
            object toFree;
            // Old material is freed only if this class exported it; borrowed material is just
            // dropped.
            if (FOwnRSAKeyMaterial) {
                toFree = FRSAKeyMaterial;
                SBUtils.__Global.FreeAndNil(ref toFree);
                FRSAKeyMaterial = toFree as TElRSAKeyMaterial;
            }
            else {
                FOwnRSAKeyMaterial = false;
                FRSAKeyMaterial = null;
            }
            
            if (FKCKeyData == null) {
                return;
            }
            // Raw RSA key info supplies its material directly, and it stays owned by the key info.
            if ((FKCKeyData is TElXMLKeyInfoRSAData)) {
                FOwnRSAKeyMaterial = false;
                FRSAKeyMaterial = (FKCKeyData as TElXMLKeyInfoRSAData).RSAKeyMaterial;
            }
            else if ((FKCKeyData is TElXMLKeyInfoX509Data)) {
                TElX509Certificate x509 = null;
                // An explicit certificate wins over the storage. Otherwise the first certificate
                // of the first chain is used, or index 0 if the storage holds no chains.
                if ((FKCKeyData as TElXMLKeyInfoX509Data).Certificate != null) {
                    x509 = (FKCKeyData as TElXMLKeyInfoX509Data).Certificate;
                }
                else if ((((FKCKeyData as TElXMLKeyInfoX509Data).CertStorage != null) && ((FKCKeyData as TElXMLKeyInfoX509Data).CertStorage.Count > 0))) {
                    if (((FKCKeyData as TElXMLKeyInfoX509Data).CertStorage.ChainCount > 0)) {
                        x509 = (FKCKeyData as TElXMLKeyInfoX509Data).CertStorage[(FKCKeyData as TElXMLKeyInfoX509Data).CertStorage.get_Chains(0)];
                    }
                    else {
                        x509 = (FKCKeyData as TElXMLKeyInfoX509Data).CertStorage[0];
                    }
                    
                    // When a private key is needed and the chosen certificate lacks one, every
                    // certificate is scanned from index 0 and the first with a private key is
                    // taken. With three certificates where only index 2 has a private key, index 2
                    // is picked; with none, x509 stays null.
                    if (((x509 != null) 
                                && (SecretKey && !x509.PrivateKeyExists))) {
                        x509 = null;
                        int lastIndex = (FKCKeyData as TElXMLKeyInfoX509Data).CertStorage.Count-1;
                        int i = 0;
                        if (i <= lastIndex) {
                            // The bound becomes Count so the do-while stops after checking the
                            // last index.
                            lastIndex++;
                            do {
                                if ((FKCKeyData as TElXMLKeyInfoX509Data).CertStorage[i].PrivateKeyExists) {
                                    x509 = (FKCKeyData as TElXMLKeyInfoX509Data).CertStorage[i];
                                    break;
                                }
                                i++;
                            }
                            while (i != lastIndex);
                        }
                    }
                }
                
                // The certificate is used only if its key is RSA and, when a private key is
                // needed, it has one.
                if (((x509 != null) 
                            && ((x509.KeyMaterial is TElRSAKeyMaterial) 
                            && ((!SecretKey) 
                            || x509.PrivateKeyExists)))) {
                    FOwnRSAKeyMaterial = false;
                    FRSAKeyMaterial = x509.KeyMaterial as TElRSAKeyMaterial;
                }
            }
            else if ((FKCKeyData is TElXMLKeyInfoPGPData)) {
                // PGP material is exported as a new object, so this class owns it and frees it
                // later.
                FOwnRSAKeyMaterial = true;
                TElPublicKeyMaterial km = null;
                // For public use the public key is tried first, either directly or as the public
                // half of a secret key or subkey.
                if ((!SecretKey)) {
                    TElPGPCustomPublicKey pk;
                    if ((FKCKeyData as TElXMLKeyInfoPGPData).PublicKey != null) {
                        pk = (FKCKeyData as TElXMLKeyInfoPGPData).PublicKey;
                    }
                    else if ((FKCKeyData as TElXMLKeyInfoPGPData).SecretKey != null) {
                        if (((FKCKeyData as TElXMLKeyInfoPGPData).SecretKey is TElPGPSecretKey)) {
                            pk = ((FKCKeyData as TElXMLKeyInfoPGPData).SecretKey as TElPGPSecretKey).PublicKey;
                        }
                        else if (((FKCKeyData as TElXMLKeyInfoPGPData).SecretKey is TElPGPSecretSubkey)) {
                            pk = ((FKCKeyData as TElXMLKeyInfoPGPData).SecretKey as TElPGPSecretSubkey).PublicKey;
                        }
                        else {
                            pk = null;
                        }
                    }
                    else {
                        pk = null;
                    }
                    
                    if ((pk != null)) {
                        km = pk.ExportKeyMaterial();
                    }
                }
                
                // Reached when a secret key was requested or no public key gave material; the
                // secret key is then found directly or through the public key or subkey.
                if ((km == null)) {
                    TElPGPCustomSecretKey sk;
                    if ((FKCKeyData as TElXMLKeyInfoPGPData).SecretKey != null) {
                        sk = (FKCKeyData as TElXMLKeyInfoPGPData).SecretKey;
                    }
                    else if ((FKCKeyData as TElXMLKeyInfoPGPData).PublicKey != null) {
                        if (((FKCKeyData as TElXMLKeyInfoPGPData).PublicKey is TElPGPPublicKey)) {
                            sk = ((FKCKeyData as TElXMLKeyInfoPGPData).PublicKey as TElPGPPublicKey).SecretKey;
                        }
                        else if (((FKCKeyData as TElXMLKeyInfoPGPData).PublicKey is TElPGPPublicSubkey)) {
                            sk = ((FKCKeyData as TElXMLKeyInfoPGPData).PublicKey as TElPGPPublicSubkey).SecretKey;
                        }
                        else {
                            sk = null;
                        }
                    }
                    else {
                        sk = null;
                    }
                    
                    if ((sk != null)) {
                        km = sk.ExportKeyMaterial(false);
                    }
                }
                
                // Exported material that is not RSA has no use here and is freed at once.
                if ((km is TElRSAKeyMaterial)) {
                    FRSAKeyMaterial = km as TElRSAKeyMaterial;
                }
                else {
                    toFree = km;
                    SBUtils.__Global.FreeAndNil(ref toFree);
                    km = toFree as TElPublicKeyMaterial;
                }
            }
        }
        
        /// <summary>
        /// Creates the encrypted-data object on first use and passes it the processor's provider
        /// manager.
        /// </summary>
        protected TElXMLEncryptedData GetEncryptedData() {
            if ((this.FEncryptedData == null)) {
                this.FEncryptedData = new TElXMLEncryptedData();
                this.FEncryptedData.CryptoProviderManager = FCryptoProviderManager;
            }
            
            return this.FEncryptedData;
        }
        
        protected override void Dispose(bool Disposing) {
            if (!FDisposed) {
                try {
                    // Managed objects are released only on an explicit dispose. The encrypted-data
                    // object is freed even when it was assigned through the EncryptedData setter.
                    if (Disposing) {
                        object toFree = this.FEncryptedData;
                        SBUtils.__Global.FreeAndNil(ref toFree);
                        this.FEncryptedData = toFree as TElXMLEncryptedData;
                        if (FOwnRSAKeyMaterial) {
                            toFree = FRSAKeyMaterial;
                            SBUtils.__Global.FreeAndNil(ref toFree);
                            FRSAKeyMaterial = toFree as TElRSAKeyMaterial;
                        }
                        else {
                            FRSAKeyMaterial = null;
                        }
                    }
                    FDisposed = true;
                }
                finally
                {
                    // Runs in finally so the base class is disposed even if releasing these fields
                    // throws.
                    base.Dispose(Disposing);
                }
            }
        }
        
        public TElXMLEncProcessor(System.ComponentModel.Component AOwner) : 
                base(AOwner) {
        }
        
        /// <summary>
        /// Key info for the key-encryption key; the RSA material is read from it only when
        /// UpdateRSAKeyMaterial runs.
        /// </summary>
        public TElXMLKeyInfoData KeyEncryptionKeyData {
            get {
                return FKCKeyData;
            }
            set {
                FKCKeyData = value;
            }
        }

        /// <summary>
        /// Reading never returns null, since a new object is created when none is set. The setter
        /// stores the value as given, and Dispose frees it later.
        /// </summary>
        public TElXMLEncryptedData EncryptedData {
            get {
                return GetEncryptedData();
            }
            set {
                FEncryptedData = value;
            }
        }
    }
}
