/*
 * Holds an ordered list of XML transforms and applies them one after another to bytes, a node or a
 * node list, always returning bytes. Each run first builds an optimized copy of the list made of
 * clones, applies that copy, and then releases it. In the copy, neighbouring transforms are merged
 * through ConcatTransforms, and canonicalization transforms are folded together within segments
 * that end at transforms flagged tpFinalizeRequired. Each step's returned data type decides what
 * the next step receives, and any node result left at the end is serialized. The list is loaded
 * from and saved to a Transforms element; unrecognized algorithms become
 * TElXMLUnsupportedTransform.
 */
using System;
using System.Collections;
using SBXMLCore;
using SBXMLDefs;

namespace SBXMLTransform
{
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
[System.Runtime.InteropServices.ComVisible(true)]
public class TElXMLTransformChain : TElXMLCustomElement
{
	
	/// <summary>
	/// Namespace used for the Transforms element written by SaveToXML; when it is empty, the XML
	/// Signature namespace is used instead.
	/// </summary>
	protected string FNamespaceURI;
	/// <summary>
	/// TElXMLTransform objects in the order they are applied; Add and Insert never store null.
	/// </summary>
	protected ArrayList FTransforms;

    /// <summary>
    /// Runs __Global.Initialize once, before this type is first used.
    /// </summary>
    static TElXMLTransformChain()
    {
        __Global.Initialize();
    }

    /// <summary>
    /// Builds a new chain split into segments, each ending at a tpFinalizeRequired transform or at
    /// the last transform. Within a segment, C14N transforms are merged into one fresh
    /// TElXMLC14NTransform, which is appended after the segment's other transforms. Any other
    /// transform is dropped when the previous output entry's ConcatTransforms accepts it. Example:
    /// for A, F (finalizing), C14N, D, where only the C14N merge succeeds, the result is A, F,
    /// merged C14N, D. An empty list gives an empty chain.
    /// </summary>
    protected TElXMLTransformChain OptimizeTransformChain()
    {
        TElXMLTransformChain optimizedChain = new TElXMLTransformChain("");
        TElXMLC14NTransform C14NTransform = null;
        int firstIndex = 0;

        // Counted loop over indexes 0..Count-1: the if skips it for an empty list, and the
        // increment makes i the exclusive end.
        int i = FTransforms.Count - 1;
        int ia = 0;
        if (ia <= i) {
            i++;
            do {
                // A segment closes at a transform that needs finalization, or at the last
                // transform.
                if (SBUtils.TElSet.op_In(__Global.tpFinalizeRequired, (FTransforms[ia] as TElXMLTransform).FTransformProperties) || 
                    ia == FTransforms.Count - 1)
                {
                    // A fresh accumulator for this segment's canonicalization transforms; it is
                    // kept only if at least one of them merges into it.
                    C14NTransform = new TElXMLC14NTransform();
                    bool C14NPresent = false;

                    // A finalizing transform is the last member of its own segment. A
                    // non-finalizing last transform is left out here and placed after the merged
                    // C14N below.
                    int j = SBUtils.TElSet.op_In(__Global.tpFinalizeRequired, (FTransforms[ia] as TElXMLTransform).FTransformProperties) ? ia : ia - 1;
                    int jb = firstIndex;
                    if (jb <= j)
                    {
                        j++;
                        do
                        {
                            TElXMLTransform transform = FTransforms[jb] as TElXMLTransform;
                            if (transform is TElXMLC14NTransform)
                            {
                                // A C14N transform that the accumulator absorbs is dropped; one it
                                // refuses is cloned in place.
                                if (C14NTransform.ConcatTransforms(transform))
                                    C14NPresent = true;
                                else
                                    optimizedChain.Add(transform.Clone());
                            }
                            else if ((transform is TElXMLNullTransform) || 
                                SBUtils.TElSet.op_In(__Global.tpFinalizeRequired, (FTransforms[jb] as TElXMLTransform).FTransformProperties) || 
                                optimizedChain.Count <= 0 || 
                                !(optimizedChain.FTransforms[optimizedChain.Count - 1] as TElXMLTransform).ConcatTransforms(transform))
                            {
                                // Reached only when no merge happens: null and finalizing
                                // transforms are never merged, and an empty output has nothing to
                                // merge into.
                                optimizedChain.Add(transform.Clone());
                            }
                            jb++;
                        } while(jb != j);
                    }

                    // The merged C14N goes after the segment's other transforms, so
                    // canonicalization runs last in the segment.
                    if (C14NPresent)
                        optimizedChain.Add(C14NTransform);
                    else
                    {
                        // The unused accumulator is released through FreeAndNil, which takes an
                        // object by ref; this is why the temporary variable is needed.
                        object tmpObj = C14NTransform;
                        SBUtils.__Global.FreeAndNil(ref tmpObj);
                        C14NTransform = tmpObj as TElXMLC14NTransform;
                    }

                    // True only for a non-finalizing last transform. It goes after the merged
                    // C14N, or into the previous entry if that entry accepts it.
                    if (!SBUtils.TElSet.op_In(__Global.tpFinalizeRequired, (FTransforms[ia] as TElXMLTransform).FTransformProperties))
                    {
                        TElXMLTransform transform = FTransforms[ia] as TElXMLTransform;
                        j = optimizedChain.Count;
                        if((transform is TElXMLNullTransform) || 
                            SBUtils.TElSet.op_In(__Global.tpFinalizeRequired, (FTransforms[ia] as TElXMLTransform).FTransformProperties) || 
                            j <= 0 || 
                            !(optimizedChain.FTransforms[j - 1] as TElXMLTransform).ConcatTransforms(transform))
                        {
                            optimizedChain.Add(transform.Clone());
                        }
                    }
                        
                    // The next segment starts right after the transform that closed this one.
                    firstIndex = ia + 1;
                }

                ia++;
            } while(ia != i);
        }

        // Contains only clones and new objects, so the caller can release it without touching
        // FTransforms.
        return optimizedChain;
    }

