using System.IO;
using System.Text;
using SBChSConvBase;
using SBChSConv;

namespace Security.Tests
{
	/// <summary>Runs a charset the way the XML codec does: one character at a time through a TPlConvBuffer.</summary>
	internal static class CharsetTestUtil
	{
		public static IPlCharset Create(string Name)
		{
			SBChSConvCharsets.__Global.Initialize();
			return SBChSConv.__Global.CreateCharset(Name);
		}

		public static byte[] Encode(IPlCharset Cs, string Text)
		{
			TPlConvBuffer buf = new TPlConvBuffer();
			Cs.SetBuffer(buf);
			Cs.Reset();
			MemoryStream ms = new MemoryStream();
			Cs.WriteLineBegin();
			for (int i = 0; i < Text.Length; i++)
			{
				uint c = (uint)char.ConvertToUtf32(Text, i);
				if (c > 0xFFFF)
					i++;
				if (Cs.ConvertFromUCS(c) <= 0)
					throw new InvalidDataException("no code for U+" + c.ToString("X4"));
				buf.Flush(ms);
			}
			Cs.WriteLineEnd();
			buf.Flush(ms);
			return ms.ToArray();
		}

		/// <summary>Decodes until the end, or until the first byte sequence without a character (Rest tells how many bytes were left).</summary>
		public static string Decode(IPlCharset Cs, byte[] Data, out long Rest)
		{
			TPlConvBuffer buf = new TPlConvBuffer();
			Cs.SetBuffer(buf);
			Cs.Reset();
			MemoryStream ms = new MemoryStream(Data);
			StringBuilder sb = new StringBuilder();
			long used = 0;
			while (true)
			{
				uint c;
				int n = Cs.ConvertToUCS(ms, out c);
				((IPlConvBuffer)buf).Clear();
				if (n == 0 && c == 0xFFFD)
					break;
				used += n;
				if (c != 0xFFFF)
					sb.Append(c > 0xFFFF ? char.ConvertFromUtf32((int)c) : ((char)c).ToString());
			}
			Rest = Data.Length - used;
			return sb.ToString();
		}

		public static string Decode(IPlCharset Cs, byte[] Data)
		{
			long rest;
			string s = Decode(Cs, Data, out rest);
			if (rest != 0)
				throw new InvalidDataException("stopped " + rest + " bytes before the end");
			return s;
		}
	}
}
