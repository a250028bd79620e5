/*
 * Implements two transforms that decrypt the xenc:EncryptedData elements found under a node, one
 * producing XML nodes and one producing bytes. The abstract base keeps a list of Except entries,
 * the key data to try first and an OnKeyData callback. GetEncryptedDataElements finds the
 * encrypted elements and drops any whose Id matches a same-document Except URI. The XML variant
 * swaps each encrypted element in a canonicalized copy of the input for its decrypted nodes, and
 * also decrypts encrypted data nested in those nodes. The binary variant joins the decrypted
 * buffers. Both decrypt with the configured key first, then retry with key data from the callback
 * until decryption succeeds or the callback declines.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBXMLTransform;

namespace SBXMLEnc
{
    using System.ComponentModel;
    using SBUtils;
    using SBXMLCore;
    #region TElXMLCustomDecryptionTransform

    /// <summary>
    /// Shared base for both decryption transforms, holding the Except list that excludes
    /// EncryptedData elements from decryption, the key data tried first and the callback asked for
    /// other key data when decryption fails.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [ComVisible(true)]
    public abstract class TElXMLCustomDecryptionTransform : TElXMLTransform
    {

	    /// <summary>
	    /// Holds TElXMLDecryptionExcept entries in insertion order; the indexer, Delete and
	    /// SaveToXML all address entries by this order.
	    /// </summary>
	    protected internal ArrayList
	        FExcepts;

	    /// <summary>
	    /// Key data tried before any callback; the decrypt helpers assign it as the key-encryption
	    /// key when the decryptor reports an encrypted key, otherwise as the data key.
	    /// </summary>
	    protected internal SBXMLSec.TElXMLKeyInfoData FKeyData;
        /// <summary>
        /// Multicast handler behind OnKeyData; a null value means decryption failures are not
        /// retried.
        /// </summary>
        protected internal TSBXMLDecryptKeyDataEvent FOnKeyData;

	    protected internal int GetCount()
	    {
		    return FExcepts.Count;
        }
	    /// <summary>
	    /// Selects the nodes matching //xenc:EncryptedData from Node, then removes every element
	    /// whose Id, id or ID attribute equals the id extracted from an Except URI that starts with
	    /// '#'. For example, an Except with URI "#enc1" removes the element carrying Id="enc1" when
	    /// the extracted id is "enc1". A null selection is returned as is, and the caller must free
	    /// the returned set.
	    /// </summary>
	    protected internal TElXMLNodeSet GetEncryptedDataElements(TElXMLDOMNode Node)
	    {
		    TElXMLNodeSet Result;
		
		    TElXMLNamespaceMap NSMap = new TElXMLNamespaceMap();
		    try
		    {
            
			    // Binds the xenc prefix so that the prefixed XPath expression can resolve it.
			    NSMap.AddNamespace("xenc", "http://www.w3.org/2001/04/xmlenc#");
			    Result = Node.SelectNodes("//xenc:EncryptedData", NSMap);
			    if (Result == null)
				    return Result;
			    // Except URIs that are empty, null or not starting with '#' are skipped, so only
			    // same-document fragment references can exclude an element.
			    int excepts_to = FExcepts.Count - 1;
			    for (int excepts_index = 0; excepts_index <= excepts_to; excepts_index++)
			    {
				    string URI = (FExcepts[excepts_index] as TElXMLDecryptionExcept).URI;
				    string caseSelector = URI;
				    if (caseSelector == null) caseSelector = "";
				    if (caseSelector == "" || URI[0] != '#')
					    continue;
				    // An exception raised while handling one Except is swallowed by the empty
				    // catch, so that entry removes nothing and the remaining entries are still
				    // applied.
				    try
				    {
					    URI = SBXMLUtils.__Global.ExtractIdFromLocalURI(URI);
					    // Walks backwards so that Delete(i) does not shift the entries that are
					    // still to be visited.
					    for (int i = Result.Count - 1; i >= 0; i--)
					    {
						    // Node type 1 is an element in DOM numbering; other nodes are never
						    // matched against an Except.
						    if (Result[i].NodeType == 1)
						    {
							    TElXMLDOMElement el = Result[i] as TElXMLDOMElement;
							    if (el["Id"] == URI || el["id"] == URI || el["ID"] == URI)
								    Result.Delete(i);
						    }
					    }
				    }
				    catch
				    {
				    }
			    }
		    }
		    finally
		    {
			    // Runs in finally, so the namespace map is released even when SelectNodes throws.
			    object obj = NSMap;
			    SBUtils.__Global.FreeAndNil(ref obj);
		    }
		
		    return Result;
        }

	    /// <summary>
	    /// Throws EElXMLTransformError carrying the index when the index is outside 0..Count-1,
	    /// instead of letting the list raise its own exception.
	    /// </summary>
	    [EditorBrowsable(EditorBrowsableState.Never)]
	    public TElXMLDecryptionExcept GetExcept(int Index)
	    {
		    TElXMLDecryptionExcept Result;
		
		    if ((Index >= 0) && (Index < FExcepts.Count))
			    Result = FExcepts[Index] as TElXMLDecryptionExcept;
		    else
			    throw new SBXMLDefs.EElXMLTransformError(
                    string.Format("Index out of bounds ({0}).", Index));
		    return Result;
        }

        #region Properties

        /// <summary>
        /// Handlers are combined into one multicast delegate. When several handlers are attached,
        /// the bool returned by the last one decides whether decryption is retried.
        /// </summary>
        public event TSBXMLDecryptKeyDataEvent OnKeyData
        {
            add
            {
                FOnKeyData = Delegate.Combine(FOnKeyData, value) as TSBXMLDecryptKeyDataEvent;
            }
            remove
            {
                FOnKeyData = Delegate.Remove(FOnKeyData, value) as TSBXMLDecryptKeyDataEvent;
            }

        }

        public int Count
	    {
		    get
		    {
			    return GetCount();
            }
	    }

	    /// <summary>
	    /// IndexerName exposes the indexer as Excepts to languages that use named indexed
	    /// properties.
	    /// </summary>
	    [IndexerName("Excepts")]
	    public TElXMLDecryptionExcept this[int Index]
	    {
		    get
		    {
			    return GetExcept(Index);
            }
	    }

	    public SBXMLSec.TElXMLKeyInfoData KeyData
	    {
		    get
		    {
                return FKeyData;
            }
		    set
		    {
                FKeyData = value;
            }
	    }
        #endregion
        public TElXMLCustomDecryptionTransform()
	        : base()
	    {
		    FTransformProperties = new TElSet();
		    FExcepts = new ArrayList();
	    }

	    /// <summary>
	    /// After the base load, each child element with local name Except is appended through Add,
	    /// using its Id and URI attributes, in any namespace. Text (type 3) and comment (type 8)
	    /// children are ignored. Any other child, including elements with other names, raises
	    /// EElXMLTransformError.
	    /// </summary>
	    public override void LoadFromXML(TElXMLDOMElement Element)
	    {
		    base.LoadFromXML(Element);
		    for (TElXMLDOMNode child = Element.FirstChild; child != null; child = child.NextSibling)
		    {
			    if ((child.NodeType == 1) && (child.LocalName == "Except"))
			    {
				    TElXMLDOMElement el = child as TElXMLDOMElement;
				    Add(el["Id"], el["URI"]);
			    }
			    else
			    {
				    if ((child.NodeType != 3) && (child.NodeType != 8))
					    throw new SBXMLDefs.EElXMLTransformError("Invalid XML element.");
			    }
		    }
        }

	    /// <summary>
	    /// Appends one Except element per entry in the decrypt namespace, in list order. Id is
	    /// written only when it is non-empty, while URI is always written. The formatter, when one
	    /// is given, controls how each child is appended.
	    /// </summary>
	    public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	    {
		    TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);
		    int to_ = Count - 1;
		    for (int i = 0; i <= to_; i++)
		    {
			    TElXMLDOMElement ExceptEl = Document.CreateElementNS("http://www.w3.org/2002/07/decrypt#", "Except");
			    TElXMLDecryptionExcept exc = FExcepts[i] as TElXMLDecryptionExcept;
			    if ((exc.ID != null) && (exc.ID.Length > 0))
				    ExceptEl["Id"] = exc.ID;
			    ExceptEl["URI"] = exc.URI;
			    if (Formatter != null)
				    Formatter.AppendElement(Result, ExceptEl);
			    else
				    Result.AppendChild(ExceptEl);
		    }
		    return Result;
        }

	    /// <summary>
	    /// A null entry is not stored and yields -1; otherwise the result is the new index returned
	    /// by ArrayList.Add.
	    /// </summary>
	    public int Add(TElXMLDecryptionExcept AExcept)
	    {
		    int Result;
		    if (AExcept != null)
			    Result = FExcepts.Add(AExcept);
		    else
			    Result = -1;
		    return Result;
        }

	    public int Add(string ExceptID, string ExceptURI)
	    {
		    var except = new TElXMLDecryptionExcept();
		    except.ID = ExceptID;
		    except.URI = ExceptURI;
		
		    return Add(except);
        }
	    /// <summary>
	    /// Does no range check of its own, so ArrayList.Insert throws when Index is below 0 or
	    /// above Count, and null entries can be inserted here unlike in Add.
	    /// </summary>
	    public void Insert(int Index, TElXMLDecryptionExcept AExcept)
	    {
            FExcepts.Insert(Index, AExcept);
	    }

	    /// <summary>
	    /// Applies the same bounds rule as GetExcept and raises the same error for a bad index.
	    /// </summary>
	    public void Delete(int Index)
	    {
		    if ((Index >= 0) && (Index < FExcepts.Count))
			    FExcepts.RemoveAt(Index);
		    else
			    throw new SBXMLDefs.EElXMLTransformError(
                    string.Format("Index out of bounds ({0}).", Index));
        }

	    /// <summary>
	    /// Empties the Except list after the base state is cleared; key data and the callback are
	    /// kept.
	    /// </summary>
	    public override void Clear()
	    {
		    base.Clear();
		    FExcepts.Clear();
        }

	    public override TElXMLTransform.MetaClass GetMetaClass()
	    {
		    return MetaClass.instance;
        }

	    #region Nested type: MetaClass

	    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	    public class MetaClass : TElXMLTransform.MetaClass
	    {
            internal static readonly MetaClass instance = new MetaClass();
		    protected internal MetaClass()
		    {
		    }
		    public static MetaClass Instance { get { return instance; } }
		    public override Type ActualType { get {return typeof(TElXMLCustomDecryptionTransform);} }


		    public override object @new()
		    {
			    throw new Exception("Abstract Class");
            }
	    }

	    #endregion
    }

    #endregion
    #region TElXMLDecryptionTransform

    /// <summary>
    /// Implements the decrypt#XML transform, whose output is a node list in which decrypted XML
    /// replaces each encrypted element that is not excepted.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [ComVisible(true)]
    public class TElXMLDecryptionTransform : TElXMLCustomDecryptionTransform
    {

	    /// <summary>
	    /// Copies the algorithm URI and the key data and callback references, and adds a clone of
	    /// each Except so that the copies keep separate lists.
	    /// </summary>
	    protected internal override TElXMLTransform Clone()
	    {
		    TElXMLTransform Result = new TElXMLDecryptionTransform();
		
		    Result.TransformAlgorithmURI = FTransformAlgorithmURI;
		    (Result as TElXMLCustomDecryptionTransform).FKeyData = FKeyData;
		    (Result as TElXMLCustomDecryptionTransform).FOnKeyData = FOnKeyData;
		    int to_ = FExcepts.Count - 1;
		    for (int i = 0; i <= to_; i++)
			    (Result as TElXMLCustomDecryptionTransform).Add(this[i].Clone());
		    return Result;
	    }

        /// <summary>
        /// Finds the encrypted elements of Node, marks each one in a deep copy with a numbered text
        /// placeholder, and canonicalizes and reparses that copy. It then replaces each placeholder
        /// with the decrypted content of the matching original element. The placeholder numbering
        /// relies on the same selection made on the clone listing elements in the same order as on
        /// the original. For example, two EncryptedData children become "ENCRYPTED_DATA_0" and
        /// "ENCRYPTED_DATA_1", and the output of NodeSet[0] is later spliced in where the first one
        /// stands.
        /// </summary>
        protected internal TElXMLDOMNodeList Decrypt(TElXMLDOMNode Node, TElXMLDOMNode ReferenceNode)
        {
            var Document = Node.OwnerDocument;
            var NodeSet = GetEncryptedDataElements(Node);
            string str;
            object obj;

            // When nothing is to be decrypted, the canonical form of the node is still reparsed,
            // so the output is always a fresh node list rather than the input node.
            if (NodeSet.Count == 0)
            {
                if (Node is TElXMLDOMElement)
                    str = (Node as TElXMLDOMElement).GetOuterXMLCanonical(1, ReferenceNode);
                else
                    str = Node.GetOuterXMLCanonical(1);
                var Result = SBXMLUtils.__Global.ParseNodeListFromXMLString(
                    str, Document);
                obj = NodeSet;
                SBUtils.__Global.FreeAndNil(ref obj);
                return Result;
            }

            // Changes are made only to the deep copy, which leaves the caller's Node untouched;
            // the original elements in NodeSet are the ones decrypted later.
            TElXMLDOMNode NodeCopy = Node.CloneNode(true);
            TElXMLNodeSet CopyNodeSet = GetEncryptedDataElements(NodeCopy);

            int to_ = CopyNodeSet.Count - 1;
            for (int i = 0; i <= to_; i++)
            {
                var Text = Document.CreateTextNode("ENCRYPTED_DATA_" + SBUtils.__Global.IntToStr(i));
                // When the copy itself is the encrypted element it has no parent to be replaced
                // in, so the copy is freed and the placeholder stands for the whole result.
                if (CopyNodeSet[i] == NodeCopy)
                {
                    obj = NodeCopy;
                    SBUtils.__Global.FreeAndNil(ref obj);
                    NodeCopy = Text;
                }
                else
                    CopyNodeSet[i].ParentNode.ReplaceChild(Text, CopyNodeSet[i]);
            }

            obj = CopyNodeSet;
            SBUtils.__Global.FreeAndNil(ref obj);
            CopyNodeSet = null;

            // This second query has no Except filtering, so it finds only the EncryptedData
            // elements that survived the replacement, which are the excepted ones; they are
            // detached and do not appear in the output.
            TElXMLNamespaceMap NSMap = new TElXMLNamespaceMap();
            try
            {
                NSMap.AddNamespace("xenc", "http://www.w3.org/2001/04/xmlenc#");
                CopyNodeSet = NodeCopy.SelectNodes("//xenc:EncryptedData", NSMap);

                to_ = CopyNodeSet.Count - 1;
                for (int i = 0; i <= to_; i++)
                    if (CopyNodeSet[i].ParentNode != null)
                        CopyNodeSet[i].ParentNode.RemoveChild(CopyNodeSet[i]);

                obj = CopyNodeSet;
                SBUtils.__Global.FreeAndNil(ref obj);
                CopyNodeSet = null;
            }
            finally
            {
                obj = NSMap;
                SBUtils.__Global.FreeAndNil(ref obj);
            }

            // After canonicalization the text is parsed into a new element, and the placeholders
            // survive as plain text nodes that FindTextNode can locate.
            if (NodeCopy is TElXMLDOMElement)
                str = (NodeCopy as TElXMLDOMElement).GetOuterXMLCanonical(1, ReferenceNode);
            else
                str = NodeCopy.GetOuterXMLCanonical(1);

            NodeCopy = SBXMLUtils.__Global.ParseElementFromXMLString(str, Node.OwnerDocument);

            to_ = NodeSet.Count - 1;
            for (int i = 0; i <= to_; i++)
            {
                // A missing placeholder raises the internal error, because the decrypted content
                // would have no position to go to.
                var Text = FindTextNode(NodeCopy, "ENCRYPTED_DATA_" + SBUtils.__Global.IntToStr(i)) as TElXMLDOMText;
                if (Text == null)
                    throw new SBXMLDefs.EElXMLTransformError("Transform internal error");

                // A null list leaves placeholder i in the output unchanged.
                TElXMLDOMNodeList DecryptedNodes = DecryptXML(NodeSet[i] as TElXMLDOMElement);
                if (DecryptedNodes == null)
                    continue;

                // Position j advances only when node j holds no further encrypted data. After each
                // round of nested decryption the same node is searched again, so encrypted data
                // revealed by decryption is also decrypted.
                int j = 0;
                while (j < DecryptedNodes.Length)
                {
                    TElXMLNodeSet NestedSet = GetEncryptedDataElements(DecryptedNodes[j]);
                    if ((NestedSet != null) && (NestedSet.Count > 0))
                    {
                        int to1_ = NestedSet.Count - 1;
                        for (int k = 0; k <= to1_; k++)
                        {
                            TElXMLDOMNodeList NestedNodes = DecryptXML(NestedSet[k] as TElXMLDOMElement);
                            // When the decrypted node is itself an EncryptedData element, its
                            // plaintext is cloned into the parent of the first decrypted node,
                            // placed before node j, and the element is removed. The break ends
                            // this set so that position j is searched again.
                            if (NestedSet[k] == DecryptedNodes[j])
                            {
                                if (DecryptedNodes.Length == 0)
                                {
                                    obj = DecryptedNodes;
                                    SBUtils.__Global.FreeAndNil(ref obj);
                                    DecryptedNodes = NestedNodes;
                                }
                                else
                                {
                                    TElXMLDOMNode par = DecryptedNodes[0].ParentNode;
                                    int to2_ = NestedNodes.Length - 1;
                                    for (int v = 0; v <= to2_; v++)
                                        par.InsertBefore(NestedNodes[v].CloneNode(true), DecryptedNodes[j]);
                                    par.RemoveChild(NestedSet[k]);
                                    obj = NestedNodes;
                                    SBUtils.__Global.FreeAndNil(ref obj);
                                }
                                break;
                            }

                            // Otherwise the nested element lies inside node j, so its plaintext
                            // clones go directly before it in its own parent and the element is
                            // then removed.
                            int to3_ = NestedNodes.Length - 1;
                            for (int v = 0; v <= to3_; v++)
                                NestedSet[k].ParentNode.InsertBefore(NestedNodes[v].CloneNode(true), NestedSet[k]);
                            NestedSet[k].ParentNode.RemoveChild(NestedSet[k]);
                            obj = NestedNodes;
                            SBUtils.__Global.FreeAndNil(ref obj);
                        }
                    }
                    else
                        j++;

                    obj = NestedSet;
                    SBUtils.__Global.FreeAndNil(ref obj);
                }

                // When the whole copy was a single placeholder, the decrypted nodes themselves are
                // the result.
                if (Text == NodeCopy)
                {
                    obj = NodeCopy;
                    SBUtils.__Global.FreeAndNil(ref obj);
                    return DecryptedNodes;
                }

                // Clones are inserted in order before the placeholder, which keeps document order,
                // and the placeholder is then removed.
                int to4_ = DecryptedNodes.Length - 1;
                for (int n = 0; n <= to4_; n++)
                    Text.ParentNode.InsertBefore(DecryptedNodes[n].CloneNode(true), Text);
                Text.ParentNode.RemoveChild(Text);
                obj = DecryptedNodes;
                SBUtils.__Global.FreeAndNil(ref obj);
            }

            return SBXMLTransform.__Global.NodeToNodeList(NodeCopy);
        }

        /// <summary>
        /// Loads one EncryptedData element into a new decryptor and decrypts it with FKeyData.
        /// Without key data the error is preset to 0x85FF, so that the callback loop, if a handler
        /// exists, runs at least once. With neither key data nor a handler, the call throws with
        /// error code 0x85ff.
        /// </summary>
        protected internal TElXMLDOMNodeList DecryptXML(TElXMLDOMElement EncryptedData)
	    {
		    TElXMLDOMNodeList Result = null;
		
		    var decryptor = new TElXMLDecryptor((Component)null);
		    SBXMLSec.TElXMLKeyInfoData NewKeyData = null;
		    try
		    {
			    decryptor.Load(EncryptedData);
			    int Error;
			    if (FKeyData != null)
			    {
				    if (decryptor.EncryptKey)
					    decryptor.KeyEncryptionKeyData = FKeyData;
				    else
					    decryptor.KeyData = FKeyData;
				    Error = decryptor.Decrypt(EncryptedData.OwnerDocument);
			    }
			    else
				    Error = 0x85FF;
			    if (FOnKeyData != null)
			    {
				    // Each round passes the current error code to the handler. Key data returned
				    // by the handler replaces the key on the slot chosen by EncryptKey before the
				    // retry. The loop ends only on success or when the handler returns false.
				    while (Error != 0)
				    {
					    if (!FOnKeyData(this, EncryptedData, decryptor, Error, ref NewKeyData))
						    break;
					    if (NewKeyData != null)
					    {
						    if (decryptor.EncryptKey)
							    decryptor.KeyEncryptionKeyData = NewKeyData;
						    else
							    decryptor.KeyData = NewKeyData;
					    }
					    Error = decryptor.Decrypt(EncryptedData.OwnerDocument);
				    }
			    }
			    // A successful decryption must yield XML: a single node is wrapped in a list, a
			    // node list is returned as is, and a binary-only result raises an error.
			    if (Error == 0)
			    {
				    if (decryptor.DecryptedNode != null)
				    {
					    Result = SBXMLTransform.__Global.NodeToNodeList(decryptor.DecryptedNode);
					    // The result reference on the decryptor is set to null before the
					    // decryptor is freed in finally, so the returned nodes are no longer held
					    // by it.
					    decryptor.DecryptedNode = null;
				    }
				    else
					    if (decryptor.DecryptedNodeList != null)
				    {
					    Result = decryptor.DecryptedNodeList;
					    decryptor.DecryptedNodeList = null;
				    }
				    else
					    throw new SBXMLDefs.EElXMLTransformError("Decryption transform returned binary data.");
			    }
			    else
				    throw new SBXMLDefs.EElXMLTransformError(
                        string.Format("Decryption transform failed. Error code: 0x{0:x}", Error));
		    }
		    finally
		    {
			    object obj = decryptor;
			    SBUtils.__Global.FreeAndNil(ref obj);
		    }

		    return Result;
	    }


	    /// <summary>
	    /// Binary input is not accepted: previous output is cleared and an error naming the
	    /// algorithm URI is always thrown.
	    /// </summary>
	    public override short TransformData(byte[] Data)
	    {
		    ClearData();
		    throw new SBXMLDefs.EElXMLTransformError(string.Format("Cann't apply {0} transform to binary data. ({1})", "Decryption", FTransformAlgorithmURI));
	    }

	    /// <summary>
	    /// Clears previous output and returns 4 in every non-throwing case, including a null Node,
	    /// which produces no output. Every result node gets the same Reference as its reference
	    /// node; for example, three decrypted nodes give three entries that all point to Reference.
	    /// </summary>
	    public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
	    {
		    ClearData();
		    short Result = 4;
		    if (Node == null)
			    return Result;
		    FTransformedNodes = Decrypt(Node, Reference);
		    FReferenceNodes = new TElXMLDOMNode[FTransformedNodes.Length];
		    int to1_ = (FReferenceNodes != null) ? FReferenceNodes.Length : 0;
		    for (int i = 0; i <= to1_ - 1; i++)
			    FReferenceNodes[i] = Reference;
		    return Result;
        }

	    /// <summary>
	    /// Decrypts each input node in turn. The first non-empty result becomes FTransformedNodes,
	    /// and later results are cloned and appended to the parent of its first node. When
	    /// Reference is non-empty it must have at least Nodes.Length entries, because Reference[i]
	    /// is read for every node.
	    /// </summary>
	    public override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
	    {
		    ClearData();
		    short Result = 4;
		    if (Nodes == null)
			    return Result;
		    int PrevNodeCount = 0;
		    if ((((Reference != null) ? Reference.Length : 0)) > 0)
			    FReferenceNodes = new TElXMLDOMNode[0];
		    int to_ = Nodes.Length - 1;
		    for (int i = 0; i <= to_; i++)
		    {
			    TElXMLDOMNodeList NewNodes;
			    if ((((Reference != null) ? Reference.Length : 0)) > 0)
				    NewNodes = Decrypt(Nodes[i], Reference[i]);
			    else
				    NewNodes = Decrypt(Nodes[i], null);
			    if (NewNodes == null)
				    continue;
			    object obj;
			    // Empty results are freed and contribute neither nodes nor reference entries.
			    if (NewNodes.Length == 0)
			    {
				    obj = NewNodes;
				    SBUtils.__Global.FreeAndNil(ref obj);
			    }
			    else
			    {
				    if (FTransformedNodes != null)
				    {
					    TElXMLDOMNode par = FTransformedNodes[0].ParentNode;
					    int to1_ = NewNodes.Length - 1;
					    for (int j = 0; j <= to1_; j++)
						    par.AppendChild(NewNodes[j].CloneNode(true));
					    obj = NewNodes;
					    SBUtils.__Global.FreeAndNil(ref obj);
				    }
				    else
					    FTransformedNodes = NewNodes;
				    // FReferenceNodes is grown to the current output length, and only the slots
				    // from PrevNodeCount onward are filled with Reference[i]; for example, a first
				    // node yielding two nodes fills slots 0 and 1 and sets PrevNodeCount to 2.
				    if ((((Reference != null) ? Reference.Length : 0)) > 0)
				    {
					    obj = FReferenceNodes;
					    { var a = obj as TElXMLDOMNode[]; SBUtils.__Global.SetLength(ref a, FTransformedNodes.Length); obj = a; }
					    FReferenceNodes = obj as TElXMLDOMNode[];
					    int to1_ = FTransformedNodes.Length - 1;
					    for (int j = PrevNodeCount; j <= to1_; j++)
						    FReferenceNodes[j] = Reference[i];
					    PrevNodeCount = FTransformedNodes.Length;
				    }
			    }
		    }
		    return Result;
        }

	    public override TElXMLTransform.MetaClass GetMetaClass()
	    {
		    return MetaClass.instance;
        }
	    /// <summary>
	    /// Delegates to the singleton metaclass, which accepts only the decrypt#XML URI.
	    /// </summary>
	    public static bool IsTransformAlgorithmSupported(string Algorithm)
	    {
            return TElXMLDecryptionTransform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
        }

	    public static string GetDefaultTransformAlgorithmURI()
	    {
            return TElXMLDecryptionTransform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
        }

	    /// <summary>
	    /// Performs a depth-first, pre-order search that returns the first text node whose data
	    /// equals Text, checking Node itself before its children, or null when there is no match.
	    /// </summary>
	    private TElXMLDOMNode FindTextNode(TElXMLDOMNode Node, string Text)
	    {
		    TElXMLDOMNode Result = null;
		    if ((Node.NodeType == 3) && ((Node as TElXMLDOMText).Data == Text))
			    return Node;
		    Node = Node.FirstChild;
		    while ((Node != null) && (Result == null))
		    {
			    Result = FindTextNode(Node, Text);
			    Node = Node.NextSibling;
		    }
		    return Result;
	    }

        #region Nested type: MetaClass

        /// <summary>
        /// Descriptor for the XML decryption transform; it recognizes only the decrypt#XML
        /// algorithm URI and creates new instances.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElXMLCustomDecryptionTransform.MetaClass
	    {
            internal static readonly MetaClass instance = new MetaClass();
		    protected internal MetaClass()
		    {
		    }
		    public static MetaClass Instance{ get { return instance; } }
		    public override Type ActualType { get {return typeof(TElXMLDecryptionTransform);} }


		    public override bool IsTransformAlgorithmSupported(String Algorithm)
		    {
                return (Algorithm == "http://www.w3.org/2002/07/decrypt#XML");
            }

		    public override String GetDefaultTransformAlgorithmURI()
		    {
                return "http://www.w3.org/2002/07/decrypt#XML";
            }


		    public override object @new()
		    {
                return new TElXMLDecryptionTransform();
            }
	    }

	    #endregion
    }

    #endregion
    #region TElXMLBinaryDecryptionTransform

    /// <summary>
    /// Implements the decrypt#Binary transform, whose output is the concatenated plaintext bytes of
    /// the encrypted elements that are not excepted.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [ComVisible(true)]
    public class TElXMLBinaryDecryptionTransform : TElXMLCustomDecryptionTransform
    {

	    /// <summary>
	    /// Builds the copy the same way as the XML variant: shared key data and callback
	    /// references, with a cloned Except list.
	    /// </summary>
	    protected internal override TElXMLTransform Clone()
	    {
		    TElXMLTransform Result = new TElXMLBinaryDecryptionTransform();
		
		    Result.TransformAlgorithmURI = FTransformAlgorithmURI;
		    (Result as TElXMLCustomDecryptionTransform).FKeyData = FKeyData;
		    (Result as TElXMLCustomDecryptionTransform).FOnKeyData = FOnKeyData;
		    int to_ = FExcepts.Count - 1;
		    for (int i = 0; i <= to_; i++)
			    (Result as TElXMLCustomDecryptionTransform).Add(this[i].Clone());
		    return Result;
	    }

	    /// <summary>
	    /// Follows the same key and retry scheme as DecryptXML, except that error code 0x8502
	    /// counts as success like 0. That code ends the retry loop and returns DecryptedData, while
	    /// any other non-zero code throws. The result starts as an empty array.
	    /// </summary>
	    protected internal byte[] DecryptBinary(TElXMLDOMElement EncryptedData)
	    {
		    byte[] Result = null;
		    SBUtils.__Global.SetLength(ref Result, 0);
		    TElXMLDecryptor Decryptor = new TElXMLDecryptor((Component)null);
		    SBXMLSec.TElXMLKeyInfoData NewKeyData = null;
		    try
		    {
			    Decryptor.Load(EncryptedData);
			    int Error;
			    if (FKeyData != null)
			    {
				    if (Decryptor.EncryptKey)
					    Decryptor.KeyEncryptionKeyData = FKeyData;
				    else
					    Decryptor.KeyData = FKeyData;
				    Error = Decryptor.Decrypt(EncryptedData.OwnerDocument);
			    }
			    else
				    Error = 0x85FF;
			    if (FOnKeyData != null)
			    {
				    while (Error != 0 && Error != 0x8502)
				    {
					    if (!FOnKeyData(this, EncryptedData, Decryptor, Error, ref NewKeyData))
						    break;
					    if (NewKeyData != null)
					    {
						    if (Decryptor.EncryptKey)
							    Decryptor.KeyEncryptionKeyData = NewKeyData;
						    else
							    Decryptor.KeyData = NewKeyData;
					    }
					    Error = Decryptor.Decrypt(EncryptedData.OwnerDocument);
				    }
			    }
			    if (Error == 0 || Error == 0x8502)
				    Result = Decryptor.DecryptedData;
			    else
				    throw new SBXMLDefs.EElXMLTransformError(
                        string.Format("Binary decryption transform failed. Error code: 0x{0:x}", Error));
		    }
		    finally
		    {
			    object obj = Decryptor;
			    SBUtils.__Global.FreeAndNil(ref obj);
		    }
		    return Result;
        }


	    /// <summary>
	    /// Binary input is rejected in the same way as in the XML variant.
	    /// </summary>
	    public override short TransformData(byte[] Data)
	    {
		    ClearData();
		    throw new SBXMLDefs.EElXMLTransformError(string.Format("Cann't apply {0} transform to binary data. ({1})", "Binary Decryption", FTransformAlgorithmURI));
	    }

	    /// <summary>
	    /// Decrypts every element of the filtered set in selection order and appends each buffer to
	    /// FTransformedData, returning 1. If one decryption throws, the buffers already appended
	    /// stay in FTransformedData, while the set is still freed in finally.
	    /// </summary>
	    public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
	    {
		    ClearData();
		    short Result = 1;
		    if (Node == null)
			    return Result;
		    TElXMLNodeSet NodeSet = GetEncryptedDataElements(Node);
		    try
		    {
			    int to_ = NodeSet.Count - 1;
			    for (int i = 0; i <= to_; i++)
			    {
				    if (NodeSet[i].NodeType == 1)
					    FTransformedData = SBUtils.__Global.SBConcatBuffers(FTransformedData, DecryptBinary(NodeSet[i] as TElXMLDOMElement));
			    }
		    }
		    finally
		    {
			    object obj = NodeSet;
			    SBUtils.__Global.FreeAndNil(ref obj);
		    }
		    return Result;
        }

	    /// <summary>
	    /// Applies the single-node logic to each node of the list, concatenating all buffers in
	    /// list order; the Reference array is not used.
	    /// </summary>
	    public override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
	    {
		    ClearData();
		    short Result = 1;
		    if (Nodes == null)
			    return Result;
		    int to_ = Nodes.Length - 1;
		    for (int j = 0; j <= to_; j++)
		    {
			    TElXMLNodeSet NodeSet = GetEncryptedDataElements(Nodes[j]);
			    try
			    {
				    int to1_ = NodeSet.Count - 1;
				    for (int i = 0; i <= to1_; i++)
				    {
					    if (NodeSet[i].NodeType == 1)
						    FTransformedData = SBUtils.__Global.SBConcatBuffers(FTransformedData, DecryptBinary(NodeSet[i] as TElXMLDOMElement));
				    }
			    }
			    finally
			    {
				    object obj = NodeSet;
				    SBUtils.__Global.FreeAndNil(ref obj);
			    }
		    }
		    return Result;
        }

	    public override TElXMLTransform.MetaClass GetMetaClass()
	    {
		    return MetaClass.instance;
        }
	    /// <summary>
	    /// Delegates to the singleton metaclass, which accepts only the decrypt#Binary URI.
	    /// </summary>
	    public static bool IsTransformAlgorithmSupported(string Algorithm)
	    {
            return TElXMLBinaryDecryptionTransform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
        }

	    public static string GetDefaultTransformAlgorithmURI()
	    {
            return TElXMLBinaryDecryptionTransform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
        }

        #region Nested type: MetaClass

        /// <summary>
        /// Descriptor for the binary decryption transform; it recognizes only the decrypt#Binary
        /// algorithm URI and creates new instances.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElXMLCustomDecryptionTransform.MetaClass
	    {
            internal static readonly MetaClass instance = new MetaClass();
		    protected internal MetaClass()
		    {
		    }
		    public static MetaClass Instance{ get { return instance; } }
		    public override Type ActualType { get {return typeof(TElXMLBinaryDecryptionTransform);} }


		    public override bool IsTransformAlgorithmSupported(String Algorithm)
		    {
                return (Algorithm == "http://www.w3.org/2002/07/decrypt#Binary");
            }

		    public override String GetDefaultTransformAlgorithmURI()
		    {
                return "http://www.w3.org/2002/07/decrypt#Binary";
            }


		    public override object @new()
		    {
                return new TElXMLBinaryDecryptionTransform();
            }
	    }

	    #endregion
    }
    #endregion
}
