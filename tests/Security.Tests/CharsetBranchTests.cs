using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;
using SBChSConvBase;
using SBChSConv;

namespace Security.Tests
{
	[Collection("Charsets")]
	public class CharsetBranchTests
	{
		private static byte[] B(string Hex)
		{
			string[] p = Hex.Split(' ');
			byte[] r = new byte[p.Length];
			for (int i = 0; i < p.Length; i++)
				r[i] = Convert.ToByte(p[i], 16);
			return r;
		}

		private static string Hex(byte[] Data)
		{
			return BitConverter.ToString(Data).Replace('-', ' ');
		}

		// Escape and shift sequences: designations switch tables and give no character.
		[Theory]
		[InlineData("iso-2022-jp", "41 1B 24 40 30 21 1B 28 42 42", "A亜B")]          // old JIS X 0208 designation
		[InlineData("iso-2022-jp-2", "1B 28 49 31 32 1B 28 42 43", "ｱｲC")]         // half-width katakana set
		[InlineData("iso-2022-jp-2", "1B 24 28 44 30 21", "丂")]                   // JIS X 0212
		[InlineData("iso-2022-jp-2", "1B 24 41 56 50 1B 24 28 43 47 51", "中한")]  // GB 2312, then KS X 1001
		[InlineData("hz-gb-2312", "41 7E 7B 56 50 7E 7D 7E 7E 7E 0A 42", "A中~B")] // ~{ ~} ~~ and a line continuation
		[InlineData("hz-gb-2312", "7E 0D 0A 7E 0A 7E 78", "~x")]                  // ~CRLF and ~LF continue; ~x stays as it is
		[InlineData("euc-jp", "8E B1 8F B0 A1 41", "ｱ丂A")]                         // single shifts 2 and 3
		[InlineData("utf-7", "2B 5A 65 55 2D 2D 2B 2D 41", "日-+A")]                 // '-' ends base64; "+-" is '+'
		[InlineData("utf-7", "2B 5A 65 55 21", "日!")]                              // any other byte ends it and is read again
		[InlineData("utf-8", "EF BB BF 41", "A")]                                  // the BOM gives nothing
		[InlineData("utf-16", "FF FE 41 00 3D D8 00 DE", "A😀")]
		[InlineData("utf-16be", "00 41 D8 3D 00 41", "A{D83D}A")]                  // a lone surrogate is kept
		public void DecodesSequences(string Name, string Bytes, string Text)
		{
			Assert.Equal(Text.Replace("{D83D}", "\uD83D"), CharsetTestUtil.Decode(CharsetTestUtil.Create(Name), B(Bytes)));
		}

		// Bytes with no character stop the reading: the charset gives 0 and U+FFFD and keeps the bytes.
		[Theory]
		[InlineData("gbk", "41 80 42", 2)]
		[InlineData("euc-jp", "41 A1 21", 2)]
		[InlineData("iso-2022-jp", "41 1B 24 42 7F 7F", 2)]
		[InlineData("us-ascii", "41 C0", 1)]
		[InlineData("utf-8", "41 E6 97", 2)]                                      // cut short by the end
		[InlineData("utf-16", "41 00 42", 1)]
		public void StopsAtInvalidBytes(string Name, string Bytes, long Rest)
		{
			long rest;
			Assert.Equal("A", CharsetTestUtil.Decode(CharsetTestUtil.Create(Name), B(Bytes), out rest));
			Assert.Equal(Rest, rest);
		}

		[Fact]
		public void ShiftJISReadsStrayBytesAsLatin1()
		{
			// The third table of Shift_JIS (ISO-8859-1) takes bytes that are no Shift_JIS code.
			Assert.Equal("A\u0080\u00FD", CharsetTestUtil.Decode(CharsetTestUtil.Create("shift_jis"), B("41 80 FD")));
		}

		// Line ends and headers: shifted states are closed at the line end.
		[Theory]
		[InlineData("iso-2022-jp", "日", "1B 24 42 46 7C 1B 28 42")]
		[InlineData("utf-7", "é", "2B 41 4F 6B 2D")]
		[InlineData("hz-gb-2312", "A中", "41 7E 7B 56 50 7E 7D")]
		public void WritesLineEnd(string Name, string Text, string Bytes)
		{
			Assert.Equal(Bytes, Hex(CharsetTestUtil.Encode(CharsetTestUtil.Create(Name), Text)));
		}

		[Theory]
		[InlineData("utf-8", "EF BB BF")]
		[InlineData("utf-16", "FF FE")]
		[InlineData("utf-16be", "FE FF")]
		[InlineData("iso-8859-1", "")]
		public void WritesFileHeader(string Name, string Bytes)
		{
			IPlCharset cs = CharsetTestUtil.Create(Name);
			TPlConvBuffer buf = new TPlConvBuffer();
			cs.SetBuffer(buf);
			MemoryStream ms = new MemoryStream();
			Assert.Equal((uint)(Bytes.Length + 1) / 3, cs.WriteFileHeader());
			buf.Flush(ms);
			Assert.Equal(Bytes, Hex(ms.ToArray()));
		}

