/*
 * Declares ASN.1 parser interfaces and OpenPGP tag enums inside the namespaces of an external
 * cryptography library. It turns off warning 0436 so these local types can share names with
 * imported ones without a compiler warning. Every parser interface extends IAsn1Convertible, so
 * any parser can be turned into an Asn1Object.
 */
#pragma warning disable 0436 // these declarations shadow the same-named BouncyCastle types
using System.IO;
using System.Runtime.InteropServices;

namespace Org.BouncyCastle.Asn1
{
	[ComVisible(true)]
	public interface IAsn1Convertible
	{
		Asn1Object ToAsn1Object();
	}

	[ComVisible(true)]
	public interface Asn1OctetStringParser : IAsn1Convertible
	{
		Stream GetOctetStream();
	}

	[ComVisible(true)]
	public interface Asn1SequenceParser : IAsn1Convertible
	{
		IAsn1Convertible ReadObject();
	}

	[ComVisible(true)]
	public interface Asn1SetParser : IAsn1Convertible
	{
		IAsn1Convertible ReadObject();
	}

	[ComVisible(true)]
	public interface Asn1TaggedObjectParser : IAsn1Convertible
	{
		int TagNo
		{
			get;
		}

		IAsn1Convertible GetObjectParser(int tag, bool isExplicit);
	}

	[ComVisible(true)]
	public interface IAsn1ApplicationSpecificParser : IAsn1Convertible
	{
		IAsn1Convertible ReadObject();
	}

	[ComVisible(true)]
	public interface IAsn1String
	{
		string GetString();
	}
}

namespace Org.BouncyCastle.Bcpg
{
	[ComVisible(true)]
	public enum HashAlgorithmTag
	{
		/// <summary>
		/// Values are the numeric algorithm identifiers OpenPGP writes into packets, so renumbering
		/// them would break reading and writing existing data.
		/// </summary>
		MD5 = 1,
		Sha1 = 2,
		RipeMD160 = 3,
		DoubleSha = 4,
		MD2 = 5,
		Tiger192 = 6,
		Haval5pass160 = 7,
		Sha256 = 8,
		Sha384 = 9,
		Sha512 = 10,
		Sha224 = 11
	}

	[ComVisible(true)]
	public enum CompressionAlgorithmTag
	{
		Uncompressed = 0,
		Zip = 1,
		ZLib = 2,
		BZip2 = 3
	}

	[ComVisible(true)]
	public interface IBcpgKey
	{
		string Format
		{
			get;
		}
	}
}
