/*
 * Supplies an intermediate key-info type that adds no data of its own. It sits between
 * TElXMLKeyInfoData and the RSA and DSA key-info types, and its nested metaclass builds instances
 * of it.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using SBX509;
using SBConstants;
using SBUtils;
using SBRSA;
using SBASN1;
using SBCryptoProv;

namespace SBXMLSec
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLKeyInfoAsymmetricData : TElXMLKeyInfoData
	{		
		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoAsymmetricData.MetaClass.instance;
		}
		
		public TElXMLKeyInfoAsymmetricData(bool AOwnResources) : base(AOwnResources)
		{
		}
		
		public TElXMLKeyInfoAsymmetricData(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
		}
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass : TElXMLKeyInfoData.MetaClass
		{
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
				
			}

            /// <summary>
            /// Single shared metaclass; both GetMetaClass and the Instance property return this
            /// same object.
            /// </summary>
            internal static readonly MetaClass instance = new MetaClass();
		
			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLKeyInfoAsymmetricData);
				}
				
			}
			
			
			protected internal MetaClass()
			{
			}
			/// <summary>
			/// The factory overloads let code that holds only a metaclass create an object of this
			/// exact type. They pass the ownership flag, and the crypto provider manager and
			/// provider when given, straight to the matching constructor.
			/// </summary>
			public override System.Object @new(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoAsymmetricData(AOwnResources, Manager, Prov);
			}

			public override System.Object @new(bool AOwnResources)
			{
				return new TElXMLKeyInfoAsymmetricData(AOwnResources);
			}
		}
	}
}
