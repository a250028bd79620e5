using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace SBChSConvBase
{
	/// <summary>Byte buffer between a charset and its stream: read-ahead bytes can be returned, written bytes revoked.</summary>
	[ComVisible(true)]
	public interface IPlConvBuffer
	{
		void Clear();
		void Restart();
		bool CheckString(Stream Stream, byte[] Str, int Shift = 0);
		byte GetByte(Stream Stream, ref bool Exists);
		void ReturnByte();
		void ReturnByte(byte Value);
		void ReturnBytes(int Count);
		void Flush(Stream Stream);
		void Put(byte[] Data, int Offset, int Count);
		void PutByte(byte Value);
		byte RevokeByte();
	}

	/// <summary>A charset: converts code points to bytes in its buffer and bytes of a stream to code points.</summary>
	[ComVisible(true)]
	public interface IPlCharset
	{
		void SetBuffer(IPlConvBuffer Value);
		bool CanConvert(uint Char);
		int ConvertFromUCS(uint Char);
		int ConvertToUCS(Stream Stream, out uint Char);
		int WriteDefaultChar();
		uint WriteFileHeader();
		uint WriteLineBegin();
		uint WriteLineEnd();
		void Reset();
		string GetName();
	}

	public delegate IPlCharset TCharsetCreateProc(TPlCharset.MetaClass Handle);

	public delegate void TCharsetLibraryRegProc(string Category, string Description, string Aliases,
		TPlCharset.MetaClass Handle, TCharsetCreateProc CreateProc);

	[ComVisible(true)]
	public sealed class TCriticalSection
	{
		private readonly object FLock = new object();

		public void Enter()
		{
			Monitor.Enter(FLock);
		}

		public void Leave()
		{
			Monitor.Exit(FLock);
		}
	}

	/// <summary>Constant table data kept as a string of 16-bit values.</summary>
	[ComVisible(true)]
	public sealed class TBufferTypeConst
	{
		public readonly string Data;

		private TBufferTypeConst(string Data)
		{
			this.Data = Data;
		}

		public static explicit operator TBufferTypeConst(string Data)
		{
			return new TBufferTypeConst(Data);
		}
	}

	/// <summary>
	/// Base of all charsets. Shift is added to every byte that a table charset writes (and taken
	/// from every byte it reads), so one 94x94 table serves the 7-bit and the 8-bit forms.
	/// </summary>
	[ComVisible(true)]
	public class TPlCharset : IPlCharset
	{
		protected internal IPlConvBuffer fBuffer;
		protected internal int fShift;

		public TPlCharset()
		{
		}

		public TPlCharset(int Shift)
		{
			fShift = Shift;
		}

		public TPlCharset(bool NoInit)
		{
		}

		public IPlConvBuffer Buffer
		{
			get { return fBuffer; }
			set { SetBuffer(value); }
		}

		protected internal virtual void SetBuffer(IPlConvBuffer Value)
		{
			fBuffer = Value;
		}

		/// <summary>Unicode charsets take every code point; table charsets narrow this.</summary>
		public virtual bool CanConvert(uint Char)
		{
			return Char < __Global.UCS_Count;
		}

		/// <summary>Writes Char to the buffer; returns the bytes written, or -1 when it has no code here.</summary>
		public virtual int ConvertFromUCS(uint Char)
		{
			__Global.AbstractError(GetType().Name, "ConvertFromUCS");
			return -1;
		}

		/// <summary>Reads one character; returns the bytes used, or 0 with Char = 0xFFFD when none could be read.</summary>
		public virtual int ConvertToUCS(Stream Stream, out uint Char)
		{
			Char = __Global.UCSCharIllegal;
			__Global.AbstractError(GetType().Name, "ConvertToUCS");
			return 0;
		}

		public virtual int WriteDefaultChar()
		{
			return ConvertFromUCS(0x3F);
		}

		protected internal int WriteString(byte[] S)
		{
			int l = S != null ? S.Length : 0;
			if (l > 0)
				Buffer.Put(S, 0, l);
			return l;
		}

		protected internal virtual uint WriteFileHeader()
		{
			return 0;
		}

		protected internal virtual uint WriteLineBegin()
		{
			return 0;
		}

		protected internal virtual uint WriteLineEnd()
		{
			return 0;
		}

		protected internal virtual void Reset()
		{
		}

		protected internal virtual void FinalizeCharset()
		{
		}

		public virtual string GetCategory()
		{
			return "";
		}

		public virtual string GetDescription()
		{
			return "";
		}

		/// <summary>Comma-separated names; the first is the charset's name.</summary>
		protected internal virtual string GetAliases()
		{
			return "";
		}

		public string GetName()
		{
			string a = GetAliases();
			int i = a.IndexOf(',');
			return i < 0 ? a : a.Substring(0, i);
		}

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		void IPlCharset.SetBuffer(IPlConvBuffer Value) { SetBuffer(Value); }
		uint IPlCharset.WriteFileHeader() { return WriteFileHeader(); }
		uint IPlCharset.WriteLineBegin() { return WriteLineBegin(); }
		uint IPlCharset.WriteLineEnd() { return WriteLineEnd(); }
		void IPlCharset.Reset() { Reset(); }

		[ComVisible(true)]
		public class MetaClass
		{
			protected internal MetaClass()
			{
			}

			internal static readonly MetaClass instance = new MetaClass();

			public virtual Type ActualType { get { return typeof(TPlCharset); } }

			public virtual object @new()
			{
				return new TPlCharset();
			}

			public virtual object @new(bool NoInit)
			{
				return new TPlCharset(NoInit);
			}

			public virtual object @new(int Shift)
			{
				return new TPlCharset(Shift);
			}

			protected internal virtual bool AllowSerializationData()
			{
				return false;
			}
		}
	}
}
