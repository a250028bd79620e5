/*
 * Builds the XAdES qualifying properties for an XML signature and attaches data-object timestamps,
 * countersignatures, signature, reference, validation and archive timestamps to them. Callers set
 * version, form, policy, role, place, certificates and time-stamping clients, then call Generate
 * to create a fresh TElXMLQualifyingProperties object. Until that object has an XML element,
 * countersigners and time-stamping clients are only queued in the ArrayList fields; once it has
 * one, the same calls act at once. TimestampDataObjects replays the all-data-objects clients into
 * SignedDataObjectProperties, and AddUnsignedObjects walks the unsigned layers in ascending form
 * order, stopping at the first failing timestamp unless failures are ignored.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SBXMLAdESIntf
{

	using TElXMLSigner = SBXMLSig.TElXMLSigner;
	using TElXMLSigProcessor = SBXMLSig.TElXMLSigProcessor;
	using TElCustomTSPClient = SBTSPClient.TElCustomTSPClient;
	using TElXMLCustomFormatter = SBXMLCore.TElXMLCustomFormatter;
	using TElXMLCustomElement = SBXMLCore.TElXMLCustomElement;
	using TElXMLDOMNode = SBXMLCore.TElXMLDOMNode;
	using TElXMLQualifyingProperties = SBXMLAdES.TElXMLQualifyingProperties;
	using TElXMLHashDataInfo = SBXMLAdES.TElXMLHashDataInfo;
	using TElXMLTimestamp = SBXMLAdES.TElXMLTimestamp;
	using TElXMLReferenceList = SBXMLSec.TElXMLReferenceList;
	using TElXMLProcessor = SBXMLSec.TElXMLProcessor;
	using TElXMLKeyInfo = SBXMLSec.TElXMLKeyInfo;

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ToolboxItem(true)]
	[ComVisible(true)]
	public partial class TElXAdESSigner : TElXAdESProcessor
	{
		/// <summary>
		/// Stamps every queued all-data-objects client in turn and returns the first nonzero error
		/// code, or 0 when all succeed or failures are ignored.
		/// </summary>
		protected internal int TimestampDataObjects(TElXMLReferenceList AReferences, TElXMLCustomFormatter Formatter)
		{
			TElXAdESSigner Self = this;
			int Result = 0;
			// AddSignedPropertiesTimestamp reads FReferences, so the list must be stored before
			// the loop calls it.
			FReferences = AReferences;
			int cnd = FAllDataObjectsTSPClients.Count - 1;
			int i = 0;
			// The guard skips the loop for an empty list; the increment turns the last index into
			// an exclusive bound, so with 2 clients cnd goes from 1 to 2 and i runs 0 and 1.
			if ( i <= cnd )
			{
				cnd++;
				do
				{
					// Passing null RefURIs selects the AllDataObjectsTimeStamp type in
					// AddSignedPropertiesTimestamp.
					int TmpErr = Self.AddSignedPropertiesTimestamp(((TElCustomTSPClient) FAllDataObjectsTSPClients[i]), null, Formatter);
					// With FIgnoreTimestampFailure set, the error code is dropped and Result stays
					// 0, so the caller cannot see which client failed.
					if ( TmpErr != 0 && !FIgnoreTimestampFailure )
					{
						Result = TmpErr;
						return Result;
					}
					i++;
				} while ( i != cnd );
			}
			return Result;
		}

		/// <summary>
		/// Builds one data-object timestamp over every reference in FReferences, in the element
		/// shape that matches FXAdESVersion, obtains the token from ATSPClient and writes it under
		/// SignedDataObjectProperties. Returns 0 or the timestamping error code.
		/// </summary>
		protected int AddSignedPropertiesTimestamp(TElCustomTSPClient ATSPClient, SBStringList.TElStringList RefURIs, TElXMLCustomFormatter Formatter)
		{
			TElXAdESSigner Self = this;
			string AStampType;
			// A non-null RefURIs list only changes the stamp type name; the loops below still
			// cover all of FReferences.
			if ( RefURIs != null )
				AStampType = "IndividualDataObjectsTimeStamp";
			else
				AStampType = "AllDataObjectsTimeStamp";
			SBXMLCore.TElXMLDOMDocument TmpDOM = FQualifyingProperties.XMLElement.OwnerDocument;
			// The SignedDataObjectProperties element is created on first use, so the first
			// timestamp creates it and later calls append beside the earlier ones. This step runs
			// before the version switch, so it also happens when the timestamp later fails.
			if ( FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement == null )
			{
				if ( Formatter != null )
				{
					Formatter.AppendElement(FQualifyingProperties.SignedProperties.XMLElement, ((TElXMLCustomElement) FQualifyingProperties.SignedProperties.SignedDataObjectProperties), TmpDOM);
					Formatter.Push(FQualifyingProperties.SignedProperties.XMLElement);
				}
				else
					FQualifyingProperties.SignedProperties.XMLElement.AppendChild(FQualifyingProperties.SignedProperties.SignedDataObjectProperties.SaveToXML(TmpDOM));
			}
			int AResult = 0;
			TElXMLTimestamp Timestamp;
			// Versions outside 1 to 4 match no case: nothing is stamped and 0 is returned.
			switch (FXAdESVersion)
			{
				case 1:
					Timestamp = new TElXMLTimestamp(FXAdESVersion, AStampType);
					int cnd = FReferences.Count - 1;
					int i = 0;
					if ( i <= cnd )
					{
						cnd++;
						do
						{
							// One hash-data entry per reference carries its URI, URI data, URI
							// node and a copy of its transform chain rewritten into the XAdES
							// namespace of this version.
							TElXMLHashDataInfo HashDataInfo = new TElXMLHashDataInfo(FXAdESVersion);
							HashDataInfo.TransformChain = FReferences.get_ReferenceDefault(i).TransformChain.CloneTransforms(SBXMLAdES.__Global.GetXAdESNamespaceURI(FXAdESVersion));
							HashDataInfo.URI = FReferences.get_ReferenceDefault(i).URI;
							HashDataInfo.URIData = FReferences.get_ReferenceDefault(i).URIData;
							HashDataInfo.URINode = FReferences.get_ReferenceDefault(i).URINode;
							Timestamp.HashDataInfos.Add(HashDataInfo);
							i++;
						} while ( i != cnd );
					}
					// On failure the timestamp object is freed and the method returns before
					// anything is inserted into the document.
					AResult = Timestamp.Timestamp(ATSPClient, FCryptoProviderManager, null);
					if ( AResult != 0 )
					{
						object TempObj = Timestamp;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						Timestamp = (SBXMLAdES.TElXMLTimestamp)TempObj;
						return AResult;
					}
					// The hook runs after a successful stamp and before the element is saved or
					// handed to the formatter.
					Self.DoBeforeSaveUnsignedProperty(Timestamp);
					if ( Formatter != null )
					{
						TElXMLDOMNode LastChild = FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement.LastChild;
						// NodeType 3 is the DOM text-node type; inserting before a trailing text
						// node keeps that text last instead of putting the timestamp after it.
						if ( ( LastChild != null ) && ( LastChild.NodeType == 3 ) )
							Formatter.InsertBefore(FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement, LastChild, Timestamp, TmpDOM);
						else
							Formatter.AppendElement(FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement, ((TElXMLCustomElement) Timestamp), TmpDOM);
					}
					else
						FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement.AppendChild(Timestamp.SaveToXML(TmpDOM));
					{
						// The timestamp object is freed on the success path as well, after it has
						// been written out.
						object TempObj1 = Timestamp;
						SBUtils.__Global.FreeAndNil(ref TempObj1);
						Timestamp = (SBXMLAdES.TElXMLTimestamp)TempObj1;
					}
					break;
				case 2:
					SBXMLAdES.TElXMLTimestamp_v1_2_2 Timestamp_v1_2_2 = new SBXMLAdES.TElXMLTimestamp_v1_2_2(FXAdESVersion, AStampType);
					int cnd1 = FReferences.Count - 1;
					int i1 = 0;
					if ( i1 <= cnd1 )
					{
						cnd1++;
						do
						{
							// This shape points at each reference by an include entry rather than
							// copying its transforms.
							SBXMLAdES.TElXMLInclude Include = new SBXMLAdES.TElXMLInclude(FXAdESVersion);
							Include.ReferencedData = true;
							// The URI is a same-document fragment built from the reference ID, so
							// a reference with ID "ref1" gives "#ref1".
							Include.URI = "#" + FReferences.get_ReferenceDefault(i1).ID;
							Include.URIReference = FReferences.get_ReferenceDefault(i1);
							Timestamp_v1_2_2.Includes.Add(Include);
							i1++;
						} while ( i1 != cnd1 );
					}
					AResult = Timestamp_v1_2_2.Timestamp(ATSPClient, FCryptoProviderManager, null);
					if ( AResult != 0 )
					{
						object TempObj2 = Timestamp_v1_2_2;
						SBUtils.__Global.FreeAndNil(ref TempObj2);
						Timestamp_v1_2_2 = (SBXMLAdES.TElXMLTimestamp_v1_2_2)TempObj2;
						return AResult;
					}
					Self.DoBeforeSaveUnsignedProperty(Timestamp_v1_2_2);
					if ( Formatter != null )
					{
						TElXMLDOMNode LastChild1 = FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement.LastChild;
						if ( ( LastChild1 != null ) && ( LastChild1.NodeType == 3 ) )
							Formatter.InsertBefore(FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement, LastChild1, Timestamp_v1_2_2, TmpDOM);
						else
							Formatter.AppendElement(FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement, ((TElXMLCustomElement) Timestamp_v1_2_2), TmpDOM);
					}
					else
						FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement.AppendChild(Timestamp_v1_2_2.SaveToXML(TmpDOM));
					{
						object TempObj3 = Timestamp_v1_2_2;
						SBUtils.__Global.FreeAndNil(ref TempObj3);
						Timestamp_v1_2_2 = (SBXMLAdES.TElXMLTimestamp_v1_2_2)TempObj3;
					}
					break;
				case 3:
				case 4:
					// Versions 3 and 4 share this branch, and the generic timestamp is always
					// constructed with 3.
					SBXMLAdES.TElXMLGenericTimestamp GenericTimestamp = new SBXMLAdES.TElXMLGenericTimestamp(3, AStampType);
					// The generic stamp holds its own provider manager and client list, which is
					// why its Timestamp call takes no arguments.
					GenericTimestamp.CryptoProviderManager = FCryptoProviderManager;
					GenericTimestamp.TSPClients.Add(ATSPClient);
					int cnd2 = FReferences.Count - 1;
					int i2 = 0;
					if ( i2 <= cnd2 )
					{
						cnd2++;
						do
						{
							// Each reference is handed over whole; the generic timestamp gathers
							// the data to hash itself.
							GenericTimestamp.AddTimestampData(FReferences.get_ReferenceDefault(i2));
							i2++;
						} while ( i2 != cnd2 );
					}
					AResult = GenericTimestamp.Timestamp();
					if ( AResult != 0 )
					{
						object TempObj4 = GenericTimestamp;
						SBUtils.__Global.FreeAndNil(ref TempObj4);
						GenericTimestamp = (SBXMLAdES.TElXMLGenericTimestamp)TempObj4;
						return AResult;
					}
					Self.DoBeforeSaveUnsignedProperty(GenericTimestamp);
					if ( Formatter != null )
					{
						TElXMLDOMNode LastChild2 = FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement.LastChild;
						if ( ( LastChild2 != null ) && ( LastChild2.NodeType == 3 ) )
							Formatter.InsertBefore(FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement, LastChild2, GenericTimestamp, TmpDOM);
						else
							Formatter.AppendElement(FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement, ((TElXMLCustomElement) GenericTimestamp), TmpDOM);
					}
					else
						FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement.AppendChild(GenericTimestamp.SaveToXML(TmpDOM));
					{
						object TempObj5 = GenericTimestamp;
						SBUtils.__Global.FreeAndNil(ref TempObj5);
						GenericTimestamp = (SBXMLAdES.TElXMLGenericTimestamp)TempObj5;
					}
					break;
			}
			return AResult;
		}

		/// <summary>
		/// Adds every unsigned layer after the signature value exists: countersignatures, signature
		/// timestamps, validation references, reference timestamps, validation values and archive
		/// timestamps, in that order. The elements and lists passed in are stored in fields for the
		/// Add methods to read. Returns the first timestamp error not ignored; incomplete
		/// validation data throws unless chain errors are ignored.
		/// </summary>
		protected internal int AddUnsignedObjects(SBXMLCore.TElXMLDOMElement SignedInfo, SBXMLCore.TElXMLDOMElement SignatureValue, TElXMLKeyInfo KeyInfo, TElXMLReferenceList AReferences, object AObjects, TElXMLCustomFormatter Formatter)
		{
			TElXAdESSigner Self = this;
			FSignedInfoElement = SignedInfo;
			FSignatureValueElement = SignatureValue;
			FKeyInfo = KeyInfo;
			FReferences = AReferences;
			FObjects = AObjects;
			int Result = 0;
			int AResult = 0;
			// The requested form is copied because FXAdESForm is lowered below and is left at the
			// lowered value on return.
			short AXAdESForm = FXAdESForm;
			// When the properties already hold certificate or revocation references or values, the
			// steps tied to TSPClient and the built-in validation steps are skipped; the
			// explicitly queued client lists still run.
			bool LTVerification = Self.HasValidationData();
			bool RevValuesAdded = false;
			int cnd = FCounterSignatures.Count - 1;
			int i = 0;
			if ( i <= cnd )
			{
				cnd++;
				do
				{
					// Countersignature results are not checked, so their failures do not stop the
					// timestamps that follow.
					AddCounterSignature(((TElXMLSigProcessor) FCounterSignatures[i]), Formatter);
					i++;
				} while ( i != cnd );
			}
			if ( Self.TSPClient != null )
			{
				// The default client stamps first, then each client queued through
				// AddSignatureTimestamp.
				AResult = AddSignatureTimestamp(Self.TSPClient, Formatter);
				if ( AResult != 0 && !FIgnoreTimestampFailure )
				{
					Result = AResult;
					return Result;
				}
			}
			int cnd1 = FSignatureTSPClients.Count - 1;
			int i1 = 0;
			if ( i1 <= cnd1 )
			{
				cnd1++;
				do
				{
					AResult = AddSignatureTimestamp(((TElCustomTSPClient) FSignatureTSPClients[i1]), Formatter);
					if ( AResult != 0 && !FIgnoreTimestampFailure )
					{
						Result = AResult;
						return Result;
					}
					i1++;
				} while ( i1 != cnd1 );
			}
			// Only version 4 gathers validation data for the signature timestamps, and only when
			// at least one signature timestamp was added.
			if ( ( FXAdESVersion == 4 ) && ( !LTVerification ) && ( FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SignatureTimestamps.Count > 0 ) )
			{
				Self.AllowGracePeriod();
				RevValuesAdded = true;
				Self.AddTimestampValidationData();
			}
			TSBXAdESValidity RefsResult;
			if ( ( AXAdESForm >= 5 ) && ( !LTVerification ) )
			{
				// AllowGracePeriod is called once at most, even when both this branch and the
				// version-4 branch above run.
				if ( !RevValuesAdded )
				{
					Self.AllowGracePeriod();
				}
				// FXAdESForm is set to 4 while the references are collected; the later checks use
				// AXAdESForm, so they still see the requested form.
				FXAdESForm = 4;
				RefsResult = Self.AddValidationDataRefs();
				// Any result other than xsvValid aborts with an exception unless
				// FIgnoreChainValidationErrors is set.
				if ( ( RefsResult != TSBXAdESValidity.xsvValid ) && ( !FIgnoreChainValidationErrors ) )
				{
					throw new SBXMLDefs.EElXMLAdESError("Collected validation information is not complete");
				}
			}
			// For form 6 and above, the default client adds a refs-only timestamp here and a
			// sig-and-refs timestamp below; the queued lists for both kinds run whatever the form.
			if ( ( AXAdESForm >= 6 ) && ( Self.TSPClient != null ) && ( !LTVerification ) )
			{
				AResult = AddRefsOnlyTimestamp(Self.TSPClient, Formatter);
				if ( AResult != 0 && !FIgnoreTimestampFailure )
				{
					Result = AResult;
					return Result;
				}
			}
			int cnd2 = FRefsOnlyTSPClients.Count - 1;
			int i2 = 0;
			if ( i2 <= cnd2 )
			{
				cnd2++;
				do
				{
					AResult = AddRefsOnlyTimestamp(((TElCustomTSPClient) FRefsOnlyTSPClients[i2]), Formatter);
					if ( AResult != 0 && !FIgnoreTimestampFailure )
					{
						Result = AResult;
						return Result;
					}
					i2++;
				} while ( i2 != cnd2 );
			}
			if ( ( AXAdESForm >= 6 ) && ( Self.TSPClient != null ) && ( !LTVerification ) )
			{
				AResult = AddSigAndRefsTimestamp(Self.TSPClient, Formatter);
				if ( AResult != 0 && !FIgnoreTimestampFailure )
				{
					Result = AResult;
					return Result;
				}
			}
			int cnd3 = FSigAndRefsTSPClients.Count - 1;
			int i3 = 0;
			if ( i3 <= cnd3 )
			{
				cnd3++;
				do
				{
					AResult = AddSigAndRefsTimestamp(((TElCustomTSPClient) FSigAndRefsTSPClients[i3]), Formatter);
					if ( AResult != 0 && !FIgnoreTimestampFailure )
					{
						Result = AResult;
						return Result;
					}
					i3++;
				} while ( i3 != cnd3 );
			}
			if ( ( AXAdESForm >= 7 ) && ( !LTVerification ) )
			{
				// Set to 6 while the certificate and revocation values are collected, after the
				// references were collected under form 4.
				FXAdESForm = 6;
				RefsResult = Self.AddValidationDataValues();
				if ( ( RefsResult != TSBXAdESValidity.xsvValid ) && ( !FIgnoreChainValidationErrors ) )
				{
					throw new SBXMLDefs.EElXMLAdESError("Collected validation information is not complete");
				}
			}
			// Only form 8 makes the default client add an archive timestamp; queued archive
			// clients run at any form.
			if ( ( AXAdESForm == 8 ) && ( Self.TSPClient != null ) && ( !LTVerification ) )
			{
				AResult = AddArchiveTimestamp(Self.TSPClient, Formatter);
				if ( AResult != 0 && !FIgnoreTimestampFailure )
				{
					Result = AResult;
					return Result;
				}
			}
			int cnd4 = FArchiveTSPClients.Count - 1;
			int i4 = 0;
			if ( i4 <= cnd4 )
			{
				cnd4++;
				do
				{
					AResult = AddArchiveTimestamp(((TElCustomTSPClient) FArchiveTSPClients[i4]), Formatter);
					if ( AResult != 0 && !FIgnoreTimestampFailure )
					{
						Result = AResult;
						return Result;
					}
					i4++;
				} while ( i4 != cnd4 );
			}
			return Result;
		}

		/// <summary>
		/// Starts at version 1 and form 1 with empty queues; FQualifyingProperties stays null until
		/// Generate, so every Add call made before then is queued.
		/// </summary>
		public TElXAdESSigner(System.ComponentModel.Component AOwner) : base(AOwner)
		{
			FPolicyId = new SBXMLAdES.TElXMLSignaturePolicyId(1);
			FProductionPlace = new SBXMLAdES.TElXMLSignatureProductionPlace(1);
			FSignerRole = new SBXMLAdES.TElXMLSignerRole(1);
			FQualifyingPropertiesReferences = new SBXMLAdES.TElXMLQualifyingPropertiesReferenceList();
			FXAdESVersion = 1;
			FXAdESForm = 1;
			FCounterSignatures = new System.Collections.ArrayList();
			FAllDataObjectsTSPClients = new System.Collections.ArrayList();
			FSignatureTSPClients = new System.Collections.ArrayList();
			FRefsOnlyTSPClients = new System.Collections.ArrayList();
			FSigAndRefsTSPClients = new System.Collections.ArrayList();
			FArchiveTSPClients = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Resets the signed-property inputs and frees the generated properties, leaving
		/// FQualifyingProperties null. Version, form, TSP clients and queued lists are kept.
		/// </summary>
		public void Clear()
		{
			FIncluded = 0;
			FSigningTime = System.DateTime.MinValue;
			FPolicyId.Clear();
			FProductionPlace.Clear();
			FSignerRole.Clear();
			{
				object TempObj = FQualifyingProperties;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FQualifyingProperties = (SBXMLAdES.TElXMLQualifyingProperties)TempObj;
			}
			FQualifyingPropertiesReferences.Clear();
		}

		/// <summary>
		/// Discards any previous qualifying properties and builds new ones from the current
		/// version, form, signing time, production place, signer role, policy and signing
		/// certificates. Must run before anything reads QualifyingProperties.
		/// </summary>
		public void Generate()
		{
			{
				object TempObj = FQualifyingProperties;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FQualifyingProperties = (SBXMLAdES.TElXMLQualifyingProperties)TempObj;
			}
			FQualifyingPropertiesReferences.Clear();
			FQualifyingProperties = new SBXMLAdES.TElXMLQualifyingProperties(FXAdESVersion);
			FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XAdESForm = FXAdESForm;
			SBXMLAdES.TElXMLSignedSignatureProperties SigProps = FQualifyingProperties.SignedProperties.SignedSignatureProperties;
			// DateTime.MinValue means no time was set; version 1 then takes the current UTC time,
			// while other versions leave SignedTimeUTC unset.
			if ( FSigningTime != System.DateTime.MinValue )
				SigProps.SignedTimeUTC = FSigningTime;
			else if ( FXAdESVersion == 1 )
				SigProps.SignedTimeUTC = System.DateTime.UtcNow;
			// Included is a bit mask: bit value 2 copies the production place and bit value 1
			// copies the signer role, so 3 copies both, 2 only the place and 0 clears both.
			if ( (2 & FIncluded) > 0 )
				SigProps.SignatureProductionPlace.Assign((SBXMLAdES.TElXMLAdESElement)FProductionPlace);
			else
				SigProps.SignatureProductionPlace.Clear();
			if ( (1 & FIncluded) > 0 )
				SigProps.SignerRole.Assign((SBXMLAdES.TElXMLAdESElement)FSignerRole);
			else
				SigProps.SignerRole.Clear();
			// With no policy ID, the policy is marked implied only for version 1 or form 3;
			// otherwise SignaturePolicyIdentifier is left untouched.
			if ( FPolicyId.IsEmpty() )
			{
				if ( ( FXAdESVersion == 1 ) || ( FXAdESForm == 3 ) )
					SigProps.SignaturePolicyIdentifier.SignaturePolicyImplied = true;
			}
			else
			{
				SigProps.SignaturePolicyIdentifier.SignaturePolicyImplied = false;
				SigProps.SignaturePolicyIdentifier.SignaturePolicyId.Assign((SBXMLAdES.TElXMLAdESElement)FPolicyId);
			}
			// The certificate list is cleared first so it reflects only the current storage, added
			// in storage order; a null storage leaves it empty.
			SigProps.SigningCertificate.Clear();
			if ( FSigningCertificates != null )
			{
				int cnd = FSigningCertificates.Count - 1;
				int i = 0;
				if ( i <= cnd )
				{
					cnd++;
					do
					{
						SigProps.SigningCertificate.AddCertificate(FSigningCertificates[i], FXAdESVersion);
						i++;
					} while ( i != cnd );
				}
			}
		}

		/// <summary>
		/// Sets FXAdESForm directly, so the version checks of SetXAdESForm are not applied on this
		/// path.
		/// </summary>
		public void Generate(short AXAdESForm)
		{
			TElXAdESSigner Self = this;
			FXAdESForm = AXAdESForm;
			Self.Generate();
		}

		/// <summary>
		/// Only TElXMLSigner processors are accepted. Before the properties have an XML element the
		/// signer is queued for AddUnsignedObjects; afterwards the base class adds it at once.
		/// </summary>
		public override void AddCounterSignature(TElXMLProcessor Signer, TElXMLCustomFormatter Formatter)
		{
			if ( !(((object) Signer) is TElXMLSigner) )
			{
				throw new SBXMLDefs.EElXMLAdESError("Signer processor expected.");
			}
			if ( ( FQualifyingProperties == null ) || ( FQualifyingProperties.XMLElement == null ) )
			{
				FCounterSignatures.Add(Signer);
			}
			else
			{
				base.AddCounterSignature(Signer, Formatter);
			}
		}

		/// <summary>
		/// Data-object timestamps can only be queued. Once the properties are in XML this throws,
		/// because the timestamp belongs to the signed properties.
		/// </summary>
		public void AddAllDataObjectsTimestamp(TElCustomTSPClient ATSPClient)
		{
			if ( ( FQualifyingProperties == null ) || ( FQualifyingProperties.XMLElement == null ) )
				FAllDataObjectsTSPClients.Add(ATSPClient);
			else
				throw new SBXMLDefs.EElXMLAdESError("Cannot add AllDataObjectsTimeStamp to the signed xml document");
		}

		/// <summary>
		/// Queues the client before the properties are in XML; afterwards it stamps at once through
		/// AddUnsignedPropertiesTimestamp with code 1. A queued client returns 0.
		/// </summary>
		public override int AddSignatureTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter)
		{
			TElXAdESSigner Self = this;
			int AResult = 0;
			if ( ( FQualifyingProperties == null ) || ( FQualifyingProperties.XMLElement == null ) )
				FSignatureTSPClients.Add(ATSPClient);
			else
				AResult = Self.AddUnsignedPropertiesTimestamp(ATSPClient, 1, Formatter);
			return AResult;
		}

		/// <summary>
		/// Same queue-or-stamp rule as AddSignatureTimestamp, using code 2.
		/// </summary>
		public override int AddRefsOnlyTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter)
		{
			TElXAdESSigner Self = this;
			int AResult = 0;
			if ( ( FQualifyingProperties == null ) || ( FQualifyingProperties.XMLElement == null ) )
				FRefsOnlyTSPClients.Add(ATSPClient);
			else
				AResult = Self.AddUnsignedPropertiesTimestamp(ATSPClient, 2, Formatter);
			return AResult;
		}

		/// <summary>
		/// Same queue-or-stamp rule, using code 3.
		/// </summary>
		public override int AddSigAndRefsTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter)
		{
			TElXAdESSigner Self = this;
			int AResult = 0;
			if ( ( FQualifyingProperties == null ) || ( FQualifyingProperties.XMLElement == null ) )
				FSigAndRefsTSPClients.Add(ATSPClient);
			else
				AResult = Self.AddUnsignedPropertiesTimestamp(ATSPClient, 3, Formatter);
			return AResult;
		}

		/// <summary>
		/// Same queue-or-stamp rule, using code 7.
		/// </summary>
		public override int AddArchiveTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter)
		{
			TElXAdESSigner Self = this;
			int AResult = 0;
			if ( ( FQualifyingProperties == null ) || ( FQualifyingProperties.XMLElement == null ) )
				FArchiveTSPClients.Add(ATSPClient);
			else
				AResult = Self.AddUnsignedPropertiesTimestamp(ATSPClient, 7, Formatter);
			return AResult;
		}

		protected internal void SetSigningCertificates(SBCustomCertStorage.TElCustomCertStorage Value)
		{
			if ( FSigningCertificates != Value )
				FSigningCertificates = Value;
		}

		/// <summary>
		/// Assigning a non-null client raises forms 1, 2 and 3 to 4; assigning null does not lower
		/// the form again.
		/// </summary>
		protected internal void SetTSPClient(SBTSPClient.TElCustomTSPClient Value)
		{
			if ( FTSPClient != Value )
			{
				FTSPClient = Value;
				if ( ( FTSPClient != null ) && ( ( FXAdESForm == 1 ) || ( FXAdESForm == 2 ) || ( FXAdESForm == 3 ) ) )
					FXAdESForm = 4;
			}
		}

		/// <summary>
		/// Form 1 is only accepted with version 1, and forms 2 and 3 only with other versions; for
		/// example, version 2 with form 1 throws. Other values pass unchecked.
		/// </summary>
		protected internal void SetXAdESForm(short Value)
		{
			if ( ( ( Value == 1 ) && ( FXAdESVersion != 1 ) ) || ( ( ( Value == 2 ) || ( Value == 3 ) ) && ( FXAdESVersion == 1 ) ) )
				throw new SBXMLDefs.EElXMLAdESError("XAdES form not supported by this XAdES version.");
			else
				FXAdESForm = Value;
		}

		/// <summary>
		/// Unlike the form setter, this never throws; it moves the form to a compatible value.
		/// Moving to version 2 with form 1 gives form 3, and moving to version 1 with form 2 or 3
		/// gives form 1.
		/// </summary>
		protected internal void SetXAdESVersion(short Value)
		{
			FXAdESVersion = Value;
			if ( ( FXAdESForm == 1 ) && ( FXAdESVersion != 1 ) )
				FXAdESForm = 3;
			if ( ( ( FXAdESForm == 2 ) || ( FXAdESForm == 3 ) ) && ( FXAdESVersion == 1 ) )
				FXAdESForm = 1;
		}

		public SBXMLAdES.TElXMLSignaturePolicyId PolicyId
		{
			get
			{
				return FPolicyId;
			}
			set
			{
				FPolicyId = value;
			}
		}

		public SBXMLAdES.TElXMLSignatureProductionPlace ProductionPlace
		{
			get
			{
				return FProductionPlace;
			}
			set
			{
				FProductionPlace = value;
			}
		}

		public SBXMLAdES.TElXMLSignerRole SignerRole
		{
			get
			{
				return FSignerRole;
			}
			set
			{
				FSignerRole = value;
			}
		}

		public TElXMLQualifyingProperties QualifyingProperties
		{
			get
			{
				return FQualifyingProperties;
			}
			set
			{
				FQualifyingProperties = value;
			}
		}

		/// <summary>
		/// Read-only here; Clear and Generate empty this list but keep the same object.
		/// </summary>
		public SBXMLAdES.TElXMLQualifyingPropertiesReferenceList QualifyingPropertiesReferences
		{
			get
			{
				return FQualifyingPropertiesReferences;
			}
		}

		public SBCustomCertStorage.TElCustomCertStorage SigningCertificates
		{
			get
			{
				return FSigningCertificates;
			}
			set
			{
				TElXAdESSigner Self = this;
				Self.SetSigningCertificates(value);
			}
		}

		/// <summary>
		/// Leaving it at DateTime.MinValue lets Generate choose the time by version.
		/// </summary>
		public System.DateTime SigningTime
		{
			get
			{
				return FSigningTime;
			}
			set
			{
				FSigningTime = value;
			}
		}

		/// <summary>
		/// Bit mask read by Generate: value 2 includes ProductionPlace, value 1 includes
		/// SignerRole.
		/// </summary>
		public int Included
		{
			get
			{
				return FIncluded;
			}
			set
			{
				FIncluded = value;
			}
		}

		public SBTSPClient.TElCustomTSPClient TSPClient
		{
			get
			{
				return FTSPClient;
			}
			set
			{
				TElXAdESSigner Self = this;
				Self.SetTSPClient(value);
			}
		}

		public bool IgnoreTimestampFailure
		{
			get
			{
				return FIgnoreTimestampFailure;
			}
			set
			{
				FIgnoreTimestampFailure = value;
			}
		}

		/// <summary>
		/// Writes go through SetXAdESForm and may throw for a form that does not fit the current
		/// version.
		/// </summary>
		public short XAdESForm
		{
			get
			{
				return FXAdESForm;
			}
			set
			{
				TElXAdESSigner Self = this;
				Self.SetXAdESForm(value);
			}
		}

		/// <summary>
		/// Writes go through SetXAdESVersion, which can change XAdESForm as a side effect.
		/// </summary>
		public short XAdESVersion
		{
			get
			{
				return FXAdESVersion;
			}
			set
			{
				TElXAdESSigner Self = this;
				Self.SetXAdESVersion(value);
			}
		}

		/// <summary>
		/// True when any certificate or revocation reference or value is present. Attribute
		/// references count only from version 2 up, and attribute authority and attribute
		/// revocation values only from version 3 up. Requires FQualifyingProperties to be non-null.
		/// </summary>
		private bool HasValidationData()
		{
			SBXMLAdES.TElXMLUnsignedSignatureProperties Props = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
			return !Props.CompleteCertificateRefs.IsEmpty() || !Props.CompleteRevocationRefs.IsEmpty() || ( FXAdESVersion != 1 && !Props.AttributeCertificateRefs.IsEmpty() ) || ( FXAdESVersion != 1 && !Props.AttributeRevocationRefs.IsEmpty() ) || !Props.CertificateValues.IsEmpty() || !Props.RevocationValues.IsEmpty() || ( FXAdESVersion >= 3 && !Props.AttrAuthoritiesCertValues.IsEmpty() ) || ( FXAdESVersion >= 3 && !Props.AttributeRevocationValues.IsEmpty() );
		}

		/// <summary>
		/// The FDisposed flag makes repeated calls do nothing. Owned lists and property objects are
		/// freed only on explicit disposal, and base.Dispose sits in finally so it runs even if
		/// freeing throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if ( !FDisposed )
			{
				try
				{
					if ( Disposing )
					{
						{
							object TempObj = FCounterSignatures;
							SBUtils.__Global.FreeAndNil(ref TempObj);
							FCounterSignatures = (System.Collections.ArrayList)TempObj;
						}
						{
							object TempObj1 = FAllDataObjectsTSPClients;
							SBUtils.__Global.FreeAndNil(ref TempObj1);
							FAllDataObjectsTSPClients = (System.Collections.ArrayList)TempObj1;
						}
						{
							object TempObj2 = FSignatureTSPClients;
							SBUtils.__Global.FreeAndNil(ref TempObj2);
							FSignatureTSPClients = (System.Collections.ArrayList)TempObj2;
						}
						{
							object TempObj3 = FRefsOnlyTSPClients;
							SBUtils.__Global.FreeAndNil(ref TempObj3);
							FRefsOnlyTSPClients = (System.Collections.ArrayList)TempObj3;
						}
						{
							object TempObj4 = FSigAndRefsTSPClients;
							SBUtils.__Global.FreeAndNil(ref TempObj4);
							FSigAndRefsTSPClients = (System.Collections.ArrayList)TempObj4;
						}
						{
							object TempObj5 = FArchiveTSPClients;
							SBUtils.__Global.FreeAndNil(ref TempObj5);
							FArchiveTSPClients = (System.Collections.ArrayList)TempObj5;
						}
						{
							object TempObj6 = FPolicyId;
							SBUtils.__Global.FreeAndNil(ref TempObj6);
							FPolicyId = (SBXMLAdES.TElXMLSignaturePolicyId)TempObj6;
						}
						{
							object TempObj7 = FProductionPlace;
							SBUtils.__Global.FreeAndNil(ref TempObj7);
							FProductionPlace = (SBXMLAdES.TElXMLSignatureProductionPlace)TempObj7;
						}
						{
							object TempObj8 = FSignerRole;
							SBUtils.__Global.FreeAndNil(ref TempObj8);
							FSignerRole = (SBXMLAdES.TElXMLSignerRole)TempObj8;
						}
						{
							object TempObj9 = FQualifyingProperties;
							SBUtils.__Global.FreeAndNil(ref TempObj9);
							FQualifyingProperties = (SBXMLAdES.TElXMLQualifyingProperties)TempObj9;
						}
						{
							object TempObj10 = FQualifyingPropertiesReferences;
							SBUtils.__Global.FreeAndNil(ref TempObj10);
							FQualifyingPropertiesReferences = (SBXMLAdES.TElXMLQualifyingPropertiesReferenceList)TempObj10;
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
		/// Set once the first Dispose call has run.
		/// </summary>
		private bool FDisposed;
		/// <summary>
		/// Countersigners queued by AddCounterSignature before the properties exist, replayed first
		/// in AddUnsignedObjects.
		/// </summary>
		protected System.Collections.ArrayList FCounterSignatures;

		/// <summary>
		/// Default client for signature timestamps and, at higher forms, for reference and archive
		/// timestamps; set it through SetTSPClient so the form is raised.
		/// </summary>
		protected TElCustomTSPClient FTSPClient;

		/// <summary>
		/// Clients for data-object timestamps, read only by TimestampDataObjects.
		/// </summary>
		protected System.Collections.ArrayList FAllDataObjectsTSPClients;

		protected System.Collections.ArrayList FSignatureTSPClients;

		protected System.Collections.ArrayList FRefsOnlyTSPClients;

		protected System.Collections.ArrayList FSigAndRefsTSPClients;

		protected System.Collections.ArrayList FArchiveTSPClients;

		/// <summary>
		/// When true, a failing timestamp is skipped and processing continues with the next client
		/// or layer.
		/// </summary>
		protected bool FIgnoreTimestampFailure;

	}
}