    /// <summary>
    /// Runs the optimized chain over one input. Each step prefers the node list, then the single
    /// node, then non-empty bytes. A consumed input is cleared, so the next step gets the previous
    /// step's output, chosen by the returned type. With an empty chain, a node input is simply
    /// serialized and bytes come back unchanged.
    /// </summary>
    protected byte[] TransformData(byte[] Data, TElXMLDOMNode Node, TElXMLDOMNodeList Nodes, TElXMLDOMNode ReferenceNode, TElXMLDOMNode[] ReferenceNodes)
    {
        byte[] data = null;
        // Null input and empty input both become an empty array.
        if (Data != null && Data.Length > 0)
            data = Data;
        else
            SBUtils.__Global.SetLength(ref data, 0);
        // Bytes are the starting type; node input enters only through the Nodes and Node
        // parameters.
        short dataType = __Global.tdtBinary;
        // Running an optimized copy means merging happens on clones and new objects rather than on
        // the stored transforms.
        TElXMLTransformChain chain = OptimizeTransformChain();
        try
        {
            int i = chain.Count - 1;
            int ia = 0;
            if (ia <= i) {
                i++;
                do {
                    TElXMLTransform transform = chain[ia];
                    if (Nodes != null)
                    {
                        dataType = transform.TransformData(Nodes, ReferenceNodes);
                        // Cleared so that later steps take this step's output instead of the
                        // original list.
                        Nodes = null;
                    }
                    else if (Node != null)
                    {
                        dataType = transform.TransformData(Node, ReferenceNode);
                        Node = null;
                    }
                    else
                    {
                        if (data != null && data.Length > 0)
                        {
                            dataType = transform.TransformData(data);
                            // Consumed bytes are emptied; a binary result below refills them.
                            SBUtils.__Global.SetLength(ref data, 0);
                        }
                        else if (dataType == __Global.tdtNodes)
                            dataType = transform.TransformData(Nodes, ReferenceNodes);
                        else if (dataType == __Global.tdtNode)
                            dataType = transform.TransformData(Node, ReferenceNode);
                        else
                            dataType = transform.TransformData(data);
                    }

                    // The returned type says which Transformed property holds the result;
                    // reference nodes are carried along with node results.
                    if (dataType == __Global.tdtBinary)
                        data = transform.TransformedData;
                    else if (dataType == __Global.tdtNode)
                    {
                        Node = transform.TransformedNode;
                        ReferenceNode = transform.ReferenceNode;
                    }
                    else if (dataType == __Global.tdtNodes)
                    {
                        Nodes = transform.TransformedNodes;
                        ReferenceNodes = transform.ReferenceNodes;
                    }

                    ia++;
                } while(ia != i);
            }

            // Node results still pending are turned into bytes: a list through
            // TransformNodesToData, a single node through TransformNodeToData.
            if (Nodes != null)
                data = __Global.TransformNodesToData(Nodes, ReferenceNodes, 1, "");
            else if (Node != null)
                data = __Global.TransformNodeToData(Node, ReferenceNode);
        }
        finally
        {
            // Releases the temporary chain even when a transform throws.
            object tmpObj = chain;
            SBUtils.__Global.FreeAndNil(ref tmpObj);
            chain = tmpObj as TElXMLTransformChain;
        }

        return data;
    }

    protected int GetCount()
    {
        return FTransforms.Count;
    }

    /// <summary>
    /// Bounds-checked access; for example, index 3 on a chain of three raises EElXMLTransformError.
    /// </summary>
    protected TElXMLTransform GetTransform(int Index)
    {
        TElXMLTransform result;
        if ((Index >= 0) && (Index < Count))
            result = FTransforms[Index] as TElXMLTransform;
        else
            throw(new EElXMLTransformError(string.Format("Index out of bounds ({0}).", Index)));
        return result;
    }

