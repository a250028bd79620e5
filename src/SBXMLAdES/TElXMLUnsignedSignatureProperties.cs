/*
 * Models an element that holds an XAdES signature's unsigned properties: counter signatures,
 * timestamp lists, complete and attribute certificate and revocation references and values, and
 * archive timestamp data, which it converts to and from a DOM element. The constructor picks
 * timestamp list types by XAdES version and sets the form to A. Clear frees the reference and
 * value objects back to null and empties the lists. LoadFromXML calls Clear, fills members through
 * the lazy getters as matching children appear, and then infers XAdESForm from which members ended
 * up present. SaveToXML and IsEmpty walk the forms from the current XAdESForm downward, so the
 * form decides which members are written or counted, while the version decides which properties
 * exist at all.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;

namespace SBXMLAdES
{

using SB_NS = TElXMLUnsignedSignatureProperties;
using SB_BASE_NS = TElXMLAdESElement;

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public partial class TElXMLUnsignedSignatureProperties : TElXMLAdESElement
	{

	#region Constructors and Destructors

		/// <summary>
		/// Passes version, element name and the 1.4.1 support flag to the base, then builds the
		/// counter signature list and four timestamp lists whose type depends on FVersion. Only
		/// 1.3.2 and 1.4.1 also get the 1.4.1 archive list and the validation data list, so those
		/// stay null for 1.1.1 and 1.2.2. A version outside the four constants leaves every
		/// timestamp list null, which is why later code checks each one for null.
		/// </summary>
		public TElXMLUnsignedSignatureProperties(short AVersion, string AName, bool SupportedV141)
			: base(AVersion, AName, SupportedV141)
		{
			FID = "";
			FCounterSignatures = new TElXMLCounterSignatureList();
			switch (FVersion)
			{
				case XAdESVersion111:
					FSignatureTimestamps = new TElXMLTimestampList();
					FSigAndRefsTimestamps = new TElXMLTimestampList();
					FRefsOnlyTimestamps = new TElXMLTimestampList();
					FArchiveTimestamps = new TElXMLTimestampList();
					break;
				case XAdESVersion122:
					FSignatureTimestamps = new TElXMLTimestampList_v1_2_2();
					FSigAndRefsTimestamps = new TElXMLTimestampList_v1_2_2();
					FRefsOnlyTimestamps = new TElXMLTimestampList_v1_2_2();
					FArchiveTimestamps = new TElXMLTimestampList_v1_2_2();
					break;
				case XAdESVersion132:
				case XAdESVersion141:
					FSignatureTimestamps = new TElXMLGenericTimestampList();
					FSigAndRefsTimestamps = new TElXMLGenericTimestampList();
					FRefsOnlyTimestamps = new TElXMLGenericTimestampList();
					FArchiveTimestamps = new TElXMLGenericTimestampList();
					FArchiveTimestampsV141 = new TElXMLGenericTimestampList();
					FTimeStampValidationDataList = new TElXMLTimeStampValidationDataList();
					break;
			}
			// Goes through the setter, and form A passes its checks for every version, so
			// construction does not throw here. Starting at A means IsEmpty and SaveToXML consider
			// every member until a caller or LoadFromXML lowers the form.
			XAdESForm = XAdESFormA;
		}

	#endregion Constructors and Destructors

		/// <summary>
		/// Resets to the state right after construction. The eight reference and value objects are
		/// freed and nulled, so the next getter call creates a fresh empty one. The list objects
		/// are kept and only emptied, because their version-specific types were fixed by the
		/// constructor.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FID = "";
			FCounterSignatures.Clear();
			{
				// Each block routes the field through an object local because FreeAndNil takes a
				// ref object parameter; the cast stores whatever the call leaves in the local back
				// into the typed field.
				object __TempObject = FAttrAuthoritiesCertValues;
				SBUtils.__Global.FreeAndNil(ref __TempObject);
				FAttrAuthoritiesCertValues = __TempObject as TElXMLCertificateValues;
			}
			{
				object __TempObject = FAttributeCertificateRefs;
				SBUtils.__Global.FreeAndNil(ref __TempObject);
				FAttributeCertificateRefs = __TempObject as TElXMLCompleteCertificateRefs;
			}
			{
				object __TempObject = FAttributeRevocationRefs;
				SBUtils.__Global.FreeAndNil(ref __TempObject);
				FAttributeRevocationRefs = __TempObject as TElXMLCompleteRevocationRefs;
			}
			{
				object __TempObject = FAttributeRevocationValues;
				SBUtils.__Global.FreeAndNil(ref __TempObject);
				FAttributeRevocationValues = __TempObject as TElXMLRevocationValues;
			}
			{
				object __TempObject = FCompleteCertificateRefs;
				SBUtils.__Global.FreeAndNil(ref __TempObject);
				FCompleteCertificateRefs = __TempObject as TElXMLCompleteCertificateRefs;
			}
			{
				object __TempObject = FCompleteRevocationRefs;
				SBUtils.__Global.FreeAndNil(ref __TempObject);
				FCompleteRevocationRefs = __TempObject as TElXMLCompleteRevocationRefs;
			}
			{
				object __TempObject = FCertificateValues;
				SBUtils.__Global.FreeAndNil(ref __TempObject);
				FCertificateValues = __TempObject as TElXMLCertificateValues;
			}
			{
				object __TempObject = FRevocationValues;
				SBUtils.__Global.FreeAndNil(ref __TempObject);
				FRevocationValues = __TempObject as TElXMLRevocationValues;
			}
			// The null checks cover lists the constructor did not create, such as the two 1.4.1
			// lists under 1.1.1 or 1.2.2.
			if (FSignatureTimestamps != null)
			{
				FSignatureTimestamps.Clear();
			}
			if (FSigAndRefsTimestamps != null)
			{
				FSigAndRefsTimestamps.Clear();
			}
			if (FRefsOnlyTimestamps != null)
			{
				FRefsOnlyTimestamps.Clear();
			}
			if (FArchiveTimestamps != null)
			{
				FArchiveTimestamps.Clear();
			}
			if (FArchiveTimestampsV141 != null)
			{
				FArchiveTimestampsV141.Clear();
			}
			if (FTimeStampValidationDataList != null)
			{
				FTimeStampValidationDataList.Clear();
			}
			// Restores the default form; without this, a form lowered by an earlier load would
			// carry over to the next use.
			XAdESForm = XAdESFormA;
		}

		/// <summary>
		/// Starts from the current form and falls through each lower form in turn, adding that
		/// form's members to the test; each block reassigns Form so that the next block runs.
		/// </summary>
		public override bool IsEmpty()
		{
			short Form = XAdESForm;
			// A non-empty ID alone makes the element non-empty at every form.
			var Empty = string.IsNullOrEmpty(FID);
			// Example: with form X (6), the A and XL blocks are skipped, then the two X timestamp
			// lists, the C references and the signature timestamps are tested. With Basic, BES or
			// EPES no block runs, and only the ID and the counter signatures count.
			if (Form == XAdESFormA)
			{
				Empty = Empty && (FArchiveTimestamps == null || FArchiveTimestamps.Count == 0);
				Form = XAdESFormXL;
			}
			if (Form == XAdESFormXL)
			{
				Empty = Empty && (FCertificateValues == null || FCertificateValues.IsEmpty()) && (FRevocationValues == null || FRevocationValues.IsEmpty()) && (FAttrAuthoritiesCertValues == null || FAttrAuthoritiesCertValues.IsEmpty()) && (FAttributeRevocationValues == null || FAttributeRevocationValues.IsEmpty());
				Form = XAdESFormX;
			}
			if (Form == XAdESFormX)
			{
				Empty = Empty && (FSigAndRefsTimestamps == null || FSigAndRefsTimestamps.Count == 0) && (FRefsOnlyTimestamps == null || FRefsOnlyTimestamps.Count == 0);
				Form = XAdESFormC;
			}
			if (Form == XAdESFormC)
			{
				Empty = Empty && (FCompleteCertificateRefs == null || FCompleteCertificateRefs.IsEmpty()) && (FCompleteRevocationRefs == null || FCompleteRevocationRefs.IsEmpty()) && (FAttributeCertificateRefs == null || FAttributeCertificateRefs.IsEmpty()) && (FAttributeRevocationRefs == null || FAttributeRevocationRefs.IsEmpty());
				Form = XAdESFormT;
			}
			if (Form == XAdESFormT)
			{
				Empty = Empty && (FSignatureTimestamps == null || FSignatureTimestamps.Count == 0);
			}
			// Counter signatures are checked outside the cascade because SaveToXML writes them at
			// every form.
			return Empty && FCounterSignatures.Count == 0;
		}

		/// <summary>
		/// Replaces the whole contents from Element. State is cleared first, so a call that throws
		/// on a missing or wrong element leaves the object empty rather than holding older data.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
			{
				throw new EElXMLAdESError("No XML element available.");
			}
			// The local name is compared ignoring case, while the namespace must match
			// FNamespaceURI exactly.
			if (!(((Element) is TElXMLDOMElement) && SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName)) || Element.NamespaceURI != FNamespaceURI)
			{
				throw new EElXMLAdESError("Invalid XML element.");
			}
			FXMLElement = Element;
			// 1.1.1 and 1.2.2 read no Id attribute, matching SetID, which refuses those versions.
			if (FVersion == XAdESVersion111 || FVersion == XAdESVersion122)
			{
				FID = "";
			}
			else
			{
				FID = Element["Id"];
			}
			// Reading through the property getters creates each member only when its child element
			// is found. The form inference at the end relies on this, since it treats a non-null
			// member as present.
			TElXMLDOMElement ANode = SBXMLSec.__Global.FindChildElementXAdES(Element, "CompleteCertificateRefs", FNamespaceURI);
			if (ANode != null)
			{
				CompleteCertificateRefs.LoadFromXML(ANode);
			}
			ANode = SBXMLSec.__Global.FindChildElementXAdES(Element, "CompleteRevocationRefs", FNamespaceURI);
			if (ANode != null)
			{
				CompleteRevocationRefs.LoadFromXML(ANode);
			}
			// Attribute references are read only from 1.2.2 on, and attribute-authority values
			// only from 1.3.2 on. These version guards keep the getters from throwing for older
			// versions.
			if (FVersion != XAdESVersion111)
			{
				ANode = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttributeCertificateRefs", FNamespaceURI);
				if (ANode != null)
				{
					AttributeCertificateRefs.LoadFromXML(ANode);
				}
				ANode = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttributeRevocationRefs", FNamespaceURI);
				if (ANode != null)
				{
					AttributeRevocationRefs.LoadFromXML(ANode);
				}
			}
			ANode = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertificateValues", FNamespaceURI);
			if (ANode != null)
			{
				CertificateValues.LoadFromXML(ANode);
			}
			ANode = SBXMLSec.__Global.FindChildElementXAdES(Element, "RevocationValues", FNamespaceURI);
			if (ANode != null)
			{
				RevocationValues.LoadFromXML(ANode);
			}
			if (FVersion != XAdESVersion111 && FVersion != XAdESVersion122)
			{
				ANode = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttrAuthoritiesCertValues", FNamespaceURI);
				if (ANode != null)
				{
					AttrAuthoritiesCertValues.LoadFromXML(ANode);
				}
				ANode = SBXMLSec.__Global.FindChildElementXAdES(Element, "AttributeRevocationValues", FNamespaceURI);
				if (ANode != null)
				{
					AttributeRevocationValues.LoadFromXML(ANode);
				}
			}
			// This second pass walks all direct children in document order, so repeated timestamp
			// and counter-signature elements are appended in the order they appear. Node type 1 is
			// the DOM element type, so text and comments are skipped, and unrecognized names are
			// ignored.
			TElXMLDOMNode ChildNode = Element.FirstChild;
			while (ChildNode != null)
			{
				if (ChildNode.NodeType == 1)
				{
					string NodeName = SBUtils.__Global.LowerCase(ChildNode.LocalName);
					if (NodeName == "countersignature")
					{
						// If loading fails, the half-built counter signature is freed and the
						// exception rethrown, so the list holds only fully loaded items. Items
						// added before the failure remain, and the loop stops there.
						TElXMLCounterSignature CounterSignature = new TElXMLCounterSignature(FVersion);
						try
						{
							CounterSignature.LoadFromXML((ChildNode) as TElXMLDOMElement);
							FCounterSignatures.Add(CounterSignature);
						}
						catch
						{
							{
								object __TempObject = CounterSignature;
								SBUtils.__Global.FreeAndNil(ref __TempObject);
								CounterSignature = __TempObject as TElXMLCounterSignature;
							}
							throw ;
						}
					}
					else if (NodeName == "signaturetimestamp")
					{
						SBXMLAdES.__Global.LoadTimestamp(FSignatureTimestamps, (ChildNode) as TElXMLDOMElement, FVersion, "SignatureTimeStamp");
					}
					else if (NodeName == "sigandrefstimestamp")
					{
						SBXMLAdES.__Global.LoadTimestamp(FSigAndRefsTimestamps, (ChildNode) as TElXMLDOMElement, FVersion, "SigAndRefsTimeStamp");
					}
					else if (NodeName == "refsonlytimestamp")
					{
						SBXMLAdES.__Global.LoadTimestamp(FRefsOnlyTimestamps, (ChildNode) as TElXMLDOMElement, FVersion, "RefsOnlyTimeStamp");
					}
					else if (NodeName == "archivetimestamp")
					{
						// An archive timestamp in this element's own namespace goes to the main
						// list. One in the 1.4.1 namespace goes to the separate list, loaded as
						// version 1.4.1, and only when that list exists (1.3.2 and 1.4.1). When
						// the two namespaces are equal the first branch takes it, and one that
						// matches neither is dropped.
						if (ChildNode.NamespaceURI == FNamespaceURI)
						{
							SBXMLAdES.__Global.LoadTimestamp(FArchiveTimestamps, (ChildNode) as TElXMLDOMElement, FVersion, "ArchiveTimeStamp");
						}
						else if (FArchiveTimestampsV141 != null && ChildNode.NamespaceURI == "http://uri.etsi.org/01903/v1.4.1#")
						{
							SBXMLAdES.__Global.LoadTimestamp(FArchiveTimestampsV141, (ChildNode) as TElXMLDOMElement, XAdESVersion141, "ArchiveTimeStamp");
						}
					}
					else if (NodeName == "timestampvalidationdata" && ChildNode.NamespaceURI == "http://uri.etsi.org/01903/v1.4.1#" && FTimeStampValidationDataList != null)
					{
						// Validation data is accepted only in the 1.4.1 namespace and only when
						// its list exists; on failure it is freed and rethrown the same way as a
						// counter signature.
						TElXMLTimeStampValidationData TimeStampValidationData = new TElXMLTimeStampValidationData(XAdESVersion141);
						try
						{
							TimeStampValidationData.LoadFromXML((ChildNode) as TElXMLDOMElement);
							FTimeStampValidationDataList.Add(TimeStampValidationData);
						}
						catch
						{
							{
								object __TempObject = TimeStampValidationData;
								SBUtils.__Global.FreeAndNil(ref __TempObject);
								TimeStampValidationData = __TempObject as TElXMLTimeStampValidationData;
							}
							throw ;
						}
					}
				}
				ChildNode = ChildNode.NextSibling;
			}
			// Infers the form from the highest level with content, testing A first. Example: a
			// SignatureTimeStamp plus CompleteCertificateRefs with no values or later timestamps
			// gives C. Values and references count when their object is non-null, which after the
			// Clear above means their element was found, even if it was empty. Timestamps count
			// only by list size.
			if (FArchiveTimestampsV141 != null && FArchiveTimestampsV141.Count > 0)
			{
				XAdESForm = XAdESFormA;
			}
			else if (FArchiveTimestamps != null && FArchiveTimestamps.Count > 0)
			{
				XAdESForm = XAdESFormA;
			}
			else if (FCertificateValues != null || FRevocationValues != null)
			{
				XAdESForm = XAdESFormXL;
			}
			else if (FSigAndRefsTimestamps != null && FSigAndRefsTimestamps.Count > 0 || FRefsOnlyTimestamps != null && FRefsOnlyTimestamps.Count > 0)
			{
				XAdESForm = XAdESFormX;
			}
			else if (FCompleteCertificateRefs != null || FCompleteRevocationRefs != null)
			{
				XAdESForm = XAdESFormC;
			}
			else if (FSignatureTimestamps != null && FSignatureTimestamps.Count > 0)
			{
				XAdESForm = XAdESFormT;
			}
			else if (FVersion == XAdESVersion111)
			{
				// With none of the above, 1.1.1 gets Basic and later versions get EPES. Loading
				// never selects BES, and both choices pass the setter's version checks.
				XAdESForm = XAdESFormBasic;
			}
			else
			{
				XAdESForm = XAdESFormEPES;
			}
		}

		/// <summary>
		/// Builds a new element named FName in FNamespaceURI and appends children in a fixed order,
		/// stopping early at the current form. Counter signatures come first, then signature
		/// timestamps (T), references (C), the two X timestamp lists (X), values (XL) and the
		/// archive data (A). Basic, BES and EPES output only the Id and the counter signatures.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			short XAF;
			TElXMLDOMElement Result;
			// The form is read once so that every early return below tests the same value.
			XAF = XAdESForm;
			if (Document == null)
			{
				throw new EElXMLAdESError("No XML document available.");
			}
			Result = Document.CreateElementNS(FNamespaceURI, FName);
			// Remembers the new element before any child is added to it.
			FXMLElement = Result;
			if ((FVersion != XAdESVersion111 && FVersion != XAdESVersion122)
				&& !string.IsNullOrEmpty(FID))
			{
				Result["Id"] = FID;
			}
			{
				int __FORLIMIT0 = FCounterSignatures.Count - 1;
				for (int i = 0; i <= __FORLIMIT0; i++)
				{
					// With a formatter, the child is appended through it; otherwise the item's own
					// SaveToXML output is appended directly. Every child below follows the same
					// choice.
					if (Formatter != null)
					{
						Formatter.AppendElement((Result) as TElXMLDOMElement, FCounterSignatures[i], Document);
					}
					else
					{
						TElXMLDOMElement El = FCounterSignatures[i].SaveToXML(Document);
						Result.AppendChild(El);
					}
				}
			}
			if (XAF != XAdESFormBasic && XAF != XAdESFormBES && XAF != XAdESFormEPES)
			{
				if (FSignatureTimestamps != null)
				{
					int __FORLIMIT1 = FSignatureTimestamps.Count - 1;
					for (int i = 0; i <= __FORLIMIT1; i++)
					{
						// The element name is forced on each item before writing, so an item added
						// under a different name is still written as the list it sits in.
						FSignatureTimestamps[i].FName = "SignatureTimeStamp";
						if (Formatter != null)
						{
							Formatter.AppendElement((Result) as TElXMLDOMElement, FSignatureTimestamps[i], Document);
						}
						else
						{
							TElXMLDOMElement El = FSignatureTimestamps[i].SaveToXML(Document);
							Result.AppendChild(El);
						}
					}
				}
				if (XAF == XAdESFormT)
				{
					return Result;
				}
				// Reference and value objects are written only when present and non-empty, so a
				// getter that merely created an empty object adds nothing to the output.
				if (FCompleteCertificateRefs != null && !FCompleteCertificateRefs.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement((Result) as TElXMLDOMElement, FCompleteCertificateRefs, Document);
					}
					else
					{
						TElXMLDOMElement El = FCompleteCertificateRefs.SaveToXML(Document);
						Result.AppendChild(El);
					}
				}
				if (FCompleteRevocationRefs != null && !FCompleteRevocationRefs.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement((Result) as TElXMLDOMElement, FCompleteRevocationRefs, Document);
					}
					else
					{
						TElXMLDOMElement El = FCompleteRevocationRefs.SaveToXML(Document);
						Result.AppendChild(El);
					}
				}
				// Attribute references are skipped for 1.1.1, matching the getter that refuses
				// that version.
				if (FVersion != XAdESVersion111)
				{
					if (FAttributeCertificateRefs != null && !FAttributeCertificateRefs.IsEmpty())
					{
						if (Formatter != null)
						{
							Formatter.AppendElement((Result) as TElXMLDOMElement, FAttributeCertificateRefs, Document);
						}
						else
						{
							TElXMLDOMElement El = FAttributeCertificateRefs.SaveToXML(Document);
							Result.AppendChild(El);
						}
					}
					if (FAttributeRevocationRefs != null && !FAttributeRevocationRefs.IsEmpty())
					{
						if (Formatter != null)
						{
							Formatter.AppendElement((Result) as TElXMLDOMElement, FAttributeRevocationRefs, Document);
						}
						else
						{
							TElXMLDOMElement El = FAttributeRevocationRefs.SaveToXML(Document);
							Result.AppendChild(El);
						}
					}
				}
				if (XAF == XAdESFormC)
				{
					return Result;
				}
				if (FSigAndRefsTimestamps != null)
				{
					int __FORLIMIT2 = FSigAndRefsTimestamps.Count - 1;
					for (int i = 0; i <= __FORLIMIT2; i++)
					{
						FSigAndRefsTimestamps[i].FName = "SigAndRefsTimeStamp";
						if (Formatter != null)
						{
							Formatter.AppendElement((Result) as TElXMLDOMElement, FSigAndRefsTimestamps[i], Document);
						}
						else
						{
							TElXMLDOMElement El = FSigAndRefsTimestamps[i].SaveToXML(Document);
							Result.AppendChild(El);
						}
					}
				}
				if (FRefsOnlyTimestamps != null)
				{
					int __FORLIMIT3 = FRefsOnlyTimestamps.Count - 1;
					for (int i = 0; i <= __FORLIMIT3; i++)
					{
						FRefsOnlyTimestamps[i].FName = "RefsOnlyTimeStamp";
						if (Formatter != null)
						{
							Formatter.AppendElement((Result) as TElXMLDOMElement, FRefsOnlyTimestamps[i], Document);
						}
						else
						{
							TElXMLDOMElement El = FRefsOnlyTimestamps[i].SaveToXML(Document);
							Result.AppendChild(El);
						}
					}
				}
				if (XAF == XAdESFormX)
				{
					return Result;
				}
				if (FCertificateValues != null && !FCertificateValues.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement((Result) as TElXMLDOMElement, FCertificateValues, Document);
					}
					else
					{
						TElXMLDOMElement El = FCertificateValues.SaveToXML(Document);
						Result.AppendChild(El);
					}
				}
				if (FRevocationValues != null && !FRevocationValues.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement((Result) as TElXMLDOMElement, FRevocationValues, Document);
					}
					else
					{
						TElXMLDOMElement El = FRevocationValues.SaveToXML(Document);
						Result.AppendChild(El);
					}
				}
				// Attribute-authority and attribute-revocation values are written only from 1.3.2
				// on, matching their getters.
				if (FVersion != XAdESVersion111 && FVersion != XAdESVersion122)
				{
					if (FAttrAuthoritiesCertValues != null && !FAttrAuthoritiesCertValues.IsEmpty())
					{
						if (Formatter != null)
						{
							Formatter.AppendElement((Result) as TElXMLDOMElement, FAttrAuthoritiesCertValues, Document);
						}
						else
						{
							TElXMLDOMElement El = FAttrAuthoritiesCertValues.SaveToXML(Document);
							Result.AppendChild(El);
						}
					}
					if (FAttributeRevocationValues != null && !FAttributeRevocationValues.IsEmpty())
					{
						if (Formatter != null)
						{
							Formatter.AppendElement((Result) as TElXMLDOMElement, FAttributeRevocationValues, Document);
						}
						else
						{
							TElXMLDOMElement El = FAttributeRevocationValues.SaveToXML(Document);
							Result.AppendChild(El);
						}
					}
				}
				if (XAF == XAdESFormXL)
				{
					return Result;
				}
				// Version 1.4.1 timestamp validation data and archive timestamps follow the main
				// archive timestamps.
				if (FArchiveTimestamps != null)
				{
					// Archive items are renamed like the other timestamps, while the 1.4.1 archive
					// items further down keep the name they already have.
					int __FORLIMIT4 = FArchiveTimestamps.Count - 1;
					for (int i = 0; i <= __FORLIMIT4; i++)
					{
						FArchiveTimestamps[i].FName = "ArchiveTimeStamp";
						if (Formatter != null)
						{
							Formatter.AppendElement((Result) as TElXMLDOMElement, FArchiveTimestamps[i], Document);
						}
						else
						{
							TElXMLDOMElement El = FArchiveTimestamps[i].SaveToXML(Document);
							Result.AppendChild(El);
						}
					}
				}
				// Both 1.4.1 lists are null for 1.1.1 and 1.2.2, so nothing is written for them
				// there.
				if (FTimeStampValidationDataList != null)
				{
					int __FORLIMIT5 = FTimeStampValidationDataList.Count - 1;
					for (int i = 0; i <= __FORLIMIT5; i++)
					{
						if (Formatter != null)
						{
							Formatter.AppendElement((Result) as TElXMLDOMElement, FTimeStampValidationDataList[i], Document);
						}
						else
						{
							TElXMLDOMElement El = FTimeStampValidationDataList[i].SaveToXML(Document);
							Result.AppendChild(El);
						}
					}
				}
				if (FArchiveTimestampsV141 != null)
				{
					int __FORLIMIT6 = FArchiveTimestampsV141.Count - 1;
					for (int i = 0; i <= __FORLIMIT6; i++)
					{
						if (Formatter != null)
						{
							Formatter.AppendElement((Result) as TElXMLDOMElement, FArchiveTimestampsV141[i], Document);
						}
						else
						{
							TElXMLDOMElement El = FArchiveTimestampsV141[i].SaveToXML(Document);
							Result.AppendChild(El);
						}
					}
				}
			}
			// This return is reached for form A, and for any value not matched above, after
			// everything has been written. It is also reached for Basic, BES and EPES after
			// writing only the Id and the counter signatures.
			return Result;
		}

		/// <summary>
		/// Returns the shared MetaClass instance, so code holding a base-class reference can learn
		/// the concrete type and construct new instances.
		/// </summary>
		public override SB_BASE_NS.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

	#region Properties

		/// <summary>
		/// Reads are direct, while writes go through SetXAdESForm, which rejects forms the version
		/// cannot express.
		/// </summary>
		public short XAdESForm
		{
			get
			{
				return FXAdESForm;
			}
			set
			{
				SetXAdESForm(value);
			}
		}

		/// <summary>
		/// Writes go through SetID, which throws for 1.1.1 and 1.2.2.
		/// </summary>
		public string ID
		{
			get
			{
				return FID;
			}
			set
			{
				SetID(value);
			}
		}

		public TElXMLCounterSignatureList CounterSignatures
		{
			get
			{
				return FCounterSignatures;
			}
		}

		/// <summary>
		/// The concrete list type depends on the version given to the constructor, and the list is
		/// null for a version outside the four constants.
		/// </summary>
		public TElXMLCustomTimestampList SignatureTimestamps
		{
			get
			{
				return FSignatureTimestamps;
			}
		}

		/// <summary>
		/// The getter creates an empty object on first read; the setter stores the given reference
		/// directly.
		/// </summary>
		public TElXMLCompleteCertificateRefs CompleteCertificateRefs
		{
			get
			{
				return GetCompleteCertificateRefs();
			}
			set
			{
				FCompleteCertificateRefs = value;
			}
		}

		public TElXMLCompleteRevocationRefs CompleteRevocationRefs
		{
			get
			{
				return GetCompleteRevocationRefs();
			}
			set
			{
				FCompleteRevocationRefs = value;
			}
		}

		/// <summary>
		/// Reading throws for 1.1.1; see GetAttributeCertificateRefs.
		/// </summary>
		public TElXMLCompleteCertificateRefs AttributeCertificateRefs
		{
			get
			{
				return GetAttributeCertificateRefs();
			}
			set
			{
				FAttributeCertificateRefs = value;
			}
		}

		public TElXMLCompleteRevocationRefs AttributeRevocationRefs
		{
			get
			{
				return GetAttributeRevocationRefs();
			}
			set
			{
				FAttributeRevocationRefs = value;
			}
		}

		public TElXMLCustomTimestampList SigAndRefsTimestamps
		{
			get
			{
				return FSigAndRefsTimestamps;
			}
		}

		public TElXMLCustomTimestampList RefsOnlyTimestamps
		{
			get
			{
				return FRefsOnlyTimestamps;
			}
		}

		public TElXMLCertificateValues CertificateValues
		{
			get
			{
				return GetCertificateValues();
			}
			set
			{
				FCertificateValues = value;
			}
		}

		public TElXMLRevocationValues RevocationValues
		{
			get
			{
				return GetRevocationValues();
			}
			set
			{
				FRevocationValues = value;
			}
		}

		/// <summary>
		/// Reading throws for 1.1.1 and 1.2.2; see GetAttrAuthoritiesCertValues.
		/// </summary>
		public TElXMLCertificateValues AttrAuthoritiesCertValues
		{
			get
			{
				return GetAttrAuthoritiesCertValues();
			}
			set
			{
				FAttrAuthoritiesCertValues = value;
			}
		}

		public TElXMLRevocationValues AttributeRevocationValues
		{
			get
			{
				return GetAttributeRevocationValues();
			}
			set
			{
				FAttributeRevocationValues = value;
			}
		}

		public TElXMLCustomTimestampList ArchiveTimestamps
		{
			get
			{
				return FArchiveTimestamps;
			}
		}

		/// <summary>
		/// Non-null only for 1.3.2 and 1.4.1; LoadFromXML fills it from archive timestamps found in
		/// the 1.4.1 namespace.
		/// </summary>
		public TElXMLCustomTimestampList ArchiveTimestampsV141
		{
			get
			{
				return FArchiveTimestampsV141;
			}
		}

		public TElXMLTimeStampValidationDataList TimeStampValidationDataList
		{
			get
			{
				return FTimeStampValidationDataList;
			}
		}

	#endregion Properties

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SB_BASE_NS.MetaClass
		{

		#region Static Fields

			internal static readonly MetaClass instance = new MetaClass();

		#endregion Static Fields

		#region Properties

			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLUnsignedSignatureProperties);
				}
			}

		#endregion Properties

		#region Methods

			protected internal MetaClass()
			{

			}

			/// <summary>
			/// Overrides the base factory method; the overloads with fewer arguments call the
			/// matching constructors with those arguments.
			/// </summary>
			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLUnsignedSignatureProperties(AVersion, AName, SupportedV141);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLUnsignedSignatureProperties(AVersion, AName);
			}

			public object @new(short AVersion)
			{
				return new TElXMLUnsignedSignatureProperties(AVersion);
			}
		#endregion Methods
		}

	#region Other Methods

		/// <summary>
		/// Lazily creates the value object under the element name AttrAuthoritiesCertValues. It
		/// throws for 1.1.1 and 1.2.2, so callers must guard by version, as LoadFromXML and
		/// SaveToXML do.
		/// </summary>
		protected TElXMLCertificateValues GetAttrAuthoritiesCertValues()
		{
			if (FVersion == XAdESVersion111 || FVersion == XAdESVersion122)
			{
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");
			}
			if (FAttrAuthoritiesCertValues == null)
			{
				FAttrAuthoritiesCertValues = new TElXMLCertificateValues(FVersion, "AttrAuthoritiesCertValues");
			}
			return FAttrAuthoritiesCertValues;
		}

		/// <summary>
		/// Same lazy pattern, refused only for 1.1.1; the object reuses the complete-references
		/// type under the element name AttributeCertificateRefs.
		/// </summary>
		protected TElXMLCompleteCertificateRefs GetAttributeCertificateRefs()
		{
			if (FVersion == XAdESVersion111)
			{
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");
			}
			if (FAttributeCertificateRefs == null)
			{
				FAttributeCertificateRefs = new TElXMLCompleteCertificateRefs(FVersion, "AttributeCertificateRefs");
			}
			return FAttributeCertificateRefs;
		}

		/// <summary>
		/// Same lazy pattern, refused only for 1.1.1; it reuses the complete revocation references
		/// type under the name AttributeRevocationRefs.
		/// </summary>
		protected TElXMLCompleteRevocationRefs GetAttributeRevocationRefs()
		{
			if (FVersion == XAdESVersion111)
			{
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");
			}
			if (FAttributeRevocationRefs == null)
			{
				FAttributeRevocationRefs = new TElXMLCompleteRevocationRefs(FVersion, "AttributeRevocationRefs");
			}
			return FAttributeRevocationRefs;
		}

		/// <summary>
		/// Same lazy pattern as the attribute-authority values, refused for 1.1.1 and 1.2.2.
		/// </summary>
		protected TElXMLRevocationValues GetAttributeRevocationValues()
		{
			if (FVersion == XAdESVersion111 || FVersion == XAdESVersion122)
			{
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");
			}
			if (FAttributeRevocationValues == null)
			{
				FAttributeRevocationValues = new TElXMLRevocationValues(FVersion, "AttributeRevocationValues");
			}
			return FAttributeRevocationValues;
		}

		/// <summary>
		/// Unlike the attribute getters, this passes no element name and allows every version.
		/// </summary>
		protected TElXMLCertificateValues GetCertificateValues()
		{
			if (FCertificateValues == null)
			{
				FCertificateValues = new TElXMLCertificateValues(FVersion);
			}
			return FCertificateValues;
		}

		protected TElXMLCompleteCertificateRefs GetCompleteCertificateRefs()
		{
			if (FCompleteCertificateRefs == null)
			{
				FCompleteCertificateRefs = new TElXMLCompleteCertificateRefs(FVersion);
			}
			return FCompleteCertificateRefs;
		}

		protected TElXMLCompleteRevocationRefs GetCompleteRevocationRefs()
		{
			if (FCompleteRevocationRefs == null)
			{
				FCompleteRevocationRefs = new TElXMLCompleteRevocationRefs(FVersion);
			}
			return FCompleteRevocationRefs;
		}

		protected TElXMLRevocationValues GetRevocationValues()
		{
			if (FRevocationValues == null)
			{
				FRevocationValues = new TElXMLRevocationValues(FVersion);
			}
			return FRevocationValues;
		}

		/// <summary>
		/// Rejects any ID for 1.1.1 and 1.2.2. A null or empty value is accepted and means no Id
		/// attribute is written on save.
		/// </summary>
		protected void SetID(string Value)
		{
			if (FVersion == XAdESVersion111 || FVersion == XAdESVersion122)
			{
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");
			}
			FID = Value;
		}

		/// <summary>
		/// Basic is accepted only for 1.1.1, and BES and EPES only for other versions. T through A,
		/// and any other value, are stored without checks.
		/// </summary>
		protected void SetXAdESForm(short Value)
		{
			if (Value == XAdESFormBasic)
			{
				if (FVersion != XAdESVersion111)
				{
					throw new EElXMLAdESError("XAdES form not supported by this XAdES version.");
				}
			}
			else if ((Value == XAdESFormBES || Value == XAdESFormEPES) && FVersion == XAdESVersion111)
			{
				throw new EElXMLAdESError("XAdES form not supported by this XAdES version.");
			}
			FXAdESForm = Value;
		}

	#endregion Other Methods

		/// <summary>
		/// Version codes, compared against FVersion by equality only.
		/// </summary>
		private const short XAdESVersion111 = 1;
		private const short XAdESVersion122 = 2;
		private const short XAdESVersion132 = 3;
		private const short XAdESVersion141 = 4;

		/// <summary>
		/// Form codes, also compared by equality only. The order followed by the IsEmpty and
		/// SaveToXML cascades is written out in their branches, not derived from these numbers.
		/// </summary>
		private const short XAdESFormBasic = 1;
		private const short XAdESFormBES = 2;
		private const short XAdESFormEPES = 3;
		private const short XAdESFormT = 4;
		private const short XAdESFormC = 5;
		private const short XAdESFormX = 6;
		private const short XAdESFormXL = 7;
		private const short XAdESFormA = 8;

		/// <summary>
		/// Set to an empty string by the constructor and by Clear; IsEmpty treats null and empty
		/// alike.
		/// </summary>
		protected string FID = null;
		/// <summary>
		/// Zero only until the constructor sets form A.
		/// </summary>
		protected short FXAdESForm = 0;
		protected TElXMLCounterSignatureList FCounterSignatures = null;
		/// <summary>
		/// Timestamp list fields are created once in the constructor, emptied by Clear and never
		/// reassigned here.
		/// </summary>
		protected TElXMLCustomTimestampList FSignatureTimestamps = null;
		/// <summary>
		/// Reference and value fields are null until a getter or setter fills them, and are freed
		/// back to null by Clear.
		/// </summary>
		protected TElXMLCompleteCertificateRefs FCompleteCertificateRefs = null;
		protected TElXMLCompleteRevocationRefs FCompleteRevocationRefs = null;
		protected TElXMLCompleteCertificateRefs FAttributeCertificateRefs = null;
		protected TElXMLCompleteRevocationRefs FAttributeRevocationRefs = null;
		protected TElXMLCustomTimestampList FRefsOnlyTimestamps = null;
		protected TElXMLCustomTimestampList FSigAndRefsTimestamps = null;
		protected TElXMLCertificateValues FCertificateValues = null;
		protected TElXMLRevocationValues FRevocationValues = null;
		protected TElXMLCertificateValues FAttrAuthoritiesCertValues = null;
		protected TElXMLRevocationValues FAttributeRevocationValues = null;
		protected TElXMLCustomTimestampList FArchiveTimestamps = null;
		/// <summary>
		/// The two 1.4.1 lists are created only for versions 1.3.2 and 1.4.1.
		/// </summary>
		protected TElXMLCustomTimestampList FArchiveTimestampsV141 = null;
		protected TElXMLTimeStampValidationDataList FTimeStampValidationDataList = null;
	}
}
