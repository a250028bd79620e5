using System;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using SBCustomCertStorage;
using SBUtils;
using SBX509;

namespace SBTSPClient
{
	/// <summary>A time-stamp token (RFC 3161) read from its CMS SignedData, with its signature checked against the included signer certificate.</summary>
	[ComVisible(true)]
	public class TElClientTSPInfo : TSBDisposableBase
	{
		public const int SB_TSP_ERROR_BAD_DATA = 0x2001;
		public const int SB_TSP_ERROR_NO_SIGNER_CERTIFICATE = 0x2002;
		public const int SB_TSP_ERROR_INVALID_SIGNATURE = 0x2003;

		private readonly TElMemoryCertStorage FCertificates = new TElMemoryCertStorage(null);
		private TimeStampToken FToken;
		private int FSignerIndex = -1;

		public TElCustomCertStorage Certificates
		{
			get { return FCertificates; }
		}

		public DateTime Time
		{
			get { return FToken == null ? DateTime.MinValue : FToken.TimeStampInfo.GenTime.ToUniversalTime(); }
		}

		/// <summary>The DER MessageImprint (hash algorithm and hashed message).</summary>
		public byte[] MessageImprint
		{
			get { return FToken == null ? SBUtils.__Global.EmptyArray : FToken.TimeStampInfo.TstInfo.MessageImprint.GetDerEncoded(); }
		}

		/// <summary>0 when the token's signature was verified by ParseCMS, else an SB_TSP_ERROR_* code.</summary>
		public int LastValidationResult { get; private set; }

		public TElX509Certificate GetSignerCertificate()
		{
			return FSignerIndex < 0 ? null : FCertificates[FSignerIndex];
		}

		/// <summary>Reads the token; 0 on success (the signature result goes to LastValidationResult).</summary>
		public int ParseCMS(byte[] Data)
		{
			FToken = null;
			FSignerIndex = -1;
			FCertificates.Clear();
			LastValidationResult = SB_TSP_ERROR_BAD_DATA;
			X509Certificate signer = null;
			try
			{
				FToken = new TimeStampToken(new CmsSignedData(Data));
				foreach (X509Certificate c in FToken.GetCertificates().EnumerateMatches(null))
				{
					TElX509Certificate cert = new TElX509Certificate(null);
					byte[] der = c.GetEncoded();
					cert.LoadFromBuffer(der, 0, der.Length);
					FCertificates.Add(cert, false);
					if (signer == null && FToken.SignerID.Match(c))
					{
						signer = c;
						FSignerIndex = FCertificates.Count - 1;
					}
				}
			}
			catch (Exception)
			{
				FToken = null;
				FCertificates.Clear();
				FSignerIndex = -1;
				return SB_TSP_ERROR_BAD_DATA;
			}
			if (signer == null)
				LastValidationResult = SB_TSP_ERROR_NO_SIGNER_CERTIFICATE;
			else
			{
				try
				{
					FToken.Validate(signer);
					LastValidationResult = 0;
				}
				catch (Exception)
				{
					LastValidationResult = SB_TSP_ERROR_INVALID_SIGNATURE;
				}
			}
			return 0;
		}
	}

	/// <summary>
	/// Builds an RFC 3161 request for a hash, sends it through the transport of a subclass and reads
	/// the reply: the status, the failure bits and the token, checked against the request.
	/// </summary>
	[ComVisible(true)]
	public abstract class TElCustomTSPClient : TSBComponentBase
	{
		public const int SB_TSP_ERROR_UNSUPPORTED_HASH = 0x2010;
		public const int SB_TSP_ERROR_TRANSPORT = 0x2011;
		public const int SB_TSP_ERROR_BAD_REPLY = 0x2012;
		public const int SB_TSP_ERROR_REJECTED = 0x2013;
		public const int SB_TSP_ERROR_WRONG_TOKEN = 0x2014;

		private readonly TElClientTSPInfo FTSPInfo = new TElClientTSPInfo();

		protected TElCustomTSPClient(TSBComponentBase Owner) : base(Owner)
		{
			HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
		}

		/// <summary>The SB_ALGORITHM_DGST_* hash the data given to Timestamp was made with.</summary>
		public int HashAlgorithm { get; set; }

		/// <summary>Sends the DER TimeStampReq and returns the DER TimeStampResp; 0 on success.</summary>
		protected abstract int MessageExchange(byte[] Request, out byte[] Reply);

		/// <summary>
		/// Time-stamps HashedData. ServerResult is the PKIStatus, FailureInfo its failure bits,
		/// ReplyCMS the token (ContentInfo). Returns 0 (success) or an SB_TSP_ERROR_* code.
		/// </summary>
		public int Timestamp(byte[] HashedData, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS)
		{
			ServerResult = 0;
			FailureInfo = 0;
			ReplyCMS = SBUtils.__Global.EmptyArray;
			string oid = SBPublicKeyCrypto.TElPublicKeyCrypto.HashOID(HashAlgorithm);
			if (oid == null)
				return SB_TSP_ERROR_UNSUPPORTED_HASH;
			TimeStampRequestGenerator gen = new TimeStampRequestGenerator();
			gen.SetCertReq(true);
			byte[] nonce = new byte[8];
			SBUtils.__Global.SBRndGenerate(ref nonce, nonce.Length);
			TimeStampRequest req = gen.Generate(new DerObjectIdentifier(oid), HashedData, new BigInteger(1, nonce));
			byte[] reply;
			if (MessageExchange(req.GetEncoded(), out reply) != 0 || reply == null)
				return SB_TSP_ERROR_TRANSPORT;
			TimeStampResponse resp;
			try
			{
				resp = new TimeStampResponse(reply);
			}
			catch (Exception)
			{
				return SB_TSP_ERROR_BAD_REPLY;
			}
			ServerResult = resp.Status;
			FailureInfo = resp.GetFailInfo() == null ? 0 : resp.GetFailInfo().IntValue;
			if (resp.TimeStampToken == null)
				return SB_TSP_ERROR_REJECTED;
			try
			{
				resp.Validate(req);
			}
			catch (TspException)
			{
				return SB_TSP_ERROR_WRONG_TOKEN;
			}
			byte[] token = resp.TimeStampToken.GetEncoded();
			if (FTSPInfo.ParseCMS(token) != 0)
				return SB_TSP_ERROR_BAD_REPLY;
			ReplyCMS = token;
			return 0;
		}
	}
}
