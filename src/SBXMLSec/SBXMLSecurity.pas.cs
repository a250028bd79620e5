/*
 * Declares a component base class that holds protected key-name, key-data and
 * crypto-provider-manager fields for subclasses. Its public CryptoProviderManager property reads
 * the field directly and writes it through a protected setter.
 */
using System;
using SBUtils;
using TSBUtils = SBUtils.__Global;
using SBCryptoProv;
using SBX509;
using SBConstants;
using TSBXMLSec = SBXMLSec.__Global;

namespace SBXMLSec 
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.ComponentModel.ToolboxItem(false)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLProcessor : TSBControlBase
	{
		protected System.String FKeyName;
		protected TElXMLKeyInfoData FKeyData;
		protected TElCustomCryptoProviderManager FCryptoProviderManager;
		
		#region Properties
		/// <summary>
		/// Only stores the value; the property setter goes through here.
		/// </summary>
		protected void SetCryptoProviderManager(TElCustomCryptoProviderManager Value)
		{
			FCryptoProviderManager = Value;
		}
		#endregion
		
		public TElXMLProcessor(System.ComponentModel.Component AOwner)
		{
		}
		
		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			set
			{
				SetCryptoProviderManager(value);
			}
		}
	}
}
