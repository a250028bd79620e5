/*
 * Verifies XML digital signatures. Load takes a DOM element, finds the signature element in or
 * below it, and parses it. It also canonicalizes SignedInfo into bytes, maps the SignatureMethod
 * URI to a MAC or public-key method code, and sorts the references into SignatureType flags.
 * ValidateSignature checks those SignedInfo bytes against the signature value using an HMAC key or
 * public key material, and ValidateReference recomputes reference digests and compares them with
 * the stored ones. RemoveSignature uses the source node and flags kept by Load, so Load must run
 * before all of these; a second class reads and writes the SignatureMethod element.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SBXMLSig
{
	[ToolboxItem(true)]
	[ComVisible(true)]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLVerifier : SBXMLSig.TElXMLSigProcessor	/* TElXMLSigProcessor */
	{
		/// <summary>
		/// Guards Dispose so that Clear and the disposed flag are handled once, even if Dispose is
		/// called repeatedly.
		/// </summary>
		private bool FDisposed = false;

		/// <summary>
		/// When set before Load, it receives the qualifying properties, SignedInfo, SignatureValue,
		/// KeyInfo, references and objects of the loaded signature.
		/// </summary>
		protected SBXMLAdESIntf.TElXAdESVerifier FXAdESProcessor;

		/// <summary>
		/// Caller-supplied key used only when the loaded method is an HMAC one; without it
		/// ValidateSignature returns false and raises KeyDataNeeded.
		/// </summary>
		protected SBXMLSec.TElXMLKeyInfoHMACData FHMACKey;

		/// <summary>
		/// Element that Load settled on; RemoveSignature detaches it and then sets it to null, so a
		/// second removal throws.
		/// </summary>
		protected SBXMLCore.TElXMLDOMNode FSourceNode;

		/// <summary>
		/// Bit flags built by Load from the same-document references: 2 or 4 per reference kind, or
		/// exactly 1 when no reference has an empty or '#' URI.
		/// </summary>
		protected short FSignatureType;

		/// <summary>
		/// Reset at the start of each ValidateSignature call and set only when the needed HMAC key
		/// or matching key material is absent.
		/// </summary>
		protected bool FKeyDataNeeded;

		/// <summary>
		/// Drops everything Load produced so that a new Load starts fresh. It frees the owned
		/// parameter and signature objects, passing them through object temporaries because
		/// FreeAndNil takes an object by ref.
		/// </summary>
		protected void Clear()
		{
			FReferences = null;
			FKeyName = "";
			SBUtils.__Global.SetLength(ref FSignedInfo, 0);
			FSourceNode = null;
			{
				object tmpSBTemp001_ = FSignatureMethodParameters;
				SBUtils.__Global.FreeAndNil(ref tmpSBTemp001_);
				FSignatureMethodParameters = tmpSBTemp001_ as SBXMLSec.TElXMLAlgorithmParameters;
			}
			{
				object tmpSBTemp002_ = FSignature;
				SBUtils.__Global.FreeAndNil(ref tmpSBTemp002_);
				FSignature = tmpSBTemp002_ as SBXMLSig.TElXMLSignature;
			}
		}

		/// <summary>
		/// Digests Buf, then verifies the digest with the DSA key. A signature exactly twice the
		/// byte length of q is treated as raw r followed by s and re-encoded first; any other
		/// length is passed through unchanged. For example, QBits 160 gives qLen 20, so a 40-byte
		/// signature is split into two 20-byte halves.
		/// </summary>
		protected SBPublicKeyCrypto.TSBPublicKeyVerificationResult VerifyDSA(byte[] Buf, byte[] Sig, SBPublicKeyCrypto.TElDSAKeyMaterial KeyMaterial)
		{
			SBPublicKeyCrypto.TSBPublicKeyVerificationResult result = new SBPublicKeyCrypto.TSBPublicKeyVerificationResult();
			byte[] dig = SBXMLSec.__Global.CalculateDigest(Buf, 1, FCryptoProviderManager, null);
			SBPublicKeyCrypto.TElDSAPublicKeyCrypto dsa = new SBPublicKeyCrypto.TElDSAPublicKeyCrypto(5, FCryptoProviderManager, null);
			try
			{
				dsa.KeyMaterial = KeyMaterial;
				dsa.InputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				dsa.OutputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				dsa.InputIsHash = true;
				dsa.HashAlgorithm = 28929;
				// Rounds the bit count of q up to whole bytes, e.g. 160 bits gives (160+7)>>3 = 20
				// bytes.
				int qLen = (KeyMaterial.QBits + 7) >> 3;
				int i = (int)qLen << 1;
				if (i == ((Sig != null) ? Sig.Length : 0))
				{
					// Preset so that a failed encoding leaves the result as an invalid signature
					// rather than the default value.
					result = SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrInvalidSignature;
					int encodedLen = 0;
					byte[] sigR = null;
					byte[] sigS = null;
					byte[] encoded = null;
					SBUtils.__Global.SetLength(ref sigR, qLen);
					SBUtils.__Global.Move(Sig, 0, sigR, 0, qLen);
					SBUtils.__Global.SetLength(ref sigS, qLen);
					SBUtils.__Global.Move(Sig, qLen, sigS, 0, qLen);
					// The first call only reports the needed length into encodedLen, the buffer is
					// sized to it, and the second call fills the buffer; skipping the sizing step
					// would leave no room for the encoded pair.
					SBUtils.__Global.EncodeDSASignature(sigR, sigS, ref encoded, ref encodedLen);
					SBUtils.__Global.SetLength(ref encoded, encodedLen);
					if (SBUtils.__Global.EncodeDSASignature(sigR, sigS, ref encoded, ref encodedLen))
					{
						result = dsa.VerifyDetached(dig, 0, (dig != null) ? dig.Length : 0, encoded, 0, encodedLen);
					}
				}
				else
				{
					result = dsa.VerifyDetached(dig, 0, (dig != null) ? dig.Length : 0, Sig, 0, (Sig != null) ? Sig.Length : 0);
				}
			}
			finally
			{
				{
					object tmpSBTemp001_ = dsa;
					// The crypto object is created here and freed on every path, including when
					// verification throws.
					SBUtils.__Global.FreeAndNil(ref tmpSBTemp001_);
					dsa = tmpSBTemp001_ as SBPublicKeyCrypto.TElDSAPublicKeyCrypto;
				}
			}
			return result;
		}

		/// <summary>
		/// Digests Buf using the algorithm parameters taken from SignatureMethod, then verifies
		/// with the GOST class that matches the method code: 8 selects the 94 variant and any other
		/// code selects the 2001 variant. ValidateSignature calls this only for codes 8 and 9,
		/// after checking that the key material has the matching type.
		/// </summary>
		protected SBPublicKeyCrypto.TSBPublicKeyVerificationResult VerifyGOST(byte[] Buf, byte[] Sig, SBPublicKeyCrypto.TElPublicKeyMaterial KeyMaterial, short AMethod, SBXMLSec.TElXMLAlgorithmParameters Parameters)
		{
			SBPublicKeyCrypto.TSBPublicKeyVerificationResult result = new SBPublicKeyCrypto.TSBPublicKeyVerificationResult();
			byte[] dig = SBXMLSec.__Global.CalculateDigest(Buf, 8, Parameters, FCryptoProviderManager, null);
			SBPublicKeyCrypto.TElPublicKeyCrypto gost = null;
			if (AMethod == 8)
			{
				gost = new SBPublicKeyCrypto.TElGOST94PublicKeyCrypto(FCryptoProviderManager, null);
			}
			else
			{
				gost = new SBPublicKeyCrypto.TElGOST2001PublicKeyCrypto(FCryptoProviderManager, null);
			}
			try
			{
				gost.KeyMaterial = KeyMaterial;
				gost.InputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				gost.OutputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				gost.InputIsHash = true;
				gost.HashAlgorithm = 28940;
				result = gost.VerifyDetached(dig, 0, (dig != null) ? dig.Length : 0, Sig, 0, (Sig != null) ? Sig.Length : 0);
			}
			finally
			{
				{
					object tmpSBTemp002_ = gost;
					SBUtils.__Global.FreeAndNil(ref tmpSBTemp002_);
					gost = tmpSBTemp002_ as SBPublicKeyCrypto.TElPublicKeyCrypto;
				}
			}
			return result;
		}

		/// <summary>
		/// Turns the method code set by Load into a hash code for the digest and an RSA algorithm
		/// code, then checks a PKCS#1 signature over that digest. Code 2 (rsa-sha1 in Load) has no
		/// case of its own, so it falls to the default pair 1 and 3, the same as case 0.
		/// </summary>
		protected SBPublicKeyCrypto.TSBPublicKeyVerificationResult VerifyRSA(byte[] Buf, byte[] Sig, SBPublicKeyCrypto.TElRSAKeyMaterial KeyMaterial, short AMethod)
		{
			SBPublicKeyCrypto.TSBPublicKeyVerificationResult result = new SBPublicKeyCrypto.TSBPublicKeyVerificationResult();
			short hashAlg = 0;
			switch (AMethod)
			{
				case 0:
					hashAlg = 1;
					break;
				case 1:
					hashAlg = 0;
					break;
				case 3:
					hashAlg = 3;
					break;
				case 4:
					hashAlg = 4;
					break;
				case 5:
					hashAlg = 5;
					break;
				case 6:
					hashAlg = 6;
					break;
				default:
					hashAlg = 1;
					break;
			}
			byte[] dig = SBXMLSec.__Global.CalculateDigest(Buf, hashAlg, FCryptoProviderManager, null);
			int rsaAlg = 0;
			switch (AMethod)
			{
				case 0:
					rsaAlg = 3;
					break;
				case 1:
					rsaAlg = 2;
					break;
				case 3:
					rsaAlg = 8;
					break;
				case 4:
					rsaAlg = 9;
					break;
				case 5:
					rsaAlg = 10;
					break;
				case 6:
					rsaAlg = 13;
					break;
				default:
					rsaAlg = 3;
					break;
			}
			SBPublicKeyCrypto.TElRSAPublicKeyCrypto rsa = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(rsaAlg, FCryptoProviderManager, null);
			try
			{
				rsa.KeyMaterial = KeyMaterial;
				rsa.InputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				rsa.OutputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
				rsa.InputIsHash = true;
				// The digest is passed with InputIsHash, so the algorithm prefix setting decides
				// whether the hash identifier is expected in the padded block.
				rsa.UseAlgorithmPrefix = true;
				rsa.CryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPKCS1;
				result = rsa.VerifyDetached(dig, 0, (dig != null) ? dig.Length : 0, Sig, 0, (Sig != null) ? Sig.Length : 0);
			}
			finally
			{
				{
					object tmpSBTemp003_ = rsa;
					SBUtils.__Global.FreeAndNil(ref tmpSBTemp003_);
					rsa = tmpSBTemp003_ as SBPublicKeyCrypto.TElRSAPublicKeyCrypto;
				}
			}
			return result;
		}


		/// <summary>
		/// Clear runs only for explicit disposal, but base.Dispose runs in the finally block even
		/// if Clear throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			TElXMLVerifier t = this;
			if (!t.FDisposed)
			{
				try
				{
					if (Disposing)
					{
						t.Clear();
					}
					t.FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElXMLVerifier(System.ComponentModel.Component AOwner) : base(AOwner)
		{
		}

		/// <summary>
		/// Parses a signature so it can be validated or removed; any earlier loaded state is
		/// cleared first. An element that is not itself a signature is searched for a descendant
		/// signature, then for an AuthSignature element in a second namespace, and otherwise
		/// rejected.
		/// </summary>
		public void Load(SBXMLCore.TElXMLDOMElement Element)
		{
			TElXMLVerifier s = this;
			s.Clear();
			if (Element == null)
			{
				throw new SBXMLDefs.EElXMLSecurityError("No XML element available.");
			}
			// Accepts the element as it stands when its local name is Signature and it is in the
			// dsig namespace or, failing that, carries the ds prefix.
			if ((Element.LocalName != "Signature") || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") && (Element.Prefix != "ds")))
			{
				SBXMLCore.TElXMLDOMElement el = SBXMLUtils.__Global.FindElementByName(Element, "Signature", "http://www.w3.org/2000/09/xmldsig#");
				if (el != null)
				{
					Element = el;
				}
				else
				{
					// An element that is already an AuthSignature in that namespace passes through
					// without a search.
					if ((Element.LocalName != "AuthSignature") || (Element.NamespaceURI != "http://www.ebics.org/H003"))
					{
						el = SBXMLUtils.__Global.FindElementByName(Element, "AuthSignature", "http://www.ebics.org/H003");
						if (el != null)
						{
							Element = el;
						}
						else
						{
							throw new SBXMLDefs.EElXMLSecurityError("Invalid XML element.");
						}
					}
				}
			}
			s.Signature.LoadFromXML(Element);
			s.FCanonicalizationMethod = SBXMLUtils.__Global.URIToCanonicalizationMethod(s.Signature.SignedInfo.CanonicalizationMethod);
			s.FSignatureCompliance = s.Signature.SignatureCompliance;
			SBXMLCore.TElXMLDOMElement sienode = SBXMLSec.__Global.FindChildElementSig(Element, "SignedInfo");
			string tmpStr = "";
			if (sienode != null)
			{
				// The canonical UTF-8 bytes of SignedInfo are exactly what ValidateSignature MACs
				// or verifies, so the method must match the CanonicalizationMethod of the
				// signature. If there is no SignedInfo child, FSignedInfo stays empty and
				// validation later returns false.
				tmpStr = sienode.GetOuterXMLCanonical(s.FCanonicalizationMethod);
				s.FSignedInfo = SBUtils.__Global.StrToUTF8(tmpStr);
			}
			// HMAC URIs set method type 1 and a MAC code from 0 to 6; public-key URIs set type 0
			// and a signature code (0 DSA, 1 to 6 RSA, 8 and 9 GOST). Any other URI throws.
			string tmpStr1 = s.Signature.SignedInfo.SignatureMethod.Algorithm;
			if (tmpStr1 == "http://www.w3.org/2001/04/xmldsig-more#hmac-md5")
			{
				s.FSignatureMethodType = 1;
				s.FMACMethod = 0;
			}
			else
			{
				if (tmpStr1 == "http://www.w3.org/2000/09/xmldsig#hmac-sha1")
				{
					s.FSignatureMethodType = 1;
					s.FMACMethod = 1;
				}
				else
				{
					if (tmpStr1 == "http://www.w3.org/2001/04/xmldsig-more#hmac-sha224")
					{
						s.FSignatureMethodType = 1;
						s.FMACMethod = 2;
					}
					else
					{
						if (tmpStr1 == "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256")
						{
							s.FSignatureMethodType = 1;
							s.FMACMethod = 3;
						}
						else
						{
							if (tmpStr1 == "http://www.w3.org/2001/04/xmldsig-more#hmac-sha384")
							{
								s.FSignatureMethodType = 1;
								s.FMACMethod = 4;
							}
							else
							{
								if (tmpStr1 == "http://www.w3.org/2001/04/xmldsig-more#hmac-sha512")
								{
									s.FSignatureMethodType = 1;
									s.FMACMethod = 5;
								}
								else
								{
									if (tmpStr1 == "http://www.w3.org/2001/04/xmldsig-more#hmac-ripemd160")
									{
										s.FSignatureMethodType = 1;
										s.FMACMethod = 6;
									}
									else
									{
										if (tmpStr1 == "http://www.w3.org/2000/09/xmldsig#dsa-sha1")
										{
											s.FSignatureMethodType = 0;
											s.FSignatureMethod = 0;
										}
										else
										{
											if (tmpStr1 == "http://www.w3.org/2000/09/xmldsig#rsa-sha1")
											{
												s.FSignatureMethodType = 0;
												s.FSignatureMethod = 2;
											}
											else
											{
												if (tmpStr1 == "http://www.w3.org/2001/04/xmldsig-more#rsa-md5")
												{
													s.FSignatureMethodType = 0;
													s.FSignatureMethod = 1;
												}
												else
												{
													if (tmpStr1 == "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256")
													{
														s.FSignatureMethodType = 0;
														s.FSignatureMethod = 3;
													}
													else
													{
														if (tmpStr1 == "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384")
														{
															s.FSignatureMethodType = 0;
															s.FSignatureMethod = 4;
														}
														else
														{
															if (tmpStr1 == "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512")
															{
																s.FSignatureMethodType = 0;
																s.FSignatureMethod = 5;
															}
															else
															{
																if (tmpStr1 == "http://www.w3.org/2001/04/xmldsig-more#rsa-ripemd160" || tmpStr1 == "http://www.w3.org/2001/04/xmldsig-more/rsa-ripemd160")
																{
																	s.FSignatureMethodType = 0;
																	s.FSignatureMethod = 6;
																}
																else
																{
																	if (SBXMLDefs.__Global.xmlSignatureAlgorithmGOSTR341094_GOSTR3411.IsEqual(tmpStr1))
																	{
																		s.FSignatureMethodType = 0;
																		s.FSignatureMethod = 8;
																	}
																	else
																	{
																		if (SBXMLDefs.__Global.xmlSignatureAlgorithmGOSTR34102001_GOSTR3411.IsEqual(tmpStr1))
																		{
																			s.FSignatureMethodType = 0;
																			s.FSignatureMethod = 9;
																		}
																		else
																		{
																			throw new SBXMLDefs.EElXMLSecurityError("Unsupported signature algorithm.");
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			if (s.Signature.SignedInfo.SignatureMethod.Parameters != null)
			{
				// Cloned so that Clear can free this copy independently of the Signature object's
				// own parameters.
				s.FSignatureMethodParameters = s.Signature.SignedInfo.SignatureMethod.Parameters.Clone();
			}
			s.FKeyName = s.Signature.KeyInfo.KeyName;
			s.FReferences = s.Signature.SignedInfo.References;
			if (s.FXAdESProcessor != null)
			{
				s.FXAdESProcessor.Load(s.Signature.FQualifyingProperties, s.Signature.FQualifyingPropertiesReferences, s.Signature.SignedInfo.XMLElement, s.Signature.SignatureValue.XMLElement, s.Signature.KeyInfo, s.FReferences, s.Signature.Objects);
			}
			s.FSignatureType = 0;
			// Set for each reference whose URI is empty or starts with '#', that is, for each
			// same-document reference.
			bool hasReferencesWithURI = false;
			{
				int refIndex = 0;
				int refStop = s.FReferences.Count - 1;
				if (refIndex <= refStop)
				{
					refStop++;
					do
					{
						SBXMLSec.TElXMLReference cur = s.FReferences[refIndex];
						if (((cur.URI != null) ? cur.URI.Length : 0) == 0 || (cur.URI[0] == '#'))
						{
							hasReferencesWithURI = true;
							try
							{
								tmpStr = SBXMLUtils.__Global.ExtractIdFromLocalURI(cur.URI);
								// For a non-empty id whose reference type is not an Object,
								// Manifest, signature-properties or signed-properties type, the
								// target is looked up under the signature element and cached in
								// URINode. All other same-document references only contribute a
								// flag.
								if ((tmpStr != "") && (cur.RefType != "http://www.w3.org/2000/09/xmldsig#Object") && (cur.RefType != "http://www.w3.org/2000/09/xmldsig#Manifest") && (cur.RefType != "http://www.w3.org/2000/09/xmldsig#SignatureProperties") && (cur.RefType != "http://www.w3.org/2000/02/xmldsig#SignatureProperty") && (cur.RefType != "http://uri.etsi.org/01903/v1.1.1#SignedProperties") && (cur.RefType != "http://uri.etsi.org/01903/v1.2.2#SignedProperties") && (cur.RefType != "http://uri.etsi.org/01903#SignedProperties"))
								{
									cur.URINode = SBXMLUtils.__Global.FindElementById(Element, tmpStr);
								}
								else
								{
									// Bit 2 is set when the id resolves inside the signature
									// element and bit 4 when it does not; an empty id also takes
									// this branch.
									if (SBXMLUtils.__Global.FindElementById(Element, tmpStr) != null)
									{
										s.FSignatureType |= 2;
									}
									else
									{
										s.FSignatureType |= 4;
									}
								}
							}
							catch
							{
							}
						}
						refIndex++;
					}
					while (refIndex != refStop);
				}
			}
			if (!hasReferencesWithURI)
			{
				// Overwrites any flags with 1; this is reached only when no same-document
				// reference exists, so no other bit was set.
				s.FSignatureType = 1;
			}
			s.FSourceNode = Element;
		}
		
		/// <summary>
		/// Returns true only when the signature value matches the SignedInfo bytes from Load. It
		/// returns false without throwing when nothing is loaded, when SignedInfo or the value is
		/// empty, when the HMAC length rules fail, or when no suitable key is present. In the last
		/// case KeyDataNeeded tells the caller to supply a key and call again.
		/// </summary>
		public bool ValidateSignature()
		{
			TElXMLVerifier t = this;
			bool result = false;
			t.FKeyDataNeeded = false;
			if (!SBUtils.TElSet.op_In((object)SBUtils.TSBLicenseType.ltXML, SBUtils.__Global.GetLicense()))
			{
                throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. " + 
				  "Please check if you have a license for the components that you are trying to use.");
			}
			// When the version is nonzero or the user name differs from the company name, the call
			// pauses for 1.5 seconds before it goes on.
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != (SBUtils.__Global.GetCompanyName())))
			{
				System.Threading.Thread.Sleep(1500);
			}
			if ((t.FSignature == null) || (((t.FSignedInfo != null) ? t.FSignedInfo.Length : 0) == 0) || (((t.Signature.SignatureValue.Value != null) ? t.Signature.SignatureValue.Value.Length : 0) == 0))
			{
				return result;
			}
			if (t.FSignatureMethodType == 1)
			{
				if (t.FHMACKey == null)
				{
					FKeyDataNeeded = true;
					return result;
				}
				byte[] calc = t.CalculateHMAC(t.FSignedInfo, t.FHMACKey.Key, t.FMACMethod);
				// A positive HMACOutputLength means a truncated MAC; zero or less means the whole
				// MAC is compared.
				int outputBits = t.Signature.SignedInfo.SignatureMethod.HMACOutputLength;
				if (outputBits > 0)
				{
					int calcLen = (calc != null) ? calc.Length : 0;
					int sigLen = (t.Signature.SignatureValue.FValue != null) ? t.Signature.SignatureValue.FValue.Length : 0;
					// HMACOutputLength must be at least 80 bits and at least half of the full MAC length
					if ((outputBits < 80) || (outputBits < calcLen * 4) || (outputBits > calcLen * 8) || (sigLen < outputBits / 8))
					{
						return result;
					}
					result = SBUtils.__Global.CompareMem(t.Signature.SignatureValue.FValue, 0, calc, 0, outputBits / 8);
				}
				else
				{
					result = SBUtils.__Global.CompareMem(t.Signature.SignatureValue.FValue, calc);
				}
			}
			else
			{
				// Refreshes the key material before the type checks below, which compare the
				// method code with the class of FKeyMaterial.
				t.UpdateKeyMaterial(false);
				if (t.FSignatureMethod == 0)
				{
					if ((t.FKeyMaterial == null) || (!(t.FKeyMaterial is SBPublicKeyCrypto.TElDSAKeyMaterial)))
					{
						FKeyDataNeeded = true;
						return result;
					}
					result = t.VerifyDSA(t.FSignedInfo, t.Signature.SignatureValue.FValue, t.FKeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial) == SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess;
				}
				else
				{
					if ((t.FSignatureMethod == 8) || (t.FSignatureMethod == 9))
					{
						if ((t.FKeyMaterial == null) || ((t.FSignatureMethod == 8) && (!(t.FKeyMaterial is SBPublicKeyCrypto.TElGOST94KeyMaterial))) || ((t.FSignatureMethod == 9) && (!(t.FKeyMaterial is SBPublicKeyCrypto.TElGOST2001KeyMaterial))))
						{
							FKeyDataNeeded = true;
							return result;
						}
						result = t.VerifyGOST(t.FSignedInfo, t.Signature.SignatureValue.FValue, t.FKeyMaterial, t.FSignatureMethod, t.FSignatureMethodParameters) == SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess;
					}
					else
					{
						if ((t.FKeyMaterial == null) || (!(t.FKeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial)))
						{
							FKeyDataNeeded = true;
							return result;
						}
						result = t.VerifyRSA(t.FSignedInfo, t.Signature.SignatureValue.FValue, t.FKeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial, t.FSignatureMethod) == SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// With a reference, it resolves an unresolved URI, recomputes the digest and compares it
		/// with the stored one. With null, it validates every entry of References and stops at the
		/// first failure; an empty list yields true.
		/// </summary>
		public bool ValidateReference(SBXMLSec.TElXMLReference Reference)
		{
			TElXMLVerifier t = this;
			bool result = false;
			string id = "";
			int i = 0;
			if (!SBUtils.TElSet.op_In((object)SBUtils.TSBLicenseType.ltXML, SBUtils.__Global.GetLicense()))
			{
                throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. " + 
				  "Please check if you have a license for the components that you are trying to use.");
			}
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != (SBUtils.__Global.GetCompanyName())))
			{
				System.Threading.Thread.Sleep(1500);
			}
			if (Reference != null)
			{
				if (!Reference.IsURIResolved())
				{
					try
					{
						// An empty but present URI names the whole document, so its root element
						// becomes the target.
						if ((((Reference.URI != null) ? Reference.URI.Length : 0) == 0) && Reference.HasURI)
						{
							Reference.URINode = t.Signature.XMLElement.OwnerDocument.DocumentElement;
						}
						else
						{
							id = SBXMLUtils.__Global.ExtractIdFromLocalURI(Reference.URI);
							if (((id != null) ? id.Length : 0) > 0)
							{
								// An id is looked for under the signature element first and then
								// in the whole document.
								Reference.URINode = SBXMLUtils.__Global.FindElementById(t.Signature.XMLElement, id);
								if (Reference.URINode == null)
								{
									Reference.URINode = SBXMLUtils.__Global.FindElementById(t.Signature.XMLElement.OwnerDocument.DocumentElement, id);
								}
							}
						}
					}
					catch
					{
					}
				}
				// The stored digest is kept so the comparison has the original, and it is written
				// back afterwards, leaving the reference unchanged whatever the outcome.
				byte[] olddigest = Reference.DigestValue;
				try
				{
					Reference.UpdateDigestValue(t.FCryptoProviderManager, null);
					result = SBUtils.__Global.CompareMem(olddigest, Reference.DigestValue);
					if (!result)
					{
						// If the default recomputation differs, two more variants (arguments 1 and
						// 2) are tried in turn, and any match counts as success.
						Reference.UpdateDigestValue(1, t.FCryptoProviderManager, null);
						result = SBUtils.__Global.CompareMem(olddigest, Reference.DigestValue);
						if (!result)
						{
							Reference.UpdateDigestValue(2, t.FCryptoProviderManager, null);
							result = SBUtils.__Global.CompareMem(olddigest, Reference.DigestValue);
						}
					}
				}
				catch
				{
				}
				Reference.DigestValue = olddigest;
			}
			else
			{
				result = true;
				i = t.References.Count - 1;
				int refIndex = 0;
				int refStop = i;
				if (refIndex <= refStop)
				{
					refStop++;
					do
					{
						// A null entry is skipped and keeps the previous result, so the loop goes
						// on.
						if (t.References[refIndex] != null)
						{
							result = t.ValidateReference(t.References[refIndex]);
						}
						if (!result)
						{
							break;
						}
						refIndex++;
					}
					while (refIndex != refStop);
				}
			}
			return result;
		}

		/// <summary>
		/// Equivalent to ValidateReference(null): it checks all loaded references and stops at the
		/// first mismatch.
		/// </summary>
		public bool ValidateReferences()
		{
			TElXMLVerifier t = this;
			return t.ValidateReference(null);
		}

		/// <summary>
		/// Takes the loaded signature out of its parent node. When bit 2 of the signature type is
		/// set, the content held in its Object elements is first copied into the parent just before
		/// the signature, so that content stays in the document. Throws if Load was not run or the
		/// signature was already removed.
		/// </summary>
		public void RemoveSignature()
		{
			SBXMLCore.TElXMLDOMNode par = null;
			TElXMLVerifier t = this;
			if (t.FSourceNode == null)
			{
				throw new SBXMLDefs.EElXMLSecurityError("Signature not loaded or already removed.");
			}
			if ((t.FSignatureType & 2) == 0)
			{
				par = t.FSourceNode.ParentNode;
				par.RemoveChild(t.FSourceNode);
			}
			else
			{
				par = t.FSourceNode.ParentNode;
				int objIndex = 0;
				int objStop = t.Signature.Objects.Count - 1;
				if (objIndex <= objStop)
				{
					objStop++;
					do
					{
						TElXMLObject Obj = t.Signature.Objects[objIndex];
						int dataIndex = 0;
						int dataStop = Obj.DataList.Count - 1;
						if (dataIndex <= dataStop)
						{
							dataStop++;
							do
							{
								if (Obj.DataList[dataIndex] is SBXMLCore.TElXMLDOMNode)
								{
									SBXMLCore.TElXMLDOMNode node = Obj.DataList[dataIndex] as SBXMLCore.TElXMLDOMNode;
									// Node type 1 is an element node, so only elements named
									// QualifyingProperties or QualifyingPropertiesReferences are
									// left out. Text and other node types are always copied.
									if ((node.NodeType != 1) || ((node.LocalName != "QualifyingProperties") && (node.LocalName != "QualifyingPropertiesReferences")))
									{
										// Deep clones are inserted so the copies survive when the
										// original signature subtree is removed just after.
										par.InsertBefore(node.CloneNode(true), t.FSourceNode);
									}
								}
								dataIndex++;
							}
							while (dataIndex != dataStop);
						}
						objIndex++;
					}
					while (objIndex != objStop);
				}
				par.RemoveChild(t.FSourceNode);
			}
			t.FSourceNode = null;
		}

		/// <summary>
		/// Set this before ValidateSignature when the loaded method is an HMAC one.
		/// </summary>
		public SBXMLSec.TElXMLKeyInfoHMACData HMACKey
		{
			get	
			{ 
				return FHMACKey;
			}
			set	
			{ 
				FHMACKey = (SBXMLSec.TElXMLKeyInfoHMACData)value;
			}
		}

		public SBXMLSec.TElXMLReferenceList References
		{
			get	
			{ 
				return FReferences;
			}
		}

		public short CanonicalizationMethod
		{
			get	
			{ 
				return FCanonicalizationMethod;
			}
		}

		/// <summary>
		/// Bit flags from Load; RemoveSignature tests bit 2 to decide whether Object content is
		/// unwrapped.
		/// </summary>
		public short SignatureType
		{
			get	
			{ 
				return FSignatureType;
			}
		}

		public short SignatureCompliance
		{
			get	
			{ 
				return FSignatureCompliance;
			}
		}

		public short SignatureMethodType
		{
			get	
			{ 
				return FSignatureMethodType;
			}
		}

		public short MACMethod
		{
			get	
			{ 
				return FMACMethod;
			}
		}

		public short SignatureMethod
		{
			get	
			{ 
				return FSignatureMethod;
			}
		}

		/// <summary>
		/// Read after ValidateSignature returns false to tell a missing or wrong-type key from a
		/// failed check.
		/// </summary>
		public bool KeyDataNeeded
		{
			get	
			{ 
				return FKeyDataNeeded;
			}
		}

		public string KeyName
		{
			get	
			{ 
				return FKeyName;
			}
		}

		public SBX509.TElX509Certificate SignerCertificate
		{
			get	
			{ 
				return FSignerCertificate;
			}
		}

		public SBXMLSec.TElXMLKeyInfoData SignerKeyData
		{
			get	
			{ 
				return FSignerKeyData;
			}
		}

		/// <summary>
		/// Must be assigned before Load for the XAdES data to be loaded with the signature.
		/// </summary>
		public SBXMLAdESIntf.TElXAdESVerifier XAdESProcessor
		{
			get	
			{ 
				return FXAdESProcessor;
			}
			set	
			{ 
				FXAdESProcessor = (SBXMLAdESIntf.TElXAdESVerifier)value;
			}
		}
	}
}

namespace SBXMLSig
{
	/// <summary>
	/// Models the SignatureMethod element of a signature. It loads and saves the algorithm URI, the
	/// optional HMAC output length and optional GOST parameters, and keeps FXMLElement pointing at
	/// the element last read or written.
	/// </summary>
	[ComVisible(true)]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLSignatureMethodType : SBXMLCore.TElXMLCustomElement
	{
		protected internal string FAlgorithm;

		/// <summary>
		/// Bit count parsed from HMACOutputLength; zero or less means it is absent, and SaveToXML
		/// then omits it.
		/// </summary>
		protected internal int FHMACOutputLength;

		/// <summary>
		/// Owned by this instance and freed by Clear.
		/// </summary>
		protected internal SBXMLSec.TElXMLAlgorithmParameters FParameters;

		public override void Clear()
		{
			base.Clear();
			FAlgorithm = "";
			FHMACOutputLength = 0;
			{
				object tmpSBTemp001_ = FParameters;
				SBUtils.__Global.FreeAndNil(ref tmpSBTemp001_);
				FParameters = tmpSBTemp001_ as SBXMLSec.TElXMLAlgorithmParameters;
			}
		}

		/// <summary>
		/// True only when there is neither an algorithm URI nor a positive output length;
		/// parameters are ignored.
		/// </summary>
		public bool IsEmpty()
		{
			TElXMLSignatureMethodType t = this;
			return ((t.FAlgorithm != null) ? t.FAlgorithm.Length : 0) == 0 && (t.FHMACOutputLength <= 0);
		}

		/// <summary>
		/// Clears first, then accepts only a SignatureMethod element in the dsig namespace or with
		/// the ds prefix. It reads the Algorithm attribute, the trimmed text of HMACOutputLength as
		/// an integer, and a ParametersR3411 child in the cpxmlsec namespace.
		/// </summary>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
			{
				throw new SBXMLDefs.EElXMLSecurityError("No XML element available.");
			}
			if ((Element.LocalName != "SignatureMethod") || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") && (Element.Prefix != "ds")))
			{
				throw new SBXMLDefs.EElXMLSecurityError("Invalid XML element.");
			}
			FXMLElement = Element;
			FAlgorithm = Element["Algorithm"];
			SBXMLCore.TElXMLDOMElement snode = SBXMLSec.__Global.FindChildElementSig(Element, "HMACOutputLength");
			SBXMLCore.TElXMLDOMElement emnode = null;
			if (snode != null)
			{
				FHMACOutputLength = SBUtils.__Global.StrToInt(SBUtils.__Global.Trim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(snode)));
			}
			emnode = SBXMLUtils.__Global.FindChildElement(Element, "ParametersR3411", "urn:ietf:params:xml:ns:cpxmlsec", "cpxmlsec");
			if (emnode != null)
			{
				if (FParameters == null)
				{
					FParameters = new SBXMLSec.TElXMLGOSTR3411Parameters();
				}
				// A parameter object of a different class raises an error instead of loading GOST
				// data into it.
				if (!(FParameters is SBXMLSec.TElXMLGOSTR3411Parameters))
				{
					throw new SBXMLDefs.EElXMLError("Invalid XML element.");
				}
				FParameters.LoadFromXML(emnode);
			}
		}

		/// <summary>
		/// Builds a new SignatureMethod element in the dsig namespace, writing only the parts that
		/// are set: a non-empty algorithm, a positive output length and non-null parameters. A
		/// formatter, when given, does the appending; otherwise children are appended directly.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			SBXMLCore.TElXMLDOMElement result = null;
			if (Document == null)
			{
				throw new SBXMLDefs.EElXMLSecurityError("No XML document available.");
			}
			SBXMLCore.TElXMLDOMElement node = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "SignatureMethod");
			SBXMLCore.TElXMLDOMElement newnode = null;
			result = node;
			FXMLElement = result;
			if (((FAlgorithm != null) ? FAlgorithm.Length : 0) > 0)
			{
				node["Algorithm"] = FAlgorithm;
			}
			if (FHMACOutputLength > 0)
			{
				newnode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "HMACOutputLength");
				string tmpStr = SBUtils.__Global.IntToStr(FHMACOutputLength);
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(node, newnode, tmpStr, 0);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(tmpStr, newnode);
					node.AppendChild(newnode);
				}
			}
			if (FParameters != null)
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(node, FParameters, Document);
				}
				else
				{
					newnode = FParameters.SaveToXML(Document);
					if (newnode != null)
					{
						node.AppendChild(newnode);
					}
				}
			}
			return result;
		}

		public TElXMLSignatureMethodType() : base()
		{
		}

		public string Algorithm
		{
			get	
			{ 
				return FAlgorithm;
			}
			set	
			{ 
				FAlgorithm = value;
			}
		}

		public int HMACOutputLength
		{
			get	
			{ 
				return FHMACOutputLength;
			}
			set	
			{ 
				FHMACOutputLength = value;
			}
		}

		public SBXMLSec.TElXMLAlgorithmParameters Parameters
		{
			get	
			{ 
				return FParameters;
			}
			set	
			{ 
				FParameters = (SBXMLSec.TElXMLAlgorithmParameters)value;
			}
		}
	}
}
