/*
 * Filters XML nodes using a list of XPath filter items, each holding an expression, its own
 * namespace map and a set operation. LoadFromXML builds the items from XPath child elements, and
 * SaveToXML writes them back out. Each TransformData overload evaluates every item's expression,
 * expands each selected node into its subtree, and combines those subtrees with the input nodes in
 * item order. The kept nodes and their reference nodes go to ConvertNodesToList, which fills
 * FTransformedNodes and FReferenceNodes. Binary input is first parsed into FLoadedDocument and
 * then handled as its root element.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

using SBXMLDefs;
using SBXMLCore;
using SBXMLUtils;
using SBXMLSec;
using SBCustomCertStorage;
using SBCryptoProv;
using SBASN1Tree;
using SBHashFunction;
using SBUtils;


namespace SBXMLTransform
{
using SBXMLPath;
using System.Runtime.InteropServices;



[ComVisible(true)]

public class TElXMLXPathFilterItem
{
	
	/// <summary>
	/// Prefix-to-URI pairs used to resolve this item's expression; the constructor creates it and
	/// no shown code replaces it, so callers fill it through NamespaceMap.
	/// </summary>
	protected internal TElXMLNamespaceMap FNamespaceMap;
	
	protected internal string FXPath;
	
	/// <summary>
	/// Holds xfIntersect, xfSubtract or xfUnion; SaveToXML writes any value other than the first
	/// two as "union".
	/// </summary>
	protected internal short FFilter;


	/// <summary>
	/// Builds a new item with its own namespace map and copies every prefix/URI pair into it, so
	/// changing the copy's map leaves this item's map alone.
	/// </summary>
	protected internal TElXMLXPathFilterItem Clone()
	{
		TElXMLXPathFilterItem Self = this;
		TElXMLXPathFilterItem Result = new TElXMLXPathFilterItem();
		Result.FXPath = FXPath;
		Result.FFilter = FFilter;
		int tmp0 = Self.NamespaceMap.Count - 1;
		for (int i = 0; i <= tmp0; i++) {
			Result.NamespaceMap.AddNamespace(Self.NamespaceMap[i], Self.NamespaceMap.get_URI(i));
		}
		return Result;
	}
	
	
	public TElXMLXPathFilterItem()
		: base ()
	{
		FNamespaceMap = new TElXMLNamespaceMap();
	}
	
	
	public short Filter
	{
		get { return FFilter; }
		set { FFilter = value; }
	}

	
	public TElXMLNamespaceMap NamespaceMap
	{
		get { return FNamespaceMap; }
	}

	
	public string XPath
	{
		get { return FXPath; }
		set { FXPath = value; }
	}

}

[ComVisible(true)]

public class TElXMLXPathFilter2Transform : TElXMLTransform
{
	public class MetaClass : TElXMLTransform.MetaClass 
	{
		protected internal MetaClass()
		{
		}
		internal readonly static MetaClass instance = new MetaClass();
		public static MetaClass Instance 
		{
			get
			{
				return instance;
			}			
		}

		
		public override Type ActualType
		{
			get { return typeof(TElXMLXPathFilter2Transform); }
		}
		public override bool IsTransformAlgorithmSupported(string Algorithm)
		{
			return SBXMLDefs.__Global.xmlXPathFilter2.IsEqual(Algorithm);
		}
		
		public override string GetDefaultTransformAlgorithmURI()
		{
			return SBXMLDefs.__Global.xmlXPathFilter2.DefaultVersion;
		}
		
		public override object @new() 
		{
            return new TElXMLXPathFilter2Transform();
		}
	}


	
	protected internal ArrayList FItems;
	
	/// <summary>
	/// Passed as the custom-function handler for XPath evaluation. For "here" it replaces List with
	/// a list holding only FXMLElement; any other function name leaves List untouched.
	/// </summary>
	protected internal void HandleCustomFunction(object Sender, string FunctionName, 
		           ref ArrayList List)
	{
		if (FunctionName == "here")
		{
			List = new ArrayList();
			List.Add(FXMLElement);
		}
	}

	
	protected internal int GetCount()
	{
		return FItems.Count;
	}

	
	/// <summary>
	/// Valid indices run from 0 to Count-1; with 3 items, Index 3 throws EElXMLTransformError.
	/// </summary>
	protected internal TElXMLXPathFilterItem GetFilter(int Index)
	{
		TElXMLXPathFilterItem result;
		TElXMLXPathFilter2Transform Self = this;
		if (Index >= 0 && Index < Self.Count)
		{
			result = (TElXMLXPathFilterItem)FItems[Index];
		}
		else
		{
			throw new SBXMLDefs.EElXMLTransformError(string.Format("Index out of bounds ({0}).", new object[] {Index}));
		}
		return result;
	}


	
	/// <summary>
	/// Items are cloned one by one, so the copy's filter list is independent, but XMLElement refers
	/// to the same element object.
	/// </summary>
	protected internal override TElXMLTransform Clone()
	{
		TElXMLTransform result;
		result = new TElXMLXPathFilter2Transform();
		result.XMLElement = FXMLElement;
		result.FTransformAlgorithmURI = FTransformAlgorithmURI;
		int tmp0 = FItems.Count - 1;
		for (int i = 0; i <= tmp0; i++) {
			((TElXMLXPathFilter2Transform)(result)).FItems.Add(((TElXMLXPathFilterItem)(FItems[i])).Clone());
		}
		return result;
	}
	
	
	public TElXMLXPathFilter2Transform()
		: base ()
	{
		FTransformProperties = (new SBUtils.TElSet((object)(new short[]{	
														__Global.tpSupportsBinaryData})));
		FItems = new ArrayList();
	}
	
	
	/// <summary>
	/// A null item is ignored and returns -1; otherwise the item's position in the list is
	/// returned. Duplicate items are allowed.
	/// </summary>
	public int Add(TElXMLXPathFilterItem AFilter)
	{
		int result;
		if (AFilter != null)
		{
			result = FItems.Add(AFilter);
		}
		else
		{
			result = -1;
		}
		return result;
	}

	
	public void Delete(int Index)
	{
		TElXMLXPathFilter2Transform Self = this;
		if (Index >= 0 && Index < Self.Count)
		{
			FItems.RemoveAt(Index);
		}
		else
		{
			throw new SBXMLDefs.EElXMLTransformError(string.Format("Index out of bounds ({0}).", new object[] {Index}));
		}
	}
	
	
	/// <summary>
	/// Resets the base state and drops every filter item.
	/// </summary>
	public override void Clear()
	{
		
		base.Clear();
		FItems.Clear();
	}
	
	
	/// <summary>
	/// Adds one item for each matching XPath child, in document order, to FItems.
	/// </summary>
	public override void LoadFromXML(TElXMLDOMElement Element)
	{
		TElXMLXPathFilterItem Item;
		TElXMLDOMNode ChildElement;
		TElXMLDOMElement NextNode;
		base.LoadFromXML(Element);
		ChildElement = Element.FirstChild;
		while (ChildElement != null) {
			// Accepts XPath elements in either of the two filter2 namespaces or in the xmldsig
			// namespace; any other child, including text, is skipped.
			if ((ChildElement.NodeType == 1) && (ChildElement.LocalName == "XPath") && ((ChildElement.NamespaceURI == "http://www.w3.org/2002/06/xmldsig-filter2") || (ChildElement.NamespaceURI == "http://www.w3.org/2002/04/xmldsig-filter2") || (ChildElement.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#"))) {
				NextNode = ChildElement as TElXMLDOMElement;
				Item = new TElXMLXPathFilterItem();
				Item.XPath = SBXMLUtils.__Global.GetStrictTextFromXMLElement(NextNode);
				string tmpStr0 = NextNode["Filter"];
				// The attribute is trimmed and lower-cased, so " Subtract " selects subtract;
				// anything unrecognised, including an empty value, selects union.
				tmpStr0 = tmpStr0.Trim().ToLower();
				if (tmpStr0 == "intersect") {
					Item.Filter = __Global.xfIntersect;
				} else if (tmpStr0 == "subtract") {
					Item.Filter = __Global.xfSubtract;
				} else {
					Item.Filter = __Global.xfUnion;
				}
				
				// Only attributes with the xmlns prefix declare prefixes. When the local name is
				// empty, the element's own prefix and namespace URI are used instead, and entries
				// still without a prefix are dropped.
				int tmp0 = NextNode.Attributes.Count - 1;
				for (int i = 0; i <= tmp0; i++) {
					if (NextNode.Attributes[i].Prefix == "xmlns") {
						string ns = NextNode.Attributes[i].LocalName;
						string ns_uri = NextNode.Attributes[i].NodeValue;
						if (string.IsNullOrEmpty(ns)) {
							ns = NextNode.Prefix;
							ns_uri = NextNode.NamespaceURI;
						}
						if (!string.IsNullOrEmpty(ns)) {
							Item.NamespaceMap.AddNamespace(ns, ns_uri);
						}
					}
				}
				FItems.Add(Item);
			}
			ChildElement = ChildElement.NextSibling;
		}
	}
	
	
	/// <summary>
	/// Writes each item as its own XPath element in the 2002/06 filter2 namespace, whatever
	/// namespace it was loaded from.
	/// </summary>
	public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, 
		TElXMLCustomFormatter Formatter)
	{
		TElXMLDOMElement result;
		TElXMLDOMElement TransformElement;
		TElXMLXPathFilterItem Item;
		TElXMLDOMElement XPathNode;
		string Filter;
		TransformElement = base.SaveToXML(Document, Formatter);
		int tmp0 = FItems.Count - 1;
		for (int i = 0; i <= tmp0; i++) {
			Item = (TElXMLXPathFilterItem)(FItems[i]);
			XPathNode = Document.CreateElementNS("http://www.w3.org/2002/06/xmldsig-filter2", "XPath");
			if (Item.Filter == __Global.xfIntersect) {
				Filter = "intersect";
			} else if (Item.Filter == __Global.xfSubtract) {
				Filter = "subtract";
			} else {
				Filter = "union";
			}
			XPathNode["Filter"] = Filter;
			int tmp1 = Item.NamespaceMap.Count - 1;
			for (int j = 0; j <= tmp1; j++) {
				string prefix = Item.NamespaceMap[j];
				// Null, empty and "xml" prefixes are not written as declarations.
				if ((prefix != null) && !(prefix.Length == 0) && prefix != "xml") {
					XPathNode.SetAttributeNS("", ("xmlns:" + prefix), Item.NamespaceMap.get_URI(j));
				}
			}
			if (Formatter != null)
			{
				Formatter.AppendElementWithText(TransformElement, XPathNode, Item.XPath, 0);
			}
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(Item.XPath, XPathNode);
				TransformElement.AppendChild(XPathNode);
			}
		}
		result = TransformElement;
		return result;
	}
	
	
	/// <summary>
	/// Any failure while parsing or transforming is rethrown as EElXMLTransformError carrying the
	/// inner message. The root element is transformed with no reference node.
	/// </summary>
	public override short TransformData(byte[] Data)
	{
		short result;
		ClearData();
		try 
		{
			this.FLoadedDocument = __Global.LoadDocumentFromData(Data);
			result = TransformData((TElXMLDOMNode)this.FLoadedDocument.DocumentElement, (TElXMLDOMNode)null);
		}
		catch (Exception E)
		{
			throw new SBXMLDefs.EElXMLTransformError(string.Format("Cann't apply {0} transform to binary data. ({1})", new object[] {"XPath", E.Message}));
		}
		return result;
	}
	
	
	/// <summary>
	/// Returns 4 both on null input and after a completed transform.
	/// </summary>
	public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
	{
		short result;
		TElXMLXPathFilterItem Item;
		string Expr;
		TElXMLNodeSet Nodes;
		int i;
		int tmp0;
		int i_2;
		TElXMLDOMNode[] DerefNodes;
		int tmp1;
		int i_3;
		ClearData();
		result = 4;
		if (Node == null)
		{
			return result;
		}
		// Filter 2.0: each item's XPath, evaluated from the document, selects whole subtrees;
		// in turn they are intersected with, subtracted from or joined to the input, which is
		// every node of the given subtree.
		SBXMLPath.TSBXPathCustomFunctionEvent Handler = new SBXMLPath.TSBXPathCustomFunctionEvent(HandleCustomFunction);
		// The input set: Node itself, its descendants, and their attributes and namespace nodes,
		// selected with an empty namespace map.
		TElXMLNodeSet All = (TElXMLNodeSet)__Global.SelectNodes(Node, "(.//. | .//@* | .//namespace::*)", new TElXMLNamespaceMap(), Handler);
		TElXMLNodeSet[] Subtrees = new TElXMLNodeSet[FItems.Count];
		tmp0 = FItems.Count - 1;
		for (int n = 0; n <= tmp0; n++) {
			Item = (TElXMLXPathFilterItem)(FItems[n]);
			// An item with an empty expression keeps an empty subtree set, so intersecting with it
			// removes everything, subtracting keeps everything and union adds nothing.
			Subtrees[n] = new TElXMLNodeSet(false);
			if (string.IsNullOrEmpty(Item.XPath))
				continue;
			Nodes = (TElXMLNodeSet)__Global.SelectNodes(Node, Item.XPath, Item.NamespaceMap, Handler);
			for (i = 0; i < Nodes.Count; i++)
				AddSubtree(Nodes[i], Subtrees[n]);
		}
		Nodes = new TElXMLNodeSet(false);
		for (i = 0; i < All.Count; i++) {
			// Document, doctype and element nodes named " " are never emitted.
			if ((All[i] is TElXMLDOMDocument) || (All[i] is TElXMLDOMDocumentType) || ((All[i] is TElXMLDOMElement) && (All[i].NodeName == " ")))
				continue;
			// Keep starts true and folds each item in order. With intersect A and then subtract B,
			// a node in both gives true&&true=true, then true&&!true=false. Because Keep starts
			// true, a leading union can never remove a node.
			bool Keep = true;
			for (int n = 0; n <= tmp0; n++) {
				bool Found = Subtrees[n].HasNode(All[i]);
				short Op = ((TElXMLXPathFilterItem)(FItems[n])).Filter;
				Keep = Op == __Global.xfIntersect ? Keep && Found : (Op == __Global.xfSubtract ? Keep && !Found : Keep || Found);
			}
			if (Keep)
				Nodes.Add(All[i]);
		}
		// Each kept node is paired with a reference node: the input root gets Reference when one
		// is given, and every other node gets its parent.
		DerefNodes = new TElXMLDOMNode[Nodes.Count];
		tmp1 = Nodes.Count - 1;
		i = 0;
		if (i <= tmp1) {
			i_3 = tmp1 + 1;
			do {
				if ((object)(Nodes[i]) == (object)(Node) && Reference != null)
					DerefNodes[i] = Reference;
				else 
					DerefNodes[i] = Nodes[i].ParentNode;
				i++;
			} while (i != i_3);
		}
		__Global.ConvertNodesToList(Nodes, DerefNodes, ref FTransformedNodes
			, ref FReferenceNodes);
		return result;
	}
	
	
	/// <summary>
	/// Builds the input as the union of the given nodes' subtrees. Expressions are evaluated from
	/// each given node through its SelectNodes, without the "here" handler.
	/// </summary>
	public override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
	{
		short result;
		TElXMLXPathFilterItem Item;
		string Expr;
		int i;
		int tmp0;
		int j;
		TElXMLNodeSet NewNodeList;
		int i_2;
		bool f;
		TElXMLDOMNode Node;
		int i_3;
		int tmp00;
		TElXMLDOMNode[] DerefNodes;
		int tmp1;
		int i_4;
		ClearData();
		result = 4;
		if (Nodes == null)
		{
			return result;
		}
		// As for a single node: the input is every node below the given ones, and each item's
		// XPath, evaluated from each given node, selects the subtrees it combines with.
		TElXMLNodeSet All = new TElXMLNodeSet(false);
		for (j = 0; j < Nodes.Length; j++)
			AddSubtree(Nodes[j], All);
		TElXMLNodeSet[] Subtrees = new TElXMLNodeSet[FItems.Count];
		tmp0 = FItems.Count - 1;
		for (int n = 0; n <= tmp0; n++) {
			Item = (TElXMLXPathFilterItem)(FItems[n]);
			Subtrees[n] = new TElXMLNodeSet(false);
			if (string.IsNullOrEmpty(Item.XPath))
				continue;
			for (j = 0; j < Nodes.Length; j++) {
				NewNodeList = (TElXMLNodeSet)Nodes[j].SelectNodes(Item.XPath, Item.NamespaceMap);
				// Nodes already in this item's set are not expanded again, which avoids walking
				// shared subtrees twice.
				for (i = 0; NewNodeList != null && i < NewNodeList.Count; i++)
					if (!Subtrees[n].HasNode(NewNodeList[i]))
						AddSubtree(NewNodeList[i], Subtrees[n]);
			}
		}
		NewNodeList = new TElXMLNodeSet(false);
		// Unlike the single-node overload, this one does not drop document, doctype or " " element
		// nodes.
		for (i = 0; i < All.Count; i++) {
			bool Keep = true;
			for (int n = 0; n <= tmp0; n++) {
				f = Subtrees[n].HasNode(All[i]);
				short Op = ((TElXMLXPathFilterItem)(FItems[n])).Filter;
				Keep = Op == __Global.xfIntersect ? Keep && f : (Op == __Global.xfSubtract ? Keep && !f : Keep || f);
			}
			if (Keep)
				NewNodeList.Add(All[i]);
		}
		DerefNodes = new TElXMLDOMNode[NewNodeList.Count];
		int tmp03 = NewNodeList.Count - 1;
		i = 0;
		if (i <= tmp03) {
			tmp1 = tmp03 + 1;
			do {
				f = false;
				Node = NewNodeList[i];
				i_3 = -1;
				i_4 = Nodes.Length - 1;
				// the input position of the node, when it is one of the given nodes
				tmp00 = 0;
				if (tmp00 <= i_4) {
					int tmp02 = i_4 + 1;
					do {
						if ((object)(Node) == (object)(Nodes[tmp00]))
						{
							i_3 = tmp00;
							f = true;
							break;
						}
						tmp00++;
					} while (tmp00 != tmp02);
				}
				// Reference is indexed by input position, so it must have at least as many entries
				// as Nodes.
				if (f && Reference != null)
					DerefNodes[i] = Reference[i_3];
				else 
					DerefNodes[i] = Node.ParentNode;
				i++;
			} while (i != tmp1);
		}
		__Global.ConvertNodesToList(NewNodeList, DerefNodes, ref FTransformedNodes
			, ref FReferenceNodes);
		return result;
	}
	
	
	/// <summary>
	/// Adds Node and then each descendant reached through FirstChild and NextSibling, depth-first;
	/// the recursion is as deep as the tree.
	/// </summary>
	private static void AddSubtree(TElXMLDOMNode Node, TElXMLNodeSet Set)
	{
		Set.Add(Node);
		for (TElXMLDOMNode Child = Node.FirstChild; Child != null; Child = Child.NextSibling)
			AddSubtree(Child, Set);
	}

	public override TElXMLTransform.MetaClass GetMetaClass() 
	{
		return TElXMLXPathFilter2Transform.MetaClass.instance;
	}
	
	
	public static bool IsTransformAlgorithmSupported(string Algorithm)
	{
		return TElXMLXPathFilter2Transform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
	}
	
	
	public static string GetDefaultTransformAlgorithmURI()
	{
		return TElXMLXPathFilter2Transform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
	}
	
	
	public int Count
	{
		get { return GetCount(); }
	}

	
	/// <summary>
	/// Exposed under the name Filter so languages without C# indexers can reach it.
	/// </summary>
	[System.Runtime.CompilerServices.IndexerName("Filter")]
	public TElXMLXPathFilterItem this[int Index]
	{
		get { return GetFilter(Index); }
	}

}

}
