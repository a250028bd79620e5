using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace SBChSConvBase
{
	/// <summary>
	/// Code to code point table of a one- or two-byte charset. Codes 0..MaxDirectMapped are their
	/// own code points; ToUCS[i] is the code point of code MinCode + i (0: no character). A code
	/// above 0xFF is two bytes, lead byte first. The back table (code point to code) is built on
	/// first use.
	/// </summary>
	[ComVisible(true)]
	public sealed class TPlConversionTable
	{
		public readonly int MaxDirectMapped;
		public readonly int MinCode;
		public readonly ushort[] ToUCS;
		public readonly int DefaultChar;
		public readonly TBufferTypeConst AdditionalFromUCS;
		/// <summary>Lead bytes of the two-byte codes.</summary>
		public readonly BitArray Prefixes;
		private byte[] FFromUCS;

		public TPlConversionTable(int MaxDirectMapped, int MinCode, ushort[] ToUCS, int DefaultChar, TBufferTypeConst AdditionalFromUCS)
		{
			this.MaxDirectMapped = MaxDirectMapped;
			this.MinCode = MinCode;
			this.ToUCS = ToUCS;
			this.DefaultChar = DefaultChar;
			this.AdditionalFromUCS = AdditionalFromUCS;
			Prefixes = __Global.cNilPrefixes;
			if (ToUCS != null && MinCode + ToUCS.Length > 0x100)
			{
				Prefixes = new BitArray(256, false);
				for (int i = 0; i < ToUCS.Length; i++)
					if (ToUCS[i] != 0 && MinCode + i > 0xFF)
						Prefixes[(MinCode + i) >> 8] = true;
			}
		}

		/// <summary>Returns 0xFFFD when the code has no character.</summary>
		public uint CodeToUCS(int Code)
		{
			if (Code >= 0 && Code <= MaxDirectMapped)
				return (uint)Code;
			int i = Code - MinCode;
			if (ToUCS != null && i >= 0 && i < ToUCS.Length && ToUCS[i] != 0)
				return ToUCS[i];
			return __Global.UCSCharIllegal;
		}

		/// <summary>Returns -1 when the code point has no code.</summary>
		public int UCSToCode(uint Char)
		{
			if (Char <= 0xFFFF && (int)Char <= MaxDirectMapped)
				return (int)Char;
			if (Char > 0xFFFF || ToUCS == null)
				return -1;
			byte[] back = GetFromUCS();
			int p = (int)Char * __Global.cToMultiByteSize;
			int page = back[p + __Global.cToMultiByte_Page_Offset];
			int ch = back[p + __Global.cToMultiByte_Char_Offset];
			if (page == 0 && ch == 0)
				return -1;
			return (page << 8) | ch;
		}

		/// <summary>The replacement from AdditionalFromUCS (entries of char, page, code), or -1.</summary>
		public int BestFit(uint Char)
		{
			if (AdditionalFromUCS == null)
				return -1;
			string d = AdditionalFromUCS.Data;
			for (int i = 0; i + 2 < d.Length; i += 3)
				if (((uint)d[i + 1] << 8 | d[i]) == Char)
					return d[i + 2];
			return -1;
		}

		/// <summary>Builds the back table once; the first code of a code point wins.</summary>
		private byte[] GetFromUCS()
		{
			byte[] Result = FFromUCS;
			if (Result != null)
				return Result;
			__Global.BackGeneratorLock.Enter();
			try
			{
				if (FFromUCS == null)
				{
					Result = new byte[0x10000 * __Global.cToMultiByteSize];
					for (int i = ToUCS.Length - 1; i >= 0; i--)
					{
						if (ToUCS[i] == 0)
							continue;
						int code = MinCode + i;
						int p = ToUCS[i] * __Global.cToMultiByteSize;
						Result[p + __Global.cToMultiByte_Page_Offset] = (byte)(code >> 8);
						Result[p + __Global.cToMultiByte_Char_Offset] = (byte)code;
					}
					FFromUCS = Result;
				}
				return FFromUCS;
			}
			finally
			{
				__Global.BackGeneratorLock.Leave();
			}
		}

		/// <summary>
		/// Returns the table kept under Key, building it with Build on first use.
		/// </summary>
		public static TPlConversionTable GetTable(string Key, Func<TPlConversionTable> Build)
		{
			__Global.BackGeneratorLock.Enter();
			try
			{
				if (__Global.ConversionTablesHashTable == null)
					__Global.ConversionTablesHashTable = new Hashtable();
				TPlConversionTable Result = (TPlConversionTable)__Global.ConversionTablesHashTable[Key];
				if (Result == null)
				{
					Result = Build();
					__Global.ConversionTablesHashTable[Key] = Result;
				}
				return Result;
			}
			finally
			{
				__Global.BackGeneratorLock.Leave();
			}
		}

		public static void DropTable(string Key)
		{
			__Global.BackGeneratorLock.Enter();
			try
			{
				if (__Global.ConversionTablesHashTable != null)
					__Global.ConversionTablesHashTable.Remove(Key);
			}
			finally
			{
				__Global.BackGeneratorLock.Leave();
			}
		}

		/// <summary>
		/// The source of the tables: the system's Encoding for the first of CodePages that it has
		/// (int code page or string name), or null.
		/// </summary>
		public static Encoding GetSourceEncoding(params object[] CodePages)
		{
			foreach (object cp in CodePages)
			{
				try
				{
					return cp is int ? Encoding.GetEncoding((int)cp) : Encoding.GetEncoding((string)cp);
				}
				catch (ArgumentException)
				{
				}
				catch (NotSupportedException)
				{
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a table by decoding each code of MinCode..MaxCode: BytesOf gives the code's bytes
		/// in the source (null skips it), Decode turns them into text (null for none). A code joins
		/// the table when it gives exactly one character that is not a replacement mark.
		/// </summary>
		public static TPlConversionTable FromDecoder(Func<byte[], string> Decode, int MaxDirectMapped, int MinCode, int MaxCode,
			Func<int, byte[]> BytesOf, int DefaultChar)
		{
			ushort[] ToUCS = new ushort[MaxCode - MinCode + 1];
			if (Decode != null)
			{
				for (int code = MinCode; code <= MaxCode; code++)
				{
					byte[] b = BytesOf(code);
					if (b == null)
						continue;
					string s;
					try
					{
						s = Decode(b);
					}
					catch (ArgumentException)
					{
						continue;
					}
					if (s == null || s.Length != 1)
						continue;
					char c = s[0];
					if (c == 0 || c == '\uFFFD' || char.IsSurrogate(c) || (c == '?' && !(b.Length == 1 && b[0] == 0x3F)))
						continue;
					ToUCS[code - MinCode] = c;
				}
			}
			return new TPlConversionTable(MaxDirectMapped, MinCode, ToUCS, DefaultChar, null);
		}

		public static TPlConversionTable FromEncoding(Encoding Source, int MaxDirectMapped, int MinCode, int MaxCode,
			Func<int, byte[]> BytesOf, int DefaultChar)
		{
			Func<byte[], string> Decode = null;
			if (Source != null)
				Decode = delegate(byte[] b) { return Source.GetString(b); };
			return FromDecoder(Decode, MaxDirectMapped, MinCode, MaxCode, BytesOf, DefaultChar);
		}

		/// <summary>Bytes of a 94x94 code (0x2121..0x7E7E) with Add added to both bytes.</summary>
		public static byte[] Bytes94(int Code, int Add, byte[] Prefix)
		{
			int c1 = Code >> 8, c2 = Code & 0xFF;
			if (c1 < 0x21 || c1 > 0x7E || c2 < 0x21 || c2 > 0x7E)
				return null;
			int n = Prefix != null ? Prefix.Length : 0;
			byte[] b = new byte[n + 2];
			if (n > 0)
				Array.Copy(Prefix, b, n);
			b[n] = (byte)(c1 + Add);
			b[n + 1] = (byte)(c2 + Add);
			return b;
		}

		/// <summary>Bytes of a one- or two-byte code as it stands.</summary>
		public static byte[] BytesOfCode(int Code)
		{
			return Code > 0xFF ? new byte[] { (byte)(Code >> 8), (byte)Code } : new byte[] { (byte)Code };
		}
	}
}
