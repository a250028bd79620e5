/*
 * Represents the XAdES signed, unsigned and qualifying property containers, plus references to
 * qualifying properties and a list of them, and converts each between objects and a DOM tree.
 * Every element class follows one cycle: LoadFromXML clears the object, checks the element's name
 * and namespace, keeps the element in FXMLElement and hands matching children to child objects
 * that the property getters create on demand. SaveToXML builds a fresh element, writes attributes
 * and appends only non-empty children, through the formatter when one is given. Each class has a
 * singleton MetaClass that reports its type and builds instances.
 */
using System;
using System.Collections;
using SBRDN;
using SBUtils;
using SBX509;
using SBXMLAdESIntf;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBXMLTransform;
using SBXMLUtils;
using Exception = System.Exception;

namespace SBXMLAdES
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class TElXMLSignedProperties : TElXMLAdESElement
    {
        /// <summary>
        /// Value of the Id attribute; when null or empty, SaveToXML writes no Id and IsEmpty treats
        /// it as absent.
        /// </summary>
        protected string FID;
        /// <summary>
        /// Created lazily by GetSignedSignatureProperties and released by Clear; IsEmpty and
        /// SaveToXML read this field directly, so checking emptiness or saving never creates the
        /// block.
        /// </summary>
        protected TElXMLSignedSignatureProperties FSignedSignatureProperties;
        protected TElXMLSignedDataObjectProperties FSignedDataObjectProperties;

        /// <summary>
        /// Lazy getter behind SignedDataObjectProperties: the first read builds a child with this
        /// object's version, and later reads return that same instance until Clear releases it.
        /// </summary>
        protected TElXMLSignedDataObjectProperties GetSignedDataObjectProperties()
        {
            if (FSignedDataObjectProperties == null)
            {
                FSignedDataObjectProperties = new TElXMLSignedDataObjectProperties(FVersion);
            }
            
			return FSignedDataObjectProperties;
        }

        protected TElXMLSignedSignatureProperties GetSignedSignatureProperties()
        {
            if (FSignedSignatureProperties == null)
            {
                FSignedSignatureProperties = new TElXMLSignedSignatureProperties(FVersion);
            }
            
			return FSignedSignatureProperties;
        }

        /// <summary>
        /// Both child blocks stay unset here and are created only when their properties are first
        /// read.
        /// </summary>
        public TElXMLSignedProperties(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
            return;
        }

        /// <summary>
        /// Resets to the state of a new object. Each child is copied to an object local because the
        /// release helper takes an object by reference, and whatever the local holds afterwards is
        /// cast back into the field, so the next property read builds a fresh child.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            FID = "";
            object obj = FSignedSignatureProperties;
            SBUtils.__Global.FreeAndNil(ref obj);
            FSignedSignatureProperties = obj as TElXMLSignedSignatureProperties;
            obj = FSignedDataObjectProperties;
            SBUtils.__Global.FreeAndNil(ref obj);
            FSignedDataObjectProperties = obj as TElXMLSignedDataObjectProperties;
        }

        /// <summary>
        /// Empty only when there is no Id and each child block is either absent or reports itself
        /// empty; for example an object whose only content is an Id of "SP1" is not empty, so a
        /// parent still writes it.
        /// </summary>
        public override bool IsEmpty()
        {
			return (string.IsNullOrEmpty(FID) && (this.FSignedSignatureProperties != null?this.FSignedSignatureProperties.IsEmpty():true)) && (this.FSignedDataObjectProperties != null?this.FSignedDataObjectProperties.IsEmpty():true);
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            // Parsing starts from Clear, so values from an earlier load never survive, even when
            // the element is then rejected by the checks below.
            this.Clear();

            if (Element == null)
            {
                throw new EElXMLAdESError("No XML element available.");
            }

			// The local name is compared case-insensitively against FName, but the namespace URI
			// must equal FNamespaceURI exactly.
			if (!(Element is TElXMLDOMElement) || (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(this.FName)) || (Element.NamespaceURI != this.FNamespaceURI))
            {
                throw new EElXMLAdESError("Invalid XML element.");
            }

            // The source element is stored before the children are parsed, so it stays set even if
            // a child's LoadFromXML throws.
            this.FXMLElement = Element;
            this.FID = Element["Id"];
            // Children are searched by name in the XAdES namespace; the child object is created
            // through the property getter only when its element is found, so a missing child
            // leaves the field null.
            TElXMLDOMElement t = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignedSignatureProperties", this.FNamespaceURI);
            if (t != null)
            {
                this.SignedSignatureProperties.LoadFromXML(t);
            }
            t = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignedDataObjectProperties", this.FNamespaceURI);
            if (t != null)
            {
                SignedDataObjectProperties.LoadFromXML(t);
            }
        }

        /// <summary>
        /// Builds a new element rather than reusing FXMLElement and then points FXMLElement at it;
        /// the signature-level block is appended before the data-object block, which fixes the
        /// child order.
        /// </summary>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMElement result;

            if (Document == null)
            {
                throw new EElXMLAdESError("No XML document available.");
            }

            TElXMLDOMElement el = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = el;
			if (!string.IsNullOrEmpty(FID))
            {
                el["Id"] = FID;
            }
            TElXMLDOMElement p;
			// Absent or empty blocks are left out. With a formatter, the block is handed to it
			// along with the parent and document to append; without one, the block serializes
			// itself and is appended directly.
			if ((FSignedSignatureProperties != null) && (!FSignedSignatureProperties.IsEmpty()))
            {
                if (Formatter != null)
                {
                    Formatter.AppendElement(el, FSignedSignatureProperties, Document);
                }
                else
                {
                    p = FSignedSignatureProperties.SaveToXML(Document);
                    el.AppendChild(p);
                }
            }
            if ((FSignedDataObjectProperties != null) && (!FSignedDataObjectProperties.IsEmpty()))
            {
                if (Formatter != null)
                {
                    Formatter.AppendElement(el, FSignedDataObjectProperties, Document);
                }
                else
                {
                    p = FSignedDataObjectProperties.SaveToXML(Document);
                    el.AppendChild(p);
                }
            }
            result = el;
            
            return result;
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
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

        /// <summary>
        /// Reading creates the block on demand; the setter stores the given object as is, and
        /// storing null makes the next read build a new empty block.
        /// </summary>
        public TElXMLSignedSignatureProperties SignedSignatureProperties
        {
            get
            {
                return GetSignedSignatureProperties();
            }

            set
            {
                FSignedSignatureProperties = value;
            }
        }

        public TElXMLSignedDataObjectProperties SignedDataObjectProperties
        {
            get
            {
                return GetSignedDataObjectProperties();
            }

            set
            {
                FSignedDataObjectProperties = value;
            }
        }
        #region MetaClass
        /// <summary>
        /// Singleton descriptor used to get the runtime type and to create instances without naming
        /// the class; only the three-argument factory overrides the base, so the shorter overloads
        /// are visible only through this nested type.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass() 
	        {}

            /// <summary>
            /// Shared descriptor returned by both GetMetaClass and Instance.
            /// </summary>
            internal static readonly MetaClass instance = new MetaClass();

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLSignedProperties);
                }
            }

            /// <summary>
            /// Code holding only a base TElXMLAdESElement.MetaClass reference gets an instance of
            /// this concrete class through this override.
            /// </summary>
            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLSignedProperties(AVersion, AName, SupportedV141);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLSignedProperties(AVersion, AName);
            }

            public object @new(short AVersion)
            {
                return new TElXMLSignedProperties(AVersion);
            }
        }
        #endregion
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class TElXMLUnsignedProperties : TElXMLAdESElement
    {
        protected string FID;
        protected TElXMLUnsignedSignatureProperties FUnsignedSignatureProperties;
        /// <summary>
        /// Unlike the lazy signature-level block, this list is created once in the constructor and
        /// only emptied by Clear, so UnsignedDataObjectProperties never returns null.
        /// </summary>
        protected TElXMLAnyTypeList FUnsignedDataObjectProperties;
        
		protected TElXMLUnsignedSignatureProperties GetUnsignedSignatureProperties()
        {
            if (FUnsignedSignatureProperties == null)
            {
                FUnsignedSignatureProperties = new TElXMLUnsignedSignatureProperties(FVersion);
            }
            
			return FUnsignedSignatureProperties;
        }

        public TElXMLUnsignedProperties(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
            // Id starts as an empty string and the list exists from the start; only the
            // signature-level block is built on demand.
            FID = "";
            FUnsignedDataObjectProperties = new TElXMLAnyTypeList();
        }

        /// <summary>
        /// Releases the signature-level block but keeps the list object and only empties it, so a
        /// caller holding the list sees it emptied rather than replaced.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            FID = "";

			object obj = FUnsignedSignatureProperties;
			SBUtils.__Global.FreeAndNil(ref obj);
            FUnsignedSignatureProperties = obj as TElXMLUnsignedSignatureProperties;
            FUnsignedDataObjectProperties.Clear();
        }

        public override bool IsEmpty()
        {
			// Any entry in the list makes the block non-empty, even when the Id and the
			// signature-level block are empty.
			return (string.IsNullOrEmpty(FID) && (this.FUnsignedSignatureProperties != null?this.FUnsignedSignatureProperties.IsEmpty():true)) && (this.FUnsignedDataObjectProperties.Count == 0);
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            this.Clear();

            if (Element == null)
            {
                throw new EElXMLAdESError("No XML element available.");
            }

			if (!(Element is TElXMLDOMElement) || (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(this.FName)) || (Element.NamespaceURI != this.FNamespaceURI))
            {
                throw new EElXMLAdESError("Invalid XML element.");
            }

            this.FXMLElement = Element;
            this.FID = Element["Id"];
            TElXMLDOMElement t = SBXMLSec.__Global.FindChildElementXAdES(Element, "UnsignedSignatureProperties", this.FNamespaceURI);
			if (t != null)
            {
                UnsignedSignatureProperties.LoadFromXML(t);
            }
            t = SBXMLSec.__Global.FindChildElementXAdES(Element, "UnsignedDataObjectProperties", this.FNamespaceURI);
			if (t != null)
            {
                // Only direct children are scanned: element nodes (node type 1) whose local name
                // is unsigneddataobjectproperty in any letter case are parsed, while text,
                // comments and other elements are skipped; the namespace of these children is not
                // compared.
                TElXMLDOMNode node = t.FirstChild;
                
				while (node != null)
                {
                    if ((node.NodeType == 1)  && SBUtils.__Global.LowerCase(node.LocalName) == "unsigneddataobjectproperty")
                    {
                        // An entry joins the list only after it loads; if loading throws, the new
                        // object is released and the exception passes on, while entries added
                        // before it remain in the list.
                        TElXMLUnsignedDataObjectProperty udop = new TElXMLUnsignedDataObjectProperty(FVersion);
						try
						{
                            udop.LoadFromXML(node as TElXMLDOMElement);
                            this.FUnsignedDataObjectProperties.Add(udop);
                        }
						catch
						{
                            object obj = udop;
                            SBUtils.__Global.FreeAndNil(ref obj);
                            udop = obj as TElXMLUnsignedDataObjectProperty;
                            throw;
                        }
                    }

                    node = node.NextSibling;
                }
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMElement result;

            if (Document == null)
            {
                throw new EElXMLAdESError("No XML document available.");
            }

            TElXMLDOMElement el = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = el;
			if (!string.IsNullOrEmpty(FID))
            {
                el["Id"] = FID;
            }

			TElXMLDOMElement o;
			// The signature-level block is written when it exists and either holds content or has
			// a XAdES form other than plain XAdES, BES or EPES; so an empty block with any other
			// form is still emitted, while an empty block of those three forms is omitted.
			if ((FUnsignedSignatureProperties != null) && (((FUnsignedSignatureProperties.XAdESForm != __Global.XAdES) && (FUnsignedSignatureProperties.XAdESForm != __Global.XAdES_BES) && (FUnsignedSignatureProperties.XAdESForm != __Global.XAdES_EPES)) || (!FUnsignedSignatureProperties.IsEmpty())))
            {
                if (Formatter != null)
                {
                    Formatter.AppendElement(el, FUnsignedSignatureProperties, Document);
                }
                else
                {
                    o = FUnsignedSignatureProperties.SaveToXML(Document);
                    el.AppendChild(o);
                }
            }
            // The wrapper element is created only when the list has entries, so an empty list
            // writes nothing.
            if (FUnsignedDataObjectProperties.Count > 0)
            {
                o = Document.CreateElementNS(FNamespaceURI, "UnsignedDataObjectProperties");
                if (Formatter != null)
                {
                    // Push makes el the formatter's current parent while the entries go into o,
                    // which is still detached; Pop below undoes it before o itself is appended to
                    // el, so the two calls must stay paired.
                    Formatter.Push(el);
                }
                int count = FUnsignedDataObjectProperties.Count;
				for (int i = 0; i < count; i++)
                {
                    // The entry's name is overwritten before writing, so every output element is
                    // named UnsignedDataObjectProperty whatever name the entry was created or
                    // loaded with.
                    FUnsignedDataObjectProperties[i].FName = "UnsignedDataObjectProperty";
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(o, FUnsignedDataObjectProperties[i], Document);
                    }
                    else
                    {
                        TElXMLDOMElement p = FUnsignedDataObjectProperties[i].SaveToXML(Document);
                        o.AppendChild(p);
                    }
                }
				if (Formatter != null)
                {
                    Formatter.Pop();
					Formatter.AppendElement(el, o);
                }
                else
                {
                    el.AppendChild(o);
                }
            }
            result = el;
            
			return result;
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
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

        /// <summary>
        /// Same on-demand creation as on the signed side; setting null makes the next read build an
        /// empty block.
        /// </summary>
        public TElXMLUnsignedSignatureProperties UnsignedSignatureProperties
        {
            get
            {
                return GetUnsignedSignatureProperties();
            }

            set
            {
                FUnsignedSignatureProperties = value;
            }
		}
        /// <summary>
        /// Read-only: the list instance is fixed for the object's lifetime, and callers add or
        /// remove entries on it directly.
        /// </summary>
        public TElXMLAnyTypeList UnsignedDataObjectProperties
        {
            get
            {
                return FUnsignedDataObjectProperties;
            }
        }
        #region MetaClass
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass() 
	        {}

            internal static readonly MetaClass instance = new MetaClass();

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLUnsignedProperties);
                }
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLUnsignedProperties(AVersion, AName, SupportedV141);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLUnsignedProperties(AVersion, AName);
            }

            public object @new(short AVersion)
            {
                return new TElXMLUnsignedProperties(AVersion);
            }
        }
        #endregion
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class TElXMLQualifyingProperties : TElXMLAdESElement
    {
        protected string FID;
        /// <summary>
        /// Target attribute value; it is read on load, always written on save and counts as content
        /// in IsEmpty.
        /// </summary>
        protected string FTarget;
        /// <summary>
        /// Built lazily by GetSignedProperties with this object's version and released by Clear.
        /// </summary>
        protected TElXMLSignedProperties FSignedProperties;
        protected TElXMLUnsignedProperties FUnsignedProperties;
        /// <summary>
        /// Prefix under which SaveToXML declares the XAdES namespace on the root element; the
        /// constructor sets it to "#default".
        /// </summary>
        protected string FXAdESPrefix;
        /// <summary>
        /// Prefix for the version 1.4.1 namespace, declared only when FVersion is
        /// TSBXAdESVersion.xv1_4_1.
        /// </summary>
        protected string FXAdESv141Prefix;
        
		protected TElXMLSignedProperties GetSignedProperties()
        {
            if (FSignedProperties == null)
            {
                FSignedProperties = new TElXMLSignedProperties(FVersion);
            }
            
			return FSignedProperties;
        }

        protected TElXMLUnsignedProperties GetUnsignedProperties()
        {
            if (FUnsignedProperties == null)
            {
                FUnsignedProperties = new TElXMLUnsignedProperties(FVersion);
            }
            return FUnsignedProperties;
        }

        /// <summary>
        /// Only the two prefixes receive values here; Id, Target and both child blocks stay unset
        /// until loaded, assigned or read through a property.
        /// </summary>
        public TElXMLQualifyingProperties(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
            FXAdESPrefix = "#default";
            FXAdESv141Prefix = "xadesv141";
        }

        /// <summary>
        /// The two prefixes are not reset, so custom prefixes survive both Clear and LoadFromXML.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            FID = "";
            FTarget = "";
            object obj = FSignedProperties;
            SBUtils.__Global.FreeAndNil(ref obj);
            FSignedProperties = obj as TElXMLSignedProperties;
            obj = FUnsignedProperties;
            SBUtils.__Global.FreeAndNil(ref obj);
            FUnsignedProperties = obj as TElXMLUnsignedProperties;
        }

        public override bool IsEmpty()
        {
			bool noAttributes = string.IsNullOrEmpty(FID) && string.IsNullOrEmpty(FTarget);
			// An element carrying only a Target, with no Id and no property blocks, is therefore
			// not empty.
			return (noAttributes && (this.FSignedProperties != null?this.FSignedProperties.IsEmpty():true)) && (this.FUnsignedProperties != null?this.FUnsignedProperties.IsEmpty():true);
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            this.Clear();

            if (Element == null)
            {
                throw new EElXMLAdESError("No XML element available.");
            }

			if (!(Element is TElXMLDOMElement) || (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(this.FName)) || (Element.NamespaceURI != this.FNamespaceURI))
            {
                throw new EElXMLAdESError("Invalid XML element.");
            }

            this.FXMLElement = Element;
            // Id and Target come from attributes; the prefixes are not read back from the element
            // and keep their current values.
            this.FID = Element["Id"];
            this.FTarget = Element["Target"];
            TElXMLDOMElement t = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignedProperties", this.FNamespaceURI);
            if (t != null)
            {
                this.SignedProperties.LoadFromXML(t);
            }
            t = SBXMLSec.__Global.FindChildElementXAdES(Element, "UnsignedProperties", this.FNamespaceURI);
            if (t != null)
            {
                UnsignedProperties.LoadFromXML(t);
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMElement result;

            if (Document == null)
            {
                throw new EElXMLAdESError("No XML document available.");
            }
            TElXMLDOMElement el = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = el;
            // Prefix declarations go on the root before any child is attached, so nested elements
            // can use the declared prefixes.
            SBXMLUtils.__Global.AddPrefixes(el, FXAdESPrefix, FNamespaceURI);
            // The extra 1.4.1 namespace is declared only for that version; other versions get just
            // the main XAdES declaration.
            if (FVersion == TSBXAdESVersion.xv1_4_1)
            {
                SBXMLUtils.__Global.AddPrefixes(el, FXAdESv141Prefix, "http://uri.etsi.org/01903/v1.4.1#");
            }
            // Written unconditionally, so an empty Target still produces the attribute, whereas Id
            // is added only when set.
            el["Target"] = FTarget;
			if (!string.IsNullOrEmpty(FID))
            {
                el["Id"] = FID;
            }
            TElXMLDOMElement p;
			// Signed block precedes the unsigned block; each is skipped when absent or empty, so a
			// freshly cleared object saves as a bare root carrying only its attributes.
			if ((FSignedProperties != null) && (!FSignedProperties.IsEmpty()))
            {
                if (Formatter != null)
                {
                    Formatter.AppendElement(el, FSignedProperties, Document);
                }
                else
                {
                    p = FSignedProperties.SaveToXML(Document);
                    el.AppendChild(p);
                }
            }
            if ((FUnsignedProperties != null) && (!FUnsignedProperties.IsEmpty()))
            {
                if (Formatter != null)
                {
                    Formatter.AppendElement(el, FUnsignedProperties, Document);
                }
                else
                {
                    p = FUnsignedProperties.SaveToXML(Document);
                    el.AppendChild(p);
                }
            }
            result = el;
            
			return result;
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        public string XAdESPrefix
        {
            get
            {
                return FXAdESPrefix;
            }

            set
            {
                FXAdESPrefix = value;
            }
        }

        public string XAdESv141Prefix
        {
            get
            {
                return FXAdESv141Prefix;
            }

            set
            {
                FXAdESv141Prefix = value;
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

        public string Target
        {
            get
            {
                return FTarget;
            }

            set
            {
                FTarget = value;
            }
        }

        public TElXMLSignedProperties SignedProperties
        {
            get
            {
                return GetSignedProperties();
            }

            set
            {
                FSignedProperties = value;
            }
        }

        public TElXMLUnsignedProperties UnsignedProperties
        {
            get
            {
                return GetUnsignedProperties();
            }

            set
            {
                FUnsignedProperties = value;
            }
        }
        #region MetaClass
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass() 
	        {}

            internal static readonly MetaClass instance = new MetaClass();

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLQualifyingProperties); 
                }
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLQualifyingProperties(AVersion, AName, SupportedV141);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLQualifyingProperties(AVersion, AName);
            }

            public object @new(short AVersion)
            {
                return new TElXMLQualifyingProperties(AVersion);
            }
        }
        #endregion
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class TElXMLQualifyingPropertiesReference : TElXMLAdESElement
    {
        protected string FID;
        /// <summary>
        /// URI attribute value; SaveToXML always writes it, even when empty.
        /// </summary>
        protected string FURI;
        /// <summary>
        /// Created once in the constructor and only emptied by Clear, so TransformChain never
        /// returns null.
        /// </summary>
        protected TElXMLTransformChain FTransformChain;
        /// <summary>
        /// DOM element kept for callers; Clear resets it to null, but LoadFromXML, SaveToXML and
        /// IsEmpty neither read nor fill it.
        /// </summary>
        protected TElXMLDOMElement FQualifyingProperties;

        public TElXMLQualifyingPropertiesReference(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
            // The chain is built with the namespace value current at construction and is reused
            // for the object's whole life.
            FTransformChain = new TElXMLTransformChain(FNamespaceURI);
        }

        public override void Clear()
        {
            base.Clear();

            this.FID = "";
            this.FURI = "";
            this.FTransformChain.Clear();
            this.FQualifyingProperties = null;
        }

        public override bool IsEmpty()
        {
			// Empty only when Id, URI and the transform chain are all empty; FQualifyingProperties
			// plays no part.
			bool noAttributes = string.IsNullOrEmpty(FID) && string.IsNullOrEmpty(FURI);
			return noAttributes && (this.FTransformChain.Count == 0);
        }
		
		public override void LoadFromXML(TElXMLDOMElement Element)
        {
            this.Clear();

            if (Element == null)
            {
                throw new EElXMLAdESError("No XML element available.");
            }

            if (!(Element is TElXMLDOMElement) || (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(this.FName)) || (Element.NamespaceURI != this.FNamespaceURI))
            {
                throw new EElXMLAdESError("Invalid XML element.");
            }

            this.FXMLElement = Element;
            this.FID = Element["Id"];
            this.FURI = Element["URI"];
            // Transforms is searched in the namespace given by FNamespaceURI; if it is missing,
            // the chain stays empty from the Clear above.
            TElXMLDOMElement Transforms = SBXMLSec.__Global.FindChildElementXAdES(Element, "Transforms", this.FNamespaceURI);
            if (Transforms != null)
            {
                this.FTransformChain.LoadFromXML(Transforms);
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMElement result;

            if (Document == null)
            {
                throw new EElXMLAdESError("No XML document available.");
            }

            TElXMLDOMElement el = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = el;

            // Declares FNamespaceURI as the default namespace through an explicit xmlns attribute
            // on the new element.
            el.SetAttributeNS("", "xmlns", FNamespaceURI);

            el["URI"] = FURI;
			if (!string.IsNullOrEmpty(FID))
            {
                el["Id"] = FID;
            }
            TElXMLDOMElement p;
			// The transform chain is written whether or not it holds transforms, unlike the
			// optional children of the other classes; on the path without a formatter, the chain's
			// two-argument SaveToXML receives the formatter value, which is null there.
			if (Formatter != null)
            {
                Formatter.AppendElement(el, FTransformChain, Document);
            }
			else
            {
                p = FTransformChain.SaveToXML(Document, Formatter);
                el.AppendChild(p);
            }

            result = el;
            return result;
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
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

        public string URI
        {
            get
            {
                return FURI;
            }

            set
            {
                FURI = value;
            }
        }

        public TElXMLTransformChain TransformChain
        {
            get
            {
                return FTransformChain;
            }
        }
		
		public TElXMLDOMElement QualifyingProperties
        {
            get
            {
                return FQualifyingProperties;
            }

            set
            {
                FQualifyingProperties = value;
            }
        }
        #region MetaClass
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass() 
			{}

            internal static readonly MetaClass instance = new MetaClass();

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLQualifyingPropertiesReference);
                }
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLQualifyingPropertiesReference(AVersion, AName, SupportedV141);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLQualifyingPropertiesReference(AVersion, AName);
            }

            public object @new(short AVersion)
            {
                return new TElXMLQualifyingPropertiesReference(AVersion);
            }
        }
        #endregion
    }

    /// <summary>
    /// Ordered collection of reference objects backed by an ArrayList; it does not derive from the
    /// element base and has no XML load or save of its own.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TElXMLQualifyingPropertiesReferenceList 
    {
        protected ArrayList FQualifyingPropertiesRefs;
		
		protected int GetCount()
        {
            return FQualifyingPropertiesRefs.Count;
        }

        /// <summary>
        /// Indices outside 0..Count-1 raise EElXMLAdESError with the index in the message; for
        /// example, on a list of 2 entries index 2 fails with "Index out of bounds (2).".
        /// </summary>
        protected TElXMLQualifyingPropertiesReference GetQualifyingPropertiesRef(int Index)
        {
			TElXMLQualifyingPropertiesReference result;

            if ((Index >= 0) && (Index < Count))
            {
                result = FQualifyingPropertiesRefs[Index] as TElXMLQualifyingPropertiesReference;

            }
			else
            {
				throw new EElXMLAdESError((string.Format("Index out of bounds ({0})." , Index)));
			}
            return result;
        }

        public TElXMLQualifyingPropertiesReferenceList()
        {
            FQualifyingPropertiesRefs = new ArrayList();
        }

        /// <summary>
        /// Null is refused and reported as -1 instead of an index; otherwise the result is the
        /// ArrayList position, which equals the Count before the call.
        /// </summary>
        public int Add(TElXMLQualifyingPropertiesReference AQualifyingPropertiesRef)
        {
            int result;
            if (AQualifyingPropertiesRef != null)
            {
                result = FQualifyingPropertiesRefs.Add(AQualifyingPropertiesRef);
            }
			else
            {

				result = -1;
			}
            return result;
        }

        /// <summary>
        /// Goes straight to ArrayList.Insert, so Index may also equal Count to append, and an index
        /// outside 0..Count raises ArgumentOutOfRangeException rather than EElXMLAdESError.
        /// </summary>
        public void Insert(int Index, TElXMLQualifyingPropertiesReference AQualifyingPropertiesRef)
        {
            FQualifyingPropertiesRefs.Insert(Index, AQualifyingPropertiesRef);
        }

        /// <summary>
        /// Uses the same bounds rule and error as the indexer; the entry is only removed from the
        /// list, and the object itself is not released.
        /// </summary>
        public void Delete(int Index)
        {
            if ((Index >= 0) && (Index < Count))
            {
                FQualifyingPropertiesRefs.RemoveAt(Index);
            }
			else
            {
				throw new EElXMLAdESError((string.Format("Index out of bounds ({0})." , Index)));
			}
        }

        public void Clear()
        {
            FQualifyingPropertiesRefs.Clear();
        }

        public int Count
        {
            get
            {
                return GetCount();
            }
        }

        /// <summary>
        /// IndexerName sets the name under which the indexer is exposed to other .NET languages and
        /// COM; the indexer is get-only, so entries change only through Add, Insert, Delete and
        /// Clear.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("QualifyingPropertiesReference")]
        public TElXMLQualifyingPropertiesReference this[int Index]
        {
            get
            {
                return GetQualifyingPropertiesRef(Index);
            }
        }
    }
}
