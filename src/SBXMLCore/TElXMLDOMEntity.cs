/*
 * Holds one entity declared in a DTD through an external ID: its name, public and system
 * identifiers and, for an NDATA entity, the notation name. TElXMLDOMDocumentType.ParseEntity fills
 * these fields directly and adds the node to its Entities map; the node does not parse or write
 * itself. CloneNode copies the four strings into a new node owned by aCloneOwner.
 */
namespace SBXMLCore
{
    using System.Runtime.InteropServices;
    
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    [ComVisible(true)]
    public class TElXMLDOMEntity : TElXMLDOMNode
    {
        protected internal string fPublicID;
        protected internal string fSystemID;
        protected internal string fNotationName;
        
        protected internal TElXMLDOMEntity(TElXMLDOMDocument aOwner) : base(aOwner)
        {
            this.fNodeType = 6;
        }
        
        public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
        {
            TElXMLDOMEntity Result = new TElXMLDOMEntity(aCloneOwner);
            Result.fNodeName = this.fNodeName;
            Result.fPublicID = this.fPublicID;
            Result.fSystemID = this.fSystemID;
            Result.fNotationName = this.fNotationName;
            return Result;
        }
        
        /// <summary>
        /// Returns false and reads nothing; the declaration text is read by the document type.
        /// </summary>
        protected internal override bool ParseFromStream(short Mode, bool aReload)
        {
            return false;
        }
        
        protected internal override void InternalSaveToStream(short aMethod)
        {
        }
        
        public string PublicID
        {
            get
            {
                return this.fPublicID;
            }
        }
        
        public string SystemID
        {
            get
            {
                return this.fSystemID;
            }
        }
        
        public string NotationName
        {
            get
            {
                return this.fNotationName;
            }
        }
    }
}
