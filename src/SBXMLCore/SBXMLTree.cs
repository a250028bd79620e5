/*
 * Holds two node collections for the DOM tree. TElXMLNodeSet is an ArrayList-backed set that can
 * own its nodes and dispose them when they are removed. TElXMLDOMNodeList is a live view that
 * walks a parent's children again on every Length or index read and keeps only the children that
 * match a namespace and local-name filter. A node set built from a node list deep-clones each item
 * and owns the clones, so the set keeps its contents after the source tree changes.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLCharsets;

namespace SBXMLCore
{
  // TXMLNodeSet //
  // a dynamic boxed set of nodes

  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [ComVisible(true)]
  public class TElXMLNodeSet : IDisposable
  {
    /// <summary>
    /// Guards Dispose, so that after the first call the second and later calls do nothing.
    /// </summary>
    protected bool FDisposed;
    protected ArrayList FNodes;
    /// <summary>
    /// When true, Delete and Clear call Dispose on any removed entry that implements IDisposable.
    /// It can be changed through OwnNodes at any time and affects only later removals.
    /// </summary>
    protected bool FOwnNodes;
    

    protected int GetCount()
    {
      return FNodes.Count;
    } // GetCount

    /// <summary>
    /// An index outside 0..Count-1 raises EElXMLError instead of the exception ArrayList would
    /// throw. An entry that is not a TElXMLDOMNode comes back as null through the as cast.
    /// </summary>
    protected TElXMLDOMNode GetNode(int Index)
    {
      TElXMLDOMNode Result;
      if (Index >= 0 && Index < FNodes.Count)
        Result = FNodes[Index] as TElXMLDOMNode;
      else
        throw new EElXMLError(String.Format("Index out of bounds ({0}).", Index));
      
      return Result;
    } // GetNode


    protected internal void Dispose(bool Disposing)
    {
      TElXMLNodeSet self = this;
      if (!FDisposed)
      {
        try
        {
          if (Disposing)
          {
            // Clear runs before the list is released, so owned nodes are disposed while FNodes
            // still holds them.
            self.Clear();
            object __tmp;
            __tmp = FNodes;
            SBUtils.__Global.FreeAndNil(ref __tmp);
            FNodes = __tmp as ArrayList;
            GC.SuppressFinalize(this);
          }
          FDisposed = true;
        }
        finally
        {
        }
      }
    } // Destroy

    public TElXMLNodeSet(bool AOwnNodes)
    {
      FNodes = new ArrayList();
      FOwnNodes = AOwnNodes;
    } // CreateES


    /// <summary>
    /// Deep-clones each item at construction time, so later changes to the source tree are not
    /// reflected, and the set owns the clones.
    /// </summary>
    public TElXMLNodeSet(TElXMLDOMNodeList NodeList)
    {
      TElXMLNodeSet self = this;
      FNodes = new ArrayList();
      FOwnNodes = true;
      // Length is recomputed on each loop test, and each NodeList[i] walks the children again, so
      // n items cost on the order of n squared steps.
      for (int i = 0; i <= (NodeList.Length - 1); i++)
        self.Add(NodeList[i].CloneNode(true));
    } // CreateFromNodelist


    public void Dispose()
    {
      TElXMLNodeSet self = this;
      self.Dispose(true);
    }


    /// <summary>
    /// A null node is not stored and gives -1; otherwise the position returned by ArrayList.Add is
    /// returned.
    /// </summary>
    public int Add(TElXMLDOMNode ANode)
    {
      int Result;

      if (ANode != null)
        Result = FNodes.Add(ANode);
      else
        Result = -1;

      return Result;
    } // Add

    /// <summary>
    /// Unlike Add, there is no null check and no EElXMLError wrapper; ArrayList.Insert accepts
    /// 0..Count and throws its own exception otherwise.
    /// </summary>
    public void Insert(int Index, TElXMLDOMNode ANode)
    {
      FNodes.Insert(Index, ANode);
    } // Insert

    /// <summary>
    /// An owned node is disposed before RemoveAt, so if Dispose throws, the entry stays in the set.
    /// </summary>
    public void Delete(int Index)
    {
      if (Index >= 0 && Index < FNodes.Count)
      {
        // kill it
        if (FOwnNodes)
        {
          if (FNodes[Index] is IDisposable)
            (FNodes[Index] as IDisposable).Dispose();
        }
        FNodes.RemoveAt(Index);
      }
      else
        throw new EElXMLError(String.Format("Index out of bounds ({0}).", Index));
      
    } // Delete

    public void Clear()
    {
      for (int i = 0; i <= FNodes.Count - 1; i++)
      {
        if (FOwnNodes && FNodes[i] is IDisposable)
          (FNodes[i] as IDisposable).Dispose();
        
        FNodes[i] = null;
      }
      FNodes.Clear();
    } // Clear

    /// <summary>
    /// FNodes[i] is typed object, so == compares references. An equal but distinct clone is not
    /// found, and the scan stops at the first match.
    /// </summary>
    public bool HasNode(TElXMLDOMNode Node)
    {
      bool Result = false;
      for (int i = 0; i <= FNodes.Count - 1; i++)
        if (FNodes[i] == Node)
        {
          Result = true;
          break;
        }

      return Result;
    } // HasNode

    public int Count
    {
      get
      {
        TElXMLNodeSet self = this;
        return self.GetCount();
      }
    }

    /// <summary>
    /// Published under the name Node for other .NET languages; get_NodeDefault gives the same
    /// bounds-checked read as a plain method.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("Node")]
    public TElXMLDOMNode this[int Index]
    {
      get
      {
        TElXMLNodeSet self = this;
        return self.GetNode(Index);
      }
    }

    [System.Runtime.CompilerServices.SpecialName]
    public TElXMLDOMNode get_NodeDefault(int Index)
    {
      TElXMLNodeSet self = this;
      return self.GetNode(Index);
    }

    public bool OwnNodes
    {
      get
      {
        return FOwnNodes;
      }
      set
      {
        FOwnNodes = value;
      }
    }


  }// class TElXMLNodeSet

  // TElXMLDOMNodeList //
  // lists all child nodes that match a certain element tag name
  // this is a live list, i.e. read accesses at node level.

  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [ComVisible(true)]
  public partial class TElXMLDOMNodeList : IDisposable
  {
    protected bool FDisposed;
    /// <summary>
    /// Only the direct children of this node are scanned, never deeper descendants.
    /// </summary>
    protected TElXMLDOMNode fNode; // children iterator
    protected String fNamespaceURI;
    protected String fFilter;
    /// <summary>
    /// False only when both namespace and name are "*", which lets Filtering accept every child
    /// without comparing strings.
    /// </summary>
    protected bool fFiltered;
    protected bool fOwnNode;

    // Check if node fits through the filtering
    protected bool Filtering(TElXMLDOMNode n)
    {
      // With namespace "*" and filter "item", a child whose LocalName is "item" passes in any
      // namespace. With namespace "urn:a" and filter "*", every child in "urn:a" passes. Node type
      // is not checked.
      return fFiltered ? ((fNamespaceURI == "*") ? true : n.NamespaceURI == fNamespaceURI) && ((fFilter == "*") ? true : fFilter == n.LocalName) : true;

    } // Filtering

    protected int GetLength()
    {
      TElXMLDOMNodeList self = this;
      int Result = 0;
      // Counts by walking all children on each call, so the value follows insertions and removals
      // in the tree.
      for (TElXMLDOMNode node = fNode.FirstChild; node != null; node = node.NextSibling)
        if (self.Filtering(node)) Result++;

      return Result;
    } // GetLength

    /// <summary>
    /// An index out of range, including a negative one, yields null rather than an error.
    /// </summary>
    protected TElXMLDOMNode GetItem(int index)
    {
      TElXMLDOMNodeList self = this;
      TElXMLDOMNode Result = null;
      int i = 0;
      for (TElXMLDOMNode node = fNode.FirstChild; node != null; node = node.NextSibling)
        if (self.Filtering(node))
        {
          if (i == index)
          {
            Result = node;
            break;
          }
          i++;
        }

      return Result;
    } // GetItem

    protected internal void Dispose(bool Disposing)
    {
      if (!FDisposed)
      {
        try
        {
          if (Disposing)
          {
            // The parent is released only if the list was handed it with aOwnNode true; otherwise
            // it stays with its tree.
            if (fOwnNode)
            {
              object __tmp;
              __tmp = fNode;
              SBUtils.__Global.FreeAndNil(ref __tmp);
              fNode = __tmp as TElXMLDOMNode;
            }
            GC.SuppressFinalize(this);
          }
          FDisposed = true;
        }
        finally
        {
        }
      }
    } // Destroy

    /// <summary>
    /// GetElementsByTagName and GetElementsByTagNameNS pass aOwnNode false, so disposing such a
    /// list leaves the document alone.
    /// </summary>
    public TElXMLDOMNodeList(TElXMLDOMNode aNode, String aNSURI, String aFilter, [DefaultParameterValue(false)] bool aOwnNode)
    {
      fNode = aNode;
      fFilter = aFilter;
      fNamespaceURI = aNSURI;
      fFiltered = fFilter != "*" || fNamespaceURI != "*";
      fOwnNode = aOwnNode;
    } // CreateNDOME

    public void Dispose()
    {
      TElXMLDOMNodeList self = this;
      self.Dispose(true);
    }

    public TElXMLDOMNode this[int index]
    {
      get
      {
        TElXMLDOMNodeList self = this;
        return self.GetItem(index);
      }
    }

    [System.Runtime.CompilerServices.SpecialName]
    public TElXMLDOMNode get_ItemDefault(int index)
    {
      TElXMLDOMNodeList self = this;
      return self.GetItem(index);
    }

    public int Length
    {
      get
      {
        TElXMLDOMNodeList self = this;
        return self.GetLength();
      }
    }

  } //TElXMLDOMNodeList
} //namespace
