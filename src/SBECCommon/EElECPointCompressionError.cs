using System;
using System.Runtime.InteropServices;


using SBUtils;
using SBECMath;

namespace SBECCommon
{
    /// <summary>
    /// The EElECPointCompressionError exception is raised when elliptic curve point
    /// compression/decompression fails
    /// </summary>
    [ComVisible(true)]
    public class EElECPointCompressionError : EElECError
    {
        /// <summary>
        /// Creates (instantiates) a new instance EElECPointCompressionError.
        /// </summary>
        /// <param name="Message">Exception message</param>
        public EElECPointCompressionError(string Message) : base(Message)
        {
        }

        /// <summary>
        /// Creates (instantiates) a new instance EElECPointCompressionError.
        /// </summary>
        /// <param name="Message">Exception message</param>
        /// <param name="Code">Exception code</param>
        /// <param name="Fake">Version overloading parameter</param>
        public EElECPointCompressionError(string Message, int Code, [Optional, DefaultParameterValue(0)]int Fake) : base(Message, Code, Fake)
        {
        }

        /// <summary>
        /// Creates (instantiates) a new instance EElECPointCompressionError.
        /// </summary>
        /// <param name="Message">Exception message</param>
        /// <param name="Code">Exception code</param>
        /// <param name="InsertCodeToErrorMessage">Includes the exception code into the message text</param>
        /// <param name="Fake">Version overloading parameter</param>
        public EElECPointCompressionError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)]int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }
}
