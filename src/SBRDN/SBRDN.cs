using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using SBUtils;

namespace SBRDN
{
	/// <summary>A distinguished name: an ordered list of attributes (OID, raw string value, ASN.1 string tag).</summary>
	[ComVisible(true)]
	public class TElRelativeDistinguishedName : TSBDisposableBase
	{
		private readonly List<byte[]> FOIDs = new List<byte[]>();
		private readonly List<byte[]> FValues = new List<byte[]>();
		private readonly List<byte> FTags = new List<byte>();

		public int Count
		{
			get { return FOIDs.Count; }
		}

		public byte[] get_OIDs(int Index)
		{
			return FOIDs[Index];
		}

		internal byte[] get_Values(int Index)
		{
			return FValues[Index];
		}

		internal byte get_Tags(int Index)
		{
			return FTags[Index];
		}

		public int Add(byte[] OID, byte[] Value, byte Tag)
		{
			FOIDs.Add(SBUtils.__Global.CloneBuffer(OID));
			FValues.Add(SBUtils.__Global.CloneBuffer(Value));
			FTags.Add(Tag);
			return FOIDs.Count - 1;
		}

		public void Clear()
		{
			FOIDs.Clear();
			FValues.Clear();
			FTags.Clear();
		}

		public void Assign(TElRelativeDistinguishedName Source)
		{
			Clear();
			if (Source == null)
				return;
			for (int i = 0; i < Source.Count; i++)
				Add(Source.FOIDs[i], Source.FValues[i], Source.FTags[i]);
		}

		/// <summary>Fills the list from a BouncyCastle X.509 name, in encoding order.</summary>
		internal void LoadFromName(X509Name Name)
		{
			Clear();
			if (Name == null)
				return;
			foreach (Asn1Encodable set in Asn1Sequence.GetInstance(Name.ToAsn1Object()))
				foreach (Asn1Encodable atv in Asn1Set.GetInstance(set))
				{
					Asn1Sequence pair = Asn1Sequence.GetInstance(atv);
					byte[] oid = DerObjectIdentifier.GetInstance(pair[0]).GetEncoded();
					byte[] val = pair[1].ToAsn1Object().GetEncoded();
					Add(__Global.Content(oid), __Global.Content(val), val[0]);
				}
		}
	}

	[ComVisible(true)]
	public sealed class __Global
	{
		private __Global()
		{
		}

		/// <summary>Text of the attribute at Index, decoded by its string tag.</summary>
		public static string GetRDNStringValue(TElRelativeDistinguishedName RDN, int Index)
		{
			byte[] v = RDN.get_Values(Index) ?? SBUtils.__Global.EmptyArray;
			switch (RDN.get_Tags(Index))
			{
				case 12: return Encoding.UTF8.GetString(v);
				case 30: return Encoding.BigEndianUnicode.GetString(v);
				case 28: return new UTF32Encoding(true, false).GetString(v);
				default: return SBUtils.__Global.StringOfBytes(v);
			}
		}

		/// <summary>
		/// True when both names hold the same attributes in any order, values compared as text
		/// ignoring case and outer spaces.
		/// </summary>
		public static bool NonstrictCompareRDNAsStrings(TElRelativeDistinguishedName RDN1, TElRelativeDistinguishedName RDN2)
		{
			if (RDN1 == null || RDN2 == null)
				return RDN1 == RDN2;
			if (RDN1.Count != RDN2.Count)
				return false;
			bool[] used = new bool[RDN2.Count];
			for (int i = 0; i < RDN1.Count; i++)
			{
				string v = GetRDNStringValue(RDN1, i).Trim();
				int j = 0;
				for (; j < RDN2.Count; j++)
					if (!used[j] && SBUtils.__Global.CompareContent(RDN1.get_OIDs(i), RDN2.get_OIDs(j))
						&& string.Equals(v, GetRDNStringValue(RDN2, j).Trim(), StringComparison.OrdinalIgnoreCase))
						break;
				if (j == RDN2.Count)
					return false;
				used[j] = true;
			}
			return true;
		}

		/// <summary>Content octets of a DER element with a one-byte tag.</summary>
		internal static byte[] Content(byte[] Der)
		{
			byte[] d = (byte[])Der.Clone();
			d[0] = 4;
			return ((Asn1OctetString)Asn1Object.FromByteArray(d)).GetOctets();
		}
	}
}
