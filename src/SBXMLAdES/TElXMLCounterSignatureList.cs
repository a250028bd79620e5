/*
 * Keeps an ordered list of counter-signature elements in an ArrayList. Reads and deletes check the
 * index against Count and throw EElXMLAdESError with the index in the message.
 */
using System;
using SBXMLDefs;
using System.Runtime.InteropServices;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[ComVisible(true)]
	
	public class TElXMLCounterSignatureList
	{
		
		
		protected System.Collections.ArrayList FCounterSignatures;
		
		protected int GetCount()
		{
			return FCounterSignatures.Count;
		}
		
		protected TElXMLCounterSignature GetCounterSignature(int Index)
		{
			
			TElXMLCounterSignature result;
			if ((Index >= 0) && (Index < this.Count))
				result = (TElXMLCounterSignature) FCounterSignatures[Index];
			else
				throw new EElXMLAdESError (String.Format("Index out of bounds ({0}).", Index));
			
			return result;
		}

        public TElXMLCounterSignatureList()
		{
			FCounterSignatures = new System.Collections.ArrayList();
		}
		
		public int Add(TElXMLCounterSignature ACounterSignature)
		{
			int result;
			// A null item is not stored, and -1 is returned in place of a position, so callers can
			// tell the add was skipped.
			if (ACounterSignature != null)
				result = FCounterSignatures.Add(ACounterSignature);
			else
				result = - 1;
			return result;
		}
		
		public void  Insert(int Index, TElXMLCounterSignature ACounterSignature)
		{
			// There is no null or range check here: an index outside 0 to Count inclusive raises
			// the ArrayList's ArgumentOutOfRangeException, and a null is stored as given.
			FCounterSignatures.Insert(Index, ACounterSignature);
		}
		
		public void  Delete(int Index)
		{
			if ((Index >= 0) && (Index < this.Count))
				FCounterSignatures.RemoveAt(Index);
			else
				throw new EElXMLAdESError (String.Format("Index out of bounds ({0}).", Index));
		}
		
		public void  Clear()
		{
			// This only empties the list; the removed elements are neither cleared nor released.
			FCounterSignatures.Clear();
		}
		
		
		public  int Count
		{
			get
			{
				return GetCount();
			}
			
		}
		
		
		[System.Runtime.CompilerServices.IndexerName("CounterSignature")]
		public  TElXMLCounterSignature this[int Index]
		{
			get
			{
				return GetCounterSignature(Index);
			}
		}
	}
}
