using System.Runtime.InteropServices;

namespace SBCryptoProvBuiltInEx
{
	/// <summary>The provider of the algorithms this library implements itself (hashes, MACs, ciphers).</summary>
	[ComVisible(true)]
	public class TElBuiltInExtendedCryptoProvider : SBCryptoProv.TElCustomCryptoProvider
	{
		public override bool IsAlgorithmSupported(int Algorithm)
		{
			return SBHashFunction.TElHashFunction.IsAlgorithmSupported(Algorithm)
				|| SBSymmetricCrypto.TElSymmetricCrypto.IsAlgorithmSupported(Algorithm);
		}
	}
}
