/*
 * Wraps an arbitrary XML DOM node as a key info item so it can be carried through unchanged.
 * LoadFromXML keeps a reference to the incoming node. SaveToXML deep-clones that node into
 * whatever document is being written, so the stored node itself is never inserted there. The
 * nested MetaClass is a singleton factory that reports the type and builds instances from the
 * ownership flag.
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
public class TElXMLKeyInfoNode : TElXMLKeyInfoItem
{
    private SBXMLCore.TElXMLDOMNode FValue;
    private bool FOwnNode;

    /// <summary>
    /// Accepts any node, including null, without checking its name or namespace; the node is kept
    /// by reference, not cloned.
    /// </summary>
    protected internal override void LoadFromXML(SBXMLCore.TElXMLDOMNode Element) { 
        FValue = Element;
    } 

    protected internal override SBXMLCore.TElXMLDOMNode SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter = default(SBXMLCore.TElXMLCustomFormatter)) { 
         SBXMLCore.TElXMLDOMNode Result;

        if (FValue != null) { 
            // CloneNode with true copies the whole subtree into Document, so the result can be
            // appended there; with no stored node the item produces null.
            Result = FValue.CloneNode(true, Document);
        } else { 
            Result = null;
        } 

        return Result;
    } 

    public TElXMLKeyInfoNode(bool AOwnNode) { 

        FOwnNode = AOwnNode;

    } 

    public virtual TElXMLKeyInfoNode.MetaClass GetMetaClass() {
        return TElXMLKeyInfoNode.MetaClass.Instance;
    }

    public bool OwnNode { 
        get { 
            return FOwnNode;
        } 
        set { 
            FOwnNode = value;
        } 
    } 

    public SBXMLCore.TElXMLDOMNode Value { 
        get { 
            return FValue;
        } 
        set { 
            FValue = value;
        } 
    } 



    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class MetaClass 
    {
        protected internal MetaClass(){}
        internal static readonly TElXMLKeyInfoNode.MetaClass instance = new TElXMLKeyInfoNode.MetaClass();
        public static TElXMLKeyInfoNode.MetaClass Instance { get { return instance; } }
        public virtual Type ActualType { get { return typeof(TElXMLKeyInfoNode); } }
        public virtual object @new( bool AOwnNode ) { return new TElXMLKeyInfoNode(AOwnNode); }
    }
} // SBXMLSec
} // namespace
