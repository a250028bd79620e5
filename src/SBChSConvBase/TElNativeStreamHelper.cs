/*
 * Static helpers over System.IO.Stream. WriteEx measures how far Position moved during a write.
 * WriteBuffer and ReadBuffer turn a short transfer into an Exception with a message from __Global.
 * GetSize and SetSize forward to Length and SetLength.
 */
using System;
using SBUtils;
namespace SBChSConvBase
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElNativeStreamHelper
	{		
		// Stream methods
		static protected long GetSize(System.IO.Stream Stream)
		{
		    return Stream.Length;
		}
		
		static protected void SetSize(System.IO.Stream Stream, long NewSize)
		{
			Stream.SetLength(NewSize);
		}

		/// <summary>
		/// Returns the bytes written as the change in Position, so the stream must report Position.
		/// A write from 100 to 108 returns 8.
		/// </summary>
		public static int WriteEx(System.IO.Stream Stream, byte[] Buffer, int Offset, int Count)
		{
			long Pos = Stream.Position;
			Stream.Write(Buffer, Offset, Count);
			return (int)(Stream.Position - Pos);
		}

		/// <summary>
		/// A Count of 0 or less does nothing; otherwise a short write throws with rsWriteError.
		/// </summary>
		public static void WriteBuffer(System.IO.Stream Stream, byte[] Buffer, int Offset, int Count)
		{
			if (Count > 0 && WriteEx(Stream, Buffer, Offset, Count) != Count)
			{
				throw new Exception(__Global.rsWriteError);
			}
		}
		
		/// <summary>
		/// A single Read call must return exactly Count bytes, or an Exception with rsReadError is
		/// thrown; a Count of 0 or less does nothing.
		/// </summary>
		public static void ReadBuffer(System.IO.Stream Stream, byte[] Buffer, int Offset, int Count)
		{
			if (Count > 0 && Stream.Read(Buffer, Offset, Count) != Count)
			{
				throw new Exception(__Global.rsReadError);
			}
		}
		
		/// <summary>
		/// Same as the other overload with Offset 0.
		/// </summary>
		public static void ReadBuffer(System.IO.Stream Stream, byte[] Buffer, int Count)
		{
			ReadBuffer(Stream, Buffer, 0, Count);
		}
	}
}
