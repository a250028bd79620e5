/*
 * Keeps a registry of transform metaclasses, holds helpers that move XML data between binary,
 * single-node and node-list forms, and defines the null and Base64 transforms. Initialize fills a
 * shared ArrayList with one metaclass per built-in transform. FindTransformClass walks that list
 * under a read lock and returns the first class whose IsTransformAlgorithmSupported accepts an
 * algorithm URI. Each TransformData overload first calls ClearData, stores its output in
 * FTransformedData, FTransformedNode or FTransformedNodes, and returns the matching tdt code. The
 * node-set helpers copy selected nodes under a synthetic root element and serialize them to UTF-8
 * canonical text.
 */
using System;

using System.IO;
using System.Collections;

namespace SBXMLTransform
{
	#pragma warning disable 1591

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class __Global
	{
		/// <summary>
		/// Result kind codes returned by TransformData: binary bytes, one node, or a node list. The
		/// values are the distinct bits 1, 2 and 4.
		/// </summary>
		public const short tdtBinary = (short)1;
		public const short tdtNode = (short)2;
		public const short tdtNodes = (short)4;
		/// <summary>
		/// Combination codes with distinct single-bit values 1, 2 and 4.
		/// </summary>
		public const short xfIntersect = (short)1;
		public const short xfSubtract = (short)2;
		public const short xfUnion = (short)4;
		/// <summary>
		/// Property codes stored in a transform's FTransformProperties set. TElXMLNullTransform
		/// stores tpConcatenate and tpC14NCommutative there.
		/// </summary>
		public const short tpConcatenate = (short)1;
		public const short tpC14NCommutative = (short)2;
		// A step that closes a segment of the optimized chain.
		public const short tpFinalizeRequired = (short)3;
		public const short tpSupportsBinaryData = (short)4;
		public const short xtpCanonicalization = (short)5;
		public const short xtpCanonicalizationBlocking = (short)6;
		public const string sfCantApplyTransformToBinary = "Cann't apply {0} transform to binary data. ({1})";

		/// <summary>
		/// Method codes passed to GetOuterXMLCanonical. TransformNodesToData treats 3 and 4 as
		/// exclusive methods, which take an inclusive prefix list instead of a reference node, and
		/// treats 0 as no canonicalization.
		/// </summary>
		internal const short C14NMethodNone = (short)0;
		internal const short C14NMethodCanonical = (short)1;
		internal const short C14NMethodExclusive = (short)3;
		internal const short C14NMethodExclusiveWithComments = (short)4;
		
		internal static bool DefaultEnvelopedSignatureTransformStrictMode;

		/// <summary>
		/// Registered metaclasses in registration order, guarded by
		/// KnownTransformClassesSynchronizer. Lookups return the first match, so the order decides
		/// which class wins when two classes accept the same URI.
		/// </summary>
		internal static System.Collections.ArrayList KnownTransformClasses = new System.Collections.ArrayList();
		internal static SBSharedResource.TElSharedResource KnownTransformClassesSynchronizer = new SBSharedResource.TElSharedResource();
		internal static bool Initialized;

		public static void  Initialize()
		{
			if (!Initialized)
			{
				// The flag is set before registering, because RegisterTransformClass calls
				// Initialize whenever the flag is false and would otherwise recurse.
				Initialized = true;
				// Registering any of these default URIs a second time throws
				// sTransformAlreadyRegistered.
				__Global.RegisterTransformClass(TElXMLNullTransform.MetaClass.Instance);
				__Global.RegisterTransformClass(TElXMLBase64Transform.MetaClass.Instance);
				__Global.RegisterTransformClass(TElXMLC14NTransform.MetaClass.Instance);
				__Global.RegisterTransformClass(TElXMLEnvelopedSignatureTransform.MetaClass.Instance);
				__Global.RegisterTransformClass(TElXMLXPathTransform.MetaClass.Instance);
				__Global.RegisterTransformClass(TElXMLXPathFilter2Transform.MetaClass.Instance);
				__Global.RegisterTransformClass(SBXMLEnc.TElXMLDecryptionTransform.MetaClass.Instance);
				__Global.RegisterTransformClass(SBXMLEnc.TElXMLBinaryDecryptionTransform.MetaClass.Instance);
			}
		}

		internal const string sNoInclusiveNamespacesPrefixList = "Current canonicalization method doesn't have InclusiveNamespaces PrefixList.";
		internal const string sFailedBase64Transform = "Transform from Base64 failed.";
		internal const string sUnsupportedTransform = "Unsupported transform.";
		internal const string sBadTransformAlgorithm = "Bad transform algorithm.";
		internal const string sBadCanonicalizationMethod = "Bad canonicalization method.";
		internal const string sTransformAlreadyRegistered = "Transform already registered.";
		internal const char sPrefixListSeparator = ' ';
		internal const char DefaultNodeListRootName = ' ';

		/// <summary>
		/// Returns an empty document for null or empty input without parsing. The bytes are written
		/// to a MemoryStream that is rewound to position 0 before loading, and the stream is freed
		/// in every case. If loading throws, the partly built document is freed and the exception
		/// rethrown, so the caller owns the result only on success.
		/// </summary>
		public static SBXMLCore.TElXMLDOMDocument LoadDocumentFromData(byte[] Data)
		{
			SBXMLCore.TElXMLDOMDocument Result = new SBXMLCore.TElXMLDOMDocument();
			if (Data == null || Data.Length == 0)
			{
				return Result;
			}
			System.IO.MemoryStream MS = null;
			object Temp;
			try
			{
				MS = new System.IO.MemoryStream();
				try
				{
					MS.Write(Data, 0, (Data != null) ? Data.Length : 0);
					MS.Position = 0;
					Result.LoadFromStream(MS);
				}
				finally
				{
					Temp = MS;
					SBUtils.__Global.FreeAndNil(ref Temp);
					MS = Temp as System.IO.MemoryStream;
				}
			}
			catch
			{
				Temp = Result;
				SBUtils.__Global.FreeAndNil(ref Temp);
				Result = Temp as SBXMLCore.TElXMLDOMDocument;
				throw;
			}
			return Result;
		}

		/// <summary>
		/// Creates a root element named with a single space in the node's owner document, builds
		/// the list on that root with true as the second argument, and appends Node under the root.
		/// Node must have an OwnerDocument.
		/// </summary>
		public static SBXMLCore.TElXMLDOMNodeList NodeToNodeList(SBXMLCore.TElXMLDOMNode Node)
		{
			SBXMLCore.TElXMLDOMNode Root = Node.OwnerDocument.CreateElement(" ".ToString());
			SBXMLCore.TElXMLDOMNodeList Result = new SBXMLCore.TElXMLDOMNodeList(Root, true);
			Root.AppendChild(Node);
			return Result;
		}

		/// <summary>
		/// The duplicate check looks up the class's own default URI through every registered
		/// class's IsTransformAlgorithmSupported. That lookup takes and releases the read lock
		/// itself before the write lock below is taken.
		/// </summary>
		public static void  RegisterTransformClass(SBXMLTransform.TElXMLTransform.MetaClass TransformClass)
		{
			if (!Initialized)
			{
				Initialize();
			}
			if (FindTransformClass(TransformClass.GetDefaultTransformAlgorithmURI()) != null)
			{
				throw new SBXMLDefs.EElXMLTransformError(sTransformAlreadyRegistered);
			}
			KnownTransformClassesSynchronizer.WaitToWrite();
			try
			{
				KnownTransformClasses.Add(TransformClass);
			}
			finally
			{
				KnownTransformClassesSynchronizer.Done();
			}
		}

		/// <summary>
		/// Removes only the first entry whose default URI is string-equal to the given class's
		/// default URI. A class that is not in the list is ignored.
		/// </summary>
		public static void  UnregisterTransformClass(SBXMLTransform.TElXMLTransform.MetaClass TransformClass)
		{
			if (KnownTransformClasses == null || KnownTransformClassesSynchronizer == null)
			{
				return ;
			}
			KnownTransformClassesSynchronizer.WaitToWrite();
			try
			{
				string URI = TransformClass.GetDefaultTransformAlgorithmURI();
                for (int i = 0; i < KnownTransformClasses.Count; i++)
                {
                    if (((SBXMLTransform.TElXMLTransform.MetaClass)(KnownTransformClasses[i])).GetDefaultTransformAlgorithmURI() == URI)
                    {
						KnownTransformClasses.RemoveAt(i);
						break;
					}
                }
			}
			finally
			{
				KnownTransformClassesSynchronizer.Done();
			}
		}

        /// <summary>
        /// Returns null when no registered class accepts Algorithm. Example: with the built-ins
        /// registered, the null-transform URI matches TElXMLNullTransform's metaclass at index 0,
        /// and the loop stops there.
        /// </summary>
        public static SBXMLTransform.TElXMLTransform.MetaClass FindTransformClass(string Algorithm)
		{
            SBXMLTransform.TElXMLTransform.MetaClass Result = null;
            KnownTransformClassesSynchronizer.WaitToRead();
			try
			{
                for (int i = 0; i < KnownTransformClasses.Count; i++)
				{
                    if (((SBXMLTransform.TElXMLTransform.MetaClass)(KnownTransformClasses[i])).IsTransformAlgorithmSupported(Algorithm))
                    {
                        Result = (SBXMLTransform.TElXMLTransform.MetaClass)(KnownTransformClasses[i]);
						break;
					}
				}
			}
			finally
			{
				KnownTransformClassesSynchronizer.Done();
			}
			return Result;
		}

		/// <summary>
		/// Serializes one node with inclusive canonicalization (method 1) and converts the text to
		/// UTF-8. Only elements use the overload that also takes ReferenceNode. A null node gives
		/// an empty array, not null.
		/// </summary>
		internal static byte[] TransformNodeToData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode ReferenceNode)
		{
            string s;
            byte[] Result = null;
			
            if (Node != null)
			{
                if (Node is SBXMLCore.TElXMLDOMElement)
                    s = ((SBXMLCore.TElXMLDOMElement)Node).GetOuterXMLCanonical(C14NMethodCanonical, ReferenceNode);
                else
                    s = Node.GetOuterXMLCanonical(C14NMethodCanonical);

                Result = SBUtils.__Global.StrToUTF8(s);
            }
            else
            {
                SBUtils.__Global.SetLength(ref Result, 0);
            }
			
            return Result;
		}

