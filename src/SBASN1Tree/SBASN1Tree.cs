using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBASN1Tree
{
	/// <summary>One DER element: TagId is its whole identifier octet (e.g. 0x30 for SEQUENCE).</summary>
	[ComVisible(true)]
	public abstract class TElASN1CustomTag
	{
		public byte TagId;

		public abstract bool IsConstrained { get; }

		public bool CheckType(byte TagId, bool Constrained)
		{
			return this.TagId == TagId && IsConstrained == Constrained;
		}

		/// <summary>The whole element (identifier, length and content) as read.</summary>
		public byte[] Encoded;

		/// <summary>Reads one element at Pos (advanced past it); null on malformed or unsupported data.</summary>
		internal static TElASN1CustomTag Read(byte[] Buf, ref int Pos, int End)
		{
			int start = Pos;
			if (Pos + 2 > End)
				return null;
			byte id = Buf[Pos++];
			if ((id & 0x1F) == 0x1F)
				return null; // multi-octet tag numbers are not used by the callers
			int len = Buf[Pos++];
			if (len == 0x80)
				return null; // indefinite length is not DER
			if (len > 0x80)
			{
				int n = len & 0x7F;
				if (n > 4 || Pos + n > End)
					return null;
				len = 0;
				for (int i = 0; i < n; i++)
					len = (len << 8) | Buf[Pos++];
				if (len < 0)
					return null;
			}
			if (len > End - Pos)
				return null;
			TElASN1CustomTag tag;
			if ((id & 0x20) != 0)
			{
				TElASN1ConstrainedTag c = new TElASN1ConstrainedTag();
				if (!c.ReadFields(Buf, Pos, Pos + len))
					return null;
				tag = c;
			}
			else
			{
				TElASN1SimpleTag s = new TElASN1SimpleTag();
				s.Content = new byte[len];
				Array.Copy(Buf, Pos, s.Content, 0, len);
				tag = s;
			}
			Pos += len;
			tag.TagId = id;
			tag.Encoded = new byte[Pos - start];
			Array.Copy(Buf, start, tag.Encoded, 0, Pos - start);
			return tag;
		}
	}

	[ComVisible(true)]
	public class TElASN1SimpleTag : TElASN1CustomTag
	{
		public byte[] Content;

		public override bool IsConstrained { get { return false; } }
	}

	/// <summary>A constructed element; a new instance is the root of a tree of the elements loaded into it.</summary>
	[ComVisible(true)]
	public class TElASN1ConstrainedTag : TElASN1CustomTag
	{
		private readonly ArrayList FFields = new ArrayList();

		public override bool IsConstrained { get { return true; } }

		public int Count { get { return FFields.Count; } }

		public TElASN1CustomTag GetField(int Index)
		{
			return (TElASN1CustomTag)FFields[Index];
		}

		internal bool ReadFields(byte[] Buf, int Pos, int End)
		{
			while (Pos < End)
			{
				TElASN1CustomTag t = Read(Buf, ref Pos, End);
				if (t == null)
					return false;
				FFields.Add(t);
			}
			return true;
		}

		/// <summary>Parses Buffer as a series of DER elements that become the fields; false if it is malformed.</summary>
		public bool LoadFromBuffer(byte[] Buffer)
		{
			FFields.Clear();
			return Buffer != null && ReadFields(Buffer, 0, Buffer.Length);
		}
	}
}
