/*
 * Defines the exceptions raised for PKCS5 failures: EElPKCS5Error extends ESecureBlackboxError,
 * and four subclasses separate invalid password, unsupported, internal and invalid parameter
 * cases. Every class offers the same three constructors, and each one passes its arguments
 * unchanged to its base class. A caller can catch EElPKCS5Error to handle all five types at once,
 * or catch a subclass to handle a single case.
 */
using System.Data.Common;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;

namespace SBPKCS5 {
	#pragma warning disable 1591

	/// <summary>
	/// ComVisible(true) exposes this class, and the subclasses that repeat the attribute, to COM
	/// clients.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class EElPKCS5Error : ESecureBlackboxError {
		public EElPKCS5Error(string Message) : base(Message) {}

		/// <summary>
		/// Fake is optional, defaults to 0 and is forwarded as is; no class here reads it.
		/// </summary>
		public EElPKCS5Error(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}
		
		/// <summary>
		/// Code and InsertCodeToErrorMessage go straight to the base constructor, so how the
		/// message shows the code is decided there.
		/// </summary>
		public EElPKCS5Error(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}

	}

	/// <summary>
	/// Derives from EElPKCS5Error, so a handler for that type also catches a rejected password.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class EElPKCS5InvalidPasswordError : EElPKCS5Error {
		public EElPKCS5InvalidPasswordError(string Message) : base(Message) {}

		public EElPKCS5InvalidPasswordError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}
		
		public EElPKCS5InvalidPasswordError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}

	}

	/// <summary>
	/// Like its siblings, it adds no fields or logic; only the type tells a handler that the case
	/// is unsupported.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class EElPKCS5UnsupportedError : EElPKCS5Error {
		public EElPKCS5UnsupportedError(string Message) : base(Message) {}

		public EElPKCS5UnsupportedError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}
		
		public EElPKCS5UnsupportedError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}

	}

	/// <summary>
	/// Keeps internal failures apart from bad input, which uses EElPKCS5InvalidParameterError.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class EElPKCS5InternalError : EElPKCS5Error {
		public EElPKCS5InternalError(string Message) : base(Message) {}

		public EElPKCS5InternalError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}
		
		public EElPKCS5InternalError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}

	}

	/// <summary>
	/// Gives bad arguments their own type, separate from the password case.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class EElPKCS5InvalidParameterError : EElPKCS5Error {
		public EElPKCS5InvalidParameterError(string Message) : base(Message) {}

		public EElPKCS5InvalidParameterError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}
		
		public EElPKCS5InvalidParameterError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}

	}

	#pragma warning restore 1591
}
