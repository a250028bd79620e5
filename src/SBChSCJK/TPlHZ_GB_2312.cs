/*
 * Converts between Unicode and HZ text, where two-byte escapes switch a byte stream between ASCII
 * and GB 2312. FActive holds the set in use and is shared by encoding and decoding. ConvertFromUCS
 * writes an escape whenever it changes FActive, WriteLineEnd returns to ASCII, and ConvertToUCS
 * changes FActive when it reads an escape. Each instance therefore carries mode state from call to
 * call, so one object follows one stream in order.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using SBChSConvBase;
namespace SBChSCJK
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TPlHZ_GB_2312 : SBChSConvBase.TPlMixedCharset
	{
		/// <summary>
		/// Either FCharsets[0] (ASCII) or FCharsets[1] (GB 2312); only the parameterless
		/// constructor sets it.
		/// </summary>
		protected internal SBChSConvBase.TPlCharset FActive;
		static readonly private byte[] ctp;
		static readonly private byte[] ctq;
		static readonly private byte[] ctr;
		static readonly private SBChSConvBase.TPlCharset.MetaClass[] cts;
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass
		{
			protected internal MetaClass() 
			{}
			public override Type ActualType
			{
				get
				{
					return typeof(SBChSCJK.TPlHZ_GB_2312);
				}
			}
			public override Object @new(int Shift)
			{
				return new TPlHZ_GB_2312(Shift);
			}
			public override Object @new(bool NoInit)
			{
				return new TPlHZ_GB_2312(NoInit);
			}
			public override Object @new()
			{
				return new TPlHZ_GB_2312();
			}
			public static TPlHZ_GB_2312.MetaClass Instance
			{get
				{
					return instance;
				}}
			internal static readonly TPlHZ_GB_2312.MetaClass instance = new TPlHZ_GB_2312.MetaClass();
		}
		static TPlHZ_GB_2312()
		{
// Escape byte pairs: ctp enters GB mode, ctq returns to ASCII, and ctr is the doubled escape byte
// that stands for a literal 126.
byte[] a = new byte[2];
a[0] = 126;
a[1] = 123;
ctp = a;
a = new byte[2];
a[0] = 126;
a[1] = 125;
ctq = a;
a = new byte[2];
a[0] = 126;
a[1] = 126;
ctr = a;
cts = new SBChSConvBase.TPlCharset.MetaClass[]{SBChSConvBase.TPlASCII.MetaClass.Instance,
		csGB_2312.TPlGB_2312.MetaClass.Instance};
			SBChSConvBase.__Global.RegisterCharset(TPlHZ_GB_2312.MetaClass.Instance);
		}
		protected internal override String GetAliases()
		{
			return "hz-gb-2312,hz-gb_2312,hz_gb_2312,hz,52936";
		}
		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return cts[Index];
		}
		protected internal override int GetCharsetsCount()
		{
			return 2;
		}
		public TPlHZ_GB_2312() : base()
		{
			FActive = FCharsets[0];
		}
		public TPlHZ_GB_2312(bool NoInit) : base(NoInit)
		{
		}
		public TPlHZ_GB_2312(int Shift) : base(Shift)
		{
		}
		public override String GetCategory()
		{
			return "Chinese";
		}
		public override String GetDescription()
		{
			return "Chinese Simplified (HZ-GB2312)";
		}
		/// <summary>
		/// Emits a switch escape only when the active set cannot take Char and the other one can;
		/// the return value counts the escape bytes too.
		/// </summary>
		public override int ConvertFromUCS(uint Char)
		{
			int result = 0;
			// CanConvert here is the mixed charset's own test; a character that neither set can
			// convert gets no switch and goes to FActive unchanged.
			if (!FActive.CanConvert(Char) && CanConvert(Char))
			{
				if (FActive == FCharsets[0])
				{
					FActive = FCharsets[1];
					result += WriteString(ctp);
				}
				else
				{
					FActive = FCharsets[0];
					result += WriteString(ctq);
				}
			}
			// In ASCII mode a literal 126 is written as ctr, so a decoder does not take it as the
			// start of an escape; in GB mode it goes to the GB set.
			if ((Char == 126) && (FActive == FCharsets[0]))
			{
				result += WriteString(ctr);
			}
			else
			{
				result += FActive.ConvertFromUCS(Char);
			}
			return result;
		}
		/// <summary>
		/// Ends a line in ASCII mode, as RFC 1843 asks: an open GB run is closed with "~}".
		/// </summary>
		protected internal override uint WriteLineEnd()
		{
			if (FActive != FCharsets[1])
				return 0;
			FActive = FCharsets[0];
			return (uint)WriteString(ctq);
		}
		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			bool Success = false;
			// 0xFFFD stays if no byte can be read, with result 0; escapes that yield no character
			// report 0xFFFF together with their byte count.
			Char = 0xFFFDU;
			int result = 0;
			byte b1 = Buffer.GetByte(Stream, ref Success);
			if (Success)
			{
				if (b1 == 126)
				{
					byte b2 = Buffer.GetByte(Stream, ref Success);
					if (Success)
					{
						switch (b2)
						{
							// 126 followed by a line feed is a line continuation: two bytes are
							// consumed and no character is produced.
							case 10 : 
								result = 2;
								Char = 0xFFFFU;
								break;
							case 13 : 
								result = 2;
								Char = 0xFFFFU;
								// Also swallows (and counts) the LF of a CRLF pair; any other byte
								// is pushed back for the next call.
								b2 = Buffer.GetByte(Stream, ref Success);
								if (Success && (b2 != 10))
								{
									Buffer.ReturnByte();
								}
								else if (Success)
									result = 3;
								break;
							// The mode switches change only FActive, and the next call decodes
							// with the new set.
							case 123 : 
								result = 2;
								Char = 0xFFFFU;
								FActive = FCharsets[1];
								break;
							case 125 : 
								result = 2;
								Char = 0xFFFFU;
								FActive = FCharsets[0];
								break;
							// A doubled 126 decodes to one literal 126 in either mode.
							case 126 : 
								result = 2;
								Char = 0x7EU;
								break;
							default : 
								// Not an escape: the second byte is handed back and result stays
								// 0, so the block below also hands back the first byte.
								Buffer.ReturnByte();
								break;
						}
					}
				}
				if (result == 0)
				{
					// Pushes b1 back so the active set reads the whole character itself; in GB
					// mode, for example, both bytes of a pair are read by the GB set.
					Buffer.ReturnByte();
					result = FActive.ConvertToUCS(Stream, out Char);
				}
			}
			return result;
		}
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlHZ_GB_2312.MetaClass.instance;
		}
	}
}
