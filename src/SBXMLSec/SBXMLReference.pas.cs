/*
 * Models one signature Reference: the URI, transform chain, digest method and digest value, with
 * reading and writing of the Reference element and computation of the digest over whichever input
 * has been attached. The public UpdateDigestValue builds a hash function from the digest method
 * and any digest parameters, and ProcessData feeds it the transformed input. The result becomes
 * the digest value that SaveToXML later writes. The input can be a byte array, a DOM node, a node
 * set or a stream, and the first one set wins. A bounds-checked list holds references, a parameter
 * class carries the ParametersR3411 text into crypto-provider parameters, and key-info data
 * classes hold key material, each with a metaclass that can build instances of its own type.
 */
using System;
using System.Collections;
using System.IO;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using SBUtils;

using SBASN1;
using SBASN1Tree;
using SBCRL;
using SBConstants;
using SBCryptoProv;
using SBHashFunction;
using SBSymmetricCrypto;
using SBX509;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBXMLTransform;
using SBXMLUtils;

#pragma warning disable 1591

namespace SBXMLSec
{
/// <summary>
/// Holds the state of one Reference element. Digest computation reads URIData, URINode, URINodes or
/// URIStream, which the caller must attach before calling UpdateDigestValue; loading from XML does
/// not resolve the URI.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[ComVisible(true)]
public class TElXMLReference: TElXMLCustomElement
{
/// <summary>
/// Digest method code, 1 after construction and after Clear. Code 8 is the only one that gets a
/// parameters object.
/// </summary>
protected Int16 FDigestMethod = 1;
protected Byte[] FDigestValue;
protected TElXMLAlgorithmParameters FDigestMethodParameters;
protected String FID;
protected String FRefType;
protected String FURI;
/// <summary>
/// FURIDataFlag records that URIData was assigned, so an empty array still counts as resolved
/// input.
/// </summary>
protected Byte[] FURIData;
protected TElXMLDOMNode FURINode;
protected TElXMLNodeSet FURINodes;
protected Stream FURIStream;
/// <summary>
/// Start position in URIStream and the byte limit; a count of 0, or one at least as large as the
/// remaining length, means read to the end.
/// </summary>
protected Int64 FURIStreamOffset = 0;
protected Int64 FURIStreamCount = 0;
protected TElXMLTransformChain FTransformChain;
/// <summary>
/// Separates a missing URI attribute (false) from URI="" (true with an empty FURI), which
/// ProcessData and SaveToXML treat differently.
/// </summary>
protected Boolean FHasURI;
protected Boolean FURIDataFlag;

/// <summary>
/// Reassigning the same method returns early and keeps the existing parameters. Any real change
/// frees them, and switching to 8 creates fresh empty ones, so earlier parameter text is lost.
/// </summary>
protected void SetDigestMethod(Int16 Value)
{
  if (FDigestMethod == Value) 
    return;

  FDigestMethod = Value;

  Object Tmp = FDigestMethodParameters;
  SBUtils.__Global.FreeAndNil(ref Tmp);
  FDigestMethodParameters = Tmp as TElXMLAlgorithmParameters;

  if (FDigestMethod == 8)
    FDigestMethodParameters = new TElXMLGOSTR3411Parameters();
}

/// <summary>
/// Any assignment, even an empty string, marks the URI as present, so setting URI to "" yields
/// URI="" on save.
/// </summary>
protected void SetURI(String Value)
{
  FURI = Value;
  FHasURI = true;
}

protected void SetURIData(Byte[] Value)
{
  FURIData = Value;
  FURIDataFlag = true;
}

/// <summary>
/// Turning HasURI off also empties the URI, so a later save omits the attribute entirely.
/// </summary>
protected void SetHasURI(Boolean Value)
{
  FHasURI = Value;
  if (!FHasURI) {
    FURI = "";
  }
}

internal void UpdateDigestValue(Int32 Mode)
{
  #pragma warning disable 219
  UpdateDigestValue(Mode, null, null);
}

/// <summary>
/// Internal recompute used with mode 1 or 2; any other mode does nothing. In either mode, returning
/// early leaves the stored digest unchanged.
/// </summary>
internal void UpdateDigestValue(Int32 Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
{
  Byte[] Data = new Byte[0] {};
  TElXMLDOMElement Nd;
  Int32 Tc;
  Int32 I;

  if (Mode == 1) 
  {
    // Mode 1 rebuilds only when there is no URIData and URINode is a prefixed element with a
    // current namespace URI, and either the URI is non-empty or the node is not the document's
    // root element. Every other case returns without touching the digest.
    if (((URIData == null) ? 0 : URIData.Length) == 0 && (URINode != null) && ((URINode is TElXMLDOMElement)) && (((URINode as TElXMLDOMElement).Prefix == null) ? 0 : (URINode as TElXMLDOMElement).Prefix.Length) > 0 && (((URINode as TElXMLDOMElement).GetCurrentNSURI("") == null) ? 0 : (URINode as TElXMLDOMElement).GetCurrentNSURI("").Length) > 0 && (((FURI == null) ? 0 : FURI.Length) > 0 || !(URINode.ParentNode is TElXMLDOMDocument))) 
    { 
      // recreate the element in its namespace to obtain the document's canonical representation
      Nd = URINode.OwnerDocument.CreateElementNS((URINode as TElXMLDOMElement).GetCurrentNSURI(""), URINode.LocalName);

      // Attributes and children are deep-cloned onto the new element. The original node is not
      // changed and is passed only as the parent context for the transform chain.
      Tc = (URINode as TElXMLDOMElement).Attributes.Count - 1;
      
      
      for (I = 0; I <= Tc; I ++)
        Nd.Attributes.Add((URINode as TElXMLDOMElement).Attributes.get_ItemDefault(I).CloneNode(true));

      TElXMLDOMNode ChildNode = URINode.FirstChild;
      while (ChildNode != null)
      {
        Nd.AppendChild(ChildNode.CloneNode(true));
        ChildNode = ChildNode.NextSibling;
      }
                    
      try
      {
        Data = TransformChain.TransformData(Nd, URINode.ParentNode);
      }
      finally
      {
        Object Tmp = ChildNode;
        SBUtils.__Global.FreeAndNil(ref Tmp);
        ChildNode = Tmp as TElXMLDOMNode;
      }
    }
    else
      return;

    // An empty transform result is an error here rather than a hash of nothing.
    if (((Data == null) ? 0 : Data.Length) <= 0)
      throw new EElXMLSecurityError("Transform chain returned no data.");

    // This mode bypasses ProcessData and hashes the rebuilt element's output directly.
    FDigestValue = SBXMLSec.__Global.CalculateDigest(Data, FDigestMethod, Manager, Prov);
  }
  else if (Mode == 2) 
  {
    // PATCH: search for transforms like "Base64Transform" and 
    // set "oldStyleBehaviour" flag to them.
    Boolean FoundBase64 = false;

    // Mode 2 switches every Base64 transform in the chain to OldMode. When the chain has none, it
    // returns without recomputing.
    Tc = FTransformChain.Count - 1;
    for (I = 0; I <= Tc; I ++)
    {
      if (FTransformChain.get_TransformsDefault(I) is TElXMLBase64Transform)
      {
        (FTransformChain.get_TransformsDefault(I) as TElXMLBase64Transform).OldMode = true;
        FoundBase64 = true;
      }
    }

    // there is no buggy "Base64Transform"s
    if (!FoundBase64)
      return;

    try
    {
      // The recompute goes through the normal public path. The finally block puts every Base64
      // transform back to OldMode = false even if hashing throws.
      UpdateDigestValue(Manager, Prov);     
    }
    finally
    {
      Tc = FTransformChain.Count - 1;
      for (I = 0; I <= Tc; I ++)
      {
        if (FTransformChain.get_TransformsDefault(I) is TElXMLBase64Transform)
          (FTransformChain.get_TransformsDefault(I) as TElXMLBase64Transform).OldMode = false;
      }
    }
  }
}


public TElXMLReference(): base()
{
  FTransformChain = new TElXMLTransformChain("");
}

/// <summary>
/// The transform chain and digest parameters get their own copies. The array, node, node set and
/// stream fields share the same objects as the source, so URIData bytes are shared, not duplicated.
/// </summary>
public TElXMLReference Clone()
{
  TElXMLReference Result = new TElXMLReference();
  
  Object Tmp = Result.FTransformChain;
  SBUtils.__Global.FreeAndNil(ref Tmp);
  Result.FTransformChain = Tmp as TElXMLTransformChain;
  
  Result.FTransformChain = FTransformChain.CloneTransforms("");

  Result.FID = ID;
  Result.FURI = URI;
  Result.FHasURI = HasURI;
  Result.FRefType = RefType;
  Result.FDigestMethod = DigestMethod;
  Result.FDigestValue = DigestValue;

  if (FDigestMethodParameters != null)
    Result.FDigestMethodParameters = FDigestMethodParameters.Clone();

  Result.FURIData = URIData;
  Result.FURINode = URINode;
  Result.FURINodes = URINodes;
  Result.FURIStream = URIStream;
  Result.FURIStreamOffset = URIStreamOffset;
  Result.FURIStreamCount = URIStreamCount;

  return Result;
}

/// <summary>
/// Resets the descriptive fields and the transform chain but leaves URIData, URINode, URINodes and
/// URIStream attached.
/// </summary>
public override void Clear()
{
  base.Clear();

  FDigestMethod = 1;
  SBUtils.__Global.SetLength(ref FDigestValue, 0);
  
  Object Tmp = FDigestMethodParameters;
  SBUtils.__Global.FreeAndNil(ref Tmp);
  FDigestMethodParameters = Tmp as TElXMLAlgorithmParameters;

  FID = "";
  FURI = "";
  FRefType = "";
  FTransformChain.Clear();
  FHasURI = false;
  FURIDataFlag = false;
}

public override void LoadFromXML(TElXMLDOMElement Element)
{
  // Clearing first means a load that fails partway leaves a reset object rather than a mix of old
  // and new values.
  Clear();

  if (Element == null)
    throw new EElXMLError("No XML element available.");
  
  // Only the local name is checked; the element's namespace is not verified here.
  if (Element.LocalName != "Reference")
    throw new EElXMLError("Invalid XML element.");
  
  FXMLElement = Element;

  ID = Element["Id"];
  FRefType = Element["Type"];

  FURI = Element["URI"];

  // An empty URI value is ambiguous. If the attribute node exists, as in URI="", HasURI is true;
  // if it is absent, HasURI is false.
  if (((FURI == null) ? 0 : FURI.Length) == 0)
    FHasURI = Element.GetAttributeNode("URI") != null;
  else
    FHasURI = true;

  // Transforms is optional, while DigestMethod and DigestValue are required and raise an error
  // when missing.
  TElXMLDOMElement SubElement = SBXMLSec.__Global.FindChildElementSig(Element, "Transforms");
  if (SubElement != null)
        FTransformChain.LoadFromXML(SubElement);

  SubElement = SBXMLSec.__Global.FindChildElementSig(Element, "DigestMethod");
  if (SubElement == null)
    throw new EElXMLError(String.Format("XML element '{0}' not found.", new Object[]{"Reference\\DigestMethod"}));

  FDigestMethod = SBXMLSec.__Global.URIToDigestMethod(SubElement["Algorithm"]);
                
  // The parameters object must exist before ParametersR3411 is read. A ParametersR3411 child under
  // any other digest method is rejected as invalid.
  if (FDigestMethod == 8)
    FDigestMethodParameters = new TElXMLGOSTR3411Parameters();

  // The search is under the DigestMethod element found above, not under Reference itself.
  SubElement = SBXMLUtils.__Global.FindChildElement(SubElement, "ParametersR3411", 
    "urn:ietf:params:xml:ns:cpxmlsec", "cpxmlsec");
  if (SubElement != null)
  {
    if (!(FDigestMethodParameters is TElXMLGOSTR3411Parameters))
      throw new EElXMLError("Invalid XML element.");

    FDigestMethodParameters.LoadFromXML(SubElement);
  }

  SubElement = SBXMLSec.__Global.FindChildElementSig(Element, "DigestValue");
  if (SubElement == null)
    throw new EElXMLError(String.Format("XML element '{0}' not found.", new Object[]{"Reference\\DigestValue"}));
  
  String V = SBXMLUtils.__Global.GetTextFromXMLElement(SubElement);
  FDigestValue = SBXMLUtils.__Global.ConvertFromBase64String(V);

  // Loading drops URIData and URINode so stale input from an earlier use is not hashed; URINodes
  // and URIStream are left as they were.
  SBUtils.__Global.SetLength(ref FURIData, 0);
  FURINode = null;
}

public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
{
  if (Document == null)
    throw new EElXMLError("No XML document available.");

  // Children are emitted in the order Transforms, DigestMethod, DigestValue. With a formatter, the
  // formatter does the appending; otherwise the child is appended directly.
  TElXMLDOMElement Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Reference");
  FXMLElement = Result;

  if (((FID == null) ? 0 : FID.Length) > 0)
    Result["Id"] = FID;

  if (((FRefType == null) ? 0 : FRefType.Length) > 0)
        Result["Type"] = FRefType;

  // The attribute is written whenever HasURI is set, even with an empty value, so URI="" survives
  // a load and save round trip.
  if (FHasURI)
     Result["URI"] = FURI;

  if (FTransformChain.Count > 0)
  {
    if (Formatter != null)
      Formatter.AppendElement(Result, FTransformChain, Document);
    else
    {
      TElXMLDOMElement Tch = FTransformChain.SaveToXML(Document, Formatter);
      Result.AppendChild(Tch);
    }
  }
  
  TElXMLDOMElement Node;
  Node = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestMethod");
  Node["Algorithm"] = SBXMLSec.__Global.DigestMethodToURI(FDigestMethod);

  if (Formatter != null)
    Formatter.AppendElement(Result, Node);
  else
    Result.AppendChild(Node);
  
  // The parameters can produce no element when their text is empty, which is why the direct path
  // checks V for null.
  if (FDigestMethodParameters != null)
  {
    if (Formatter != null)
      Formatter.AppendElement(Node, FDigestMethodParameters, Document);
    else
    { 
      TElXMLDOMElement V = FDigestMethodParameters.SaveToXML(Document);
      if (V != null)
          Node.AppendChild(V);
    }
  }

  Node = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestValue");
  if (Formatter != null)
    Formatter.AppendElementWithText(Result, Node, SBXMLUtils.__Global.ConvertToBase64String(FDigestValue), 
      1);
  else
  {
    SBXMLUtils.__Global.AddTextToXMLElement(SBXMLUtils.__Global.ConvertToBase64String(FDigestValue), Node);
    Result.AppendChild(Node);
  }

  return Result;
}

/// <summary>
/// True as soon as any input source is set, including URIData assigned as an empty array.
/// </summary>
public Boolean IsURIResolved()
{
  return ((URINode != null) || ((URIData != null) && (URIData.Length > 0)) || FURIDataFlag || (URINodes != null) || (URIStream != null));
}

/// <summary>
/// Sources are tried in a fixed order: non-empty URIData, URINode, URINodes, URIStream, then
/// URIData explicitly assigned as empty. The first match supplies the data, and with none set an
/// error is raised.
/// </summary>
public void ProcessData(TElHashFunction HashFunc)
{
  Byte[] Data = new Byte[0] {};
  if(URIData != null && URIData.Length > 0)
    Data = TransformChain.TransformData(URIData);
  else if(URINode != null)
  {
    // URI="" leaves the comments out of the node set, so its canonicalizations run without
    // comments, also where #WithComments is named.
    TElXMLTransformChain Chain = TransformChain;
    // The chain is cloned so the stepped-down canonicalization codes (2, 4 and 7 become 1, 3 and
    // 6) apply only to this pass and leave the reference's own chain unchanged.
    if (((FURI == null) ? 0 : FURI.Length) == 0 && FHasURI)
    {
      Chain = TransformChain.CloneTransforms("");
      for(int I = 0; I <= Chain.Count - 1; I ++)
      {
        TElXMLC14NTransform C14N = Chain[I] as TElXMLC14NTransform;
        if (C14N != null && (C14N.FCanonicalizationMethod == 2 || C14N.FCanonicalizationMethod == 4 || C14N.FCanonicalizationMethod == 7))
          C14N.FCanonicalizationMethod--;
      }
    }
    Data = Chain.TransformData(URINode);
  }
  else if(URINodes != null)
  {
    // Each node in the set is transformed and hashed on its own, in index order. This path returns
    // early and skips the empty-data check below.
    for(int I = 0; I <= URINodes.Count - 1; I ++)
    {
      Data = TransformChain.TransformData(URINodes.get_NodeDefault(I));
      HashFunc.Update(Data, 0, (Data == null) ? 0 : Data.Length) ;
    }
    
    Data = null;
    return;
  }
  else if(URIStream != null)
  {
    // The stream is repositioned to the offset on every call, so repeated digests read the same
    // bytes.
    URIStream.Position = FURIStreamOffset;
    // With no transforms, the stream goes straight to the hash function, so the byte count limit
    // is not applied in this path.
    if(TransformChain.Count == 0)
    {
      HashFunc.UpdateStream(URIStream, 0 );
      return;
    }

    // Example: length 1000 and offset 200 leave 800 bytes. A count of 300 caps the read at 300,
    // while a count of 0 or 900 reads all 800.
    long dataLen = URIStream.Length - URIStream.Position;
    if(FURIStreamCount>0 && 
       FURIStreamCount< dataLen )
      dataLen = FURIStreamCount;

    Data = new Byte[(int) dataLen];
    URIStream.Read(Data, 0, (int) dataLen);
    Data = TransformChain.TransformData(Data);
  }
  else if(((URIData == null) ? 0 : URIData.Length) == 0 && FURIDataFlag)
    Data = TransformChain.TransformData(URIData);
  else
    throw new EElXMLSecurityError("Reference require context.");

  // Empty output raises an error only when input came from non-empty URIData. Node, stream and
  // flagged empty-data sources may hash zero bytes.
  if (((Data == null) ? 0 : Data.Length) <= 0 && 
    !FURIDataFlag && URINode == null && URIStream == null)
    throw new EElXMLSecurityError("Transform chain returned no data.");

  HashFunc.Update(Data, 0, (Data == null) ? 0 : Data.Length);
  Data = null;
}

public void UpdateDigestValue()
{
  #pragma warning disable 219
  UpdateDigestValue(null, null);
}

/// <summary>
/// The digest value is replaced only after ProcessData and Finish succeed. The hash function and
/// the provider parameters are freed in every case.
/// </summary>
public void UpdateDigestValue(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
{
  TElCPParameters Params = null;
  // Params stays null when there are no digest parameters, or when they hold empty text.
  if (FDigestMethodParameters != null)
    Params = FDigestMethodParameters.GetCryptoProviderParameters();

  TElHashFunction HashFunc = new TElHashFunction(SBXMLSec.__Global.DigestMethodToHashAlgorithm(
    FDigestMethod), Params, Manager, Prov);
  try
  {
    ProcessData(HashFunc);

    FDigestValue = HashFunc.Finish();
  }
  finally
  {
    Object Tmp = HashFunc;
    SBUtils.__Global.FreeAndNil(ref Tmp);
    HashFunc = Tmp as TElHashFunction;
    Tmp = Params;
    SBUtils.__Global.FreeAndNil(ref Tmp);
    Params = Tmp as TElCPParameters;
  }
}

public TElXMLTransformChain TransformChain
{
  get
  {
    return FTransformChain;
  }
}

public Int16 DigestMethod
{
  get
  {
    return FDigestMethod;
  }
  set
  {
    SetDigestMethod(value);
  }
}

public Byte[] DigestValue
{
  get
  {
    return FDigestValue;
  }
  set
  {
    FDigestValue = value;
  }
}

public TElXMLAlgorithmParameters DigestMethodParameters
{
  get
  {
    return FDigestMethodParameters;
  }
}
public String ID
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

public String URI
{
  get
  {
    return FURI;
  }
  set
  {
    SetURI(value);
  }
}

public String RefType
{
  get
  {
    return FRefType;
  }
  set
  {
    FRefType = value;
  }
}

public Boolean HasURI
{
  get
  {
    return FHasURI;
  }
  set
  {
    SetHasURI(value);
  }
}

public Byte[] URIData
{
  get
  {
    return FURIData;
  }
  set
  {
    SetURIData(value);
  }
}

public TElXMLDOMNode URINode
{
  get
  {
    return FURINode;
  }
  set
  {
    FURINode = value;
  }
}

public TElXMLNodeSet URINodes
{
  get
  {
    return FURINodes;
  }
  set
  {
    FURINodes = value;
  }
}
	public Stream URIStream
	{
		get
		{
			return FURIStream;
		}
		set
		{
			FURIStream = value;
		}
	}

	public Int64 URIStreamOffset
	{
		get
		{
			return FURIStreamOffset;
		}
		set
		{
			FURIStreamOffset = value;
		}
	}

	public Int64 URIStreamCount
	{
		get
		{
			return FURIStreamCount;
		}
		set
		{
			FURIStreamCount = value;
		}
	}

}

/// <summary>
/// An ArrayList of references. Reading and Delete check the index and raise EElXMLError, while
/// Insert leaves range checks to ArrayList.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[ComVisible(true)]
public class TElXMLReferenceList
{
protected ArrayList FRefs;

protected Int32 GetCount()
{
  return FRefs.Count;
}

protected TElXMLReference GetReference(Int32 Index)
{
  if (Index < 0 || Index >= Count)
    throw new EElXMLError(String.Format("Index out of bounds ({0}).", new Object[]{Index}));
  
  return FRefs[Index] as TElXMLReference;
}


public TElXMLReferenceList(): base()
{
  FRefs = new ArrayList();
}

/// <summary>
/// A null reference is not stored; the method returns -1 instead of an index.
/// </summary>
public Int32 Add(TElXMLReference AReference)
{
  if (AReference != null)
    return FRefs.Add(AReference);
  else
    return -1;
}

/// <summary>
/// A null reference is ignored without any error.
/// </summary>
public void Insert(Int32 Index, TElXMLReference AReference)
{
  if (AReference != null)
    FRefs.Insert(Index, AReference);
}

public void Delete(Int32 Index)
{
  if (Index < 0 || Index >= Count)
    throw new EElXMLError(String.Format("Index out of bounds ({0}).", new Object[]{Index}));
    
  FRefs.RemoveAt(Index);
}

public virtual void Clear()
{
  FRefs.Clear();
}

public Int32 IndexOf(TElXMLReference AReference)
{
  return FRefs.IndexOf(AReference);
}
public Int32 Count
{
  get
  {
    return GetCount();
  }
}

[IndexerName("Reference")]
public TElXMLReference this[Int32 Index]
{
  get
  {
    return GetReference(Index);
  }
}

[SpecialName]
public TElXMLReference get_ReferenceDefault(Int32 Index)
{
  return GetReference(Index);
}
}

/// <summary>
/// Holds the ParametersR3411 text for the reference digest. An empty text produces neither an XML
/// element nor provider parameters.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[ComVisible(true)]
public class TElXMLGOSTR3411Parameters: TElXMLAlgorithmParameters
{
protected String FDigestParameter;

public override void Clear()
{
  base.Clear();

  FDigestParameter = "";
}

public override TElXMLAlgorithmParameters Clone()
{
  TElXMLAlgorithmParameters Result = new TElXMLGOSTR3411Parameters();
  (Result as TElXMLGOSTR3411Parameters).DigestParameter = FDigestParameter;
  return Result;
}

public override void LoadFromXML(TElXMLDOMElement Element)
{
  Clear();

  if (Element == null)
    throw new EElXMLError("No XML element available.");

  // Unlike the Reference loader, this one checks both the local name and the namespace.
  if ((Element.LocalName != "ParametersR3411") || 
    (Element.NamespaceURI != "urn:ietf:params:xml:ns:cpxmlsec"))
    throw new EElXMLError("Invalid XML element.");

  FXMLElement = Element;

  FDigestParameter = SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element);
}

public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
{
  // The empty-text check comes before the document check, so a null document with empty text
  // returns null instead of raising an error.
  if (((FDigestParameter == null) ? 0 : FDigestParameter.Length) == 0)
    return null;

  if (Document == null)
    throw new EElXMLError("No XML document available.");

  TElXMLDOMElement Result = Document.CreateElementNS("urn:ietf:params:xml:ns:cpxmlsec", "cpxmlsec:ParametersR3411");
  FXMLElement = Result;

  if (Formatter != null)
    Formatter.AppendText(Result, FDigestParameter, 0);
  else
    SBXMLUtils.__Global.AddTextToXMLElement(FDigestParameter, Result);

  return Result;
}

/// <summary>
/// Converts the URN text to OID bytes and stores them under the digest parameter-set key. The
/// caller frees the returned object, as UpdateDigestValue does.
/// </summary>
public override TElCPParameters GetCryptoProviderParameters()
{
  if (((FDigestParameter == null) ? 0 : FDigestParameter.Length) == 0)
    return null;

  Byte[] P = SBXMLSec.__Global.URNStrToOID(FDigestParameter);
  TElCPParameters Result = new TElCPParameters();
  Result.Add(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET, P, (byte) 0);
  return Result;
}
public TElXMLGOSTR3411Parameters(): base()
{
}

public String DigestParameter
{
  get
  {
    return FDigestParameter;
  }
  set
  {
    FDigestParameter = value;
  }
}
}


/// <summary>
/// This customizable class receives an XML element or an XML node and interprets
/// its contents according to its specific features.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[ComVisible(true)]
public class TElXMLKeyInfoItem
{

