using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace ConsoleApplication1
{
    public class ExtendedSignedXml : SignedXml
    {
        public ExtendedSignedXml()
            : base()
        { }

        /// <summary>
        /// Used by SignedXml to resolve a reference's Id to its element; whatever the base lookup
        /// yields, including null, is returned unchanged.
        /// </summary>
        public override XmlElement GetIdElement(XmlDocument doc, string id)
        {
            XmlElement result = base.GetIdElement(doc, id);

            if (result != null)
            {
                return result;
            }

            return null;
        }
    }
}
