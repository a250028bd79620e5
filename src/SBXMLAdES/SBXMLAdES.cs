/*
 * Maps XAdES elements to and from XML DOM elements, together with list containers that hold them
 * in order. TElXMLEncapsulatedPKIData carries base64 ASN.1 bytes, an Id and an encoding code.
 * TElXMLHashDataInfo pairs a uri attribute with a transform chain and produces hashable bytes from
 * context data the caller supplies. TElXMLCustomTimestamp is an abstract base for time-stamp
 * elements. Each element class has a nested MetaClass singleton, returned by GetMetaClass, whose
 * @new builds an instance of the class from a version and a name.
 */
using System;
using System.Runtime.InteropServices;
using SBXMLDefs;
using SBXMLCore;
using SBXMLTransform;
using SBTSPClient;
using SBCryptoProv;

namespace SBXMLAdES {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public partial class TElXMLEncapsulatedPKIData : TElXMLAdESElement {
		/// <summary>
		/// Raw ASN.1 bytes; they are base64-encoded as the element's text on save and decoded from
		/// it on load.
		/// </summary>
		protected internal byte[] FData;

		// Identification of the encapsulated data.
		protected internal string FID;
		/// <summary>
		/// Encoding code 1 to 5, matching the DER, CER, BER, PER and XER URIs handled in
		/// LoadFromXML and SaveToXML; 1 (DER) is the default set by the constructor and Clear.
		/// </summary>
		protected internal short FEncoding;

		/// <summary>
		/// Setting an encoding is rejected when FVersion is 1, the same version for which
		/// LoadFromXML forces 1 and SaveToXML writes no Encoding attribute.
		/// </summary>
		protected internal void SetEncoding(short Value) {
			if (FVersion == 1)
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");

			FEncoding = Value;
		}

		/// <summary>
		/// Starts with an empty Id and DER encoding, so IsEmpty is true until Id or Data is set.
		/// </summary>
		public TElXMLEncapsulatedPKIData(short AVersion, string AName, bool SupportedV141)
				: base(AVersion, AName, SupportedV141) {
			FID = "";
			FEncoding = 1;
		}

		/// <summary>
		/// Only another TElXMLEncapsulatedPKIData is accepted; the base part is assigned first,
		/// then Id, data and encoding are taken from the source.
		/// </summary>
		public override void Assign(TElXMLAdESElement Source) {
			if (!(Source is TElXMLEncapsulatedPKIData))
				throw new EElXMLAdESError("Invalid type cast");

			base.Assign(Source);
			FID = (Source as TElXMLEncapsulatedPKIData).FID;
			FData = SBUtils.__Global.CloneArray((Source as TElXMLEncapsulatedPKIData).FData);
			FEncoding = (Source as TElXMLEncapsulatedPKIData).FEncoding;
		}

		/// <summary>
		/// Resets to the same state the constructor leaves: no Id, zero-length data and encoding 1.
		/// </summary>
		public override void Clear() {
			base.Clear();
			FID = "";
			SBUtils.__Global.SetLength(ref FData, 0);
			FEncoding = 1;
		}

		/// <summary>
		/// Encoding is ignored here, so an element with only a non-default encoding still counts as
		/// empty.
		/// </summary>
		public override bool IsEmpty() {
			return (FID == null ? 0 : FID.Length) == 0 && (FData == null ? 0 : FData.Length) == 0;
		}

		/// <summary>
		/// Clear runs before any check, so a call that throws still leaves this object reset.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element) {
			Clear();
			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");

