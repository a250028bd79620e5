/*
 * Exception type derived from ESecureBlackboxError that adds no members of its own; each
 * constructor passes its arguments unchanged to the matching base constructor.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using SBUtils;
using SBPKCS12;
namespace SBPKCS12
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class EElPKCS12Error : ESecureBlackboxError
	{
		public EElPKCS12Error(String Message) : 
				base(Message) {}

		/// <summary>
		/// Fake defaults to 0 when omitted and is only passed on to the base, never read here.
		/// </summary>
		public EElPKCS12Error(String Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : 
				base(Message, Code, Fake) {}

		public EElPKCS12Error(String Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake) : 
				base(Message, Code, InsertCodeToErrorMessage, Fake) {}

	}
}
