using System;
using System.Runtime.InteropServices;
using System.Text;
using SBChSConvBase;

namespace SBChSConv
{
	[ComVisible(true)]
	public enum TPlUTF7State
	{
		usDirect,
		usShift,
		usBase64
	}

	[ComVisible(true)]
	public sealed class __Global
	{
		private __Global() { }

		internal const string Base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

		/// <summary>Characters UTF-7 writes as themselves (RFC 2152 set D with space, tab, CR and LF).</summary>
		internal static readonly ai.Set<byte> DirectSet = MakeDirectSet();

		/// <summary>Lowest code point of each UTF-8 length (index = length).</summary>
		internal static readonly uint[] UTF8Ranges = { 0, 0, 0x80, 0x800, 0x10000, 0x200000, 0x4000000 };

		/// <summary>Lead byte marker of each UTF-8 length.</summary>
		internal static readonly byte[] UT8LeadBytes = { 0x00, 0x00, 0xC0, 0xE0, 0xF0, 0xF8, 0xFC };

		/// <summary>Payload bits of the lead byte of each length; a stray continuation byte reads as its Latin-1 value.</summary>
		internal static readonly byte[] UT8LeadMasks = { 0xFF, 0xFF, 0x1F, 0x0F, 0x07, 0x03, 0x01 };

		private static ai.Set<byte> MakeDirectSet()
		{
			const string Direct = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789'(),-./:? \t\r\n";
			byte[] b = new byte[Direct.Length];
			for (int i = 0; i < b.Length; i++)
				b[i] = (byte)Direct[i];
			return new ai.Set<byte>(b);
		}

		/// <summary>The registered charset class whose name or alias is Name (any case), or null.</summary>
		public static TPlCharset.MetaClass GetCharsetClass(string Name)
		{
			if (Name == null)
				return null;
			Name = Name.Trim();
			var list = SBChSConvBase.__Global.CharsetsList;
			lock (list)
			{
				foreach (TPlCharset.MetaClass mc in list)
				{
					TPlCharset c = (TPlCharset)mc.@new(true);
					foreach (string a in c.GetAliases().Split(','))
						if (string.Equals(a.Trim(), Name, StringComparison.OrdinalIgnoreCase))
							return mc;
				}
			}
			return null;
		}

		/// <summary>A new, reset charset for the name or alias; null when no registered charset has it.</summary>
		public static IPlCharset CreateCharset(string Name)
		{
			IPlCharset Result = SBChSConvBase.__Global.CreateCharset(GetCharsetClass(Name));
			if (Result != null)
				Result.Reset();
			return Result;
		}

		public static string GetSystemDefaultCharsetName()
		{
			return Encoding.Default.WebName;
		}
	}
}
