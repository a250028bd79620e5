/*
 * Implements two XML transforms over the library's own DOM types. One turns a node, a node list or
 * a byte buffer into canonical UTF-8 bytes; the other copies nodes while leaving out xmldsig
 * Signature elements. Each transform is configured through its properties, or by LoadFromXML
 * reading an Algorithm attribute, and SaveToXML writes it back. Every TransformData overload first
 * calls ClearData and then stores its output in inherited fields. ConcatTransforms lets a caller
 * try to fold a following transform of the same kind into this one, and nested MetaClass
 * singletons report the accepted algorithm URIs and create new instances.
 */
using System.Runtime.CompilerServices;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SBXMLCore;
using SBXMLDefs;
using SBUtils;

namespace SBXMLTransform
{
	/// <summary>
	/// Canonicalization transform whose short code selects the algorithm; SetCanonicalizationMethod
	/// maps codes 1, 2, 6, 7, 3, 4 and 5 to their URIs and rejects every other code.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLC14NTransform : TElXMLTransform
	{

		/// <summary>
		/// Method code, 1 after construction or Clear. Writing it through CanonicalizationMethod
		/// keeps FTransformAlgorithmURI in step; Clone and ConcatTransforms write the field
		/// directly.
		/// </summary>
		protected internal short FCanonicalizationMethod;

		/// <summary>
		/// Space-separated prefix list used only by codes 3 and 4; the setter resets it to an empty
		/// string for any other code.
		/// </summary>
		protected internal string FInclNSPrefixList;

		/// <summary>
		/// Copies the URI, method code and prefix list, but not the inherited XML element or any
		/// transformed output.
		/// </summary>
		protected internal override TElXMLTransform Clone()
		{
			TElXMLTransform result = new TElXMLC14NTransform();
			result.FTransformAlgorithmURI = FTransformAlgorithmURI;
			((TElXMLC14NTransform) result).FCanonicalizationMethod = FCanonicalizationMethod;
			((TElXMLC14NTransform) result).FInclNSPrefixList = FInclNSPrefixList;
			return result;
		}

		/// <summary>
		/// Tries to merge a following C14N transform into this one and returns true when this
		/// instance alone can stand for both. When the result is false, no field is changed.
		/// Transforms of any other class never merge.
		/// </summary>
		protected internal override bool ConcatTransforms(TElXMLTransform Transform)
		{
			bool result = false;
			if (!(Transform is TElXMLC14NTransform))
				return result;
			// A following code-1 transform always wins: whatever this instance held, the merged
			// result becomes code 1 with no prefix list.
			if (((TElXMLC14NTransform) Transform).FCanonicalizationMethod == 1)
			{
				FCanonicalizationMethod = 1;
				FInclNSPrefixList = "";
				result = true;
				return result;
			}
			switch (FCanonicalizationMethod)
			{
				// The setter never accepts 0, so this case only arises from direct field writes;
				// it adopts the other transform's settings wholesale.
				case 0:
					FCanonicalizationMethod = ((TElXMLC14NTransform) Transform).FCanonicalizationMethod;
					FInclNSPrefixList = ((TElXMLC14NTransform) Transform).FInclNSPrefixList;
					result = true;
					break;
				// Code 1 followed by code 2 merges into code 2. Every other follower is refused,
				// apart from the code-1 case handled above.
				case 1:
					if (((TElXMLC14NTransform) Transform).FCanonicalizationMethod == 2)
					{
						FCanonicalizationMethod = 2;
						FInclNSPrefixList = "";
						result = true;
					}
					break;
				case 2:
					if (((TElXMLC14NTransform) Transform).FCanonicalizationMethod == 2)
					{
						FInclNSPrefixList = "";
						result = true;
					}
					break;
				case 6:
					if (((TElXMLC14NTransform) Transform).FCanonicalizationMethod == 7)
					{
						FCanonicalizationMethod = 7;
						FInclNSPrefixList = "";
						result = true;
					}
					break;
				case 7:
					if (((TElXMLC14NTransform) Transform).FCanonicalizationMethod == 7)
					{
						FInclNSPrefixList = "";
						result = true;
					}
					break;
				// Two exclusive transforms with the same code merge by appending the other's list
				// after a space, so "a b" followed by "c" gives "a b c". A null or empty list from
				// the other transform leaves this one unchanged.
				case 3:
					if (((TElXMLC14NTransform) Transform).FCanonicalizationMethod == 3)
					{
						result = true;
						if (((((TElXMLC14NTransform) Transform).FInclNSPrefixList != null) ? ((TElXMLC14NTransform) Transform).
							FInclNSPrefixList.Length : 0) > 0)
							FInclNSPrefixList = FInclNSPrefixList + " " + ((TElXMLC14NTransform) Transform).FInclNSPrefixList;
					}
					break;
				case 4:
					if (((TElXMLC14NTransform) Transform).FCanonicalizationMethod == 4)
					{
						result = true;
						if (((((TElXMLC14NTransform) Transform).FInclNSPrefixList != null) ? ((TElXMLC14NTransform) Transform).
							FInclNSPrefixList.Length : 0) > 0)
							FInclNSPrefixList = FInclNSPrefixList + " " + ((TElXMLC14NTransform) Transform).FInclNSPrefixList;
					}
					break;
				// Code 5 always merges. It takes the other transform's code and prefix list,
				// unless that code is 0, in which case it keeps its own.
				case 5:
					result = true;
					if (((TElXMLC14NTransform) Transform).FCanonicalizationMethod != 0)
					{
						FCanonicalizationMethod = ((TElXMLC14NTransform) Transform).FCanonicalizationMethod;
						FInclNSPrefixList = ((TElXMLC14NTransform) Transform).FInclNSPrefixList;
					}
					break;
			}
			return result;
		}

		/// <summary>
		/// Code 0 throws before anything is stored. Any other unknown code is stored first and then
		/// throws from the default branch, so the field keeps that value after the exception.
		/// </summary>
		protected internal void SetCanonicalizationMethod(short Value)
		{
			if (Value == 0)
				throw new EElXMLTransformError("Bad canonicalization method.");
			FCanonicalizationMethod = Value;
			// Clearing the list for non-exclusive codes stops SaveToXML and TransformData from
			// picking up a list left from an earlier exclusive setting.
			if ((CanonicalizationMethod != 3) && (CanonicalizationMethod != 4))
				FInclNSPrefixList = "";
			switch (CanonicalizationMethod)
			{
				case 1:
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalization.DefaultVersion;
					break;
				case 2:
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalizationWithComments.DefaultVersion;
					break;
				case 6:
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalization_v1_1.DefaultVersion;
					break;
				case 7:
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalizationWithComments_v1_1.DefaultVersion;
					break;
				case 3:
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalizationExcl.DefaultVersion;
					break;
				case 4:
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.DefaultVersion;
					break;
				case 5:
					FTransformAlgorithmURI = "http://www.w3.org/2000/09/xmldsig#minimal";
					break;
				default:
					throw new EElXMLTransformError("Bad canonicalization method.");
			}
		}

		/// <summary>
		/// Set the method code before the list, because switching afterwards to any code other than
		/// 3 or 4 clears the list again.
		/// </summary>
		protected internal void SetInclusiveNamespacesPrefixList(string Value)
		{
			if ((CanonicalizationMethod != 3) && (CanonicalizationMethod != 4))
				throw new EElXMLTransformError("Current canonicalization method doesn't have InclusiveNamespaces PrefixList.");
			else
				FInclNSPrefixList = Value;
		}

		public TElXMLC14NTransform() : base()
		{
			// The properties set marks this transform as both canonicalizing and blocking.
			FTransformProperties = (SBUtils.TElSet)new object[] {__Global.xtpCanonicalization, __Global.xtpCanonicalizationBlocking};
			FCanonicalizationMethod = 1; FInclNSPrefixList = "";
		}

		public override void Clear()
		{
			base.Clear();
			
			FCanonicalizationMethod = 1;
			FInclNSPrefixList = "";
		}

		/// <summary>
		/// Clear runs first so that earlier settings do not carry over. Each known URI is compared
		/// through IsEqual, and the minimal URI by exact string equality. The code is assigned
		/// through the property, so FTransformAlgorithmURI is then replaced by that entry's
		/// DefaultVersion.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLTransformError("No XML element available.");
			FTransformAlgorithmURI = Element["Algorithm"];
			if (SBXMLDefs.__Global.xmlCanonicalization.IsEqual(FTransformAlgorithmURI))
				CanonicalizationMethod = 1;
			else if (SBXMLDefs.__Global.xmlCanonicalizationWithComments.IsEqual(FTransformAlgorithmURI))
				CanonicalizationMethod = 2;
			else if (SBXMLDefs.__Global.xmlCanonicalization_v1_1.IsEqual(FTransformAlgorithmURI))
				CanonicalizationMethod = 6;
			else if (SBXMLDefs.__Global.xmlCanonicalizationWithComments_v1_1.IsEqual(FTransformAlgorithmURI))
				CanonicalizationMethod = 7;
			else if ("http://www.w3.org/2000/09/xmldsig#minimal" == FTransformAlgorithmURI)
				CanonicalizationMethod = 5;
			else
			if (SBXMLDefs.__Global.xmlCanonicalizationExcl.IsEqual(FTransformAlgorithmURI))
				CanonicalizationMethod = 3;
			else
			if (SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.IsEqual(FTransformAlgorithmURI))
				CanonicalizationMethod = 4;
			else
				throw new EElXMLTransformError("Bad transform algorithm.");
			// The element is stored only after its algorithm has been accepted.
			FXMLElement = Element;
			
			// Child elements named InclusiveNamespaces are matched by local name alone, in any
			// namespace. Each one sets the prefix list, so the last one wins, and the setter
			// throws unless the code is 3 or 4. Text and comment children are skipped, and any
			// other child node throws.
			for (TElXMLDOMNode curNode = Element.FirstChild; curNode != null; curNode = curNode.NextSibling)
			{
				if ((curNode.NodeType == SBXMLCore.__Global.XML_ELEMENT_NODE) && (curNode.LocalName == "InclusiveNamespaces"))
				{
					InclusiveNamespacesPrefixList = ((TElXMLDOMElement) curNode)["PrefixList"];
				}
				else if ((curNode.NodeType != SBXMLCore.__Global.XML_TEXT_NODE) && (curNode.NodeType != SBXMLCore.__Global.XML_COMMENT_NODE))
					throw new EElXMLTransformError("Invalid XML element.");
			}

		}

