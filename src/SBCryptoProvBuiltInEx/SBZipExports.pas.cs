/*
 * Creates the extended built-in crypto provider on the first request, registers it through
 * RegisterGlobalObject and returns that same stored instance on every later call.
 */
using System.Runtime.InteropServices;
using System.Net.Sockets;
namespace SBCryptoProvBuiltInEx
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public sealed class __Global
	{
		internal static SBCryptoProv.TElCustomCryptoProvider BuiltInCryptoProvEx = null;
		
		private __Global()
		{
		}
		
		public static SBCryptoProv.TElCustomCryptoProvider BuiltInCryptoProviderEx()
		{
			if (BuiltInCryptoProvEx == null)
			{
				BuiltInCryptoProvEx = new SBCryptoProvBuiltInEx.TElBuiltInExtendedCryptoProvider();
				// Registration runs only on the call that creates the provider, since later calls
				// find the field set and skip this block.
				SBUtils.__Global.RegisterGlobalObject(BuiltInCryptoProvEx);
			}
			return BuiltInCryptoProvEx;
		}
		
	}

}
