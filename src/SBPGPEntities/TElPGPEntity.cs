using System;
using System.IO;
using System.Runtime.InteropServices;
using SBPGPExceptions;

namespace SBPGPEntities
{
	[ComVisible(true)]
	public delegate void TSBPGPWriteEvent(object Sender, object UserData, byte[] Buffer, int Index, int Size);

	[ComVisible(true)]
	public delegate void TSBPGPReadEvent(object Sender, object UserData, ref byte[] Buffer, int MaxSize, ref int Written, ref bool Last);

	/// <summary>A packet header was read; the handler supplies the entity that takes its body, or sets Stop.</summary>
	[ComVisible(true)]
	public delegate void TSBPGPPacketEvent(object Sender, byte PacketType, ref TElPGPEntity Entity, ref bool Stop);

	[ComVisible(true)]
	public delegate void TSBPGPPacketProcessedEvent(object Sender, TElPGPEntity Entity, ref bool Continue);

	/// <summary>Asks for a stream to hold a packet body whose length must be known before it is written.</summary>
	[ComVisible(true)]
	public delegate void TSBPGPTemporaryStreamEvent(object Sender, ref Stream TempStream);

	/// <summary>An OpenPGP packet (RFC 4880, 4). Fixed packets are built whole by GetBody and read whole by ParseBody.</summary>
	[ComVisible(true)]
	public abstract class TElPGPEntity : IDisposable
	{
		protected internal bool FOldPacket;
		protected internal bool FAsyncMode;
		protected internal long FBytesLeft;
		protected internal TSBPGPWriteEvent FOnWrite;
		/// <summary>Where a read packet's content goes (the stream processor's OnWrite).</summary>
		protected internal TSBPGPWriteEvent FContentSink;
		protected internal object FUserData;
		private MemoryStream FBody;

		protected abstract byte PacketTag { get; }

		protected virtual byte[] GetBody()
		{
			throw new EElPGPException("Packet can not be saved");
		}

		protected virtual void ParseBody(byte[] Body)
		{
		}

		protected internal virtual void BeginBody(byte Tag)
		{
			FBody = new MemoryStream();
		}

		protected internal virtual void ProcessBody(byte[] Buffer, int Index, int Size)
		{
			FBody.Write(Buffer, Index, Size);
		}

		protected internal virtual void EndBody()
		{
			byte[] Body = FBody.ToArray();
			FBody = null;
			ParseBody(Body);
		}

		/// <summary>Writes the whole packet to S (when given) and through OnWrite.</summary>
		public virtual void Save(Stream S, object UserData)
		{
			byte[] Body = GetBody();
			byte[] Header = __Global.PacketHeader(PacketTag, Body.Length, FOldPacket);
			WritePacketData(S, UserData, Header, 0, Header.Length);
			WritePacketData(S, UserData, Body, 0, Body.Length);
		}

		protected void WritePacketData(Stream S, object UserData, byte[] Buffer, int Index, int Size)
		{
			if (S != null)
				S.Write(Buffer, Index, Size);
			if (FOnWrite != null)
				FOnWrite(this, UserData, Buffer, Index, Size);
		}

		/// <summary>Reads one packet of this kind, with a definite length, from S.</summary>
		public void LoadFromStream(Stream S)
		{
			int B = S.ReadByte();
			if (B < 0 || (B & 0x80) == 0)
				throw new EElPGPException("Invalid packet header");
			byte Tag;
			long Len;
			if ((B & 0x40) != 0)
			{
				Tag = (byte)(B & 0x3F);
				int L1 = S.ReadByte();
				if (L1 < 192)
					Len = L1;
				else if (L1 < 224)
					Len = ((L1 - 192) << 8) + S.ReadByte() + 192;
				else if (L1 == 255)
					Len = ((long)S.ReadByte() << 24) | ((long)S.ReadByte() << 16) | ((long)S.ReadByte() << 8) | (long)S.ReadByte();
				else
					throw new EElPGPException("Invalid packet length");
			}
			else
			{
				Tag = (byte)((B >> 2) & 0x0F);
				int LenType = B & 3;
				if (LenType == 3)
					throw new EElPGPException("Invalid packet length");
				Len = 0;
				for (int i = 0; i < (1 << LenType); i++)
					Len = (Len << 8) | (long)S.ReadByte();
			}
			if (Tag != PacketTag)
				throw new EElPGPException("Unexpected packet");
			byte[] Body = new byte[Len];
			int Done = 0, R;
			while (Done < Len && (R = S.Read(Body, Done, (int)Len - Done)) > 0)
				Done += R;
			if (Done < Len)
				throw new EElPGPException("Unexpected end of packet");
			BeginBody(Tag);
			ProcessBody(Body, 0, Body.Length);
			EndBody();
		}

		public virtual void Dispose()
		{
		}

		public bool OldPacket
		{
			get { return FOldPacket; }
			set { FOldPacket = value; }
		}

		public bool AsyncMode
		{
			get { return FAsyncMode; }
			set { FAsyncMode = value; }
		}

		/// <summary>Body bytes of the packet being read that have not arrived yet (of its current chunk, for partial lengths).</summary>
		public long BytesLeft
		{
			get { return FBytesLeft; }
		}

		public event TSBPGPWriteEvent OnWrite
		{
			add { FOnWrite = (TSBPGPWriteEvent)Delegate.Combine(FOnWrite, value); }
			remove { FOnWrite = (TSBPGPWriteEvent)Delegate.Remove(FOnWrite, value); }
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public sealed class __Global
	{
		private __Global()
		{
		}

		/// <summary>A packet header with a definite length: old format (length of 1, 2 or 4 bytes) or new format.</summary>
		public static byte[] PacketHeader(byte Tag, long Length, bool OldFormat)
		{
			if (OldFormat && Tag < 16)
			{
				int LenType = Length < 256 ? 0 : (Length < 65536 ? 1 : 2);
				int N = 1 << LenType;
				byte[] Result = new byte[N + 1];
				Result[0] = (byte)(0x80 | (Tag << 2) | LenType);
				for (int i = 0; i < N; i++)
					Result[N - i] = (byte)(Length >> (8 * i));
				return Result;
			}
			byte[] L = NewLength(Length);
			byte[] H = new byte[L.Length + 1];
			H[0] = (byte)(0xC0 | Tag);
			Array.Copy(L, 0, H, 1, L.Length);
			return H;
		}

		/// <summary>A new-format body length (RFC 4880, 4.2.2): 1, 2 or 5 bytes.</summary>
		public static byte[] NewLength(long Length)
		{
			if (Length < 192)
				return new byte[] { (byte)Length };
			if (Length < 8384)
				return new byte[] { (byte)(((Length - 192) >> 8) + 192), (byte)(Length - 192) };
			return new byte[] { 255, (byte)(Length >> 24), (byte)(Length >> 16), (byte)(Length >> 8), (byte)Length };
		}
	}
}