    /// <summary>
    /// Starts with an empty list; the namespace only affects SaveToXML.
    /// </summary>
    public TElXMLTransformChain([System.Runtime.InteropServices.DefaultParameterValue("")] string ANamespaceURI)
    {
		FNamespaceURI = ANamespaceURI;
		FTransforms = new ArrayList();
	}

    /// <summary>
    /// Returns a new chain under the given namespace, holding a Clone of each transform in the same
    /// order.
    /// </summary>
    public TElXMLTransformChain CloneTransforms(string ANamespaceURI)
    {
        TElXMLTransformChain result = new TElXMLTransformChain("");
        result.FNamespaceURI = ANamespaceURI;
        int i = FTransforms.Count - 1;
        int ia = 0;
        if (ia <= i) {
            i++;
            do {
                result.Add((FTransforms[ia] as TElXMLTransform).Clone());
                ia++;
            } while(ia != i);
        }

        return result;
    }

    /// <summary>
    /// Returns the index from ArrayList.Add; a null transform is ignored and gives -1.
    /// </summary>
    public int Add(TElXMLTransform Transform)
    {
        int result;
        if (Transform != null)
            result = FTransforms.Add(Transform);
        else
            result = -1;
        return result;
    }

    /// <summary>
    /// Null is silently ignored. The index is not checked here, so ArrayList.Insert raises its own
    /// exception outside 0..Count.
    /// </summary>
    public void Insert(int Index, TElXMLTransform Transform)
    {
        if (Transform != null)
            FTransforms.Insert(Index, Transform);
    }

    /// <summary>
    /// Unlike Insert, out-of-range indexes are reported as EElXMLTransformError.
    /// </summary>
    public void Delete(int Index)
    {
        if ((Index >= 0) && (Index < Count))
            FTransforms.RemoveAt(Index);
        else
            throw(new EElXMLTransformError(string.Format("Index out of bounds ({0}).", Index)));
    }

    /// <summary>
    /// Clears the base object's state as well as the transform list.
    /// </summary>
    public override void Clear()
    {
        base.Clear();
        FTransforms.Clear();
    }

    /// <summary>
    /// Returns -1 when the transform is not in the list.
    /// </summary>
    public int IndexOf(TElXMLTransform Transform)
    {
        return FTransforms.IndexOf(Transform);
    }

    public bool IsEmpty()
    {
        return FTransforms.Count == 0;
    }

    /// <summary>
    /// Replaces the list from a Transforms element; only the local name is checked, not the
    /// namespace.
    /// </summary>
    public override void LoadFromXML(TElXMLDOMElement Element)
    {
        if (Element == null)
            throw(new EElXMLTransformError("No XML element available."));
        else if (Element.LocalName != "Transforms")
            throw(new EElXMLTransformError("Invalid XML element."));

        FXMLElement = Element;
        FTransforms.Clear();

        TElXMLDOMNode node = Element.FirstChild;
        while (node != null)
        {
            // Element nodes (type 1) named Transform are loaded, and text (3) and comment (8)
            // nodes are skipped; anything else, including other elements, throws.
            if ((node.NodeType == 1) && node.LocalName == "Transform")
            {
                TElXMLDOMElement transformElement = node as TElXMLDOMElement;
                // An unknown Algorithm falls back to TElXMLUnsupportedTransform, so loading
                // succeeds even though that transform cannot be saved or applied.
                TElXMLTransform.MetaClass transformClass = __Global.FindTransformClass(transformElement["Algorithm"]);
                TElXMLTransform transform;
                if (transformClass != null)
                    transform = transformClass.@new() as TElXMLTransform;
                else
                    transform = new TElXMLUnsupportedTransform();

                // Added before LoadFromXML, so a transform whose load throws is still left in the
                // list.
                Add(transform);
                transform.LoadFromXML(transformElement);
            }
            else if ((node.NodeType != 3) && 
                (node.NodeType != 8))
                throw(new EElXMLTransformError("Invalid XML element."));
            node = node.NextSibling;
        }
    }

    /// <summary>
    /// Creates a Transforms element in FNamespaceURI, or in the XML Signature namespace when that
    /// is empty, and appends each transform in order. When a formatter is given, it does the
    /// appending.
    /// </summary>
    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
        if (Document == null)
            throw(new EElXMLTransformError("No XML document available."));

        TElXMLDOMElement result;
        if (!string.IsNullOrEmpty(FNamespaceURI))
            result = Document.CreateElementNS(FNamespaceURI, "Transforms");
        else
            result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Transforms");
        // Records the new element as this chain's element.
        FXMLElement = result;

