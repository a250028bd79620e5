/*
 * Creates document types and documents that start out with no existing document.
 * CreateDocumentType builds a type node with no owner. CreateDocument makes that type node part of
 * the new document, appends it, then appends a root element built from the namespace and qualified
 * name.
 */
using SBUtils;
using SBXMLCharsets;
using SBXMLDefs;
using SBXMLPath;
using System;

namespace SBXMLCore
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLDOMImplementation
	{
		public bool  HasFeature(string Feature, string Version)
		{
			// Feature is compared case-insensitively and must not be null. Version must be exactly
			// "1.0", "1.1" or "2.0".
			bool result = 
				((Version == "1.0")
				|| (Version == "1.1")
				|| (Version == "2.0"))
				&& (Feature.ToLower() == "xml");
			return result;
		}
		
		public TElXMLDOMDocumentType CreateDocumentType(string QualifiedName, string PublicID, string SystemID)
		{
			return new TElXMLDOMDocumentType(null, QualifiedName, PublicID, SystemID, "");
		}
		
		public TElXMLDOMDocumentType CreateDocumentType(string QualifiedName, string PublicID, string SystemID, string InternalSubset)
		{
			return new TElXMLDOMDocumentType(null, QualifiedName, PublicID, SystemID, InternalSubset);
		}
		
		public TElXMLDOMDocument CreateDocument(string NamespaceURI, string QualifiedName, TElXMLDOMDocumentType DocType)
		{
			TElXMLDOMDocument Result;
			Result = new TElXMLDOMDocument();
			Result.fImplementation = this;
			// The type node must get this document as owner before AppendChild, which rejects any
			// node whose owner differs from the parent's; its internal subset is then set again
			// under the new owner.
			if (DocType != null) {
				DocType.fOwnerDocument = Result;
				DocType.SetInternalSubset(DocType.fInternalSubset);
				Result.AppendChild(DocType);
			}
			Result.AppendChild(Result.CreateElementNS(NamespaceURI, QualifiedName));
			// The check runs after the root element has already been appended.
			if (string.IsNullOrEmpty(Result.DocumentElement.fNodeName))
				throw new EXMLDOMSyntax("CreateDocument w/ empty root tag name");
			return Result;
		}
		
		public TElXMLDOMImplementation()
		{
		}
	}
}