			// The local name is compared case-insensitively against FName, but the namespace must
			// match exactly.
			if (!(Element is TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName)
				!= SBUtils.__Global.LowerCase(FName) || Element.NamespaceURI
				!= FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;
			// FXMLElement keeps a link to the element it was read from, and SaveToXML replaces it
			// with the element it creates.
			FID = Element["Id"];
			if (FVersion == 1)
				FEncoding = 1;
			else {
				// Example: an Encoding of "...#BER" gives FEncoding 3, an empty value gives 1 like
				// the DER URI, and any other URI throws before the data is read.
				string EncodingStr = Element["Encoding"].Trim();
				if ((EncodingStr == null ? 0 : EncodingStr.Length) == 0 || EncodingStr == "http://uri.etsi.org/01903/v1.2.2#DER")
					FEncoding = 1;
				else if (EncodingStr == "http://uri.etsi.org/01903/v1.2.2#CER")
					FEncoding = 2;
				else if (EncodingStr == "http://uri.etsi.org/01903/v1.2.2#BER")
					FEncoding = 3;
				else if (EncodingStr == "http://uri.etsi.org/01903/v1.2.2#PER")
					FEncoding = 4;
				else if (EncodingStr == "http://uri.etsi.org/01903/v1.2.2#XER")
					FEncoding = 5;
				else
					throw new EElXMLAdESError("ASN.1 data encoding method not supported.");
			}

			// The element's text is decoded from base64 only after the attributes have been
			// accepted.
			FData = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element));
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			// A new element is created on every call, so saving twice yields two separate DOM
			// elements.
			TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Element;
			// The Id attribute is written only when FID is non-empty, which mirrors IsEmpty's
			// test.
			if ((FID == null ? 0 : FID.Length) > 0)
				Element["Id"] = FID;

			// When FVersion is 1 no Encoding attribute is written; otherwise a code outside 1 to 5
			// throws and no element is returned.
			if (FVersion != 1)
				switch (FEncoding) {
					case 1:
						Element["Encoding"] = "http://uri.etsi.org/01903/v1.2.2#DER";
						break;

					case 2:
						Element["Encoding"] = "http://uri.etsi.org/01903/v1.2.2#CER";
						break;

					case 3:
						Element["Encoding"] = "http://uri.etsi.org/01903/v1.2.2#BER";
						break;

					case 4:
						Element["Encoding"] = "http://uri.etsi.org/01903/v1.2.2#PER";
						break;

					case 5:
						Element["Encoding"] = "http://uri.etsi.org/01903/v1.2.2#XER";
						break;

					default:
						throw new EElXMLAdESError("ASN.1 data encoding method not supported.");

				}

			// With a formatter the text is added through AppendText with the argument 1; without
			// one it is added directly to the element.
			string EncodedData = SBXMLUtils.__Global.ConvertToBase64String(FData);
			if (Formatter != null)
				Formatter.AppendText(Element, EncodedData, 1);
			else
				SBXMLUtils.__Global.AddTextToXMLElement(EncodedData, Element);

			return Element;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass() {
			return TElXMLEncapsulatedPKIData.MetaClass.instance;
		}

		/// <summary>
		/// The setter stores the caller's array reference as it is; Assign is the route that goes
		/// through CloneArray.
		/// </summary>
		public byte[] Data {
			get {
				return FData;
			}

			set {
				FData = value;
			}
		}

		public string ID {
			get {
				return this.FID;
			}

			set {
				FID = value;
			}
		}

