using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;
using SBPGPExceptions;

namespace SBPGPEntities
{
	/// <summary>
	/// Splits an OpenPGP packet sequence (RFC 4880, 4.2) read through OnRead. OnPacket chooses the
	/// entity for each packet; packet content an entity passes on comes out through OnWrite.
	/// In AsyncMode each DataAvailable call reads one block and handles what it completes.
	/// </summary>
	[ComVisible(true)]
	public class TElPGPStreamProcessor : IDisposable
	{
		/// <summary>
		/// Parser states: StHeader reads a tag byte and its length, StBody passes body bytes on,
		/// and StLength reads the length of the next partial chunk.
		/// </summary>
		private const int StHeader = 0, StBody = 1, StLength = 2;
		protected internal TSBPGPReadEvent FOnRead;
		protected internal TSBPGPWriteEvent FOnWrite;
		protected internal TSBPGPPacketEvent FOnPacket;
		protected internal TSBPGPPacketProcessedEvent FOnPacketProcessed;
		protected internal TNotifyEvent FOnFinish;
		protected internal bool FAsyncMode;
		protected internal TElPGPEntity FCurrentEntity;
		private Stream FSource;
		private object FUserData;
		private byte[] FData = new byte[0];
		private int FStart, FEnd;
		/// <summary>
		/// FFinished starts true, so DataAvailable does nothing until Process has reset the state.
		/// </summary>
		private bool FInputLast, FFinished = true, FPartial, FIndeterminate;
		private int FState;
		private long FChunkLeft;
		private byte[] FReadBuffer;

		/// <summary>Starts processing Source (or, when null, what OnRead supplies); without AsyncMode it runs to the end.</summary>
		public void Process(Stream Source, object UserData)
		{
			FSource = Source;
			FUserData = UserData;
			FStart = FEnd = 0;
			FInputLast = false;
			FFinished = false;
			FState = StHeader;
			FCurrentEntity = null;
			if (!FAsyncMode)
				while (!FFinished)
					DataAvailable();
		}

		public void DataAvailable()
		{
			if (FFinished)
				return;
			if (!FInputLast)
			{
				if (FReadBuffer == null)
					FReadBuffer = new byte[65536];
				int Written = 0;
				bool Last = false;
				if (FSource != null)
				{
					Written = FSource.Read(FReadBuffer, 0, FReadBuffer.Length);
					// Stream.Read returns 0 only at the end of the stream, so a zero count marks
					// the last block.
					Last = Written <= 0;
				}
				else if (FOnRead != null)
					FOnRead(this, FUserData, ref FReadBuffer, FReadBuffer.Length, ref Written, ref Last);
				else
					Last = true;
				// A negative count from OnRead is taken as zero bytes.
				Append(FReadBuffer, Math.Max(Written, 0));
				FInputLast = Last;
			}
			Parse();
		}

		private void Append(byte[] Buffer, int Size)
		{
			if (FEnd + Size > FData.Length)
			{
				// Unparsed bytes move to the front of the new buffer, whose size is max(live +
				// Size, 2 * live). For example, 100 unparsed bytes plus a 65536-byte block give
				// 65636.
				byte[] N = new byte[Math.Max(FEnd - FStart + Size, 2 * (FEnd - FStart))];
				Array.Copy(FData, FStart, N, 0, FEnd - FStart);
				FEnd -= FStart;
				FStart = 0;
				FData = N;
			}
			Array.Copy(Buffer, 0, FData, FEnd, Size);
			FEnd += Size;
		}

		/// <summary>Reads a new-format length at FStart; false when its bytes have not all arrived.</summary>
		private bool ReadNewLength(ref long Length, ref bool Partial)
		{
			int Avail = FEnd - FStart;
			if (Avail < 1)
				return false;
			int L1 = FData[FStart];
			Partial = false;
			// Length forms: under 192 is one byte; 192..223 starts a two-byte length; 224..254 is
			// a partial chunk of 2^(L1 & 0x1F); 255 starts a four-byte big-endian length.
			if (L1 < 192)
			{
				Length = L1;
				FStart++;
			}
			else if (L1 < 224)
			{
				if (Avail < 2)
					return false;
				// Covers 192..8383: C0 00 gives 192, and DF FF gives 31 * 256 + 255 + 192 = 8383.
				Length = ((L1 - 192) << 8) + FData[FStart + 1] + 192;
				FStart += 2;
			}
			else if (L1 < 255)
			{
				// For example, 0xED gives 2^13 = 8192, and further chunk lengths follow the body.
				Length = 1L << (L1 & 0x1F);
				Partial = true;
				FStart++;
			}
			else
			{
				if (Avail < 5)
					return false;
				Length = ((long)FData[FStart + 1] << 24) | ((long)FData[FStart + 2] << 16) | ((long)FData[FStart + 3] << 8) | FData[FStart + 4];
				FStart += 5;
			}
			return true;
		}

