/*
 * Holds numeric codes for digest, signature, MAC, key and encryption choices, plus static helpers
 * that turn those codes into engine values and URIs, compute digests, and read and write
 * distinguished names. Each digest helper calls DigestMethodToHashAlgorithm, builds a
 * TElHashFunction, feeds it the data and frees it in a finally block. FormatRDN and ExtractRDN
 * convert between a TElRelativeDistinguishedName and an escaped text form. Both consult the shared
 * static RDNDescriptorMap for descriptor names, ordering, the separator and the ReverseOrder
 * switch, so a change to that map alters both directions.
 */
namespace SBXMLSec
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class __Global
	{
		/// <summary>
		/// Digest codes; 7 is unused, so GOST is 8. A new code needs a case in
		/// DigestMethodToHashAlgorithm, DigestMethodToURI and URIToDigestMethod, or those calls
		/// throw or return an empty URI.
		/// </summary>
		public const short xdmMD5= 0;
		public const short xdmSHA1= 1;
		public const short xdmSHA224= 2;
		public const short xdmSHA256= 3;
		public const short xdmSHA384= 4;
		public const short xdmSHA512= 5;
		public const short xdmRIPEMD160= 6;
		public const short xdmGOST= 8;

		public const short xmtSig= 0;
		public const short xmtMAC= 1;

		/// <summary>
		/// Signature type codes are distinct powers of two, so each takes its own bit.
		/// </summary>
		public const short xstDetached= 1;
		public const short xstEnveloping= 2;
		public const short xstEnveloped= 4;
		// Saved into the given element, as a counter signature is.
		public const short xstOrphan= 8;

		/// <summary>
		/// Signature method codes; GetDigestMethodFromSignatureMethod picks the digest for each of
		/// them.
		/// </summary>
		public const short xsmDSS= 0;
		public const short xsmRSA_MD5= 1;
		public const short xsmRSA_SHA1= 2;
		public const short xsmRSA_SHA256= 3;
		public const short xsmRSA_SHA384= 4;
		public const short xsmRSA_SHA512= 5;
		public const short xsmRSA_RIPEMD160= 6;
		public const short xsmECDSA= 7;
		public const short xsmGOST1994= 8;
		public const short xsmGOST2001= 9;

		public const short xmmHMAC_MD5= 0;
		public const short xmmHMAC_SHA1= 1;
		public const short xmmHMAC_SHA224= 2;
		public const short xmmHMAC_SHA256= 3;
		public const short xmmHMAC_SHA384= 4;
		public const short xmmHMAC_SHA512= 5;
		public const short xmmHMAC_RIPEMD160= 6;

		/// <summary>
		/// X.509 key info codes are distinct powers of two, each its own bit, while the PGP codes
		/// below restart at 0 and overlap them.
		/// </summary>
		public const short xkidX509IssuerSerial= 1;
		public const short xkidX509SKI= 2;
		public const short xkidX509SubjectName= 4;
		public const short xkidX509Certificate= 8;
		public const short xkidX509CRL= 16;

		public const short xkidPGPKeyID= 0;
		public const short xkidPGPKeyPacket= 1;

		public const short xedtElement= 0;
		public const short xedtContent= 1;
		public const short xedtExternal= 2;

		public const short xem3DES= 0;
		public const short xemAES= 1;
		public const short xemCamellia= 2;
		public const short xemDES= 3;
		public const short xemRC4= 4;

		public const short xktRSA15= 0;
		public const short xktRSAOAEP= 1;

		public const short xetKeyTransport= 0;
		public const short xetKeyWrap= 1;

		public const short xwm3DES= 0;
		public const short xwmAES128= 1;
		public const short xwmAES192= 2;
		public const short xwmAES256= 3;

		public const short xscDSIG= 0;
		public const short xscEBICS= 1;

		/// <summary>
		/// Message texts; sUnsupportedHashAlgorithm is the one thrown by the digest mappers below.
		/// </summary>
		public const string sReferenceNoContext= "Reference require context.";
		internal const string sInvalidPublicKey= "Invalid public key.";
		internal const string sTranformChainNoData= "Transform chain returned no data.";
		internal const string sUnsupportedHashAlgorithm= "Hash algorithm not supported.";

		/// <summary>
		/// Drops leading zero bytes, e.g. {0,0,1,2} becomes {1,2}. When nothing is dropped the
		/// input array itself is returned, null included, and an all-zero input yields an empty
		/// array.
		/// </summary>
		public static byte[] ToCryptoBinary(byte[] Buf)
		{
			var Result = default(byte[]);
			var Offset = 0;
			var Len = Buf != null ? Buf.Length : 0;
			while (Offset < Len && Buf[Offset] == 0)
				Offset++;
			if (Offset > 0)
			{
				Len -= Offset;
				SBUtils.__Global.SetLength(ref Result, Len);
				if (Len > 0)
					SBUtils.__Global.Move(Buf, Offset, Result, 0, Len);
			}
			else
				Result = Buf;

			return Result;
		}

		/// <summary>
		/// Fixes the namespace and prefix for XML Encryption elements; the Sig and XAdES variants
		/// below do the same for XML Signature and for a caller-given namespace with an empty
		/// prefix.
		/// </summary>
		public static SBXMLCore.TElXMLDOMElement FindChildElementEnc(SBXMLCore.TElXMLDOMElement Element, string Name)
		{
			SBXMLCore.TElXMLDOMElement Result;

			Result = SBXMLUtils.__Global.FindChildElement(Element, Name, "http://www.w3.org/2001/04/xmlenc#", "xenc");

			return Result;
		}

		public static SBXMLCore.TElXMLDOMElement FindChildElementSig(SBXMLCore.TElXMLDOMElement Element, string Name)
		{
			SBXMLCore.TElXMLDOMElement Result;

			Result = SBXMLUtils.__Global.FindChildElement(Element, Name, "http://www.w3.org/2000/09/xmldsig#", "ds");

			return Result;

		}

		public static SBXMLCore.TElXMLDOMElement FindChildElementXAdES(SBXMLCore.TElXMLDOMElement Element, string Name, string NamespaceURI)
		{
			SBXMLCore.TElXMLDOMElement Result;

			Result = SBXMLUtils.__Global.FindChildElement(Element, Name, NamespaceURI, "");

			return Result;
		}

		/// <summary>
		/// Hashes with no explicit crypto provider by passing a null manager and provider.
		/// </summary>
		public static byte[] CalculateDigest(byte[] Buf, short aMethod)
		{
				return CalculateDigest(Buf, aMethod, null, null);
		}

		/// <summary>
		/// The method code is mapped before the engine exists, so an unsupported code throws with
		/// nothing to free. For null or empty Buf no Update is made, and Finish alone gives the
		/// digest of no data.
		/// </summary>
		public static byte[] CalculateDigest(byte[] Buf, short aMethod, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			var Result = default(byte[]);
			var Len = Buf != null ? Buf.Length : 0;
			var Engine = default(SBHashFunction.TElHashFunction);
			SBUtils.__Global.SetLength(ref Result, 0);
			Engine = new SBHashFunction.TElHashFunction(DigestMethodToHashAlgorithm(aMethod), null, Manager, Prov);
			try
			{
				if (Len > 0)
					Engine.Update(Buf, 0, Len);
				Result = Engine.Finish();
			}
			finally
			{
				// Runs even when Update or Finish throws, so the engine is released on every path
				// once it has been created.
				object Obj = Engine;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}

			return Result;
		}
	
		/// <summary>
		/// Same as above, but the algorithm parameters are first turned into provider parameters;
		/// those are owned here and freed after the engine, whether or not hashing succeeds.
		/// </summary>
		public static byte[] CalculateDigest(byte[] Buf, short aMethod, TElXMLAlgorithmParameters Parameters, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			var Result = default(byte[]);
			var Len = Buf != null ? Buf.Length : 0;
			var Params = default(SBCryptoProv.TElCPParameters);
			var Engine = default(SBHashFunction.TElHashFunction);
			SBUtils.__Global.SetLength(ref Result, 0);
			Params = default(SBCryptoProv.TElCPParameters);
			if (Parameters != null)
				Params = Parameters.GetCryptoProviderParameters();
			Engine = new SBHashFunction.TElHashFunction(DigestMethodToHashAlgorithm(aMethod), Params, Manager, Prov);
			try
			{
				if (Len > 0)
					Engine.Update(Buf, 0, Len);
				Result = Engine.Finish();
			}
			finally
			{
				object Obj = Engine;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Obj = Params;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}

			return Result;
		}

		/// <summary>
		/// Stream and Count go straight to the engine's UpdateStream, so how much is read is
		/// decided by that method.
		/// </summary>
		public static byte[] CalculateDigestStream(System.IO.Stream Stream, long Count, short aMethod, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			var Result = default(byte[]);
			var Engine = default(SBHashFunction.TElHashFunction);
			SBUtils.__Global.SetLength(ref Result, 0);
			Engine = new SBHashFunction.TElHashFunction(DigestMethodToHashAlgorithm(aMethod), null, Manager, Prov);
			try
			{
				Engine.UpdateStream(Stream, Count);
				Result = Engine.Finish();
			}
			finally
			{
				object Obj = Engine;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}

			return Result;
		}

		/// <summary>
		/// Maps a digest code to the algorithm value the hash engine takes; any code outside the
		/// eight xdm constants throws EElXMLSecurityError.
		/// </summary>
		public static int DigestMethodToHashAlgorithm(short DigestMethod)
		{
			int Result = 0;

			switch (DigestMethod)
			{
				case xdmMD5:
				{
					Result = 28930;
					break;
				}

				case xdmSHA1:
				{
					Result = 28929;
					break;
				}

				case xdmSHA224:
				{
					Result = 28935;
					break;
				}

				case xdmSHA256:
				{
					Result = 28932;
					break;
				}

				case xdmSHA384:
				{
					Result = 28933;
					break;
				}

				case xdmSHA512:
				{
					Result = 28934;
					break;
				}

				case xdmRIPEMD160:
				{
					Result = 28937;
					break;
				}

				case xdmGOST:
				{
					Result = 28940;
					break;
				}

				default:
				{
					throw new SBXMLDefs.EElXMLSecurityError(sUnsupportedHashAlgorithm);
				}
			}

			return Result;
		}
	
		/// <summary>
		/// Unknown codes give an empty string rather than an exception. GOST takes DefaultVersion
		/// of xmlDigestMethodGOSTR3411, while the other seven URIs are fixed literals that
		/// URIToDigestMethod maps back.
		/// </summary>
		public static string DigestMethodToURI(short DigestMethod)
		{
			string Result = "";

			switch (DigestMethod)
			{
				case xdmMD5:
				{
					Result = "http://www.w3.org/2001/04/xmldsig-more#md5";
					break;
				}

				case xdmSHA1:
				{
					Result = "http://www.w3.org/2000/09/xmldsig#sha1";
					break;
				}

				case xdmSHA224:
				{
					Result = "http://www.w3.org/2001/04/xmldsig-more#sha224";
					break;
				}

				case xdmSHA256:
				{
					Result = "http://www.w3.org/2001/04/xmlenc#sha256";
					break;
				}

				case xdmSHA384:
				{
					Result = "http://www.w3.org/2001/04/xmldsig-more#sha384";
					break;
				}

				case xdmSHA512:
				{
					Result = "http://www.w3.org/2001/04/xmlenc#sha512";
					break;
				}

				case xdmRIPEMD160:
				{
					Result = "http://www.w3.org/2001/04/xmlenc#ripemd160";
					break;
				}

				case xdmGOST:
				{
					Result = SBXMLDefs.__Global.xmlDigestMethodGOSTR3411.DefaultVersion;
					break;
				}
			}

			return Result;
		}
	
		/// <summary>
		/// Exact, case-sensitive match against the same seven literals, then GOST through IsEqual;
		/// anything else throws EElXMLError, a different type from the one
		/// DigestMethodToHashAlgorithm throws.
		/// </summary>
		public static short URIToDigestMethod(string DigestMethod)
		{
			short Result = 0;

			if (DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#md5")
				Result = xdmMD5;
			else if (DigestMethod == "http://www.w3.org/2000/09/xmldsig#sha1")
				Result = xdmSHA1;
			else if (DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#sha224")
				Result = xdmSHA224;
			else if (DigestMethod == "http://www.w3.org/2001/04/xmlenc#sha256")
				Result = xdmSHA256;
			else if (DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#sha384")
				Result = xdmSHA384;
			else if (DigestMethod == "http://www.w3.org/2001/04/xmlenc#sha512")
				Result = xdmSHA512;
			else if (DigestMethod == "http://www.w3.org/2001/04/xmlenc#ripemd160")
				Result = xdmRIPEMD160;
			else if (SBXMLDefs.__Global.xmlDigestMethodGOSTR3411.IsEqual(DigestMethod))
				Result = xdmGOST;
			else
				throw new SBXMLDefs.EElXMLError(sUnsupportedHashAlgorithm);

			return Result;
		}
	
		/// <summary>
		/// DSS maps to SHA-1 and both GOST signature codes share the GOST digest; unmatched codes,
		/// xsmECDSA among them, throw.
		/// </summary>
		public static short GetDigestMethodFromSignatureMethod(short SignatureMethod)
		{
			short Result = 0;

			switch (SignatureMethod)
			{
				case xsmDSS:
				{
					Result = xdmSHA1;
					break;
				}

				case xsmRSA_MD5:
				{
					Result = xdmMD5;
					break;
				}

				case xsmRSA_SHA1:
				{
					Result = xdmSHA1;
					break;
				}

				case xsmRSA_SHA256:
				{
					Result = xdmSHA256;
					break;
				}

				case xsmRSA_SHA384:
				{
					Result = xdmSHA384;
					break;
				}

				case xsmRSA_SHA512:
				{
					Result = xdmSHA512;
					break;
				}

				case xsmRSA_RIPEMD160:
				{
					Result = xdmRIPEMD160;
					break;
				}

				case xsmGOST1994:
				{
					Result = xdmGOST;
					break;
				}

				case xsmGOST2001:
				{
					Result = xdmGOST;
					break;
				}

				default:
					throw new SBXMLDefs.EElXMLSecurityError(sUnsupportedHashAlgorithm);
			}

			return Result;
		}

		/// <summary>
		/// Builds descriptor=value pairs joined by the map's Separator. Each attribute's order
		/// comes from GetOrder, with -1 meaning none; attributes are emitted by ascending order
		/// value, ties by position, then the -1 ones last. Example: orders [2,-1,0,2] give MinOrder
		/// 0 and MaxOrder 2, so Indexes becomes [2,0,3,1].
		/// </summary>
		public static string FormatRDN(SBRDN.TElRelativeDistinguishedName RDN)
		{
			var Result = "";
			var Indexes = default(int[]);
			var Sorter = default(int[]);
			// MinOrder ignores -1; if every order is -1 it stays at int.MaxValue and the sorting
			// pass below runs zero times.
			var MinOrder = int.MaxValue;
			var MaxOrder = 0;
			var Count = 0;
			var i = 0;
			var j = 0;
			var k = default(int);
			var l = default(int);
			var Descriptor = "";
			var Temp = "";
			SBUtils.__Global.SetLength(ref Indexes, RDN.Count);
			SBUtils.__Global.SetLength(ref Sorter, RDN.Count);

			for (k = 0, l = Indexes != null ? Indexes.Length - 1 : -1; k <= l; k++)
			{
				Sorter[k] = RDNDescriptorMap.GetOrder(RDN.get_OIDs(k));
				if (Sorter[k] >= 0 && Sorter[k] < MinOrder)
					MinOrder = Sorter[k];
				if (Sorter[k] > MaxOrder)
					MaxOrder = Sorter[k];
			}

			for (k = MinOrder, l = MaxOrder; k <= l; k++)
			{
				for (j = 0, i = Sorter != null ? Sorter.Length - 1 : -1; j <= i; j++)
				{
					if (Sorter[j] == k)
					{
						Indexes[Count] = j;
						Count++;
					}
				}
			}

			// Order-less attributes go last, from last to first when ReverseOrder is set,
			// otherwise in their RDN order.
			if (RDNDescriptorMap.ReverseOrder)
			{
				for (k = (Sorter != null ? Sorter.Length : 0) - 1; k >= 0; k--)
				{
					if (Sorter[k] == -1)
					{
						Indexes[Count] = k;
						Count++;
					}
				}
			}
			else
			{
				for (k = 0, l = (Sorter != null ? Sorter.Length : 0) - 1; k <= l; k++)
				{
					if (Sorter[k] == -1)
					{
						Indexes[Count] = k;
						Count++;
					}
				}
			}

			for (k = 0, l = Indexes != null ? Indexes.Length - 1 : -1; k <= l; k++)
			{
				// Unknown OIDs fall back to their dotted text; an attribute with neither form is
				// left out, with no separator added.
				Descriptor = RDNDescriptorMap.FindDescriptor(RDN.get_OIDs(Indexes[k]));
				if (((Descriptor != null ? Descriptor.Length : 0) == 0))
					Descriptor = SBUtils.__Global.OIDToStr(RDN.get_OIDs(Indexes[k]));
				if (((Descriptor != null ? Descriptor.Length : 0) > 0))
				{
					if (((Result != null ? Result.Length : 0) > 0))
						Result += RDNDescriptorMap.Separator;
					var Name = SBRDN.__Global.GetRDNStringValue(RDN, Indexes[k]);
					// SinceFirst and SinceLast count leading and trailing characters at or below a
					// space; these are hex-escaped so they survive the trimming ExtractRDN
					// applies.
					var SinceFirst = 0;
					var SinceLast = 0;
					for (j = 0, i = (Name != null ? Name.Length : 0) - 1; j <= i; j++)
					{
						if (Name[j] > ' ')
							break;
						SinceFirst++;
					}

					for (j = (Name != null ? Name.Length : 0) - 1, i = 0; j >= i; j--)
					{
						if (Name[j] > ' ')
							break;
						SinceLast++;
					}

					Temp = "";
					for (j = 0, i = (Name != null ? Name.Length : 0) - 1; j <= i; j++)
					{
						// Edge blanks and control characters become a backslash plus two uppercase
						// hex digits, while a leading # and the characters , = + < > \ ; and the
						// double quote get a plain backslash; e.g. '  a,b' becomes \20\20a\,b.
						if ((j < SinceFirst) || ((Name != null ? Name.Length : 0) - 1 - j < SinceLast) || (Name[j] < ' '))
							Temp += "\\" + ((ushort)(Name[j])).ToString("X2");
						else if (j == 0 && Name[j] == '#')
							Temp += "\\" + new string(Name[j], 1);
						else if ((Name[j] == ',') || (Name[j] == '=') || (Name[j] == '+') || (Name[j] == '<') || (Name[j] == '>') || (Name[j] == '\\') || (Name[j] == ';') || (Name[j] == '"'))
							Temp += "\\" + new string(Name[j], 1);
						else
							Temp += new string(Name[j], 1);
					}

					Result += Descriptor + "=" + Temp;
				}
			}

			return Result;
		}

		/// <summary>
		/// Parses text in the form FormatRDN writes back into RDN, adding each attribute as UTF-8
		/// text or raw hex bytes. Input is split at commas, but a piece ending in a backslash is
		/// rejoined with the next one, so an escaped comma stays in the value. Pieces lacking '=',
		/// a descriptor or a value are skipped.
		/// </summary>
		public static void ExtractRDN(string Data, SBRDN.TElRelativeDistinguishedName RDN)
		{
			var Item = "";
			var Descriptor = "";
			var i = 0;
			var j = 0;
			var Hi = 0;
			var Lo = 0;
			var Temp = "";
			var currOID = default(byte[]);
			var currBuf = default(byte[]);
			while (((Data != null ? Data.Length : 0) > 0))
			{
				j = Data.IndexOf(',');
				if (j >= 0)
				{
					Item += Data.Substring(0, j);
					Data = Data.Substring(j + 1);
				}
				else
				{
					Item += Data;
					Data = "";
				}

				if (((Item != null ? Item.Length : 0) > 0) && (Item[(Item != null ? Item.Length : 0) - 1] == '\\'))
				{
					Item += ",";
					continue;
				}

				j = Item.IndexOf('=');
				if (j >= 0)
				{
					Descriptor = Item.Substring(0, j).Trim();
					Item = Item.Substring(j + 1).Trim();
					if (((Descriptor != null ? Descriptor.Length : 0) > 0) && ((Item != null ? Item.Length : 0) > 0))
					{
						// A descriptor not in the map is read as an OID after lowercasing and
						// removing any 'oid.' prefix; if that fails the piece is dropped. Item is
						// cleared first because continue skips the reset at the loop end.
						currOID = RDNDescriptorMap.FindOID(Descriptor);
						if (((currOID != null ? currOID.Length : 0) == 0))
						{
							Descriptor = Descriptor.ToLower();
							if (((Descriptor != null ? Descriptor.Length : 0) >= 4) && (Descriptor.Substring(0, 4) == "oid."))
								Descriptor = Descriptor.Remove(0, 4);
							try
							{
								currOID = SBUtils.__Global.StrToOID(Descriptor);
							}
							catch
							{
								Item = "";
								continue;
							}
						}

						// A #-value is hex; an odd digit count gets a leading zero, e.g. #A1B
						// becomes bytes 0A 1B. A non-hex digit throws into the empty catch, and
						// the value is then stored as ordinary text, # included.
						if (Item[0] == '#')
						{
							Temp = Item.Substring(1);
							try
							{
								if ((((Temp != null ? Temp.Length : 0) & 1) > 0))
									Temp = "0" + Temp;
								SBUtils.__Global.SetLength(ref currBuf, (Temp != null ? Temp.Length : 0) >> 1);
								for (j = 0, i = (currBuf != null ? currBuf.Length : 0) - 1; j <= i; j++)
								{
									if (Temp[j * 2] > 255 || Temp[j * 2 + (1)] > 255)
										throw new System.Exception("");
									Hi = SBMath.__Global.HexToDecDigit(Temp[j * 2]);
									Lo = SBMath.__Global.HexToDecDigit(Temp[j * 2 + (1)]);
									if (Hi < 0 || Lo < 0)
										throw new System.Exception("");
									currBuf[j] = (byte)((Hi << 4) + Lo);
								}
								RDN.Add(currOID, currBuf, 12);
								Item = "";
								continue;
							}
							catch
							{
							}
						}

						// A quoted value cut by the comma split is rejoined: the comma goes back
						// and Data is read up to and including the next double quote, or to its
						// end. The surrounding quotes are then stripped.
						if (Item[0] == '"')
						{
							if (Item[(Item != null ? Item.Length : 0) - 1] != '"')
							{
								Item = Item + (",");
								while (((Data != null ? Data.Length : 0) > 0))
								{
									j = Data.IndexOf('"');
									if (j >= 0)
									{
										Item += Data.Substring(0, j + 1);
										Data = Data.Substring(j + 1);
									}
									else
									{
										Item += Data;
										Data = "";
									}

									if (Item[(Item != null ? Item.Length : 0) - 1] != '\\')
										break;
								}
							}

							j = 1;
							if (Item[(Item != null ? Item.Length : 0) - 1] == '"')
								j++;
							Item = Item.Substring(1, (Item != null ? Item.Length : 0) - j);
						}

						Temp = "";
						try
						{
							// Backslash plus two hex digits gives the single char with that code,
							// e.g. \2C gives a comma; backslash plus any other char keeps that
							// char, and a final lone backslash is kept. If anything throws, the
							// raw value is used.
							for (j = 0; j <= (Item != null ? Item.Length : 0) - 1; j++)
							{
								if (Item[j] == '\\')
								{
									Hi = -1;
									Lo = -1;
									if ((j + 1 <= (Item != null ? Item.Length : 0) - 1) && Item[j + 1] < 256)
										Hi = SBMath.__Global.HexToDecDigit(Item[j + 1]);
									if ((j + 2 <= (Item != null ? Item.Length : 0) - 1) && Item[j + 2] < 256)
										Lo = SBMath.__Global.HexToDecDigit(Item[j + 2]);
									if (Hi < 0 || Lo < 0)
									{
										if (j + 1 <= (Item != null ? Item.Length : 0) - 1)
										{
											Temp += new string(Item[j + 1], 1);
											j++;
										}
										else
											Temp += new string(Item[j], 1);
									}
									else
									{
										Temp += new string((char)((Hi << 4) + Lo), 1);
										j += 2;
									}
								}
								else
									Temp += new string(Item[j], 1);
							}

							Item = Temp;
						}
						catch
						{
							;
						}

						RDN.Add(currOID, SBUtils.__Global.StrToUTF8(Item), 12);
					}
				}

				Item = "";
			}
			// FormatRDN writes the attributes of no known order last-first; they go back in RDN order.
			if (RDNDescriptorMap.ReverseOrder)
			{
				// Entries with a known order keep their slots; each -1 slot takes the next -1
				// entry scanning down from the end. Example: orders [0,-1,1,-1,-1] on A B C D E
				// give A E C D B.
				var Src = new SBRDN.TElRelativeDistinguishedName();
				Src.Assign(RDN);
				RDN.Clear();
				j = Src.Count;
				for (i = 0; i < Src.Count; i++)
				{
					var k = i;
					if (RDNDescriptorMap.GetOrder(Src.get_OIDs(i)) == -1)
					{
						do j--; while (RDNDescriptorMap.GetOrder(Src.get_OIDs(j)) != -1);
						k = j;
					}
					RDN.Add(Src.get_OIDs(k), Src.get_Values(k), Src.get_Tags(k));
				}
			}
		}
		/// <summary>
		/// Trims and lowercases, then drops a 'urn:' prefix and then an 'oid:' or 'oid.' prefix, so
		/// 'URN:OID:1.2.3' is parsed as '1.2.3'. StrToOID decides what else is accepted.
		/// </summary>
		internal static byte[] URNStrToOID(string Str)
		{
			string OIDStr = Str.Trim().ToLower();

			if (((OIDStr != null ? OIDStr.Length : 0) >= 4) && (OIDStr.Substring(0, 4) == "urn:"))
				OIDStr = OIDStr.Remove(0, 4);
			if (((OIDStr != null ? OIDStr.Length : 0) >= 4) && ((OIDStr.Substring(0, 4)) == ("oid:") || (OIDStr.Substring(0, 4) == "oid.")))
				OIDStr = OIDStr.Remove(0, 4);

			return SBUtils.__Global.StrToOID(OIDStr);
		}
		/// <summary>
		/// Shared by every caller of FormatRDN and ExtractRDN; it supplies descriptor names, OIDs,
		/// order values, the separator and ReverseOrder, so edits to it change both output and
		/// parsing.
		/// </summary>
		public static TElXMLDescriptorMap RDNDescriptorMap = new TElXMLDescriptorMap();
	}
}
