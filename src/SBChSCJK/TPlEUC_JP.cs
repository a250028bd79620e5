/*
 * Defines EUC-JP as a four-part EUC charset on top of TPlCustomEUCCharset's positional rules.
 * ASCII comes first, then JIS X 0208 for unprefixed high-byte pairs, JIS X 0201 behind the 0x8E
 * prefix, and JIS X 0212 behind 0x8F. The static constructor builds the class and shift tables and
 * registers the metaclass with the shared charset registry. The inherited constructors then create
 * the sub-charsets from these tables.
 */
namespace SBChSCJK {
using System;
using SBChSConvBase;


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
[System.Runtime.InteropServices.ComVisible(true)]
public class TPlEUC_JP : TPlCustomEUCCharset {
	
 /// <summary>
 /// Order matters, because the base class picks the prefix byte from the index.
 /// </summary>
 static readonly TPlCharset.MetaClass[] ctg;
	
 /// <summary>
 /// Per-index shifts that replace the base rule. JIS X 0201 at index 2 gets 0, unlike the base
 /// default of 0x80 for that index.
 /// </summary>
 static readonly int[] cth;

 static TPlEUC_JP ()
  {
  ctg = new TPlCharset.MetaClass[] {TPlASCII.MetaClass.Instance, csJIS_0208.TPlJIS_0208.MetaClass.Instance, csJIS_0201.TPlJIS_0201.MetaClass.Instance, csJIS_0212.TPlJIS_0212.MetaClass.Instance};
  cth = new int[] {0, 128, 0, 128};
  // The static constructor runs once, when the type is first used, so registration happens a
  // single time.
  SBChSConvBase.__Global.RegisterCharset(TPlEUC_JP.MetaClass.Instance);
  }
    
    public TPlEUC_JP () 
    {
    }
    
    public TPlEUC_JP ( bool NoInit ) :
      base(NoInit)
    {
    }

    public TPlEUC_JP ( int Shift ) :
      base(Shift)
    {
    }

    protected internal override string GetAliases () 
      {
     return "euc-jp,csEUCPkdFmtJapanese,Extended_UNIX_Code_Packed_Format_for_Japanese,x-euc,x-euc-jp,51932";
    }

   protected internal override TPlCharset.MetaClass GetCharsetClass (int Index) 
     {
  return ctg[Index];
    }

   /// <summary>
   /// Must equal the length of ctg and cth, since the base constructor indexes both up to this
   /// count.
   /// </summary>
   protected internal override int GetCharsetsCount () 
     {
  return 4;
    }

   protected internal override int GetCharsetShift (int Index) 
     {
  return cth[Index];
    }

   public override string GetCategory  ()  
     {
     return "Japanese";
    }

   public override string GetDescription  ()  
     {
     return "Japanese (EUC)";
    }

   public override TPlCharset.MetaClass GetMetaClass  ()  
     {
    return TPlEUC_JP.MetaClass.instance;
    }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlCustomEUCCharset.MetaClass {
      protected internal MetaClass () 
       {
  }

        public static MetaClass Instance {
          get {
            return instance;
          }
        }
        
      internal static readonly MetaClass instance = new MetaClass();

      public override Type ActualType  {
        get {
          return typeof(TPlEUC_JP);
        }
      }

      public override Object @new (int Shift) 
       {
      return new TPlEUC_JP(Shift);
        }
    


  public override Object @new (bool NoInit) 
    {
      return new TPlEUC_JP(NoInit);
    }

  public override Object @new () 
    {
      return new TPlEUC_JP();
    }
}
}
}