        int i = Count - 1;
        int ia = 0;
        if (ia <= i) {
            i++;
            do {
                TElXMLTransform transform = FTransforms[ia] as TElXMLTransform;
                if (Formatter != null)
                    Formatter.AppendElement(result, transform, Document);
                else
                    result.AppendChild(transform.SaveToXML(Document));
                ia++;
            } while(ia != i);
        }

        return result;
    }

    /// <summary>
    /// Public entry points. The node overloads pass an empty byte array so that only the node input
    /// is used.
    /// </summary>
    public byte[] TransformData(byte[] Data)
    {
        return TransformData(Data, null, null, null, null);
    }

    public byte[] TransformData(TElXMLDOMNode Node)
    {
        return TransformData(SBUtils.__Global.EmptyArray, Node, null, null, null);
    }

    public byte[] TransformData(TElXMLDOMNode Node, TElXMLDOMNode ReferenceNode)
    {
        return TransformData(SBUtils.__Global.EmptyArray, Node, null, ReferenceNode, null);
    }

    public byte[] TransformData(TElXMLDOMNodeList Nodes)
    {
        return TransformData(SBUtils.__Global.EmptyArray, null, Nodes, null, null);
    }

    public byte[] TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] ReferenceNodes)
    {
        return TransformData(SBUtils.__Global.EmptyArray, null, Nodes, null, ReferenceNodes);
    }

    public int Count
    {
        get
        {
            return GetCount();
        }
    }

    /// <summary>
    /// Exposed under the indexer name Transforms, with the same bounds rules as GetTransform.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("Transforms")]
    public TElXMLTransform this[int Index]
    {
        get
        {
            return GetTransform(Index);
        }
    }
    
    /// <summary>
    /// Same as the indexer, but callable as a named method.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public TElXMLTransform get_TransformsDefault(int Index)
    {
        return GetTransform(Index);
    }
}


/// <summary>
/// Stands in for a Transform whose Algorithm has no registered class. It keeps the loaded element
/// and URI, but saving it or applying it throws EElXMLTransformError.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
[System.Runtime.InteropServices.ComVisible(true)]
public class TElXMLUnsupportedTransform : TElXMLTransform
{
    /// <summary>
    /// Copies the algorithm URI and assigns the same XML element to the clone.
    /// </summary>
    protected internal override TElXMLTransform Clone()
    {
        TElXMLTransform result = new TElXMLUnsupportedTransform();
        result.FTransformAlgorithmURI = FTransformAlgorithmURI;
        result.XMLElement = FXMLElement;
        return result;
    }

    /// <summary>
    /// The property set is empty, with no tpFinalizeRequired flag, so this transform never closes a
    /// segment in OptimizeTransformChain.
    /// </summary>
    public TElXMLUnsupportedTransform()
	{
		object[] properties = {};
        FTransformProperties = (SBUtils.TElSet)properties;
	}

	/// <summary>
	/// Cannot be written back, so saving a chain that holds it throws.
	/// </summary>
	public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
    {
        throw(new EElXMLTransformError("Unsupported transform."));
    }

    /// <summary>
    /// All three TransformData overloads throw the same error.
    /// </summary>
    public override short TransformData(byte[] Data)
    {
        throw(new EElXMLTransformError("Unsupported transform."));
    }

    public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
    {
        throw(new EElXMLTransformError("Unsupported transform."));
    }

    public override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
    {
        throw(new EElXMLTransformError("Unsupported transform."));
    }

    public override TElXMLTransform.MetaClass GetMetaClass()
    {
        return TElXMLUnsupportedTransform.MetaClass.instance;
    }

    /// <summary>
    /// Singleton factory that accepts every algorithm, reports an empty default URI and creates new
    /// instances.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    new public class MetaClass : TElXMLTransform.MetaClass
    {
        protected internal MetaClass()
        {
        }

        internal static readonly TElXMLUnsupportedTransform.MetaClass instance = new TElXMLUnsupportedTransform.MetaClass();

        public static TElXMLUnsupportedTransform.MetaClass Instance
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
                return typeof(TElXMLUnsupportedTransform);
            }
        }

        /// <summary>
        /// Returns true for any algorithm string.
        /// </summary>
        public override bool IsTransformAlgorithmSupported(string Algorithm)
        {
            return true;
        }

        public override string GetDefaultTransformAlgorithmURI()
        {
            return "";
        }

        public override object @new()
        {
            return new TElXMLUnsupportedTransform();
        }
    }

    /// <summary>
    /// The static forms delegate to the singleton MetaClass.
    /// </summary>
    public static bool IsTransformAlgorithmSupported(string Algorithm)
    {
        return TElXMLUnsupportedTransform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
    }

    public static string GetDefaultTransformAlgorithmURI()
    {
        return TElXMLUnsupportedTransform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
    }
}

}