		/// <summary>
		/// The base class builds the transform element. An InclusiveNamespaces child declaring the
		/// ec prefix is added only for codes 3 and 4 with a non-empty list. A formatter, when one
		/// is given, does the appending so it can control the layout.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement result = base.SaveToXML(Document, Formatter);
			bool str_NSPrefixList_not_empty;
			if ((CanonicalizationMethod == 3) || (CanonicalizationMethod == 4))
				str_NSPrefixList_not_empty = ((((InclusiveNamespacesPrefixList != null) ? InclusiveNamespacesPrefixList.
					Length : 0) > 0));
			else
				str_NSPrefixList_not_empty = false;
			if (str_NSPrefixList_not_empty)
			{
				TElXMLDOMElement inclElem = Document.CreateElementNS("http://www.w3.org/2001/10/xml-exc-c14n#", "InclusiveNamespaces");
				inclElem.SetAttributeNS("", "xmlns:ec", "http://www.w3.org/2001/10/xml-exc-c14n#");
				inclElem["PrefixList"] = InclusiveNamespacesPrefixList;
				if (Formatter != null)
					Formatter.AppendElement(result, inclElem);
				else
					result.AppendChild(inclElem);
			}
			return result;
		}

		/// <summary>
		/// Parses the bytes into a temporary document, canonicalizes its root and frees the
		/// document in the finally block. Any failure, parsing included, is rethrown as
		/// EElXMLTransformError carrying the inner message.
		/// </summary>
		public override short TransformData(byte[] Data)
		{
			ClearData();
			try
			{
				TElXMLDOMDocument document = __Global.LoadDocumentFromData(Data);
				try
				{
					return TransformData(document.DocumentElement, null);

				} finally { object documentObj = document; SBUtils.__Global.FreeAndNil(ref documentObj); }

			}
			catch (System.Exception E)
			{
				throw new EElXMLTransformError(String.Format("Cann't apply {0} transform to binary data. ({1})", new string
					[] {"C14N", E.Message}));
			}
		}

		public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
		{
			ClearData();
			short result = 1;
			if (Node == null)
				return result;
			
			string curData;

			if ((CanonicalizationMethod != 3) && (CanonicalizationMethod != 4))
			{
				if (Node is TElXMLDOMElement)
					curData = ((TElXMLDOMElement) Node).GetOuterXMLCanonical(CanonicalizationMethod, Reference);
				else
					curData = Node.GetOuterXMLCanonical(CanonicalizationMethod);
			}
			else
				curData = Node.GetOuterXMLCanonical(CanonicalizationMethod, InclusiveNamespacesPrefixList);
			
			FTransformedData = SBUtils.__Global.StrToUTF8(curData);
			return result;
		}

		/// <summary>
		/// Serialization of the list is handed to __Global.TransformNodesToData with the same code
		/// and prefix list; a null list returns 1 with nothing stored.
		/// </summary>
		public override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
		{
			ClearData();
			short result = 1;

			if (Nodes == null)
				return result;

			FTransformedData = __Global.TransformNodesToData(Nodes, Reference, CanonicalizationMethod, InclusiveNamespacesPrefixList);

			return result;
		}

		public override TElXMLTransform.MetaClass GetMetaClass()
		{
			return TElXMLC14NTransform.MetaClass.instance;
		}

		/// <summary>
		/// These static helpers forward to the MetaClass singleton, so they work without an
		/// instance.
		/// </summary>
		public static bool IsTransformAlgorithmSupported(string Algorithm)
		{
			return TElXMLC14NTransform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
		}

		public static string GetDefaultTransformAlgorithmURI()
		{
			return TElXMLC14NTransform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
		}

		public short CanonicalizationMethod
		{
			get
			{
				return FCanonicalizationMethod;
			}
			set
			{
				SetCanonicalizationMethod(value);
			}
		}

		public string InclusiveNamespacesPrefixList
		{
			get
			{
				return FInclNSPrefixList;
			}
			set
			{
				SetInclusiveNamespacesPrefixList(value);
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElXMLTransform.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal new static readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLC14NTransform);
				}
			}
			/// <summary>
			/// Accepts the six URIs defined in SBXMLDefs through IsEqual and the minimal URI only
			/// as an exact string.
			/// </summary>
			public override bool IsTransformAlgorithmSupported(string Algorithm)
			{
				return (SBXMLDefs.__Global.xmlCanonicalization.IsEqual(Algorithm) || (SBXMLDefs.__Global.xmlCanonicalizationWithComments.IsEqual(Algorithm) || (SBXMLDefs.__Global.xmlCanonicalization_v1_1
					.IsEqual(Algorithm) || (SBXMLDefs.__Global.xmlCanonicalizationWithComments_v1_1.IsEqual(Algorithm) || (SBXMLDefs.__Global.xmlCanonicalizationExcl
					.IsEqual(Algorithm) || (SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.IsEqual(Algorithm) || ("http://www.w3.org/2000/09/xmldsig#minimal"
					== Algorithm)))))));
			}
			public override string GetDefaultTransformAlgorithmURI()
			{
				return SBXMLDefs.__Global.xmlCanonicalization.DefaultVersion;
			}
			public override object @new()
			{
				return new TElXMLC14NTransform();
			}
		}
	}

	/// <summary>
	/// Enveloped-signature transform: its output is deep copies of the input with matching xmldsig
	/// Signature elements left out.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLEnvelopedSignatureTransform : TElXMLTransform
	{

		/// <summary>
		/// When true, a Signature element matches only if it is this transform's own element or one
		/// of that element's ancestors. When false, every Signature element in the xmldsig
		/// namespace matches.
		/// </summary>
		protected internal bool FStrictMode;

		protected internal override TElXMLTransform Clone()
		{
			TElXMLTransform result = new TElXMLEnvelopedSignatureTransform();
			result.FTransformAlgorithmURI = FTransformAlgorithmURI;
			// XMLElement is copied because strict mode looks up ancestors from it.
			result.XMLElement = FXMLElement;
			((TElXMLEnvelopedSignatureTransform) result).FStrictMode = FStrictMode;
			return result;
		}

		protected internal override bool ConcatTransforms(TElXMLTransform Transform)
		{
			// Merges with any following enveloped-signature transform and keeps this instance's
			// own strict setting.
			return (Transform is TElXMLEnvelopedSignatureTransform);
		}

		public TElXMLEnvelopedSignatureTransform() : base()
		{
			FTransformProperties = (SBUtils.TElSet)new object[] {__Global.xtpCanonicalization, __Global.xtpCanonicalizationBlocking};
			FStrictMode = __Global.DefaultEnvelopedSignatureTransformStrictMode;
		}

		public override short TransformData(byte[] Data)
		{
			ClearData();
			try
			{
				// Unlike the C14N overload, the parsed document is kept in FLoadedDocument and is
				// not freed here.
				FLoadedDocument = __Global.LoadDocumentFromData(Data);
				return TransformData(FLoadedDocument.DocumentElement, null);
			}
			catch (System.Exception E)
			{
				throw new EElXMLTransformError(String.Format("Cann't apply {0} transform to binary data. ({1})", new string
					[] {"Enveloped Signature", E.Message}));
			}
		}

		/// <summary>
		/// Returns 2 for a single node. When Reference is null and the parent has node type 9, the
		/// parent's whole child list goes through the list overload instead, and that overload's 4
		/// is returned.
		/// </summary>
		public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
		{
			ClearData();
			short result = 2;
			if (Node == null) return result;
			if ((Reference == null) && (Node.ParentNode != null) && (Node.ParentNode.NodeType == 9))
				result = TransformData(Node.ParentNode.ChildNodes, null);
			else
			{
				// Without an explicit Reference, the node's parent becomes the reference node.
				FTransformedNode = TransformNode(Node);
				if (Reference != null)
					FReferenceNode = Reference;
				else
					FReferenceNode = Node.ParentNode;
			}

			return result;
		}

		public override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
		{
			ClearData();
			// Returns 4; a null or empty list returns before anything is allocated.
			short result = 4;
			if ((Nodes == null) || (Nodes.Length <= 0))
				return result;

			// Copies are collected under a throwaway element named " " created in the first node's
			// owner document, and FTransformedNodes is built over that element.
			TElXMLDOMNode virtNode = Nodes[0].OwnerDocument.CreateElement(" ");
			FTransformedNodes = new TElXMLDOMNodeList(virtNode, true);

			// There is one slot per input. When an input is itself a matched Signature,
			// TransformNode returns null, so that input's slot stays null.
			FReferenceNodes = new TElXMLDOMNode[Nodes.Length];

			for (int i = 0; i < Nodes.Length; i++)
			{
				TElXMLDOMNode curNode = TransformNode(Nodes[i]);
				if (curNode != null)
				{
					virtNode.AppendChild(curNode);
					// A non-empty Reference array is indexed in step with Nodes, so it must be at
					// least as long as Nodes.
					if ((Reference != null) && (((System.Array) Reference).Length > 0))
						FReferenceNodes[i] = Reference[i];
					else
						FReferenceNodes[i] = Nodes[i].ParentNode;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Nodes with no matching Signature are deep-copied directly. Elements that are, or
		/// contain, a matching Signature are rebuilt by CloneNodeWithoutSignature, which returns
		/// null when Node itself matches.
		/// </summary>
		public TElXMLDOMNode TransformNode(TElXMLDOMNode Node)
		{
			TElXMLDOMNode result;
			if (Node == null)
			{
				result = null;
				return result;
			}
			
			if (!((Node is TElXMLDOMElement) && IsSignatureElementMatched((TElXMLDOMElement) Node)))
				result = Node.CloneNode(true);
			else
				result = CloneNodeWithoutSignature((TElXMLDOMElement) Node);
			
			return result;
		}

		public override TElXMLTransform.MetaClass GetMetaClass()
		{
			return TElXMLEnvelopedSignatureTransform.MetaClass.instance;
		}

		public static void SetDefaultStrictMode(bool Value)
		{
			TElXMLEnvelopedSignatureTransform.MetaClass.instance.SetDefaultStrictMode(Value);
		}

		public static bool GetDefaultStrictMode()
		{
			return TElXMLEnvelopedSignatureTransform.MetaClass.instance.GetDefaultStrictMode();
		}

		public static bool IsTransformAlgorithmSupported(string Algorithm)
		{
			return TElXMLEnvelopedSignatureTransform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
		}

		public static string GetDefaultTransformAlgorithmURI()
		{
			return TElXMLEnvelopedSignatureTransform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
		}

		public bool StrictMode
		{
			get
			{
				return FStrictMode;
			}
			set
			{
				FStrictMode = value;
			}
		}

		/// <summary>
		/// Walks up the parent chain from FXMLElement. With a null FXMLElement the result is false,
		/// so strict mode then matches no Signature at all.
		/// </summary>
		private bool ContainsTransformElement(TElXMLDOMElement Element)
		{
			bool result = false;
			for (TElXMLDOMNode curNode = FXMLElement; curNode != null; curNode = curNode.ParentNode)
			{
				if (object.ReferenceEquals(Element, curNode))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Searches depth-first and stops at the first match. A Signature element that does not
		/// match is not searched further, so a Signature nested inside it is not reported here.
		/// </summary>
		private bool IsSignatureElementMatched(TElXMLDOMElement Element)
		{
			bool result = false;
			if (Element == null)
				return result;

			if ((Element.LocalName == "Signature") && (Element.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#"))
			{
				if (FStrictMode)
					result = ContainsTransformElement(Element);
				else
					result = true;
			}
			else
			{
				for (TElXMLDOMNode curNode = Element.FirstChild; (curNode != null) && !result; curNode = curNode.NextSibling)
				{
					if (curNode is TElXMLDOMElement)
						result = IsSignatureElementMatched((TElXMLDOMElement) curNode);
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a shallow copy and refills it child by child, dropping matched Signature elements
		/// at any depth; other child nodes are deep-copied.
		/// </summary>
		private TElXMLDOMElement CloneNodeWithoutSignature(TElXMLDOMElement Element)
		{
			TElXMLDOMElement result = null;
			if (Element == null)
				return result;

			if ((Element.LocalName == "Signature") && (Element.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#"))
			{
				// A matching Signature returns null, and the caller simply skips it rather than
				// appending it.
				if (!FStrictMode || ContainsTransformElement(Element))
					return result;
			}

			result = Element.CloneNode(false) as TElXMLDOMElement;
			for (TElXMLDOMNode curNode = Element.FirstChild; curNode != null; curNode = curNode.NextSibling)
			{
				if (curNode is TElXMLDOMElement)
				{
					TElXMLDOMElement childElem = CloneNodeWithoutSignature((TElXMLDOMElement) curNode);
					if (childElem != null)
						result.AppendChild(childElem);
				}
				else
					result.AppendChild(curNode.CloneNode(true));
			}
			return result;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElXMLTransform.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal new static readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLEnvelopedSignatureTransform);
				}
			}

			/// <summary>
			/// The default is one static value shared by the whole process and read by each new
			/// instance's constructor, so changing it does not affect instances that already exist.
			/// </summary>
			public void SetDefaultStrictMode(bool Value)
			{
				__Global.DefaultEnvelopedSignatureTransformStrictMode = Value;
			}

			public bool GetDefaultStrictMode()
			{
				return __Global.DefaultEnvelopedSignatureTransformStrictMode;
			}

			public override bool IsTransformAlgorithmSupported(string Algorithm)
			{
				// Accepts only the exact enveloped-signature URI; no normalization or version
				// matching is applied.
				return (Algorithm == "http://www.w3.org/2000/09/xmldsig#enveloped-signature");
			}

			public override string GetDefaultTransformAlgorithmURI()
			{
				return "http://www.w3.org/2000/09/xmldsig#enveloped-signature";
			}
			public override object @new()
			{
				return new TElXMLEnvelopedSignatureTransform();
			}
		}
	}
}
