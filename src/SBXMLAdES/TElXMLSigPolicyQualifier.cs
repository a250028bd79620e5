/*
 * Declares a qualifier element that takes all loading, saving and content handling from
 * TElXMLAnyType. It adds only its own MetaClass, so the factory creates and reports
 * TElXMLSigPolicyQualifier instead of the base type.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

using SBUtils;
using SBXMLDefs;
using SBXMLCore;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class TElXMLSigPolicyQualifier : TElXMLAnyType
	{
		public TElXMLSigPolicyQualifier(short AVersion, string AName, bool SupportedV141)
			: base(AVersion, AName, SupportedV141)
		{
			return;
		}
		
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLAnyType.MetaClass
		{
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
			internal static readonly TElXMLSigPolicyQualifier.MetaClass instance = new TElXMLSigPolicyQualifier.MetaClass();
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLSigPolicyQualifier);
				}
			}

			public override Object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLSigPolicyQualifier(AVersion, AName, SupportedV141);
			}

			public Object @new(short AVersion, string AName)
			{
				return new TElXMLSigPolicyQualifier(AVersion, AName);
			}

			public Object @new(short AVersion)
			{
				return new TElXMLSigPolicyQualifier(AVersion);
			}
		}
	}
}
