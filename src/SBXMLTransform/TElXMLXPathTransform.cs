/*
 * Filters the nodes of a subtree with one XPath expression used as a predicate on each node.
 * LoadFromXML reads the expression and its xmlns declarations into FNamespaceMap, and also gathers
 * declarations from the Transform element and its ancestors into FFullNamespaceMap, which is the
 * map used during evaluation. Before evaluating, TransformData merges into the full map any
 * prefixes added to NamespaceMap after loading, then removes document-level nodes and pairs each
 * result with a reference node for ConvertNodesToList. SaveToXML writes only the expression and
 * the NamespaceMap entries.
 */
using System;
using System.Runtime.InteropServices;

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
using System.Runtime.InteropServices;



[ComVisible(true)]

public class TElXMLXPathTransform : TElXMLTransform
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
			get { return typeof(TElXMLXPathTransform); }
		}
		public override bool IsTransformAlgorithmSupported(string Algorithm)
		{
			return SBXMLDefs.__Global.xmlXPath.IsEqual(Algorithm);
		}
		
		public override string GetDefaultTransformAlgorithmURI()
		{
			return SBXMLDefs.__Global.xmlXPath.DefaultVersion;
		}
		
		public override object @new() 
		{
            return new TElXMLXPathTransform();
		}
	}


	
	/// <summary>
	/// Prefixes declared on the XPath element or added through NamespaceMap; SaveToXML writes only
	/// these.
	/// </summary>
	protected internal TElXMLNamespaceMap FNamespaceMap;
	
	/// <summary>
	/// FNamespaceMap plus the in-scope declarations from the Transform element and its ancestors.
	/// It is used for evaluation and is never saved.
	/// </summary>
	protected internal TElXMLNamespaceMap FFullNamespaceMap;
	
	protected internal string FXPath;
	

	
	/// <summary>
	/// Copies the algorithm URI, the expression and both maps entry by entry. Unlike the filter2
	/// clone, XMLElement is not copied.
	/// </summary>
	protected internal override TElXMLTransform Clone()
	{
		TElXMLTransform result;
		TElXMLXPathTransform Self = this;
		result = new TElXMLXPathTransform();
		result.FTransformAlgorithmURI = FTransformAlgorithmURI;
		((TElXMLXPathTransform)result).XPath = Self.XPath;
		int tmp0 = Self.NamespaceMap.Count - 1;
		int i = 0;
		if (i <= tmp0) {
			int tmp1 = tmp0 + 1;
			do {
				((TElXMLXPathTransform)result).NamespaceMap.AddNamespace(Self.NamespaceMap[i], Self.NamespaceMap.get_URI(i));
				i++;
			} while (i != tmp1);
		}
		int tmp2 = FFullNamespaceMap.Count - 1;
		i = 0;
		if (i <= tmp2) {
			int tmp3 = tmp2 + 1;
			do {
				((TElXMLXPathTransform)result).FFullNamespaceMap.AddNamespace(FFullNamespaceMap[i], FFullNamespaceMap.get_URI(i));
				i++;
			} while (i != tmp3);
		}
		return result;
	}
	
	
	public TElXMLXPathTransform()
		: base ()
	{
		FTransformProperties = (new SBUtils.TElSet((object)(new short[]{	
														__Global.tpSupportsBinaryData})));
		FNamespaceMap = new TElXMLNamespaceMap();
		FFullNamespaceMap = new TElXMLNamespaceMap();
	}
	
	
	/// <summary>
	/// Empties the expression and replaces both maps with new empty ones.
	/// </summary>
	public override void Clear()
	{
		
		base.Clear();
		FXPath = "";
		
		object TMP0 = FFullNamespaceMap;
		SBUtils.__Global.FreeAndNil(ref TMP0);
		FFullNamespaceMap = (TElXMLNamespaceMap)TMP0;
		object TMP1 = FNamespaceMap;
		SBUtils.__Global.FreeAndNil(ref TMP1);
		FNamespaceMap = (TElXMLNamespaceMap)TMP1;
		
		FNamespaceMap = new TElXMLNamespaceMap();
		FFullNamespaceMap = new TElXMLNamespaceMap();
	}
	
	
	public override void LoadFromXML(TElXMLDOMElement Element)
	{
		TElXMLXPathTransform Self = this;
		base.LoadFromXML(Element);
		// If there is no XPath child, the expression and both maps stay as they were.
		TElXMLDOMElement XPathNode = SBXMLSec.__Global.FindChildElementSig(Element, "XPath");
		if (XPathNode != null)
		{
			Self.XPath = SBXMLUtils.__Global.GetStrictTextFromXMLElement(XPathNode);
			
			int tmp0 = XPathNode.Attributes.Count - 1;
			int i = 0;
			if (i <= tmp0) {
				int tmp1 = tmp0 + 1;
				do {
					if (XPathNode.Attributes[i].Prefix == "xmlns") {
						string ns = XPathNode.Attributes[i].LocalName;
						string ns_uri = XPathNode.Attributes[i].NodeValue;
						if (string.IsNullOrEmpty(ns)) {
							ns = XPathNode.Prefix;
							ns_uri = XPathNode.NamespaceURI;
						}
						if (!string.IsNullOrEmpty(ns)) {
							FNamespaceMap.AddNamespace(ns, ns_uri);
							FFullNamespaceMap.AddNamespace(ns, ns_uri);
						}
					}
					i++;
				} while (i != tmp1);
			}
			
			// Walks upward from Element. A prefix is added only when the full map has no entry for
			// it yet, so the XPath element's own declarations, added first, and then the nearest
			// ancestor's declarations win. For example, if Element and its parent both declare
			// "a", Element's URI is kept.
			TElXMLDOMNode p = Element;
			while (p != null) {
				if (p.NodeType == 1) {
					XPathNode = p as TElXMLDOMElement;
					int tmp2 = XPathNode.Attributes.Count - 1;
					i = 0;
					if (i <= tmp2) {
						int tmp3 = tmp2 + 1;
						do {
							if (XPathNode.Attributes[i].Prefix == "xmlns") {
								string ns = XPathNode.Attributes[i].LocalName;
								string ns_uri = XPathNode.Attributes[i].NodeValue;
								if (!string.IsNullOrEmpty(ns) && string.IsNullOrEmpty(FFullNamespaceMap.FindNamespace(ns))) {
									FFullNamespaceMap.AddNamespace(ns, ns_uri);
								}
							}
							i++;
						} while (i != tmp3);
					}
				}
				p = p.ParentNode;
			}
			
		}
	}
	
	
	public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, 
		TElXMLCustomFormatter Formatter)
	{
		TElXMLDOMElement result;
		TElXMLXPathTransform Self = this;
		TElXMLDOMElement TransformElement;
		TElXMLDOMElement XPathNode;
		TransformElement = base.SaveToXML(Document, Formatter);
		// Always written in the xmldsig namespace.
		XPathNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "XPath");
		int tmp0 = Self.NamespaceMap.Count - 1;
		int i = 0;
		if (i <= tmp0) {
			int tmp1 = tmp0 + 1;
			do {
				string prefix = Self.NamespaceMap[i];
				if ((prefix != null) && !(prefix.Length == 0) && prefix != "xml") {
					XPathNode.SetAttributeNS("", ("xmlns:" + prefix), Self.NamespaceMap.get_URI(i));
				}
				i++;
			} while (i != tmp1);
		}
		if (Formatter != null)
		{
			Formatter.AppendElementWithText(TransformElement, XPathNode, Self.XPath, 0);
		}
		else
		{
			SBXMLUtils.__Global.AddTextToXMLElement(Self.XPath, XPathNode);
			TransformElement.AppendChild(XPathNode);
		}
		result = TransformElement;
		return result;
	}
	
	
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
	
	
	public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
	{
		short result;
		TElXMLXPathTransform Self = this;
		TElXMLNodeSet Nodes;
		int i;
		int tmp0;
		TElXMLDOMNode[] DerefNodes;
		int tmp1;
		int i_2;
		ClearData();
		result = 4;
		if (Node == null)
		{
			return result;
		}
		// Copies NamespaceMap prefixes that the full map lacks. A prefix already in the full map
		// keeps its earlier URI, even if NamespaceMap now maps it differently.
		tmp0 = FNamespaceMap.Count - 1;
		i = 0;
		if (i <= tmp0) {
			tmp1 = tmp0 + 1;
			do {
				if (!string.IsNullOrEmpty(FNamespaceMap[i]) && string.IsNullOrEmpty(FFullNamespaceMap.FindNamespace(FNamespaceMap[i])))
				{
					FFullNamespaceMap.AddNamespace(FNamespaceMap[i], FNamespaceMap.get_URI(i));
				}
				i++;
			} while (i != tmp1);
		}
		if (!string.IsNullOrEmpty(Self.XPath))
		{
			// The user expression becomes a predicate over all nodes, attributes and namespace
			// nodes of the given subtree, so it acts as a per-node filter; an empty expression
			// keeps everything.
			Nodes = (TElXMLNodeSet)Node.SelectNodes(string.Concat("(.//. | .//@* | .//namespace::*)[", Self.XPath, "]"), FFullNamespaceMap);
		}
		else
		{
			Nodes = (TElXMLNodeSet)Node.SelectNodes("(.//. | .//@* | .//namespace::*)", FFullNamespaceMap);
		}
		// Walks backwards so that Delete(i) does not shift entries that have not been visited yet.
		i_2 = 0;
		i = Nodes.Count-1;
		if (i >= i_2) {
			i_2--;
			do {
				if ((Nodes[i] is TElXMLDOMDocument) || (Nodes[i] is TElXMLDOMDocumentType) || ((Nodes[i] is TElXMLDOMElement) && (Nodes[i].NodeName == " ")))
				{
					Nodes.Delete(i);
				}
				i--;
			} while (i != i_2);
		}
		// Each result is paired with Reference when it is the input node itself and a reference is
		// given; every other result is paired with its parent.
		DerefNodes = new TElXMLDOMNode[Nodes.Count];
		tmp0 = Nodes.Count - 1;
		i = 0;
		if (i <= tmp0) {
			tmp1 = tmp0 + 1;
			do {
				if ((object)(Nodes[i]) == (object)(Node) && Reference != null)
					DerefNodes[i] = Reference;
				else 
					DerefNodes[i] = Nodes[i].ParentNode;
				i++;
			} while (i != tmp1);
		}
		__Global.ConvertNodesToList(Nodes, DerefNodes, ref FTransformedNodes, ref 
			                      FReferenceNodes);
		object TMP0 = Nodes;
		SBUtils.__Global.FreeAndNil(ref TMP0);
		Nodes = (TElXMLNodeSet)TMP0;
		return result;
	}
	
	
	/// <summary>
	/// Evaluates the expression from each given node separately and appends that node's results,
	/// after the same cleanup, through ConvertNodesToList in input order.
	/// </summary>
	public override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
	{
		short result;
		TElXMLXPathTransform Self = this;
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
		tmp0 = FNamespaceMap.Count - 1;
		i = 0;
		if (i <= tmp0) {
			tmp1 = tmp0 + 1;
			do {
				if (!string.IsNullOrEmpty(FNamespaceMap[i]) && string.IsNullOrEmpty(FFullNamespaceMap.FindNamespace(FNamespaceMap[i])))
				{
					FFullNamespaceMap.AddNamespace(FNamespaceMap[i], FNamespaceMap.get_URI(i));
				}
				i++;
			} while (i != tmp1);
		}
		if (!string.IsNullOrEmpty(Self.XPath))
		{
			// Built once and reused for every given node; an empty expression keeps every node.
			Expr = string.Concat("(.//. | .//@* | .//namespace::*)[", Self.XPath, "]");
		}
		else
		{
			Expr = "(.//. | .//@* | .//namespace::*)";
		}
		tmp00 = Nodes.Length - 1;
		j = 0;
		if (j <= tmp00) {
			int tmp01 = tmp00 + 1;
			do {
				// A null result from SelectNodes is skipped for that input node.
				NewNodeList = (TElXMLNodeSet)Nodes[j].SelectNodes(Expr, FFullNamespaceMap);
				if (NewNodeList != null)
				{
					i_2 = 0;
					i = NewNodeList.Count-1;
					if (i >= i_2) {
						i_2--;
						do {
							if ((NewNodeList[i] is TElXMLDOMDocument) || (NewNodeList[i] is TElXMLDOMDocumentType) || ((NewNodeList[i] is TElXMLDOMElement) && (NewNodeList[i].NodeName == " ")))
							{
								NewNodeList.Delete(i);
							}
							i--;
						} while (i != i_2);
					}
					DerefNodes = new TElXMLDOMNode[NewNodeList.Count];
					tmp0 = NewNodeList.Count - 1;
					i = 0;
					if (i <= tmp0) {
						tmp1 = tmp0 + 1;
						do {
							f = false;
							Node = NewNodeList[i];
							i_3 = -1;
							i_4 = Nodes.Length - 1;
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
							// Reference is indexed by the node's position among the given nodes,
							// so it must be at least as long as Nodes.
							if (f && Reference != null)
								DerefNodes[i] = Reference[i_3];
							else 
								DerefNodes[i] = Node.ParentNode;
							i++;
						} while (i != tmp1);
					}
					__Global.ConvertNodesToList(NewNodeList, DerefNodes, ref FTransformedNodes
						, ref FReferenceNodes);
					object TMP0 = NewNodeList;
					SBUtils.__Global.FreeAndNil(ref TMP0);
					NewNodeList = (TElXMLNodeSet)TMP0;
				}
				j++;
			} while (j != tmp01);
		}
		return result;
	}
	
	
	public override TElXMLTransform.MetaClass GetMetaClass() 
	{
		return TElXMLXPathTransform.MetaClass.instance;
	}
	
	
	public static bool IsTransformAlgorithmSupported(string Algorithm)
	{
		return TElXMLXPathTransform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
	}
	
	
	public static string GetDefaultTransformAlgorithmURI()
	{
		return TElXMLXPathTransform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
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

}
