/*
 * Models the XML Signature KeyInfo element: it parses one from a DOM element into a list of typed
 * key-info items, writes it back out, and can be filled from a single key-data object. LoadFromXML
 * chooses an item class for each child by namespace and local name, then lets that item load
 * itself. SetKeyData stores one key-data object and, where asked, adds a derived key-value item.
 * SaveToXML writes the Id attribute, the KeyName, the list items and then the stored key data, in
 * that order. The list owns its items, so Clear and Dispose dispose them. An abstract base for
 * algorithm parameter elements follows.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Security;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using SBXMLCore;

using TSBInteger = System.Int32;
using EElXMLError = SBXMLDefs.EElXMLError;

namespace SBXMLSec
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [ComVisible(true)]
    public class TElXMLKeyInfo : TElXMLCustomElement, IDisposable
    {
        /// <summary>
        /// Set on the first Dispose call so that later calls do nothing.
        /// </summary>
        protected internal bool FDisposed;
        /// <summary>
        /// FName, FNamespaceURI and FPrefix are used both to check the element in LoadFromXML and
        /// to create it in SaveToXML.
        /// </summary>
        protected internal string FName;
        protected internal string FNamespaceURI;
        protected internal string FPrefix;
        protected internal string FKeyName;
        protected internal string FID;
        /// <summary>
        /// Held apart from FItems; it is set only by SetKeyData, dropped by Clear, and written
        /// after all list items.
        /// </summary>
        protected internal TElXMLKeyInfoData FKeyData;
        /// <summary>
        /// Owns its items: Clear disposes every IDisposable entry before emptying the list, while
        /// Delete removes an entry without disposing it.
        /// </summary>
        protected internal ArrayList FItems;
        /// <summary>
        /// Passed to the RSA, DSA, GOST, DH, X509, PGP and agreement-method items created in
        /// LoadFromXML and SetKeyData; changing it later does not reach items that already exist.
        /// </summary>
        protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;

        protected internal TElXMLKeyInfoItem GetItems(TSBInteger Index)
        {
            TElXMLKeyInfoItem result;
            // Valid indexes run from 0 to Count - 1; anything else, including a negative index,
            // raises EElXMLError with the index in the message.
            if ((Index >= 0) && (Index < Count))
            {
                result = FItems[Index] as TElXMLKeyInfoItem;
            }
            else
            {
                throw new EElXMLError(String.Format("Index out of bounds ({0}).", Index));
            }
            return result;
        }

        protected internal int GetCount()
        {
            int result;
            result = FItems.Count;
            return result;
        }

        /// <summary>
        /// The defaults make a new instance write and accept a ds:KeyInfo element in the XML
        /// Signature namespace.
        /// </summary>
        public TElXMLKeyInfo()
            : base()
        {
            FName = "KeyInfo";
            FNamespaceURI = "http://www.w3.org/2000/09/xmldsig#";
            FPrefix = "ds";
            FItems = new ArrayList();
        }

        public void Dispose()
        {
            // The flag is set before Clear runs, so an exception during Clear still leaves the
            // object marked as disposed.
            if (!FDisposed)
            {
                FDisposed = true;
                try
                {
                    // Clear disposes the owned items before the list itself is released.
                    Clear();
                    object item = FItems;
                    SBUtils.__Global.FreeAndNil(ref item);
                    FItems = item as ArrayList;
                }
                finally
                {
                }
            }
        }

        public int Add(TElXMLKeyInfoItem Item)
        {
            int result;
            // A null item is not stored, and -1 is returned in place of a list index.
            if (Item != null)
            {
                result = FItems.Add(Item);
            }
            else
            {
                result = -1;
            }
            return result;
        }

        public void Insert(TSBInteger Index, TElXMLKeyInfoItem Item)
        {
            // A null item is ignored silently; an index beyond Count is left to ArrayList.Insert,
            // which throws ArgumentOutOfRangeException.
            if (Item != null)
            {
                FItems.Insert(Index, Item);
            }
        }

        public void Delete(TSBInteger Index)
        {
            // Unlike Clear, the removed item is not disposed, so the caller decides what happens
            // to it.
            if ((Index >= 0) && (Index < Count))
            {
                FItems.RemoveAt(Index);
            }
            else
            {
                throw new EElXMLError(String.Format("Index out of bounds ({0}).", Index));
            }
        }

        public override void Clear()
        {
            base.Clear();
            // Only the reference is dropped here; the key-data object is not disposed.
            FKeyData = null;
            // Loop bounds: with 3 items i starts at 2 and becomes 3, so indexes 0, 1 and 2 are
            // visited; with an empty list i is -1 and the loop is skipped.
            int i = FItems.Count - 1;
            int i_ = 0;
            if (i_ <= i)
            {
                i++;
                do
                {
                    if (FItems[i_] is IDisposable)
                    {
                        ((IDisposable)(FItems[i_])).Dispose();
                    }
                    i_++;
                } while (i_ != i);
            }
            FItems.Clear();
        }

        public Boolean IsEmpty()
        {
            Boolean result;
            // Null and empty strings count alike, so an object with KeyName "" and ID null, no
            // items and no key data reports true.
            result = ((FKeyName == null) ? 0 : FKeyName.Length) == 0 && ((FID == null) ? 0 : FID.Length) == 0
                     && FItems.Count == 0 && FKeyData == null;
            return result;
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLKeyInfo __self = this;
            // Id and KeyName are reset before the null and name checks, so a failed load still
            // leaves the object empty.
            FID = "";
            FKeyName = "";
            Clear();
            if (Element == null)
            {
                throw new EElXMLError("No XML element available.");
            }
            // The element is accepted when its local name matches and either its namespace URI or
            // its prefix matches.
            if ((Element.LocalName != FName) || ((Element.NamespaceURI != FNamespaceURI) && (Element.Prefix != FPrefix)))
            {
                throw new EElXMLError("Invalid XML element.");
            }
            FXMLElement = Element;
            // Taken straight from the Id attribute; whatever the DOM returns for a missing
            // attribute is stored as is.
            FID = Element["Id"];
            TElXMLDOMNode child_ = Element.FirstChild;
            while (child_ != null)
            {
                TElXMLKeyInfoItem item_ = null;
                // NodeType 1 is a DOM element node; text, comment and other nodes fail this test
                // and end up in the last branch as generic nodes.
                if ((child_.NodeType == 1) &&
                    ((child_.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") || (child_.Prefix == "ds")))
                {
                    if (child_.LocalName == "KeyName")
                    {
                        // KeyName is stored in FKeyName rather than as a list item, because item_
                        // stays null for this branch.
                        FKeyName = SBXMLUtils.__Global.GetStrictTextFromXMLElement(child_ as TElXMLDOMElement);
                    }
                    else if (child_.LocalName == "KeyValue")
                    {
                        // Only the element children of KeyValue are checked; when none has a
                        // recognised name, item_ stays null and nothing is added.
                        TElXMLDOMNode keyValueChild_ = child_.FirstChild;
                        while (keyValueChild_ != null)
                        {
                            if (keyValueChild_.NodeType == 1)
                            {
                                if (keyValueChild_.LocalName == "RSAKeyValue")
                                {
                                    item_ = new TElXMLKeyInfoRSAData(true, FCryptoProviderManager, null);
                                }
                                else if (keyValueChild_.LocalName == "DSAKeyValue")
                                {
                                    item_ = new TElXMLKeyInfoDSAData(true, FCryptoProviderManager, null);
                                }
                                else if (keyValueChild_.LocalName == "GOSTKeyValue")
                                {
                                    item_ = new TElXMLKeyInfoGOST2001Data(true, FCryptoProviderManager, null);
                                }
                                else if (keyValueChild_.LocalName == "DHKeyValue")
                                {
                                    item_ = new TElXMLKeyInfoDHData(true, FCryptoProviderManager, null);
                                }
                            }
                            keyValueChild_ = keyValueChild_.NextSibling;
                        }
                    }
                    else if (child_.LocalName == "X509Data")
                    {
                        item_ = new TElXMLKeyInfoX509Data(true, FCryptoProviderManager, null);
                    }
                    else if (child_.LocalName == "PGPData")
                    {
                        item_ = new TElXMLKeyInfoPGPData(true, FCryptoProviderManager, null);
                    }
                    else if (child_.LocalName == "RetrievalMethod")
                    {
                        item_ = new TElXMLKeyInfoRetrievalMethod();
                    }
                    else
                    {
                        // Other ds children are kept as generic nodes so that SaveToXML writes
                        // them back.
                        item_ = new TElXMLKeyInfoNode(false);
                    }
                }
                else if ((child_.NodeType == 1) &&
                         ((child_.NamespaceURI == "http://www.w3.org/2001/04/xmlenc#") ||
                          (child_.Prefix == "xenc")))
                {
                    if (child_.LocalName == "AgreementMethod")
                    {
                        // Agreement methods get the provider manager through a property instead of
                        // a constructor argument.
                        item_ = new TElXMLKeyInfoAgreementMethod();
                        (item_ as TElXMLKeyInfoAgreementMethod).CryptoProviderManager = FCryptoProviderManager;
                    }
                    else
                    {
                        item_ = new TElXMLKeyInfoNode(false);
                    }
                }
                else
                {
                    item_ = new TElXMLKeyInfoNode(false);
                }
                if (item_ != null)
                {
                    try
                    {
                        // The item is given the child itself, for example the KeyValue wrapper
                        // rather than its RSAKeyValue child.
                        item_.LoadFromXML(child_);
                    }
                    catch
                    {
                        // A failed item is freed before the exception is rethrown; items loaded
                        // before it remain in the list.
                        object item = item_;
                        SBUtils.__Global.FreeAndNil(ref item);
                        item_ = item as TElXMLKeyInfoItem;
                        throw;
                    }
                    __self.Add(item_);
                }
                child_ = child_.NextSibling;
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            // The element is created with FNamespaceURI and FName only, without FPrefix.
            TElXMLDOMElement result = Document.CreateElementNS(FNamespaceURI, FName);
            // Recorded before any child is written, so FXMLElement points at the new element even
            // while it is being filled.
            FXMLElement = result;
            try
            {
                // Id is written only when non-empty, which mirrors IsEmpty treating null and ""
                // alike.
                if (((FID == null) ? 0 : FID.Length) > 0)
                {
                    result["Id"] = FID;
                }
                if (((FKeyName == null) ? 0 : FKeyName.Length) > 0)
                {
                    TElXMLDOMElement keyName_ = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#",
                                                                         "KeyName");
                    // With a formatter, appending goes through it so that it can add its own
                    // layout; without one, the text is set and the child appended directly.
                    if (Formatter != null)
                    {
                        Formatter.AppendElementWithText(result, keyName_, FKeyName, 0);
                    }
                    else
                    {
                        SBXMLUtils.__Global.AddTextToXMLElement(FKeyName, keyName_);
                        result.AppendChild(keyName_);
                    }
                }
                int i = FItems.Count - 1;
                int i_ = 0;
                if (i_ <= i)
                {
                    i++;
                    do
                    {
                        // Push and Pop bracket each child's SaveToXML so that the formatter sees
                        // the KeyInfo element as the current parent while the child is built.
                        if (Formatter != null)
                        {
                            Formatter.Push(result);
                        }
                        TElXMLDOMNode node =
                            ((TElXMLKeyInfoItem)(FItems[i_])).SaveToXML(Document, Formatter);
                        if (Formatter != null)
                        {
                            Formatter.Pop();
                        }
                        // An item may return null, in which case nothing is appended for it.
                        if (node != null)
                        {
                            if ((Formatter != null) && (node is TElXMLDOMElement))
                            {
                                Formatter.AppendElement(result, node as TElXMLDOMElement);
                            }
                            else
                            {
                                result.AppendChild(node);
                            }
                        }
                        i_++;
                    } while (i_ != i);
                }
                // Key data is saved after the list items, so key-value items that SetKeyData
                // derives come before the X509 or PGP data element.
                if (FKeyData != null)
                {
                    if (Formatter != null)
                    {
                        Formatter.Push(result);
                    }
                    TElXMLDOMNode node = FKeyData.SaveToXML(Document, Formatter);
                    if (Formatter != null)
                    {
                        Formatter.Pop();
                    }
                    if (node != null)
                    {
                        if ((Formatter != null) && (node is TElXMLDOMElement))
                        {
                            Formatter.AppendElement(result, node as TElXMLDOMElement);
                        }
                        else
                        {
                            result.AppendChild(node);
                        }
                    }
                }
            }
            catch
            {
                // The partly built element is freed and the exception rethrown, so no result is
                // returned on failure.
                object item = result;
                SBUtils.__Global.FreeAndNil(ref item);
                result = item as TElXMLDOMElement;
                throw;
            }
            return result;
        }

        /// <summary>
        /// Storage is used as soon as an X509 item is found, so it has to be non-null whenever the
        /// list holds one.
        /// </summary>
        public void ExtractAllCertificates(SBCustomCertStorage.TElCustomCertStorage Storage)
        {
            int i = FItems.Count - 1;
            int i_ = 0;
            if (i_ <= i)
            {
                i++;
                do
                {
                    if ((FItems[i_] as TElXMLKeyInfoItem) is TElXMLKeyInfoX509Data)
                    {
                        TElXMLKeyInfoX509Data item = FItems[i_] as TElXMLKeyInfoX509Data;
                        if (item.Certificate != null)
                        {
                            // A certificate is added only when Storage does not already hold it,
                            // which avoids duplicates across items.
                            if (Storage.IndexOf(item.Certificate) < 0)
                            {
                                Storage.Add(item.Certificate, true);
                            }
                        }
                        if (item.CertStorage != null)
                        {
                            // The item's whole storage is exported without the duplicate check
                            // used for the single certificate above.
                            item.CertStorage.ExportTo(Storage);
                        }
                    }
                    i_++;
                } while (i_ != i);
            }
        }

        public void SetKeyData(TElXMLKeyInfoData KeyData)
        {
            TElXMLKeyInfo __self = this;
            // Clear runs first, so earlier list items are disposed and any earlier key data
            // dropped; a KeyData of any other type leaves FKeyData null.
            Clear();
            if (KeyData is TElXMLKeyInfoRSAData)
            {
                FKeyData = KeyData;
                (FKeyData as TElXMLKeyInfoRSAData).Update();
            }
            else if (KeyData is TElXMLKeyInfoDSAData)
            {
                FKeyData = KeyData;
                (FKeyData as TElXMLKeyInfoDSAData).Update();
            }
            else if (KeyData is TElXMLKeyInfoX509Data)
            {
                FKeyData = KeyData;
                (FKeyData as TElXMLKeyInfoX509Data).Update();
                // Certificate choice: the item's own Certificate wins; otherwise, when the storage
                // has chains, the certificate at the index that get_Chains(0) returns; otherwise
                // storage entry 0; with no certificate and an empty or null storage, nothing is
                // derived.
                SBX509.TElX509Certificate cert = null;
                if (((FKeyData as TElXMLKeyInfoX509Data).Certificate) != null)
                {
                    cert = (FKeyData as TElXMLKeyInfoX509Data).Certificate;
                }
                else if (((FKeyData as TElXMLKeyInfoX509Data).CertStorage != null) &&
                         ((FKeyData as TElXMLKeyInfoX509Data).CertStorage.Count > 0))
                {
                    if ((FKeyData as TElXMLKeyInfoX509Data).CertStorage.ChainCount > 0)
                    {
                        cert =
                            (FKeyData as TElXMLKeyInfoX509Data).CertStorage[
                                (FKeyData as TElXMLKeyInfoX509Data).CertStorage.get_Chains(0)];
                    }
                    else
                    {
                        cert = (FKeyData as TElXMLKeyInfoX509Data).CertStorage[0];
                    }
                }
                else
                {
                    cert = null;
                }
                // A key-value item is added only when a certificate was found and IncludeKeyValue
                // is set.
                if ((cert != null) && ((FKeyData as TElXMLKeyInfoX509Data).IncludeKeyValue))
                {
                    SBX509.TElX509Certificate newCert =
                        new SBX509.TElX509Certificate(null) { CryptoProviderManager = FCryptoProviderManager };
                    try
                    {
                        // The key material is read from a clone, and the clone is freed in the
                        // finally block whatever happens.
                        cert.Clone(newCert, false);
                        // Code 4 gives a DSA item, 24 or 26 a GOST item, and 0, 11 or 12 an RSA
                        // item; any other code adds no key-value item.
                        if (newCert.PublicKeyAlgorithm == 4)
                        {
                            TElXMLKeyInfoDSAData keyData_ = new TElXMLKeyInfoDSAData(true, FCryptoProviderManager, null);
                            keyData_.FDSAKeyMaterial.Assign(newCert.KeyMaterial);
                            keyData_.Update();
                            __self.Add(keyData_);
                        }
                        else if ((newCert.PublicKeyAlgorithm == 24) ||
                                 (newCert.PublicKeyAlgorithm == 26))
                        {
                            TElXMLKeyInfoGOST2001Data keyData_ = new TElXMLKeyInfoGOST2001Data(true,
                                                                                               FCryptoProviderManager,
                                                                                               null);
                            keyData_.FGOST2001KeyMaterial.Assign(newCert.KeyMaterial);
                            keyData_.Update();
                            __self.Add(keyData_);
                        }
                        else if ((newCert.PublicKeyAlgorithm == 0) ||
                                 (newCert.PublicKeyAlgorithm == 12) ||
                                 (newCert.PublicKeyAlgorithm == 11))
                        {
                            TElXMLKeyInfoRSAData keyData_ = new TElXMLKeyInfoRSAData(true, FCryptoProviderManager, null);
                            keyData_.FRSAKeyMaterial.Assign(newCert.KeyMaterial);
                            keyData_.Update();
                            __self.Add(keyData_);
                        }
                    }
                    finally
                    {
                        Object item = newCert;
                        SBUtils.__Global.FreeAndNil(ref item);
                        newCert = item as SBX509.TElX509Certificate;
                    }
                }
            }
            else if (KeyData is TElXMLKeyInfoPGPData)
            {
                FKeyData = KeyData;
                (FKeyData as TElXMLKeyInfoPGPData).Update();
                SBPGPKeys.TElPGPCustomPublicKey pgpKey = null;
                // The public key comes first; failing that, the PublicKey of a secret key or
                // secret subkey is used, and any other secret-key type gives none.
                if (((KeyData as TElXMLKeyInfoPGPData).FPublicKey) != null)
                {
                    pgpKey = (KeyData as TElXMLKeyInfoPGPData).FPublicKey;
                }
                else if ((KeyData as TElXMLKeyInfoPGPData).FSecretKey != null)
                {
                    if ((KeyData as TElXMLKeyInfoPGPData).FSecretKey is SBPGPKeys.TElPGPSecretKey)
                    {
                        pgpKey = ((KeyData as TElXMLKeyInfoPGPData).FSecretKey as SBPGPKeys.TElPGPSecretKey).PublicKey;
                    }
                    else if ((KeyData as TElXMLKeyInfoPGPData).FSecretKey is SBPGPKeys.TElPGPSecretSubkey)
                    {
                        pgpKey = ((KeyData as TElXMLKeyInfoPGPData).FSecretKey as SBPGPKeys.TElPGPSecretSubkey).PublicKey;
                    }
                    else
                    {
                        pgpKey = null;
                    }
                }
                else
                {
                    pgpKey = null;
                }
                if ((pgpKey != null) && ((FKeyData as TElXMLKeyInfoPGPData).IncludeKeyValue))
                {
                    // The exported material is either handed to a new item, which then owns it, or
                    // freed in the last branch when it is neither DSA nor RSA.
                    SBPublicKeyCrypto.TElPublicKeyMaterial keyMat = pgpKey.ExportKeyMaterial();
                    if (keyMat is SBPublicKeyCrypto.TElDSAKeyMaterial)
                    {
                        TElXMLKeyInfoDSAData keyData_ = new TElXMLKeyInfoDSAData(true, FCryptoProviderManager, null);
                        {
                            // The new item's own key material is freed before the exported one
                            // replaces it, so only the exported material stays referenced.
                            Object item = keyData_.FDSAKeyMaterial;
                            SBUtils.__Global.FreeAndNil(ref item);
                            keyData_.FDSAKeyMaterial = item as SBPublicKeyCrypto.TElDSAKeyMaterial;
                        }
                        keyData_.FDSAKeyMaterial = keyMat as SBPublicKeyCrypto.TElDSAKeyMaterial;
                        keyData_.Update();
                        __self.Add(keyData_);
                    }
                    else if (keyMat is SBPublicKeyCrypto.TElRSAKeyMaterial)
                    {
                        TElXMLKeyInfoRSAData keyData_ = new TElXMLKeyInfoRSAData(true, FCryptoProviderManager, null);
                        {
                            Object item = keyData_.FRSAKeyMaterial;
                            SBUtils.__Global.FreeAndNil(ref item);
                            keyData_.FRSAKeyMaterial = item as SBPublicKeyCrypto.TElRSAKeyMaterial;
                        }
                        keyData_.FRSAKeyMaterial = keyMat as SBPublicKeyCrypto.TElRSAKeyMaterial;
                        keyData_.Update();
                        __self.Add(keyData_);
                    }
                    else
                    {
                        object item = keyMat;
                        SBUtils.__Global.FreeAndNil(ref item);
                        keyMat = item as SBPublicKeyCrypto.TElPublicKeyMaterial;
                    }
                }
            }
        }

        /// <summary>
        /// Same value as GetCount, the number of list items; KeyName, ID and key data are not
        /// counted.
        /// </summary>
        public int Count
        {
            get
            {
                TElXMLKeyInfo __self = this;
                return GetCount();
            }
        }
        /// <summary>
        /// Read-only indexer exposed under the name Items; out-of-range indexes throw EElXMLError
        /// through GetItems.
        /// </summary>
        [IndexerName("Items")]
        public TElXMLKeyInfoItem this[TSBInteger Index]
        {
            get
            {
                TElXMLKeyInfo __self = this;
                return GetItems(Index);
            }
        }

        [SpecialName]
        public TElXMLKeyInfoItem get_ItemsDefault(TSBInteger Index)
        {
            TElXMLKeyInfo __self = this;
            return GetItems(Index);
        }

        /// <summary>
        /// Should be set before LoadFromXML or SetKeyData, which read it when they create items.
        /// </summary>
        public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
        {
            get { return FCryptoProviderManager; }
            set { FCryptoProviderManager = value; }
        }

        /// <summary>
        /// Written as a ds:KeyName child only when non-empty; LoadFromXML sets it to the last
        /// KeyName child found.
        /// </summary>
        public string KeyName
        {
            get { return FKeyName; }
            set { FKeyName = value; }
        }

        /// <summary>
        /// Written as the Id attribute only when non-empty.
        /// </summary>
        public string ID
        {
            get { return FID; }
            set { FID = value; }
        }
    }

    /// <summary>
    /// Abstract base for algorithm parameter elements; each subclass supplies a copy of itself and
    /// the matching crypto-provider parameters.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [ComVisible(true)]
    public abstract class TElXMLAlgorithmParameters : TElXMLCustomElement
    {
        /// <summary>
        /// Subclasses return a new parameters object of their own type.
        /// </summary>
        public abstract TElXMLAlgorithmParameters Clone();

        /// <summary>
        /// Subclasses turn their XML parameters into the parameter set the crypto provider uses.
        /// </summary>
        public abstract SBCryptoProv.TElCPParameters GetCryptoProviderParameters();

        public TElXMLAlgorithmParameters()
        {
        }
    }
}
