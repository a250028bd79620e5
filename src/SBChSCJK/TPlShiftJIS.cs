/*
 * Defines Shift_JIS as a mixed charset of three sub-charsets tried in order. The first is a
 * table-driven data charset, the second is TPlShiftJISCode (JIS X 0208 with an arithmetic byte
 * remap), and the third is ISO-8859-1. TPlMixedCharset does the work: encoding uses the first
 * sub-charset that can handle a character, and decoding tries each until one yields a real
 * character. No prefix bytes or shifts are involved.
 */
namespace SBChSCJK {
using System;
using SBChSConvBase;


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
[System.Runtime.InteropServices.ComVisible(true)]
public class TPlShiftJIS : TPlMixedCharset {
	
 static readonly TPlCharset.MetaClass[] ctf;

 static TPlShiftJIS ()
  {
  // The order sets priority, so the data charset wins over the remapped JIS X 0208 and ISO-8859-1
  // is the last fallback.
  ctf = new TPlCharset.MetaClass[] {csShiftJIS.TPlShiftJISData.MetaClass.Instance, TPlShiftJISCode.MetaClass.Instance, TPlISO_8859_1.MetaClass.Instance};
  SBChSConvBase.__Global.RegisterCharset(TPlShiftJIS.MetaClass.Instance);
  }
    
    public TPlShiftJIS () 
    {
    }
    
    public TPlShiftJIS ( int Shift ) :
      base(Shift)
    {
    }
    
    public TPlShiftJIS ( bool NoInit ) :
      base(NoInit)
    {
    }

    protected internal override string GetAliases () 
      {
     return "shift_jis,csShiftJIS,csWindows31J,ms_Kanji,shift-jis,x-ms-cp932,x-sjis,cp932,932";
    }

   protected internal override TPlCharset.MetaClass GetCharsetClass (int Index) 
     {
  return ctf[Index];
    }

   /// <summary>
   /// Must equal the length of ctf, which the base constructor indexes up to this count.
   /// </summary>
   protected internal override int GetCharsetsCount () 
     {
  return 3;
    }

   /// <summary>
   /// Every sub-charset is created with shift 0.
   /// </summary>
   protected internal override int GetCharsetShift (int Index) 
     {
  return 0;
    }

   public override string GetCategory  ()  
     {
     return "Japanese";
    }

   public override string GetDescription  ()  
     {
     return "Japanese (Shift-JIS)";
    }

   public override TPlCharset.MetaClass GetMetaClass  ()  
     {
    return TPlShiftJIS.MetaClass.instance;
    }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlMixedCharset.MetaClass {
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
          return typeof(TPlShiftJIS);
        }
      }

      public override Object @new (bool NoInit) 
       {
      return new TPlShiftJIS(NoInit);
        }
    


  public override Object @new (int Shift) 
    {
      return new TPlShiftJIS(Shift);
    }

  public override Object @new () 
    {
      return new TPlShiftJIS();
    }
}
}
}
