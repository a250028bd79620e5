/*
 * Reads and writes a signature RetrievalMethod key info entry, keeping only its Type and URI
 * attribute values as strings. LoadFromXML validates the element and copies the two attributes.
 * SaveToXML creates a fresh element in the signature namespace and writes back only the attributes
 * that are non-empty.
 */
namespace SBXMLSec {
using System;
using System.Runtime.InteropServices;
using SBX509;
using SBXMLCore;
using SBXMLDefs;
using SBXMLUtils;
using SBASN1Tree;
using SBUtils;
using SBCryptoProv;
using SBRDN;
using SBASN1;
using SBHMAC;
using SBPKCS7;
using SBCustomCertStorage;
using Microsoft.Win32;
using SBPublicKeyCrypto;
using SBPKCS12;
using SBOCSPClient;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[ComVisible(true)]
public class TElXMLKeyInfoRetrievalMethod : TElXMLKeyInfoItem
{
    private string FDataType;
    private string FURI;

    protected internal override void LoadFromXML(SBXMLCore.TElXMLDOMNode Element) { 
        if (Element == null) { 
            throw new SBXMLDefs.EElXMLError("No XML element available.");
        } 

        // The element must be a DOM element named RetrievalMethod and must either sit in the
        // signature namespace or carry the ds prefix, so the ds prefix under another namespace is
        // still accepted.
        if ((!(Element is SBXMLCore.TElXMLDOMElement) || (Element.LocalName != "RetrievalMethod")) || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") && (Element.Prefix != "ds"))) { 
            throw new SBXMLDefs.EElXMLError("Invalid XML element.");
        } 

        // Both values are read as plain strings with no check on their content or on whether the
        // attributes exist.
        FDataType = ((SBXMLCore.TElXMLDOMElement)(Element))["Type"];
        FURI = ((SBXMLCore.TElXMLDOMElement)(Element))["URI"];
    } 

    protected internal override SBXMLCore.TElXMLDOMNode SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter = default(SBXMLCore.TElXMLCustomFormatter)) { 
         SBXMLCore.TElXMLDOMNode Result;

        Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "RetrievalMethod");
        // Null and empty strings are treated alike, so a DataType of "" writes no Type attribute;
        // likewise for URI.
        if ((FDataType != null ? FDataType.Length: 0) > 0 ) { 
            ((SBXMLCore.TElXMLDOMElement)(Result))["Type"] = FDataType;
        } 

        if ((FURI != null ? FURI.Length: 0) > 0 ) { 
            ((SBXMLCore.TElXMLDOMElement)(Result))["URI"] = FURI;
        } 

        return Result;
    } 

    public TElXMLKeyInfoRetrievalMethod() { 


    } 

    public string DataType { 
        get { 
            return FDataType;
        } 
        set { 
            FDataType = value;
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

} // SBXMLSec
} // namespace
