/*
 * Models an XML-DSig Object element: the Id, MimeType and Encoding attributes plus an ordered
 * content list in FDataList. Loading turns ds children named SignatureProperties, Manifest or
 * Signature into typed objects, keeps other content as deep clones, and drops whitespace-only
 * text. Saving walks the list in order and writes each entry back, so the order of content is kept
 * between load and save. FDataList is created in the constructor and is only cleared after that,
 * so DataList does not return null.
 */
namespace SBXMLSig
{
    using System;
	using System.Collections;
	using System.Text;
	using System.Runtime.InteropServices;

	using SBUtils;
	using SBXMLDefs;
	using SBXMLCore;
	using SBXMLUtils;
	using SBXMLSec;

    [ ComVisible( true ), StructLayout( LayoutKind.Auto, CharSet=CharSet.Auto ) ] 
	public class TElXMLObject : TElXMLCustomElement
	{
		protected internal string FID;
		protected internal string FMimeType;
		protected internal string FEncoding;
		/// <summary>
		/// Entries are TElXMLSignatureProperties, TElXMLManifest or TElXMLSignature objects, or
		/// cloned TElXMLDOMNode values.
		/// </summary>
		protected internal ArrayList FDataList;
		public TElXMLObject()
		{
			FDataList = new ArrayList();
		}
		public override void Clear()
		{
			base.Clear();
			FDataList.Clear();
			FID = "";
			FMimeType = "";
			FEncoding = "";
		}
		public bool IsEmpty()
		{
			// Empty means all three attributes are null or empty and the content list has no
			// entries.
			return String.IsNullOrEmpty(FID) && String.IsNullOrEmpty(FMimeType) && String.IsNullOrEmpty(FEncoding) &&
				(FDataList.Count == 0);
		}
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMNode node;
			TElXMLSignatureProperties prop;
			TElXMLManifest manifest;
			TElXMLSignature sig;

			Clear();
			if (Element == null)
				throw new EElXMLSecurityError("No XML element available.");
			if ((Element.LocalName != "Object") || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") && (Element.Prefix != "ds")))
				throw new EElXMLSecurityError("Invalid XML element.");
			FXMLElement = Element;
			FID = Element["Id"];
			FMimeType = Element["MimeType"];
			FEncoding = Element["Encoding"];

			node = Element.FirstChild;
			while (node != null)
			{
				// Only element nodes in the XML-DSig namespace, or with the "ds" prefix, are
				// checked for the three known names.
				if ((node.NodeType == 1) && ((node.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") || (node.Prefix == "ds")))
				{
					if (node.LocalName == "SignatureProperties")
					{
						prop = new TElXMLSignatureProperties();
						FDataList.Add(prop);
						prop.LoadFromXML(node as TElXMLDOMElement);
					}
					else if (node.LocalName == "Manifest")
					{
						manifest = new TElXMLManifest();
						FDataList.Add(manifest);
						manifest.LoadFromXML(node as TElXMLDOMElement);
					}
					else if (node.LocalName == "Signature")
					{
						sig = new TElXMLSignature();
						FDataList.Add(sig);
						sig.LoadFromXML(node as TElXMLDOMElement);
					}
					else
					{
						// A ds element with any other local name is kept as a deep clone.
						FDataList.Add(node.CloneNode(true));
					}
				}
				else if ((node.NodeType != 3) || !String.IsNullOrEmpty(SBUtils.__Global.Trim(node.NodeValue)))
				{
					// Any other node is cloned, except a text node (type 3) whose value trims to
					// nothing. For example, "\n  " between children is dropped, while " abc " is
					// kept untrimmed.
					FDataList.Add(node.CloneNode(true));
				}
				node = node.NextSibling;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement root = null;
			TElXMLDOMElement child = null;

			if (Document == null)
				throw new EElXMLSecurityError("No XML document available.");
			root = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Object");
			FXMLElement = root;

			if (!String.IsNullOrEmpty(FID))
				root["Id"] = FID;
			if (!String.IsNullOrEmpty(FMimeType))
				root["MimeType"] = FMimeType;
			if (!String.IsNullOrEmpty(FEncoding))
				root["Encoding"] = FEncoding;

			// Entries of any other type are skipped. A stored DOM node is not appended itself; a
			// new deep clone made with Document is added.
			for (int i = 0; i <= FDataList.Count - 1; i++)
			{
				if (FDataList[i] is TElXMLSignatureProperties)
				{
					if (Formatter != null)
						Formatter.AppendElement(root, (FDataList[i] as TElXMLSignatureProperties), Document);
					else
						root.AppendChild((FDataList[i] as TElXMLSignatureProperties).SaveToXML(Document));
				}
				else if (FDataList[i] is TElXMLManifest)
				{
					if (Formatter != null)
					{
						// Unlike the other typed entries, the Manifest is built by its own
						// SaveToXML between Push(root) and Pop(), and the finished child is then
						// passed to AppendElement.
						Formatter.Push(root);
						child = (FDataList[i] as TElXMLManifest).SaveToXML(Document, Formatter);
						Formatter.Pop();
						Formatter.AppendElement(root, child);
					}
					else
						root.AppendChild((FDataList[i] as TElXMLManifest).SaveToXML(Document, null));
				}
				else if (FDataList[i] is TElXMLSignature)
				{
					if (Formatter != null)
						Formatter.AppendElement(root, (FDataList[i] as TElXMLSignature), Document);
					else
						root.AppendChild((FDataList[i] as TElXMLSignature).SaveToXML(Document));
				}
				else if (FDataList[i] is TElXMLDOMNode)
					root.AppendChild((FDataList[i] as TElXMLDOMNode).CloneNode(true, Document));
			}

			return root;
		}
		public string ID
		{
	        get
            {
				return FID;
			}

	        set
            {
				FID = value;
			}
		}
		public string MimeType
		{
	        get
            {
				return FMimeType;
			}

	        set
            {
				FMimeType = value;
			}
		}
		public string Encoding
		{
	        get
            {
				return FEncoding;
			}

	        set
            {
				FEncoding = value;
			}
		}
		public ArrayList DataList
		{
	        get
            {
				return FDataList;
			}
		}
    }
}
