using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCryptoProv
{
	[ComVisible(true)]
	public class EElCryptoProviderError : ESecureBlackboxError
	{
		public EElCryptoProviderError(string Message) : base(Message)
		{
		}

		public EElCryptoProviderError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
		{
		}

		public EElCryptoProviderError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake)
			: base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	/// <summary>Named parameters handed to a crypto provider (name and value are byte strings).</summary>
	[ComVisible(true)]
	public class TElCPParameters : IDisposable
	{
		private readonly List<byte[]> FNames = new List<byte[]>();
		private readonly List<byte[]> FValues = new List<byte[]>();
		private readonly List<byte> FFlags = new List<byte>();

		public void Add(byte[] Name, byte[] Value, byte Flags)
		{
			FNames.Add(SBUtils.__Global.CloneBuffer(Name));
			FValues.Add(SBUtils.__Global.CloneBuffer(Value));
			FFlags.Add(Flags);
		}

		/// <summary>The value of the first parameter called Name, or null.</summary>
		public byte[] GetValue(byte[] Name)
		{
			for (int i = 0; i < FNames.Count; i++)
				if (SBUtils.__Global.CompareContent(FNames[i], Name))
					return FValues[i];
			return null;
		}

		public void Dispose()
		{
			FNames.Clear();
			FValues.Clear();
			FFlags.Clear();
		}
	}

	/// <summary>A source of cryptographic algorithms.</summary>
	[ComVisible(true)]
	public abstract class TElCustomCryptoProvider : IDisposable
	{
		public abstract bool IsAlgorithmSupported(int Algorithm);

		public virtual void Dispose()
		{
		}
	}

	/// <summary>Picks a registered provider for an algorithm.</summary>
	[ComVisible(true)]
	public class TElCustomCryptoProviderManager : IDisposable
	{
		private readonly List<TElCustomCryptoProvider> FProviders = new List<TElCustomCryptoProvider>();

		public TElCustomCryptoProvider GetSuitableProvider(int Algorithm)
		{
			foreach (TElCustomCryptoProvider p in FProviders)
				if (p.IsAlgorithmSupported(Algorithm))
					return p;
			return null;
		}

		public virtual void Dispose()
		{
			FProviders.Clear();
		}
	}

	[ComVisible(true)]
	public sealed class __Global
	{
		private __Global()
		{
		}

		/// <summary>Parameter name: OID of the GOST R 34.11-94 parameter set.</summary>
		public static readonly byte[] SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET = SBUtils.__Global.BytesOfString("GostR3410DigestParamSet");

		/// <summary>
		/// The provider to use for Algorithm: Prov, else the manager's suitable one (may be null, then
		/// the built-in code works alone). Throws when the chosen provider lacks the algorithm.
		/// </summary>
		public static TElCustomCryptoProvider CheckProvider(int Algorithm, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			if (Prov == null && Manager != null)
				Prov = Manager.GetSuitableProvider(Algorithm);
			if (Prov != null && !Prov.IsAlgorithmSupported(Algorithm))
				throw new EElCryptoProviderError("Unsupported algorithm", Algorithm, true);
			return Prov;
		}
	}
}
