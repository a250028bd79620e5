/*
 * Models an XML-DSig SignedInfo element: Id, canonicalization algorithm URI, signature method,
 * reference list, and an extra SigPropRef reference. SignatureMethod and References are created on
 * first read of their properties. After Clear frees them, reading those properties gives fresh
 * empty objects, while IsEmpty and SaveToXML read the fields directly and see null. SaveToXML
 * writes the children in a fixed order and records the DigestValue element of the saved
 * SigPropRef. GetXMLCanonical saves a copy into a temporary document and returns its canonical
 * text.
 */
namespace SBXMLSig
{
    using System;
	using System.Runtime.InteropServices;

	using SBUtils;
	using SBXMLDefs;
	using SBXMLUtils;
	using SBXMLCore;
	using SBXMLSec;

    [ ComVisible( true ), StructLayout( LayoutKind.Auto, CharSet=CharSet.Auto ) ] 
	public class TElXMLSignedInfo : TElXMLCustomElement
	{
		protected internal string 		FID;
		protected internal string 		FCanonicalizationMethod;
		protected internal TElXMLSignatureMethodType 
										FSignatureMethod;
		protected internal TElXMLReferenceList 
										FReferences;
		protected internal TElXMLReference 
										FSigPropRef;
		protected internal TElXMLDOMElement 
										FSigPropRefDigestElement;
		/// <summary>
		/// aMethod is passed unchanged to GetOuterXMLCanonical.
		/// </summary>
		protected internal string GetXMLCanonical(short aMethod)
		{
			string result = "";
			TElXMLDOMDocument doc = null;
			TElXMLDOMElement element = null;
			object obj;

			try
			{
				doc = new TElXMLDOMDocument();
				element = SaveToXML(doc);
				// Declares both the default and the ds namespace on the temporary root before
				// canonicalizing, so unprefixed and ds-prefixed names both resolve to XML-DSig in
				// the output.
				element.SetAttributeNS("", "xmlns", "http://www.w3.org/2000/09/xmldsig#");
				element.SetAttributeNS("", "xmlns:ds", "http://www.w3.org/2000/09/xmldsig#");
				result = element.GetOuterXMLCanonical(aMethod);
			}
			finally
			{
				// Runs even when saving or canonicalizing throws. It frees the element first and
				// then the document. The object variable is needed because FreeAndNil takes a ref
				// object.
				obj = element;
				SBUtils.__Global.FreeAndNil(ref obj);
				element = obj as TElXMLDOMElement;
				obj = doc;
				SBUtils.__Global.FreeAndNil(ref obj);
				doc = obj as TElXMLDOMDocument;
			}

			return result;
		}
		protected internal TElXMLReferenceList GetReferences()
		{
			// Created on first use, so the References property does not return null.
			if (FReferences == null)
				FReferences = new TElXMLReferenceList();
			return FReferences;
		}
		protected internal TElXMLSignatureMethodType GetSignatureMethod()
		{
			if (FSignatureMethod == null)
				FSignatureMethod = new TElXMLSignatureMethodType();
			return FSignatureMethod;
		}
		public override void Clear()
		{
			object obj;

			base.Clear();
			FID = "";
			FCanonicalizationMethod = "";
			// Frees the three owned children and sets their fields to null. SigPropRef then stays
			// null until it is assigned again.
			obj = FSigPropRef;
			SBUtils.__Global.FreeAndNil(ref obj);
			FSigPropRef = obj as TElXMLReference;
			obj = FSignatureMethod;
			SBUtils.__Global.FreeAndNil(ref obj);
			FSignatureMethod = obj as TElXMLSignatureMethodType;
			obj = FReferences;
			SBUtils.__Global.FreeAndNil(ref obj);
			FReferences = obj as TElXMLReferenceList;
		}
		public bool IsEmpty()
		{
			// Reads the fields instead of the properties, so checking emptiness does not create a
			// SignatureMethod or reference list.
			return String.IsNullOrEmpty(FID) &&
				String.IsNullOrEmpty(FCanonicalizationMethod) &&
				((FSignatureMethod == null) || FSignatureMethod.IsEmpty()) &&
				((FReferences == null) || (FReferences.Count <= 0)) &&
				(FSigPropRef == null);
		}
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMNode node;
			TElXMLDOMElement element;
			TElXMLReference reference;