		/// <summary>
		/// Runs the XPath query from Node into a fresh node set, using NSMap and the given
		/// custom-function handler. The XPath processor is freed afterwards, even when the query
		/// throws.
		/// </summary>
		internal static SBXMLCore.TElXMLNodeSet SelectNodes(SBXMLCore.TElXMLDOMNode Node, string XPath, SBXMLCore.TElXMLNamespaceMap NSMap, SBXMLPath.TSBXPathCustomFunctionEvent CustomFunction)
		{
			SBXMLPath.TElXPath XPathProcessor = new SBXMLPath.TElXPath();
			SBXMLCore.TElXMLNodeSet Result;
			try
			{
				Result = new SBXMLCore.TElXMLNodeSet(false);
				// If NSMap holds a non-empty value for the empty prefix, an entry mapping the
				// empty prefix to an empty string is added. NSMap is changed in place, so the
				// caller's map carries this entry afterwards.
				string Prefix = NSMap.FindNamespace("");
				if (((Prefix != null) ? Prefix.Length : 0) > 0)
					NSMap.AddNamespace("", "");

				XPathProcessor.OnCustomFunction += CustomFunction;

				XPathProcessor.ProcessQuery(XPath, Result, Node, NSMap, null);
			}
			finally
			{
				object Temp = XPathProcessor;
				SBUtils.__Global.FreeAndNil(ref Temp);
				XPathProcessor = Temp as SBXMLPath.TElXPath;
			}
			return Result;
		}

