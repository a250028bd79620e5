using SBSymmetricCrypto;
using C = SBConstants.__Global;

namespace SBPGPUtils
{
	public sealed partial class __Global
	{
		/// <summary>The library's algorithm constant for an OpenPGP symmetric algorithm; 0 when unsupported.</summary>
		internal static int SKToAlgorithm(int Alg)
		{
			switch (Alg)
			{
				case 1: return C.SB_ALGORITHM_CNT_IDEA;
				case 2: return C.SB_ALGORITHM_CNT_3DES;
				case 3: return C.SB_ALGORITHM_CNT_CAST128;
				case 4: return C.SB_ALGORITHM_CNT_BLOWFISH;
				case 7: return C.SB_ALGORITHM_CNT_AES128;
				case 8: return C.SB_ALGORITHM_CNT_AES192;
				case 9: return C.SB_ALGORITHM_CNT_AES256;
				case 10: return C.SB_ALGORITHM_CNT_TWOFISH;
				default: return 0;
			}
		}

		/// <summary>
		/// Makes Crypto an OpenPGP CFB cipher (block-size feedback, any length) of algorithm Alg with
		/// Key and IV; Crypto stays null when Alg is not supported.
		/// </summary>
		public static void SymmetricInitialize(int Alg, ref TElSymmetricCrypto Crypto, byte[] Key, byte[] IV)
		{
			Crypto = null;
			int SBAlg = SKToAlgorithm(Alg);
			if (SBAlg == 0)
				return;
			TElSymmetricKeyMaterial KM = new TElSymmetricKeyMaterial(null);
			KM.Key = Key;
			KM.IV = IV;
			Crypto = new TElSymmetricCrypto(SBAlg, TSBSymmetricCryptoMode.cmCFB, null, null);
			Crypto.KeyMaterial = KM;
		}

		public static void SymmetricFinalize(ref TElSymmetricCrypto Crypto)
		{
			if (Crypto == null)
				return;
			if (Crypto.KeyMaterial != null)
				Crypto.KeyMaterial.Dispose();
			Crypto.Dispose();
			Crypto = null;
		}
	}
}
