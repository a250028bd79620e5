/*
 * Extends the shared encrypted-type element with EncryptedKey's Recipient attribute and
 * CarriedKeyName child. Clear, IsEmpty, LoadFromXML and SaveToXML each run the base class step
 * first and then handle these two strings. The constructor sets FName to "EncryptedKey".
 */
using SBUtils;
using SBXMLCore;
using System.Runtime.InteropServices;

namespace SBXMLEnc
{

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLEncryptedKey : SBXMLEnc.TElXMLEncryptedType
	{
		protected internal string FCarriedKeyName;
		protected internal string FRecipient;

		public TElXMLEncryptedKey()
			: base()
		{
			FName = "EncryptedKey";
		}

		public override void Clear()
		{
			base.Clear();
            FRecipient = "";
            FCarriedKeyName = "";
		}

		public override bool IsEmpty()
		{
			bool result;
			string tempVar;
			string tempVar2;
			result = base.IsEmpty();
			tempVar = FRecipient;
			tempVar2 = FCarriedKeyName;
			// Empty only when the base part is empty and both Recipient and CarriedKeyName are
			// null or zero-length.
			return result && ((tempVar == null) ? 0 : tempVar.Length) == 0 && ((tempVar2 == null) ? 0 : tempVar2.Length) == 0;
		}
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement element;
			base.LoadFromXML(Element);
			// Read only after base.LoadFromXML has processed the same element; a throw there skips
			// both fields.
			FRecipient = Element["Recipient"];
			element = SBXMLSec.__Global.FindChildElementEnc(Element, "CarriedKeyName");
			if (element != null)
			{
				FCarriedKeyName = SBXMLUtils.__Global.GetStrictTextFromXMLElement(element);
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement result;
			TElXMLDOMElement element;
			// The two extra fields are added to whatever element the base class returns.
			result = base.SaveToXML(Document, Formatter);
			string tempVar = FRecipient;
			if (((tempVar == null) ? 0 : tempVar.Length) > 0)
			{
				result["Recipient"] = FRecipient;
			}
			string tempVar2 = FCarriedKeyName;
			if (((tempVar2 == null) ? 0 : tempVar2.Length) > 0)
			{
				element = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "CarriedKeyName");
				// The child is appended before its text is set, and it is always appended
				// directly, even when a formatter is supplied.
				result.AppendChild(element);
				SBXMLUtils.__Global.AddTextToXMLElement(FCarriedKeyName, element);
			}
			return result;
		}

		public string CarriedKeyName
		{
			get
			{
				return FCarriedKeyName;
			}
			set
			{
				FCarriedKeyName = value;
			}
		}
		public string Recipient
		{
			get
			{
				return FRecipient;
			}
			set
			{
				FRecipient = value;
			}
		}
	}
}
