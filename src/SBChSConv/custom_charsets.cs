/*
 * In-memory Streams over one byte array, described by fData, the cursor fPosition and the count
 * fSize. Read and Write move the cursor. Write and Seek past the end grow the stream through the
 * virtual internalSetSize. The base version only adjusts the counters; the two subclasses also
 * resize fData. TPlAnsiStringStream exposes the bytes as an array. TPlWideStringStream converts
 * them to and from a string through SBUtils helpers and keeps the length even.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;
using SBUtils;
using System.IO;

namespace SBChSConv
{
	[ComVisible(true)]
	public class TPlCustomStringStream : Stream
	{
		internal byte[] fData;
		internal int    fPosition;
		internal int    fSize;
		
		/// <summary>
		/// Clamps a negative size to 0, sets fSize and pulls the cursor back inside. This version
		/// never resizes fData; the subclasses do that first.
		/// </summary>
		protected virtual void internalSetSize(long NewSize)
		{
			if (NewSize < 0)
			{
				NewSize = 0;
			}
			fSize = (int) NewSize;
			if (fPosition > fSize)
			{
				fPosition = fSize;
			}
		}

		
		public TPlCustomStringStream() : base()
		{
			this.Clear();
		}

		/// <summary>
		/// Copies up to Count bytes from the cursor and advances it. It returns 0 for a
		/// non-positive Count, an empty target or no data. With fSize 10, fPosition 7 and Count 5,
		/// it copies 3.
		/// </summary>
		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			if ( Count <= 0 || 
				(Buffer == null || Buffer.Length == 0) || 
				(fData == null || fData.Length == 0))
			{
				return 0;
			}
			
			long Position = fPosition;
			int vResult = (int) (fSize - Position);
			if (vResult != 0)
			{
				if (vResult > Count)
				{
					vResult = Count;
				}
				Array.Copy(fData, Position, Buffer, Offset, vResult);
				fPosition += vResult;
			}
			
			return vResult;
		}
		
		/// <summary>
		/// Grows the size to cover the write before copying. With fPosition 4, Count 6 and fSize 8,
		/// the size becomes 10 and the cursor ends at 10.
		/// </summary>
		public override void Write(byte[] Buffer, int Offset, int Count)
		{
			if (Count <= 0)
			{
				return;
			}
			
			long EndPosition = fPosition + Count;
			if (EndPosition > fSize)
			{
				internalSetSize(EndPosition);
			}
			Array.Copy(Buffer, Offset, fData, fPosition, Count);
			fPosition = (int)EndPosition;			
		}
		
		
		/// <summary>
		/// Drops the array reference and both counters, leaving an empty stream.
		/// </summary>
		public void Clear()
		{
			fData = null;
			fSize = 0;
			fPosition = 0;
		}
		
		// Stream Methods
		public override void Close()
		{
		}
		
		/// <summary>
		/// Writes go straight into fData, so nothing is held back to flush.
		/// </summary>
		public override void Flush()
		{
		}
		
		// Stream properties
		public override Boolean CanRead { get { return true; } }
		public override Boolean CanSeek { get { return true; } }
		public override Boolean CanWrite { get { return true; } }
		public override long Length { get { return fSize; } }
		/// <summary>
		/// Setting Position goes through Seek, so moving past the end grows the stream.
		/// </summary>
		public override long Position 
		{ 
			get { return fPosition; }
			set { Seek(value, SeekOrigin.Begin); }
		}
		
		/// <summary>
		/// Origin End counts from fSize. A position past the end extends the size to it: at
		/// fPosition 4 with fSize 5, Seek(3, Current) gives 7 and size 7.
		/// </summary>
		public override long Seek(long Offset, SeekOrigin Origin)
		{
			switch ( Origin ) 
			{
				case SeekOrigin.Begin: 
					fPosition = (int) Offset;
					break;
				case SeekOrigin.Current: 
					fPosition =(int)( fPosition + Offset );
					break;
				default: 
					fPosition =(int)(fSize + Offset) ;
					break;
			}
			
			if ( fPosition > fSize ) 
			{
				internalSetSize(fPosition );
			}
			
			return fPosition;
		}
		
		public override void SetLength(long Value)
		{
			this.internalSetSize(Value);
		}

	} // TPlCustomStringStream
	
	[ComVisible(true)]
	public class TPlAnsiStringStream : TPlCustomStringStream
	{
		/// <summary>
		/// Returns the backing array itself, so changes made through it show in the stream.
		/// </summary>
		protected byte[] GetData()
		{
			return fData;
		}

		/// <summary>
		/// Adopts Value as the backing array, sets the size to its length and rewinds to 0.
		/// </summary>
		protected void SetData(byte[] Value)
		{
			fData = Value;
			fPosition = 0;
			fSize = fData != null ? fData.Length : 0;
		}

		/// <summary>
		/// Resizes fData to exactly NewSize before the counters change, so the array length tracks
		/// fSize.
		/// </summary>
		protected override void internalSetSize(long NewSize)
		{
			if (NewSize < 0)
			{
				NewSize = 0;
			}
			SBUtils.__Global.SetLength(ref fData, (int)NewSize);
			base.internalSetSize(NewSize);
		}
		
		public TPlAnsiStringStream() : base() {}
		
		public byte[] Data
		{
			get { return this.GetData(); }
			set { this.SetData(value); }		
		}
	} // TPlAnsiStringStream
	
	[ComVisible(true)]
	public class TPlWideStringStream : TPlCustomStringStream
	{
		/// <summary>
		/// Builds a new string from the current bytes on each call.
		/// </summary>
		protected string GetData()
		{
			return SBUtils.__Global.WideStringOf(fData);
		}
		
		/// <summary>
		/// Replaces the contents with the bytes SBUtils produces for Value and rewinds to 0.
		/// </summary>
		protected void SetData(string Value)
		{
			fData = SBUtils.__Global.WideBytesOf(Value);
			fPosition = 0;
			fSize = fData != null ? fData.Length : 0;
		}
		
		protected override void internalSetSize(long NewSize)
		{
			if (NewSize < 0)
			{
				NewSize = 0;
			}
			// Rounds up to an even count so only whole 2-byte units are kept: 5 becomes 6 and 4
			// stays 4.
			NewSize = ((NewSize + 1) / 2)*2;
			SBUtils.__Global.SetLength(ref fData, (int)NewSize);
			base.internalSetSize(NewSize);
		}

		
		public TPlWideStringStream() : base() {}
		
		public string Data
		{
			get { return this.GetData(); }
			set { this.SetData(value); }		
		}
	} // TPlWideStringStream
	

	
}
