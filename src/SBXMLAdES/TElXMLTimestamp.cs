/*
 * Holds a timestamp element made of a list of hash data infos describing the covered data, an
 * encapsulated timestamp token and an XML timestamp. LoadFromXML and SaveToXML map these to child
 * elements. Timestamp hashes every info's data in list order, sends the digest to a TSP client and
 * stores the reply as the encapsulated token. GetTimestampInfo parses that token, and
 * CheckTimestamp recomputes the same digest and compares it with the token's message imprint, so
 * both must see the infos in the same order.
 */
using System;
using System.Runtime.InteropServices;
using SBTSPClient;
using SBXMLCore;
using SBXMLDefs;
using SBCryptoProv;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public partial class TElXMLTimestamp : TElXMLCustomTimestamp
	{
		protected TElXMLHashDataInfoList FHashDataInfos;

		protected TElXMLEncapsulatedPKIData FEncapsulatedTimestamp;

		protected TElXMLAnyType FXMLTimestamp;

		/// <summary>
		/// Created on first access, so the EncapsulatedTimestamp and XMLTimestamp getters never
		/// return null, even after Clear or after being set to null.
		/// </summary>
		protected TElXMLEncapsulatedPKIData GetEncapsulatedTimestamp()
		{
			if (FEncapsulatedTimestamp == null)
			{
				FEncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");
			}
			return FEncapsulatedTimestamp;
		}

		protected TElXMLAnyType GetXMLTimestamp()
		{
			if (FXMLTimestamp == null)
			{
				FXMLTimestamp = new TElXMLAnyType(FVersion, "XMLTimeStamp");
			}
			return FXMLTimestamp;
		}

		public TElXMLTimestamp(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FHashDataInfos = new TElXMLHashDataInfoList();
		}

		public override void Clear()
		{
			base.Clear();
			FHashDataInfos.Clear();
			// Both child objects are freed and left null, so IsEmpty and SaveToXML treat them as
			// absent until a getter recreates them.
			object obj = FEncapsulatedTimestamp;
			SBUtils.__Global.FreeAndNil(ref obj);
			FEncapsulatedTimestamp = obj as TElXMLEncapsulatedPKIData;
			obj = FXMLTimestamp;
			SBUtils.__Global.FreeAndNil(ref obj);
			FXMLTimestamp = obj as TElXMLAnyType;
		}

		public override bool IsEmpty()
		{
			// Empty when no hash data infos exist and each child is absent or itself empty.
			return FHashDataInfos.Count == 0 && (((FXMLTimestamp != null) ? (FXMLTimestamp.IsEmpty()) : (true))) && (((FEncapsulatedTimestamp != null) ? (FEncapsulatedTimestamp.IsEmpty()) : (true)));
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
			{
				throw new EElXMLAdESError("No XML element available.");
			}
			if (((Element is TElXMLDOMElement) ? (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) : (true)) || Element.NamespaceURI != FNamespaceURI)
			{
				throw new EElXMLAdESError("Invalid XML element.");
			}
			FXMLElement = Element;
			TElXMLDOMElement child = SBXMLSec.__Global.FindChildElementXAdES(Element, "EncapsulatedTimeStamp", FNamespaceURI);
			if (child != null)
			{
				EncapsulatedTimestamp.LoadFromXML(child);
			}
			child = SBXMLSec.__Global.FindChildElementXAdES(Element, "XMLTimeStamp", FNamespaceURI);
			if (child != null)
			{
				XMLTimestamp.LoadFromXML(child);
			}
			// Walks direct children only, in document order; HashDataInfo and Include elements are
			// matched by local name, case-insensitively and without a namespace check.
			TElXMLDOMNode node = Element.FirstChild;
			while (true)
			{
				if (node == null)
				{
					break;
				}
				TElXMLHashDataInfo info;
				if (node.NodeType == 1 && SBUtils.__Global.LowerCase(node.LocalName) == "hashdatainfo")
				{
					info = new TElXMLHashDataInfo(FVersion);
					try
					{
						info.LoadFromXML(node as TElXMLDOMElement);
						FHashDataInfos.Add(info);
					}
					catch
					{
						// A partly loaded info is released before the error is rethrown, so the
						// list never holds it.
						object obj = info;
						SBUtils.__Global.FreeAndNil(ref obj);
						info = obj as TElXMLHashDataInfo;
						throw;
					}
				}
				else if (node.NodeType == 1 && SBUtils.__Global.LowerCase(node.LocalName) == "include")
				{
					// An Include element becomes a hash data info carrying only its URI attribute.
					info = new TElXMLHashDataInfo(FVersion);
					info.URI = (node as TElXMLDOMElement)["URI"];
					FHashDataInfos.Add(info);
				}
				node = node.NextSibling;
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
			{
				throw new EElXMLAdESError("No XML document available.");
			}
			TElXMLDOMElement element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = element;
			// This is a forward loop over the infos: with 3 infos num is 2, becomes 3 after the
			// increment, and i visits 0, 1, 2; with none the body is skipped.
			int num = FHashDataInfos.Count - 1;
			int i = 0;
			if (i <= num)
			{
				num++;
				TElXMLDOMElement child;
				do
				{
					if (Formatter != null)
					{
						Formatter.AppendElement(element, FHashDataInfos[i], Document);
					}
					else
					{
						child = FHashDataInfos[i].SaveToXML(Document);
						element.AppendChild(child);
					}
					i++;
				}
				while (i != num);
			}
			// Written after the infos and only when present and non-empty; the XML timestamp
			// follows it under the same rule.
			if (FEncapsulatedTimestamp != null && (!FEncapsulatedTimestamp.IsEmpty()))
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(element, FEncapsulatedTimestamp, Document);
				}
				else
				{
					TElXMLDOMElement child = FEncapsulatedTimestamp.SaveToXML(Document);
					element.AppendChild(child);
				}
			}
			if (FXMLTimestamp != null && (!FXMLTimestamp.IsEmpty()))
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(element, FXMLTimestamp, Document);
				}
				else
				{
					TElXMLDOMElement child = FXMLTimestamp.SaveToXML(Document);
					element.AppendChild(child);
				}
			}
			return element;
		}

		public override TElClientTSPInfo GetTimestampInfo()
		{
			// Returns null when there is no encapsulated token or when ParseCMS reports a non-zero
			// code; otherwise returns a new parsed info.
			TElClientTSPInfo result = null;
			if (FEncapsulatedTimestamp == null)
			{
				return result;
			}
			result = new TElClientTSPInfo();
			int parseResult = result.ParseCMS(FEncapsulatedTimestamp.Data);
			if (parseResult != 0)
			{
				object obj = result;
				SBUtils.__Global.FreeAndNil(ref obj);
				result = obj as TElClientTSPInfo;
			}
			return result;
		}

		public override bool CheckTimestamp(TElClientTSPInfo Info, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			bool result = false;
			if (Info == null)
			{
				return result;
			}
			byte[] Hash = null;
			// Reads the imprint's hash algorithm and value from the token; an algorithm of 0 makes
			// the check return false.
			int algorithm = __Global.ParseTimestampMessageImprint(Info, ref Hash);
			if (algorithm == 0)
			{
				return result;
			}
			SBHashFunction.TElHashFunction Func=new SBHashFunction.TElHashFunction(algorithm, null, Manager, Prov);
			try
			{
				int num = FHashDataInfos.Count - 1;
				int i = 0;
				byte[] Data;
				if (i <= num)
				{
					num++;
					do
					{
						// Each info's hash data is fed in list order, and an info yielding no
						// bytes adds nothing, so infos with 10, 0 and 5 bytes hash the same as one
						// 15-byte concatenation.
						Data = FHashDataInfos[i].GetHashData();
						if (((Data != null) ? (Data.Length) : (0)) > 0)
						{
							Func.Update(Data, 0, (Data != null) ? (Data.Length) : (0));
						}
						i++;
					}
					while (i != num);
				}
				byte[] digest = Func.Finish();
				// A match needs equal lengths and equal content; a null imprint has length 0 and
				// fails against any non-empty digest.
				result = ((Hash != null) ? (Hash.Length) : (0)) == ((digest != null) ? (digest.Length) : (0)) && SBUtils.__Global.CompareContent(Hash, digest);
			}
			finally
			{
				object obj = Func;
				SBUtils.__Global.FreeAndNil(ref obj);
				Func = obj as SBHashFunction.TElHashFunction;
			}
			return result;
		}

		public override int Timestamp(TElCustomTSPClient TSPClient, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			if (FEncapsulatedTimestamp == null)
			{
				FEncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");
			}
			// The token's previous data is cleared first, so a failed request leaves it empty
			// rather than stale.
			SBUtils.__Global.SetLength(ref FEncapsulatedTimestamp.FData, 0);
			byte[] Data = new byte[0];
			int Result = 0;
			// With no client, the method returns 0 and no request is made.
			if (TSPClient == null)
			{
				return Result;
			}
			// The digest uses the client's own hash algorithm, which becomes the algorithm in the
			// token's imprint that CheckTimestamp later reads.
			SBHashFunction.TElHashFunction Func=new SBHashFunction.TElHashFunction(TSPClient.HashAlgorithm, null, Manager, Prov);
			try
			{
				int num = FHashDataInfos.Count - 1;
				int i = 0;
				if (i <= num)
				{
					num++;
					do
					{
						Data = FHashDataInfos[i].GetHashData();
						if (((Data != null) ? (Data.Length) : (0)) > 0)
						{
							Func.Update(Data, 0, (Data != null) ? (Data.Length) : (0));
						}
						i++;
					}
					while (i != num);
				}
				Data = Func.Finish();
			}
			finally
			{
				object obj = Func;
				SBUtils.__Global.FreeAndNil(ref obj);
				Func = obj as SBHashFunction.TElHashFunction;
			}
			int serverResult;
			int failureInfo;
			byte[] reply;
			// A zero result means success, and only then is the reply stored as the token's data;
			// any other code is returned unchanged.
			Result = TSPClient.Timestamp(Data, out serverResult, out failureInfo, out reply);
			if (Result == 0)
			{
				FEncapsulatedTimestamp.FData = reply;
			}
			return Result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLTimestamp.MetaClass.instance;
		}

		public TElXMLHashDataInfoList HashDataInfos
		{
			get
			{
				return FHashDataInfos;
			}
		}

		public TElXMLEncapsulatedPKIData EncapsulatedTimestamp
		{
			get
			{
				return GetEncapsulatedTimestamp();
			}
			set
			{
				FEncapsulatedTimestamp = value;
			}
		}

		public TElXMLAnyType XMLTimestamp
		{
			get
			{
				return GetXMLTimestamp();
			}
			set
			{
				FXMLTimestamp = value;
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLCustomTimestamp.MetaClass
		{
			internal static readonly MetaClass instance = new MetaClass();

			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			protected internal MetaClass()
			{
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLTimestamp);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLTimestamp(AVersion, AName, SupportedV141);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLTimestamp(AVersion, AName);
			}

			public object @new(short AVersion)
			{
				return new TElXMLTimestamp(AVersion);
			}
		}
	}
}
