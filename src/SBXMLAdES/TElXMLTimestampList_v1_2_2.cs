/*
 * Gives typed access to XAdES v1.2.2 timestamps on top of a base timestamp list that supplies the
 * FTimestamps storage and Count. Add ignores null, and the indexer range-checks before casting.
 */
using SBXMLDefs;
using System;

namespace SBXMLAdES {
    // <summary>
    // Class implementing list of timestamps as specified by XAdES.
    // </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto),System.Runtime.InteropServices.ComVisible(true)]
    public class TElXMLTimestampList_v1_2_2 : TElXMLCustomTimestampList
    {
    /// <summary>
    /// Index must lie in 0..Count-1, or EElXMLAdESError is thrown. The as cast gives null instead
    /// of throwing when the stored item is not a v1.2.2 timestamp.
    /// </summary>
    protected TElXMLTimestamp_v1_2_2 GetTimestamp(int Index)
    {
        TElXMLTimestampList_v1_2_2 __ElXMLTimestampList_v1_2_2Self = this;
        if (Index >= 0 && Index < __ElXMLTimestampList_v1_2_2Self.@Count)
            return FTimestamps[Index] as TElXMLTimestamp_v1_2_2;
        else
            throw new EElXMLAdESError("Index out of bounds (" + Index + ").");
    }
        
        /// <summary>
        /// Returns -1 for null without storing anything. Otherwise it returns the position reported
        /// by FTimestamps.Add.
        /// </summary>
        public int Add(TElXMLTimestamp_v1_2_2 ATimestamp)
        {
            if (ATimestamp != null)
                return FTimestamps.Add(ATimestamp);
            else
                return -1;
        }
        
        public void Insert(int Index, TElXMLTimestamp_v1_2_2 ATimestamp)
        {
            FTimestamps.Insert(Index, ATimestamp);
        }
        
        [System.Runtime.CompilerServices.IndexerName("Timestamp")]
        public TElXMLTimestamp_v1_2_2 this[int Index] { get { return GetTimestamp(Index); } }
    }
}
