/*
 * Holds constants shared by the XML encryption code: two fixed 8-byte key-wrap initialization
 * vectors, numeric error codes, and message texts. The error codes sit in the 0x85xx range, with 0
 * for success and 0x85FF for an unknown error. Two of the texts are format strings that take an
 * error code and print it in hex; the rest are plain messages. Unit derives from __Global, so the
 * same static members can be reached through either name.
 */
using System;
using ElString = System.String;
using SBRDN;
using TSBRDN = SBRDN.__Global;
using SBUtils;
using TSBUtils = SBUtils.__Global;
using SBX509;
using SBPKCS12;

using SBPublicKeyCrypto;
using SBRSA;
using SBHMAC;
using SBConstants;
using TSBRSA = SBRSA.__Global;
using SBASN1Tree;
using SBHashFunction;
using SBASN1;
using SBCryptoProv;
using TSBCryptoProv = SBCryptoProv.__Global;

namespace SBXMLEnc
{
    #region SBXMLEnc
    
    
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class __Global
    {
      #region Constants
        /// <summary>
        /// Both arrays are eight bytes long. readonly fixes only the array reference, not the bytes
        /// inside it.
        /// </summary>
        internal static readonly byte[] KeyWrap_TripleDES_IV = new byte[] {(byte)0x4a, (byte)0xdd, (byte)0xa2, (byte)0x2c, (byte)0x79, (byte)0xe8, (byte)0x21, (byte)0x05}; 
        
        internal static readonly byte[] KeyWrap_AES_IV = new byte[] {(byte)0xa6, (byte)0xa6, (byte)0xa6, (byte)0xa6, (byte)0xa6, (byte)0xa6, (byte)0xa6, (byte)0xa6}; 
      #endregion
      
      #region Variables
        /// <summary>
        /// The only success value; every other code is nonzero.
        /// </summary>
        public const int SB_XML_ENC_ERROR_OK = 0;
        public const int SB_XML_ENC_ERROR_NO_ENCRYPTEDDATA = (int)0x8501;
        public const int SB_XML_ENC_ERROR_BAD_DECRYPTED_DATA = (int)0x8502;
        public const int SB_XML_ENC_ERROR_UNSUPPORTED_HASH_ALGORITHM = (int)0x8505;
        public const int SB_XML_ENC_ERROR_BAD_KEYSIZE = (int)0x8506;
        public const int SB_XML_ENC_ERROR_BAD_KEY_LENGTH = (int)0x8507;
        public const int SB_XML_ENC_ERROR_NO_DOCUMENT = (int)0x8508;
        public const int SB_XML_ENC_ERROR_INVALID_KEY = (int)0x8530;
        public const int SB_XML_ENC_ERROR_NO_KEY_DATA = (int)0x8532;
        public const int SB_XML_ENC_ERROR_INVALID_KEY_DATA = (int)0x8533;
        public const int SB_XML_ENC_ERROR_INVALID_KEK = (int)0x8550;
        public const int SB_XML_ENC_ERROR_KEK_NO_KEY_DATA = (int)0x8552;
        public const int SB_XML_ENC_ERROR_KEK_INVALID_KEY_DATA = (int)0x8553;
        public const int SB_XML_ENC_ERROR_UNKNOWN = (int)0x85FF;
        /// <summary>
        /// The first two texts expect one argument shown in lowercase hex. For example,
        /// String.Format(sfDecryptTransformFailed, 0x8502) ends in "Error code: 0x8502".
        /// </summary>
        internal const string
            sfDecryptTransformFailed = "Decryption transform failed. Error code: 0x{0:x}",
            sfBinDecryptTransformFailed = "Binary decryption transform failed. Error code: 0x{0:x}",
            sBadAESKeyLength = "The length of AES key is either 128, 192 or 256 bits.",
            sBadCamelliaKeyLength = "The length of Camellia key is either 128, 192 or 256 bits.",
            sBadEncryptedData = "The encrypted data is corrupted or Key is incorrect.",
            sBadEncryptedWrappedKey = "The encrypted data in Key Wrap is corrupted or Key Encryption Key (KEK) is incorrect.",
            sBadAESWrappedKeyLength = "The length of the data in Key Wrap must be 8, 16, 24 and etc. bytes.",
            sBadAESEncryptedWrappedKeyLength = "The length of the encrypted data in Key Wrap must be 16, 24, 32 and etc. bytes.",
            sBadAESKeyWrapMethod = "The Key Wrap method is incorrect for the current Key Encryption Key (KEK).",
            sBadTripleDESWrappedKeyLength = "The length of the data in Wrapped Key is either 32, 40 or 48 bytes.",
            sBadTripleDESEncryptedWrappedKeyLength = "The length of the data in Encrypted Wrapped Key is either 16, 24 or 32 bytes.",
            sBadEncryptionMethod = "The encryption method is incorrect.",
            sBadKeyWrapMethod = "The Key Wrap method is incorrect.",
            sNotSupportedAlgorithm = "Unsupported algorithm",
            sNotSupportedKEKAlgorithm = "Unsupported Key Encryption Key (KEK) algorithm",
            sNotSupportedHashAlgorithm = "Unsupported hash algorithm",
            sNoCipherValue = "CipherValue is missing",
            sEncryptedDataNotLoaded = "EncryptedData not loaded",
            sNoKeyDataAvailable = "No key data available.",
            sInvalidKeyData = "Invalid key data.",
            sNoKEKDataAvailable = "No Key Encryption Key (KEK) data available.",
            sInvalidKEKData = "Invalid Key Encryption Key (KEK) data.",
            sCannotEncryptAttribute = "Cann't encrypt attribute.",
            sNodeEncBadExternalMode = "xedtExternal mode not allowed for Node encryption",
            sNodeListEncBadElementMode = "xedtElement mode not allowed for Node list encryption",
            sNodeListEncBadExternalMode = "xedtExternal mode not allowed for Node list encryption",
            sBinaryEncBadElementMode = "xedtElement mode not allowed for Binary encryption",
            sBinaryEncBadContentMode = "xedtContent mode not allowed for Binary encryption";

      #endregion

        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        public static void Initialize()
        {}
    }
    #endregion
    #region Unit Entry

    /// <summary>
    /// Adds no members; it only gives __Global's static members a second class name.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Unit : __Global
    {
    } 
    #endregion
}
