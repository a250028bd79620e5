using System;
using System.Runtime.InteropServices;

namespace SBEncoding
{
	/// <summary>Base64 into and out of caller-sized buffers.</summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public sealed partial class __Global
	{
		public const int BASE64_DECODE_OK = 0;
		public const int BASE64_DECODE_INVALID_CHARACTER = 1;
		public const int BASE64_DECODE_WRONG_DATA_SIZE = 2;
		public const int BASE64_DECODE_NOT_ENOUGH_SPACE = 3;

		private __Global()
		{
		}

		/// <summary>
		/// Encodes InBuf into OutBuf. When OutBuf is too small, OutSize gets the size needed and
		/// the result is false. WrapLines breaks the text every 64 characters with CR LF.
		/// </summary>
		public static bool Base64Encode(byte[] InBuf, ref byte[] OutBuf, ref int OutSize, bool WrapLines)
		{
			string s = Convert.ToBase64String(InBuf ?? new byte[0]);
			if (WrapLines && s.Length > 64)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				for (int i = 0; i < s.Length; i += 64)
				{
					if (i > 0)
						sb.Append("\r\n");
					sb.Append(s, i, Math.Min(64, s.Length - i));
				}
				s = sb.ToString();
			}
			if (OutBuf == null || OutBuf.Length < s.Length)
			{
				OutSize = s.Length;
				return false;
			}
			for (int i = 0; i < s.Length; i++)
				OutBuf[i] = (byte)s[i];
			OutSize = s.Length;
			return true;
		}

		/// <summary>
		/// Decodes InBuf into OutBuf, skipping white space. Returns BASE64_DECODE_OK, or an error
		/// code; BASE64_DECODE_NOT_ENOUGH_SPACE sets OutSize to the size needed.
		/// </summary>
		public static int Base64Decode(byte[] InBuf, ref byte[] OutBuf, ref int OutSize)
		{
			char[] chars = new char[InBuf == null ? 0 : InBuf.Length];
			int n = 0;
			for (int i = 0; i < chars.Length; i++)
			{
				char c = (char)InBuf[i];
				if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
					continue;
				if (!((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '+' || c == '/' || c == '='))
					return BASE64_DECODE_INVALID_CHARACTER;
				chars[n++] = c;
			}
			if (n % 4 != 0)
				return BASE64_DECODE_WRONG_DATA_SIZE;
			byte[] data;
			try
			{
				data = Convert.FromBase64CharArray(chars, 0, n);
			}
			catch (FormatException)
			{
				return BASE64_DECODE_INVALID_CHARACTER;
			}
			if (OutBuf == null || OutBuf.Length < data.Length)
			{
				OutSize = data.Length;
				return data.Length == 0 ? BASE64_DECODE_OK : BASE64_DECODE_NOT_ENOUGH_SPACE;
			}
			Array.Copy(data, OutBuf, data.Length);
			OutSize = data.Length;
			return BASE64_DECODE_OK;
		}
	}
}
