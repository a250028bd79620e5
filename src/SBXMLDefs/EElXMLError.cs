using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBXMLDefs
{
	/// <summary>Base of the XML errors; Code is kept in ErrorCode.</summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class EElXMLError : ESecureBlackboxError
	{
		public int ErrorCode;

		public EElXMLError(string Message) : base(Message)
		{
		}

		public EElXMLError(string Message, int Code, [DefaultParameterValue(0)] int Fake) : this(Message, Code, false, Fake)
		{
		}

		/// <summary>With InsertCodeToErrorMessage the code is appended to the message.</summary>
		public EElXMLError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake)
			: base(InsertCodeToErrorMessage ? Message + " (error code " + Code + ")" : Message)
		{
			ErrorCode = Code;
		}
	}
}
