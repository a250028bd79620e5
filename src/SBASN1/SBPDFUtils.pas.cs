/*
 * Holds a pair of tags, each described by a short type code, a byte buffer and a length. The
 * constructor gives the object its own buffers for both tags rather than keeping the caller's
 * arrays.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
namespace SBASN1
{
	using SBUtils;
	using SBSHA;
	using SBHMAC;
	using SBCustomCertStorage;
	using SBSymmetricCrypto;
	using SBRSA;
	using SBPKCS12;
	using SBPGPConstants;

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TTypeEqu
	{
		public short TagType1 = 0;
		public short TagType2 = 0;
		public byte[] Tag1 = null;
		public byte[] Tag2 = null;
		public int TagSize1 = 0;
		public int TagSize2 = 0;
		
		public TTypeEqu(short aTagType1, byte[] aTag1, int aTagSize1, short aTagType2, byte[] aTag2, int aTagSize2)
		{
			TagType1 = aTagType1;
			TagType2 = aTagType2;
			TagSize1 = aTagSize1;
			TagSize2 = aTagSize2;
			// Each buffer's size comes from the given length, not from the input array, and Move
			// fills only that many bytes. A length of 0 gives an empty array, and a negative
			// length makes the allocation throw.
			Tag1 = new byte[TagSize1];
			Tag2 = new byte[TagSize2];
			SBUtils.__Global.Move((Array) aTag1, 0, (Array) Tag1, 0, TagSize1);
			SBUtils.__Global.Move((Array) aTag2, 0, (Array) Tag2, 0, TagSize2);
		}
	}
}
