/*
 * Keeps an ordered list of data-object-format elements in an ArrayList. Reads and deletes check
 * the index against Count and throw EElXMLAdESError with the index in the message.
 */
using System;
using SBXMLDefs;
using System.Runtime.InteropServices;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[ComVisible(true)]
	
	public class TElXMLDataObjectFormatList
	{
		
		
		protected System.Collections.ArrayList FDataObjectFormats;
		
		protected int GetCount()
		{
			return FDataObjectFormats.Count;
		}
		
		protected TElXMLDataObjectFormat GetDataObjectFormat(int Index)
		{
			
			TElXMLDataObjectFormat result;
			if ((Index >= 0) && (Index < this.Count))
				result = (TElXMLDataObjectFormat) FDataObjectFormats[Index];
			else
				throw new EElXMLAdESError (String.Format("Index out of bounds ({0}).", Index));
			
			return result;
		}

        public TElXMLDataObjectFormatList()
		{
			FDataObjectFormats = new System.Collections.ArrayList();
		}
		
		public int Add(TElXMLDataObjectFormat ADataObjectFormat)
		{
			int result;
			// A null entry is not stored, and -1 is returned in place of its position.
			if (ADataObjectFormat != null)
				result = FDataObjectFormats.Add(ADataObjectFormat);
			else
				result = - 1;
			return result;
		}
		
		public void  Insert(int Index, TElXMLDataObjectFormat ADataObjectFormat)
		{
			// There is no null or range check here: an index outside 0 to Count inclusive raises
			// the ArrayList's ArgumentOutOfRangeException, and a null is stored as given.
			FDataObjectFormats.Insert(Index, ADataObjectFormat);
		}
		
		public void  Delete(int Index)
		{
			if ((Index >= 0) && (Index < this.Count))
				FDataObjectFormats.RemoveAt(Index);
			else
				throw new EElXMLAdESError (String.Format("Index out of bounds ({0}).", Index));
		}
		
		public void  Clear()
		{
			// This only empties the list; the removed elements are neither cleared nor released.
			FDataObjectFormats.Clear();
		}
		
		
		public  int Count
		{
			get
			{
				return GetCount();
			}
			
		}
		
		
		[System.Runtime.CompilerServices.IndexerName("DataObjectFormat")]
		public  TElXMLDataObjectFormat this[int Index]
		{
			get
			{
				return GetDataObjectFormat(Index);
			}
		}
	}
}
