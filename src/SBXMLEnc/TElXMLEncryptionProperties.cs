/*
 * Adapts the generic properties container to XML Encryption by setting the name prefix, namespace
 * and namespace prefix the base class matches and writes, so it handles EncryptionProperties and
 * EncryptionProperty elements under xmlenc. A nested metaclass singleton reports this type and
 * creates new instances, and GetMetaClass returns it. Code holding only a base reference can
 * therefore create another object of the same kind.
 */
using System;
using System.Runtime.InteropServices;

namespace SBXMLEnc
{

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLEncryptionProperties : SBXMLSec.TElXMLProperties
	{
        /// <summary>
        /// <para>Creates this object.</para>
        /// </summary>
        public TElXMLEncryptionProperties()
		{
			// Combined with the base class's suffixes, this gives the local names
			// EncryptionProperties and EncryptionProperty.
			FNamePrefix = "Encryption";
			FNamespaceURI = "http://www.w3.org/2001/04/xmlenc#";
			FPrefix = "xenc";
		}

        public override SBXMLSec.TElXMLProperties.MetaClass GetMetaClass()
        {
            return TElXMLEncryptionProperties.MetaClass.instance;
        }


        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]

        public  new class MetaClass : SBXMLSec.TElXMLProperties.MetaClass
        {
            /// <summary>
            /// Hides the base singleton, so MetaClass.Instance on this type yields the
            /// encryption-specific metaclass.
            /// </summary>
            static readonly internal new MetaClass instance = new MetaClass();

            protected internal MetaClass()
            {
            }
            public static new MetaClass Instance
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
                    return typeof(TElXMLEncryptionProperties);
                }
            }
            public override object @new()
            {
                return new TElXMLEncryptionProperties();
            }
        }
	}
}
