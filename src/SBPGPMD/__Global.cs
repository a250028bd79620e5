using System.Collections.Generic;
using System.Runtime.InteropServices;
using SBCryptoProv;
using SBHashFunction;
using C = SBConstants.__Global;

namespace SBPGPMD
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public sealed class __Global
	{
		private __Global()
		{
		}

		/// <summary>The library's digest constant for an OpenPGP hash algorithm (RFC 4880, 9.4).</summary>
		internal static int HashToAlgorithm(int Alg)
		{
			switch (Alg)
			{
				case 1: return C.SB_ALGORITHM_DGST_MD5;
				case 2: return C.SB_ALGORITHM_DGST_SHA1;
				case 3: return C.SB_ALGORITHM_DGST_RIPEMD160;
				case 8: return C.SB_ALGORITHM_DGST_SHA256;
				case 9: return C.SB_ALGORITHM_DGST_SHA384;
				case 10: return C.SB_ALGORITHM_DGST_SHA512;
				case 11: return C.SB_ALGORITHM_DGST_SHA224;
				default: throw new SBPGPExceptions.EElPGPUnsupportedAlgorithmException(string.Format("Unsupported hash algorithm : {0}", Alg));
			}
		}

		/// <summary>Starts a hash of OpenPGP algorithm Alg in HashFunction.</summary>
		public static void MDInitialize(ref TElHashFunction HashFunction, int Alg)
		{
			HashFunction = new TElHashFunction(HashToAlgorithm(Alg), (TElCPParameters)null);
		}

		/// <summary>Returns the digest and releases HashFunction.</summary>
		public static byte[] MDFinalize(ref TElHashFunction HashFunction)
		{
			byte[] Result = HashFunction.Finish();
			HashFunction.Dispose();
			HashFunction = null;
			return Result;
		}
	}

	/// <summary>Several running hashes of the same data, one per OpenPGP hash algorithm.</summary>
	[ComVisible(true)]
	public class TElPGPHashingPool : System.IDisposable
	{
		private readonly Dictionary<int, TElHashFunction> FHashes = new Dictionary<int, TElHashFunction>();

		public void Update(byte[] Buffer, int Index, int Size)
		{
			foreach (TElHashFunction H in FHashes.Values)
				H.Update(Buffer, Index, Size);
		}

		public void Dispose()
		{
			foreach (TElHashFunction H in FHashes.Values)
				H.Dispose();
			FHashes.Clear();
		}
	}
}
