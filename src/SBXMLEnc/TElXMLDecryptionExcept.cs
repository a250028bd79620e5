/*
 * Holds an ID and a URI string; Clone returns a new instance with both values copied, so setting a
 * property on either object later does not change the other.
 */
using System.Runtime.InteropServices;
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBXMLUtils;
namespace SBXMLEnc
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLDecryptionExcept
	{
		protected string FID;
		protected string FURI;

		public TElXMLDecryptionExcept Clone()
		{
			TElXMLDecryptionExcept result;
			result = new TElXMLDecryptionExcept();
			result.FID = FID;
			result.FURI = FURI;
			return result;
		}

		public string ID
		{
			get
			{
				return FID;
			}
			set
			{
				FID = value;
			}
		}
		public string URI
		{
			get
			{
				return FURI;
			}
			set
			{
				FURI = value;
			}
		}
	}
}
