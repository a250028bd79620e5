using System;
using System.Runtime.InteropServices;
using SBASN1Tree;

namespace SBPKCS7
{
	[ComVisible(true)]
	public sealed class __Global
	{
		public const int SB_PKCS7_ERROR_INVALID_ASN_DATA = 1;

		/// <summary>
		/// Reads an AlgorithmIdentifier SEQUENCE { OID, parameters OPTIONAL }: OID gets the OID's
		/// content, Params the parameters element as encoded (empty when absent). With
		/// ImplicitTagging the outer tag is not checked. Returns 0 or SB_PKCS7_ERROR_INVALID_ASN_DATA.
		/// </summary>
		public static int ProcessAlgorithmIdentifier(TElASN1CustomTag Tag, ref byte[] OID, ref byte[] Params, bool ImplicitTagging)
		{
			TElASN1ConstrainedTag seq = Tag as TElASN1ConstrainedTag;
			if (seq == null || (!ImplicitTagging && !Tag.CheckType(0x30, true)))
				return SB_PKCS7_ERROR_INVALID_ASN_DATA;
			if (seq.Count < 1 || seq.Count > 2 || !seq.GetField(0).CheckType(0x06, false))
				return SB_PKCS7_ERROR_INVALID_ASN_DATA;
			OID = ((TElASN1SimpleTag)seq.GetField(0)).Content;
			Params = seq.Count == 2 ? seq.GetField(1).Encoded : new byte[0];
			return 0;
		}
	}
}