  /// <summary>
  /// Reads data from the specified node and stores it inside the object.
  /// This base implementation does nothing.
  /// </summary>
  /// <param name="Element">
  /// <para>The XML node to process.</para>
  /// </param>
  internal protected virtual void LoadFromXML(TElXMLDOMNode Element)
  {
  }

  /// <summary>
  /// Serializes data to the specified XML document. This base implementation does
  /// nothing.
  /// </summary>
  /// <param name="Document">
  /// <para>The XML document to append the information to.</para>
  /// </param>
  /// <param name="Formatter">
  /// <para>Indicates the formatter to use to serialize data. If this argument is set to</para>
  /// <para>null (default), no post-formatting serialization will take place.</para>
  /// </param>
  /// <returns>
  /// <para>The XML node which contains the information of the key info item,</para>
  /// <para>or null in this base implementation.</para>
  /// </returns>
  internal protected virtual TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter = null)
  {
    return null;
  }
}

/// <summary>
/// This base class should be inherited by object that contain specific
/// (cryptographic) data
/// that is difficult to serialize (for example key pairs or functions).
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[ComVisible(true)]
public class TElXMLKeyInfoData: TElXMLKeyInfoItem, IDisposable
{
/// <summary>
/// FDisposed guards the subclasses' Dispose so their key material is freed only once.
/// </summary>
protected Boolean FDisposed;
protected Boolean FOwnResources;
protected TElCustomCryptoProviderManager FCryptoProviderManager;

public TElXMLKeyInfoData(Boolean AOwnResources) : base()
{
  FOwnResources = AOwnResources;
  FCryptoProviderManager = null;
}

/// <summary>
/// Only the manager is stored here; Prov is used by the subclasses when they create their key
/// material.
/// </summary>
public TElXMLKeyInfoData(Boolean AOwnResources, TElCustomCryptoProviderManager Manager, 
		TElCustomCryptoProvider Prov)
{
  FOwnResources = AOwnResources;
  FCryptoProviderManager = Manager;
}

/// <summary>
/// The base class has no key material to free, so Dispose only marks the object as disposed.
/// </summary>
public virtual void Dispose()
{
  FDisposed = true;
}

public virtual TElXMLKeyInfoData.MetaClass GetMetaClass()
{
	return TElXMLKeyInfoData.MetaClass.instance;
}

public Boolean OwnResources
{
get
{
	return FOwnResources;
}
set
{
	FOwnResources = value;
}
}
	
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class MetaClass
	{
		internal protected MetaClass()
		{
		}

		public static MetaClass Instance
		{
			get
			{
				return instance;
			}
		}
		
		internal static readonly MetaClass instance = new MetaClass();

		public virtual Type ActualType
		{
			get
			{
				return typeof(TElXMLKeyInfoData);
			}
		}

    public virtual Object @new(Boolean AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			return new TElXMLKeyInfoData(AOwnResources, Manager, Prov);
		}

    public virtual Object @new(Boolean AOwnResources)
    {
      return new TElXMLKeyInfoData(AOwnResources);
    }
  }
}

