/*
 * Specializes the inherited timestamp list so that additions and indexed reads are typed as
 * TElXMLTimestamp, storing entries in the base class's FTimestamps.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBXMLDefs;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLTimestampList : TElXMLCustomTimestampList
	{
		protected new TElXMLTimestamp GetTimestamp(int Index)
		{
			TElXMLTimestamp result;
			if (Index >= 0 && Index < Count)
			{
				// The as cast yields null, rather than throwing, for an entry that is not a
				// TElXMLTimestamp.
				result = FTimestamps[Index] as TElXMLTimestamp;
			}
			else
			{
				throw new EElXMLAdESError($"Index out of bounds ({Index}).");
			}
			return result;
		}

		/// <summary>
		/// Null is rejected with -1; Insert below has no such check.
		/// </summary>
		public int Add(TElXMLTimestamp ATimestamp)
		{
			int result;
			if (ATimestamp != null)
			{
				result = FTimestamps.Add(ATimestamp);
			}
			else
			{
				result = -1;
			}
			return result;
		}

		public void Insert(int Index, TElXMLTimestamp ATimestamp)
		{
			FTimestamps.Insert(Index, ATimestamp);
		}

		public TElXMLTimestampList()
		{
		}

		[IndexerName("Timestamp")]
		public new TElXMLTimestamp this[int Index]
		{
			get
			{
				return GetTimestamp(Index);
			}
		}
	}
}
