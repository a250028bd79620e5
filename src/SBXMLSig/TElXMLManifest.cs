namespace SBXMLSig
{
    using System;
	using System.Runtime.InteropServices;

	using SBUtils;
	using SBXMLDefs;
	using SBXMLUtils;
	using SBXMLCore;
	using SBXMLSec;

    /// <summary>
    /// Manifest: a list of references that can carry its own Id.
    /// </summary>
    [ ComVisible( true ), StructLayout( LayoutKind.Auto, CharSet=CharSet.Auto ) ] 
	public class TElXMLManifest : TElXMLReferenceList
	{
		protected internal TElXMLDOMElement FXMLElement;
		protected internal string FID;
		public override void Clear()
		{
			base.Clear();
			FID = "";
			FXMLElement = null;
		}
		/// <summary>
		/// Empty only when the Id is unset and no references are held.
		/// </summary>
		public bool IsEmpty()
		{
			return String.IsNullOrEmpty(FID) && !(Count > 0);
		}
		/// <summary>
		/// Direct Reference children in the xmldsig namespace or with the ds prefix are read in
		/// order; other children are ignored.
		/// </summary>
		public void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMNode node;
			TElXMLReference reference;

			Clear();
			if (Element == null)
				throw new EElXMLSecurityError("No XML element available.");
			if ((Element.LocalName != "Manifest") || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") && (Element.Prefix != "ds")))
				throw new EElXMLSecurityError("Invalid XML element.");
			FXMLElement = Element;

			node = Element.FirstChild;
			while (node != null)
			{
				if ((node.NodeType == 1) && (node.LocalName == "Reference") && ((node.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") || (node.Prefix == "ds")))
				{
					reference = new TElXMLReference();
					Add(reference);
					reference.LoadFromXML(node as TElXMLDOMElement);
				}
				node = node.NextSibling;
			}
		}

		/// <summary>
		/// FXMLElement is repointed to the new element on each save.
		/// </summary>
		public TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, [DefaultParameterValue(null)]TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement root = null;
			int i = 0;

			if (Document == null)
				throw new EElXMLSecurityError("No XML document available.");
			root = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Manifest");
			FXMLElement = root;

			if (!String.IsNullOrEmpty(FID))
				root["Id"] = FID;

			for (i = 0; i <= Count - 1; i++)
			{
				if (Formatter != null)
					Formatter.AppendElement(root, this[i], Document);
				else
					root.AppendChild(this[i].SaveToXML(Document));
			}

			return root;
		}

		public TElXMLManifest()
		{
		}

		public TElXMLDOMElement XMLElement
		{
	        get
            {
				return FXMLElement;
			}

	        set
            {
				FXMLElement = value;
			}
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
    }
}
