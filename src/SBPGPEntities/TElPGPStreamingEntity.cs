using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBPGPEntities
{
	/// <summary>
	/// A packet whose content is streamed. Writing pulls content through OnRead and emits it as
	/// partial body chunks (or, with WriteFixedLength, one packet of definite length); reading
	/// hands the content after the packet's own header fields to the content sink.
	/// </summary>
	[ComVisible(true)]
	public abstract class TElPGPStreamingEntity : TElPGPEntity
	{
		/// <summary>2^13: partial body chunks must be powers of two, the first at least 512 bytes.</summary>
		private const int ChunkSize = 8192;
		protected internal TSBPGPReadEvent FOnRead;
		protected internal TNotifyEvent FOnFinish;
		protected internal TSBPGPTemporaryStreamEvent FOnTemporaryStream;
		protected internal bool FWriteFixedLength;
		private Stream FPending;
		private bool FHeaderWritten;
		private bool FWriting;
		private byte[] FReadBuffer;

		/// <summary>Content bytes written before the streamed data (for example a version number).</summary>
		protected virtual byte[] GetContentPrefix()
		{
			return SBUtils.__Global.EmptyArray;
		}

		public override void Save(Stream S, object UserData)
		{
			FUserData = UserData;
			FWriting = true;
			FHeaderWritten = false;
			FPending = null;
			// A fixed length needs the whole content before the header, so all of it is held;
			// OnTemporaryStream may supply the stream, otherwise it is kept in memory.
			if (FWriteFixedLength && FOnTemporaryStream != null)
				FOnTemporaryStream(this, ref FPending);
			if (FPending == null)
				FPending = new MemoryStream();
			byte[] Prefix = GetContentPrefix();
			FPending.Write(Prefix, 0, Prefix.Length);
			if (!FAsyncMode)
				while (FWriting)
					DataAvailable();
		}

		/// <summary>Pulls one block of content through OnRead and writes what can be written.</summary>
		public void DataAvailable()
		{
			if (!FWriting)
				return;
			if (FReadBuffer == null)
				FReadBuffer = new byte[65536];
			int Written = 0;
			// Without OnRead the first call is also the last, so only the prefix is written.
			bool Last = FOnRead == null;
			if (FOnRead != null)
				FOnRead(this, FUserData, ref FReadBuffer, FReadBuffer.Length, ref Written, ref Last);
			FPending.Write(FReadBuffer, 0, Written);
			// Partial chunks go out as data arrives; FPending keeps only the tail not yet emitted.
			if (!FWriteFixedLength)
				FlushChunks(Last);
			if (Last)
			{
				if (FWriteFixedLength)
				{
					byte[] Header = __Global.PacketHeader(PacketTag, FPending.Length, FOldPacket);
					Emit(Header, 0, Header.Length);
					// Rewinds so the buffered content is copied out after the header.
					FPending.Position = 0;
					byte[] Buf = new byte[65536];
					int R;
					while ((R = FPending.Read(Buf, 0, Buf.Length)) > 0)
						Emit(Buf, 0, R);
				}
				FPending.Dispose();
				FPending = null;
				FWriting = false;
				if (FOnFinish != null)
					FOnFinish(this);
			}
		}

		private void Emit(byte[] Buffer, int Index, int Size)
		{
			WritePacketData(null, FUserData, Buffer, Index, Size);
		}

		/// <summary>Old packets get an indeterminate length; new ones partial chunks and a final length.</summary>
		private void FlushChunks(bool Last)
		{
			// The cast holds because, without WriteFixedLength, FPending is always a MemoryStream
			// (from Save or from the end of this method).
			MemoryStream M = (MemoryStream)FPending;
			// GetBuffer can return an array longer than the stream, so only the first Len bytes
			// are used.
			byte[] Data = M.GetBuffer();
			int Len = (int)M.Length;
			int Pos = 0;
			if (FOldPacket)
			{
				if (!FHeaderWritten)
					Emit(new byte[] { (byte)(0x80 | (PacketTag << 2) | 3) }, 0, 1);
				FHeaderWritten = true;
				Emit(Data, 0, Len);
				Pos = Len;
			}
			else
			{
				// At the end, a remainder of exactly ChunkSize is not sent as a partial chunk,
				// because the last piece must carry a definite length.
				while (Len - Pos > ChunkSize || (!Last && Len - Pos == ChunkSize))
				{
					// The first chunk gets the new-format tag byte and then 0xED (a partial chunk
					// of 2^13); later chunks get only 0xED. For example, tag 18 gives D2 ED.
					Emit(new byte[] { FHeaderWritten ? (byte)(0xE0 | 13) : (byte)(0xC0 | PacketTag), (byte)(0xE0 | 13) }, FHeaderWritten ? 1 : 0, FHeaderWritten ? 1 : 2);
					FHeaderWritten = true;
					Emit(Data, Pos, ChunkSize);
					Pos += ChunkSize;
				}
				if (Last)
				{
					// The last piece gets a bare length after earlier chunks, or a full header
					// when it is the only piece. It may be zero bytes long.
					byte[] H = FHeaderWritten ? __Global.NewLength(Len - Pos) : __Global.PacketHeader(PacketTag, Len - Pos, false);
					Emit(H, 0, H.Length);
					Emit(Data, Pos, Len - Pos);
					Pos = Len;
				}
			}
			// Only the bytes not yet emitted are carried into a fresh stream.
			MemoryStream Rest = new MemoryStream();
			Rest.Write(Data, Pos, Len - Pos);
			FPending = Rest;
		}

		public override void Dispose()
		{
			if (FPending != null)
				FPending.Dispose();
			FPending = null;
		}

		public bool WriteFixedLength
		{
			get { return FWriteFixedLength; }
			set { FWriteFixedLength = value; }
		}

		public event TSBPGPReadEvent OnRead
		{
			add { FOnRead = (TSBPGPReadEvent)Delegate.Combine(FOnRead, value); }
			remove { FOnRead = (TSBPGPReadEvent)Delegate.Remove(FOnRead, value); }
		}

		public event TNotifyEvent OnFinish
		{
			add { FOnFinish = (TNotifyEvent)Delegate.Combine(FOnFinish, value); }
			remove { FOnFinish = (TNotifyEvent)Delegate.Remove(FOnFinish, value); }
		}

		public event TSBPGPTemporaryStreamEvent OnTemporaryStream
		{
			add { FOnTemporaryStream = (TSBPGPTemporaryStreamEvent)Delegate.Combine(FOnTemporaryStream, value); }
			remove { FOnTemporaryStream = (TSBPGPTemporaryStreamEvent)Delegate.Remove(FOnTemporaryStream, value); }
		}
	}

	/// <summary>Symmetrically encrypted data: tag 9, or tag 18 (integrity protected) with a version byte first.</summary>
	[ComVisible(true)]
	public class TElPGPSymmetricallyEncrypted : TElPGPStreamingEntity
	{
		protected internal bool FIntegrityProtected;
		protected internal int FVersion = 1;
		private bool FVersionRead;

		protected override byte PacketTag
		{
			get { return FIntegrityProtected ? (byte)18 : (byte)9; }
		}

		protected override byte[] GetContentPrefix()
		{
			return FIntegrityProtected ? new byte[] { (byte)FVersion } : SBUtils.__Global.EmptyArray;
		}

		protected internal override void BeginBody(byte Tag)
		{
			FIntegrityProtected = Tag == 18;
			// Only tag 18 starts with a version byte; for tag 9 everything is content.
			FVersionRead = !FIntegrityProtected;
		}

		protected internal override void ProcessBody(byte[] Buffer, int Index, int Size)
		{
			// The version byte is the first body byte, whichever ProcessBody call brings it.
			if (!FVersionRead && Size > 0)
			{
				FVersion = Buffer[Index];
				FVersionRead = true;
				Index++;
				Size--;
			}
			if (Size > 0 && FContentSink != null)
				FContentSink(this, FUserData, Buffer, Index, Size);
		}

		protected internal override void EndBody()
		{
		}

		public bool IntegrityProtected
		{
			get { return FIntegrityProtected; }
			set { FIntegrityProtected = value; }
		}

		public int Version
		{
			get { return FVersion; }
		}
	}

	/// <summary>Literal data (tag 11): format, file name, date, then the content.</summary>
	[ComVisible(true)]
	public class TElPGPLiteral : TElPGPStreamingEntity
	{
		protected internal string FFilename = "";
		protected internal DateTime FTimestamp;
		protected internal TNotifyEvent FOnHeaderProcessed;
		private MemoryStream FHeader;

		protected override byte PacketTag
		{
			get { return 11; }
		}

		protected internal override void BeginBody(byte Tag)
		{
			FHeader = new MemoryStream();
		}

		protected internal override void ProcessBody(byte[] Buffer, int Index, int Size)
		{
			if (FHeader != null)
			{
				// Header bytes are gathered until format, name length, name and date are all in.
				while (Size > 0 && FHeader != null)
				{
					FHeader.WriteByte(Buffer[Index]);
					Index++;
					Size--;
					byte[] H = FHeader.GetBuffer();
					// Header is a format byte, name length H[1], the name, then 4 date bytes, so
					// it is complete at 2 + H[1] + 4 bytes. For example, a 5-byte name gives 11.
					if (FHeader.Length >= 2 && FHeader.Length == 2 + H[1] + 4)
					{
						int NameLen = H[1];
						FFilename = System.Text.Encoding.UTF8.GetString(H, 2, NameLen);
						// The 4 bytes after the name, read big-endian.
						uint T = (uint)((H[2 + NameLen] << 24) | (H[3 + NameLen] << 16) | (H[4 + NameLen] << 8) | H[5 + NameLen]);
						FTimestamp = SBPGPUtils.__Global.TimestampToDateTime(T);
						FHeader = null;
						if (FOnHeaderProcessed != null)
							FOnHeaderProcessed(this);
					}
				}
			}
			if (Size > 0 && FContentSink != null)
				FContentSink(this, FUserData, Buffer, Index, Size);
		}

		protected internal override void EndBody()
		{
			// The body ended before the literal header was complete.
			if (FHeader != null)
				throw new SBPGPExceptions.EElPGPException("Invalid literal data packet");
		}

		public string Filename
		{
			get { return FFilename; }
		}

		public DateTime Timestamp
		{
			get { return FTimestamp; }
		}

		public event TNotifyEvent OnHeaderProcessed
		{
			add { FOnHeaderProcessed = (TNotifyEvent)Delegate.Combine(FOnHeaderProcessed, value); }
			remove { FOnHeaderProcessed = (TNotifyEvent)Delegate.Remove(FOnHeaderProcessed, value); }
		}
	}
}
