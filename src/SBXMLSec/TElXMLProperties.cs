/*
 * Holds an ordered list of property entries and an optional Id, and maps them to a
 * prefix+"Properties" element whose children are prefix+"Property" elements. Subclasses set the
 * name prefix, namespace and namespace prefix in their constructors. LoadFromXML validates the
 * wrapper and walks its children, turning each matching element into an entry that keeps a
 * reference to the source node. SaveToXML rebuilds the wrapper and copies each stored node's
 * children into a fresh Property element. The indexer and Delete throw on an out-of-range index,
 * while Add and Insert ignore null.
 */
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBXMLSec
{

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLProperties : SBXMLCore.TElXMLCustomElement
	{
		/// <summary>
		/// Prepended to "Properties" and "Property" to form element names; the base constructor
		/// leaves it null, which string concatenation treats as empty, so a plain instance uses
		/// those bare names.
		/// </summary>
		protected string FNamePrefix;
		protected string FNamespaceURI;
		protected string FPrefix;
		protected string FID;
		/// <summary>
		/// Created in the constructor and only cleared afterwards, so it is never null; it holds
		/// TElXMLProperty entries in document order.
		/// </summary>
		protected ArrayList FProperies;

		protected int GetCount()
		{
			return FProperies.Count;
		}
		protected TElXMLProperty GetPropery(int Index)
		{
			TElXMLProperties _;
			_ = this;
			TElXMLProperty _Result;
			_Result = null;
			// Accepts 0 through Count-1; with 3 entries, index 3 or -1 throws EElXMLError.
			if (Index >= 0 && Index < _.Count)
			{
				_Result = FProperies[Index] as TElXMLProperty;
			}
			else
			{
				throw new EElXMLError(string.Format("Index out of bounds ({0}).", Index));
			}
			return _Result;
		}

		public TElXMLProperties()
		{
			FProperies = new ArrayList();
		}

		public bool IsEmpty()
		{
			string tempVar = FID;
			// Empty when there is no Id and no entries.
			return ((tempVar == null) ? 0 : tempVar.Length) == 0 && FProperies.Count == 0;
		}
        public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLProperties _;
			TElXMLDOMNode n;
			TElXMLDOMElement o;
			TElXMLProperty p;

			_ = this;
			// Existing entries are dropped before validation, so a load that fails on the wrapper
			// leaves the list empty.
			Clear();
			if (Element == null)
			{
				throw new EElXMLError("No XML element available.");
			}
			// Throws unless the local name is prefix+"Properties" and either the namespace or the
			// prefix matches the configured value.
			if (!((Element.LocalName != FNamePrefix + "Properties")) ? (Element.NamespaceURI != FNamespaceURI && Element.Prefix != FPrefix) : true)
			{
				throw new EElXMLError("Invalid XML element.");
			}
			FXMLElement = Element;
			FID = Element["Id"];
			n = Element.FirstChild;
			while (n != null)
			{
				// An element counts as one of ours when its namespace or its prefix matches; such
				// an element must be named prefix+"Property", or the load throws and keeps the
				// entries added so far.
				if (n.NodeType == 1 && (!((n.NamespaceURI != FNamespaceURI)) || n.Prefix == FPrefix))
				{
					if (n.LocalName == FNamePrefix + "Property")
					{
						o = (TElXMLDOMElement)n;
						p = new TElXMLProperty();
						p.ID = o["Id"];
                        p.Target = o["Target"];
						// Stores a reference to the source element rather than a copy; SaveToXML
						// later copies its children.
						p.PropertyNode = o;
						_.Add(p);
					}
					else
					{
						throw new EElXMLError("Invalid XML element.");
					}
				}
				else if (n.NodeType != 3 && n.NodeType != 8)
				{
					throw new EElXMLError("Invalid XML element.");
				}
				n = n.NextSibling;
			}
		}

		/// <summary>
		/// <para>Serializes element into XML representation.</para>
		/// </summary>
		/// <returns> Returned value is a newly created XML element that contains serialized
		/// representation of the element.</returns>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement _Result;
			TElXMLDOMNode p;
			TElXMLDOMElement r;

			_Result = Document.CreateElementNS(FNamespaceURI, FNamePrefix + "Properties");
			FXMLElement = _Result;
			string tempVar = FID;
			if (((tempVar == null) ? 0 : tempVar.Length) > 0)
			{
				_Result["Id"] = FID;
			}
			// The loop runs from index 0 to Count-1; with zero entries the guard skips it, and
			// with 2 entries tempVar2 becomes 2 and the body runs for indexes 0 and 1.
			int tempVar2 = this.FProperies.Count - 1;
			int tempVar3 = 0;
			if (tempVar3 <= tempVar2)
			{
				tempVar2++;
				do
				{
					r = Document.CreateElementNS(FNamespaceURI, FNamePrefix + "Property");
						string tempVar4 = (FProperies[tempVar3] as TElXMLProperty).ID;
					if (((tempVar4 == null) ? 0 : tempVar4.Length) > 0)
					{
						r["Id"] = (FProperies[tempVar3] as TElXMLProperty).ID;
					}
                    // Target is assigned unconditionally, unlike Id, which is written only when it
                    // is non-empty.
                    r["Target"] = ((TElXMLProperty)FProperies[tempVar3]).Target;
					if ((FProperies[tempVar3] as TElXMLProperty).PropertyNode != null)
					{
						p = (FProperies[tempVar3] as TElXMLProperty).PropertyNode.FirstChild;
						while (p != null)
						{
							// Clones of the children are appended, so the stored node keeps its
							// own children and the copies belong to Document.
							r.AppendChild(p.CloneNode(true, Document));
							p = p.NextSibling;
						}
					}
					if (Formatter != null)
					{
						Formatter.AppendElement(_Result, r);
					}
					else
					{
						_Result.AppendChild(r);
					}
					tempVar3++;
				}
				while (!(tempVar3 == tempVar2));
			}

			return _Result;
		}

		/// <summary>
		/// Returns the list index of the new entry, or -1 when the argument is null and nothing is
		/// added.
		/// </summary>
		public int Add(TElXMLProperty AProperty)
		{
			int _Result;
			if (AProperty != null)
			{
				_Result = FProperies.Add(AProperty);
			}
			else
			{
				_Result = -1;
			}

			return _Result;
		}
		public void Insert(int Index, TElXMLProperty AProperty)
		{
			if (AProperty != null)
			{
				// ArrayList.Insert throws for an index below 0 or above Count; a null property is
				// ignored silently.
				FProperies.Insert(Index, AProperty);
			}
		}
		public void Delete(int Index)
		{
			TElXMLProperties _;
			_ = this;
			if (Index >= 0 && Index < _.Count)
			{
				FProperies.RemoveAt(Index);
			}
			else
			{
				throw new EElXMLError(string.Format("Index out of bounds ({0}).", Index));
			}
		}
		public override void Clear()
		{
			base.Clear();
			FProperies.Clear();
		}

		/// <summary>
		/// Virtual so that subclasses can return their own metaclass, which creates instances of
		/// the subclass.
		/// </summary>
		public virtual MetaClass GetMetaClass()
		{
			return SBXMLSec.TElXMLProperties.MetaClass.instance;
		}

        /// <summary>
        /// <para>Returns the number of properties.</para>
        /// </summary>
        public int Count
        {
            get
            {
                TElXMLProperties tempVar = this;
                return tempVar.GetCount();
            }
        }

        /// <summary>
        /// <para>Identifier of the element</para>
        /// </summary>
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
        /// <para>Array of properties</para>
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Properties")]
        public TElXMLProperty this[int Index]
        {
            get
            {
                TElXMLProperties tempVar = this;
                return tempVar.GetPropery(Index);
            }
        }
        /// <summary>
        /// Does the same bounds-checked lookup as the indexer.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName()]
        public TElXMLProperty get_PropertiesDefault(int Index)
        {
            TElXMLProperties tempVar = this;
            return tempVar.GetPropery(Index);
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
                    return typeof(TElXMLProperties);
                }
            }
            public virtual object @new()
            {
                // The base metaclass creates a plain instance with no prefix or namespace
                // configured.
                return new TElXMLProperties();
            }
        }
	}
}
