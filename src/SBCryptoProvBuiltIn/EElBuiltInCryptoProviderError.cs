/*
 * Defines an error type for the built-in crypto provider that adds no members of its own and
 * passes each constructor's arguments unchanged to the matching EElCryptoProviderError
 * constructor.
 */
namespace SBCryptoProvBuiltIn {
  using System.Runtime.InteropServices;
  using SBCryptoProv;

  #region Cryptographic Errors

  [ComVisible(true), StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
  public class EElBuiltInCryptoProviderError : EElCryptoProviderError {

    public EElBuiltInCryptoProviderError(string Message) : base(Message) {}
    /// <summary>
    /// When callers leave out the trailing int, it defaults to 0, and it is passed on to the base
    /// as given.
    /// </summary>
    public EElBuiltInCryptoProviderError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {}
    public EElBuiltInCryptoProviderError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}
  }
  #endregion
}