			Clear();
			if (Element == null)
				throw new EElXMLSecurityError("No XML element available.");
			if ((Element.LocalName != "SignedInfo") || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") && (Element.Prefix != "ds")))
				throw new EElXMLSecurityError("Invalid XML element.");
			FXMLElement = Element;
			FID = Element["Id"];
			// Only the Algorithm attribute of CanonicalizationMethod is kept; other content of
			// that element is not stored.
			element = SBXMLSec.__Global.FindChildElementSig(Element, "CanonicalizationMethod");
			if (element != null)
				FCanonicalizationMethod = element["Algorithm"];
			element = SBXMLSec.__Global.FindChildElementSig(Element, "SignatureMethod");
			// Reading the SignatureMethod property creates the object if it is missing.
			if (element != null)
				SignatureMethod.LoadFromXML(element);
			// Reference children are found by scanning every child, not only the first match,
			// using the same namespace-or-prefix test as the root.
			node = Element.FirstChild;
			while (node != null)
			{
				if ((node.NodeType == 1) && (node.LocalName == "Reference") && ((node.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") || (node.Prefix == "ds")))
				{
					reference = new TElXMLReference();
					References.Add(reference);
					reference.LoadFromXML(node as TElXMLDOMElement);
				}
				node = node.NextSibling;
			}
		}
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement root = null;
			TElXMLDOMElement transformsElement = null;
			int i = 0;
			object obj;

			if (Document == null)
				throw new EElXMLSecurityError("No XML document available.");
			root = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "SignedInfo");
			FXMLElement = root;

			if (!String.IsNullOrEmpty(FID))
				root["Id"] = FID;
			// The canonicalization element is written only when an algorithm is set.
			// transformsElement is reused below for the SigPropRef element.
			if (!String.IsNullOrEmpty(FCanonicalizationMethod))
			{
				transformsElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "CanonicalizationMethod");
				transformsElement["Algorithm"] = FCanonicalizationMethod;
				if (Formatter != null)
					Formatter.AppendElement(root, transformsElement);
				else
					root.AppendChild(transformsElement);
			}

			try
			{
				// A signature method that reports itself empty is not written.
				if ((FSignatureMethod != null) && (!FSignatureMethod.IsEmpty()))
				{
					if (Formatter != null)
						Formatter.AppendElement(root, FSignatureMethod, Document);
					else
						root.AppendChild(FSignatureMethod.SaveToXML(Document));
				}

				if (FReferences != null)
					for (i = 0; i <= FReferences.Count - 1; i++)
					{
						if (Formatter != null)
							Formatter.AppendElement(root, FReferences[i], Document);
						else
							root.AppendChild(FReferences[i].SaveToXML(Document));
					}
				
				// SigPropRef is always written after all References. Its DigestValue child is
				// searched in whichever element AppendElement or SaveToXML returned.
				if (FSigPropRef != null)
				{
					if (Formatter != null)
						transformsElement = Formatter.AppendElement(root, FSigPropRef, Document);
					else
					{
						transformsElement = FSigPropRef.SaveToXML(Document);
						root.AppendChild(transformsElement);
					}
					FSigPropRefDigestElement = SBXMLSec.__Global.FindChildElementSig(transformsElement, "DigestValue");
				}
			}
			catch
			{
				// On any failure the partly built root is freed and the exception is rethrown, so
				// no element is returned.
				obj = root;
				SBUtils.__Global.FreeAndNil(ref obj);
				root = obj as TElXMLDOMElement;
				throw;
			}

			return root;
		}

		public TElXMLSignedInfo()
		{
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
		public string CanonicalizationMethod
		{
	        get
            {
				return FCanonicalizationMethod;
			}

	        set
            {
				FCanonicalizationMethod = value;
			}
		}
		public TElXMLSignatureMethodType SignatureMethod
		{
	        get
            {
				return GetSignatureMethod();
			}

	        set
            {
				FSignatureMethod = value;
			}
		}
		public TElXMLReferenceList References
		{
	        get
            {
				return GetReferences();
			}

	        set
            {
				FReferences = value;
			}
		}
		/// <summary>
		/// Read-only here; it is set only through the FSigPropRef field.
		/// </summary>
		public TElXMLReference SigPropRef
		{
	        get
            {
				return FSigPropRef;
			}
		}
    }
}
