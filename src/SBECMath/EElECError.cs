using System;
using System.Runtime.InteropServices;


using SBUtils;

namespace SBECMath
{
    /// <summary>
    /// The EElECError exception descends from ESecureBlackboxError.
    /// </summary>
    [ComVisible(true)]
    public class EElECError : ESecureBlackboxError
    {
        /// <summary>
        /// Creates (instantiates) a new instance EElECError.
        /// </summary>
        /// <param name="Message">Exception message</param>
        public EElECError(string Message) : base(Message)
        {
        }

        /// <summary>
        /// Creates (instantiates) a new instance EElECError.
        /// </summary>
        /// <param name="Message">Exception message</param>
        /// <param name="Code">Exception code</param>
        /// <param name="Fake">Version overloading parameter</param>
        public EElECError(string Message, int Code, [Optional, DefaultParameterValue(0)]int Fake) : base(Message, Code, Fake)
        {
        }

        /// <summary>
        /// Creates (instantiates) a new instance EElECError.
        /// </summary>
        /// <param name="Message">Exception message</param>
        /// <param name="Code">Exception code</param>
        /// <param name="InsertCodeToErrorMessage">Includes the exception code into the message text</param>
        /// <param name="Fake">Version overloading parameter</param>
        public EElECError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)]int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }
}
