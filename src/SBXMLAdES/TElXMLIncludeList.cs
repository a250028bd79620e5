/*
 * Keeps an ordered, index-addressed collection of TElXMLInclude entries backed by an ArrayList,
 * with bounds-checked reads and deletes that raise EElXMLAdESError for a bad index.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBXMLDefs;

namespace SBXMLAdES
{

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLIncludeList
	{
		protected ArrayList FIncludes;

		protected int GetCount()
		{
			return FIncludes.Count;
		}

		protected TElXMLInclude GetInclude(int Index)
		{
			TElXMLInclude result;
			if (Index >= 0 && Index < Count)
			{
				result = FIncludes[Index] as TElXMLInclude;
			}
			else
			{
				throw new EElXMLAdESError($"Index out of bounds ({Index}).");
			}
			return result;
		}

		public TElXMLIncludeList()
		{
			FIncludes = new ArrayList();
		}

		/// <summary>
		/// A null include is not stored; -1 is returned instead of an index.
		/// </summary>
		public int Add(TElXMLInclude AInclude)
		{
			int result;
			if (AInclude != null)
			{
				result = FIncludes.Add(AInclude);
			}
			else
			{
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// Unlike Add, Insert does not reject null, and a bad index raises ArrayList's
		/// ArgumentOutOfRangeException rather than EElXMLAdESError.
		/// </summary>
		public void Insert(int Index, TElXMLInclude AInclude)
		{
			FIncludes.Insert(Index, AInclude);
		}

		public void Delete(int Index)
		{
			if (Index >= 0 && Index < Count)
			{
				FIncludes.RemoveAt(Index);
			}
			else
			{
				throw new EElXMLAdESError($"Index out of bounds ({Index}).");
			}
		}

		public void Clear()
		{
			FIncludes.Clear();
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		/// <summary>
		/// IndexerName exposes the indexer as Includes to languages that call it by name.
		/// </summary>
		[IndexerName("Includes")]
		public TElXMLInclude this[int Index]
		{
			get
			{
				return GetInclude(Index);
			}
		}
	}
}