		/// <summary>
		/// Appends the top-level nodes of a node set to NodeList and records one reference node per
		/// appended item in ReferenceNodeList. When NodeList is null, a new list is created under a
		/// single-space root. The reference is ReferenceNodes[i] when that array is given,
		/// otherwise the original parent of the node. Null or empty Nodes leaves both outputs
		/// untouched.
		/// </summary>
		internal static void  ConvertNodesToList(SBXMLCore.TElXMLNodeSet Nodes, SBXMLCore.TElXMLDOMNode[] ReferenceNodes, ref SBXMLCore.TElXMLDOMNodeList NodeList, ref SBXMLCore.TElXMLDOMNode[] ReferenceNodeList)
		{
			if (Nodes != null && Nodes.Count > 0)
			{
				// Index starts after any existing entries, so new references go after them.
				int Index = (ReferenceNodeList != null) ? ReferenceNodeList.Length : 0;
				object Temp;
                if (Index == 0)
                {
                    ReferenceNodeList = new SBXMLCore.TElXMLDOMNode[Nodes.Count];
                }
                else
                {
                    Temp = ReferenceNodeList;
                    { var a = Temp as SBXMLCore.TElXMLDOMNode[]; SBUtils.__Global.SetLength(ref a, Nodes.Count); Temp = a; }
                    ReferenceNodeList = Temp as SBXMLCore.TElXMLDOMNode[];
                }

				SBXMLCore.TElXMLDOMNode Root;
				// An existing list reuses the parent of its first item as the root, so NodeList
				// must be non-empty on this path.
				if (NodeList != null)
					Root = NodeList[0].ParentNode;
				else
				{
					Root = Nodes[0].OwnerDocument.CreateElement(" ".ToString());
					NodeList = new SBXMLCore.TElXMLDOMNodeList(Root, true);
				}
				for (int i = 0; i < Nodes.Count; i++)
				{
					SBXMLCore.TElXMLDOMNode Node = Nodes[i];
                    // A node is top-level when it is not an attribute and its parent is not in the
                    // set. Example: for the set {a, a/b, a/@x, c}, a and c are appended, b appears
                    // only inside a's copy, and the attribute is skipped here.
                    if (!(Node is SBXMLCore.TElXMLDOMAttr) && !Nodes.HasNode(Node.ParentNode))
					{
						if (ReferenceNodes != null)
							ReferenceNodeList[Index] = ReferenceNodes[i];
						else
							ReferenceNodeList[Index] = Node.ParentNode;
						Index++;
                        Root.AppendChild(DeepCopyFilter(Node, Nodes));
					}
				}
                // Trims the array to the number of nodes actually appended.
                Temp = ReferenceNodeList;
                { var a = Temp as SBXMLCore.TElXMLDOMNode[]; SBUtils.__Global.SetLength(ref a, Index); Temp = a; }
                ReferenceNodeList = Temp as SBXMLCore.TElXMLDOMNode[];
			}
		}

