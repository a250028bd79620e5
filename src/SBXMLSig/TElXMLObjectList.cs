/*
 * Keeps an ordered ArrayList of TElXMLObject instances. Add and Insert ignore null. Add returns -1
 * for null and otherwise the new index. Reading or deleting checks the index and throws
 * EElXMLSecurityError naming it. The Objects indexer and get_ObjectsDefault both read through
 * GetObjects.
 */
namespace SBXMLSig
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    using SBXMLDefs;
    using SBXMLUtils;
    using SBXMLCore;
    using SBXMLSec;

    [ ComVisible( true ), StructLayout( LayoutKind.Auto, CharSet=CharSet.Auto ) ] 
    public class TElXMLObjectList
	{
		protected internal ArrayList FObjects;
		protected internal int GetCount()
		{
			return FObjects.Count;
		}
		protected internal TElXMLObject GetObjects(int Index)
		{
			// Valid range is 0 to Count-1. With three objects, Index 3 throws "Index out of bounds
			// (3).".
			if ((Index >= 0) && (Index < Count))
				return FObjects[Index] as TElXMLObject;
			else
				throw new EElXMLSecurityError(String.Format("Index out of bounds ({0}).", new Object[]{Index}));
		}
		public TElXMLObjectList()
		{
			FObjects = new ArrayList();
		}
		public int Add(TElXMLObject AObject)
		{
			int result = 0;

			if (AObject != null)
				result = FObjects.Add(AObject);
			else
				result = -1;
			
			return result;
		}
		public void Clear()
		{
			FObjects.Clear();
		}
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				FObjects.RemoveAt(Index);
			else
				throw new EElXMLSecurityError(String.Format("Index out of bounds ({0}).", new Object[]{Index}));
		}
		public void Insert(int Index, TElXMLObject AObject)
		{
			// Index is not checked here: ArrayList.Insert takes 0 to Count, where Count appends,
			// and throws ArgumentOutOfRangeException outside that range.
			if (AObject != null)
				FObjects.Insert(Index, AObject);
		}
		public int Count
		{
	        get
            {
				return GetCount();
			}
		}
		[System.Runtime.CompilerServices.IndexerName("Objects")]
		public TElXMLObject this[int Index]
		{
            get
            {
				return this.GetObjects(Index);
			}
		}
		[System.Runtime.CompilerServices.SpecialName]
		public TElXMLObject get_ObjectsDefault(int Index)
		{
			return this.GetObjects(Index);
		}
    }
}
