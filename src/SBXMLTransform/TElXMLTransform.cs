/*
 * Abstract base for transforms applied to raw data or DOM nodes; subclasses implement the three
 * TransformData overloads and leave results in the TransformedData, TransformedNode or
 * TransformedNodes fields. A nested metaclass describes each transform kind. The constructor takes
 * the default algorithm URI from it, and LoadFromXML rejects any Algorithm attribute it does not
 * support, so each subclass needs its own GetMetaClass override. The base metaclass supports no
 * algorithm, has an empty default and throws from @new, and the static helpers always query that
 * base metaclass. SaveToXML writes an XML Signature Transform element that carries only the
 * Algorithm attribute.
 */
using SBUtils;
using SBXMLCore;
using System;
using System.Runtime.InteropServices;
using SBXMLDefs;
using SBXMLUtils;

namespace SBXMLTransform
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [ComVisible(true)]
    public abstract class TElXMLTransform : TElXMLCustomElement
    {
        protected internal string FTransformAlgorithmURI;
        protected internal TElSet FTransformProperties;

        protected internal byte[] FTransformedData;
        protected internal TElXMLDOMNode FTransformedNode;
        protected internal TElXMLDOMNodeList FTransformedNodes;

        protected internal TElXMLDOMNode FReferenceNode;
        protected internal TElXMLDOMNode[] FReferenceNodes;

        protected internal TElXMLDOMDocument FLoadedDocument;

        /// <summary>
        /// The three overloads take the input as raw bytes, as a single node with a reference node,
        /// or as a node list with reference nodes.
        /// </summary>
        public abstract short TransformData(byte[] Data);

        public abstract short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference);
        public abstract short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference);

        protected internal virtual void ClearData()
        {
            // Frees the result objects and the loaded document, but only detaches the reference
            // node and array without freeing them, leaving an empty array rather than null.
            SBUtils.__Global.SetLength(ref FTransformedData, 0);
            object tempObject = FTransformedNode;
            SBUtils.__Global.FreeAndNil(ref tempObject);
            FTransformedNode = tempObject as TElXMLDOMNode;

            object tempObject2 = FTransformedNodes;
            SBUtils.__Global.FreeAndNil(ref tempObject2);
            FTransformedNodes = tempObject2 as TElXMLDOMNodeList;

            FReferenceNode = null;
            FReferenceNodes = new TElXMLDOMNode[0];

            object tempObject3 = FLoadedDocument;
            SBUtils.__Global.FreeAndNil(ref tempObject3);
            FLoadedDocument = tempObject3 as TElXMLDOMDocument;
        }

        /// <summary>
        /// Returns null unless a subclass overrides it, so callers must handle a null clone.
        /// </summary>
        protected internal virtual TElXMLTransform Clone()
        {
            return null;
        }

        /// <summary>
        /// Returns false unless overridden, meaning this transform cannot be merged with the given
        /// one.
        /// </summary>
        protected internal virtual bool ConcatTransforms(TElXMLTransform Transform)
        {
            return false;
        }

        public TElXMLTransform()
            : base()
        {
            // GetMetaClass is virtual, so a subclass override runs here before the subclass
            // constructor body; such an override must not depend on subclass fields.
            FTransformAlgorithmURI = GetMetaClass().GetDefaultTransformAlgorithmURI();
            TElXMLTransform t = this;
            object[] ms = new object[0];
            t.FTransformProperties = (TElSet)ms;
        }

        public override void Clear()
        {
            base.Clear();
            // Resets the URI to "" rather than to the metaclass default; LoadFromXML then reads it
            // again from the element.
            FTransformAlgorithmURI = "";
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            Clear();
            if (Element == null)
            {
                throw new EElXMLTransformError("No XML element available.");
            }
            FXMLElement = Element;
            FTransformAlgorithmURI = Element["Algorithm"];
            // Uses the runtime type's metaclass; FXMLElement and the URI have already been stored
            // when this throws.
            if (!GetMetaClass().IsTransformAlgorithmSupported(FTransformAlgorithmURI))
            {
                throw new EElXMLTransformError("Bad transform algorithm.");
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
            {
                throw new EElXMLTransformError("No XML document available.");
            }
            TElXMLDOMElement result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Transform");
            FXMLElement = result;
            // Written even when the URI is "", for example after Clear.
            result["Algorithm"] = FTransformAlgorithmURI;
            return result;
        }

        public string TransformAlgorithmURI
        {
            get
            {
                return FTransformAlgorithmURI;
            }
            set
            {
                FTransformAlgorithmURI = value;
            }
        }

        public byte[] TransformedData
        {
            get
            {
                return FTransformedData;
            }
            set
            {
                FTransformedData = value;
            }
        }

        public TElXMLDOMNode TransformedNode
        {
            get
            {
                return FTransformedNode;
            }
            set
            {
                FTransformedNode = value;
            }
        }

        public TElXMLDOMNodeList TransformedNodes
        {
            get
            {
                return FTransformedNodes;
            }
            set
            {
                FTransformedNodes = value;
            }
        }

        public TElXMLDOMNode ReferenceNode
        {
            get
            {
                return FReferenceNode;
            }
            set
            {
                FReferenceNode = value;
            }
        }

        public TElXMLDOMNode[] ReferenceNodes
        {
            get
            {
                return FReferenceNodes;
            }
            set
            {
                FReferenceNodes = value;
            }
        }


        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]

        public class MetaClass
        {
            static readonly internal MetaClass instance = new MetaClass();

            protected internal MetaClass()
            {
            }
            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }
            public virtual Type ActualType
            {
                get
                {
                    return typeof(TElXMLTransform);
                }
            }
            public virtual bool IsTransformAlgorithmSupported(string Algorithm)
            {
                return false;
            }
            public virtual string GetDefaultTransformAlgorithmURI()
            {
                return "";
            }
            public virtual object @new()
            {
                // The base metaclass cannot create instances, since the class is abstract.
                throw new Exception("Abstract Class");
            }
        }


        /// <summary>
        /// Subclasses override this so that both the constructor default and the load-time
        /// algorithm check use their own metaclass.
        /// </summary>
        public virtual MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        public static bool IsTransformAlgorithmSupported(string Algorithm)
        {
            // Always queries the base metaclass, so with the code shown this returns false for
            // every algorithm; use a subclass's metaclass for real checks.
            return TElXMLTransform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
        }

        public static string GetDefaultTransformAlgorithmURI()
        {
            return TElXMLTransform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
        }
        
	}
}
