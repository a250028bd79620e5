/*
 * A growable byte buffer that sits between a Stream and a charset converter, shared by reading and
 * writing through three fields: fData, a cursor fPosition, and a count fSize of valid bytes from
 * index 0. On the read side, GetByte serves buffered bytes first and otherwise reads one byte from
 * the stream and keeps it. Because of that, ReturnByte, ReturnBytes and CheckString can step back
 * and read the same bytes again. GetWide and GetLong build little-endian values on top of GetByte.
 * On the write side, Put and PutByte store bytes at the cursor and Flush writes them to a stream
 * and empties the buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using SBChSConvBase;
using SBUtils;

namespace SBChSConv
{
	[ComVisible(true)]
	public class TPlConvBuffer : IPlConvBuffer
	{
		/// <summary>
		/// Backing store; growth rounds its length up to a multiple of 8, so it may be longer than
		/// fSize.
		/// </summary>
		private byte[] fData;
		/// <summary>
		/// Index of the next byte to read or write; ReturnBytes clamps it at 0.
		/// </summary>
		private int    fPosition;
		/// <summary>
		/// Number of valid bytes in fData counted from index 0; bytes before fPosition have been
		/// consumed or written.
		/// </summary>
		private int    fSize;
		
		/// <summary>
		/// Drops the bytes before fPosition and moves the unread rest to the front. For example,
		/// with fSize 10 and fPosition 4, six bytes move from index 4 to 0, leaving fSize 6 and
		/// fPosition 0.
		/// </summary>
		protected void Clear()
		{
			TPlConvBuffer self = this;
			// When every byte is consumed, resetting both counters is enough and nothing is
			// copied.
			if (self.fSize == self.fPosition) {
				self.fSize = 0;
				self.fPosition = 0;
			} else {
				// Source and destination overlap in the same array; Array.Copy handles overlapping
				// ranges within one array correctly.
				Array.Copy(self.fData, self.fPosition, self.fData, 0, self.fSize - self.fPosition);
				self.fSize -= self.fPosition;
				self.fPosition = 0;
			}
		}
		
		void IPlConvBuffer.Clear()
		{
		    Clear();
		}
		
		/// <summary>
		/// Moves the stream back over the bytes read ahead and not used, then empties the buffer.
		/// </summary>
		public void ReturnUnread(Stream Stream)
		{
			// Seeks back by the count of unread bytes: with fSize 8 and fPosition 5 the stream
			// moves back 3. This needs a seekable stream.
			Stream.Position -= fSize - fPosition;
			fSize = 0;
			fPosition = 0;
		}
		
		/// <summary>
		/// Rewinds the cursor only and keeps fSize, so the buffered bytes are read again from the
		/// start.
		/// </summary>
		protected void Restart()
		{
			fPosition = 0;
		}
		
		void IPlConvBuffer.Restart()
		{
		    Restart();
		}
		
		/// <summary>
		/// Checks whether the next bytes equal Str from index Shift onward. On a match it consumes
		/// them; otherwise the cursor is left where it was. A null Str, or Shift that is not less
		/// than Str.Length, gives false. For example, Str of length 3 with Shift 1 compares
		/// fData[Position] and fData[Position+1] with Str[1] and Str[2].
		/// </summary>
		public bool CheckString(Stream Stream, byte[] Str, int Shift = 0)
		{
			TPlConvBuffer self = this;
			int   Position = self.fPosition;
			int   l = Str != null ? Str.Length - Shift : 0;
			bool result = l > 0;
			// Each GetByte either moves over an already buffered byte or appends one from the
			// stream, so fSize grows until it covers Position + l. It stops with result false if
			// the stream ends first.
			while (result && self.fSize < Position + l)
			{
				self.GetByte(Stream, ref result);
			}
			if (result)
			{
				{
					int i = 0;
					while (result && i < l)
					{
						// The comparison indexes from the saved Position, and the fill loop
						// above makes fSize cover Position + l.
						result = self.fData[i + Position] == Str[i + Shift];
						i++;
					}
				}
			}
			// Bytes read ahead stay in the buffer either way; on failure, restoring the cursor
			// lets later reads see them again.
			if (result)
			{
				self.fPosition = Position + l;
			}
			else
			{
				self.fPosition = Position;
			}
			return result;
		}
		
		/// <summary>
		/// Returns the byte at the cursor if one is buffered. Otherwise it reads one from Stream,
		/// stores it at the cursor and grows fSize, so a later step back can re-read it. At end of
		/// stream, Exists is false, 0 is returned and no state changes.
		/// </summary>
		public byte GetByte(Stream Stream, ref bool Exists)
		{
			TPlConvBuffer self = this;
			byte vResult;
			if (self.fSize > 0 && self.fPosition < self.fSize)
			{
				Exists = true;
				vResult = self.fData[self.fPosition];
				self.fPosition ++;
			}
			else
			{
				int readResult = Stream.ReadByte();
				if (readResult >= 0)
				{
					Exists = true;
					vResult = (byte) readResult;
					self.fSize++;
					if ((self.fData != null ? self.fData.Length : 0) < self.fSize)
					{
						// Rounds the requested length up to a multiple of 8: fSize 9 asks for 16,
						// fSize 8 asks for 8.
						SBUtils.__Global.SetLength(ref self.fData, (int)(self.fSize + 7) & ~7);
					}
					self.fData[self.fPosition] = vResult;
					self.fPosition++;
				}
				else
				{
					Exists = false;
					vResult = 0;
				}
			}
			return vResult;
		}
		
		/// <summary>
		/// Reads two bytes, low byte first: 0x34 then 0x12 gives 0x1234. If the second byte is
		/// missing, the first is stepped back so it can be read again, and Exists comes back false.
		/// </summary>
		public ushort GetWide(Stream Stream, ref bool Exists)
		{
			TPlConvBuffer self = this;
			ushort vResult = (ushort) self.GetByte(Stream, ref Exists);
			if (Exists)
			{
				vResult = (ushort)(((ushort)self.GetByte(Stream, ref Exists) << 8) | vResult);
				if (!Exists)
				{
					self.ReturnByte();
				}
			}
			return vResult;
		}
		
		/// <summary>
		/// Reads two 16-bit halves, low half first: bytes 78 56 34 12 give 0x12345678. If only 3
		/// bytes exist, the second GetWide already steps back its lone byte, and ReturnBytes(2)
		/// steps back the first half, so the cursor ends where it started.
		/// </summary>
		public uint GetLong(Stream Stream, ref bool Exists)
		{
			TPlConvBuffer self = this;
			uint vResult = self.GetWide(Stream, ref Exists);
			if (Exists)
			{
				vResult = (uint)((uint)self.GetWide(Stream, ref Exists) << 16 | vResult);
				if (!Exists)
				{
					self.ReturnBytes(2);
				}
			}
			return vResult;
		}
		
		/// <summary>
		/// Steps the cursor back one byte without changing fSize, so the next GetByte returns that
		/// byte again.
		/// </summary>
		public void ReturnByte()
		{
			fPosition--;
		}
		
		/// <summary>
		/// Steps back one byte and overwrites it, so the next GetByte returns Value instead of what
		/// was read.
		/// </summary>
		public void ReturnByte(byte Value)
		{
			TPlConvBuffer self = this;
			self.fPosition--;
			self.fData[self.fPosition] = Value;
		}
		
		/// <summary>
		/// Steps back Count bytes, never below index 0.
		/// </summary>
		public void ReturnBytes(int Count)
		{
			fPosition -= Count;
			if (fPosition < 0)
			{
				fPosition = 0;
			}
		}
		
		/// <summary>
		/// Writes fData[0, fPosition) to Stream and empties the buffer; nothing happens when fSize
		/// is 0. WriteBuffer throws if the stream takes fewer bytes.
		/// </summary>
		public void Flush(Stream Stream)
		{
			TPlConvBuffer self = this;
			if (self.fSize == 0) return;
			TElNativeStreamHelper.WriteBuffer(Stream, self.fData, 0, self.fPosition);
			self.fPosition = 0;
			self.fSize = 0;
		}
		
		/// <summary>
		/// Copies Count bytes to the cursor and adds Count to fSize, which treats the write as an
		/// append at fSize. For example, with fSize 5, fPosition 5 and Count 3, the result is fSize
		/// 8, fPosition 8 and a requested capacity of 8.
		/// </summary>
		public void Put(byte[] Data, int Offset, int Count)
		{
			TPlConvBuffer self = this;
			self.fSize += Count;
			if ((self.fData != null ? self.fData.Length : 0) < self.fSize)
			{
				SBUtils.__Global.SetLength(ref self.fData, (int)(self.fSize + 7) & ~7);
			}
			Array.Copy(Data, Offset, self.fData, self.fPosition, Count);
			self.fPosition += Count;
		}
		
		public void PutByte(byte Value)
		{
			byte[] Data = new byte[1];
			Data[0] = Value;
			Put(Data, 0, 1);
		}
		
		/// <summary>
		/// Takes back the last byte written by lowering both the size and the cursor, and returns
		/// that byte.
		/// </summary>
		public byte RevokeByte()
		{
			TPlConvBuffer self = this;
			self.fSize--;
			self.fPosition--;
			return self.fData[self.fPosition];
		}
	} // TPlConvBuffer

} // SBChSConv
