/*
 * Models the XML Encryption EncryptedType element and its EncryptedData form, and reads and writes
 * it against the XML DOM. The child parts are encryption method, key info, cipher data and
 * encryption properties, plus an encrypted key for EncryptedData. Each part is created on demand
 * by its property getter and freed by Clear and Dispose. LoadFromXML clears the object before
 * reading attributes and child elements. SaveToXML builds a new element, writes only non-empty
 * parts, and frees the partly built element if any part throws. EncryptedData moves an
 * EncryptedKey found inside KeyInfo into its own field on load, and puts it back under KeyInfo on
 * save.
 */
using System;
using ElArray = System.Byte[];
using SBUtils;
using TSBUtils = SBUtils.__Global;
using SBXMLCore;
using SBXMLDefs;
using TSBXMLDefs = SBXMLDefs.__Global;
using SBConstants;
using SBX509;
using SBRSA;
using SBHMAC;
using SBSHA2;
using SBXMLSec;
using TSBXMLSec = SBXMLSec.__Global;
using TSBXMLUtils = SBXMLUtils.__Global;
using SBCryptoProv;
using System.Text;
using TSBXMLEnc = SBXMLEnc.__Global;
using SBRDN;
using SBPKCS12;

namespace SBXMLEnc 
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLEncryptedType : TElXMLCustomElement, IDisposable
	{
		/// <summary>
		/// Local name that LoadFromXML demands and SaveToXML writes. This class never sets it, so a
		/// subclass constructor must set it, as EncryptedData sets it to "EncryptedData".
		/// </summary>
		protected internal string FName;
		protected internal TElXMLEncryptionMethodType FEncryptionMethod;
		protected internal TElXMLCipherData FCipherData;
		protected internal TElXMLKeyInfo FKeyInfo;
		protected internal TElXMLEncryptionProperties FEncryptionProperties;
		protected internal string FID;
		protected internal string FMimeType;
		protected internal string FType;
		protected internal string FEncoding;
		/// <summary>
		/// Copied into KeyInfo only at the moment GetKeyInfo creates it, so a manager set later
		/// does not reach a KeyInfo that already exists.
		/// </summary>
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;
		
		
		/// <summary>
		/// Creates the part on first read, so the CipherData property never returns null; after the
		/// setter assigns null, the next read makes a fresh empty instance.
		/// </summary>
		protected internal TElXMLCipherData GetCipherData()
		{
			if (FCipherData == null)
			{
				FCipherData = new TElXMLCipherData();
			}
			return this.FCipherData;
		}   
		
		protected internal TElXMLEncryptionMethodType GetEncryptionMethod()
		{
			if (FEncryptionMethod == null)
			{
				FEncryptionMethod = new TElXMLEncryptionMethodType();
			}
			return this.FEncryptionMethod;
		}   
		
		protected internal TElXMLEncryptionProperties GetEncryptionProperties()
		{
			if (FEncryptionProperties == null)
			{
				FEncryptionProperties = new TElXMLEncryptionProperties();
			}
			return this.FEncryptionProperties;
		}   
		
		protected internal TElXMLKeyInfo GetKeyInfo()
		{
			if (FKeyInfo == null)
			{
				FKeyInfo = new TElXMLKeyInfo();
				// EncryptedData.GetEncryptedKey does the same hand-over for its encrypted key.
				FKeyInfo.CryptoProviderManager = this.FCryptoProviderManager;
			}
			return this.FKeyInfo;
		}   

		#region Destructor
        /// <summary>
        /// Frees the four child parts. The string attributes are left as they are.
        /// </summary>
        public virtual void Dispose()
		{
			// FreeAndNil takes an object by ref, so the field goes through an object-typed local.
			// The "as" cast then writes the nulled value back into the typed field.
			object o_FEncryptionMethod = FEncryptionMethod;
			TSBUtils.FreeAndNil( ref o_FEncryptionMethod );
			FEncryptionMethod = o_FEncryptionMethod as TElXMLEncryptionMethodType; 
			
			object o_FCipherData = FCipherData;
			TSBUtils.FreeAndNil( ref o_FCipherData );
			FCipherData = o_FCipherData as TElXMLCipherData; 
			
			object o_FKeyInfo = FKeyInfo;
			TSBUtils.FreeAndNil( ref o_FKeyInfo );
			FKeyInfo = o_FKeyInfo as TElXMLKeyInfo; 
			
			object o_FEncryptionProperties = FEncryptionProperties;
			TSBUtils.FreeAndNil( ref o_FEncryptionProperties );
			FEncryptionProperties = o_FEncryptionProperties as TElXMLEncryptionProperties; 
			
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// Resets all four attributes to empty strings and frees every child part; a later property
		/// read creates fresh empty parts.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FID = "";
			FMimeType = "";
			FType = "";
			FEncoding = "";
			object o_FEncryptionMethod = FEncryptionMethod;
			TSBUtils.FreeAndNil( ref o_FEncryptionMethod );
			FEncryptionMethod = o_FEncryptionMethod as TElXMLEncryptionMethodType; 
			
			object o_FCipherData = FCipherData;
			TSBUtils.FreeAndNil( ref o_FCipherData );
			FCipherData = o_FCipherData as TElXMLCipherData; 
			
			object o_FKeyInfo = FKeyInfo;
			TSBUtils.FreeAndNil( ref o_FKeyInfo );
			FKeyInfo = o_FKeyInfo as TElXMLKeyInfo; 
			
			object o_FEncryptionProperties = FEncryptionProperties;
			TSBUtils.FreeAndNil( ref o_FEncryptionProperties );
			FEncryptionProperties = o_FEncryptionProperties as TElXMLEncryptionProperties; 
			
		}
		
		/// <summary>
		/// True only when every attribute is null or empty and every child part is either absent or
		/// reports itself empty. A part created merely by reading its property therefore still
		/// counts as empty.
		/// </summary>
		public virtual bool IsEmpty()
		{
			return (FID == null || FID.Length == 0) && (FType == null || FType.Length == 0) && (FMimeType == null || FMimeType.Length == 0) && (FEncoding == null || FEncoding.Length == 0) && (FEncryptionMethod == null || FEncryptionMethod.IsEmpty()) && (FCipherData == null || FCipherData.IsEmpty()) && (FKeyInfo == null || FKeyInfo.IsEmpty()) && (FEncryptionProperties == null || FEncryptionProperties.IsEmpty());
		}
		
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			TElXMLEncryptedType __self = this;
			// Runs before the null check, so passing null leaves the object cleared and then
			// throws.
			Clear();
			if (Element == null)
			{
				throw new SBXMLDefs.EElXMLEncryptedDataStructureError("No XML element available.");
			}
			// The local name must match FName, and either the namespace or the prefix must match.
			// An element with prefix "xenc" passes whatever its namespace is.
			if (Element.LocalName != FName || (Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#" && Element.Prefix != "xenc"))
			{
				throw new SBXMLDefs.EElXMLEncryptedDataStructureError("Invalid XML element.");
			}
			FXMLElement = Element;
			FID = Element["Id"];
			FType = Element["Type"];
			FMimeType = Element["MimeType"];
			FEncoding = Element["Encoding"];
			TElXMLDOMElement e = TSBXMLSec.FindChildElementEnc(Element,"EncryptionMethod");
			if (e != null)
			{
				// Going through the property creates the part only when the child element is
				// present.
				__self.EncryptionMethod.LoadFromXML(e);
			}
			e = TSBXMLSec.FindChildElementSig(Element,"KeyInfo");
			if (e != null)
			{
				__self.KeyInfo.LoadFromXML(e);
			}
			e = TSBXMLSec.FindChildElementEnc(Element,"CipherData");
			if (e != null)
			{
				__self.CipherData.LoadFromXML(e);
			}
			e = TSBXMLSec.FindChildElementEnc(Element,"EncryptionProperties");
			if (e != null)
			{
				((SBXMLSec.TElXMLProperties)(__self.EncryptionProperties)).LoadFromXML(e);
			}
		}  
		
		/// <summary>
		/// Children are written in a fixed order: EncryptionMethod, KeyInfo, CipherData,
		/// EncryptionProperties. A formatter, when given, appends each part itself; otherwise each
		/// part's own SaveToXML output is appended.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
			{
				throw new SBXMLDefs.EElXMLEncryptionError("No XML document available.");
			}
			TElXMLDOMElement e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", FName);
			FXMLElement = e;
			// Null and empty strings are treated alike, so neither produces an attribute.
			if (FID != null && FID.Length > 0)
			{
				e["Id"] = FID;
			}
			if (FType != null && FType.Length > 0)
			{
				e["Type"] = FType;
			}
			if (FMimeType != null && FMimeType.Length > 0)
			{
				e["MimeType"] = FMimeType;
			}
			if (FEncoding != null && FEncoding.Length > 0)
			{
				e["Encoding"] = FEncoding;
			}
			try
			{
				// Parts that are null or report IsEmpty are skipped, so parts created only by
				// reading their properties are not written.
				if (FEncryptionMethod != null && !FEncryptionMethod.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement(e, FEncryptionMethod, Document);
					}
					else
					{
						e.AppendChild(FEncryptionMethod.SaveToXML(Document));
					}
				}
				if (FKeyInfo != null && !FKeyInfo.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement(e, FKeyInfo, Document);
					}
					else
					{
						e.AppendChild(FKeyInfo.SaveToXML(Document));
					}
				}
				if (FCipherData != null && !FCipherData.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement(e, FCipherData, Document);
					}
					else
					{
						e.AppendChild(FCipherData.SaveToXML(Document));
					}
				}
				if (FEncryptionProperties != null && !FEncryptionProperties.IsEmpty())
				{
					if (Formatter != null)
					{
						Formatter.AppendElement(e, FEncryptionProperties, Document);
					}
					else
					{
						e.AppendChild(FEncryptionProperties.SaveToXML(Document));
					}
				}
			}
			catch  
			{
				// The partly built element is freed before rethrowing, so the caller gets no
				// element on failure.
				object o_e = e;
				TSBUtils.FreeAndNil( ref o_e );
				e = o_e as TElXMLDOMElement;
				throw ;
			}
			return e;			
		}  
		#endregion
		
		#region Properties
		public TElXMLEncryptionMethodType EncryptionMethod
		{
			get
			{
				TElXMLEncryptedType __self = this;
				return __self.GetEncryptionMethod();
			}
		    set
		    {
		        // The assigned object replaces the field; from then on Clear and Dispose free it.
		        FEncryptionMethod = value;
		    }
		}
		
		public TElXMLCipherData CipherData
		{
			get
			{
				TElXMLEncryptedType __self = this;
				return __self.GetCipherData();
			}
		    set
		    {
		        FCipherData = value;
		    }
		}
		
		public TElXMLKeyInfo KeyInfo
		{
			get
			{
				TElXMLEncryptedType __self = this;
				return __self.GetKeyInfo();
			}
		    set
		    {
		        FKeyInfo = value;
		    }
		}
		
		public TElXMLEncryptionProperties EncryptionProperties
		{
			get
			{
				TElXMLEncryptedType __self = this;
				return __self.GetEncryptionProperties();
			}
		    set
		    {
		        FEncryptionProperties = value;
		    }
		}
		
		public string ID
		{
			get
			{
				return this.FID;
			}
		    set
		    {
		        FID = value;
		    }
		}
		
		/// <summary>
		/// Backs the "Type" attribute.
		/// </summary>
		public string DataType
		{
			get
			{
				return this.FType;
			}
		    set
		    {
		        FType = value;
		    }
		}
		
		public string MimeType
		{
			get
			{
				return this.FMimeType;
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
				return this.FEncoding;
			}

		    set
		    {
		        FEncoding = value;
		    }

		}
		
		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return this.FCryptoProviderManager;
			}

		    set
		    {
		        FCryptoProviderManager = value;
		    }

		}
		#endregion
		
	}
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLEncryptedData : TElXMLEncryptedType
	{
		protected internal TElXMLEncryptedKey FEncryptedKey;
		protected internal string FEncryptionPrefix;
		protected internal string FSignaturePrefix;
		

		public TElXMLEncryptedData() : base()
		{
			// Sets the element name the base load and save check and write, and the prefix strings
			// that SaveToXML hands to AddPrefixes.
			FName = "EncryptedData";
			FEncryptionPrefix = "#default xenc";
			FSignaturePrefix = "ds";
		}     
		
		
		protected internal TElXMLEncryptedKey GetEncryptedKey()
		{
			if (FEncryptedKey == null)
			{
				FEncryptedKey = new TElXMLEncryptedKey();
				FEncryptedKey.CryptoProviderManager = this.FCryptoProviderManager;
			}
			return this.FEncryptedKey;
		}

		#region Destructor
        /// <summary>
        /// Frees the encrypted key before the base frees the shared parts.
        /// </summary>
        public override void Dispose()
		{
			object o_FEncryptedKey = FEncryptedKey;
			TSBUtils.FreeAndNil( ref o_FEncryptedKey );
			FEncryptedKey = o_FEncryptedKey as TElXMLEncryptedKey; 
			
			base.Dispose();
		}
		#endregion
		
		#region Methods
		public override void Clear()
		{
			// Frees the key first, then the base clears the rest.
			object o_FEncryptedKey = FEncryptedKey;
			TSBUtils.FreeAndNil( ref o_FEncryptedKey );
			FEncryptedKey = o_FEncryptedKey as TElXMLEncryptedKey; 
			
			base.Clear();
		}
		
		public override bool IsEmpty()
		{
			bool Result = base.IsEmpty();
			return Result && (FEncryptedKey == null || FEncryptedKey.IsEmpty());
		}
		
		
		/// <summary>
		/// base.LoadFromXML calls the virtual Clear, which here frees FEncryptedKey, so the field
		/// is null when the KeyInfo scan starts.
		/// </summary>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			TElXMLEncryptedData __self = this;
			base.LoadFromXML(Element);
			if (FKeyInfo != null)
			{
				int I = FKeyInfo.Count - 1;
				for (int J = 0; J <= I; J++)
				{
					// Only key info nodes that wrap a raw DOM node are inspected for an
					// EncryptedKey.
					if (FKeyInfo[J] is TElXMLKeyInfoNode)
					{
						SBXMLCore.TElXMLDOMNode Node = (FKeyInfo[J] as TElXMLKeyInfoNode).Value;
						if (Node.NodeType == SBXMLCore.TElXMLNodeType.Element && Node.LocalName == "EncryptedKey" && (Node.NamespaceURI == "http://www.w3.org/2001/04/xmlenc#" || Node.Prefix == "xenc"))
						{
							__self.EncryptedKey.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
							FKeyInfo.Delete(J);
							break;
						}
					}
				}
			}
			// Still null only if no EncryptedKey was found inside KeyInfo; a direct child
			// EncryptedKey is tried next.
			if (FEncryptedKey == null)
			{
				TElXMLDOMElement e = TSBXMLSec.FindChildElementEnc(Element,"EncryptedKey");
				if (e != null)
				{
					__self.EncryptedKey.LoadFromXML(e);
				}
			}
		}  
		
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLEncryptedData __self = this;
			TElXMLDOMElement EncryptedDataElement = base.SaveToXML(Document,Formatter);
			// Both namespaces get their prefixes after the base has built the element, so the base
			// output uses the defaults until this point.
			TSBXMLUtils.AddPrefixes(EncryptedDataElement,FEncryptionPrefix,"http://www.w3.org/2001/04/xmlenc#");
			TSBXMLUtils.AddPrefixes(EncryptedDataElement,FSignaturePrefix,"http://www.w3.org/2000/09/xmldsig#");
			if (FEncryptedKey != null)
			{
				try
				{
					TElXMLDOMElement KeyInfoElement = TSBXMLSec.FindChildElementSig(EncryptedDataElement,"KeyInfo");
					// The base omits KeyInfo when it is null or empty. The KeyInfo property then
					// creates it on demand so the key has a parent to go into.
					if (KeyInfoElement == null)
					{
						// KeyInfo is inserted before CipherData to keep their order. For example,
						// an element with EncryptionMethod and CipherData becomes
						// EncryptionMethod, KeyInfo, CipherData; KeyInfo is appended only when
						// there is no CipherData.
						TElXMLDOMElement CipherDataElement = TSBXMLSec.FindChildElementEnc(EncryptedDataElement,"CipherData");
						if (CipherDataElement != null)
						{
							if (Formatter != null)
							{
								Formatter.InsertBefore(EncryptedDataElement, CipherDataElement, __self.KeyInfo, Document);
							}
							else
							{
								KeyInfoElement = __self.KeyInfo.SaveToXML(Document);
								EncryptedDataElement.InsertBefore(KeyInfoElement, CipherDataElement);
							}
						}
						else
						{
							if (Formatter != null)
							{
								Formatter.AppendElement(EncryptedDataElement, __self.KeyInfo, Document);
							}
							else
							{
								KeyInfoElement = __self.KeyInfo.SaveToXML(Document);
								EncryptedDataElement.AppendChild(KeyInfoElement);
							}
						}
					}
					if (Formatter != null)
					{
						// the formatter's InsertBefore gives no element back
						if (KeyInfoElement == null)
							KeyInfoElement = TSBXMLSec.FindChildElementSig(EncryptedDataElement,"KeyInfo");
						// Push and Pop bracket the append so the formatter treats
						// EncryptedDataElement as the enclosing level while KeyInfo receives the
						// key.
						Formatter.Push(EncryptedDataElement);
						Formatter.AppendElement(KeyInfoElement, FEncryptedKey, Document);
						Formatter.Pop();
					}
					else
					{
						// Reached only without a formatter, and then KeyInfoElement was either
						// found above or created by the KeyInfo save.
						KeyInfoElement.AppendChild(FEncryptedKey.SaveToXML(Document));
					}
				}
				catch  
				{
					// Frees the whole EncryptedData element, including anything the base already
					// built.
					object o_EncryptedDataElement = EncryptedDataElement;
					TSBUtils.FreeAndNil( ref o_EncryptedDataElement );
					EncryptedDataElement = o_EncryptedDataElement as TElXMLDOMElement;
					throw ;
				}
			}
			return EncryptedDataElement;			
		}  
		#endregion
		
		#region Properties
		public string EncryptionPrefix
		{
			get
			{
				return this.FEncryptionPrefix;
			}

		    set
		    {
		        FEncryptionPrefix = value;
		    }

		}
		
		public string SignaturePrefix
		{
			get
			{
				return this.FSignaturePrefix;
			}

		    set
		    {
		        FSignaturePrefix = value;
		    }

		}
		
		public TElXMLEncryptedKey EncryptedKey
		{
			get
			{
				TElXMLEncryptedData __self = this;
				return __self.GetEncryptedKey();
			}

		    set
		    {
		        FEncryptedKey = value;
		    }

		}
		#endregion
		
	}
}