		[Theory]
		[InlineData("us-ascii", 0x00A0u, "20", 1)]       // best fit: no-break space is written as a space
		[InlineData("us-ascii", 0xFF21u, "41", 1)]       // full-width A as A
		[InlineData("us-ascii", 0x4E00u, "", -1)]
		[InlineData("euc-jp", 0xAC00u, "", -1)]          // Hangul is in no EUC-JP table
		[InlineData("utf-16", 0x110000u, "", -1)]
		[InlineData("utf-7", 0x1F600u, "", -1)]
		[InlineData("utf-8", 0x1F600u, "F0 9F 98 80", 4)]
		public void ConvertsOrRefusesCodePoint(string Name, uint Char, string Bytes, int Result)
		{
			IPlCharset cs = CharsetTestUtil.Create(Name);
			TPlConvBuffer buf = new TPlConvBuffer();
			cs.SetBuffer(buf);
			Assert.Equal(Result, cs.ConvertFromUCS(Char));
			MemoryStream ms = new MemoryStream();
			buf.Flush(ms);
			Assert.Equal(Bytes, Hex(ms.ToArray()));
			if (Name == "us-ascii")
				Assert.False(cs.CanConvert(Char));
		}

		// A code point no table has is refused as the other charsets do, with nothing written.
		[Theory]
		[InlineData("gbk", 0x017Cu)]                       // no sub-charset takes it
		[InlineData("hz-gb-2312", 0x20ACu)]                // no "~{" is left behind
		public void MixedCharsetsRefuseCodePointNoTableHas(string Name, uint Char)
		{
			IPlCharset cs = CharsetTestUtil.Create(Name);
			TPlConvBuffer buf = new TPlConvBuffer();
			cs.SetBuffer(buf);
			Assert.Equal(-1, cs.ConvertFromUCS(Char));
			MemoryStream ms = new MemoryStream();
			buf.Flush(ms);
			Assert.Equal("", Hex(ms.ToArray()));
		}

		[Fact]
		public void WritesDefaultChar()
		{
			foreach (string name in new[] { "windows-1252", "shift_jis", "iso-2022-jp" })
			{
				IPlCharset cs = CharsetTestUtil.Create(name);
				TPlConvBuffer buf = new TPlConvBuffer();
				cs.SetBuffer(buf);
				Assert.Equal(1, cs.WriteDefaultChar());
				MemoryStream ms = new MemoryStream();
				buf.Flush(ms);
				Assert.Equal("3F", Hex(ms.ToArray()));
			}
		}

		[Fact]
		public void FindsCharsetsByNameAndAliasAndUnregisters()
		{
			Assert.Equal("utf-8", CharsetTestUtil.Create("UTF8").GetName());
			Assert.Equal("shift_jis", CharsetTestUtil.Create("932").GetName());
			Assert.Equal("gbk", CharsetTestUtil.Create(" GB2312 ").GetName());
			Assert.Equal("windows-1252", CharsetTestUtil.Create(SBChSConv.__Global.GetSystemDefaultCharsetName() == "utf-8" ? "cp1252" : "x-ansi").GetName());

			var names = new List<string>();
			SBChSConvBase.__Global.RegisterCharsetLibrary(delegate(string Category, string Description, string Aliases,
				TPlCharset.MetaClass Handle, TCharsetCreateProc Create)
			{
				names.Add(Create(Handle).GetName());
			});
			Assert.Contains("hz-gb-2312", names);
			Assert.Contains("iso-2022-jp-2", names);

			SBChSConvBase.__Global.UnregisterCharset(TPlUTF7.MetaClass.Instance);
			try
			{
				Assert.Null(SBChSConv.__Global.CreateCharset("utf-7"));
			}
			finally
			{
				SBChSConvBase.__Global.RegisterCharset(TPlUTF7.MetaClass.Instance);
			}
			Assert.Equal("unicode-1-1-utf-7", SBChSConv.__Global.CreateCharset("utf-7").GetName());
		}

		[Fact]
		public void StringStreamsHoldTheirData()
		{
			TPlWideStringStream w = new TPlWideStringStream();
			w.Data = "日本";
			byte[] b = new byte[8];
			Assert.Equal(4, w.Read(b, 0, 8));
			Assert.Equal("E5 65 2C 67", Hex(SBUtils.__Global.Copy(b, 0, 4)));
			w.Write(new byte[] { 0x41 }, 0, 1);
			Assert.Equal(6, w.Length);                        // rounded up to whole UTF-16 units
			Assert.Equal("日本A", w.Data);
			TPlAnsiStringStream a = new TPlAnsiStringStream();
			a.Seek(2, SeekOrigin.Begin);                      // seeking past the end extends the data
			a.Write(new byte[] { 1, 2 }, 0, 2);
			Assert.Equal("00 00 01 02", Hex(a.Data));
		}
	}
}
