/*
 * Verifies the XAdES qualifying properties of an XML signature and the timestamps attached to
 * them. Load binds the parsed properties and DOM elements, derives version, form and flags,
 * matches certificates from CertStorage against the signing-certificate IDs, then fills six
 * per-category lists of timestamp infos. Validate runs InternalValidateTimestamps over those lists
 * in a fixed order. For each timestamp, CheckTimestamp maps the info back to its XML timestamp
 * element, resolves its URIs against the document and verifies it, while the TSA certificate is
 * validated separately. The lists own their entries: ClearTSPInfos disposes them, so counts and
 * getters reflect only the most recent Load or reload, and Dispose frees everything.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections;

namespace SBXMLAdESIntf
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[System.ComponentModel.ToolboxItem(true)]
	[ComVisible(true)]
	public class TElXAdESVerifier : TElXAdESProcessor
	{
		/// <summary>
		/// Guards Dispose so the release steps run only once, and base.Dispose runs only while the
		/// flag is still false.
		/// </summary>
		private bool FDisposed;
		/// <summary>
		/// External storage that Load searches for certificates matching the signing-certificate
		/// IDs. It is only referenced: the setter stores it and Dispose does not free it.
		/// </summary>
		protected SBCustomCertStorage.TElCustomCertStorage FCertStorage;
		/// <summary>
		/// Signing-certificate ID list taken from SignedSignatureProperties. It is null before a
		/// successful Load and after Dispose, which GetCertIDCount and GetCertID both allow for.
		/// </summary>
		protected SBXMLAdES.TElXMLCertIDList FCertIDs;
		/// <summary>
		/// Entry of FSignatureTSPInfos chosen as the timestamp covering the signature. It is not
		/// owned separately, so ClearTSPInfos only drops the reference and disposes the object
		/// through the list.
		/// </summary>
		protected SBTSPClient.TElClientTSPInfo FTSPInfo;
		/// <summary>
		/// One list per timestamp category, holding TElClientTSPInfo objects that ClearTSPInfos
		/// disposes.
		/// </summary>
		protected ArrayList FIndividualDataObjectsTSPInfos;
		protected ArrayList FAllDataObjectsTSPInfos;
		protected ArrayList FSignatureTSPInfos;
		protected ArrayList FRefsOnlyTSPInfos;
		protected ArrayList FSigAndRefsTSPInfos;
		/// <summary>
		/// Holds classic archive timestamps first and the v1.4.1 ones after them. CheckTimestamp
		/// relies on this order when it maps an index back to an XML element.
		/// </summary>
		protected ArrayList FArchiveTSPInfos;
		/// <summary>
		/// Earliest time among fully valid signature, SigAndRefs and archive timestamps, written by
		/// InternalValidateTimestamps. The OLE Automation date 0.0 marks it as unset.
		/// </summary>
		protected DateTime FCertifiedSigningTime;
		/// <summary>
		/// Latest time among fully valid archive timestamps; the OLE Automation date 0.0 marks it
		/// as unset.
		/// </summary>
		protected DateTime FLastArchivalTime;

		/// <summary>
		/// Disposes every info in every list before clearing that list, so no disposed object stays
		/// reachable through a getter. FTSPInfo is nulled first because it points into
		/// FSignatureTSPInfos.
		/// </summary>
		protected void ClearTSPInfos()
		{
			FTSPInfo = null;
			for (int j = 0; j < FIndividualDataObjectsTSPInfos.Count; j++)
			{
				((SBTSPClient.TElClientTSPInfo) (FIndividualDataObjectsTSPInfos[j])).Dispose();
			}
			FIndividualDataObjectsTSPInfos.Clear();
			for (int j = 0; j < FAllDataObjectsTSPInfos.Count; j++)
			{
				((SBTSPClient.TElClientTSPInfo) (FAllDataObjectsTSPInfos[j])).Dispose();
			}
			FAllDataObjectsTSPInfos.Clear();
			for (int j = 0; j < FSignatureTSPInfos.Count; j++)
			{
				((SBTSPClient.TElClientTSPInfo) (FSignatureTSPInfos[j])).Dispose();
			}
			FSignatureTSPInfos.Clear();
			for (int j = 0; j < FRefsOnlyTSPInfos.Count; j++)
			{
				((SBTSPClient.TElClientTSPInfo) (FRefsOnlyTSPInfos[j])).Dispose();
			}
			FRefsOnlyTSPInfos.Clear();
			for (int j = 0; j < FSigAndRefsTSPInfos.Count; j++)
			{
				((SBTSPClient.TElClientTSPInfo) (FSigAndRefsTSPInfos[j])).Dispose();
			}
			FSigAndRefsTSPInfos.Clear();
			for (int j = 0; j < FArchiveTSPInfos.Count; j++)
			{
				((SBTSPClient.TElClientTSPInfo) (FArchiveTSPInfos[j])).Dispose();
			}
			FArchiveTSPInfos.Clear();
			// Reset to the OLE zero date, which InternalValidateOneTimestampList treats as "no
			// time yet". Without this reset, times from an earlier load would survive into the
			// next validation.
			FCertifiedSigningTime = DateTime.FromOADate(0.0);
			FLastArchivalTime = DateTime.FromOADate(0.0);
		}

		/// <summary>
		/// The order matters here. The base reload runs first, then the PKI cache is emptied, and
		/// the old infos are disposed before loading. Without the clear step, LoadTimestampInfos
		/// would append a second copy of every timestamp.
		/// </summary>
		protected override void ReloadUnsignedSignatureProperties()
		{
			base.ReloadUnsignedSignatureProperties();
			this.ClearPKICache();
			this.ClearTSPInfos();
			this.LoadUnsignedSignatureProperties();
		}

		/// <summary>
		/// Expects empty lists, because LoadTimestampInfos appends. After filling the lists it
		/// picks FTSPInfo. The index j of a matching XML signature timestamp is reused as an index
		/// into FSignatureTSPInfos, and the final check keeps that index within range.
		/// </summary>
		protected void LoadUnsignedSignatureProperties()
		{
			string signatureId;
			SBXMLAdES.TElXMLUnsignedSignatureProperties UnsignedProp;
			int CertIdx;
			SBXMLAdES.TElXMLCustomTimestampList qlist;
			SBXMLAdES.TElXMLTimestamp tst;
			SBXMLAdES.TElXMLTimestamp_v1_2_2 tst122;
			SBXMLAdES.TElXMLGenericTimestamp gtst;
			signatureId = base.FSignatureValueElement["Id"];
			// -1 means no covering timestamp was found; FTSPInfo then stays null.
			CertIdx = -1;
			UnsignedProp = base.FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
			this.LoadTimestampInfos(FIndividualDataObjectsTSPInfos, base.FQualifyingProperties.SignedProperties.SignedDataObjectProperties.IndividualDataObjectsTimestamps);
			this.LoadTimestampInfos(FAllDataObjectsTSPInfos, base.FQualifyingProperties.SignedProperties.SignedDataObjectProperties.AllDataObjectsTimestamps);
			this.LoadTimestampInfos(FSignatureTSPInfos, UnsignedProp.SignatureTimestamps);
			this.LoadTimestampInfos(FRefsOnlyTSPInfos, UnsignedProp.RefsOnlyTimestamps);
			this.LoadTimestampInfos(FSigAndRefsTSPInfos, UnsignedProp.SigAndRefsTimestamps);
			// Both archive collections feed one list, classic first and v1.4.1 second.
			this.LoadTimestampInfos(FArchiveTSPInfos, UnsignedProp.ArchiveTimestamps);
			this.LoadTimestampInfos(FArchiveTSPInfos, UnsignedProp.ArchiveTimestampsV141);
			qlist = base.FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SignatureTimestamps;
			switch (base.FXAdESVersion)
			{
				// For version 1, the first timestamp with any HashDataInfo URI whose Id equals the
				// SignatureValue Id wins. The inner break leaves the URI loop and the CertIdx test
				// leaves the timestamp loop.
				case 1: 
				{
					for (int j = 0; j < qlist.Count; j++)
					{
						tst = (SBXMLAdES.TElXMLTimestamp) (qlist[j]);
						for (int i = 0; i < tst.HashDataInfos.Count; i++)
						{
							// URIs for which ExtractIdFromLocalURI throws are treated as
							// non-matching rather than aborting the load.
							try
							{
								if (SBXMLUtils.__Global.ExtractIdFromLocalURI(tst.HashDataInfos[i].URI) == signatureId)
								{
									CertIdx = j;
									break;
								}
							}
							catch
							{
							}
							
						}
						if (CertIdx >= 0)
						{
							break;
						}
					}
					break;
				}
				
				// Version 2 runs the same search over the Includes of v1.2.2 timestamps.
				case 2: 
				{
					for (int j = 0; j < qlist.Count; j++)
					{
						tst122 = (SBXMLAdES.TElXMLTimestamp_v1_2_2) (qlist[j]);
						for (int i = 0; i < tst122.Includes.Count; i++)
						{
							try
							{
								if (SBXMLUtils.__Global.ExtractIdFromLocalURI(tst122.Includes[i].URI) == signatureId)
								{
									CertIdx = j;
									break;
								}
							}
							catch
							{
							}
							
						}
						if (CertIdx >= 0)
						{
							break;
						}
					}
					break;
				}
				
				// Versions 3 and 4 do no URI matching. Any signature timestamp with no Includes
				// sets CertIdx to 0 rather than j, so the first signature timestamp info is
				// chosen. Timestamps that do have Includes never select one.
				case 3: 
				case 4: 
				{
					for (int j = 0; j < qlist.Count; j++)
					{
						gtst = (SBXMLAdES.TElXMLGenericTimestamp) (qlist[j]);
						// Take into account timestamps featuring no child URI References
						if (gtst.Includes.Count == 0)
						{
							CertIdx = 0;
						}
					}
					break;
				}
				
			}
			// Guards the case where the XML list and the info list differ in length, for example
			// when the chosen element yielded no info.
			if (CertIdx >= 0 && FSignatureTSPInfos.Count > CertIdx)
			{
				FTSPInfo = (SBTSPClient.TElClientTSPInfo) FSignatureTSPInfos[CertIdx];
			}
		}

		/// <summary>
		/// Validates all six categories in order and threads Validity through them. Invalid can be
		/// reached from any state, while incomplete only replaces valid. Each category has its own
		/// pair of invalid and incomplete reason bits, from 65536/131072 for individual data
		/// objects up to 67108864/134217728 for archive timestamps. For example, one invalid
		/// individual-data-object timestamp sets Reasons |= 65536 and makes the result invalid for
		/// good.
		/// </summary>
		protected TSBXAdESValidity InternalValidateTimestamps(ref int Reasons)
		{
			TSBXAdESValidity Validity;
			DateTime LastTime;
			Validity = TSBXAdESValidity.xsvValid;
			// For the data-object and refs-only lists, this local is passed as both FirstTime and
			// LastTime. Both updates therefore write one variable whose value is never read
			// afterwards.
			LastTime = default(DateTime);
			Validity = InternalValidateOneTimestampList(FIndividualDataObjectsTSPInfos, Validity, ref LastTime, ref LastTime, 65536, 131072, ref Reasons);
			Validity = InternalValidateOneTimestampList(FAllDataObjectsTSPInfos, Validity, ref LastTime, ref LastTime, 262144, 524288, ref Reasons);
			// Only the signature, SigAndRefs and archive categories lower FCertifiedSigningTime.
			// Only the archive category sets FLastArchivalTime.
			Validity = InternalValidateOneTimestampList(FSignatureTSPInfos, Validity, ref FCertifiedSigningTime, ref LastTime, 1048576, 2097152, ref Reasons);
			Validity = InternalValidateOneTimestampList(FRefsOnlyTSPInfos, Validity, ref LastTime, ref LastTime, 4194304, 8388608, ref Reasons);
			Validity = InternalValidateOneTimestampList(FSigAndRefsTSPInfos, Validity, ref FCertifiedSigningTime, ref LastTime, 16777216, 33554432, ref Reasons);
			Validity = InternalValidateOneTimestampList(FArchiveTSPInfos, Validity, ref FCertifiedSigningTime, ref FLastArchivalTime, 67108864, 134217728, ref Reasons);
			return Validity;
		}

		/// <summary>
		/// Returns 0 before Load has set FCertIDs or after Dispose.
		/// </summary>
		protected int GetCertIDCount()
		{
			if (FCertIDs != null)
			{
				return FCertIDs.Count;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Stores the reference only. The new storage is searched at the next Load, not
		/// immediately.
		/// </summary>
		protected void SetCertStorage(SBCustomCertStorage.TElCustomCertStorage Value)
		{
			if (FCertStorage != Value)
			{
				FCertStorage = Value;
			}
		}

		/// <summary>
		/// These six counts reflect the lists as filled by the last Load or reload.
		/// </summary>
		protected int GetIndividualDataObjectsTimestampCount()
		{
			return FIndividualDataObjectsTSPInfos.Count;
		}

		protected int GetAllDataObjectsTimestampCount()
		{
			return FAllDataObjectsTSPInfos.Count;
		}

		protected int GetSignatureTimestampCount()
		{
			return FSignatureTSPInfos.Count;
		}

		protected int GetRefsOnlyTimestampCount()
		{
			return FRefsOnlyTSPInfos.Count;
		}

		protected int GetSigAndRefsTimestampCount()
		{
			return FSigAndRefsTSPInfos.Count;
		}

		protected int GetArchiveTimestampCount()
		{
			return FArchiveTSPInfos.Count;
		}

		/// <summary>
		/// Range-checked against FCertIDs and throws EElXMLAdESError naming the index, which also
		/// happens when FCertIDs is null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public SBXMLAdES.TElXMLCertID GetCertID(int Index)
		{
			if (FCertIDs != null && Index >= 0 && Index < FCertIDs.Count)
			{
				return FCertIDs[Index];
			}
			throw new SBXMLDefs.EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		/// <summary>
		/// Returns the list entry itself, owned by the verifier. It is disposed by the next Load,
		/// reload or Dispose, so callers must not hold it past those calls.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public SBTSPClient.TElClientTSPInfo GetIndividualDataObjectsTimestamp(int Index)
		{
			if (Index >= 0 && Index < FIndividualDataObjectsTSPInfos.Count)
			{
				return (SBTSPClient.TElClientTSPInfo) FIndividualDataObjectsTSPInfos[Index];
			}
			throw new SBXMLDefs.EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public SBTSPClient.TElClientTSPInfo GetAllDataObjectsTimestamp(int Index)
		{
			if (Index >= 0 && Index < FAllDataObjectsTSPInfos.Count)
			{
				return (SBTSPClient.TElClientTSPInfo) FAllDataObjectsTSPInfos[Index];
			}
			throw new SBXMLDefs.EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public SBTSPClient.TElClientTSPInfo GetSignatureTimestamp(int Index)
		{
			if (Index >= 0 && Index < FSignatureTSPInfos.Count)
			{
				return (SBTSPClient.TElClientTSPInfo) FSignatureTSPInfos[Index];
			}
			throw new SBXMLDefs.EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public SBTSPClient.TElClientTSPInfo GetRefsOnlyTimestamp(int Index)
		{
			if (Index >= 0 && Index < FRefsOnlyTSPInfos.Count)
			{
				return (SBTSPClient.TElClientTSPInfo) FRefsOnlyTSPInfos[Index];
			}
			throw new SBXMLDefs.EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public SBTSPClient.TElClientTSPInfo GetSigAndRefsTimestamp(int Index)
		{
			if (Index >= 0 && Index < FSigAndRefsTSPInfos.Count)
			{
				return (SBTSPClient.TElClientTSPInfo) FSigAndRefsTSPInfos[Index];
			}
			throw new SBXMLDefs.EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public SBTSPClient.TElClientTSPInfo GetArchiveTimestamp(int Index)
		{
			if (Index >= 0 && Index < FArchiveTSPInfos.Count)
			{
				return (SBTSPClient.TElClientTSPInfo) FArchiveTSPInfos[Index];
			}
			throw new SBXMLDefs.EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		/// <summary>
		/// Managed cleanup runs only when Disposing is true. Property objects are only
		/// dereferenced, while the signing-certificate storage and the lists are freed.
		/// base.Dispose sits in finally so it runs even if a release step throws. In that case
		/// FDisposed stays false.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						FCertIDs = null;
						FPolicyId = null; 
						FProductionPlace = null; 
						FSignerRole = null;
						FQualifyingProperties = null; 
						FQualifyingPropertiesReferences = null;
						// FreeAndNil takes an object by ref, so each field is routed through Temp
						// and then cast back.
						object Temp = FSigningCertificates;
						SBUtils.__Global.FreeAndNil(ref Temp);
						FSigningCertificates = Temp as SBCustomCertStorage.TElCustomCertStorage;
						// Must come before the lists are freed, because it iterates them to
						// dispose their entries.
						ClearTSPInfos();
						Temp = FIndividualDataObjectsTSPInfos;
						SBUtils.__Global.FreeAndNil(ref Temp);
						FIndividualDataObjectsTSPInfos = Temp as ArrayList;
						Temp = FAllDataObjectsTSPInfos;
						SBUtils.__Global.FreeAndNil(ref Temp);
						FAllDataObjectsTSPInfos = Temp as ArrayList;
						Temp = FSignatureTSPInfos;
						SBUtils.__Global.FreeAndNil(ref Temp);
						FSignatureTSPInfos = Temp as ArrayList;
						Temp = FRefsOnlyTSPInfos;
						SBUtils.__Global.FreeAndNil(ref Temp);
						FRefsOnlyTSPInfos = Temp as ArrayList;
						Temp = FSigAndRefsTSPInfos;
						SBUtils.__Global.FreeAndNil(ref Temp);
						FSigAndRefsTSPInfos = Temp as ArrayList;
						Temp = FArchiveTSPInfos;
						SBUtils.__Global.FreeAndNil(ref Temp);
						FArchiveTSPInfos = Temp as ArrayList;
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		// Constructor
		public TElXAdESVerifier(System.ComponentModel.Component AOwner) : base(AOwner)
		{
			// Owned storage that collects matched signing certificates; it is freed in Dispose.
			// The lists are created here so that the getters and ClearTSPInfos work before any
			// Load.
			FSigningCertificates = new SBCustomCertStorage.TElMemoryCertStorage(null);
			FIndividualDataObjectsTSPInfos = new ArrayList();
			FAllDataObjectsTSPInfos = new ArrayList();
			FSignatureTSPInfos = new ArrayList();
			FRefsOnlyTSPInfos = new ArrayList();
			FSigAndRefsTSPInfos = new ArrayList();
			FArchiveTSPInfos = new ArrayList();
			// The OLE zero date is the "unset" marker shared with ClearTSPInfos and
			// InternalValidateOneTimestampList.
			FCertifiedSigningTime = DateTime.FromOADate(0.0);
			FLastArchivalTime = DateTime.FromOADate(0.0);
		}

		/// <summary>
		/// Disposes the old infos first, then binds the new elements and resets
		/// FSigningCertificates with the current crypto provider manager. With no qualifying
		/// properties it returns early, leaving the lists and the signing-certificate storage
		/// empty.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Load(SBXMLAdES.TElXMLQualifyingProperties QProp, SBXMLAdES.TElXMLQualifyingPropertiesReferenceList QPropRefList, SBXMLCore.TElXMLDOMElement SignedInfo, SBXMLCore.TElXMLDOMElement SignatureValue, SBXMLSec.TElXMLKeyInfo KeyInfo, SBXMLSec.TElXMLReferenceList AReferences, object AObjects)
		{
			SBXMLAdES.TElXMLUnsignedSignatureProperties UnsignedSignatureProperties;
			SBXMLAdES.TElXMLSignedSignatureProperties SignedSignatureProperties;
			ClearTSPInfos();
			FQualifyingProperties = QProp;
			FQualifyingPropertiesReferences = QPropRefList;
			FSignedInfoElement = SignedInfo;
			FSignatureValueElement = SignatureValue;
			FKeyInfo = KeyInfo;
			FReferences = AReferences;
			FObjects = AObjects;
			FSigningCertificates.Clear();
			FSigningCertificates.CryptoProviderManager = FCryptoProviderManager;
			if (FQualifyingProperties == null)
			{
				return;
			}
			// Version 3 is promoted to 4 when TimeStampValidationData entries or v1.4.1 archive
			// timestamps are present. Versions 3 and 4 share the same handling in every switch in
			// this class.
			FXAdESVersion = FQualifyingProperties.XAdESVersion;
			UnsignedSignatureProperties = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
			if (FXAdESVersion == 3 && (UnsignedSignatureProperties.TimeStampValidationDataList != null && UnsignedSignatureProperties.TimeStampValidationDataList.Count > 0 || (UnsignedSignatureProperties.ArchiveTimestampsV141 != null && UnsignedSignatureProperties.ArchiveTimestampsV141.Count > 0)))
			{
				FXAdESVersion = (short) 4;
			}
			SignedSignatureProperties = FQualifyingProperties.SignedProperties.SignedSignatureProperties;
			FProductionPlace = SignedSignatureProperties.SignatureProductionPlace;
			FSignerRole = SignedSignatureProperties.SignerRole;
			// With no unsigned signature properties, the form is 1 for version 1 and 3 otherwise;
			// else the form comes from the properties. Form 3 then drops to 2 when the policy
			// identifier is empty. For example, version 2 with no unsigned properties and no
			// policy gives 3, then 2.
			if (FQualifyingProperties.UnsignedProperties.IsEmpty() || FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.IsEmpty())
			{
				if (FQualifyingProperties.XAdESVersion == 1)
				{
					FXAdESForm = 1;
				}
				else
				{
					FXAdESForm = 3;
				}
			}
			else
			{
				FXAdESForm = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XAdESForm;
			}
			if (FXAdESForm == 3 && SignedSignatureProperties.SignaturePolicyIdentifier.IsEmpty())
			{
				FXAdESForm = 2;
			}
			// Bit flags: 1 when a signer role is present, 2 when a production place is present.
			// Both present gives 3.
			FIncluded = 0;
			if (!FSignerRole.IsEmpty())
			{
				FIncluded++;
			}
			if (!SignedSignatureProperties.SignatureProductionPlace.IsEmpty())
			{
				FIncluded+=2;
			}
			// A null PolicyId therefore also covers an implied policy.
			if (SignedSignatureProperties.SignaturePolicyIdentifier.SignaturePolicyImplied)
			{
				FPolicyId = null;
			}
			else
			{
				FPolicyId = SignedSignatureProperties.SignaturePolicyIdentifier.SignaturePolicyId;
			}
			try
			{
				FSigningTime = SignedSignatureProperties.SignedTimeUTC;
			}
			catch
			{
// if we do not have a signing time,
				FSigningTime = DateTime.MinValue;
// we just return an invalid date and time
			}
			
			FCertIDs = SignedSignatureProperties.SigningCertificate;
			// Adds each storage certificate for which HasCertificate returns an index of 0 or
			// more. Without CertStorage, SigningCertificates stays empty.
			if (FCertStorage != null)
			{
				for (int j = 0; j < FCertStorage.Count; j++)
				{
					if (FCertIDs.HasCertificate(FCertStorage[j]) >= 0)
					{
						FSigningCertificates.Add(FCertStorage[j], true);
					}
				}
			}
			// Runs last because it reads FSignatureValueElement, FQualifyingProperties and
			// FXAdESVersion, all set above.
			LoadUnsignedSignatureProperties();
		}

		/// <summary>
		/// Requires a TElXMLSigner and a qualifying properties element with XML, and throws before
		/// calling the base otherwise.
		/// </summary>
		public override void AddCounterSignature(SBXMLSec.TElXMLProcessor Signer, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (!(Signer is SBXMLSig.TElXMLSigner))
			{
				throw new SBXMLDefs.EElXMLAdESError("Signer processor expected.");
			}
			if (FQualifyingProperties == null || FQualifyingProperties.XMLElement == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("QualifyingProperties object not found (or signature is not calculated).");
			}
			base.AddCounterSignature(Signer, Formatter);
		}

		/// <summary>
		/// The type codes passed here, 1, 2, 3 and 7, are the same codes CheckTimestamp uses for
		/// signature, refs-only, sig-and-refs and archive timestamps.
		/// </summary>
		public override int AddSignatureTimestamp(SBTSPClient.TElCustomTSPClient ATSPClient, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (FQualifyingProperties == null || FQualifyingProperties.XMLElement == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("QualifyingProperties object not found (or signature is not calculated).");
			}
			return AddUnsignedPropertiesTimestamp(ATSPClient, 1, Formatter);
		}

		public override int AddRefsOnlyTimestamp(SBTSPClient.TElCustomTSPClient ATSPClient, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (FQualifyingProperties == null || FQualifyingProperties.XMLElement == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("QualifyingProperties object not found (or signature is not calculated).");
			}
			return AddUnsignedPropertiesTimestamp(ATSPClient, 2, Formatter);
		}

		public override int AddSigAndRefsTimestamp(SBTSPClient.TElCustomTSPClient ATSPClient, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (FQualifyingProperties == null || FQualifyingProperties.XMLElement == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("QualifyingProperties object not found (or signature is not calculated).");
			}
			return AddUnsignedPropertiesTimestamp(ATSPClient, 3, Formatter);
		}

		public override int AddArchiveTimestamp(SBTSPClient.TElCustomTSPClient ATSPClient, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (FQualifyingProperties == null || FQualifyingProperties.XMLElement == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("QualifyingProperties object not found (or signature is not calculated).");
			}
			return AddUnsignedPropertiesTimestamp(ATSPClient, 7, Formatter);
		}

		/// <summary>
		/// Upgrades first, so versions other than 3 and 4 throw "Invalid XAdES version" before the
		/// properties check. It then uses the same archive code 7 as AddArchiveTimestamp.
		/// </summary>
		public int AddArchiveTimestampV141(SBTSPClient.TElCustomTSPClient ATSPClient, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			this.UpgradeToXAdESv141();
			if (FQualifyingProperties == null || FQualifyingProperties.XMLElement == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("QualifyingProperties object not found (or signature is not calculated).");
			}
			return this.AddUnsignedPropertiesTimestamp(ATSPClient, 7, Formatter);
		}

		/// <summary>
		/// Flattens every category, in the order individual, all data objects, signature,
		/// refs-only, sig-and-refs and archive, into one list of references. That list is passed
		/// with an empty string. The entries stay owned by the six lists, so nothing is disposed
		/// here.
		/// </summary>
		public override TSBXAdESValidity AddTimestampValidationData(SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			ArrayList TSPInfos;
			TSPInfos = new ArrayList();
			try
			{
				SaveTSPInfos(FIndividualDataObjectsTSPInfos, TSPInfos);
				SaveTSPInfos(FAllDataObjectsTSPInfos, TSPInfos);
				SaveTSPInfos(FSignatureTSPInfos, TSPInfos);
				SaveTSPInfos(FRefsOnlyTSPInfos, TSPInfos);
				SaveTSPInfos(FSigAndRefsTSPInfos, TSPInfos);
				SaveTSPInfos(FArchiveTSPInfos, TSPInfos);
				return AddTimestampValidationData(TSPInfos, "", Formatter);
			}
			finally
			{
				TSPInfos = null;
			}
		}

		/// <summary>
		/// Finds Info by reference identity, searching the lists in category order. It records the
		/// matching XML timestamp list, a type code and the index; the codes are 16 individual, 8
		/// all data objects, 1 signature, 2 refs-only, 3 sig-and-refs and 7 archive. Returns false
		/// when Info is not found or cannot be mapped to an element of the expected class, or when
		/// the document has no root.
		/// </summary>
		public bool CheckTimestamp(SBTSPClient.TElClientTSPInfo Info)
		{
			bool Result = false;
			int InfoInd = -1;
			SBXMLAdES.TElXMLCustomTimestampList TimestampList = null;
			int TimestampType = 0;
			SBXMLCore.TElXMLNodeSet DefaultData = null;
			SBXMLAdES.TElXMLCustomTimestampList TempTimestampList = null;
			SBXMLAdES.TElXMLCustomTimestamp TheTimestamp;
			SBXMLAdES.TElXMLGenericTimestampList GenericTimestampList;
			int I;
			SBXMLCore.TElXMLDOMElement root;
			SBXMLAdES.TElXMLTimestamp Tst;
			string id;
			SBXMLAdES.TElXMLTimestamp_v1_2_2 Tst122;
			SBXMLAdES.TElXMLGenericTimestamp GTst;
			for (int j = 0; j < FIndividualDataObjectsTSPInfos.Count; j++)
			{
				if (((SBTSPClient.TElClientTSPInfo) FIndividualDataObjectsTSPInfos[j]) == Info)
				{
					TimestampList = FQualifyingProperties.SignedProperties.SignedDataObjectProperties.IndividualDataObjectsTimestamps;
					TimestampType = 16;
					InfoInd = j;
					break;
				}
			}
			if (InfoInd < 0)
			{
				for (int j = 0; j < FAllDataObjectsTSPInfos.Count; j++)
				{
					if (((SBTSPClient.TElClientTSPInfo) FAllDataObjectsTSPInfos[j]) == Info)
					{
						TimestampList = FQualifyingProperties.SignedProperties.SignedDataObjectProperties.AllDataObjectsTimestamps;
						TimestampType = 8;
						InfoInd = j;
						break;
					}
				}
			}
			if (InfoInd < 0)
			{
				for (int j = 0; j < FSignatureTSPInfos.Count; j++)
				{
					if (((SBTSPClient.TElClientTSPInfo) FSignatureTSPInfos[j]) == Info)
					{
						TimestampList = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SignatureTimestamps;
						TimestampType = 1;
						InfoInd = j;
						break;
					}
				}
			}
			if (InfoInd < 0)
			{
				for (int j = 0; j < FRefsOnlyTSPInfos.Count; j++)
				{
					if (((SBTSPClient.TElClientTSPInfo) FRefsOnlyTSPInfos[j]) == Info)
					{
						TimestampList = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.RefsOnlyTimestamps;
						TimestampType = 2;
						InfoInd = j;
						break;
					}
				}
			}
			if (InfoInd < 0)
			{
				for (int j = 0; j < FSigAndRefsTSPInfos.Count; j++)
				{
					if (((SBTSPClient.TElClientTSPInfo) FSigAndRefsTSPInfos[j]) == Info)
					{
						TimestampList = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SigAndRefsTimestamps;
						TimestampType = 3;
						InfoInd = j;
						break;
					}
				}
			}
			if (InfoInd < 0)
			{
				for (int j = 0; j < FArchiveTSPInfos.Count; j++)
				{
					if (((SBTSPClient.TElClientTSPInfo) FArchiveTSPInfos[j]) == Info)
					{
						TimestampList = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.ArchiveTimestamps;
						TempTimestampList = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.ArchiveTimestampsV141;
						TimestampType = 7;
						InfoInd = j;
						break;
					}
				}
			}
			if (InfoInd < 0)
			{
				return Result;
			}
			// In generic lists, one XML element can yield several infos, so TimestampInfoCount is
			// subtracted until the index falls inside an element. For example, counts [2,1] with
			// index 2 skip the first element and leave index 0 in the second.
			TheTimestamp = null;
			if (TimestampList is SBXMLAdES.TElXMLGenericTimestampList)
			{
				GenericTimestampList = (SBXMLAdES.TElXMLGenericTimestampList) TimestampList;
				I = 0;
				while (I < GenericTimestampList.Count && GenericTimestampList[I].TimestampInfoCount <= InfoInd)
				{
					InfoInd-=GenericTimestampList[I].TimestampInfoCount;
					I++;
				}
				if (I < GenericTimestampList.Count)
				{
					TheTimestamp = GenericTimestampList[I];
				}
				else
				{
					// When the walk runs past the classic archive list, the remainder continues
					// into the v1.4.1 list. The type becomes 39, whose low bits still equal 7, so
					// the later archive test still includes the references.
					GenericTimestampList = (SBXMLAdES.TElXMLGenericTimestampList) TempTimestampList;
					I = 0;
					while (I < GenericTimestampList.Count && GenericTimestampList[I].TimestampInfoCount <= InfoInd)
					{
						InfoInd-=GenericTimestampList[I].TimestampInfoCount;
						I++;
					}
					if (I < GenericTimestampList.Count)
					{
						TheTimestamp = GenericTimestampList[I];
						TimestampType = 39;
					}
				}
			}
			else
			{
				// Non-generic lists hold one info per element, so the index is used directly.
				if (InfoInd < TimestampList.Count)
				{
					TheTimestamp = TimestampList[InfoInd];
				}
			}
			if (TheTimestamp == null)
			{
				return Result;
			}
			// Local URIs are resolved against the whole document by Id, starting from this root
			// element.
			root = FQualifyingProperties.XMLElement.OwnerDocument.DocumentElement;
			if (root == null)
			{
				return Result;
			}
			switch (FXAdESVersion)
			{
				// An empty URI binds the document root. Otherwise the element with that Id is
				// bound. When extraction throws, URINode is left as it was.
				case 1: 
				{
					if (!(TheTimestamp is SBXMLAdES.TElXMLTimestamp))
					{
						return Result;
					}
					Tst = (SBXMLAdES.TElXMLTimestamp) TheTimestamp;
					for (int j = 0; j < Tst.HashDataInfos.Count; j++)
					{
						if ((Tst.HashDataInfos[j].URI == null || Tst.HashDataInfos[j].URI.Length == 0))
						{
							Tst.HashDataInfos[j].URINode = root;
						}
						else
						{
							try
							{
								id = SBXMLUtils.__Global.ExtractIdFromLocalURI(Tst.HashDataInfos[j].URI);
								if (id != "")
								{
									Tst.HashDataInfos[j].URINode = SBXMLUtils.__Global.FindElementById(root, id);
								}
							}
							catch
							{
							}
							
						}
					}
					Result = Tst.CheckTimestamp(Info, FCryptoProviderManager, null);
					break;
				}
				
				case 2: 
				{
					if (!(TheTimestamp is SBXMLAdES.TElXMLTimestamp_v1_2_2))
					{
						return Result;
					}
					Tst122 = (SBXMLAdES.TElXMLTimestamp_v1_2_2) TheTimestamp;
					for (int j = 0; j < Tst122.Includes.Count; j++)
					{
						if ((Tst122.Includes[j].URI == null || Tst122.Includes[j].URI.Length == 0))
						{
							Tst122.Includes[j].URINode = root;
						}
						else
						{
							try
							{
								id = SBXMLUtils.__Global.ExtractIdFromLocalURI(Tst122.Includes[j].URI);
								if (id != "")
								{
									Tst122.Includes[j].URINode = SBXMLUtils.__Global.FindElementById(root, id);
								}
							}
							catch
							{
							}
							
						}
					}
					Result = Tst122.CheckTimestamp(Info, FCryptoProviderManager, null);
					break;
				}
				
				// For each Include with an Id, a ReferencedData entry is bound to the ds:Reference
				// with the same ID. If it is not ReferencedData, or no Reference matched, the
				// element with that Id is bound instead. Extraction failures skip that Include.
				case 3: 
				case 4: 
				{
					if (!(TheTimestamp is SBXMLAdES.TElXMLGenericTimestamp))
					{
						return Result;
					}
					GTst = (SBXMLAdES.TElXMLGenericTimestamp) TheTimestamp;
					for (int j = 0; j < GTst.Includes.Count; j++)
					{
						try
						{
							id = SBXMLUtils.__Global.ExtractIdFromLocalURI(GTst.Includes[j].URI);
							if (id != "")
							{
								if (GTst.Includes[j].ReferencedData)
								{
									for (int i = 0; i < FReferences.Count; i++)
									{
										if (FReferences.get_ReferenceDefault(i).ID == id)
										{
											GTst.Includes[j].URIReference = FReferences.get_ReferenceDefault(i);
											break;
										}
									}
								}
								if (!GTst.Includes[j].ReferencedData || GTst.Includes[j].URIReference == null)
								{
									GTst.Includes[j].URINode = SBXMLUtils.__Global.FindElementById(root, id);
								}
							}
						}
						catch
						{
						}
						
					}
					// A timestamp with Includes verifies itself. Without Includes, the covered
					// data is streamed here between StartTimestampCheck and FinishTimestampCheck:
					// references first for archive and all-data-objects timestamps, then the
					// unsigned objects for every type other than data-object timestamps.
					if (GTst.Includes.Count > 0)
					{
						Result = GTst.CheckTimestamp(Info, FCryptoProviderManager, null);
					}
					else
					{
						GTst.CryptoProviderManager = FCryptoProviderManager;
						if (!(TimestampType == 16 || TimestampType == 8))
						{
							DefaultData = GetUnsignedObjectsForTimestamping(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties, GTst, TimestampType);
						}
						else
						{
							DefaultData = null;
						}
						try
						{
							GTst.StartTimestampCheck(Info);
							// This is true for codes 7, 39 and 8. The codes 16, 1, 2 and 3 do not
							// add references.
							if ((TimestampType & 7) == 7 || TimestampType == 8)
							{
								for (int j = 0; j < FReferences.Count; j++)
								{
									bool Skip = false;
									// All-data-objects timestamps leave out the Reference that
									// points at SignedProperties. The check uses the resolved
									// URINode, or resolves the Id when the Reference is not yet
									// resolved; a resolution failure keeps the Reference.
									if (TimestampType == 8)
									{
										if (FReferences.get_ReferenceDefault(j).URINode == FQualifyingProperties.SignedProperties.XMLElement)
										{
											Skip = true;
										}
										else if (!FReferences.get_ReferenceDefault(j).IsURIResolved())
										{
											try
											{
												id = SBXMLUtils.__Global.ExtractIdFromLocalURI(FReferences.get_ReferenceDefault(j).URI);
												if (id != "" && SBXMLUtils.__Global.FindElementById(root, id) == FQualifyingProperties.SignedProperties.XMLElement)
												{
													Skip = true;
												}
											}
											catch
											{
											}
										}
									}
									if (!Skip)
									{
										GTst.AddTimestampData(FReferences.get_ReferenceDefault(j));
									}
								}
							}
							// Mirrors the condition that filled DefaultData, so it is non-null
							// here.
							if (!(TimestampType == 16 || TimestampType == 8))
							{
								for (int j = 0; j < DefaultData.Count; j++)
								{
									GTst.AddTimestampData(DefaultData[j]);
								}
							}
							Result = GTst.FinishTimestampCheck();
						}
						finally
						{
							// Frees DefaultData even when the check throws; for data-object
							// timestamps it is null.
							object Temp = DefaultData;
							SBUtils.__Global.FreeAndNil(ref Temp);
							DefaultData = Temp as SBXMLCore.TElXMLNodeSet;
						}
					}
					break;
				}
				
			}
			return Result;
		}

		/// <summary>
		/// After the base certificates, adds the TSA certificates of every info whose
		/// LastValidationResult is 0. IndexOf prevents duplicates.
		/// </summary>
		public override void ExtractAllCertificates(SBCustomCertStorage.TElCustomCertStorage Certs)
		{
			base.ExtractAllCertificates(Certs);
			this.ExtractTSPCertificates(FIndividualDataObjectsTSPInfos, Certs);
			this.ExtractTSPCertificates(FAllDataObjectsTSPInfos, Certs);
			this.ExtractTSPCertificates(FSignatureTSPInfos, Certs);
			this.ExtractTSPCertificates(FRefsOnlyTSPInfos, Certs);
			this.ExtractTSPCertificates(FSigAndRefsTSPInfos, Certs);
			this.ExtractTSPCertificates(FArchiveTSPInfos, Certs);
		}

		/// <summary>
		/// Version 4 returns without changes, version 3 becomes 4, and any other version throws.
		/// Only the version field changes; no XML is rewritten here.
		/// </summary>
		public void UpgradeToXAdESv141()
		{
			if (FXAdESVersion == 4)
			{
				return;
			}
			if (FXAdESVersion != 3)
			{
				throw new SBXMLDefs.EElXMLAdESError("Invalid XAdES version");
			}
			FXAdESVersion = (short) 4;
		}

		/// <summary>
		/// Appends references only; ownership stays with the source list.
		/// </summary>
		private void SaveTSPInfos(ArrayList Source, ArrayList TSPInfos)
		{
			for (int i = 0; i < Source.Count; i++)
			{
				TSPInfos.Add(Source[i]);
			}
		}

		private void ExtractTSPCertificates(ArrayList TSPInfos, SBCustomCertStorage.TElCustomCertStorage Certs)
		{
			SBTSPClient.TElClientTSPInfo TSPInfo;
			for (int i = 0; i < TSPInfos.Count; i++)
			{
				TSPInfo = (SBTSPClient.TElClientTSPInfo) TSPInfos[i];
				if (TSPInfo.LastValidationResult == 0)
				{
					for (int j = 0; j < TSPInfo.Certificates.Count; j++)
					{
						if (Certs.IndexOf(TSPInfo.Certificates[j]) < 0)
						{
							Certs.Add(TSPInfo.Certificates[j], true);
						}
					}
				}
			}
		}

		/// <summary>
		/// For each timestamp not dated after the validation moment, it is invalid if TSP-level
		/// validation failed or CheckTimestamp fails; otherwise the TSA certificate decides. Only
		/// fully valid timestamps move the bounds. For example, valid times of 10:00 then 09:00
		/// with unset bounds end with FirstTime at 09:00 and LastTime at 10:00.
		/// </summary>
		private TSBXAdESValidity InternalValidateOneTimestampList(ArrayList TSPInfos, TSBXAdESValidity Validity, ref DateTime FirstTime, ref DateTime LastTime, int InvalidReason, int IncompleteReason, ref int Reasons)
		{
			SBTSPClient.TElClientTSPInfo TSPInfo;
			TSBXAdESValidity CertValidity;
			for (int i = 0; i < TSPInfos.Count; i++)
			{
				TSPInfo = (SBTSPClient.TElClientTSPInfo) TSPInfos[i];
				// Timestamps dated after the validation moment are skipped completely. They add no
				// reason bits and do not affect the times.
				// The zero date means no moment is set (now), as in ValidateCertificate.
				if (FValidationMoment != DateTime.FromOADate(0.0) && TSPInfo.Time > FValidationMoment)
				{
					continue;
				}
				// Short-circuits, so CheckTimestamp is not run once LastValidationResult is
				// nonzero.
				if (TSPInfo.LastValidationResult != 0 || !CheckTimestamp(TSPInfo))
				{
// if we failed to check the timestamp's signature,
					Reasons|=InvalidReason;
					Validity = TSBXAdESValidity.xsvInvalid;
				}
				else
				{
					CertValidity = ValidateCertificate(TSPInfo.GetSignerCertificate());
					if (CertValidity == TSBXAdESValidity.xsvIncomplete)
					{
// if the certificate is not fully validated,
						Reasons|=IncompleteReason;
						if (Validity == TSBXAdESValidity.xsvValid)
						{
							Validity = TSBXAdESValidity.xsvIncomplete;
						}
					}
					else
					if (CertValidity == TSBXAdESValidity.xsvInvalid)
					{
// or invalid
						Reasons|=InvalidReason;
						Validity = TSBXAdESValidity.xsvInvalid;
					}
					else
					{
						if ((FirstTime == DateTime.FromOADate(0.0) || FirstTime > TSPInfo.Time))
						{
							FirstTime = TSPInfo.Time;
						}
						if ((LastTime == DateTime.FromOADate(0.0) || LastTime < TSPInfo.Time))
						{
							LastTime = TSPInfo.Time;
						}
					}
				}
			}
			return Validity;
		}

		public event TSBXAdESRetrieveCertificateEvent OnRetrieveCertificate
		{
			add
			{
				// Each event accessor only combines or removes delegates on the corresponding
				// field.
				FOnRetrieveCertificate += value;
			}
			remove
			{
				FOnRetrieveCertificate -= value;
			}
		}

		public event TSBXAdESRetrieveCRLEvent OnRetrieveCRL
		{
			add
			{
				FOnRetrieveCRL += value;
			}
			remove
			{
				FOnRetrieveCRL -= value;
			}
		}

		public event TSBXAdESRetrieveOCSPResponseEvent OnRetrieveOCSPResponse
		{
			add
			{
				FOnRetrieveOCSPResponse += value;
			}
			remove
			{
				FOnRetrieveOCSPResponse -= value;
			}
		}

		/// <summary>
		/// Passing null makes the other overload take the signer certificate from
		/// GetSignerCertificate.
		/// </summary>
		public TSBXAdESValidity Validate(ref int Reasons)
		{
			return Validate(null, ref Reasons);
		}

		/// <summary>
		/// Reason codes are 2 for no qualifying properties, 4 for no signer certificate, 16 for an
		/// incomplete signer, 32 for an invalid signer and 1 for any exception, plus the timestamp
		/// bits. Reasons is reset to 0 only after a signer certificate is known. For example, an
		/// incomplete signer plus an incomplete signature timestamp give 16 | 2097152 with an
		/// incomplete result.
		/// </summary>
		public TSBXAdESValidity Validate(SBX509.TElX509Certificate SigningCertificate, ref int Reasons)
		{
			TSBXAdESValidity Validity;
			TSBXAdESValidity SignerValidity;
			if (FQualifyingProperties == null || FQualifyingProperties.XMLElement == null)
			{
				Reasons = 2;
				return TSBXAdESValidity.xsvInvalid;
			}
			try
			{
				// Loaded before any certificate validation so that ValidateCertificate can use the
				// cache.
				LoadPKICache();
				if (SigningCertificate == null)
				{
					SigningCertificate = GetSignerCertificate();
					if (SigningCertificate == null)
					{
						Reasons = 4;
// if we failed to get the signing certificate,
						return TSBXAdESValidity.xsvInvalid;
// the signature is not valid then
					}
				}
				Reasons = 0;
				Validity = InternalValidateTimestamps(ref Reasons);
				SignerValidity = ValidateCertificate(SigningCertificate);
				if (SignerValidity == TSBXAdESValidity.xsvIncomplete)
				{
					Reasons|=16;
					if (Validity == TSBXAdESValidity.xsvValid)
					{
						Validity = TSBXAdESValidity.xsvIncomplete;
					}
				}
				else
				if (SignerValidity == TSBXAdESValidity.xsvInvalid)
				{
					Reasons|=32;
					Validity = TSBXAdESValidity.xsvInvalid;
				}
			}
			catch
			{
				// Overwrites any bits gathered so far with 1.
				Reasons = 1;
				Validity = TSBXAdESValidity.xsvInvalid;
			}
			
			return 
				Validity;
		}

		public int Included
		{
			get
			{
				// Bit flags set by Load: 1 for signer role, 2 for production place.
				return FIncluded;
			}
		}

		[System.Runtime.CompilerServices.IndexerName("CertIDs")]
		public SBXMLAdES.TElXMLCertID this[int Index]
		{
			get
			{
				// Exposed as the indexer named CertIDs; an out-of-range index throws through
				// GetCertID.
				return GetCertID(Index);
			}
		}

		public int CertIDCount
		{
			get
			{
				return GetCertIDCount();
			}
		}

		// <summary>
		//  Contains references to the policy details which describe the way a signature must be created/verified.
		// </summary>
		// <remarks>
		//  After verification of a signature has been done, this property contains information (if any) about
		// the <c>SignaturePolicyIdentifier</c> or about <c>SignaturePolicyImplied</c> element (if any), which is
		// contained in the corresponding <c>SignedSignatureProperties</c> element.
		// </remarks>
		public SBXMLAdES.TElXMLSignaturePolicyId PolicyId
		{
			get
			{
				return FPolicyId;
			}
		}

		// <summary>
		//  Contains information about the production place of a signature.
		// </summary>
		// <remarks>
		//  After verification of a signature has been done, this property contains information (if any) about
		// the <c>SignatureProductionPlace</c> element inside of the corresponding <c>SignedSignatureProperties</c>
		// element.
		// </remarks>
		public SBXMLAdES.TElXMLSignatureProductionPlace ProductionPlace
		{
			get
			{
				return FProductionPlace;
			}
		}

		// <summary>
		//  Contains the role of a signer.
		// </summary>
		// <remarks>
		//  After verification of a signature has been done, this property contains information (if any) about
		// the <c>SignerRole</c> element inside of the corresponding <c>SignedSignatureProperties</c> element.
		// </remarks>
		public SBXMLAdES.TElXMLSignerRole SignerRole
		{
			get
			{
				return FSignerRole;
			}
		}

		// <summary>
		//  Contains all certificates found during verification.
		// </summary>
		public SBCustomCertStorage.TElCustomCertStorage SigningCertificates
		{
			get
			{
				return FSigningCertificates;
			}
		}

		public DateTime SigningTime
		{
			get
			{
				// DateTime.MinValue when the signed time could not be read during Load.
				return FSigningTime;
			}
		}

		// <summary>
		//  Contains the certified signing time taken from the first timestamp available.
		// </summary>
		public DateTime CertifiedSigningTime
		{
			get
			{
				// Holds the OLE zero date until Validate finds a fully valid signature, SigAndRefs
				// or archive timestamp. After that it is the earliest such time, not the first one
				// in the document.
				return FCertifiedSigningTime;
			}
		}

		// <summary>
		//  Contains the date and time from the last available archival timestamp.
		// </summary>
		public DateTime LastArchivalTime
		{
			get
			{
				// Set only by Validate, to the latest fully valid archive timestamp time.
				return FLastArchivalTime;
			}
		}

		// <summary>
		//  Contains interpreted contents of timestamps (if any available).
		// </summary>
		public SBTSPClient.TElClientTSPInfo Timestamp
		{
			get
			{
				// Null when no signature timestamp was matched to the signature during loading.
				return FTSPInfo;
			}
		}

		public int IndividualDataObjectsTimestampCount
		{
			get
			{
				return GetIndividualDataObjectsTimestampCount();
			}
		}

		/// <summary>
		/// These accessors route through the range-checked getters and return objects owned by the
		/// verifier.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public SBTSPClient.TElClientTSPInfo get_IndividualDataObjectsTimestamps(int Index)
		{
			return GetIndividualDataObjectsTimestamp(Index);
		}

		public int AllDataObjectsTimestampCount
		{
			get
			{
				return GetAllDataObjectsTimestampCount();
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public SBTSPClient.TElClientTSPInfo get_AllDataObjectsTimestamps(int Index)
		{
			return GetAllDataObjectsTimestamp(Index);
		}

		public int SignatureTimestampCount
		{
			get
			{
				return GetSignatureTimestampCount();
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public SBTSPClient.TElClientTSPInfo get_SignatureTimestamps(int Index)
		{
			return GetSignatureTimestamp(Index);
		}

		public int RefsOnlyTimestampCount
		{
			get
			{
				return GetRefsOnlyTimestampCount();
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public SBTSPClient.TElClientTSPInfo get_RefsOnlyTimestamps(int Index)
		{
			return GetRefsOnlyTimestamp(Index);
		}

		public int SigAndRefsTimestampCount
		{
			get
			{
				return GetSigAndRefsTimestampCount();
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public SBTSPClient.TElClientTSPInfo get_SigAndRefsTimestamps(int Index)
		{
			return GetSigAndRefsTimestamp(Index);
		}

		public int ArchiveTimestampCount
		{
			get
			{
				return GetArchiveTimestampCount();
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public SBTSPClient.TElClientTSPInfo get_ArchiveTimestamps(int Index)
		{
			return GetArchiveTimestamp(Index);
		}

		// <summary>
		//  Contains validation data for all timestamps, if found.
		// </summary>
		public SBXMLAdES.TElXMLTimeStampValidationDataList TimeStampValidationDataList
		{
			get
			{
				return GetTimeStampValidationDataList();
			}
		}

		public SBXMLAdES.TElXMLQualifyingProperties QualifyingProperties
		{
			get
			{
				return FQualifyingProperties;
			}
		}

		public SBXMLAdES.TElXMLQualifyingPropertiesReferenceList QualifyingPropertiesReferences
		{
			get
			{
				return FQualifyingPropertiesReferences;
			}
		}

		public short XAdESForm
		{
			get
			{
				// Form code derived in Load from the unsigned properties and the presence of a
				// policy.
				return FXAdESForm;
			}
		}

		public short XAdESVersion
		{
			get
			{
				// Can differ from QualifyingProperties.XAdESVersion, because Load and
				// UpgradeToXAdESv141 raise 3 to 4.
				return FXAdESVersion;
			}
		}

		public SBCustomCertStorage.TElCustomCertStorage CertStorage
		{
			get
			{
				return FCertStorage;
			}
			set
			{
				// Takes effect at the next Load, where certificate matching happens.
				SetCertStorage(value);
			}
		}
	}
}
