/*
 * Converts between code points and UTF-7 bytes on top of TPlCharset. ConvertFromUCS writes direct
 * bytes, or opens a base64 run with '+' and writes 6-bit groups taken from the mapping table.
 * ConvertToUCS reads bytes through Buffer and turns each run back into 16-bit units. The mode and
 * any leftover bits live in fState, fTail and fTailBits and carry over from one call to the next,
 * so calls must come in stream order. WriteLineEnd closes an open run. The static constructor adds
 * the metaclass to the global charset list.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SBChSConvBase;
using SBUtils;
using ai;


namespace SBChSConv
{
	[ComVisible(true)]
	public class TPlUTF7 : TPlCharset
	{
		/// <summary>
		/// Current mode: direct bytes, just after '+', or inside a base64 run.
		/// </summary>
		private TPlUTF7State fState;
		/// <summary>
		/// Bits not yet emitted when encoding, or accumulated base64 bits when decoding; only the
		/// low fTailBits of it are pending.
		/// </summary>
		private int fTail;
		/// <summary>
		/// How many low bits of fTail are still pending.
		/// </summary>
		private int fTailBits;
		
		/// <summary>
		/// In a base64 run, this writes the pending bits as one last 6-bit group, padded with zero
		/// bits on the right, then '-'. It returns the byte count (1 or 2), or 0 in direct mode.
		/// With fTailBits 4, fTail is shifted left 2, and the low 6 bits hold the 4 pending bits
		/// followed by two zeros.
		/// </summary>
		protected internal override uint WriteLineEnd()
		{
			TPlUTF7 self = this;
			uint   vResult = 0;
			if (fState == TPlUTF7State.usBase64)
			{
				if (fTailBits > 0)
				{
					vResult = 1;
					self.Buffer.PutByte((byte) __Global.Base64Chars[(ushort)(fTail << 6 - fTailBits) & 0x3F]);
					fTailBits = 0;
				}
				self.Buffer.PutByte(0x2D);
				vResult++;
			}
			fState = TPlUTF7State.usDirect;
			return vResult;
		}

		protected internal override String GetAliases()
		{
			return "unicode-1-1-utf-7,utf-7,csUnicode11,UTF7,x-unicode-2-0-utf-7,65000";
		}
		
		/// <summary>
		/// Returns the number of bytes written, or -1 for values above 0xFFFF. With fTailBits 0, 4
		/// and then 2, three 16-bit units give 2, 3 and 3 groups: 48 bits in 8 groups.
		/// </summary>
		public override int ConvertFromUCS(uint Char)
		{
			TPlUTF7 self = this;
			int vResult = 0;
			if (Char > 0xFFFF)
			{
				return -1;
			}
			else
			{
				vResult = 0;
				
				// e marks a code point that fits in a byte, is at most 122 and is in DirectSet;
				// only those can stay outside a base64 run.
				bool e = (Char <= 122) && Set<byte>.op_In((byte) Char, __Global.DirectSet);
				if (fState == TPlUTF7State.usDirect && !e)
				{
					self.Buffer.PutByte(0x2B);
					vResult++;
					// A literal '+' becomes "+-": the '+' is written here, Char becomes '-', and
					// the state stays direct, so the code below writes the '-'.
					if (Char == 0x2B)
					{
						Char = 0x2D;
					}
					else
					{
						fState = TPlUTF7State.usBase64;
					}
				}
				else
				{
					if (fState == TPlUTF7State.usBase64 && e)
					{
						// Leaving base64 for a direct character first flushes the pending bits and
						// writes the closing '-'.
						vResult += (int) WriteLineEnd();
						fState = TPlUTF7State.usDirect;
					}
				}
				if (fState == TPlUTF7State.usBase64)
				{
					// Places the pending bits above the 16-bit unit; the 0x3F mask below picks up
					// only the low fTailBits of fTail.
					Char |= (uint)(fTail << 16);
					// Starts at the top group. For example, fTailBits 4 gives tb 14, which emits
					// bits 19..14, 13..8 and 7..2; tb ends at -4 and then 2, so 2 bits stay
					// pending.
					int tb = 10 + fTailBits;
					while (tb >= 0)
					{
						self.Buffer.PutByte((byte) __Global.Base64Chars[(int)((Char >> tb) & 0x3F)]);
						vResult++;
						tb -= 6;
					}
					tb+=6;
					fTail = (int) Char;
					fTailBits = (int) tb;
				}
				else
				{
					self.Buffer.PutByte((byte) Char);
					vResult++;
				}
			}
			
			return vResult;
		}
		
		/// <summary>
		/// Reads bytes through Buffer until one 16-bit unit is complete and returns how many bytes
		/// this call consumed. Tmp, tb and vState are copies of the saved state, so a run that hits
		/// end of input can be discarded without changing it. Char starts as 0xFFFD, which is what
		/// comes back when nothing is decoded.
		/// </summary>
		public override int ConvertToUCS(System.IO.Stream Stream, out uint Char)
		{
			TPlUTF7 self = this;
			bool  Exists = false;
			int   idx = 0, vResult = 0;
			int   Tmp = fTail;
			int   tb = fTailBits;
			TPlUTF7State vState = fState;
			Char = 0xFFFD;
			do
			{
				byte vByte = self.Buffer.GetByte(Stream, ref Exists);
				if (!Exists) break;
				idx ++;
				if (fState == TPlUTF7State.usDirect)
				{
					// '+' only switches to the shift state; the loop continues with the next byte.
					if (vByte == 0x2B)
					{
						fState = TPlUTF7State.usShift;
					}
					else
					{
						Char = vByte;
						break;
					}
				}
				else
				{
					if (fState == TPlUTF7State.usShift)
					{
						// "+-" decodes to a literal '+'.
						if (vByte == 0x2D)
						{
							Char = 0x2B;
							fState = TPlUTF7State.usDirect;
							break;
						}
						fState = TPlUTF7State.usBase64;
					}
					// Each base64 byte adds 6 bits. Once 16 or more bits are held, the top 16 form
					// the unit and tb bits remain pending. For example, three bytes give 18 bits,
					// so tb becomes 2 and Char = (Tmp >> 2) & 0xFFFF.
					int tx = (GetMetaClass() as TPlUTF7.MetaClass).GetBase64(vByte);
					if (tx >= 0)
					{
						Tmp = (Tmp << 6) | tx;
						tb += 6;
						if (tb >= 16)
						{
							tb -= 16;
							Char = (uint)( (Tmp >> tb) & 0xFFFF);
							break;
						}
					}
					else
					{
						// Any byte that is not base64 ends the run and drops the pending bits. '-'
						// is consumed. Any other byte is stepped back and not counted, so the next
						// pass reads it again in direct mode and returns it.
						if (vByte != 0x2D)
						{
							self.Buffer.ReturnByte();
							idx--;
						}
						fState = TPlUTF7State.usDirect;
						(Tmp) = 0;
						(tb) = 0;
					}
				}
			} while (true);
			
			// A run closed by '-' at the end of input keeps its bytes and gives no character.
			if (Exists || ((fState == TPlUTF7State.usDirect) && (idx > 0)))
			{
				// Saves the pending bits; fState already holds the mode reached.
				fTail = Tmp;
				fTailBits = tb;
				if (!Exists)
					Char = 0xFFFF;
			}
			else
			{
				// On end of input inside a run, every byte read during this call is returned to
				// the buffer, and the saved tail is left unchanged.
				if (idx > 0)
				{
					self.Buffer.ReturnBytes(idx);
				}
				fState = vState;
				idx = 0;
			}
			return idx;
		}
		
		public override String GetCategory()
		{
			return "Unicode";
		}
		
		public override String GetDescription()
		{
			return "Unicode (UTF-7)";
		}
		
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		/// <summary>
		/// Static shortcut to the singleton metaclass's decoder.
		/// </summary>
		protected internal static int GetBase64(byte Char)
		{
			return MetaClass.instance.GetBase64(Char);
		}
		
		public TPlUTF7() : base() {}
		public TPlUTF7(int Shift) : base(Shift) {}
		public TPlUTF7(bool NoInit) : base(NoInit) {}
		
		/// <summary>
		/// Singleton that describes TPlUTF7 and creates instances; it is what gets registered in
		/// the global charset list.
		/// </summary>
		public class MetaClass : TPlCharset.MetaClass
		{
			protected internal MetaClass() : base() {}
			public static MetaClass Instance { get { return instance; } }
			internal static readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlUTF7); } }

			/// <summary>
			/// Maps base64 characters to values: 'A'-'Z' give 0-25, 'a'-'z' give 26-51, '0'-'9'
			/// give 52-61, '+' gives 62 and '/' gives 63. Anything else gives -1. For example, 'b'
			/// (0x62) gives 1 + 26 = 27.
			/// </summary>
			protected internal int GetBase64(byte Char)
			{
				int vResult;
				switch (Char) 
				{
					case 0x2B : vResult = 62; 
						break;
					case 0x2F : vResult = 63; 
						break;
					default :   
						if (Char >= 0x30 & Char <= 0x39) vResult = Char - 0x30 + 52;
						else if (Char >= 0x41 & Char <= 0x5A) vResult = Char - 0x41;
						else if (Char >= 0x61 & Char <= 0x7A) vResult = Char - 0x61 + 26;
						else vResult = -1;
						break;
				}
				return vResult;
			}
			
			public override Object @new(bool NoInit)
			{
				return new TPlUTF7(NoInit);
			}
			
			public override Object @new(int Shift)
			{
				return new TPlUTF7(Shift);
			}
			
			public override Object @new()
			{
				return new TPlUTF7();
			}

		} // MetaClass

		// Initialization
		static TPlUTF7()
		{
			// Runs once, the first time the type is used; RegisterCharset ignores a metaclass that
			// is already listed.
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}
	} // TPlUTF7

} // SBChSConv
