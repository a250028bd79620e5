using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SBStreams
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public sealed class __Global
	{
		private __Global()
		{
		}

		/// <summary>Copies Count bytes (fewer if Source ends first) from Source to Dest; returns the number copied.</summary>
		public static long CopyStream(Stream Source, Stream Dest, long Count)
		{
			byte[] Buf = new byte[65536];
			long Done = 0;
			while (Done < Count)
			{
				int R = Source.Read(Buf, 0, (int)Math.Min(Buf.Length, Count - Done));
				if (R <= 0)
					break;
				Dest.Write(Buf, 0, R);
				Done += R;
			}
			return Done;
		}
	}
}
