/*
 * Models a signature-policy-id element made of a policy object identifier, a policy digest, a
 * transform chain and a list of qualifiers, all created in the constructor. LoadFromXML clears
 * every part, validates the element, then loads each part from the matching child in this
 * element's namespace and builds one qualifier object per SigPolicyQualifier child. SaveToXML
 * writes the parts back in the order SigPolicyId, Transforms, SigPolicyHash, SigPolicyQualifiers.
 * Assign copies another instance part by part, replacing the transform chain with a clone made for
 * this element's namespace.
 */
using System;
using SBXMLCore;
using SBXMLUtils;
using SBUtils;
using SBXMLDefs;
using SBXMLTransform;
using SBXMLSec;
using System.Runtime.InteropServices;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[ComVisible(true)]
	
	public partial class TElXMLSignaturePolicyId : TElXMLAdESElement
	{
		
		
		protected TElXMLObjectIdentifier FSigPolicyId;
		
		protected TElXMLDigestAlgAndValue FSigPolicyHash;
		
		protected TElXMLAnyTypeList FSigPolicyQualifiers;
		
		protected TElXMLTransformChain FTransformChain;
		
		
		
		public TElXMLSignaturePolicyId(System.Int16 AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FSigPolicyId = new TElXMLObjectIdentifier(AVersion, "SigPolicyId");
			FSigPolicyHash = new TElXMLDigestAlgAndValue(AVersion, "SigPolicyHash");
			FSigPolicyQualifiers = new TElXMLAnyTypeList();
			// The chain is bound to this element's namespace URI, and Assign does the same when it
			// clones a source chain.
			FTransformChain = new TElXMLTransformChain(FNamespaceURI);
		}
		
		public override void  Assign(TElXMLAdESElement Source)
		{
			// Only another TElXMLSignaturePolicyId is accepted; any other element type throws
			// before anything is changed.
			if (!(Source is TElXMLSignaturePolicyId))
				throw new EElXMLAdESError ("Invalid type cast");
			base.Assign(Source);
			this.FSigPolicyId.Assign(((TElXMLSignaturePolicyId)Source).FSigPolicyId);
			this.FSigPolicyHash.Assign(((TElXMLSignaturePolicyId)Source).FSigPolicyHash);
			// The qualifier list is copied with this element's version passed along.
			this.FSigPolicyQualifiers.Assign(((TElXMLSignaturePolicyId)Source).FSigPolicyQualifiers, this.FVersion);

            // The existing chain is released and replaced by a clone of the source's chain rather
            // than filled in place; FreeAndNil needs an object temporary because its parameter is
            // a ref object.
            object __tmp = this.FTransformChain;
            SBUtils.__Global.FreeAndNil(ref __tmp);
            this.FTransformChain = (TElXMLTransformChain) __tmp;

            this.FTransformChain = ((TElXMLSignaturePolicyId)Source).FTransformChain.CloneTransforms(this.FNamespaceURI);
		}
		
		public override void  Clear()
		{
			base.Clear();
			this.FSigPolicyId.Clear();
			this.FSigPolicyHash.Clear();
			this.FSigPolicyQualifiers.Clear();
			this.FTransformChain.Clear();
		}
		
		public override bool IsEmpty()
		{
			// All four parts must be empty, so a single transform or qualifier makes the element
			// non-empty even with no identifier or hash.
			return  this.FSigPolicyId.IsEmpty() && this.FSigPolicyHash.IsEmpty() && this.FSigPolicyQualifiers.Count == 0 && this.FTransformChain.Count == 0;
		}
		
		public override void  LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement XELement;
			TElXMLDOMNode CNode;
			TElXMLSigPolicyQualifier XQualifier;
			
			this.Clear();
			if (Element == null)
				throw new EElXMLAdESError ("No XML element available.");
			if ((!(Element is TElXMLDOMElement) || !(SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(this.FName))) || (Element.NamespaceURI != this.FNamespaceURI))
				throw new EElXMLAdESError ("Invalid XML element.");
			
			this.FXMLElement = Element;
			
			XELement = (TElXMLDOMElement) SBXMLSec.__Global.FindChildElementXAdES(Element, "SigPolicyId", FNamespaceURI);
			if (XELement != null)
				this.FSigPolicyId.LoadFromXML((TElXMLDOMElement) XELement);
			
			XELement = (TElXMLDOMElement) SBXMLSec.__Global.FindChildElementXAdES(Element, "SigPolicyHash", FNamespaceURI);
			if (XELement != null)
				this.FSigPolicyHash.LoadFromXML((TElXMLDOMElement) XELement);
			
			XELement = (TElXMLDOMElement) SBXMLSec.__Global.FindChildElementXAdES(Element, "Transforms", FNamespaceURI);
			// Transforms are loaded into the existing chain, which Clear has just emptied.
			if (XELement != null)
				this.FTransformChain.LoadFromXML((TElXMLDOMElement) XELement);
			
			XELement = (TElXMLDOMElement) SBXMLSec.__Global.FindChildElementXAdES(Element, "SigPolicyQualifiers", FNamespaceURI);
			if (XELement != null)

            {
				
				// Children of SigPolicyQualifiers are scanned one by one. Only element nodes
				// (NodeType 1) whose local name matches case-insensitively become qualifiers, and
				// their namespace is not checked; text and other nodes are skipped.
				CNode = XELement.FirstChild;
                while (CNode != null)
                {
					if ((CNode.NodeType == 1) && SBUtils.__Global.LowerCase(CNode.LocalName) == "sigpolicyqualifier")
					{
						XQualifier = new TElXMLSigPolicyQualifier(FVersion);
						// A qualifier that fails to load is released and the exception is
						// rethrown, which stops the loop; qualifiers added before it stay in the
						// list.
						try
						{
							XQualifier.LoadFromXML((TElXMLDOMElement) CNode);
							FSigPolicyQualifiers.Add(XQualifier);
						}
						catch
						{
							object __tmp = XQualifier;
							SBUtils.__Global.FreeAndNil(ref __tmp);
							XQualifier = (TElXMLSigPolicyQualifier) __tmp;
							throw;
						}
					}
					CNode = CNode.NextSibling;
                }
			}
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement XElement;
			TElXMLDOMElement XSElement;
			int I;
			
			if (Document == null)
				throw new EElXMLAdESError ("No XML document available.");
			
			XSElement = Document.CreateElementNS(FNamespaceURI, FName);
			this.FXMLElement = XSElement;

			// SigPolicyId and SigPolicyHash are written on every save, even when empty, while
			// Transforms and SigPolicyQualifiers appear only when they have entries.
			if (Formatter != null)
				Formatter.AppendElement(XSElement, (TElXMLCustomElement) FSigPolicyId, Document);
			else
			{
				XElement = FSigPolicyId.SaveToXML(Document);
				XSElement.AppendChild(XElement);
			}

			if (this.FTransformChain.Count > 0)
			{
				if (Formatter != null)
					Formatter.AppendElement(XSElement, (TElXMLCustomElement) FTransformChain, Document);
				else
				{
					XElement = FTransformChain.SaveToXML(Document, Formatter);
					XSElement.AppendChild(XElement);
				}
			}

			if (Formatter != null)
				Formatter.AppendElement(XSElement, (TElXMLCustomElement) FSigPolicyHash, Document);
			else
			{
				XElement = FSigPolicyHash.SaveToXML(Document);
				XSElement.AppendChild(XElement);
			}

			if (this.FSigPolicyQualifiers.Count > 0)
			{
				XElement = Document.CreateElementNS(FNamespaceURI, "SigPolicyQualifiers");

				// The formatter's Push and Pop bracket the qualifier appends, and the wrapper is
				// appended to the outer element only after Pop.
				if (Formatter != null)
					Formatter.Push(XSElement);

				for (I = 0; I < this.FSigPolicyQualifiers.Count; I++)
				{
					// Each stored qualifier is renamed in place before saving, so the list's
					// elements keep the name SigPolicyQualifier afterwards.
					FSigPolicyQualifiers[I].FName = "SigPolicyQualifier";

					if (Formatter != null)
						Formatter.AppendElement(XElement, (TElXMLCustomElement) FSigPolicyQualifiers[I], Document);
					else
					{
						TElXMLDOMElement XQElement = FSigPolicyQualifiers[I].SaveToXML(Document);
						XElement.AppendChild(XQElement);
					}
				}

				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(XSElement, XElement);
				}
				else
					XSElement.AppendChild(XElement);
			}
			
			return XSElement;
		}
		
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLSignaturePolicyId.MetaClass.instance;
		}

		
		
		
		public  TElXMLObjectIdentifier SigPolicyId
		{
			get
			{
				return FSigPolicyId;
			}
			
		}
		
		public  TElXMLDigestAlgAndValue SigPolicyHash
		{
			get
			{
				return FSigPolicyHash;
			}
			
		}
		
		public  TElXMLAnyTypeList SigPolicyQualifiers
		{
			get
			{
				return FSigPolicyQualifiers;
			}
			
		}
		
		public  TElXMLTransformChain TransformChain
		{
			get
			{
				return FTransformChain;
			}
			
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly TElXMLSignaturePolicyId.MetaClass instance = new TElXMLSignaturePolicyId.MetaClass();

			protected internal MetaClass()
			{
			}

			public static TElXMLSignaturePolicyId.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLSignaturePolicyId);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLSignaturePolicyId(AVersion, AName, SupportedV141);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLSignaturePolicyId(AVersion, AName);
			}

			public object @new(short AVersion)
			{
				return new TElXMLSignaturePolicyId(AVersion);
			}
		}
	}
}