	/// <summary>
	/// This customizable class can be used to serialize HMAC key data for the
	/// KeyInfo element of an XMLDSig document. The described schema is proposed in
	/// <a href='http://www.ietf.org/internet-drafts/draft-ietf-xmldsig-xkms-hmac-01.txt'>
	/// draft-ietf-xmldsig-xkms-hmac-01.txt</a>.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLKeyInfoHMACData: TElXMLKeyInfoData
{
protected TElHMACKeyMaterial FKey;

/// <summary>
/// Without a manager, the key material is created with a null provider.
/// </summary>
public TElXMLKeyInfoHMACData(Boolean OwnResources) : base(OwnResources)
{
	FKey = new TElHMACKeyMaterial((TElCustomCryptoProvider) null);
}

public TElXMLKeyInfoHMACData(Boolean AOwnResources, TElCustomCryptoProviderManager Manager, 
		TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
{
	FKey = new TElHMACKeyMaterial(Manager, Prov);
}

	/// <summary>
	/// This method releases all members that can cause memory leaks and should
	/// be called when the object is not needed anymore.
	/// </summary>
       public override void Dispose() 
	{
	// Frees the key material the first time only and sets FKey to null, so Key reads null
	// afterwards.
	if (!FDisposed)
	{
		FDisposed = true;
		Object Tmp = FKey;
		SBUtils.__Global.FreeAndNil(ref Tmp);
		FKey = Tmp as TElHMACKeyMaterial;
	}
}

public override TElXMLKeyInfoData.MetaClass GetMetaClass()
{
	return TElXMLKeyInfoHMACData.MetaClass.instance;
}

	public TElHMACKeyMaterial Key
	{
		get
		{
			return FKey;
		}
		set
		{
			FKey = value;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public new class MetaClass: TElXMLKeyInfoData.MetaClass
    {
			internal protected MetaClass() : base()
		{
		}

		public static new MetaClass Instance
		{
			get
			{
				return instance;
			}
		}
		
		internal static new readonly MetaClass instance = new MetaClass();

		public override Type ActualType
		{
			get
			{
				return typeof(TElXMLKeyInfoHMACData);
			}
		}

    public override Object @new(Boolean AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			return new TElXMLKeyInfoHMACData(AOwnResources, Manager, Prov);
		}
		
    public override Object @new(Boolean OwnResources)
		{
			return new TElXMLKeyInfoHMACData(OwnResources);
		}
	}
}

	/// <summary>
	/// This customizable class can be used to serialize symmetric key data for the
	/// KeyInfo element of an XMLDSig document.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
public class TElXMLKeyInfoSymmetricData: TElXMLKeyInfoData
{
protected TElSymmetricKeyMaterial FKey;

public TElXMLKeyInfoSymmetricData(Boolean OwnResources) : base(OwnResources)

{
	// Without a manager, the key material is created with a null provider.
	FKey = new TElSymmetricKeyMaterial((TElCustomCryptoProvider) null);
}

public TElXMLKeyInfoSymmetricData(Boolean AOwnResources, TElCustomCryptoProviderManager Manager, 
		TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
{
	FKey = new TElSymmetricKeyMaterial(Manager, Prov);
}

	/// <summary>
	/// <para>This method releases all members that can cause memory leaks and should</para>
	/// <para>be called when the object is not needed anymore.</para>
	/// </summary>
    public override void Dispose()
	{
	// Frees the key material the first time only and sets FKey to null, so Key reads null
	// afterwards.
	if (!FDisposed)
	{
		FDisposed = true;
		Object Tmp = FKey;
		SBUtils.__Global.FreeAndNil(ref Tmp);
		FKey = Tmp as TElSymmetricKeyMaterial;
	}
}

public override TElXMLKeyInfoData.MetaClass GetMetaClass()
{
	return TElXMLKeyInfoSymmetricData.MetaClass.instance;
}

	/// <summary>
	/// Use this property to read or write symmetric key data to/from the data container.
	/// </summary>
	public TElSymmetricKeyMaterial Key
	{
		get
		{
			return FKey;
		}
		set
		{
			FKey = value;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public new class MetaClass: TElXMLKeyInfoData.MetaClass
    {
			internal protected MetaClass() : base()
		{
		}

		public static new MetaClass Instance
		{
			get
			{
				return instance;
			}
		}
		
		internal static new readonly MetaClass instance = new MetaClass();

		public override Type ActualType
		{
			get
			{
				return typeof(TElXMLKeyInfoSymmetricData);
			}
		}

    public override Object @new(Boolean AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			return new TElXMLKeyInfoSymmetricData(AOwnResources, Manager, Prov);
		}
		
    public override Object @new(Boolean OwnResources)
		{
			return new TElXMLKeyInfoSymmetricData(OwnResources);
		}
	}
}
}
#pragma warning restore 1591
