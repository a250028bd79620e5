using System.Text;
using Xunit;
using SBChSConvBase;

namespace Security.Tests
{
	[Collection("Charsets")]
	public class CharsetConversionTests
	{
		// Each charset family: a sample in its script and a Latin one, to bytes and back, the bytes
		// as the system Encoding gives them where it has the charset.
		[Theory]
		[InlineData("utf-8", "utf-8", "Grüße, Ελλάδα, 日本 😀")]
		[InlineData("utf-7", "utf-7", "Hi 日本語")]
		[InlineData("utf-7", "utf-7", "A+B Zoë")]
		[InlineData("utf-16", "utf-16", "Grüße 日本 😀")]
		[InlineData("utf-16be", "utf-16BE", "Grüße 日本 😀")]
		[InlineData("us-ascii", "us-ascii", "Hello, World ~\\")]
		[InlineData("iso-8859-1", "iso-8859-1", "Grüße, Señor")]
		[InlineData("windows-1251", "windows-1251", "Привет, Hello")]
		[InlineData("koi8-r", "koi8-r", "Привет, Hello")]
		[InlineData("shift_jis", "shift_jis", "日本語のテキストｱｲｳ")]
		[InlineData("shift_jis", "shift_jis", "Hello, World ~\\")]
		[InlineData("euc-jp", "euc-jp", "日本語のテキストｱｲｳ")]
		[InlineData("euc-jp", "euc-jp", "Hello, World ~\\")]
		[InlineData("iso-2022-jp", "iso-2022-jp", "日本語 text テキスト")]
		[InlineData("iso-2022-jp", "iso-2022-jp", "Hello, World")]
		[InlineData("iso-2022-jp-2", "iso-2022-jp", "日本語 text")]
		[InlineData("iso-2022-jp-2", null, "한국어 Hello")]
		[InlineData("gbk", "gb2312", "中文文本，简体 Hello")]
		[InlineData("gb2312", "gb2312", "Hello, World")]
		[InlineData("hz-gb-2312", null, "中文 Hello ~")]
		public void RoundTrip(string Name, string SystemName, string Sample)
		{
			IPlCharset cs = CharsetTestUtil.Create(Name);
			Assert.NotNull(cs);
			byte[] b = CharsetTestUtil.Encode(cs, Sample);
			if (SystemName != null)
			{
				Encoding e = Encoding.GetEncoding(SystemName);
				Assert.Equal(System.BitConverter.ToString(e.GetBytes(Sample)), System.BitConverter.ToString(b));
			}
			long rest;
			Assert.Equal(Sample, CharsetTestUtil.Decode(CharsetTestUtil.Create(Name), b, out rest));
			// UTF-7 leaves a closing '-' at the end of the input unread.
			Assert.Equal(Name == "utf-7" && b[b.Length - 1] == '-' ? 1 : 0, rest);
		}

		[Fact]
		public void UnknownCharsetNameGivesNoCharset()
		{
			Assert.Null(CharsetTestUtil.Create("x-no-such-charset"));
		}
	}
}
