/*
 * Reads characters from and writes characters to an XML byte stream in a chosen encoding, passing
 * each character through a Unicode code point. A base codec holds the stream, a charset for the
 * stream's encoding and a second, fixed UTF-16 charset, each with its own conversion buffer.
 * Reading decodes stream bytes to a code point and re-encodes it as UTF-16; writing goes the other
 * way. Decoded characters are cached by stream offset, so a parser that rewinds the stream gets
 * them back without decoding again. A per-class metaclass singleton picks a codec from an encoding
 * name or from a stream's leading bytes, and a string-backed subclass keeps characters in memory
 * instead. Output is framed by WriteStartup before the characters and WriteFinish after them.
 */
using System;
using SBUtils;
using System.IO;
using System.Runtime.InteropServices;
using SBChSConvBase;

	namespace SBXMLCharsets {
	/// <summary>
	/// Base class for all XML stream codecs
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public partial class TElXMLCodec : IDisposable
	{
		/// <summary>
		/// Charset for the stream's encoding; it is null until a subclass or caller sets a name,
		/// and SetCharsetName replaces it whole.
		/// </summary>
		protected IPlCharset fCharset;
		/// <summary>
		/// Fixed UTF-16 charset that turns code points into .NET chars when reading and chars into
		/// code points when writing, using fWideConvBuffer and fWideStream as scratch space.
		/// </summary>
		protected IPlCharset fWideCharset;
		protected IPlConvBuffer fConvBuffer;
		protected IPlConvBuffer fWideConvBuffer;
		protected SBChSConv.TPlWideStringStream fWideStream;
		/// <summary>
		/// Decoded character cache, indexed by stream offset minus fBufferOffset; slot k is valid
		/// only when fBufferPositions[k] is not -1.
		/// </summary>
		protected char[] clm = new char[4096+1];
		/// <summary>
		/// Stream offset of slot 0 of the cache window, which covers 4096 offsets.
		/// </summary>
		protected long fBufferOffset;
		/// <summary>
		/// For each cached offset, the stream position just after that character, or -1 for an
		/// empty slot; on a cache hit NextChar moves the stream there.
		/// </summary>
		protected long[] fBufferPositions = new long[4096+1];
		protected System.IO.Stream fStream;
		/// <summary>
		/// True when this codec owns fStream and releases it in Dispose, or hands it over in
		/// MigrateTo.
		/// </summary>
		protected bool fMyStream;
		protected bool FWriteBOM;
		/// <summary>
		/// High surrogate held by WriteChar until its low surrogate arrives; '\0' when none is
		/// pending.
		/// </summary>
		protected char fHighSurrogate;

		protected virtual string GetCharsetName()
		{
			return fCharset.GetName();
		}

		/// <summary>
		/// The new charset shares fConvBuffer, the same buffer that WriteChar flushes and that
		/// NextChar calls ReturnUnread on.
		/// </summary>
		protected void SetCharsetName(string Value)
		{
			IPlCharset nCharset = SBChSConv.__Global.CreateCharset(Value);
			nCharset.SetBuffer(fConvBuffer);
			fCharset = nCharset;
		}

		/// <summary>
		/// End of input means the position has reached the length, so an empty stream is at its end
		/// from the start.
		/// </summary>
		protected virtual bool GetSEOF()
		{
			return sPos >= sSize;
		}

		protected virtual long GetSPos()
		{
			return (long)(fStream.Position);
		}

		protected virtual void SetSPos(long aPos)
		{
			fStream.Position = aPos;
		}

		protected virtual long GetSSize()
		{
			return (long)(fStream.Length);
		}

		protected virtual void SetSSize(long Value)
		{
			fStream.SetLength(Value);
		}

		/// <summary>
		/// A null stream clears ownership; a non-null one keeps the current ownership flag, which
		/// the constructor sets to true.
		/// </summary>
		protected virtual void SetStream(System.IO.Stream aStream)
		{
			fStream = aStream;
			if (fStream == null)
			{
				fMyStream = false;
			}
		}

		/// <summary>
		/// Charset tables are set up once, before any codec builds a charset by name.
		/// </summary>
		static TElXMLCodec()
		{
			SBChSConvCharsets.__Global.Initialize();
		}

		/// <summary>
		/// Constructs an instance of TElXMLCodec
		/// </summary>
		/// <param name="aStream">Stream to read from or write to</param>
		public TElXMLCodec(System.IO.Stream aStream)
		{
			fCharset = null;
			fConvBuffer = new SBChSConv.TPlConvBuffer();
			fWideCharset = new SBChSConv.TPlUTF16();
			fWideConvBuffer = new SBChSConv.TPlConvBuffer();
			fWideStream = new SBChSConv.TPlWideStringStream();
			fWideCharset.SetBuffer(fWideConvBuffer);
			// Ownership defaults to true, so Dispose releases a stream passed here through
			// FreeAndNil unless MigrateTo moves it.
			fMyStream = true;
			FWriteBOM = true;
			SetStream(aStream);
			int K;
			// Marks every cache slot empty; fBufferOffset starts at 0, so the first window covers
			// offsets 0 to 4095.
			for (K = 0; K < 4096; K++)
			{
				fBufferPositions[K] = -1;
			}
		}

		/// <summary>
		/// Free associated resources
		/// </summary>
		public virtual void Dispose()
		{
			// Only an owned stream is released; the UTF-16 scratch stream is always released.
			object TMPV;
			if (fMyStream)
			{
				TMPV = fStream;
				SBUtils.__Global.FreeAndNil(ref TMPV);
				fStream = (System.IO.Stream)(TMPV);
			}
			TMPV = fWideStream;
			SBUtils.__Global.FreeAndNil(ref TMPV);
			fWideStream = (SBChSConv.TPlWideStringStream)(TMPV);
		}

		/// <summary>
		/// Make this codec a substitute for Codec
		/// </summary>
		/// <param name="Codec"></param>
		public void MigrateTo(TElXMLCodec Codec)
		{
			// Releases the target's own stream if it owned one, then hands this codec's stream and
			// ownership to it. This codec is left with no stream and no ownership. Codec must not
			// be null.
			object TMPV;
			if (Codec.fMyStream)
			{
				TMPV = Codec.fStream;
				SBUtils.__Global.FreeAndNil(ref TMPV);
				Codec.fStream = (System.IO.Stream)(TMPV);
			}
			Codec.fStream = fStream;
			fStream = null;
			Codec.fMyStream = fMyStream;
			fMyStream = false;
		}

		/// <summary>
		/// Advance stream one character
		/// </summary>
		/// <returns>The next character</returns>
		public virtual char NextChar()
		{
			char Result = '\0';
			long pOffset;
			long Offset;
			uint ucs;
			int l;
			string decstr;
			long pOldOffset;
			// Stream offset before reading, used as the key into the cache window.
			pOldOffset = fStream.Position;
			// Cache hit: the offset lies in the window and its slot is filled, so the cached char
			// is returned and the stream skips to where that character ended.
			if ((pOldOffset >= fBufferOffset) && (pOldOffset < (fBufferOffset + 4096)) && (fBufferPositions[(int)(pOldOffset - fBufferOffset)] >= 0))
			{
				Offset = (int)(pOldOffset - fBufferOffset);
				Result = clm[Offset];
				fStream.Position = fBufferPositions[(int)(Offset)];
			}
			else
			{
				// An escape or shift sequence gives U+FFFF and no character, so reading goes on to
				// the next one unless the stream has ended.
				while (((l = fCharset.ConvertToUCS(fStream, out ucs)) > 0) && (ucs == 65535) && !sEOF)
				{
					((SBChSConv.TPlConvBuffer)fConvBuffer).ReturnUnread(fStream);
				}
				// A zero length together with U+FFFD marks a failed decode; at the end of the
				// stream it is reported as a truncated file, elsewhere as an invalid character.
				if ((l == 0) && (ucs == 65533))
				{
					if (sPos >= sSize)
					{
						throw new SBXMLDefs.EElXMLEncodingError("TElXMLCodec: unexpected end of file");
					}
					else
					{
						throw new SBXMLDefs.EElXMLEncodingError("Invalid char");
					}
				}
				else
				{
					// U+FFFF is left only at the end of the stream; it converts to nothing, leaving
					// Result as '\0'.
					if (ucs == 65535)
					{
						l = 0;
					}
					else
					{
						// Re-encodes the code point as UTF-16 into fWideConvBuffer; a negative
						// result means it has no UTF-16 form, so the default char is written
						// instead.
						l = fWideCharset.ConvertFromUCS(ucs);
					}
					if (l < 0)
					{
						fWideCharset.WriteDefaultChar();
					}
					((SBChSConv.TPlConvBuffer)fConvBuffer).ReturnUnread(fStream);
					// The UTF-16 bytes are flushed into fWideStream and read back as a string of
					// one or two chars. The scratch stream is then emptied for the next call.
					fWideConvBuffer.Flush(fWideStream);
					decstr = fWideStream.Data;
					fWideStream.Clear();
					if ((decstr != null ? decstr.Length : 0) > 0)
					{
						Result = decstr[0];
					}
					// The current offset (and the next one, for a high surrogate) falls in the window,
					// so its character and end position are cached for later rewinds.
					if ((pOldOffset >= fBufferOffset) && (pOldOffset + (char.IsHighSurrogate(Result) ? 1 : 0) < (fBufferOffset + 4096)))
					{
						Offset = (int)(pOldOffset - fBufferOffset);
						clm[Offset] = Result;
						fBufferPositions[(int)(Offset)] = fStream.Position;
					}
					else
					{
						// An offset up to 256 past the window's end slides the window forward by
						// 3840, so the last 256 entries stay cached. For example, with
						// fBufferOffset 0 and an offset of 4100, fBufferOffset becomes 3840 and
						// offset 4100 lands in slot 260. Any other offset restarts the window at
						// itself, with no entries kept.
						if ((pOldOffset >= (fBufferOffset + 4096)) && (pOldOffset < ((fBufferOffset + 4096) + 256)))
						{
							pOffset = 256;
							fBufferOffset = fBufferOffset + 4096 - 256;
							// The copies count bytes: 7680 and 512 bytes cover chars 3840 to 4095,
							// and 30720 and 2048 bytes cover longs 3840 to 4095. Both are moved to
							// slots 0 to 255.
							System.Buffer.BlockCopy(clm, 7680, clm, 0, 512);
							System.Buffer.BlockCopy(fBufferPositions, 30720, fBufferPositions, 0, 2048);
						}
						else
						{
							pOffset = 0;
							fBufferOffset = pOldOffset;
						}
						int K;
						// Slots past the kept entries are emptied; a single-unit character read on
						// this path is not stored, so it is decoded again if read from this offset
						// later.
						for (K = (int)pOffset; K < 4096; K++)
						{
							fBufferPositions[K] = -1;
						}
					}
					// A code point above U+FFFF gives two UTF-16 units: the second is cached at the next
					// offset with the real end, and the stream is left there so the next call returns it.
					if ((decstr != null ? decstr.Length : 0) > 1)
					{
						// Example with fBufferOffset 0: a character at offset 100 that ends at 104
						// stores its high surrogate in slot 100, ending at 101, and its low
						// surrogate in slot 101, ending at 104. The next call, at 101, then hits
						// the cache.
						Offset = (int)(pOldOffset - fBufferOffset);
						clm[Offset] = Result;
						clm[Offset + 1] = decstr[1];
						fBufferPositions[(int)(Offset + 1)] = fStream.Position;
						fStream.Position = pOldOffset + 1;
						fBufferPositions[(int)(Offset)] = fStream.Position;
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// Write a character
		/// </summary>
		/// <param name="c"></param>
		public virtual void WriteChar(char c)
		{
			uint ucs;
			int l;
			string data;
			data = new string(c, 1);
			// A high surrogate is held for the low one after it, so the pair is turned into one
			// code point.
			if (char.IsHighSurrogate(c))
			{
				fHighSurrogate = c;
				return;
			}
			// A low surrogate joins the held high one. A lone low surrogate, or any other char, is
			// converted alone, and a held high surrogate not followed by a low one is discarded by
			// the reset below.
			if (char.IsLowSurrogate(c) && (fHighSurrogate != '\0'))
			{
				data = fHighSurrogate + data;
			}
			fHighSurrogate = '\0';
			fWideStream.Data = data;
			int tmp2;
			// The character is first turned into a code point through the UTF-16 charset; a result
			// under 2 consumed bytes counts as a conversion failure.
			if ((fWideCharset.ConvertToUCS(fWideStream, out ucs) < 2))
			{
				tmp2 = (int)(-1);
			}
			else
			{
				// U+FFFF from the UTF-16 charset writes nothing.
				if ((int)(ucs) == 65535)
				{
					tmp2 = (int)(0);
				}
				else
				{
					tmp2 = (int)(fCharset.ConvertFromUCS(ucs));
				}
			}
			l = (int)(tmp2);
			// Characters the target encoding cannot represent are written as its default char.
			if (l < 0)
			{
				fCharset.WriteDefaultChar();
			}
			// The UTF-16 scratch state is cleared and the encoded bytes are flushed to fStream, so
			// each call writes its character at once.
			fWideConvBuffer.Clear();
			fConvBuffer.Flush(fStream);
			fWideStream.Clear();
		}

		/// <summary>
		/// Write any file headers and begin a new codec line
		/// </summary>
		public virtual void WriteStartup()
		{
			// Resets the charset's state, writes a file header when WriteBOM is set, then opens
			// the first line, so later WriteChar output follows the header.
			fCharset.Reset();
			if (FWriteBOM)
			{
				fCharset.WriteFileHeader();
			}
			fCharset.WriteLineBegin();
		}

		/// <summary>
		/// End the codec line, so a shifted charset (UTF-7, ISO-2022-JP, HZ) closes its last run
		/// </summary>
		public virtual void WriteFinish()
		{
			// Flushes only when WriteLineEnd produced output; with no charset set, it does
			// nothing.
			if (fCharset != null && fCharset.WriteLineEnd() > 0)
				fConvBuffer.Flush(fStream);
		}

		/// <summary>
		/// Autodetect encoding
		/// </summary>
		/// <param name="DefaultEncoding">Default encoding to use in if autodectection fails</param>
		/// <returns>Decoder for the next stream</returns>
		public TElXMLCodec Detect([DefaultParameterValue("")] string DefaultEncoding)
		{
			// Detects from this codec's own stream, starting at its current position.
			return Detect(fStream, DefaultEncoding);
		}

		public virtual TElXMLCodec.MetaClass GetMetaClass() { return TElXMLCodec.MetaClass.instance; }

		public static TElXMLCodec GetCodec(string aEnc)
		{
			return TElXMLCodec.MetaClass.instance.GetCodec(aEnc);
		}

		public static TElXMLCodec Detect(System.IO.Stream aStream, string DefaultEncoding)
		{
			return TElXMLCodec.MetaClass.instance.Detect(aStream, DefaultEncoding);
		}

		public System.IO.Stream Stream
		{
			get
			{
				return fStream;
			}
			set
			{
				SetStream(value);
			}
		}

		public bool sEOF
		{
			get
			{
				return GetSEOF();
			}
		}

		public long sPos
		{
			get
			{
				return GetSPos();
			}
			set
			{
				SetSPos(value);
			}
		}

		public long sSize
		{
			get
			{
				return GetSSize();
			}
			set
			{
				SetSSize(value);
			}
		}

		public string Name
		{
			get
			{
				return GetCharsetName();
			}
		}

		public bool WriteBOM
		{
			get
			{
				return FWriteBOM;
			}
			set
			{
				FWriteBOM = value;
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass {
			protected internal MetaClass() {}
			public static TElXMLCodec.MetaClass Instance { get { return instance; } }
			
			/// <summary>
			/// One shared metaclass instance per codec class; each class's GetMetaClass returns its
			/// own.
			/// </summary>
			internal static readonly TElXMLCodec.MetaClass instance = new TElXMLCodec.MetaClass();

			public virtual System.Type ActualType { get { return typeof(TElXMLCodec); } }

			public TElXMLCodec GetCodec(string aEnc) {
			
				// Names are matched case-insensitively, and a null name throws. Plain "utf-16"
				// maps to little-endian, and any unlisted name goes to the 8-bit codec as a
				// charset name. Each codec starts with no stream.
				aEnc = aEnc.ToLower();
				if ((aEnc == "utf-8") || (aEnc == "utf8")) {
				
					return new TElXMLUTF8Codec(null);
				}
				else
					if ((aEnc == "utf-16") || (aEnc == "utf-16le") || (aEnc == "utf16") || (aEnc == "utf16le")) {
				
					return new TElXMLUnicodeCodec(null);
				} else if ((aEnc == "utf-16be") || (aEnc == "utf16be")) {

					TElXMLCodec result = new TElXMLUnicodeCodec(null);
					((TElXMLUnicodeCodec)result).BigEndian = true;
					return result;
				}
				else {
				
					TElXMLCodec res = new TElXML8BitCodec(aEnc);
					return res;
				}
			}

			public TElXMLCodec Detect(
				System.IO.Stream aStream,
				[DefaultParameterValue("")] string DefaultEncoding
				) 
			{
				TElXMLCodec result = null;
				byte[] bom = new byte[4];
				int pOldPosition;
				int readed;
				string enc;
				
				// The first four bytes are peeked and the position is restored; only a recognised
				// byte order mark is then skipped.
				pOldPosition = (int)(aStream.Position);
				readed = aStream.Read(bom, 0, bom.Length);
				aStream.Position = pOldPosition;
				// FE FF marks UTF-16BE unless 00 00 follows, so all four bytes must have been read
				// for this match.
				if ((readed == 4) && (bom[0] == 0xFE) && (bom[1] == 0xFF) &&
					!((bom[2] == 0x00) && (bom[3] == 0x00)))	
				{

					result = new TElXMLUnicodeCodec(aStream);
					((TElXMLUnicodeCodec)result).BigEndian = true;
					aStream.Position = pOldPosition + 2;
				}
				else if (readed == 4 && bom[0] == 0xFF && bom[1] == 0xFE && 
					!(bom[2] == 0x00 && bom[3] == 0x00))	
				{

					result = new TElXMLUnicodeCodec(aStream);
					aStream.Position = pOldPosition + 2;
				}
				else if (readed >= 3 && (bom[0] == 0xEF && bom[1] == 0xBB && 
					bom[2] == 0xBF)) 
				{
					// EF BB BF is the UTF-8 byte order mark and needs only three bytes.
					result = new TElXMLUTF8Codec(aStream);
					aStream.Position = pOldPosition+3;
				}
				else if (readed == 4 && bom[0] == 0x00 && bom[1] == 0x3C && 
					bom[2] == 0x00 && bom[3] == 0x3F)	
				{

					// With no mark, "<?" encoded as UTF-16BE (00 3C 00 3F) picks big-endian and
					// leaves the position at the start, so the declaration is still read.
					result = new TElXMLUnicodeCodec(aStream);
					((TElXMLUnicodeCodec)result).BigEndian = true;
				}
				else if (readed == 4 && bom[0] == 0x3C && bom[1] == 0x00 && 
					bom[2] == 0x3F && bom[3] == 0x00)	
				{

					// The same "<?" in UTF-16LE (3C 00 3F 00) picks little-endian.
					result = new TElXMLUnicodeCodec(aStream);
				}
				else {
				
					// With no mark or pattern, a non-empty default name picks UTF-8 or an 8-bit
					// charset of that name and attaches the stream as owned. An empty or null
					// default falls back to the 8-bit codec with the system default charset.
					if ((DefaultEncoding != null ? DefaultEncoding.Length : 0) > 0) {
					
						enc = DefaultEncoding.ToLower();
						if ((enc == "utf-8") || (enc == "utf8")) {
						
							result = new TElXMLUTF8Codec(null);
						}
						else
						{
							result = new TElXML8BitCodec(enc);
						}
						result.fMyStream = true;
						result.SetStream(aStream);
					}
					else
					{
						result = new TElXML8BitCodec(aStream);
					}
				}
				
				return result;
			}

			/// <summary>
			/// Factory methods let callers build a codec through the metaclass; each subclass's
			/// metaclass overrides them to build its own type.
			/// </summary>
			public virtual object @new(System.IO.Stream aStream) { return new TElXMLCodec(aStream); }
			public object @new() { return new TElXMLCodec(); }
		}
	}

	/// <summary>
	/// Implements an 8-bit decoder for streams
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public partial class TElXML8BitCodec : TElXMLCodec
	{
		public TElXML8BitCodec(System.IO.Stream aStream) : base(aStream)
		{
			// The stream is decoded with the system default charset until Charset is set to
			// another name.
			SetCharsetName(SBChSConv.__Global.GetSystemDefaultCharsetName());
		}

		public string Charset
		{
			get
			{
				return this.GetCharsetName();
			}
			set
			{
				// Each assignment builds a new charset object, dropping any shift or line state of
				// the old one.
				this.SetCharsetName(value);
			}
		}

		public override TElXMLCodec.MetaClass GetMetaClass() { return TElXML8BitCodec.MetaClass.instance; }

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLCodec.MetaClass {
			protected internal MetaClass() {}
			public static TElXML8BitCodec.MetaClass Instance {  get { return instance; } }
			
			internal static new readonly TElXML8BitCodec.MetaClass instance = new TElXML8BitCodec.MetaClass();

			public override System.Type ActualType { get { return typeof(TElXML8BitCodec); } }

			public override object @new(System.IO.Stream aStream) { return new TElXML8BitCodec(aStream); }
			public object @new(string aEncoding) { return new TElXML8BitCodec(aEncoding); }
			public new object @new() { return new TElXML8BitCodec(); }

		}
	}

	/// <summary>
	/// Implements UTF-8 decoder for streams
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public partial class TElXMLUTF8Codec : TElXMLCodec
	{
		public TElXMLUTF8Codec(System.IO.Stream aStream) : base(aStream)
		{
			SetCharsetName("utf-8");
		}

		public override TElXMLCodec.MetaClass GetMetaClass() { return TElXMLUTF8Codec.MetaClass.instance; }

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLCodec.MetaClass {
			protected internal MetaClass() {}
			public static TElXMLUTF8Codec.MetaClass Instance {  get { return instance; } }
			
			internal static new readonly TElXMLUTF8Codec.MetaClass instance = new TElXMLUTF8Codec.MetaClass();

			public override System.Type ActualType { get { return typeof(TElXMLUTF8Codec); } }

			public override object @new(System.IO.Stream aStream) { return new TElXMLUTF8Codec(aStream); }
			public new object @new() { return new TElXMLUTF8Codec(); }

		}

	}

	/// <summary>
	/// Implements UTF-16 decoder for streams
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public partial class TElXMLUnicodeCodec : TElXMLCodec
	{
		protected bool fBE;

		protected void SetBE(bool Value)
		{

			// Setting the same value does nothing, so the current charset and its state are kept.
			if (fBE == Value)
			{
				return;
			}
			fBE = Value;
			if (fBE)
			{
				SetCharsetName("utf-16be");
			}
			else
			{
				SetCharsetName("utf-16");
			}
		}

		public TElXMLUnicodeCodec(System.IO.Stream aStream) : base(aStream)
		{
			// Starts little-endian; GetCodec and Detect set BigEndian afterwards when needed.
			fBE = false;
			SetCharsetName("utf-16");
		}

		public override TElXMLCodec.MetaClass GetMetaClass() { return TElXMLUnicodeCodec.MetaClass.instance; }

		public bool BigEndian
		{
			get
			{
				return fBE;
			}
			set
			{
				this.SetBE(value);
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLCodec.MetaClass {
			protected internal MetaClass() {}
			public static TElXMLUnicodeCodec.MetaClass Instance {  get { return instance; } }
			
			internal static new readonly TElXMLUnicodeCodec.MetaClass instance = new TElXMLUnicodeCodec.MetaClass();

			public override System.Type ActualType { get { return typeof(TElXMLUnicodeCodec); } }

			public override object @new(System.IO.Stream aStream) { return new TElXMLUnicodeCodec(aStream); }
			public new object @new() { return new TElXMLUnicodeCodec(); }

		}

	}

	/// <summary>
	/// Implements a string-based unicode (UTF-16) codec
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public partial class TElXMLStringCodec : TElXMLCodec
	{
		/// <summary>
		/// Characters held in memory; fSize counts the valid chars and can be smaller than
		/// fBuffer's length after growth.
		/// </summary>
		protected char[] fBuffer;
		protected int fSize;
		/// <summary>
		/// Index of the next char to read or write; sPos reads and sets it, so positions here count
		/// chars, not bytes.
		/// </summary>
		protected int fPosition;

		protected void SetData(string Value)
		{
			// Replaces the contents but leaves fPosition unchanged.
			fSize = Value != null ? Value.Length : 0;
			fBuffer = Value != null ? Value.ToCharArray() : null;
		}

		protected string GetData()
		{
			string Result = default(string);
			// An empty codec yields null rather than an empty string.
			if (fSize > 0)
			{
				Result = new string(fBuffer, 0, fSize);
			}
			return Result;
		}

		protected override string GetCharsetName()
		{
			return "UTF-16";
		}

		protected override bool GetSEOF()
		{
			return fPosition >= fSize;
		}

		protected override long GetSPos()
		{
			return fPosition;
		}

		protected override void SetSPos(long aPos)
		{
			fPosition = (int)(aPos);
		}

		protected override long GetSSize()
		{
			return fSize;
		}

		protected override void SetSSize(long Value)
		{
			fSize = (int)(Value);
		}

		/// <summary>
		/// The base constructor stores the stream, but reads and writes here use only fBuffer.
		/// </summary>
		public TElXMLStringCodec(System.IO.Stream aStream) : base(aStream)
		{
			fPosition = 0;
		}

		public override char NextChar()
		{
			// Reading past the stored chars throws rather than returning '\0'.
			if (fPosition >= fSize)
			{
				throw new SBXMLDefs.EElXMLEncodingError("TElXMLStringCodec: unexpected end of file");
			}
			char Result = fBuffer[fPosition];
			fPosition++;
			return Result;
		}

		public override void WriteChar(char c)
		{
			// A negative position writes nothing.
			if (fPosition >= 0)
			{
				// An empty buffer grows to 1024 chars and a full one doubles; for example, writing
				// at position 1024 of 1024 grows it to 2048. If the position is still beyond that,
				// the size becomes position + 1.
				if (fPosition >= (fBuffer != null ? fBuffer.Length : 0))
				{
					int NewSize = fBuffer != null ? fBuffer.Length : 0;
					if (NewSize <= 0)
					{
						NewSize = 1024;
					}
					else
					{
						NewSize = NewSize << 1;
					}
					if (fPosition >= NewSize)
					{
						NewSize = fPosition + 1;
					}
					SBUtils.__Global.SetLength(ref fBuffer, NewSize);
				}
				fBuffer[fPosition] = c;
				fPosition++;
				// Size follows the write position, so writing after moving sPos back cuts off
				// everything after the written char.
				fSize = fPosition;
			}
		}

		/// <summary>
		/// In-memory text gets no header, byte order mark or line state.
		/// </summary>
		public override void WriteStartup()
		{
		}

		public override TElXMLCodec.MetaClass GetMetaClass() { return TElXMLStringCodec.MetaClass.instance; }
		

		public string Data
		{
			get
			{
				return GetData();
			}
			set
			{
				SetData(value);
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLCodec.MetaClass {
			protected internal MetaClass() {}
			public static TElXMLStringCodec.MetaClass Instance {  get { return instance; } }
			
			internal static new readonly TElXMLStringCodec.MetaClass instance = new TElXMLStringCodec.MetaClass();

			public override System.Type ActualType { get { return typeof(TElXMLStringCodec); } }

			public override object @new(System.IO.Stream aStream) { return new TElXMLStringCodec(aStream); }
			public new object @new() { return new TElXMLStringCodec(); }

		}

	}

}
