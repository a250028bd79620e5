/*
 * Specializes TElXMLProperties for SignatureProperties by setting the inherited name prefix,
 * XML-DSig namespace and "ds" prefix. MetaClass reports this type and creates new instances of it.
 */
namespace SBXMLSig
{
    using System;
	using System.Runtime.InteropServices;

	using SBXMLDefs;
	using SBXMLCore;
	using SBXMLUtils;
	using SBXMLSec;

    [ ComVisible( true ), StructLayout( LayoutKind.Auto, CharSet=CharSet.Auto ) ] 
	public class TElXMLSignatureProperties : TElXMLProperties
	{

		public TElXMLSignatureProperties()
		{
			FNamePrefix = "Signature";
			FNamespaceURI = "http://www.w3.org/2000/09/xmldsig#";
			FPrefix = "ds";
		}
		[ StructLayout( LayoutKind.Auto, CharSet=CharSet.Auto ) ] 
		public new class MetaClass : TElXMLProperties.MetaClass
		{
			protected internal MetaClass() { }
		    /// <summary>
		    /// One shared instance is made when the type initializes, and GetMetaClass returns it.
		    /// </summary>
		    static internal readonly MetaClass instance = new MetaClass();
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLSignatureProperties);
				}
			}
			public override Object @new()
			{
				return new TElXMLSignatureProperties();
			}
		}
		public override TElXMLProperties.MetaClass GetMetaClass()
		{
			return TElXMLSignatureProperties.MetaClass.instance;
		}
	}
}
