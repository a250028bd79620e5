/*
 * Reads and writes an XML digital signature element (a `Signature` in the XML-DSig namespace, or
 * an EBICS H003 `AuthSignature`) with its SignedInfo, SignatureValue, KeyInfo and Object children,
 * plus XAdES qualifying properties. LoadFromXML clears the instance and rebuilds each part from a
 * DOM element. QualifyingProperties and QualifyingPropertiesReference elements found inside the
 * first Object that has them are lifted out of that Object's data list. SaveToXML builds the
 * element in a fixed order and, when qualifying properties are present, calls
 * SetSignaturePropertiesReference. That call builds the SignedInfo reference to SignedProperties
 * and refreshes its digest once SignedProperties sits in the output document, before SignedInfo is
 * written.
 */
using System;
using System.Runtime.InteropServices;
using SBXMLCore;
using SBXMLSec;
using SBXMLAdES;
using SBXMLDefs;
using SBUtils;
using TElCustomCryptoProvider = SBCryptoProv.TElCustomCryptoProvider;
using TElCustomCryptoProviderManager = SBCryptoProv.TElCustomCryptoProviderManager;

namespace SBXMLSig
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto), ComVisible(true)]
	public class TElXMLSignature : TElXMLCustomElement, IDisposable
	{
		/// <summary>
		/// Passed as a XAdES version; SetSignaturePropertiesReference treats this version
		/// specially, counting its own properties only when SignedProperties is non-empty.
		/// </summary>
		private const short XAdESVersion111 = 1;

		/// <summary>
		/// Version given to qualifying properties that GetQualifyingProperties creates on demand.
		/// </summary>
		private const short XAdESVersion132 = 3;

		protected internal bool FDisposed;

		protected internal string FID;

		protected internal SBXMLSec.TElXMLKeyInfo FKeyInfo;

		protected internal TElXMLSignedInfo FSignedInfo;

		protected internal TElXMLSignatureValue FSignatureValue;

		protected internal TElXMLObjectList FObjects;

		protected internal string FSignaturePrefix;

		/// <summary>
		/// Zero writes a `Signature` element; 1 is set when an EBICS `AuthSignature` is loaded and
		/// makes SaveToXML emit that element instead.
		/// </summary>
		protected internal short FSignatureCompliance;

		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;

		protected internal TElXMLQualifyingProperties FQualifyingProperties;

		protected internal TElXMLQualifyingPropertiesReferenceList FQualifyingPropertiesReferences;

		/// <summary>
		/// Lazily creates KeyInfo and hands it the crypto provider manager current at that moment;
		/// a manager assigned later is not copied into an existing KeyInfo.
		/// </summary>
		protected internal SBXMLSec.TElXMLKeyInfo GetKeyInfo()
		{
			if (this.FKeyInfo == null)
			{
				this.FKeyInfo = new SBXMLSec.TElXMLKeyInfo();
				this.FKeyInfo.CryptoProviderManager = this.FCryptoProviderManager;
			}
			return this.FKeyInfo;
		}

		protected internal TElXMLObjectList GetObjects()
		{
			if (this.FObjects == null)
				this.FObjects = new TElXMLObjectList();
			return this.FObjects;
		}

		/// <summary>
		/// Merely reading the QualifyingProperties property creates this object, which makes
		/// SaveToXML emit an Object element and call SetSignaturePropertiesReference.
		/// </summary>
		protected internal TElXMLQualifyingProperties GetQualifyingProperties()
		{
			if (this.FQualifyingProperties == null)
				this.FQualifyingProperties = new TElXMLQualifyingProperties(XAdESVersion132);
			return this.FQualifyingProperties;
		}

		/// <summary>
		/// Builds the reference to the SignedProperties element and stores it in
		/// SignedInfo.FSigPropRef, with or without a digest. SignedProperties may come from this
		/// signature's own qualifying properties or from exactly one loaded
		/// QualifyingPropertiesReference.
		/// </summary>
		protected internal void SetSignaturePropertiesReference(bool CalculateDigest, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			TElXMLSignature self = this;
			bool FoundElement;
			int i;
			SBXMLSec.TElXMLReference TempRef = null;
			object TempObj;
			// Nothing to reference: no own properties and no loaded references.
			if (this.FQualifyingProperties == null && this.FQualifyingPropertiesReferences.Count == 0)
				return;
			FoundElement = false;
			// Own properties count unless they are version 1.1.1 with an empty SignedProperties;
			// for example, a 1.3.2 object counts even when its SignedProperties is empty.
			if (this.FQualifyingProperties != null && (this.FQualifyingProperties.XAdESVersion != XAdESVersion111 || !this.FQualifyingProperties.SignedProperties.IsEmpty()))
				FoundElement = true;
			// Every loaded reference whose resolved QualifyingProperties has a SignedProperties
			// child also counts; a second hit from any source throws.
			for (i = 0; i <= this.FQualifyingPropertiesReferences.Count-1; i++)
			{
				if (this.FQualifyingPropertiesReferences[i].QualifyingProperties != null)
					if (SBXMLUtils.__Global.FindChildElementByLocalName(this.FQualifyingPropertiesReferences[i].QualifyingProperties, "SignedProperties") != null)
					{
						if (FoundElement)
							throw new EElXMLSecurityError("SignatureProperties element exist in more than one QualifyingProperties.");
						FoundElement = true;
					}
			}
			if (!FoundElement)
				throw new EElXMLSecurityError("SignatureProperties element doesn't exist in QualifyingProperties.");
			if (this.FQualifyingProperties != null && !this.FQualifyingProperties.IsEmpty())
			{
				// The qualifying properties must target the signature, so an empty Id is replaced
				// by a random one such as "Signature-12345". It is also written onto the element
				// already bound, if any.
				if ((((object)this.FID) == null ? 0 : this.FID.Length) == 0)
				{
					this.FID = string.Concat("Signature-", SBUtils.__Global.IntToStr((int)(SBUtils.__Global.SBRndGenerate(2147483647u))));
					if (this.FXMLElement != null)
						this.FXMLElement["Id"] = this.FID;
				}
				// An existing Target is kept; otherwise it becomes "#" plus the Id, for example
				// "#Signature-12345".
				if ((((object)this.FQualifyingProperties.Target) == null ? 0 : this.FQualifyingProperties.Target.Length) == 0)
				{
					this.FQualifyingProperties.Target = string.Concat("#", this.FID);
				}
			}
			TempRef = new SBXMLSec.TElXMLReference();
			try
			{
				// Same test as for FoundElement, so this branch runs exactly when the own
				// properties were the ones counted.
				if (this.FQualifyingProperties != null && (this.FQualifyingProperties.XAdESVersion != XAdESVersion111 || !this.FQualifyingProperties.SignedProperties.IsEmpty()))
				{
					// SignedProperties is serialized into a throwaway document under a root that
					// carries the signature prefix declarations. The canonical UTF-8 bytes become
					// the reference's URIData.
					TElXMLDOMDocument TempDocument = new TElXMLDOMDocument();
					TElXMLDOMElement RootElement = TempDocument.CreateElement(" ");
					SBXMLUtils.__Global.AddPrefixes(RootElement, this.FSignaturePrefix, "http://www.w3.org/2000/09/xmldsig#");
					try
					{
						string SignedPropertiesID = this.FQualifyingProperties.SignedProperties.ID;
						if (((SignedPropertiesID == null) ? 0 : SignedPropertiesID.Length) == 0)
						{
							// A missing SignedProperties Id is generated and stored back so the
							// "#Id" URI resolves.
							SignedPropertiesID = string.Concat("SignedProperties-", SBUtils.__Global.IntToStr((int)(SBUtils.__Global.SBRndGenerate(2147483647u))));
							this.FQualifyingProperties.SignedProperties.ID = SignedPropertiesID;
						}
						TempRef.RefType = SBXMLAdES.__Global.GetXAdESReferenceType(this.FQualifyingProperties.XAdESVersion);
						TempRef.URI = string.Concat("#", SignedPropertiesID);
						TElXMLDOMElement SignedPropertiesElement = this.FQualifyingProperties.SignedProperties.SaveToXML(TempDocument);
						RootElement.AppendChild(SignedPropertiesElement);
						string CanonicalXML = SignedPropertiesElement.GetOuterXMLCanonical((short)1);
						TempRef.URIData = SBUtils.__Global.StrToUTF8(CanonicalXML);
					}
					finally
					{
						// The temporary root is freed before its document.
						TempObj = RootElement;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						RootElement = TempObj as TElXMLDOMElement;
						TempObj = TempDocument;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						TempDocument = TempObj as TElXMLDOMDocument;
					}
				}
				else
				{
					for (i = 0; i <= this.FQualifyingPropertiesReferences.Count-1; i++)
					{
						if (this.FQualifyingPropertiesReferences[i].QualifyingProperties != null && SBXMLUtils.__Global.FindChildElementByLocalName(this.FQualifyingPropertiesReferences[i].QualifyingProperties, "SignedProperties") != null)
						{
							// For a loaded reference, the reference type follows the namespace of
							// that QualifyingProperties, and the reference points at the live DOM
							// node rather than at copied bytes.
							TempRef.RefType = SBXMLAdES.__Global.GetXAdESReferenceType(SBXMLAdES.__Global.GetXAdESVersion(this.FQualifyingPropertiesReferences[i].QualifyingProperties.NamespaceURI));
							TempRef.URINode = SBXMLUtils.__Global.FindChildElementByLocalName(this.FQualifyingPropertiesReferences[i].QualifyingProperties, "SignedProperties");
							// A missing Id is generated and written onto the DOM node itself, so
							// the URI matches what is in the document.
							string SignedPropertiesID = (TempRef.URINode as TElXMLDOMElement)["Id"];
							if (((SignedPropertiesID == null) ? 0 : SignedPropertiesID.Length) == 0)
							{
								SignedPropertiesID = string.Concat("SignedProperties-", SBUtils.__Global.IntToStr((int)(SBUtils.__Global.SBRndGenerate(2147483647u))));
								(TempRef.URINode as TElXMLDOMElement)["Id"] = SignedPropertiesID;
							}
							TempRef.URI = string.Concat("#", SignedPropertiesID);
							// Only the reference whose loaded QualifyingProperties hold
							// SignedProperties is used. The check above guarantees that a
							// SignedProperties element exists in exactly one of them.
							break;
						}
					}
				}
				// SaveToXML passes false here and computes the digest itself after
				// SignedProperties is placed in the output document.
				if (CalculateDigest)
				{
					TempRef.UpdateDigestValue(Manager, Prov);
				}
			}
			catch
			{
				// On any failure the half-built reference is freed and the exception rethrown,
				// leaving FSigPropRef unchanged.
				TempObj = TempRef;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				TempRef = TempObj as SBXMLSec.TElXMLReference;
				throw;
			}
			self.SignedInfo.FSigPropRef = TempRef;
		}

		/// <summary>
		/// Frees every owned part once; FDisposed makes later calls do nothing. When Disposing is
		/// false only the flag is set.
		/// </summary>
		protected virtual void Dispose(bool Disposing)
		{
			if (!this.FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object TempObj;
						TempObj = this.FKeyInfo;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						this.FKeyInfo = TempObj as SBXMLSec.TElXMLKeyInfo;
						TempObj = this.FObjects;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						this.FObjects = TempObj as TElXMLObjectList;
						TempObj = this.FSignatureValue;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						this.FSignatureValue = TempObj as TElXMLSignatureValue;
						TempObj = this.FSignedInfo;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						this.FSignedInfo = TempObj as TElXMLSignedInfo;
						TempObj = this.FQualifyingProperties;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						this.FQualifyingProperties = TempObj as TElXMLQualifyingProperties;
						TempObj = this.FQualifyingPropertiesReferences;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						this.FQualifyingPropertiesReferences = TempObj as TElXMLQualifyingPropertiesReferenceList;
					}
					this.FDisposed = true;
				}
				finally
				{
				}
			}
		}

		/// <summary>
		/// SignedInfo, SignatureValue and the reference list always exist after construction;
		/// KeyInfo, Objects and QualifyingProperties are created on first access.
		/// </summary>
		public TElXMLSignature() : base()
		{
			this.FSignedInfo = new TElXMLSignedInfo();
			this.FSignatureValue = new TElXMLSignatureValue();
			this.FQualifyingPropertiesReferences = new TElXMLQualifyingPropertiesReferenceList();
			this.FSignaturePrefix = "ds";
			this.FSignatureCompliance = 0;
			this.FDisposed = false;
		}

		public virtual void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Lazily created parts are freed and set to null, and the getters rebuild them on demand.
		/// SignedInfo and SignatureValue are cleared in place. SignaturePrefix and
		/// CryptoProviderManager keep their values.
		/// </summary>
		public override void Clear()
		{
			object TempObj;
			base.Clear();
			this.FID = "";
			this.FSignedInfo.Clear();
			this.FSignatureValue.Clear();
			this.FSignatureCompliance = 0;
			TempObj = this.FKeyInfo;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			this.FKeyInfo = TempObj as SBXMLSec.TElXMLKeyInfo;
			TempObj = this.FObjects;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			this.FObjects = TempObj as TElXMLObjectList;
			TempObj = this.FQualifyingProperties;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			this.FQualifyingProperties = TempObj as TElXMLQualifyingProperties;
			this.FQualifyingPropertiesReferences.Clear();
		}

		public bool IsEmpty()
		{
			// Null KeyInfo, SignatureValue or Objects count as empty. SignedInfo is read directly
			// and must not be null. Qualifying properties and references are not considered.
			return (((object)this.FID) == null ? 0 : this.FID.Length) == 0 && (this.FKeyInfo != null ? this.FKeyInfo.IsEmpty() : true) && this.FSignedInfo.IsEmpty() && (this.FSignatureValue != null ? this.FSignatureValue.IsEmpty() : true) && (this.FObjects != null ? this.FObjects.Count == 0 : true);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLSignature self = this;
			TElXMLDOMElement ChildEl = null;
			TElXMLDOMNode ObjectNode = null;
			TElXMLDOMNode TempNode = null;
			bool ElementRemoved;
			TElXMLObject TempObject = null;
			TElXMLQualifyingPropertiesReference TempRef = null;
			object TempObj;
			// Clearing happens before the null check, so a null Element still leaves the instance
			// cleared.
			this.Clear();
			if (Element == null)
				throw new EElXMLSecurityError("No XML element available.");
			this.FSignatureCompliance = 0;
			// A `Signature` is accepted if either its namespace is XML-DSig or its prefix is "ds";
			// otherwise only EBICS H003 `AuthSignature` is allowed.
			if (Element.LocalName != "Signature" || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds"))
			{
				if (Element.LocalName == "AuthSignature" && Element.NamespaceURI == "http://www.ebics.org/H003")
				{
					this.FSignatureCompliance = 1;
				}
				else
					throw new EElXMLSecurityError("Invalid XML element.");
			}
			// Binding the source element lets later calls such as SetSignaturePropertiesReference
			// write an Id onto it.
			this.FXMLElement = Element;
			this.FID = Element["Id"];
			ChildEl = (TElXMLDOMElement)SBXMLSec.__Global.FindChildElementSig(Element, "SignedInfo");
			if (ChildEl != null)
			{
				self.SignedInfo.LoadFromXML(ChildEl);
			}
			ChildEl = (TElXMLDOMElement)SBXMLSec.__Global.FindChildElementSig(Element, "SignatureValue");
			if (ChildEl != null)
			{
				self.SignatureValue.LoadFromXML(ChildEl);
			}
			ChildEl = (TElXMLDOMElement)SBXMLSec.__Global.FindChildElementSig(Element, "KeyInfo");
			if (ChildEl != null)
			{
				self.KeyInfo.LoadFromXML(ChildEl);
			}
			ObjectNode = Element.FirstChild;
			int Index;
			while (true)
			{
				if (ObjectNode == null)
					break;
				// NodeType 1 is a DOM element node; every ds:Object child is loaded in document
				// order.
				if (ObjectNode.NodeType == 1 && ObjectNode.LocalName == "Object" && (ObjectNode.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#" || ObjectNode.Prefix == "ds"))
				{
					TempObject = new TElXMLObject();
					Index = 0;
					ElementRemoved = false;
					try
					{
						TempObject.LoadFromXML(ObjectNode as TElXMLDOMElement);
						// Only Objects read before any qualifying properties or reference was
						// found are scanned. Once one Object yields them, the XAdES elements of
						// later Objects stay as ordinary object data.
						if (this.FQualifyingProperties == null && this.FQualifyingPropertiesReferences.Count == 0)
						{
							Index = 0;
							while (Index < TempObject.DataList.Count)
							{
								if (TempObject.DataList[Index] is TElXMLDOMElement)
								{
									ChildEl = TempObject.DataList[Index] as TElXMLDOMElement;
									TempNode = ObjectNode.FirstChild;
									// The DataList entry is matched to the first child of the
									// Object node with the same local name and namespace URI;
									// entries with no such child are skipped.
									while (TempNode != null && (TempNode.LocalName != ChildEl.LocalName || TempNode.NamespaceURI != ChildEl.NamespaceURI))
									{
										TempNode = TempNode.NextSibling;
									}
									if (TempNode == null || !(TempNode is TElXMLDOMElement))
									{
										Index++;
										continue;
									}
									ChildEl = TempNode as TElXMLDOMElement;
									ElementRemoved = false;
									if ((ChildEl.NamespaceURI == "http://uri.etsi.org/01903/v1.1.1#" || ChildEl.NamespaceURI == "http://uri.etsi.org/01903/v1.2.2#" || ChildEl.NamespaceURI == "http://uri.etsi.org/01903/v1.3.2#") && ChildEl.LocalName == "QualifyingProperties")
									{
										// A second non-empty QualifyingProperties within the
										// scanned Object is rejected.
										if (this.FQualifyingProperties != null && !this.FQualifyingProperties.IsEmpty())
											throw new EElXMLSecurityError("Too many QualifyingProperties elements.");
										this.FQualifyingProperties = new TElXMLQualifyingProperties(SBXMLAdES.__Global.GetXAdESVersion(ChildEl.NamespaceURI));
										self.QualifyingProperties.LoadFromXML(ChildEl);
										ElementRemoved = true;
									}
									else if ((ChildEl.NamespaceURI == "http://uri.etsi.org/01903/v1.1.1#" || ChildEl.NamespaceURI == "http://uri.etsi.org/01903/v1.2.2#" || ChildEl.NamespaceURI == "http://uri.etsi.org/01903/v1.3.2#") && ChildEl.LocalName == "QualifyingPropertiesReference")
									{
										TempRef = new TElXMLQualifyingPropertiesReference(SBXMLAdES.__Global.GetXAdESVersion(ChildEl.NamespaceURI));
										try
										{
											TempRef.LoadFromXML(ChildEl);
											this.FQualifyingPropertiesReferences.Add(TempRef);
											ElementRemoved = true;
										}
										catch
										{
											TempObj = TempRef;
											SBUtils.__Global.FreeAndNil(ref TempObj);
											TempRef = TempObj as TElXMLQualifyingPropertiesReference;
											throw;
										}
									}
									// Lifted elements leave the DataList; the index is not
									// advanced because RemoveAt shifts the next entry into this
									// slot.
									if (ElementRemoved)
									{
										TempObject.DataList[Index] = null;
										TempObject.DataList.RemoveAt(Index);
										continue;
									}
								}
								Index++;
							}
						}
						// An Object left with no data, for example one that held only
						// QualifyingProperties, is freed instead of being kept in Objects.
						if (TempObject.IsEmpty())
						{
							TempObj = TempObject;
							SBUtils.__Global.FreeAndNil(ref TempObj);
							TempObject = TempObj as TElXMLObject;
						}
						else
							self.Objects.Add(TempObject);
					}
					catch
					{
						// A failed Object load frees the partly built object and rethrows.
						TempObj = TempObject;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						TempObject = TempObj as TElXMLObject;
						throw;
					}
				}
				ObjectNode = ObjectNode.NextSibling;
			}
		}

		/// <summary>
		/// Children are appended as SignatureValue, KeyInfo, the qualifying-properties Object, then
		/// other Objects. SignedInfo is inserted at the front last, so it carries the
		/// SignedProperties digest computed in between.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLSignature self = this;
			TElXMLDOMElement ChildEl = null;
			TElXMLDOMElement Result = null;
			TElXMLDOMElement TempEl = null;
			int i;
			if (Document == null)
				throw new EElXMLSecurityError("No XML document available.");
			if (this.FSignatureCompliance == 1)
			{
				Result = Document.CreateElementNS("http://www.ebics.org/H003", "AuthSignature");
			}
			else
				Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Signature");
			// Bound before SetSignaturePropertiesReference may run, so an Id it generates is
			// written onto this new element too.
			this.FXMLElement = Result;
			SBXMLUtils.__Global.AddPrefixes(Result, this.FSignaturePrefix, "http://www.w3.org/2000/09/xmldsig#");
			if (((((object)this.FID) == null ? 0 : this.FID.Length) > 0))
				Result["Id"] = this.FID;
			try
			{
				if (Formatter != null)
					Formatter.AppendElement(Result, (TElXMLCustomElement)this.FSignatureValue, Document);
				else
					Result.AppendChild(this.FSignatureValue.SaveToXML(Document));
				if (this.FKeyInfo != null && !(this.FKeyInfo.IsEmpty()))
				{
					if (Formatter != null)
						Formatter.AppendElement(Result, (TElXMLCustomElement)this.FKeyInfo, Document);
					else
						Result.AppendChild(this.FKeyInfo.SaveToXML(Document));
				}
				if (this.FQualifyingProperties != null || this.FQualifyingPropertiesReferences.Count > 0)
				{
					// A reference already built, for example by signing code, is reused; otherwise
					// one is built without a digest.
					if (self.SignedInfo.FSigPropRef == null)
						self.SetSignaturePropertiesReference(false, null, null);
					ChildEl = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Object");
					// Result is pushed as the parent context while children go into the Object
					// element, which is not yet attached; Pop restores it before the Object is
					// appended.
					if (Formatter != null)
						Formatter.Push(Result);
					if (this.FQualifyingProperties != null && !this.FQualifyingProperties.IsEmpty())
					{
						if (Formatter != null)
							Formatter.AppendElement(ChildEl, (TElXMLCustomElement)this.FQualifyingProperties, Document);
						else
						{
							TempEl = this.FQualifyingProperties.SaveToXML(Document);
							ChildEl.AppendChild(TempEl);
						}
					}
					// Loaded QualifyingPropertiesReference elements are written back into the same
					// Object, after the own QualifyingProperties.
					for (int RefIndex = 0; RefIndex <= this.FQualifyingPropertiesReferences.Count-1; RefIndex++)
					{
						if (Formatter != null)
							Formatter.AppendElement(ChildEl, (TElXMLCustomElement)this.FQualifyingPropertiesReferences[RefIndex], Document);
						else
						{
							TempEl = this.FQualifyingPropertiesReferences[RefIndex].SaveToXML(Document);
							ChildEl.AppendChild(TempEl);
						}
					}
					if (Formatter != null)
					{
						Formatter.Pop();
						Formatter.AppendElement(Result, ChildEl);
					}
					else
						Result.AppendChild(ChildEl);
					// Once SignedProperties exists in Document, the reference switches from the
					// earlier canonical bytes to that element. Its digest is recomputed with this
					// signature's provider manager.
					if (this.FQualifyingProperties != null && !this.FQualifyingProperties.IsEmpty())
					{
						TempEl = this.FQualifyingProperties.SignedProperties.XMLElement;
						if (TempEl != null)
						{
							this.FSignedInfo.FSigPropRef.URIData = SBUtils.__Global.EmptyArray;
							this.FSignedInfo.FSigPropRef.URINode = TempEl;
							this.FSignedInfo.FSigPropRef.UpdateDigestValue(this.FCryptoProviderManager, null);
						}
					}
				}
				if (this.FObjects != null)
				{
					for (i = 0; i <= this.FObjects.Count-1; i++)
					{
						// Null or empty entries in Objects are skipped.
						if (this.FObjects[i] != null && !(this.FObjects[i].IsEmpty()))
						{
							if (Formatter != null)
								Formatter.AppendElement(Result, (TElXMLCustomElement)this.FObjects[i], Document);
							else
								Result.AppendChild(this.FObjects[i].SaveToXML(Document));
						}
					}
				}
				if (Formatter != null)
					Formatter.InsertBefore(Result, Result.FirstChild, this.FSignedInfo, Document);
				else
					Result.InsertBefore(this.FSignedInfo.SaveToXML(Document), Result.FirstChild);
			}
			catch
			{
				// On failure the partly built element is freed and the exception rethrown.
				object TempObj;
				TempObj = Result;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Result = TempObj as TElXMLDOMElement;
				throw;
			}
			return Result;
		}

		public string ID
		{
			get
			{
				return this.FID;
			}
			set
			{
				this.FID = value;
			}
		}

		public TElXMLSignedInfo SignedInfo
		{
			get
			{
				return this.FSignedInfo;
			}
			set
			{
				this.FSignedInfo = value;
			}
		}

		public TElXMLSignatureValue SignatureValue
		{
			get
			{
				return this.FSignatureValue;
			}
			set
			{
				this.FSignatureValue = value;
			}
		}

		/// <summary>
		/// The getter creates KeyInfo on demand; assigning replaces the field without freeing the
		/// previous KeyInfo.
		/// </summary>
		public SBXMLSec.TElXMLKeyInfo KeyInfo
		{
			get
			{
				return this.GetKeyInfo();
			}
			set
			{
				this.FKeyInfo = value;
			}
		}

		/// <summary>
		/// The getter creates the list on demand, so reading Objects makes IsEmpty check its count.
		/// </summary>
		public TElXMLObjectList Objects
		{
			get
			{
				return this.GetObjects();
			}
			set
			{
				this.FObjects = value;
			}
		}

		public string SignaturePrefix
		{
			get
			{
				return this.FSignaturePrefix;
			}
			set
			{
				this.FSignaturePrefix = value;
			}
		}

		/// <summary>
		/// Changing this after loading switches the element SaveToXML writes between `Signature`
		/// (0) and `AuthSignature` (1).
		/// </summary>
		public short SignatureCompliance
		{
			get
			{
				return this.FSignatureCompliance;
			}
			set
			{
				this.FSignatureCompliance = value;
			}
		}

		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return this.FCryptoProviderManager;
			}
			set
			{
				this.FCryptoProviderManager = value;
			}
		}

		public TElXMLQualifyingProperties QualifyingProperties
		{
			get
			{
				return this.GetQualifyingProperties();
			}
			set
			{
				this.FQualifyingProperties = value;
			}
		}

		/// <summary>
		/// No setter; the list is created in the constructor and freed on Dispose, and Clear only
		/// empties it.
		/// </summary>
		public TElXMLQualifyingPropertiesReferenceList QualifyingPropertiesReferences
		{
			get
			{
				return this.FQualifyingPropertiesReferences;
			}
		}
	}
}
