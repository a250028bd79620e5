/*
 * Converts between code points and UTF-8 bytes on top of TPlCharset, using the shared tables
 * UTF8Ranges, UT8LeadBytes and UT8LeadMasks. ConvertFromUCS picks the byte count from UTF8Ranges,
 * builds the sequence from the end and writes it to Buffer. ConvertToUCS takes the count from the
 * lead byte, masks it and folds in 6 bits from each following byte. If input ends part way, it
 * steps back over the bytes it read. WriteFileHeader writes the three bytes in cut, and the static
 * constructor sets cut before registering the metaclass.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SBChSConvBase;
using SBUtils;

namespace SBChSConv
{
	[ComVisible(true)]
	public class TPlUTF8 : TPlCharset
	{	
		/// <summary>
		/// Writes the 3 bytes of cut to Buffer and reports 3.
		/// </summary>
		protected internal override uint WriteFileHeader()
		{
			TPlUTF8 self = this;
			self.Buffer.Put(cut, 0, 3);
			return 3;
		}
		
		protected internal override String GetAliases()
		{
			return "utf-8,iso-10646-utf-8,utf8,unicode-1-1-utf-8,unicode-2-0-utf-8,x-unicode-2-0-utf-8,65001";
		}
		
		/// <summary>
		/// Returns the byte count written, or -1 above Int32.MaxValue. The count is the highest
		/// index from 6 down whose UTF8Ranges entry is not above Char.
		/// </summary>
		public override int ConvertFromUCS(uint Char)
		{
			TPlUTF8 self = this;
			byte[]  Sequence = new byte[7];
			int     vResult = 0;
			
			if (Char > (uint)Int32.MaxValue)
			{
				return -1;
			}
			else
			{
				vResult = 6;
				while (Char < __Global.UTF8Ranges[vResult])
				{	
					vResult--;
				}
				{
					uint vIdx = (uint)(vResult - 1);
					// Fills Sequence from the last byte back. Each continuation byte takes the low
					// 6 bits plus the 0x80 marker. The first byte keeps what is left and ORs in
					// UT8LeadBytes[count]. For 2 bytes: Sequence[1] gets the low 6 bits, then
					// after >>6, Sequence[0] gets the rest.
					do 
					{
						byte   vByte = (byte) Char;
						Char >>= 6;
						if (vIdx == 0)
						{
							vByte |= __Global.UT8LeadBytes[vResult];
						}
						else
						{
							vByte = (byte)((vByte & 0x3F) | 0x80);
						}
						Sequence[vIdx] = vByte;
						if (vIdx == 0) break;
						vIdx--;
					} while( true );
				}
				self.Buffer.Put(Sequence, 0, vResult);
			}
			return vResult;
		}
		
		/// <summary>
		/// Returns the number of bytes in the sequence, or 0 with Char 0xFFFD when input runs out.
		/// The count is the highest index from 6 down whose UT8LeadBytes entry is not above the
		/// first byte.
		/// </summary>
		public override int ConvertToUCS(System.IO.Stream Stream, out uint Char)
		{
			TPlUTF8 self = this;
			bool   Exists = false;
			int    idx = 0;
			int    vResult = 0;
			Char = 0;
			
			byte   vByte = self.Buffer.GetByte(Stream, ref Exists);
			
			if (Exists)
			{
				vResult = 6;
				while (vByte < __Global.UT8LeadBytes[vResult])
				{
					vResult--;
				}
				idx = 1;
				Char = (uint)(vByte & __Global.UT8LeadMasks[vResult]);
				// Each following byte adds only its low 6 bits; idx counts the bytes consumed so
				// far.
				while (idx < vResult)
				{
					vByte = self.Buffer.GetByte(Stream, ref Exists);
					if (!Exists) break;
					Char = (Char << 6) | (uint)(vByte & 0x3F);
					idx++;
				}
			}
			
			if (Exists)
			{
				// Both values come back as 0xFFFF, the value of __Global.UCSCharIgnore.
				if (Char == 0xFFFE || Char == 0xFEFF)
				{
					Char = 0xFFFF;
				}
			}
			else
			{
				// Steps back over the lead byte and every continuation byte already read. For
				// example, if the lead byte calls for 3 bytes and only 2 exist, idx is 2.
				if (idx > 0)
				{
					self.Buffer.ReturnBytes(idx);
				}
				Char = 0xFFFD;
				vResult = 0;
			}
			
			return vResult;
		}
		
		public override String GetCategory()
		{
			return "Unicode";
		}
		
		public override String GetDescription()
		{
			return "Unicode (UTF-8)";
		}
		
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		public TPlUTF8() : base() {}
		public TPlUTF8(int Shift) : base(Shift) {}
		public TPlUTF8(bool NoInit) : base(NoInit) {}
		
		public class MetaClass : TPlCharset.MetaClass
		{
			protected internal MetaClass() : base() {}
			public static MetaClass Instance { get { return instance; } }
			internal static readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlUTF8); } }
			public override Object @new(bool NoInit)
			{
				return new TPlUTF8(NoInit);
			}
			
			public override Object @new(int Shift)
			{
				return new TPlUTF8(Shift);
			}
			
			public override Object @new()
			{
				return new TPlUTF8();
			}

		} // MetaClass

		/// <summary>
		/// Set in the static constructor before the metaclass is registered.
		/// </summary>
		private static readonly byte[] cut;
		// Initialization
		static TPlUTF8()
		{
			cut = new byte[]{0xEF, 0xBB, 0xBF};
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}
	} // TPlUTF8

} // SBChSConv
