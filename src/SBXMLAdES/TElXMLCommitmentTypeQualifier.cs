/*
 * Declares the commitment-type qualifier element as a subtype of TElXMLAnyType that adds no fields
 * or behavior of its own, so loading, saving and emptiness all come from the base type.
 * GetMetaClass returns one shared MetaClass object. Its @new overloads build instances from a
 * version, an optional name and a flag, so callers can create the element without naming the
 * concrete type.
 */
using System;
using System.Runtime.InteropServices;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[ComVisible(true)]
	
	public partial class TElXMLCommitmentTypeQualifier : TElXMLAnyType
	{
		public TElXMLCommitmentTypeQualifier(System.Int16 AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
		}
		
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLCommitmentTypeQualifier.MetaClass.instance;
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass : TElXMLAnyType.MetaClass
		{
			/// <summary>
			/// A single static instance, created once when the type is initialized, is what both
			/// GetMetaClass and Instance return.
			/// </summary>
			internal static readonly TElXMLCommitmentTypeQualifier.MetaClass instance = new TElXMLCommitmentTypeQualifier.MetaClass();

			protected internal MetaClass()
			{
			}

			public static TElXMLCommitmentTypeQualifier.MetaClass Instance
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
					return typeof(TElXMLCommitmentTypeQualifier);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLCommitmentTypeQualifier(AVersion, AName, SupportedV141);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLCommitmentTypeQualifier(AVersion, AName);
			}

			public object @new(short AVersion)
			{
				return new TElXMLCommitmentTypeQualifier(AVersion);
			}
		}
	}
}
