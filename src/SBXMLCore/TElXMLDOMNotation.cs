/*
 * Holds one notation declared in a DTD: its name and its public and system identifiers, which
 * ParseNotation sets to "" when absent. TElXMLDOMDocumentType.ParseNotation creates it and fills
 * the fields directly; ParseFromStream returns false and InternalSaveToStream writes nothing.
 * CloneNode copies the three strings into a new node owned by aCloneOwner.
 */
namespace SBXMLCore
{
    using System.Runtime.InteropServices;
    
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    [ComVisible(true)]
    public class TElXMLDOMNotation : TElXMLDOMNode
    {
        protected internal string fPublicID;
        protected internal string fSystemID;
        
        protected internal TElXMLDOMNotation(TElXMLDOMDocument aOwner) : base(aOwner)
        {
            this.fNodeType = 12;
        }
        
        public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
        {
            TElXMLDOMNotation Result = new TElXMLDOMNotation(aCloneOwner);
            Result.fNodeName = this.fNodeName;
            Result.fPublicID = this.fPublicID;
            Result.fSystemID = this.fSystemID;
            return Result;
        }
        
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
    }
}
