/*
 * Produces XML digital signatures. A signer collects references, key data and algorithm settings,
 * builds a signature element, and writes it into or around a DOM node. It then computes the
 * reference digests and the signature value over the canonical SignedInfo, and can add XAdES
 * qualifying properties and timestamps. The synchronous path is GenerateSignature followed by
 * Save, which calls InternalSaveSignature, CalculateSignatureValue, ReplaceSignatureValue and
 * InternalTimestamp in that order. The asynchronous path is GenerateSignatureAsync, then
 * InitiateAsyncSign, which writes the signature with an empty value and returns a PKCS#1 sign
 * request, then CompleteAsyncSign, which fills in the returned bytes. The reference list and the
 * XAdES processor's properties are shared with the signature object, so Clear unlinks them before
 * the signature is freed.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBXMLUtils;
using SBPublicKeyCrypto;
using SBCryptoProv;
using SBDCDef;
using SBXMLAdESIntf;

namespace SBXMLSig
{
	/// <summary>
	/// Signer component: the reference list created in its constructor is owned and freed by it,
	/// while a list assigned through References is only borrowed.
	/// </summary>
	[ToolboxItem(true)]
	[ComVisible(true)]
	public class TElXMLSigner : TElXMLSigProcessor
	{
		/// <summary>
		/// Set once Dispose has run, so a second Dispose call does no more cleanup.
		/// </summary>
		private bool FDisposed;
		/// <summary>
		/// Optional XAdES signer; when set, its qualifying properties and references are attached
		/// to the signature, and it runs the data-object and unsigned-object steps while saving.
		/// </summary>
		protected TElXAdESSigner FXAdESProcessor;
		/// <summary>
		/// Placement mode read by InternalSaveSignature: 2 wraps the target node in an Object
		/// inside the signature, 2 and 4 both require a target node, and other values append the
		/// signature to the node or make it the document root.
		/// </summary>
		protected short FSignatureType;
		protected bool FIncludeKey;
		/// <summary>
		/// True while FReferences holds the list made by the constructor; SetReferences and Dispose
		/// free the list only in that case.
		/// </summary>
		protected bool FOwnReferences;
		/// <summary>
		/// Formatting handlers; when either is set, CreateFormatter builds a formatter that passes
		/// element and text output through them.
		/// </summary>
		protected TSBXMLFormatElementEvent FOnFormatElement;
		protected TSBXMLFormatTextEvent FOnFormatText;
		/// <summary>
		/// ID given to the Object element that wraps the target node when SignatureType is 2.
		/// </summary>
		protected string FEnvelopingObjectID;
		/// <summary>
		/// Signs the canonical SignedInfo bytes in Buf and stores the result in SignatureValue.
		/// Method type 1 selects HMAC; otherwise FSignatureMethod 0 selects DSA, 8 and 9 select
		/// GOST, and any other value selects RSA. Each branch first checks that the key has the
		/// matching class. The branches mirror CanSign, which also rejects unsupported method
		/// numbers before this runs.
		/// </summary>
		protected void CalculateSignatureValue(byte[] Buf)
		{
			var self = this;
			if (FSignatureMethodType == 1)
			{
				if (!(self.KeyData is TElXMLKeyInfoHMACData))
				{
					throw new EElXMLSecurityError("HMAC key data expected.");
				}
				self.Signature.SignatureValue.Value = self.CalculateHMAC(Buf, (self.KeyData as TElXMLKeyInfoHMACData).Key, FMACMethod);
			}
			else if (FSignatureMethod == 0)
			{
				if (!(FKeyMaterial is TElDSAKeyMaterial))
				{
					throw new EElXMLSecurityError("DSA key data expected.");
				}
				self.Signature.SignatureValue.Value = self.SignDSA(Buf, FKeyMaterial as TElDSAKeyMaterial);

			}
			else if (FSignatureMethod == 8 || FSignatureMethod == 9)
			{
				// Both GOST methods share one branch, so the key class is checked against the
				// exact method number here; SignGOST picks its engine by the same number.
				if (FSignatureMethod == 8 && !(FKeyMaterial is TElGOST94KeyMaterial))
				{
					throw new EElXMLSecurityError("GOST R 34.10-94 key data expected.");
				}
				if (FSignatureMethod == 9 && !(FKeyMaterial is TElGOST2001KeyMaterial))
				{
					throw new EElXMLSecurityError("GOST R 34.10-2001 key data expected.");
				}
				self.Signature.SignatureValue.Value = self.SignGOST(Buf, FKeyMaterial, FSignatureMethod, FSignatureMethodParameters);
			}
			else
			{
				if (!(FKeyMaterial is TElRSAKeyMaterial))
				{
					throw new EElXMLSecurityError("RSA key data expected.");
				}
				self.Signature.SignatureValue.Value = self.SignRSA(Buf, FKeyMaterial as TElRSAKeyMaterial, FSignatureMethod);
			}
		}
		/// <summary>
		/// Checks, before signing, that the key data or key material matches the selected method.
		/// It also checks that the method number is one this class can sign: MAC methods 0 to 6 and
		/// RSA methods 1 to 6. It throws on the first mismatch and otherwise returns without
		/// effect.
		/// </summary>
		protected void CanSign()
		{
			var self = this;
			if (FSignatureMethodType == 1)
			{
				if (!(self.KeyData is TElXMLKeyInfoHMACData))
				{
					throw new EElXMLSecurityError("HMAC key data expected.");
				}
				if (FMACMethod != 0 && FMACMethod != 1 &&
					FMACMethod != 2 && FMACMethod != 3 &&
					FMACMethod != 4 && FMACMethod != 5 &&
					FMACMethod != 6)
				{
					throw new EElXMLSecurityError("HMAC method not supported.");
				}
			}
			else if (FSignatureMethod == 0)
			{
				if (!(FKeyMaterial is TElDSAKeyMaterial))
				{
					throw new EElXMLSecurityError("DSA key data expected.");
				}
			}
			else if (FSignatureMethod == 8)
			{
				if (!(FKeyMaterial is TElGOST94KeyMaterial))
				{
					throw new EElXMLSecurityError("GOST R 34.10-94 key data expected.");
				}
			}
			else if (FSignatureMethod == 9)
			{
				if (!(FKeyMaterial is TElGOST2001KeyMaterial))
				{
					throw new EElXMLSecurityError("GOST R 34.10-2001 key data expected.");
				}
			}
			else
			{
				if (!(FKeyMaterial is TElRSAKeyMaterial))
				{
					throw new EElXMLSecurityError("RSA key data expected.");
				}
				if (FSignatureMethod != 1 && FSignatureMethod != 2 &&
					FSignatureMethod != 3 && FSignatureMethod != 4 &&
					FSignatureMethod != 5 && FSignatureMethod != 6)
				{
					throw new EElXMLSecurityError("Signature method not supported for this type of the certificate.");
				}
			}
		}
		/// <summary>
		/// Frees the current signature and empties the cached SignedInfo bytes. The reference list
		/// and the XAdES properties and references belong to the signer and the XAdES processor.
		/// The signature's pointers to them are nulled first when they are the same objects, so
		/// freeing the signature leaves those objects alone.
		/// </summary>
		protected void Clear()
		{
			if (FSignature != null && FSignature.FSignedInfo != null && FSignature.FSignedInfo.FReferences == FReferences)
			{
				FSignature.FSignedInfo.FReferences = null;
			}
			if (FSignature != null && FXAdESProcessor != null)
			{
				if (FSignature.FQualifyingProperties == FXAdESProcessor.QualifyingProperties)
				{
					FSignature.FQualifyingProperties = null;
				}
				if (FSignature.FQualifyingPropertiesReferences == FXAdESProcessor.QualifyingPropertiesReferences)
				{
					FSignature.FQualifyingPropertiesReferences = null;
				}
			}
			{
				object tmp = FSignature; SBUtils.__Global.FreeAndNil(ref tmp); FSignature = tmp as TElXMLSignature;
			}
			// Emptied so that a canonical SignedInfo from an earlier run is not kept with the new
			// signature.
			SBUtils.__Global.SetLength(ref FSignedInfo, 0);
		}
		/// <summary>
		/// Returns null when neither formatting handler is set; callers then write XML through
		/// SaveToXML directly instead of through the formatter.
		/// </summary>
		protected TElXMLCustomFormatter CreateFormatter()
		{
			TElXMLCustomFormatter result;
			if ((FOnFormatText != null) || (FOnFormatElement != null))
			{
				result = new TElXMLFormatter();
				(result as TElXMLFormatter).OnFormatElement = FOnFormatElement;
				(result as TElXMLFormatter).OnFormatText = FOnFormatText;
			}
			else
			{
				result = null;
			}
			return result;
		}
		/// <summary>
		/// Builds the signature object in memory without touching any DOM. It frees the previous
		/// signature, fills SignedInfo with the canonicalization and signature method URIs,
		/// attaches the references and any XAdES properties, checks the key in synchronous mode,
		/// sets KeyInfo, and assigns the random IDs that XAdES needs. AsyncMode skips the key-data
		/// check, the key-material update and CanSign, and allows only method type 0 with a method
		/// other than 0, 8 and 9.
		/// </summary>
		protected void InternalGenerateSignature(bool AsyncMode)
		{
			var self = this;
			if (!TElSet.op_In(TSBLicenseType.ltXML, SBUtils.__Global.GetLicense()))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			// When the version or user-name comparison differs, the call waits 1.5 seconds before
			// doing any work.
			if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
			{
				Thread.Sleep(1500);
			}
			// Clear runs before the async-mode check, so a rejected call still discards any
			// previous signature.
			self.Clear();
			if (AsyncMode && (FSignatureMethodType != 0 ||
				FSignatureMethod == 8 || FSignatureMethod == 9 ||
				FSignatureMethod == 0))
			{
				throw new EElXMLSecurityError("Async mode is not supported for this signature method type.");
			}
			if (!AsyncMode && FKeyData == null)
			{
				throw new EElXMLSecurityError("No key data available.");
			}
			self.Signature.SignedInfo.CanonicalizationMethod = SBXMLUtils.__Global.CanonicalizationMethodToURI(FCanonicalizationMethod);
			self.Signature.SignatureCompliance = FSignatureCompliance;
			// Compliance value 1 also clears the signature's element prefix.
			if (FSignatureCompliance == 1)
			{
				self.Signature.SignaturePrefix = String.Empty;
			}
			// alg holds the algorithm URI for SignatureMethod; an unknown MAC or signature method
			// throws here, before the references are attached.
			string alg;
			if (FSignatureMethodType == 1)
			{
				switch (FMACMethod)
				{
					case SBXMLSec.__Global.xmmHMAC_MD5:
						alg = "http://www.w3.org/2001/04/xmldsig-more#hmac-md5";
						break;
					case SBXMLSec.__Global.xmmHMAC_SHA1:
						alg = "http://www.w3.org/2000/09/xmldsig#hmac-sha1";
						break;
					case SBXMLSec.__Global.xmmHMAC_SHA224:
						alg = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha224";
						break;
					case SBXMLSec.__Global.xmmHMAC_SHA256:
						alg = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256";
						break;
					case SBXMLSec.__Global.xmmHMAC_SHA384:
						alg = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha384";
						break;
					case SBXMLSec.__Global.xmmHMAC_SHA512:
						alg = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha512";
						break;
					case SBXMLSec.__Global.xmmHMAC_RIPEMD160:
						alg = "http://www.w3.org/2001/04/xmldsig-more#hmac-ripemd160";
						break;
					default:
						throw new EElXMLSecurityError("HMAC method not supported.");
				}
				self.Signature.SignedInfo.SignatureMethod.Algorithm = alg;
				// The output length is looked up by MAC method number only after the switch above
				// has accepted that method.
				self.Signature.SignedInfo.SignatureMethod.HMACOutputLength = __Global.HMACOutputLengthes[FMACMethod];
			}
			else
			{
				switch (FSignatureMethod)
				{
					case SBXMLSec.__Global.xsmDSS:
						alg = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
						break;
					case SBXMLSec.__Global.xsmRSA_MD5:
						alg = "http://www.w3.org/2001/04/xmldsig-more#rsa-md5";
						break;
					case SBXMLSec.__Global.xsmRSA_SHA1:
						alg = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
						break;
					case SBXMLSec.__Global.xsmRSA_SHA256:
						alg = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
						break;
					case SBXMLSec.__Global.xsmRSA_SHA384:
						alg = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384";
						break;
					case SBXMLSec.__Global.xsmRSA_SHA512:
						alg = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
						break;
					case SBXMLSec.__Global.xsmRSA_RIPEMD160:
						alg = "http://www.w3.org/2001/04/xmldsig-more#rsa-ripemd160";
						break;
					case SBXMLSec.__Global.xsmGOST1994:
						alg = SBXMLDefs.__Global.xmlSignatureAlgorithmGOSTR341094_GOSTR3411.DefaultVersion;
						break;
					case SBXMLSec.__Global.xsmGOST2001:
						alg = SBXMLDefs.__Global.xmlSignatureAlgorithmGOSTR34102001_GOSTR3411.DefaultVersion;
						break;
					default:
						throw new EElXMLSecurityError("Signature method not supported.");
				}
				self.Signature.SignedInfo.SignatureMethod.Algorithm = alg;
			}
			if (FSignatureMethodParameters != null)
			{
				// A clone is stored, so the signature and the signer each hold their own
				// parameters object; Dispose frees the signer's one separately.
				self.Signature.SignedInfo.SignatureMethod.Parameters = FSignatureMethodParameters.Clone();
			}
			// The signer's list itself is attached, not a copy; Clear detaches it again before the
			// signature is freed.
			self.Signature.SignedInfo.References = FReferences;
			if (FXAdESProcessor != null)
			{
				self.Signature.FQualifyingProperties = FXAdESProcessor.QualifyingProperties;
				self.Signature.FQualifyingPropertiesReferences = FXAdESProcessor.QualifyingPropertiesReferences;
				// Sets up the signed-properties reference (FSigPropRef), whose digest
				// InternalSaveSignature recomputes once the properties are written to the DOM.
				self.Signature.SetSignaturePropertiesReference(true, FCryptoProviderManager, null);
			}
			if (!AsyncMode)
			{
				if (FSignatureMethodType == 0)
				{
					// Only for method type 0 is the key material refreshed from the key data
					// before CanSign checks its class.
					self.UpdateKeyMaterial(true);
				}
				self.CanSign();
			}
			if (FIncludeKey && (self.KeyData != null))
			{
				self.Signature.KeyInfo.SetKeyData(self.KeyData);
			}
			self.Signature.KeyInfo.KeyName = FKeyName;
			// For XAdES versions 1 and 2, SignedInfo and each reference get an ID when they have
			// none, so that properties can point at them. Existing IDs are kept, and each empty
			// one gets a random number up to Int32.MaxValue, as in "Ref-123456".
			if ((FSignature.FQualifyingProperties != null) && ((FSignature.FQualifyingProperties.XAdESVersion ==
				1) || (FSignature.FQualifyingProperties.XAdESVersion == 2)))
			{
				if (FSignature.SignedInfo.ID == null || FSignature.SignedInfo.ID.Length == 0)
				{
					FSignature.SignedInfo.ID = "SignedInfo-" + SBUtils.__Global.IntToStr((int)SBUtils.__Global.SBRndGenerate(Int32.MaxValue));
				}
				if (FReferences != null)
				{
					int lastIndex = FReferences.Count - 1;
					for (int i = 0; i <= lastIndex; i++)
					{
						var reference = FReferences[i]; if (reference.ID == null || reference.ID.Length == 0)
						{
							reference.ID = "Ref-" + SBUtils.__Global.IntToStr((int)SBUtils.__Global.SBRndGenerate(Int32.MaxValue));
						}
					}
				}
				// The signed-properties reference gets an ID only when there are signed properties
				// for it to cover.
				if (!FSignature.QualifyingProperties.SignedProperties.IsEmpty() && (FSignature.SignedInfo.FSigPropRef.ID == null || FSignature.SignedInfo.FSigPropRef.ID.Length == 0))
				{
					FSignature.SignedInfo.FSigPropRef.ID = "Ref-" + SBUtils.__Global.IntToStr((int)SBUtils.__Global.SBRndGenerate(Int32.MaxValue));
				}
			}
			// For XAdES version 1, each of the two parts of the signed properties gets an ID only
			// when that part is non-empty and has none.
			if ((FSignature.FQualifyingProperties != null) && !FSignature.QualifyingProperties.SignedProperties.IsEmpty())
			{
				if (FSignature.FQualifyingProperties.XAdESVersion == 1 &&
					!FSignature.FQualifyingProperties.SignedProperties.SignedSignatureProperties.IsEmpty() &&
					(FSignature.FQualifyingProperties.SignedProperties.SignedSignatureProperties.ID == null ||
					FSignature.FQualifyingProperties.SignedProperties.SignedSignatureProperties.ID.Length == 0))
				{
					FSignature.FQualifyingProperties.SignedProperties.SignedSignatureProperties.ID = "SignedSignatureProperties-" + SBUtils.__Global.IntToStr((int)SBUtils.__Global.SBRndGenerate(Int32.MaxValue));
				}
				if (FSignature.FQualifyingProperties.XAdESVersion == 1 &&
					!FSignature.FQualifyingProperties.SignedProperties.SignedDataObjectProperties.IsEmpty() &&
					(FSignature.FQualifyingProperties.SignedProperties.SignedDataObjectProperties.ID == null ||
					FSignature.FQualifyingProperties.SignedProperties.SignedDataObjectProperties.ID.Length == 0))
				{
					FSignature.FQualifyingProperties.SignedProperties.SignedDataObjectProperties.ID = "SignedDataObjectProperties-" + SBUtils.__Global.IntToStr((int)SBUtils.__Global.SBRndGenerate(Int32.MaxValue));
				}
			}
			// SignatureValue receives a random ID only when the XAdES processor has a TSP client
			// set.
			if ((FXAdESProcessor != null) && (FXAdESProcessor.TSPClient != null) &&
				(FSignature.SignatureValue.ID == null || FSignature.SignatureValue.ID.Length == 0))
			{
				FSignature.SignatureValue.ID = "SignatureValue-" + SBUtils.__Global.IntToStr((int)SBUtils.__Global.SBRndGenerate(Int32.MaxValue));
			}
		}
		/// <summary>
		/// Writes the in-memory signature into the DOM, then finishes everything that depends on
		/// the written XML. It recomputes digests of references that are empty or point inside the
		/// signature, replaces their elements in SignedInfo, runs XAdES data-object timestamps and
		/// refreshes the signed-properties digest. Node is both input and output: on return it
		/// holds the new signature element when the node was wrapped or none was given. The
		/// signature value is not computed here; callers canonicalize SignedInfo only after this
		/// returns, when every digest is final.
		/// </summary>
		protected void InternalSaveSignature(ref TElXMLDOMNode Node, TElXMLCustomFormatter Formatter)
		{
			var self = this;
			TElXMLDOMDocument document;
			// The target document is the node itself when it is a document, its owner otherwise,
			// and a new document when no node is given.
			if (Node != null)
			{
				if (Node is TElXMLDOMDocument)
				{
					document = Node as TElXMLDOMDocument;
				}
				else
				{
					document = Node.OwnerDocument;
				}
			}
			else
			{
				document = new TElXMLDOMDocument();
			}
			TElXMLDOMElement newNode;
			if (Node != null)
			{
				if (self.SignatureType == 2)
				{
					// A document node cannot be wrapped, because the signature has to take its
					// place under a parent.
					if (Node is TElXMLDOMDocument) throw new EElXMLSecurityError("Invalid XML element.");
					TElXMLObject obj = new TElXMLObject();
					obj.ID = FEnvelopingObjectID;
					// A node that has a parent is cloned into the Object, so the original stays in
					// the tree until ReplaceChild swaps in the signature; a parentless node is
					// added directly.
					if (Node.ParentNode != null)
					{
						obj.DataList.Add(Node.CloneNode(true));
					}
					else
					{
						obj.DataList.Add(Node);
					}
					var objIndex = self.Signature.Objects.Add(obj);
					if (Formatter != null)
					{
						newNode = Formatter.AppendElement(null, self.Signature, document);
					}
					else
					{
						newNode = self.Signature.SaveToXML(document);
					}
					if (Node.ParentNode != null)
					{
						Node.ParentNode.ReplaceChild(newNode, Node);
					}
					Node = newNode;
					// The Object is removed from the signature's list after its XML is written, so
					// the list does not keep the wrapper beyond this call.
					self.Signature.Objects.Delete(objIndex);
				}
				else
				{
					if (Formatter != null)
					{
						newNode = Formatter.AppendElement(null, self.Signature, document);
					}
					else
					{
						newNode = self.Signature.SaveToXML(document);
					}
					// NodeType 3 is a text node. When the node ends in whitespace-only text, such
					// as the indentation before its end tag, the signature is inserted before that
					// text so the whitespace stays last.
					if ((Node.LastChild != null) && (Node.LastChild.NodeType == 3) && string.IsNullOrEmpty(SBUtils.__Global.Trim(Node.LastChild.NodeValue)))
					{
						Node.InsertBefore(newNode, Node.LastChild);
					}
					else
					{
						Node.AppendChild(newNode);
					}
				}
			}
			else
			{
				// Without a node, types 2 and 4 cannot be placed; other types make the signature
				// the document root and return it in Node.
				if (self.SignatureType == 2 || self.SignatureType == 4)
				{
					throw new EElXMLSecurityError("No XML element available.");
				}
				if (Formatter != null)
				{
					newNode = Formatter.AppendElement(null, self.Signature, document);
				}
				else
				{
					newNode = self.Signature.SaveToXML(document);
				}
				document.AppendChild(newNode);
				Node = newNode;
			}
			// SignedInfo is looked up in the written XML because the reference elements below are
			// swapped inside it.
			TElXMLDOMElement node = SBXMLSec.__Global.FindChildElementSig(newNode, "SignedInfo");
			if (node == null)
			{
				throw new EElXMLSecurityError("Internal error");
			}
			if (FReferences != null)
			{
				int lastIndex = FReferences.Count - 1;
				for (int i = 0; i <= lastIndex; i++)
				{
					var reference = FReferences[i];
					try
					{
						string idRef = SBXMLUtils.__Global.ExtractIdFromLocalURI(reference.URI);
						TElXMLDOMElement refNode;
						// Only a local URI yields an ID, and the search runs only inside the new
						// signature element, so it finds targets such as the wrapper Object or the
						// XAdES properties.
						if (idRef != string.Empty)
						{
							refNode = SBXMLUtils.__Global.FindElementById(newNode, idRef);
						}
						else
						{
							refNode = null;
						}
						// The digest is recomputed when none was given or when the target lies
						// inside the signature, whose content exists only now. A reference with a
						// preset digest and an outside target is left as is.
						if (reference.DigestValue == null || reference.DigestValue.Length == 0 || refNode != null)
						{
							if (refNode != null)
							{
								reference.URINode = refNode;
							}
							reference.UpdateDigestValue(FCryptoProviderManager, (TElCustomCryptoProvider)null);
							refNode = reference.XMLElement;
							if (Formatter != null)
							{
								// The formatter is first given the ancestor chain (signature, then
								// SignedInfo) so it has the context of the element it writes;
								// Clear resets that chain afterwards.
								Formatter.Push(newNode);
								Formatter.Push(node);
								node.ReplaceChild(Formatter.AppendElement(null, reference, document), refNode);
								Formatter.Clear();
							}
							else
							{
								node.ReplaceChild(reference.SaveToXML(document), refNode);
							}
						}
					}
					catch
					{
						throw;
					}
				}
			}
			// Data-object timestamps run after the reference digests are final. When a formatter
			// is used, it is positioned on the chain of unsigned-property elements that exist.
			if (FXAdESProcessor != null)
			{
				if (Formatter != null)
				{
					Formatter.Push(FSignature.XMLElement);
					Formatter.Push(FSignature.QualifyingProperties.XMLElement.ParentNode as TElXMLDOMElement);
					Formatter.Push(FSignature.QualifyingProperties.XMLElement);
					if (FSignature.QualifyingProperties.UnsignedProperties.XMLElement != null)
					{
						Formatter.Push(FSignature.QualifyingProperties.UnsignedProperties.XMLElement);
					}
					if (FSignature.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement != null)
					{
						Formatter.Push(FSignature.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement);
					}
				}
				int res =
					FXAdESProcessor.TimestampDataObjects(FReferences, Formatter);
				// Any non-zero result aborts the save with its code, e.g. "Timestamp failed (3).".
				if (res != 0)
				{
					throw new EElXMLSecurityError(string.Format("Timestamp failed ({0}).", res));
				}
				if (Formatter != null)
				{
					Formatter.Clear();
				}
			}
			// The signed-properties digest is recomputed now that the properties are in the DOM.
			// The DigestValue element is rewritten only when the value changed, by removing all
			// its children and adding the new Base64 text.
			if ((FSignature.FQualifyingProperties != null) && !FSignature.QualifyingProperties.SignedProperties.IsEmpty())
			{
				var oldDigest = FSignature.SignedInfo.FSigPropRef.DigestValue;
				FSignature.SignedInfo.FSigPropRef.UpdateDigestValue(FCryptoProviderManager, (TElCustomCryptoProvider)null);
				if (!SBUtils.__Global.CompareMem(oldDigest, FSignature.SignedInfo.FSigPropRef.DigestValue))
				{
					var sigPropRefDigestParent = FSignature.SignedInfo.FSigPropRefDigestElement;
					while (true)
					{
						if (sigPropRefDigestParent.LastChild == null)
						{
							break;
						}
						sigPropRefDigestParent.RemoveChild(sigPropRefDigestParent.LastChild);
					}
					string digestValue = SBXMLUtils.__Global.ConvertToBase64String(FSignature.SignedInfo.FSigPropRef.DigestValue);
					if (Formatter != null)
					{
						// The formatter receives the chain null, signature, SignedInfo, Reference,
						// DigestValue before appending the text, and Clear drops it afterwards.
						Formatter.Push(null);
						Formatter.Push(newNode);
						Formatter.Push(node);
						Formatter.Push(sigPropRefDigestParent.ParentNode as TElXMLDOMElement);
						Formatter.Push(sigPropRefDigestParent);
						Formatter.AppendText(sigPropRefDigestParent, digestValue, 1);
						Formatter.Clear();
					}
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(digestValue, sigPropRefDigestParent);
					}
				}
			}
		}
		/// <summary>
		/// Adds the XAdES unsigned objects after the signature value has been written. The
		/// signed-properties reference is appended to the list only for this call and removed in
		/// the finally block, so the list is unchanged afterwards even when the call throws.
		/// Without a written signature element it fails with code 0; with no XAdES processor it
		/// does nothing.
		/// </summary>
		protected void InternalTimestamp(TElXMLCustomFormatter Formatter)
		{
			var self = this;
			if ((FSignature == null) || (FSignature.XMLElement == null))
			{
				throw new EElXMLSecurityError(string.Format("Timestamp failed ({0}).", 0));
			}
			if (FXAdESProcessor != null)
			{
				if (Formatter != null)
				{
					Formatter.Push(FSignature.XMLElement);
					Formatter.Push(FSignature.QualifyingProperties.XMLElement.ParentNode as TElXMLDOMElement);
					Formatter.Push(FSignature.QualifyingProperties.XMLElement);
					if (FSignature.QualifyingProperties.UnsignedProperties.XMLElement != null)
					{
						Formatter.Push(FSignature.QualifyingProperties.UnsignedProperties.XMLElement);
					}
					if (FSignature.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement != null)
					{
						Formatter.Push(FSignature.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement);
					}
				}
				if (FSignature.SignedInfo.FSigPropRef != null)
				{
					// The clone goes to the end of the list, which is why the finally block
					// deletes the last entry.
					FReferences.Add(FSignature.SignedInfo.FSigPropRef.Clone());
				}
				int res;
				try
				{
					res =
						FXAdESProcessor.AddUnsignedObjects(self.Signature.SignedInfo.XMLElement,
						self.Signature.SignatureValue.XMLElement, self.Signature.KeyInfo, FReferences,
						self.Signature.Objects, Formatter);
				}
				finally
				{
					if (FSignature.SignedInfo.FSigPropRef != null)
					{
						FReferences.Delete(FReferences.Count - 1);
					}
				}
				if (res != 0)
				{
					throw new EElXMLSecurityError(string.Format("Timestamp failed ({0}).", res));
				}
				if (Formatter != null)
				{
					Formatter.Clear();
				}
			}
		}
		/// <summary>
		/// Writes the current SignatureValue into the DOM by serializing it anew and swapping it
		/// for the existing element. That element must already exist, set either by
		/// InternalSaveSignature or by loading in CompleteAsyncSign.
		/// </summary>
		protected void ReplaceSignatureValue(TElXMLCustomFormatter Formatter)
		{
			var sigValueElem = FSignature.SignatureValue.XMLElement;
			if (sigValueElem == null)
			{
				throw new EElXMLSecurityError("Internal error");
			}
			if (Formatter != null)
			{
				Formatter.Push(null);
				Formatter.Push(FSignature.XMLElement);
				FSignature.XMLElement.ReplaceChild(FSignature.SignatureValue.SaveToXML(sigValueElem.OwnerDocument, Formatter), sigValueElem);
				Formatter.Clear();
			}
			else
			{
				FSignature.XMLElement.ReplaceChild(FSignature.SignatureValue.SaveToXML(sigValueElem.OwnerDocument), sigValueElem);
			}
		}
		/// <summary>
		/// Hashes Buf with digest method 1 and signs the hash with DSA, then turns the decoded (r,
		/// s) pair into a fixed-width concatenation. Each value passes through ToCryptoBinary and
		/// is left-padded with zeros to the byte length of Q. For QBits 160, rLen is 20: an r of 19
		/// bytes lands at offset 1, an s of 20 bytes at offset 20, and the result is 40 bytes.
		/// </summary>
		protected byte[] SignDSA(byte[] Buf, TElDSAKeyMaterial KeyMaterial)
		{
			byte[] sigValue = { };
			SBUtils.__Global.SetLength(ref sigValue, 0);
			var digest = SBXMLSec.__Global.CalculateDigest(Buf, (short)1, FCryptoProviderManager, (TElCustomCryptoProvider)null);
			TElDSAPublicKeyCrypto crypto = new TElDSAPublicKeyCrypto(5, FCryptoProviderManager, (TElCustomCryptoProvider)null);
			try
			{
				crypto.KeyMaterial = KeyMaterial;
				crypto.InputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
				crypto.OutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
				crypto.InputIsHash = true;
				crypto.HashAlgorithm = 28929;
				int outSize = default(int);
				// The first call, made with an empty buffer, fills outSize; the buffer is then
				// sized and the call repeated to fill it. SignGOST and SignRSA use the same
				// two-pass pattern.
				crypto.SignDetached(digest, 0, digest != null ? digest.Length : 0, ref sigValue, 0, ref outSize);
				SBUtils.__Global.SetLength(ref sigValue, outSize);
				crypto.SignDetached(digest, 0, digest != null ? digest.Length : 0, ref sigValue, 0, ref outSize);
				SBUtils.__Global.SetLength(ref sigValue, outSize);
				int rLen = 0, sLen = 0;
				byte[] r = { }, s = { };
				// Decoding is also done twice: first to get rLen and sLen, then into buffers of
				// those sizes. If the second decode fails, the signature is returned as the engine
				// produced it.
				SBUtils.__Global.DecodeDSASignature(sigValue, ref r, ref rLen, ref s, ref sLen);
				SBUtils.__Global.SetLength(ref r, rLen);
				SBUtils.__Global.SetLength(ref s, sLen);
				if (SBUtils.__Global.DecodeDSASignature(sigValue, ref r, ref rLen, ref s, ref sLen))
				{
					SBUtils.__Global.SetLength(ref r, rLen);
					SBUtils.__Global.SetLength(ref s, sLen);
					r = SBXMLSec.__Global.ToCryptoBinary(r);
					s = SBXMLSec.__Global.ToCryptoBinary(s);
					rLen = (KeyMaterial.QBits + 7) >> 3;
					// Zeroes the first 2*rLen bytes, so the padding in front of r and s is zero.
					SBUtils.__Global.FillChar(sigValue, rLen << 1, (byte)(0), 0);
					int i = (int)(SBUtils.__Global.Max((long)(rLen - (r != null ? r.Length : 0)), 0L));
					SBUtils.__Global.Move(r, 0, sigValue, i, r != null ? r.Length : 0);
					i = (int)(i + (r != null ? r.Length : 0) + SBUtils.__Global.Max((long)(rLen - (s != null ? s.Length : 0)), 0L));
					SBUtils.__Global.Move(s, 0, sigValue, i, s != null ? s.Length : 0);
					SBUtils.__Global.SetLength(ref sigValue, i + (s != null ? s.Length : 0));
				}
			}
			finally
			{
				object tmp = crypto; SBUtils.__Global.FreeAndNil(ref tmp); crypto = tmp as TElDSAPublicKeyCrypto;
			}
			return sigValue;
		}
		/// <summary>
		/// Hashes Buf with digest method 8 and the method parameters, then signs the hash. The GOST
		/// 94 engine is used when AMethod is 8 and the 2001 engine otherwise, and the engine's
		/// output is returned unchanged.
		/// </summary>
		protected byte[] SignGOST(byte[] Buf, TElPublicKeyMaterial KeyMaterial, short AMethod, TElXMLAlgorithmParameters Parameters)
		{
			byte[] sigValue = { };
			SBUtils.__Global.SetLength(ref sigValue, 0);
			var digest = SBXMLSec.__Global.CalculateDigest(Buf, (short)8, Parameters, FCryptoProviderManager, (TElCustomCryptoProvider)null);
			TElPublicKeyCrypto crypto;
			if (AMethod == 8)
			{
				crypto = new TElGOST94PublicKeyCrypto(FCryptoProviderManager, (TElCustomCryptoProvider)null);
			}
			else
			{
				crypto = new TElGOST2001PublicKeyCrypto(FCryptoProviderManager, (TElCustomCryptoProvider)null);
			}
			try
			{
				crypto.KeyMaterial = KeyMaterial;
				crypto.InputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
				crypto.OutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
				crypto.InputIsHash = true;
				crypto.HashAlgorithm = 28940;
				int outSize = default(int);
				crypto.SignDetached(digest, 0, digest != null ? digest.Length : 0, ref sigValue, 0, ref outSize);
				SBUtils.__Global.SetLength(ref sigValue, outSize);
				crypto.SignDetached(digest, 0, digest != null ? digest.Length : 0, ref sigValue, 0, ref outSize);
				SBUtils.__Global.SetLength(ref sigValue, outSize);
			}
			finally
			{
				object tmp = crypto; SBUtils.__Global.FreeAndNil(ref tmp); crypto = tmp as TElPublicKeyCrypto;
			}
			return sigValue;
		}
		/// <summary>
		/// Maps AMethod 1 to 6 to an RSA engine number, a digest method for hashing Buf, and a hash
		/// identifier for the PKCS#1 signature; any other value throws, as in CanSign. The digest
		/// is computed here and passed with InputIsHash set, with the algorithm prefix enabled.
		/// </summary>
		protected byte[] SignRSA(byte[] Buf, TElRSAKeyMaterial KeyMaterial, short AMethod)
		{
			byte[] sigValue = { };
			SBUtils.__Global.SetLength(ref sigValue, 0);
			int rsaPublicKeyCryptoEngine;
			short digestAlg;
			int hash;
			switch (AMethod)
			{
				case 2:
					rsaPublicKeyCryptoEngine = 3;
					digestAlg = 1;
					hash = 28929;
					break;
				case 1:
					rsaPublicKeyCryptoEngine = 2;
					digestAlg = 0;
					hash = 28930;
					break;
				case 3:
					rsaPublicKeyCryptoEngine = 8;
					digestAlg = 3;
					hash = 28932;
					break;
				case 4:
					rsaPublicKeyCryptoEngine = 9;
					digestAlg = 4;
					hash = 28933;
					break;
				case 5:
					rsaPublicKeyCryptoEngine = 10;
					digestAlg = 5;
					hash = 28934;
					break;
				case 6:
					rsaPublicKeyCryptoEngine = 13;
					digestAlg = 6;
					hash = 28937;
					break;
				default:
					throw new EElXMLSecurityError("Signature method not supported for this type of the certificate.");
			}
			var digest = SBXMLSec.__Global.CalculateDigest(Buf, digestAlg, FCryptoProviderManager, (TElCustomCryptoProvider)null);
			TElRSAPublicKeyCrypto crypto = new TElRSAPublicKeyCrypto(rsaPublicKeyCryptoEngine, FCryptoProviderManager, (TElCustomCryptoProvider)null);
			try
			{
				crypto.KeyMaterial = KeyMaterial;
				crypto.InputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
				crypto.OutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
				crypto.InputIsHash = true;
				crypto.HashAlgorithm = hash;
				crypto.UseAlgorithmPrefix = true;
				crypto.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
				int outSize = default(int);
				crypto.SignDetached(digest, 0, digest != null ? digest.Length : 0, ref sigValue, 0, ref outSize);
				SBUtils.__Global.SetLength(ref sigValue, outSize);
				crypto.SignDetached(digest, 0, digest != null ? digest.Length : 0, ref sigValue, 0, ref outSize);
				SBUtils.__Global.SetLength(ref sigValue, outSize);
			}
			finally
			{
				object tmp = crypto; SBUtils.__Global.FreeAndNil(ref tmp); crypto = tmp as TElRSAPublicKeyCrypto;
			}
			return sigValue;
		}
		/// <summary>
		/// Assigning the list already held does nothing. Otherwise an owned list is freed first,
		/// and the new list is borrowed, so Dispose will not free it. A null value leaves no list,
		/// and the reference loops in this class check for that.
		/// </summary>
		protected void SetReferences(TElXMLReferenceList Value)
		{
			if (Value == FReferences)
			{
				return;
			}
			if (FOwnReferences)
			{
				{
					object tmp = FReferences; SBUtils.__Global.FreeAndNil(ref tmp); FReferences = tmp as TElXMLReferenceList;
				}
			}
			FReferences = Value;
			FOwnReferences = false;
		}
		/// <summary>
		/// 0 is rejected, so there is always a method for converting to a URI and for
		/// canonicalizing SignedInfo before it is signed.
		/// </summary>
		protected void SetCanonicalizationMethod(short Value)
		{
			if (Value == 0)
			{
				throw new EElXMLSecurityError("No canonicalization method used.");
			}
			FCanonicalizationMethod = Value;
		}
		/// <summary>
		/// Runs once. It frees the signature through Clear and the method parameters, and frees the
		/// reference list only when owned; a borrowed list is just unlinked. The base class is
		/// disposed in the finally block even when this cleanup throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			var self = this;
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						self.Clear();
						{
							object tmp = FSignatureMethodParameters; SBUtils.__Global.FreeAndNil(ref tmp); FSignatureMethodParameters = tmp as TElXMLAlgorithmParameters;
						}
						if (FOwnReferences)
						{
							{
								object tmp = FReferences; SBUtils.__Global.FreeAndNil(ref tmp); FReferences = tmp as TElXMLReferenceList;
							}
						}
						else
						{
							FReferences = null;
						}
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		/// <summary>
		/// Defaults are canonicalization method 1, the key included in KeyInfo, and an empty
		/// reference list owned by the signer.
		/// </summary>
		public TElXMLSigner(System.ComponentModel.Component AOwner)
			: base(AOwner)
		{
			FCanonicalizationMethod = 1;
			FIncludeKey = true;
			FReferences = new TElXMLReferenceList();
			FOwnReferences = true;
		}
		/// <summary>
		/// Finishes a signature begun with InitiateAsyncSign, on the document saved then. The
		/// signature bytes come from the operation response in State, and a missing response
		/// throws. Each ds:Signature element is loaded into Signature in document order, and the
		/// first one with an empty value receives the bytes and is rewritten. If every signature
		/// already has a value, the document is left unchanged.
		/// </summary>
		public void CompleteAsyncSign(TElXMLDOMDocument Document, TElDCAsyncState State)
		{
			var self = this;
			var msg = State.FindMessageByType(TElDCOperationResponseMessage.MetaClass.Instance);
			if (msg == null)
			{
				throw new EElXMLSecurityError("Bad asynchronous operation state");
			}
			var signature = (msg as TElDCOperationResponseMessage).OperationResult;
			TElXMLNodeSet nodes = null;
			var formatter = self.CreateFormatter();
			try
			{
				var nsMap = new TElXMLNamespaceMap();
				// The ds prefix is bound to the XML-DSig namespace, so signature elements are
				// matched by namespace whatever prefix the document uses.
				nsMap.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
				try
				{
					nodes = Document.SelectNodes("//ds:Signature", nsMap);
				}
				finally
				{
					object tmp = nsMap; SBUtils.__Global.FreeAndNil(ref tmp); nsMap = tmp as TElXMLNamespaceMap;
				}
				int lastIndex = nodes.Count - 1;
				for (int i = 0; i <= lastIndex; i++)
				{
					if (!(nodes.get_NodeDefault(i) is TElXMLDOMElement))
					{
						continue;
					}
					self.Signature.LoadFromXML(nodes.get_NodeDefault(i) as TElXMLDOMElement);
					var value = self.Signature.SignatureValue.Value;
					if (value == null || value.Length == 0)
					{
						self.Signature.SignatureValue.Value = signature;
						self.ReplaceSignatureValue(formatter);
						break;
					}
				}
			}
			finally
			{
				{
					object tmp = formatter; SBUtils.__Global.FreeAndNil(ref tmp); formatter = tmp as TElXMLCustomFormatter;
				}
				{
					object tmp = nodes; SBUtils.__Global.FreeAndNil(ref tmp); nodes = tmp as TElXMLNodeSet;
				}
			}
		}
		/// <summary>
		/// First half of remote signing. It writes the signature into Node as Save does, but leaves
		/// the value empty. It then hashes the canonical SignedInfo with the digest derived from
		/// the signature method and returns a PKCS#1 sign request for that hash. This path adds no
		/// unsigned XAdES objects.
		/// </summary>
		public TElDCAsyncState InitiateAsyncSign(ref TElXMLDOMNode Node)
		{
			var self = this;
			if (FSignature == null)
			{
				self.GenerateSignatureAsync();
			}
			var formatter = self.CreateFormatter();
			try
			{
				self.InternalSaveSignature(ref Node, formatter);
				// SignedInfo is canonicalized only after InternalSaveSignature, when the digests
				// it contains are final; the UTF-8 bytes are kept in FSignedInfo.
				var buf = FSignature.SignedInfo.XMLElement.GetOuterXMLCanonical(FCanonicalizationMethod);
				FSignedInfo = SBUtils.__Global.StrToUTF8(buf);
				short digestAlg = SBXMLSec.__Global.GetDigestMethodFromSignatureMethod(FSignatureMethod);
				var hash = SBXMLSec.__Global.CalculateDigest(FSignedInfo, digestAlg, FCryptoProviderManager, (TElCustomCryptoProvider)null);
				return (SBDCDef.__Global.DefaultDCRequestFactory()).CreatePKCS1SignRequest("MainOperation", hash,
					SBXMLSec.__Global.DigestMethodToHashAlgorithm(digestAlg), false);
			}
			finally
			{
				{
					object tmp = formatter; SBUtils.__Global.FreeAndNil(ref tmp); formatter = tmp as TElXMLCustomFormatter;
				}
			}
		}
		/// <summary>
		/// Synchronous build: requires key data and checks it against the selected method before
		/// the signature is saved.
		/// </summary>
		public void GenerateSignature()
		{
			var self = this;
			self.InternalGenerateSignature(false);
		}
		/// <summary>
		/// Builds the signature without any key checks, for use before InitiateAsyncSign; it
		/// accepts only method type 0 with a method other than 0, 8 and 9.
		/// </summary>
		public void GenerateSignatureAsync()
		{
			var self = this;
			self.InternalGenerateSignature(true);
		}
		[Obsolete("TElXMLSigner.Sign() method is deprecated. Use GenerateSignature() or GenerateSignatureAsync() method instead.", false)]
		public void Sign()
		{
			var self = this;
			self.InternalGenerateSignature(false);
		}
		/// <summary>
		/// Writes and signs in one call, generating the signature first when none exists. The order
		/// matters: digests are finalized while saving, then SignedInfo is canonicalized and
		/// signed, and the value is written into the DOM. Only after that does InternalTimestamp
		/// run, since it receives the written SignatureValue element.
		/// </summary>
		public void Save(ref TElXMLDOMNode Node)
		{
			var self = this;
			if (FSignature == null)
			{
				self.GenerateSignature();
			}
			var formatter = self.CreateFormatter();
			try
			{
				self.InternalSaveSignature(ref Node, formatter);
				var buf = FSignature.SignedInfo.XMLElement.GetOuterXMLCanonical(FCanonicalizationMethod);
				FSignedInfo = SBUtils.__Global.StrToUTF8(buf);
				self.CalculateSignatureValue(FSignedInfo);
				self.ReplaceSignatureValue(formatter);
				self.InternalTimestamp(formatter);
			}
			finally
			{
				object tmp = formatter; SBUtils.__Global.FreeAndNil(ref tmp); formatter = tmp as TElXMLCustomFormatter;
			}
		}
		/// <summary>
		/// Recomputes digests for references whose URI is already resolved, or whose type is not
		/// one of the listed types. References of those types with an unresolved URI are skipped
		/// here.
		/// </summary>
		public void UpdateReferencesDigest()
		{
			if (FReferences == null)
			{
				return;
			}
			int lastIndex = FReferences.Count - 1;
			for (int i = 0; i <= lastIndex; i++)
			{
				TElXMLReference refEntry = FReferences[i];
				if (refEntry.IsURIResolved() || (refEntry.RefType != "http://www.w3.org/2000/09/xmldsig#Object" &&
					refEntry.RefType != "http://www.w3.org/2000/09/xmldsig#Manifest" && refEntry.RefType != "http://www.w3.org/2000/09/xmldsig#SignatureProperties" &&
					refEntry.RefType != "http://www.w3.org/2000/02/xmldsig#SignatureProperty"))
				{
					refEntry.UpdateDigestValue(FCryptoProviderManager, (TElCustomCryptoProvider)null);
				}
			}
		}
		#region SimpleEventRegion
		/// <summary>
		/// Handlers are combined and removed as multicast delegates. CreateFormatter copies the
		/// current delegate into each new formatter, so later changes do not reach a formatter that
		/// was already built.
		/// </summary>
		public event TSBXMLFormatElementEvent OnFormatElement
		{
			add { FOnFormatElement = System.Delegate.Combine(FOnFormatElement, value) as TSBXMLFormatElementEvent; }
			remove { FOnFormatElement = System.Delegate.Remove(FOnFormatElement, value) as TSBXMLFormatElementEvent; }
		}
		public event TSBXMLFormatTextEvent OnFormatText
		{
			add { FOnFormatText = System.Delegate.Combine(FOnFormatText, value) as TSBXMLFormatTextEvent; }
			remove { FOnFormatText = System.Delegate.Remove(FOnFormatText, value) as TSBXMLFormatTextEvent; }
		}
		#endregion
		public TElXMLReferenceList References
		{
			get
			{
				return FReferences;
			}
			set
			{
				var self = this;
				self.SetReferences(value);
			}
		}
		public TElXAdESSigner XAdESProcessor
		{
			get
			{
				return FXAdESProcessor;
			}
			set
			{
				FXAdESProcessor = value;
			}
		}
		/// <summary>
		/// Setting goes through SetCanonicalizationMethod, which rejects 0.
		/// </summary>
		public short CanonicalizationMethod
		{
			get
			{
				return FCanonicalizationMethod;
			}
			set
			{
				var self = this;
				self.SetCanonicalizationMethod(value);
			}
		}
		/// <summary>
		/// Read by InternalSaveSignature to decide where the signature goes; no value is checked
		/// when it is set.
		/// </summary>
		public short SignatureType
		{
			get
			{
				return FSignatureType;
			}
			set
			{
				FSignatureType = value;
			}
		}
		public short SignatureCompliance
		{
			get
			{
				return FSignatureCompliance;
			}
			set
			{
				FSignatureCompliance = value;
			}
		}
		/// <summary>
		/// 1 selects HMAC signing with MACMethod, and other values use SignatureMethod with key
		/// material; async mode accepts only 0.
		/// </summary>
		public short SignatureMethodType
		{
			get
			{
				return FSignatureMethodType;
			}
			set
			{
				FSignatureMethodType = value;
			}
		}
		public short MACMethod
		{
			get
			{
				return FMACMethod;
			}
			set
			{
				FMACMethod = value;
			}
		}
		public short SignatureMethod
		{
			get
			{
				return FSignatureMethod;
			}
			set
			{
				FSignatureMethod = value;
			}
		}
		public bool IncludeKey
		{
			get
			{
				return FIncludeKey;
			}
			set
			{
				FIncludeKey = value;
			}
		}
		public string KeyName
		{
			get
			{
				return FKeyName;
			}
			set
			{
				FKeyName = value;
			}
		}
		public string EnvelopingObjectID
		{
			get
			{
				return FEnvelopingObjectID;
			}
			set
			{
				FEnvelopingObjectID = value;
			}
		}
	}
}
