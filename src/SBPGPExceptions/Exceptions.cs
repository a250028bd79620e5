using System.Runtime.InteropServices;
using SBUtils;

namespace SBPGPExceptions
{
	/// <summary>
	/// Base of every PGP error here; catching it also catches all the types below.
	/// </summary>
	[ComVisible(true)]
	public class EElPGPException : ESecureBlackboxError
	{
		public EElPGPException(string Message) : base(Message)
		{
		}
	}

	[ComVisible(true)]
	public class EElPGPInvalidTypeCastException : EElPGPException
	{
		public EElPGPInvalidTypeCastException(string Message) : base(Message)
		{
		}
	}

	[ComVisible(true)]
	public class EElPGPInternalException : EElPGPException
	{
		public EElPGPInternalException(string Message) : base(Message)
		{
		}
	}

	[ComVisible(true)]
	public class EElPGPUnsupportedAlgorithmException : EElPGPException
	{
		public EElPGPUnsupportedAlgorithmException(string Message) : base(Message)
		{
		}
	}

	/// <summary>
	/// Thrown when a secret key is needed but is not unlocked.
	/// </summary>
	[ComVisible(true)]
	public class EElPGPInvalidPassphraseException : EElPGPException
	{
		public EElPGPInvalidPassphraseException(string Message) : base(Message)
		{
		}
	}

	[ComVisible(true)]
	public class EElPGPInvalidSignatureException : EElPGPException
	{
		public EElPGPInvalidSignatureException(string Message) : base(Message)
		{
		}
	}

	[ComVisible(true)]
	public class EElPGPEncryptionStreamException : EElPGPException
	{
		public EElPGPEncryptionStreamException(string Message) : base(Message)
		{
		}
	}

	[ComVisible(true)]
	public class EElPGPDecryptionStreamException : EElPGPException
	{
		public EElPGPDecryptionStreamException(string Message) : base(Message)
		{
		}
	}

	/// <summary>
	/// Derives from EElPGPDecryptionStreamException, so handlers for that catch it too.
	/// </summary>
	[ComVisible(true)]
	public class EElPGPIntegrityViolationException : EElPGPDecryptionStreamException
	{
		public EElPGPIntegrityViolationException(string Message) : base(Message)
		{
		}
	}
}