		/// <summary>
		/// Writes go through SetEncoding and are therefore rejected when FVersion is 1.
		/// </summary>
		public short Encoding {
			get {
				return this.FEncoding;
			}

			set {
				this.SetEncoding(value);
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLAdESElement.MetaClass {
			protected internal MetaClass() {
			}

			public static TElXMLEncapsulatedPKIData.MetaClass Instance {
				get {
					return instance;
				}
			}

			/// <summary>
			/// One shared MetaClass instance per class, created with the type and exposed through
			/// Instance and GetMetaClass.
			/// </summary>
			internal static readonly TElXMLEncapsulatedPKIData.MetaClass instance
				 = new TElXMLEncapsulatedPKIData.MetaClass();

			public override Type ActualType {
				get {
					return typeof(TElXMLEncapsulatedPKIData);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141) {
				return new TElXMLEncapsulatedPKIData(AVersion, AName, SupportedV141) as TElXMLEncapsulatedPKIData;
			}

			public object @new(short AVersion, string AName) {
				return new TElXMLEncapsulatedPKIData(AVersion, AName) as TElXMLEncapsulatedPKIData;
			}

			public object @new(short AVersion) {
				return new TElXMLEncapsulatedPKIData(AVersion) as TElXMLEncapsulatedPKIData;
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLEncapsulatedPKIDataList {
		/// <summary>
		/// Holds the elements in insertion order; only the indexer casts them back to
		/// TElXMLEncapsulatedPKIData.
		/// </summary>
		protected System.Collections.ArrayList FPKIDatas;

		protected int GetCount() {
			return FPKIDatas.Count;
		}

		/// <summary>
		/// Both the indexer and Delete check that the index lies in 0 to Count-1 and throw
		/// EElXMLAdESError outside it.
		/// </summary>
		protected TElXMLEncapsulatedPKIData GetPKIData(int Index) {
			if (Index < 0 || Index >= this.Count)
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
			return FPKIDatas[Index] as TElXMLEncapsulatedPKIData;
		}

		public TElXMLEncapsulatedPKIDataList() {
			FPKIDatas = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Each source item is copied into a new element constructed with AVersion and then filled
		/// by its Assign, so this list never shares element objects with Source.
		/// </summary>
		public void Assign(TElXMLEncapsulatedPKIDataList Source, short AVersion) {
			Clear();

			for (int i = 0; i <= Source.FPKIDatas.Count - 1; ++i) {
				var Data = new TElXMLEncapsulatedPKIData(AVersion);
				Data.Assign(Source.FPKIDatas[i] as TElXMLEncapsulatedPKIData);
				FPKIDatas.Add(Data);
			}

		}

		/// <summary>
		/// Returns the new index, or -1 when the argument is null and nothing is added.
		/// </summary>
		public int Add(TElXMLEncapsulatedPKIData APKIData) {
			if (APKIData != null)
				return FPKIDatas.Add(APKIData);
			else
				return -1;
		}

		/// <summary>
		/// The index goes straight to ArrayList.Insert, so Index equal to Count appends, a value
		/// beyond that raises ArrayList's exception instead of EElXMLAdESError, and null is not
		/// filtered as it is in Add.
		/// </summary>
		public void Insert(int Index, TElXMLEncapsulatedPKIData APKIData) {
			FPKIDatas.Insert(Index, APKIData);
		}

		public void Delete(int Index) {
			if (Index < 0 || Index >= this.Count)
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));

			FPKIDatas.RemoveAt(Index);
		}

		public virtual void Clear() {
			FPKIDatas.Clear();
		}

		public int Count {
			get {
				return this.GetCount();
			}
		}

		[System.Runtime.CompilerServices.IndexerName("PKIData")]
		public TElXMLEncapsulatedPKIData this[int Index] {
			get {
				return GetPKIData(Index);
			}
		}
	}

	/* Element transformation from the original element into canonicalized XML. */
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public partial class TElXMLHashDataInfo : TElXMLAdESElement {
		/// <summary>
		/// The chain is created in the constructor with the element's namespace and is reused by
		/// Clear and LoadFromXML.
		/// </summary>
		protected SBXMLTransform.TElXMLTransformChain FTransformChain;
		protected string FURI;
		/// <summary>
		/// URIData and URINode are context for GetHashData only; they are not read, written or
		/// reset by LoadFromXML, SaveToXML or Clear, and IsEmpty ignores them.
		/// </summary>
		protected byte[] FURIData;
		protected SBXMLCore.TElXMLDOMNode FURINode;

		public TElXMLHashDataInfo(short AVersion, string AName, bool SupportedV141)
			: base(AVersion, AName, SupportedV141) {
			FTransformChain = new TElXMLTransformChain(FNamespaceURI);
		}

		public override void Clear() {
			base.Clear();
			FURI = "";
			FTransformChain.Clear();
		}

		/// <summary>
		/// Empty means no uri and no transforms.
		/// </summary>
		public override bool IsEmpty() {
			return (FURI == null ? 0 : FURI.Length) == 0 && (FTransformChain.Count == 0);
		}

		/// <summary>
		/// Like the other loaders, this clears first and then accepts the element only if its local
		/// name matches case-insensitively and its namespace matches exactly.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element) {
			Clear();
			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");

			if (!(Element is TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName)
				!= SBUtils.__Global.LowerCase(FName) || Element.NamespaceURI
				!= FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;
			// The attribute name here is lowercase "uri", the same name SaveToXML writes.
			FURI = Element["uri"];

			// The Transforms child is optional; when it is absent the chain stays empty after
			// Clear.
			TElXMLDOMElement TransformChainElement = SBXMLSec.__Global.FindChildElementXAdES(
				Element, "Transforms", FNamespaceURI);
			if (TransformChainElement != null)
				FTransformChain.LoadFromXML(TransformChainElement);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Element;
			// Unlike Id in the PKI data element, uri is written even when it is empty.
			Element["uri"] = FURI;
			// A formatter inserts the chain through AppendElement; otherwise the chain builds its
			// own element, which is appended as a child.
			if (Formatter != null)
				Formatter.AppendElement(Element, FTransformChain as TElXMLCustomElement, Document);
			else {
				TElXMLDOMElement TransformChainElement = FTransformChain.SaveToXML(Document, Formatter);
				Element.AppendChild(TransformChainElement);
			}

			return Element;
		}

		/// <summary>
		/// Runs the transform chain over whichever context the caller supplied, preferring bytes
		/// over a node.
		/// </summary>
		public byte[] GetHashData() {
			byte[] Result;
			// A zero-length URIData counts as absent, so an empty array falls back to URINode;
			// with neither set the call throws.
			if ((URIData == null ? 0 : URIData.Length) > 0)
				Result = this.TransformChain.TransformData(this.URIData);
			else if (URINode != null)
				Result = this.TransformChain.TransformData(this.URINode);
			else
				throw new EElXMLAdESError("Reference require context.");

			return Result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass() {
			return TElXMLHashDataInfo.MetaClass.instance;
		}

		public TElXMLTransformChain TransformChain {
			get {
				return FTransformChain;
			}

			set {
				FTransformChain = value;
			}
		}

		public string URI {
			get {
				return FURI;
			}

			set {
				FURI = value;
			}
		}

		public byte[] URIData {
			get {
				return FURIData;
			}

			set {
				FURIData = value;
			}
		}

		public SBXMLCore.TElXMLDOMNode URINode {
			get {
				return FURINode;
			}

			set {
				FURINode = value;
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLAdESElement.MetaClass {
			protected internal MetaClass() {
			}

			public static TElXMLHashDataInfo.MetaClass Instance {
				get {
					return instance;
				}
			}

			internal static readonly TElXMLHashDataInfo.MetaClass instance
				 = new TElXMLHashDataInfo.MetaClass();

			public override Type ActualType {
				get {
					return typeof(TElXMLHashDataInfo);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141) {
				return new TElXMLHashDataInfo(AVersion, AName, SupportedV141) as TElXMLHashDataInfo;
			}

			public object @new(short AVersion, string AName) {
				return new TElXMLHashDataInfo(AVersion, AName) as TElXMLHashDataInfo;
			}

			public object @new(short AVersion) {
				return new TElXMLHashDataInfo(AVersion) as TElXMLHashDataInfo;
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLHashDataInfoList {
		protected System.Collections.ArrayList FHashes;

		protected int GetCount() {
			return FHashes.Count;
		}

		protected TElXMLHashDataInfo GetHashDataInfo(int Index) {
			if (Index < 0 || Index >= this.Count)
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));

			return FHashes[Index] as TElXMLHashDataInfo;
		}

		public TElXMLHashDataInfoList() {
			FHashes = new System.Collections.ArrayList();
		}

		public int Add(TElXMLHashDataInfo AHashDataInfo) {
			if (AHashDataInfo != null)
				return FHashes.Add(AHashDataInfo);
			else
				return -1;
		}

		public void Insert(int Index, TElXMLHashDataInfo AHashDataInfo) {
			FHashes.Insert(Index, AHashDataInfo);
		}

		public void Delete(int Index) {
			if (Index < 0 || Index >= this.Count)
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));

			FHashes.RemoveAt(Index);
		}

		public void Clear() {
			FHashes.Clear();
		}

		public int Count {
			get {
				return this.GetCount();
			}
		}

		[System.Runtime.CompilerServices.IndexerName("HashDataInfo")]
		public TElXMLHashDataInfo this[int Index] {
			get {
				return GetHashDataInfo(Index);
			}
		}
	}

	/* A time-stamp token produced using the TST defined in ETSI TS 101 733. */
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public abstract class TElXMLCustomTimestamp : TElXMLAdESElement {
		/// <summary>
		/// Subclasses report the time-stamp details, check them against an info object, and request
		/// a new stamp from a TSP client, returning an int result.
		/// </summary>
		public abstract TElClientTSPInfo GetTimestampInfo();
		public abstract bool CheckTimestamp(TElClientTSPInfo Info,
				TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov);
		public abstract int Timestamp(TElCustomTSPClient TSPClient,
			TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov);

		/// <summary>
		/// Shorthand that passes null for both the provider manager and the provider.
		/// </summary>
		public bool CheckTimestamp(TElClientTSPInfo Info) {
			return CheckTimestamp(Info, null, null);
		}

		/// <summary>
		/// Same shorthand for Timestamp: TSPClient is passed on, the manager and provider are null.
		/// </summary>
		public int Timestamp(TElCustomTSPClient TSPClient) {
			return Timestamp(TSPClient, null, null);
		}


		public override TElXMLAdESElement.MetaClass GetMetaClass() {
			return TElXMLCustomTimestamp.MetaClass.instance;
		}

		protected TElXMLCustomTimestamp(short AVersion)
			: base(AVersion) {
		}

		protected TElXMLCustomTimestamp(short AVersion, string AName)
			: base(AVersion, AName) {
		}

		protected TElXMLCustomTimestamp(short AVersion, string AName, bool SupportedV141)
			: base(AVersion, AName, SupportedV141) {
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLAdESElement.MetaClass {
			protected internal MetaClass() {
			}

			public static TElXMLCustomTimestamp.MetaClass Instance {
				get {
					return instance;
				}
			}

			internal static readonly TElXMLCustomTimestamp.MetaClass instance
				= new TElXMLCustomTimestamp.MetaClass();

			public override Type ActualType {
				get {
					return typeof(TElXMLCustomTimestamp);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141) {
				throw new Exception("Abstract Class");
			}

			protected object @new(short AVersion, string AName) {
				throw new Exception("Abstract Class");
			}

			protected object @new(short AVersion) {
				throw new Exception("Abstract Class");
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLCustomTimestampList {
		protected System.Collections.ArrayList FTimestamps;

		protected int GetCount() {
			return FTimestamps.Count;
		}

		/// <summary>
		/// Virtual, so a subclass list can return a more specific timestamp type; the range check
		/// throws EElXMLAdESError outside 0 to Count-1.
		/// </summary>
		protected virtual TElXMLCustomTimestamp GetTimestamp(int Index) {
			if (Index < 0 || Index >= this.Count)
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));

			return FTimestamps[Index] as TElXMLCustomTimestamp;
		}

		public TElXMLCustomTimestampList() {
			FTimestamps = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Like the other lists, a null argument adds nothing and returns -1; Add and Insert are
		/// virtual so subclasses can restrict what enters the list.
		/// </summary>
		public virtual int Add(TElXMLCustomTimestamp ATimestamp) {
			if (ATimestamp != null)
				return FTimestamps.Add(ATimestamp);
			else
				return -1;
		}

		/// <summary>
		/// The index is passed to ArrayList.Insert unchecked, and a null timestamp is stored as
		/// given.
		/// </summary>
		public virtual void Insert(int Index, TElXMLCustomTimestamp ATimestamp) {
			FTimestamps.Insert(Index, ATimestamp);
		}

		public void Delete(int Index) {
			if (Index < 0 || Index >= this.Count)
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));

			FTimestamps.RemoveAt(Index);
		}

		public void Clear() {
			FTimestamps.Clear();
		}

		public int Count {
			get {
				return this.GetCount();
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Timestamp")]
		public TElXMLCustomTimestamp this[int Index] {
			get {
				return GetTimestamp(Index);
			}
		}
	}
}
