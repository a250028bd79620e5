/*
 * Keeps an ordered list of timestamp-service clients in an ArrayList and exposes it through Count
 * and a range-checked indexer. Add and Delete are the only members that check their input; Insert
 * leaves that to ArrayList. The ownership flag is set at construction and is only reported through
 * OwnItems.
 */
using SBTSPClient;
using SBXMLCore;
using SBXMLDefs;
using System;
using System.Collections;

namespace SBXMLAdES {

// <summary>
// Class implementing the list of client TSP requestors.
// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto),System.Runtime.InteropServices.ComVisible(true)]
public class TElCustomTSPClientList
{
    /// <summary>
    /// Backing store; entries keep their insertion order, and indexes shift when items are inserted
    /// or deleted.
    /// </summary>
    protected System.Collections.ArrayList FTSPClients;
    protected bool FOwnItems;
    protected int GetCount()
    {
        return FTSPClients.Count;
    }
    protected TElCustomTSPClient GetTSPClient(int Index)
    {
        TElCustomTSPClientList __ElXMLCustomTSPClientListSelf = this;
        if (Index >= 0 && Index < __ElXMLCustomTSPClientListSelf.@Count)
            return FTSPClients[Index] as TElCustomTSPClient;
        else
            throw new EElXMLAdESError("Index out of bounds (" + Index + ").");
    }

    public TElCustomTSPClientList(bool AOwnItems)
    {
        FTSPClients = new ArrayList();
        FOwnItems = AOwnItems;
    }
    
    /// <summary>
    /// Returns the new item's position (0 for the first item). A null argument is not stored and
    /// yields -1.
    /// </summary>
    public int Add(TElCustomTSPClient ATSPClient)
    {
        if (ATSPClient != null)
            return FTSPClients.Add(ATSPClient);
        else
            return -1;
    }
    
    /// <summary>
    /// ArrayList.Insert accepts Index from 0 to Count, where Count appends, and throws
    /// ArgumentOutOfRangeException outside that range.
    /// </summary>
    public void Insert(int Index, TElCustomTSPClient ATSPClient)
    {
        FTSPClients.Insert(Index, ATSPClient);
    }
    
    /// <summary>
    /// Removes only the reference from the list. Valid indexes are 0..Count-1; any other index
    /// raises EElXMLAdESError.
    /// </summary>
    public void Delete(int Index)
    {
        TElCustomTSPClientList __ElXMLCustomTSPClientListSelf = this;
        if (Index >= 0 && Index < __ElXMLCustomTSPClientListSelf.@Count)
            FTSPClients.RemoveAt(Index);
        else
            throw new EElXMLAdESError("Index out of bounds (" + Index + ").");
    }
    
    public void Clear()
    {
        FTSPClients.Clear();
    }

    public int Count { get { return GetCount(); } }
    public bool OwnItems { get { return FOwnItems; } }
    [System.Runtime.CompilerServices.IndexerName("TSPClients")]
    public TElCustomTSPClient this[int Index] { get { return GetTSPClient(Index); } }
}
}
