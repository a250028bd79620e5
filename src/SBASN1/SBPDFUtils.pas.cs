using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
namespace SBASN1
{
	using ByteArray_class = SBTypes.ByteArray_class;
	using CodePages = SBUtils.Unit.CodePages;
	using SBUtils.Unit;
	using SBUtils;
	using SBStr;
	using SBTypes;
	using SBB64;
	using SBASN1Tree.Unit;
	using SBConstants.Unit;
	using SBMath.Unit;
	using SBRandom.Unit;
	using SBDSAUtils;
	using SBECC.Unit;
	using SBECDSA.Unit;
	using SBRDN.Unit;
	using SBGOSTRUtils.Unit;
	using SBECGOST.Unit;
	using SBEdDSAUtils.Unit;
	using SBEdDSA.Unit;
	using SBPasswordUtils.Unit;
	using SBMD;
	using SBMDUtils;
	using SBSHA;
	using SBGOST;
	using SBGOSTR.Unit;
	using SBRIPEMD;
	using SBHMAC;
	using SBPBKDF.Unit;
	using SBPBKDF1;
	using SBPBKDF2;
	using SBPKCS12Utils;
	using SBX501;
	using SBCustomCertStorage;
	using SBCRLCommon;
	using SBMessages;
	using SBPKCS5Utils;
	using SBSymmetricCrypto;
	using SBDES;
	using SBRC2;
	using SBAES;
	using SBRSAUtils;
	using SBRSA;
	using SBPGPKey;
	using SBBlowfish;
	using SBTwofish;
	using SBCipherUtils;
	using SBCustomCertStorageUtils;
	using SBHTTPConstants;
	using SBPKCS11Defs;
	using SBPKCS11;
	using SBPKCS11Utils;
	using SBCustomPKCS11Storage;
	using SBPKCS11Storage;
	using SBPEM;
	using SBEncryptedPrivateKeyInfo;
	using SBX509Ext;
	using SBSRPBase;
	using SBSRPClient;
	using SBSRPServer;
	using SBSRP6a;
	using SBSRP6aClient;
	using SBSRP6aServer;
	using SBSalsa20;
	using SBBfsh;
	using SBPKCS12;
	using SBIOProvider;
	using SBHTTP2;
	using SBOCSP;
	using SBOCSPCommunicationsUtils;
	using SBJWE;
	using SBNeedResource;
	using SBPGPConstants;
	using SBPDF;

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TTypeEqu
	{
		public short TagType1 = 0;
		public short TagType2 = 0;
		public byte[] Tag1 = null;
		public byte[] Tag2 = null;
		public int TagSize1 = 0;
		public int TagSize2 = 0;
		
		/// <summary>
		/// Stores two tagged entries, each a tag type plus a private copy of its tag bytes, so
		/// changes the caller later makes to aTag1 or aTag2 do not reach this object.
		/// </summary>
		public TTypeEqu(short aTagType1, byte[] aTag1, int aTagSize1, short aTagType2, byte[] aTag2, int aTagSize2)
		{
			TagType1 = aTagType1;
			TagType2 = aTagType2;
			TagSize1 = aTagSize1;
			TagSize2 = aTagSize2;
			// Each buffer is sized from the given tag size, not from the source array's length. A
			// size of zero gives an empty array and copies nothing.
			Tag1 = new byte[TagSize1];
			Tag2 = new byte[TagSize2];
			// Copies exactly TagSize1 bytes starting at offset 0, so aTag1 must hold at least that
			// many bytes. For example, with aTagSize1 = 3 only aTag1[0..2] are copied.
			SBUtils.__Global.Move((Array) aTag1, 0, (Array) Tag1, 0, TagSize1);
			SBUtils.__Global.Move((Array) aTag2, 0, (Array) Tag2, 0, TagSize2);
		}
	}
}
