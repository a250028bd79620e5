using System.IO;

namespace SBXMLCharsets
{
	// Constructors without a stream: the stream is attached later through Stream.
	public partial class TElXMLCodec
	{
		public TElXMLCodec() : this((Stream)null)
		{
		}
	}

	public partial class TElXML8BitCodec
	{
		public TElXML8BitCodec() : this((Stream)null)
		{
		}

		/// <summary>A codec for the named charset; an unknown name raises EElXMLEncodingError.</summary>
		public TElXML8BitCodec(string aEncoding) : base((Stream)null)
		{
			if (SBChSConv.__Global.CreateCharset(aEncoding) == null)
				throw new SBXMLDefs.EElXMLEncodingError("Unknown encoding: " + aEncoding);
			SetCharsetName(aEncoding);
		}
	}

	public partial class TElXMLUTF8Codec
	{
		public TElXMLUTF8Codec() : this((Stream)null)
		{
		}
	}

	public partial class TElXMLUnicodeCodec
	{
		public TElXMLUnicodeCodec() : this((Stream)null)
		{
		}
	}

	public partial class TElXMLStringCodec
	{
		public TElXMLStringCodec() : this((Stream)null)
		{
		}
	}
}