		private void Parse()
		{
			while (!FFinished)
			{
				int Avail = FEnd - FStart;
				if (FState == StHeader)
				{
					if (Avail == 0)
					{
						if (FInputLast)
							Finish();
						return;
					}
					int B = FData[FStart];
					// Bit 7 is set in every valid tag byte.
					if ((B & 0x80) == 0)
						throw new EElPGPException("Invalid packet header");
					byte Tag;
					int Save = FStart;
					FIndeterminate = false;
					FPartial = false;
					if ((B & 0x40) != 0)
					{
						Tag = (byte)(B & 0x3F);
						FStart++;
						if (!ReadNewLength(ref FChunkLeft, ref FPartial))
						{
							// Rewinds to the tag byte so the whole header is read again once more
							// data arrives.
							FStart = Save;
							if (FInputLast)
								throw new EElPGPException("Unexpected end of data");
							return;
						}
					}
					else
					{
						Tag = (byte)((B >> 2) & 0x0F);
						int LenType = B & 3;
						// Old format: length types 0, 1 and 2 take 1, 2 and 4 length bytes; type 3
						// has none, and the body runs to the end of input.
						int N = LenType == 3 ? 0 : 1 << LenType;
						if (Avail < 1 + N)
						{
							if (FInputLast)
								throw new EElPGPException("Unexpected end of data");
							return;
						}
						FIndeterminate = LenType == 3;
						FChunkLeft = 0;
						for (int i = 1; i <= N; i++)
							FChunkLeft = (FChunkLeft << 8) | FData[FStart + i];
						FStart += 1 + N;
					}
					TElPGPEntity Entity = null;
					bool Stop = false;
					if (FOnPacket != null)
						FOnPacket(this, Tag, ref Entity, ref Stop);
					// Stop from OnPacket ends processing before any body byte is read.
					if (Stop)
					{
						Finish();
						return;
					}
					FCurrentEntity = Entity;
					// With no entity, the body is still consumed and skipped.
					if (Entity != null)
					{
						Entity.FContentSink = FOnWrite;
						Entity.FUserData = FUserData;
						Entity.FBytesLeft = FChunkLeft;
						Entity.BeginBody(Tag);
					}
					FState = StBody;
				}
				else if (FState == StLength)
				{
					if (!ReadNewLength(ref FChunkLeft, ref FPartial))
					{
						if (FInputLast)
							throw new EElPGPException("Unexpected end of data");
						return;
					}
					if (FCurrentEntity != null)
						FCurrentEntity.FBytesLeft = FChunkLeft;
					FState = StBody;
				}
				else
				{
					// An indeterminate body takes everything buffered, since only end of input
					// ends it.
					int N = FIndeterminate ? Avail : (int)Math.Min(Avail, FChunkLeft);
					FStart += N;
					if (!FIndeterminate)
						FChunkLeft -= N;
					if (FCurrentEntity != null)
					{
						FCurrentEntity.FBytesLeft = FChunkLeft;
						if (N > 0)
							FCurrentEntity.ProcessBody(FData, FStart - N, N);
					}
					// A chunk ends when its count reaches zero, or at end of input for an
					// indeterminate length. After a partial chunk another length follows, so the
					// packet continues.
					if (FIndeterminate ? FInputLast : FChunkLeft == 0)
					{
						if (FPartial)
							FState = StLength;
						else
							EndPacket();
					}
					else if (FInputLast)
						throw new EElPGPException("Unexpected end of data");
					else
						return;
				}
			}
		}

		private void EndPacket()
		{
			TElPGPEntity Entity = FCurrentEntity;
			if (Entity != null)
				Entity.EndBody();
			FState = StHeader;
			bool Continue = true;
			if (FOnPacketProcessed != null)
				FOnPacketProcessed(this, Entity, ref Continue);
			if (!Continue)
				Finish();
		}

		private void Finish()
		{
			// OnFinish fires at most once per Process.
			if (FFinished)
				return;
			FFinished = true;
			if (FOnFinish != null)
				FOnFinish(this);
		}

		public void Dispose()
		{
			FData = new byte[0];
			FStart = FEnd = 0;
		}

		public bool AsyncMode
		{
			get { return FAsyncMode; }
			set { FAsyncMode = value; }
		}

		public TElPGPEntity CurrentEntity
		{
			get { return FCurrentEntity; }
		}

		public event TSBPGPReadEvent OnRead
		{
			add { FOnRead = (TSBPGPReadEvent)Delegate.Combine(FOnRead, value); }
			remove { FOnRead = (TSBPGPReadEvent)Delegate.Remove(FOnRead, value); }
		}

		public event TSBPGPWriteEvent OnWrite
		{
			add { FOnWrite = (TSBPGPWriteEvent)Delegate.Combine(FOnWrite, value); }
			remove { FOnWrite = (TSBPGPWriteEvent)Delegate.Remove(FOnWrite, value); }
		}

		public event TSBPGPPacketEvent OnPacket
		{
			add { FOnPacket = (TSBPGPPacketEvent)Delegate.Combine(FOnPacket, value); }
			remove { FOnPacket = (TSBPGPPacketEvent)Delegate.Remove(FOnPacket, value); }
		}

		public event TSBPGPPacketProcessedEvent OnPacketProcessed
		{
			add { FOnPacketProcessed = (TSBPGPPacketProcessedEvent)Delegate.Combine(FOnPacketProcessed, value); }
			remove { FOnPacketProcessed = (TSBPGPPacketProcessedEvent)Delegate.Remove(FOnPacketProcessed, value); }
		}

		public event TNotifyEvent OnFinish
		{
			add { FOnFinish = (TNotifyEvent)Delegate.Combine(FOnFinish, value); }
			remove { FOnFinish = (TNotifyEvent)Delegate.Remove(FOnFinish, value); }
		}
	}
}