		/// <summary>
		/// Shallow-clones Node, then recurses only into children that belong to Nodes. A child
		/// outside the set is dropped together with all of its descendants, even descendants that
		/// are in the set.
		/// </summary>
		private static SBXMLCore.TElXMLDOMNode DeepCopyFilter(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLNodeSet Nodes)
		{
			SBXMLCore.TElXMLDOMNode Result = Node.CloneNode(false);
			SBXMLCore.TElXMLDOMNode Child = Node.FirstChild;
			while (Child != null)
			{
				if (Nodes.HasNode(Child))
					Result.AppendChild(DeepCopyFilter(Child, Nodes));
				Child = Child.NextSibling;
			}
			return Result;
		}

		/// <summary>
		/// Concatenates the canonical text of each list item and returns it as UTF-8. Under
		/// non-exclusive methods, elements use ReferenceNodes[i] when that array is given; under
		/// exclusive methods they use InclNSPrefixList instead. A non-null ReferenceNodes must be
		/// at least as long as Nodes. Null Nodes yields the UTF-8 of an empty string.
		/// </summary>
		internal static byte[] TransformNodesToData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] ReferenceNodes, short aMethod, string InclNSPrefixList)
		{
			string s = "";
			if (Nodes != null)
			{
				// Set once any element has been written. It decides which side of a later
				// document-level comment or processing instruction gets the newline.
				bool Needtouse = false;
				for (int i = 0; i < Nodes.Length; i++)
				{
					SBXMLCore.TElXMLDOMNode Node = Nodes[i];
					if (Node is SBXMLCore.TElXMLDOMElement)
					{
						if (aMethod != C14NMethodExclusive && aMethod != C14NMethodExclusiveWithComments)
						{
							if (ReferenceNodes != null)
								s = s + ((SBXMLCore.TElXMLDOMElement)Node).GetOuterXMLCanonical(aMethod, ReferenceNodes[i]);
							else
								s = s + Node.GetOuterXMLCanonical(aMethod);
						}
						else
						{
							s = s + Node.GetOuterXMLCanonical(aMethod, InclNSPrefixList);
						}
                        Needtouse = true;
					}
					else
					{
						// When canonicalizing, text nodes whose reference is the document itself
						// are dropped.
						if (aMethod != C14NMethodNone && ReferenceNodes != null && ReferenceNodes[i] is SBXMLCore.TElXMLDOMDocument && Node.NodeType == SBXMLCore.TElXMLNodeType.TEXT_NODE)
							continue;

						string tmp = Node.GetOuterXMLCanonical(aMethod);
						// A document-level comment or processing instruction gets a newline after
						// it if no element has been written yet, and before it otherwise. Example:
						// comment, element, PI produces comment then newline, the element, then
						// newline then PI.
						if (((tmp != null) ? tmp.Length : 0) > 0 && aMethod != C14NMethodNone && ReferenceNodes != null && ReferenceNodes[i] is SBXMLCore.TElXMLDOMDocument && (Node.NodeType == SBXMLCore.TElXMLNodeType.COMMENT_NODE || Node.NodeType == SBXMLCore.TElXMLNodeType.PROCESSING_INSTRUCTION_NODE))
						{
                            if (Needtouse)
                                tmp = "\n" + tmp;
                            else
                                tmp = tmp + "\n";
						}
						s = s + tmp;
					}
				}
			}
			return SBUtils.__Global.StrToUTF8(s);
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}


    #region TElXMLNullTransform
    /// <summary>
    /// Identity transform: it copies input bytes, deep-clones a single node, or builds a list over
    /// the input nodes. It advertises concatenation and canonicalization commutativity.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TElXMLNullTransform : SBXMLTransform.TElXMLTransform
    {
        protected internal override SBXMLTransform.TElXMLTransform Clone()
        {
            SBXMLTransform.TElXMLTransform Result = new TElXMLNullTransform();
            Result.FTransformAlgorithmURI = FTransformAlgorithmURI;

            return Result;
        }

        /// <summary>
        /// Only another null transform can be merged into this one.
        /// </summary>
        protected internal override bool ConcatTransforms(SBXMLTransform.TElXMLTransform Transform)
        {
            return Transform is TElXMLNullTransform;
        }


        public TElXMLNullTransform()
        {
            FTransformProperties = (SBUtils.TElSet)new object[]{__Global.tpConcatenate, __Global.tpC14NCommutative};
        }


        #region TransformData
        public override short TransformData(byte[] Data)
        {
            ClearData();

            short Result = __Global.tdtBinary;
            // The result is the input passed through CloneBuffer, and the returned kind is binary.
            this.FTransformedData = SBUtils.__Global.CloneBuffer(Data);
            return Result;
        }


        public override short TransformData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode Reference)
        {
            ClearData();

            short Result = __Global.tdtNode;
            if (Node == null)
            {
                return Result;
            }

            // The node is deep-cloned. The reference defaults to the parent of the original node,
            // not of the clone.
            FTransformedNode = Node.CloneNode(true);
            if (Reference != null)
                FReferenceNode = Reference;
            else
                FReferenceNode = Node.ParentNode;

            return Result;
        }


        public override short TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] Reference)
        {
            ClearData();

            short Result = __Global.tdtNodes;
            if (Nodes == null || Nodes.Length <= 0)
            {
                return Result;
            }

            // The result list is built over the parent of the first input node with false as the
            // second argument, whereas the helpers above pass true with a freshly created root.
            FTransformedNodes = new SBXMLCore.TElXMLDOMNodeList(Nodes[0].ParentNode, false);

            // The reference array is copied element by element only when it is non-empty.
            // Otherwise FReferenceNodes keeps whatever ClearData left.
            if ((Reference != null ? Reference.Length : 0) > 0)
            {
                FReferenceNodes = new SBXMLCore.TElXMLDOMNode[Reference != null ? Reference.Length : 0];
                for (int i = 0; i < (Reference != null ? Reference.Length : 0); i++)
                    FReferenceNodes[i] = Reference[i];
            }
            return Result;
        }
        #endregion


        #region GetMetaClass
        public override SBXMLTransform.TElXMLTransform.MetaClass GetMetaClass()
        {
            return TElXMLNullTransform.MetaClass.instance;
        }
        #endregion


        #region Class Methods
        /// <summary>
        /// The static helpers delegate to the singleton metaclass, so both paths apply the same URI
        /// test.
        /// </summary>
        public static bool IsTransformAlgorithmSupported(string Algorithm)
        {
            return TElXMLNullTransform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
        }


        public static string GetDefaultTransformAlgorithmURI()
        {
            return TElXMLNullTransform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
        }
        #endregion


        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public new class MetaClass : SBXMLTransform.TElXMLTransform.MetaClass
        {
            protected internal MetaClass()
            {
            }

            public static TElXMLNullTransform.MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly TElXMLNullTransform.MetaClass instance = new TElXMLNullTransform.MetaClass();
   
        
            public override System.Type ActualType
            {
                get
                {
                    return typeof(SBXMLTransform.TElXMLNullTransform);
                }
            }


            public override bool IsTransformAlgorithmSupported(string Algorithm)
            {
                // Exact, case-sensitive string comparison; a null Algorithm gives false.
                return (Algorithm == "http://www.w3.org/2000/09/xmldsig#null");
            }

            public override string GetDefaultTransformAlgorithmURI()
            {
                return "http://www.w3.org/2000/09/xmldsig#null";
            }

            public override object @new()
            {
                return new SBXMLTransform.TElXMLNullTransform();
            }
        }
    }
    #endregion


    #region TElXMLBase64Transform
    /// <summary>
    /// Decodes Base64 by default. With OldMode set it encodes instead, and node input is first
    /// turned into canonical bytes.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TElXMLBase64Transform : SBXMLTransform.TElXMLTransform
    {
        /// <summary>
        /// Selects encoding (true) or decoding (false) in every TransformData overload. Clone
        /// carries it over to the copy.
        /// </summary>
        protected internal bool FOldMode;


        protected internal override SBXMLTransform.TElXMLTransform Clone()
        {
            SBXMLTransform.TElXMLTransform Result = new TElXMLBase64Transform();

            Result.FTransformAlgorithmURI = FTransformAlgorithmURI;
            ((TElXMLBase64Transform)Result).FOldMode = FOldMode;

            return Result;
        }


        public TElXMLBase64Transform()
        {
            // The property set is empty, so this transform has none of the tp codes, including
            // tpConcatenate.
            FTransformProperties = (SBUtils.TElSet)new object[] { };
            FOldMode = false;
        }


        #region TransformData
        public override short TransformData(byte[] Data)
        {
            ClearData();

            short Result = __Global.tdtBinary;
            // Null or empty input yields an empty, non-null result.
            if ((Data != null ? Data.Length : 0) <= 0)
            {
                SBUtils.__Global.SetLength(ref FTransformedData, 0);
                return Result;
            }

            int sz;
            if (FOldMode)
            {
                sz = 0;
                SBEncoding.__Global.Base64Encode(Data, ref FTransformedData, ref sz, false); // Just to get the required size of the buffer.
                // The buffer is sized from the length the first call reported, then the second
                // call fills it.
                SBUtils.__Global.SetLength(ref FTransformedData, sz);
                if (!SBEncoding.__Global.Base64Encode(Data, ref FTransformedData, ref sz, false))
                {
                    throw new SBXMLDefs.EElXMLTransformError(__Global.sFailedBase64Transform);
                }

                // Trims to the length the encoder reports in sz after writing.
                SBUtils.__Global.SetLength(ref FTransformedData, sz);
            }
            else
            {
                // First round - get the size.
                sz = 0;
                // Called with sz at zero so that the needed output length comes back in sz.
                SBEncoding.__Global.Base64Decode(Data, ref FTransformedData, ref sz);

                // Second round - transform the data.
                SBUtils.__Global.SetLength(ref FTransformedData, sz);
                // Any nonzero return from the decoder is treated as failure.
                if (SBEncoding.__Global.Base64Decode(Data, ref FTransformedData, ref sz) != 0)
                {
                    throw new SBXMLDefs.EElXMLTransformError(__Global.sFailedBase64Transform);
                }

                // Trims to the decoded length reported in sz.
                SBUtils.__Global.SetLength(ref FTransformedData, sz);
            }

            return Result;
        }


        /// <summary>
        /// In old mode, the node's inclusive canonical UTF-8 is encoded. Otherwise the element's
        /// text from GetTextFromXMLElement is decoded, and a non-element node gives an empty
        /// result.
        /// </summary>
        public override short TransformData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode Reference)
        {
            short Result;
            if (FOldMode)
            {
                Result = TransformData(__Global.TransformNodeToData(Node, Reference));
            }
            else
            {
                if (Node is SBXMLCore.TElXMLDOMElement)
                    Result = TransformData(SBUtils.__Global.BytesOfString(SBXMLUtils.__Global.GetTextFromXMLElement((SBXMLCore.TElXMLDOMElement)Node)));
                else
                    Result = TransformData((byte[])null);
            }
            return Result;
        }


        /// <summary>
        /// Old mode canonicalizes the whole list with method 1 and an empty prefix list. Otherwise
        /// the text of element items only is joined in list order and decoded as one block, which
        /// requires Nodes to be non-null.
        /// </summary>
        public override short TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] Reference)
        {
            short Result;
            if (FOldMode)
            {
                Result = TransformData(__Global.TransformNodesToData(Nodes, Reference, __Global.C14NMethodCanonical, ""));
            }
            else
            {
                string tmp = "";
                for (int i = 0; i <= Nodes.Length - 1; i++)
                {
                    if (Nodes[i] is SBXMLCore.TElXMLDOMElement)
                        tmp = tmp + SBXMLUtils.__Global.GetTextFromXMLElement((SBXMLCore.TElXMLDOMElement)Nodes[i]);

                }
                Result = TransformData(SBUtils.__Global.BytesOfString(tmp));
            }
            return Result;
        }
        #endregion


        #region GetMetaClass
        public override SBXMLTransform.TElXMLTransform.MetaClass GetMetaClass()
        {
            return TElXMLBase64Transform.MetaClass.instance;
        }
        #endregion


        #region Class Methods
        public static bool IsTransformAlgorithmSupported(string Algorithm)
        {
            return TElXMLBase64Transform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
        }


        public static string GetDefaultTransformAlgorithmURI()
        {
            return TElXMLBase64Transform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
        }
        #endregion


        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public new class MetaClass : SBXMLTransform.TElXMLTransform.MetaClass
        {
            protected internal MetaClass()
            {
            }

            public static TElXMLBase64Transform.MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly TElXMLBase64Transform.MetaClass instance = new TElXMLBase64Transform.MetaClass();


            public override System.Type ActualType
            {
                get
                {
                    return typeof(SBXMLTransform.TElXMLBase64Transform);
                }
            }


            public override bool IsTransformAlgorithmSupported(string Algorithm)
            {
                return (Algorithm == "http://www.w3.org/2000/09/xmldsig#base64");
            }

            public override string GetDefaultTransformAlgorithmURI()
            {
                return "http://www.w3.org/2000/09/xmldsig#base64";
            }

            public override object @new()
            {
                return new SBXMLTransform.TElXMLBase64Transform();
            }
        }


        /// <summary>
        /// Internal access to FOldMode for code in this assembly.
        /// </summary>
        internal bool OldMode
        {
            get
            {
                return this.FOldMode;
            }
            set
            {
                this.FOldMode = value;
            }
        }
    }
    #endregion
}
