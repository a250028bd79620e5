using SBXMLCore;

namespace SBXMLEnc
{
	/// <summary>
	/// Asked by the decryption transforms when EncryptedData fails to decrypt (Error is the
	/// decryptor's result). The handler may give other key data; returning false stops retrying.
	/// </summary>
	public delegate bool TSBXMLDecryptKeyDataEvent(object Sender, TElXMLDOMElement EncryptedData, TElXMLDecryptor Decryptor, int Error, ref SBXMLSec.TElXMLKeyInfoData KeyData);
}
